/*
 * Registers the device for push notifications and links it to the player's account on the game
 * server. The device id and token are sent once per server environment and remembered in
 * ObscuredPrefs after the server acknowledges them. If the ids arrive before the socket is
 * authenticated, the send waits for the next open-and-authenticated event. On each such event the
 * account id is also set as a OneSignal tag. A "push invite" message asks the player yes or no and
 * reports the answer to the server.
 */
using System;
using ClientServerCommon;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook;
using Talletra.Extensions;
using GolfMini.Model;

namespace GolfMini
{
    public class PushNotificationsController
    {
        APISocket.APISocketMessageReceiver _persistentReceiver;
        APISocket _socket;
        private string _idsSentKey;
        RootModel _rootModel;
        EServerEndpoint _serverEndpointEnvironment;

        public PushNotificationsController(APISocket socket, EServerEndpoint serverEndpointEnvironment, RootModel rootModel)
        {
            _rootModel = rootModel;
            _socket = socket;
            _serverEndpointEnvironment = serverEndpointEnvironment;

            // Adding the endpoint to the key makes the sent flag per environment, so switching
            // servers sends the ids again.
            _idsSentKey = "PushIdsSent"+serverEndpointEnvironment.ToString();

            //Initialize OneSignal environment
            OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER");


            _persistentReceiver = socket.PersistentReceiver();

            // If not already sent, get OneSignal device ID and token, and send it to the server.
            if (!ObscuredPrefs.HasKey(_idsSentKey))
            {
                // The flag is set only in the server's ack callback, so an unacknowledged send is
                // tried again on the next launch.
                OneSignal.GetIdsAvailable((id, token) =>
                {
                    if (socket.IsAuthenticated)
                    {
                        sendPushIdsToGameServer(id, token);
                    }
                    else //< Avoid a race between getting ids from OneSignal and authenticating to game server
                    {
                        // Only one deferred send is kept; a later callback before authentication
                        // overwrites the earlier one.
                        _onAuthenticatedCallback = () => 
                        {
                            sendPushIdsToGameServer(id, token);
                        };
                    }
                });
            }

            // Subscribe to "authenticated" event to be able to tag the player for server side push notification support
            _persistentReceiver.OnOpenAndAuthenticated(onOpenAndAuthenticated);


            _persistentReceiver.On<string>("push invite", (message) =>
            {
                Action noEvent = () =>
                {
                    _socket.Send("push invite no");
                };
                    
                Alert.YesNo(Translation.Get("GAME_TITLE"), message, okCallback: () =>
                {
                    _socket.Send("push invite yes");
                    promptRegisterPushNotifications();
                }, cancelCallback: noEvent);

            });
        }



        /// <summary>
        /// Set only when ids arrive before authentication; onOpenAndAuthenticated runs it once and
        /// clears it.
        /// </summary>
        private System.Action _onAuthenticatedCallback;

        private static void promptRegisterPushNotifications()
        {
        }

        private void onOpenAndAuthenticated()
        {
            if (_onAuthenticatedCallback != null)
            {
                _onAuthenticatedCallback();
                // Cleared after running so a later reconnect does not send the ids again.
                _onAuthenticatedCallback = null;
            }

            // The tag key joins the environment name with "Db_Id"; an environment named X gives
            // "XDb_Id", with the account id as its value.
            OneSignal.SendTag(_serverEndpointEnvironment.ToString()+"Db_Id", _rootModel.Account.Id.ToString());
        }

        private void sendPushIdsToGameServer(string id, string token)
        {
            _socket.Send("push ids", 
                new
                {
                    id = id,
                    token = token
                }, 
                ackCallback: () =>
            {
                ObscuredPrefs.SetBool(_idsSentKey, true);
                ObscuredPrefs.Save();
            });
        }
    }
}

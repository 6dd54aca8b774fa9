/*
 * Applies server pushes from a persistent socket receiver to the shared root model. Free ladder
 * and solo game counts and online parameters are each followed by their update event, while
 * service alerts are shown directly. Both free-game messages share FreeGamesInfo and one event, so
 * listeners should reread both counts.
 */
using GolfMini.Model;

namespace GolfMini
{
    public class PersistentPushReceiver
    {
        private APISocket.APISocketMessageReceiver _persistentReceiver;
        private RootModel _rootModel;
        
        public Talletra.SceneEvent OnFreeGamesUpdated = new Talletra.SceneEvent(false);
        public Talletra.SceneEvent OnlineParamsUpdated = new Talletra.SceneEvent(false);

        public PersistentPushReceiver(APISocket socket, RootModel rootModel)
        {
            _persistentReceiver = socket.PersistentReceiver();
            _rootModel = rootModel;

            _persistentReceiver.On<FreeGamesInfo>("free ladder games info", (info) => 
            {
                // The model is updated before the event fires, so listeners read the new count.
                _rootModel.Account.FreeLadderGamesLeft = info.FreeGames;
                OnFreeGamesUpdated.Invoke();
            });

            _persistentReceiver.On<FreeGamesInfo>("free solo games info", (info) => 
            {
                _rootModel.Account.FreeSoloGamesLeft = info.FreeGames;
                OnFreeGamesUpdated.Invoke();
            });

            _persistentReceiver.On<OnlineParams>("online params", (info) => 
            {
                _rootModel.OnlineParams = info;
                OnlineParamsUpdated.Invoke();
            });

            _persistentReceiver.On<ServiceAlert>("service alert", (alert) => 
            {
                // Shown at once through Alert; nothing is stored in the model.
                Alert.Info(alert.Title, alert.Message);
            });


        }
    }

    public class ServiceAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class FreeGamesInfo 
    {
        public int FreeGames { get; set; }
    }
}

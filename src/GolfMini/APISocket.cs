/*
 * Keeps one WebSocket session to the game server and adds message-level delivery on top of it.
 * Every tracked upstream message gets a per-socket id and stays queued until the server acks it.
 * Every downstream message is acked back and checked against the highest id seen, so gaps and
 * duplicates are detected. Callers register handlers through receivers, whose tables the socket
 * holds only weakly and walks on each event. A repeating health check pings after 5 s of silence
 * and marks the connection broken after 10 s. Recovery then polls an HTTP ping and reopens the
 * socket, as a resume of the old session when a socket id exists or as a new one, and
 * authentication waits until the server has assigned a socket id.
 */
using System.Collections.Generic;
using Talletra;
using BestHTTP.WebSocket;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using Talletra.Flows;
using Talletra.Logging;
using Logger = Talletra.Logging.Logger;
using ILogger = Talletra.Logging.ILogger;

namespace GolfMini
{
	/// <summary>
	/// Gets application pause events once Open has subscribed it to the persistent dispatcher. All
	/// its state is changed from socket callbacks and repeaters, and this class does no locking.
	/// </summary>
	public class APISocket : IMonoBehaviourEventConsumer, IOnApplicationPauseConsumer
	{
		/// <summary>
		/// Only prepares state; no socket exists until Open. The expectors check is scheduled here,
		/// so Expect timeouts are enforced from construction on, whatever the connection state.
		/// </summary>
		public APISocket (
			APIAccessor api,
			IMonoBehaviourEventDispatcher persistentMbed,
			string hostname,
			Action authenticationRefusedCallback,
			string appVersion
		)
		{
			_hostname = hostname;
			_appVersion = appVersion;
			_log = Logger.Current;
			_api = api;

			// Every time value in this class comes from GetSocketTime: seconds on this stopwatch
			// since construction, which changes to the device clock do not affect.
			_stopwatch = new Stopwatch();
			_stopwatch.Start();

			_messageReceivers = new List<WeakReference>();
			_persistentRepeater = new UnityPersistenInvoker();
			// Used as a set of server message ids that were skipped and may still arrive; the
			// values are always null.
			_unreceivedMessageIds = new Dictionary<int, object>();
			_messagesWaitingAck = new List<UpstreamSocketMessageInQueue>();
			_authenticationRefusedCallback = authenticationRefusedCallback;
			_persistentMbed = persistentMbed;
	
			_persistentRepeater.Repeat(
				repeatExpectorsCheck,
				1,
				-1,
				"expectors check"
			);
		}
	
		/// <summary>
		/// On pause the socket is closed and marked broken without starting recovery, so nothing
		/// pings in the background, though ConnectionBroken observers are still told. On resume,
		/// recovery starts with no delay, but only if the connection is marked broken.
		/// </summary>
		void IOnApplicationPauseConsumer.OnApplicationPause (bool pauseStatus)
		{
			if (pauseStatus)
			{
				setConnectionBroken(false);
			}
			else
			{
				if (_isConnectionBroken)
				{
					_log.Info("Application was resumed and connection is broken, will start connectivity recovery if not already in progress");
					startConnectivityRecovery(0);
				}
			}
		}

		/// <summary>
		/// Raised with the user decoded from a token login result (ac:tlr) or an autologin result.
		/// The empty default delegate lets it be raised without a null check.
		/// </summary>
		public event Action<APIUserModel> OnSuccessfulAutoLoginOrTokenLogin = delegate { };

		// --------------------------------------------
		// METHODS
		// --------------------------------------------
		public void Open ()
		{
			// The pause subscription is made after the first socket exists; Shutdown removes it
			// again.
			createCompletelyNewSocket();
			_persistentMbed.AutoSubscribe(this);
		}

		/// <summary>
		/// Starts a session from scratch: authentication, the socket id and both id counters are
		/// reset. Because _socketId becomes -1, socket_OnOpen will ask the server for a new id.
		/// </summary>
		private void createCompletelyNewSocket ()
		{
			_isAuthenticated = false;
			_socketId = -1;
			_nextMessageId = 1;
			_maxReceivedMessageId = 0;
			_unreceivedMessageIds.Clear();
			// Example: the queue holds id 4 (spanReconnect) and id 5 (not). Id 5 is dropped, id 4
			// is renumbered to 1, and _nextMessageId ends at 2.
			_messagesWaitingAck.RemoveAll(x => !x.SpanReconnect);
			// Kept messages take new ids, as the new socket counts again from 1.
			_messagesWaitingAck.ForEach(x => x.Message.Id = _nextMessageId++);
			_isSocketPingInProgress = false;
			Uri uri = new Uri("wss://" + _hostname + "/api/ws/single");
			createInternalSocket(uri);
		}

		/// <summary>
		/// Used both for new sessions and for resumes. The connect and request timeouts are both 9
		/// s, the same limits as the recovery ping. Callbacks are attached before Open so no early
		/// event is missed.
		/// </summary>
		private void createInternalSocket (Uri uri)
		{
			_internalSocket = new WebSocket(uri);
			_internalSocket.InternalRequest.ConnectTimeout = TimeSpan.FromSeconds (9);
			_internalSocket.InternalRequest.Timeout = TimeSpan.FromSeconds (9);
			setupInternalSocketCallbacks();
			openInternalSocket();
		}

		// --------------------------------------------
		// SEND AND RECEIVE MESSAGES
		// --------------------------------------------

		public APISocketMessageReceiver PersistentReceiver()
		{
			// The socket keeps only a weak reference to the handler data, while the returned
			// receiver holds the strong one. Once the caller drops the receiver, its handlers stop
			// being called and loopThroughReceivers prunes the entry.
			MessageReceiverData handleData = new MessageReceiverData(this);
			_messageReceivers.Add(new WeakReference(handleData));
			return new APISocketMessageReceiver(handleData, false);
		}

		public APISocketMessageReceiver SceneReceiver()
		{
			// Same as PersistentReceiver, except that the receiver also hands its Clear method to
			// a scene unload detector.
			MessageReceiverData handleData = new MessageReceiverData(this);
			_messageReceivers.Add(new WeakReference(handleData));
			return new APISocketMessageReceiver(handleData, true);
		}

		/// <summary>
		/// Connection-loss callback. During connectivity recovery it fires once per outage, when no
		/// message has arrived for more than TimeSeconds. AlreadyCalled is reset whenever a new
		/// recovery starts.
		/// </summary>
		public class Timeout
		{
			public float TimeSeconds { get; set; }
			public Action Callback { get; set; }
			public bool AlreadyCalled { get; set; }
		}

		/// <summary>
		/// One-shot wait for a message name. The first matching message runs SuccessCallback and
		/// removes the entry. If more than TimeoutSeconds pass after StartTime on the socket clock
		/// first, FailCallback runs and the entry is removed.
		/// </summary>
		public class ExpectedMessage
		{
			public string Message { get; set; }
			public float StartTime { get; set; }
			public float TimeoutSeconds { get; set; }
			public Action<string> SuccessCallback { get; set; }
			public Action FailCallback { get; set; }
		}

		/// <summary>
		/// Handler tables for one receiver. ObservedMessages holds one callback per message name
		/// per receiver. Several receivers may observe the same name, and all of them are called.
		/// </summary>
		public class MessageReceiverData
		{
			public APISocket Socket { get; set; }
			public Dictionary<string, Action<string>> ObservedMessages = new Dictionary<string, Action<string>>();
			public ListEnumerationManager<ExpectedMessage> ExpectedMessages = new ListEnumerationManager<ExpectedMessage>();
			public ListEnumerationManager<Timeout> Timeouts = new ListEnumerationManager<Timeout>();
			public ListEnumerationManager<Action> OpenObservers = new ListEnumerationManager<Action>();
			public ListEnumerationManager<Action> OpenAndAuthenticatedObservers = new ListEnumerationManager<Action>();
			public ListEnumerationManager<Action> RecoRefusedObservers = new ListEnumerationManager<Action>();
			public ListEnumerationManager<Action<int>> NewSocketIdObservers = new ListEnumerationManager<Action<int>>();
			public ListEnumerationManager<Action> ConnectionBrokenObservers = new ListEnumerationManager<Action>();

			public MessageReceiverData(APISocket socket)
			{
				Socket = socket;
			}
		}

		public class APISocketMessageReceiver
		{
			private MessageReceiverData _handleData;
			private bool _isSceneReceiver;

			public APISocketMessageReceiver(MessageReceiverData handleData, bool clearOnSceneUnload)
			{
				_handleData = handleData;
				_isSceneReceiver = clearOnSceneUnload;

				if (clearOnSceneUnload)
				{
					new SceneUnloadDetector(Clear);
				}
			}

			/// <summary>
			/// Dictionary.Add throws ArgumentException if this receiver already observes the name.
			/// The message's data is ignored.
			/// </summary>
			public void On(string message, Action callback)
			{
				_handleData.ObservedMessages.Add(
					message,
					json => callback()
				);
			}

			/// <summary>
			/// D is itself a JSON string, so it is deserialized a second time here. An exception
			/// from this or from the callback is caught and logged by socket_OnMessage, and it also
			/// stops delivery of that message to any receivers not yet visited.
			/// </summary>
			public void On<TMessageData>(string message, Action<TMessageData> callback)
			{
				_handleData.ObservedMessages.Add(
					message,
					json => callback(JsonConvert.DeserializeObject<TMessageData>(json))
				);
			}

			/// <summary>
			/// StartTime is taken now from the socket clock, so the default 10 s timeout counts
			/// from registration. repeatExpectorsCheck enforces it, and a refused resume fails
			/// every pending expectation at once.
			/// </summary>
			public void Expect(string message, Action success, Action fail, float timeoutSeconds = 10)
			{
				_handleData.ExpectedMessages.Add(new ExpectedMessage() {
					Message = message,
					StartTime = _handleData.Socket.GetSocketTime(),
					SuccessCallback = json => success(),
					FailCallback = fail,
					TimeoutSeconds = timeoutSeconds
				});
			}

			public void Expect<TMessageData>(string message, Action<TMessageData> success, Action fail, float timeoutSeconds = 10)
			{
				_handleData.ExpectedMessages.Add(new ExpectedMessage() {
					Message = message,
					StartTime = _handleData.Socket.GetSocketTime(),
					SuccessCallback = json => success(JsonConvert.DeserializeObject<TMessageData>(json)),
					FailCallback = fail,
					TimeoutSeconds = timeoutSeconds
				});
			}

			/// <summary>
			/// The entry is not removed after it fires, so it can fire again in a later outage.
			/// </summary>
			public void Timeout(float seconds, Action callback)
			{
				_handleData.Timeouts.Add(new Timeout() {
					TimeSeconds = seconds,
					Callback = callback
				});
			}

			public void RecoRefused(Action callback)
			{
				_handleData.RecoRefusedObservers.Add(callback);
			}

			/// <summary>
			/// Called with the new id each time the server assigns one, which happens on every
			/// fresh session, including after a refused resume.
			/// </summary>
			public void NewSocketId(Action<int> callback)
			{
				_handleData.NewSocketIdObservers.Add(callback);
			}

			/// <summary>
			/// Open observers run when a socket id is assigned or a resume is accepted, not when
			/// the transport connects.
			/// </summary>
			public void OnOpen(Action callback)
			{
				_handleData.OpenObservers.Add(callback);
			}

			/// <summary>
			/// These observers also run when authentication is refused (authresult false), so the
			/// callback has to check IsAuthenticated.
			/// </summary>
			public void OnOpenAndAuthenticated(Action callback)
			{
				_handleData.OpenAndAuthenticatedObservers.Add(callback);
			}

			public void ConnectionBroken(Action callback)
			{
				_handleData.ConnectionBrokenObservers.Add(callback);
			}

			/// <summary>
			/// Empties the tables but keeps the data registered with the socket, so the same
			/// receiver can be used again. The socket's weak entry goes away only after the data
			/// itself is collected.
			/// </summary>
			public void Clear()
			{
				if (!_isSceneReceiver)
				{
					Logger.Current.Info("Clearing persistent socket receiver, with the following observers: {0} messages, {1} timeouts, {2} reco refused, {3} connection broken, {4} open {5} open and auth, {6} expect, {7} new socket id.", _handleData.ObservedMessages.Count, _handleData.Timeouts.Count, _handleData.RecoRefusedObservers.Count, _handleData.ConnectionBrokenObservers.Count, _handleData.OpenObservers.Count, _handleData.OpenAndAuthenticatedObservers.Count, _handleData.ExpectedMessages.Count, _handleData.NewSocketIdObservers.Count);
				}

				_handleData.ExpectedMessages.Clear();
				_handleData.ObservedMessages.Clear();
				_handleData.Timeouts.Clear();
				_handleData.RecoRefusedObservers.Clear();
				_handleData.ConnectionBrokenObservers.Clear();
				_handleData.OpenObservers.Clear();
				_handleData.OpenAndAuthenticatedObservers.Clear();
				_handleData.NewSocketIdObservers.Clear();
			}
		}

		/// <summary>
		/// Wire format of server messages. Soc is the socket id the server addressed, Id is the
		/// server's per-socket message number, M is the name and D is the payload as a JSON string.
		/// </summary>
		private class DownstreamSocketMessage
		{
			public int Soc { get; set; }
			public int Id { get; set; }
			public string M { get; set; }
			public string D { get; set; }
		}

		/// <summary>
		/// Client message. D is serialized inline as an object, and Id stays 0 for untracked
		/// messages such as ack and ping.
		/// </summary>
		private class UpstreamSocketMessage
		{
			public int Soc { get; set; }
			public int Id { get; set; }
			public string M { get; set; }
			public object D { get; set; }
		}

		/// <summary>
		/// SendTimeS is set anew on every resend, because internalSend creates a new entry, so the
		/// 5 s resend timer restarts each time.
		/// </summary>
		private class UpstreamSocketMessageInQueue
		{
			public bool SpanReconnect { get; set; }
			public UpstreamSocketMessage Message { get; set; }
			public float SendTimeS { get; set; }
			public Action AckCallback { get; set; }
		}

		/// <summary>
		/// Only this entry point clears _isAuthenticated before authenticating. The credentials are
		/// kept in fields so authenticate can send them again on a new session.
		/// </summary>
		public void LoginWithEmail(string email, string password)
		{
			_isAuthenticated = false;
			_loginType = ELoginType.Password;
			_authEmail = email;
			_authPassword = password;
			tryAuthenticate();
		}

		/// <summary>
		/// A login type that authenticate does not handle makes it throw NotImplementedException.
		/// If authentication was deferred, that throw happens inside socket_OnMessage and is logged
		/// there.
		/// </summary>
		public void LoginOrRegisterWithSocial(ELoginType loginType, string socialId, string socialUsername)
		{
			_loginType = loginType;
			_socialId = socialId;
			_socialUsername = socialUsername;
			tryAuthenticate();
		}

		public void LoginWithSocial(ELoginType loginType, string socialId)
		{
			_loginType = loginType;
			_socialId = socialId;
			_socialUsername = null;
			tryAuthenticate();
		}

		/// <summary>
		/// A null token selects registration (ac:tr) in authenticate.
		/// </summary>
		public void RegisterWithToken()
		{
			_loginType = ELoginType.DeviceToken;
			_loginToken = null;
			tryAuthenticate();
		}
		
		public void LoginWithToken(string token)
		{
			_loginType = ELoginType.DeviceToken;
			_loginToken = token;
			tryAuthenticate();
		}

		/// <summary>
		/// IsOpen also requires an assigned socket id. Before the server's "socket id" or "reco
		/// accepted" reply, authentication is therefore deferred and then sent from
		/// authenticateSocketIfWaiting.
		/// </summary>
		private void tryAuthenticate()
		{
			if (IsOpen)
			{
				_log.Info("authenticating socket now since socket is open...");
				authenticate();
			}
			else
			{
				_log.Info("waiting for socket to be open before authenticating...");
				_waitingSocketOpenForAuth = true;
			}
		}

		private void authenticateSocketIfWaiting()
		{
			if (_waitingSocketOpenForAuth)
			{
				_log.Info("socket is now open, will authenticate");
				authenticate();
				_waitingSocketOpenForAuth = false;
			}
		}

		/// <summary>
		/// Chooses the message from _loginType. Password logins use "auth", GameCenter and
		/// GooglePlayGameServices use "autologin", and device tokens use "ac:tr" or "ac:tl". All of
		/// them are tracked sends.
		/// </summary>
		private void authenticate()
		{
			string authMessage = string.Empty;

			if (_loginType == ELoginType.Password)
			{
				authMessage = "email user " + _authEmail;
				Send("auth", new { LoginType = _loginType, Email = _authEmail, Password = _authPassword });
			}
			else if (_loginType == ELoginType.GameCenter || _loginType == ELoginType.GooglePlayGameServices)
			{
				authMessage = "social user " + _socialUsername;
				Send("autologin", new { LoginType = _loginType, SocialId = _socialId, SocialUsername = _socialUsername });
			}
			else if (_loginType == ELoginType.DeviceToken)
			{
				// Example: RegisterWithToken leaves _loginToken null and sends ac:tr. The ac:tlr
				// reply stores the returned token, so the next authentication on a new session
				// sends ac:tl with it.
				bool isRegister = _loginToken == null;

				if (isRegister)
				{
					authMessage = "token register";
					Send("ac:tr");
				}
				else
				{
					authMessage = "token login";
					Send("ac:tl", new { Token = _loginToken });
				}
			}
			else
			{
				throw new NotImplementedException("Login type" + _loginType + " not implemented");
			}

			_log.Info("sent authentication message for {0}...", authMessage);
		}

		public void Shutdown()
		{
			// Stops everything that could reopen the socket: the recovery repeater, the health
			// check and any HTTP ping still running. The expectors check keeps running.
			stopConnectivityRecovery();

			if (_socketHealthCheckRepeaterId >= 0)
			{
				_persistentRepeater.StopRepeat(_socketHealthCheckRepeaterId);
				_socketHealthCheckRepeaterId = -1;
			}

			if (_currentRecoveryPing != null)
			{
				_currentRecoveryPing.Cancel();
			}

			closeAndCleanupInternalSocket();

			// Open subscribes again.
			_persistentMbed.UnSubscribe(this);
		}


		// --------------------------------------------
		// WEBSOCKET CALLBACK HANDLERS
		// --------------------------------------------

		private void setupInternalSocketCallbacks()
		{
			// Handlers are added here and reset to null in cleanupClosedInternalSocket, so a
			// replaced socket cannot call back into this instance.
			_internalSocket.OnMessage += new OnWebSocketMessageDelegate(socket_OnMessage);
			_internalSocket.OnBinary += (soc, dat) => _log.Info("binary data received on socket");
			// A close by the server is only logged here. The health check's silence limit detects
			// it later.
			_internalSocket.OnClosed += (soc, code, message) => _log.Info("socket was closed by the server with code {0} and message \"{1}\".", code, message);
			_internalSocket.OnError += new OnWebSocketErrorDelegate(socket_OnError);
			_internalSocket.OnOpen += new OnWebSocketOpenDelegate(socket_OnOpen);
		}


		/// <summary>
		/// A first error marks the connection broken and delays the first recovery ping by 5. An
		/// error while already broken matters only if a socket open is still pending.
		/// </summary>
		private void socket_OnError (WebSocket soc, Exception exc)
		{
			if (exc == null)
			{
				_log.Info("Socket error with null exception");
			}
			else
			{
				string excMessage = "Socket error with message: " + exc.Message;

				if (!string.IsNullOrEmpty(exc.StackTrace))
				{
					excMessage += Environment.NewLine + exc.StackTrace;
				}

				_log.Info(excMessage);
			}

			if (!_isConnectionBroken)
			{
				_log.Info("setting connection broken because of socket error");
				setConnectionBroken(true, 5);
			}
			else
			{
				if (_isTryingToOpenSocket)
				{
					// reconnect has already stopped the recovery repeater and the health check is
					// off. Clearing the flag lets setConnectionBroken run again, so a failed
					// resume restarts recovery at once and tells ConnectionBroken observers again;
					// without this, nothing would retry.
					_isConnectionBroken = false;
					setConnectionBroken(true, 0);
				}
			}
		}

		/// <summary>
		/// The transport is connected, but observers are not told yet. A new session first asks for
		/// its socket id, while a resume (socket id already set) waits for "reco accepted" or the
		/// refusal. Refreshing the working-connection time keeps the health check from counting the
		/// outage just ended.
		/// </summary>
		private void socket_OnOpen (WebSocket soc)
		{
			try
			{
				_isTryingToOpenSocket = false;
				_isConnectionBroken = false;
				_latestKnowTimeOfWorkingConnection = GetSocketTime();
				_log.Info("socket is now open");

				if (_socketHealthCheckRepeaterId < 0)
				{
					_log.Info("launching the health check repeater");
					startHealthCheckRepeater();
				}
				else
				{
					_log.Info("health check repeater wasn't launched because it's already running");
				}

				if (_socketId <= 0)
				{
					Send("get socket id");
				}
			}
			catch (Exception exc)
			{
				string fullError = exc.Message;

				if (!string.IsNullOrEmpty(exc.StackTrace))
				{
					fullError += Environment.NewLine + Environment.NewLine + exc.StackTrace;
				}

				_log.Error("An exception occured in socket_OnOpen\r\n\r\nError:\r\n{0}", fullError);
			}
		}

		/// <summary>
		/// SocketHash is sent back in the resume URL together with SocketId.
		/// </summary>
		private class SocketIdResponse
		{
			public int SocketId { get; set; }
			public string SocketHash { get; set; }
		}

		private void notifyOpenObservers ()
		{
			loopThroughReceivers((receiver) =>
			{
				receiver.OpenObservers.Foreach((observer) =>
				{
					observer();
				});
			});
		}
		
		/// <summary>
		/// Parses the envelope, handles ack and pong, acks everything else, filters duplicates by
		/// id, then handles the session and login messages itself. Other names go to the receivers'
		/// observers and expectations. Any exception is logged with the raw message and the message
		/// is dropped.
		/// </summary>
		private void socket_OnMessage (WebSocket soc, string msg)
		{
			string rawJson = string.Empty;
			
			try
			{
				bool messageHandled = false;
				DownstreamSocketMessage messageAndData = JsonConvert.DeserializeObject<DownstreamSocketMessage>(msg);
				// Any parsed message, even an ack or a duplicate, counts as proof that the
				// connection works.
				_latestKnowTimeOfWorkingConnection = GetSocketTime();

				// A mismatch is only logged and the message is still processed. The refusal
				// message is exempt from this check.
				if (_socketId > 0 && messageAndData.M != _recoRefusedMessage && messageAndData.Soc != _socketId)
				{
					_log.Error("received a message which was meant for another socket id, message socket id is " + messageAndData.Soc + " client socket id is " + _socketId);
				}

				if (messageAndData.M == "ack")
				{
					messageHandled = true;
					// D carries the id of the acked message. A late or repeated ack for an id that
					// is no longer queued is only logged.
					int messageId = JsonConvert.DeserializeObject<int>(messageAndData.D);
					var ack = _messagesWaitingAck.Find(x => x.Message.Id == messageId);

					if (ack != null)
					{
						_log.Info("Received ack for message \"{0}\" with id {1}", ack.Message.M, ack.Message.Id);
						_messagesWaitingAck.Remove(ack);

						if (ack.AckCallback != null)
						{
							ack.AckCallback();
						}
					}
					else
					{
						_log.Info("Message for ack wasn't found in queue (id: {0})", messageId);
					}
				}
				else if (messageAndData.M == "pong")
				{
					// Clears the ping flag so the health check may ping again.
					_isSocketPingInProgress = false;
					messageHandled = true;
				}
				else
				{
					bool ignoreMessage = false;

					_log.Info("sending ack for message \"{0}\" with id {1}", messageAndData.M, messageAndData.Id);
					// Every other message is acked, including duplicates that are then ignored.
					// The ack is untracked, so it has no id and is never queued.
					internalSend("ack", messageAndData.Id);

					// Example: the max received id is 3 and id 7 arrives. Ids 4, 5 and 6 are
					// recorded as unreceived and 7 is processed. A later 5 is removed from the set
					// and processed, while a second 5 is at or below the max and not in the set,
					// so it is ignored.
					if (messageAndData.Id > _maxReceivedMessageId + 1)
					{
						_log.Info("there is a gap between the received message id ({0}) and the max message id received until now ({1}), so we'll add {2} unreceived message ids to the list", messageAndData.Id, _maxReceivedMessageId, messageAndData.Id - (_maxReceivedMessageId + 1));

						for (int skippedMessageId = _maxReceivedMessageId + 1; skippedMessageId < messageAndData.Id; skippedMessageId++)
						{
							// These ids are all above the old max, while every stored id is at or
							// below it, so Add cannot meet an existing key.
							_unreceivedMessageIds.Add(skippedMessageId, null);
						}
					}
					else
					{
						bool isMessageIdUnreceived = false;

						if (_unreceivedMessageIds.Count > 0 && _unreceivedMessageIds.ContainsKey(messageAndData.Id))
						{
							isMessageIdUnreceived = true;
							_unreceivedMessageIds.Remove(messageAndData.Id);
						}

						if (messageAndData.Id <= _maxReceivedMessageId && !isMessageIdUnreceived)
						{
							messageHandled = true;
							_log.Info("message \"{0}\" with id {1} was already received, therefore it will be ignored", messageAndData.M, messageAndData.Id);
							ignoreMessage = true;
						}
					}

					// After this, every stored unreceived id is below _maxReceivedMessageId, the
					// value reconnect puts in the resume URL.
					_maxReceivedMessageId = Math.Max(_maxReceivedMessageId, messageAndData.Id);

					if (!ignoreMessage)
					{
						_log.Info("received message \"{0}\"", messageAndData.M);

						if (messageAndData.M == "socket id")
						{
							// A fresh session opened by reconnect is answered with a socket id,
							// not "reco accepted". The flag has to be cleared here or IsOpen would
							// stay false.
							if (_isTryingToReconnect)
							{
								_log.Info("received socket id while was trying to reconnect, setting _isTryingToReconnect to false to fix the bug");
								_isTryingToReconnect = false;
							}

							messageHandled = true;
							var response = JsonConvert.DeserializeObject<SocketIdResponse>(messageAndData.D);

							// The id is set before observers and authentication run, because
							// IsOpen requires it and every send stamps it into Soc.
							_socketId = response.SocketId;
							_socketHash = response.SocketHash;
							_log.Info("Received socket id from server: {0}", _socketId);

							notifyOpenObservers();
							authenticateSocketIfWaiting();
							loopThroughReceivers((receiver) =>
							{
								receiver.NewSocketIdObservers.Foreach((observer) =>
								{
									observer(_socketId);
								});
							});

							// Sent on every new session. The offset is in minutes: UTC+2 gives
							// 120.
							Send("client info", new { Version = _socketVersion, AppVersion = _appVersion, OS = SystemInfo.operatingSystem, Model = SystemInfo.deviceModel, TimezoneOffsetMinutesUtc = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes });
						}
						else if (messageAndData.M == "reco accepted")
						{
							_isTryingToReconnect = false;
							messageHandled = true;
							// Queued messages are resent with their old ids before observers run,
							// so they go out ahead of anything the observers send.
							sendQueuedMessages();
							notifyOpenObservers();
							authenticateSocketIfWaiting();
						}
						else if (messageAndData.M == _recoRefusedMessage)
						{
							_isTryingToReconnect = false;
							messageHandled = true;
							stopHealthCheckRepeater();

							// This is read before createCompletelyNewSocket resets
							// _isAuthenticated. The stored credentials are then sent again once
							// the new socket id arrives.
							if (_isAuthenticated)
							{
								_waitingSocketOpenForAuth = true;
							}

							closeAndCleanupInternalSocket();
							createCompletelyNewSocket();
							loopThroughReceivers((receiver) =>
							{
								receiver.RecoRefusedObservers.Foreach((observer) =>
								{
									observer();
								});
							});
							// Expectations from the refused session are failed, not carried over,
							// and every table is emptied.
							failAllExpectorsBecauseRecoRefused();
						}
						else if (messageAndData.M == "authresult")
						{
							messageHandled = true;
							// D holds a JSON boolean. On refusal the constructor's callback runs,
							// and the open-and-authenticated observers run in both cases.
							_isAuthenticated = JsonConvert.DeserializeObject<bool>(messageAndData.D);

							if (_isAuthenticated)
							{
								_log.Info("authentication successful");
							}
							else
							{
								_log.Info("authentication refused");
								_authenticationRefusedCallback();
							}

							notifyOpenAndAuthenticated();
						}
						else if (messageAndData.M == "ac:tlr")
						{
							messageHandled = true;
							_isAuthenticated = true;
							APIUserModel user = JsonConvert.DeserializeObject<APIUserModel>(messageAndData.D);
							_loginToken = user.Token;
							OnSuccessfulAutoLoginOrTokenLogin(user);
							notifyOpenAndAuthenticated();
						}
						else if (messageAndData.M == "ac:tlf")
						{
							messageHandled = true;
							// A rejected token login falls back to registering a new token
							// (ac:tr).
							RegisterWithToken();
						}
						else if (messageAndData.M == "autologinresult")
						{
							messageHandled = true;
							var user = JsonConvert.DeserializeObject<APIUserModel>(messageAndData.D);
							_isAuthenticated = true;
							_log.Info("autologin successful");
							OnSuccessfulAutoLoginOrTokenLogin(user);
							notifyOpenAndAuthenticated();
						}
						else
						{
							int callbackCount = 0;

							loopThroughReceivers((receiverData) =>
							{
								Action<string> callback;
								bool hasMessageCallback = receiverData.ObservedMessages.TryGetValue(messageAndData.M, out callback);

								if (hasMessageCallback)
								{
									messageHandled = true;

									// callbackCount spans all receivers, so the warning counts how
									// many receivers observe this name.
									if (callbackCount > 0)
									{
										_log.Warning("{2} callbacks registered for message {0} with id {1}", messageAndData.M, messageAndData.Id, callbackCount + 1);
									}

									callback(messageAndData.D);
									callbackCount++;
								}

								// Every matching expectation in every receiver succeeds and is
								// removed, not only the first.
								receiverData.ExpectedMessages.Foreach((expect) =>
								{
									if (expect.Message == messageAndData.M)
									{
										messageHandled = true;
										expect.SuccessCallback(messageAndData.D);
										receiverData.ExpectedMessages.Remove(expect);
									}
								});
							});
						}
					}
				}
		
				if (!messageHandled)
				{
					_log.Warning("Websocket message \"{0}\" was received but no observers were registered for it", messageAndData.M);
				}
			}
			catch (Exception exc)
			{
				string fullError = exc.Message;

				if (!string.IsNullOrEmpty(exc.StackTrace))
				{
					fullError += Environment.NewLine + Environment.NewLine + exc.StackTrace + Environment.NewLine + Environment.NewLine + rawJson;
				}

				_log.Error("An exception occured in socket_OnMessage\r\n\r\nError:\r\n{0}\r\n\r\nMessage dump:\r\n{1}", fullError, msg);
			}
		}

		private void notifyOpenAndAuthenticated()
		{
			loopThroughReceivers((receiver) =>
			{
				receiver.OpenAndAuthenticatedObservers.Foreach((observer) =>
				{
					observer();
				});
			});
		}

		/// <summary>
		/// The queue is copied and cleared first, because a tracked internalSend adds a new entry
		/// for each message. Each message keeps its id, spanReconnect flag and ack callback, but
		/// gets the current socket id and a new send time.
		/// </summary>
		private void sendQueuedMessages()
		{
			if (_messagesWaitingAck.Count > 0)
			{
				_log.Info("{0} messages in queue, either because no ack was received or connection was broken upon sending, will send them again", _messagesWaitingAck.Count);
				var messagesToSend = new List<UpstreamSocketMessageInQueue>(_messagesWaitingAck);
				_messagesWaitingAck.Clear();

				foreach (UpstreamSocketMessageInQueue messageInQueue in messagesToSend)
				{
					internalSend(messageInQueue.Message.M, messageInQueue.Message.D, true, messageInQueue.Message.Id, messageInQueue.SpanReconnect, messageInQueue.AckCallback);
				}
			}
		}

		private void sendTimedOutQueuedMessages()
		{
			// Skipped while a reconnect is pending, because "reco accepted" resends the whole
			// queue. Example: a message sent at 20.0 s and still unacked at 25.5 s has 5.5 > 5
			// elapsed, so it is resent with the same id and SendTimeS 25.5.
			if(!_isTryingToReconnect)
			{
				List<UpstreamSocketMessageInQueue> messagesWaitingAckTimedOut = null;
				float now = GetSocketTime();

				foreach (UpstreamSocketMessageInQueue messageWaitingAck in _messagesWaitingAck)
				{
					float elapsed = now - messageWaitingAck.SendTimeS;

					if (elapsed > 5)
					{
						if (messagesWaitingAckTimedOut == null)
						{
							messagesWaitingAckTimedOut = new List<UpstreamSocketMessageInQueue>();
						}

						messagesWaitingAckTimedOut.Add(messageWaitingAck);
						_log.Info("message {0} with id {1} was sent {2}ms ago and no ack was received, we'll resend it", messageWaitingAck.Message.M, messageWaitingAck.Message.Id, elapsed);
					}
				}

				// Matches are collected first because removing them from _messagesWaitingAck
				// inside the foreach would throw.
				if (messagesWaitingAckTimedOut != null)
				{
					foreach (UpstreamSocketMessageInQueue timedOutMessage in messagesWaitingAckTimedOut)
					{
						_messagesWaitingAck.Remove(timedOutMessage);
						internalSend(timedOutMessage.Message.M, timedOutMessage.Message.D, true, timedOutMessage.Message.Id, timedOutMessage.SpanReconnect, timedOutMessage.AckCallback);
					}
				}
			}
		}

		// --------------------------------------------
		// REPEATERS
		// --------------------------------------------

		private int _socketVersion = 1;
		/// <summary>
		/// A repeater id of -1 means that repeater is not running.
		/// </summary>
		private int _socketHealthCheckRepeaterId = -1;
		private int _connectivityRecoveryRepeaterId = -1;
	
		
		/// <summary>
		/// Walks receivers in registration order and removes collected ones in place. On a removal
		/// the index and count step back so no entry is skipped. Receivers added by a callback
		/// during the walk lie beyond the captured count and are not visited in this pass.
		/// </summary>
		private void loopThroughReceivers (Action<MessageReceiverData> callback)
		{
			int numberOfReceivers = _messageReceivers.Count;
			
			for (int i = 0; i < numberOfReceivers; i++)
			{
				var weakRef = _messageReceivers[i];

				if (!weakRef.IsAlive)
				{
					_messageReceivers.RemoveAt(i);
					i--;
					numberOfReceivers--;
				}
				else
				{
					var receiverData = (MessageReceiverData)weakRef.Target;
					callback(receiverData);
				}
			}
		}

		private void startHealthCheckRepeater ()
		{
			_socketHealthCheckRepeaterId = _persistentRepeater.Repeat(repeatedSocketHealthCheck, 1, -1, "health check");
		}
		
		/// <summary>
		/// Example: the last message arrived at 100 s. A check at 106 s sends one ping and sets the
		/// flag. If neither the pong nor any other message arrives, the first check after 110 s
		/// marks the connection broken and starts recovery with a first-ping delay of 5.
		/// </summary>
		private void repeatedSocketHealthCheck ()
		{
			if (!_isConnectionBroken)
			{
				float timeSinceLastEvidenceOfWorkingConnection = GetTimeSinceLastEvidenceOfWorkingConnection();

				if (timeSinceLastEvidenceOfWorkingConnection > 10)
				{
					_log.Info("{0} seconds elapsed sinced latest received message, which is more than 10 seconds, so we're marking the connection as broken", timeSinceLastEvidenceOfWorkingConnection);
					setConnectionBroken(true, 5);
				}
				else if (timeSinceLastEvidenceOfWorkingConnection > 5 && !_isSocketPingInProgress)
				{
					_isSocketPingInProgress = true;
					internalSend("ping");
				}

				// Timed-out messages are resent only while the connection is considered working.
				sendTimedOutQueuedMessages();
			}
		}
		
		private void stopHealthCheckRepeater ()
		{
			if (_socketHealthCheckRepeaterId >= 0)
			{
				_persistentRepeater.StopRepeat(_socketHealthCheckRepeaterId);
				_socketHealthCheckRepeaterId = -1;
			}
		}

		public float GetTimeSinceLastEvidenceOfWorkingConnection()
		{
			// _latestKnowTimeOfWorkingConnection is refreshed on socket open and on every parsed
			// message.
			float now = GetSocketTime();
			return now - _latestKnowTimeOfWorkingConnection;
		}

		// --------------------------------------------
		// RECOVERY
		// --------------------------------------------

		public float GetSocketTime()
		{
			// Millisecond resolution: 12345 ms elapsed gives 12.345.
			return _stopwatch.ElapsedMilliseconds / 1000f;
		}

		private void setConnectionBroken (bool startRecoveryRightNow = true, float delayBeforeFirstRecoveryPing = 0)
		{
			// Does nothing if the connection is already marked broken, so observers hear one
			// ConnectionBroken per outage unless socket_OnError clears the flag. The socket is
			// closed and the health check stopped before recovery starts and observers run.
			if (!_isConnectionBroken)
			{
				_isConnectionBroken = true;
				_isSocketPingInProgress = false;
				closeAndCleanupInternalSocket();
				_log.Info("Connection is now marked as broken");
				stopHealthCheckRepeater();

				if (startRecoveryRightNow)
				{
					startConnectivityRecovery(delayBeforeFirstRecoveryPing);
				}

				loopThroughReceivers((receiver) =>
				{
					receiver.ConnectionBrokenObservers.Foreach((observer) =>
					{
						observer();
					});
				});
			}
		}

		private void startConnectivityRecovery (float delayBeforeFirstPing)
		{
			// Guarded by both the flag and the repeater id, so repeated calls during one outage do
			// not stack repeaters. Resetting AlreadyCalled lets each Timeout fire once more in
			// this outage.
			if (!_isConnectivityRecoveryInProgress)
			{
				if (_connectivityRecoveryRepeaterId < 0)
				{
					_isConnectivityRecoveryInProgress = true;
					_log.Info("launching connectivity recovery repeater");
					_connectivityRecoveryRepeaterId = _persistentRepeater.Repeat(repeatedConnectivityRecovery, 10, delayBeforeFirstPing, "connectivity recovery");

					loopThroughReceivers((receiverData) =>
					{
						receiverData.Timeouts.Foreach((timeout) =>
						{
							if (timeout.AlreadyCalled)
							{
								timeout.AlreadyCalled = false;
							}
						});
					});
				}

				_log.Info("Connectivity recovery starting");
			}
		}

		private void repeatedConnectivityRecovery ()
		{
			// Each tick sends an HTTP ping. Timeouts are checked only on these ticks, so a
			// callback fires on the first tick after its silence limit, not exactly at it.
			if (_isConnectivityRecoveryInProgress)
			{
				sendConnectivityRecoveryPing();

				loopThroughReceivers((receiverData) =>
				{
					receiverData.Timeouts.Foreach((timeout) =>
					{
						float timeSinceLastEvidenceOfWorkingConnection = GetTimeSinceLastEvidenceOfWorkingConnection();

						if (!timeout.AlreadyCalled && timeSinceLastEvidenceOfWorkingConnection > timeout.TimeSeconds)
						{
							_log.Info("calling Timeout, timeSinceLastEvidenceOfWorkingConnection = {0}, Timeout = {1}, _latestKnowTimeOfWorkingConnection = {2}, current time = {3}", timeSinceLastEvidenceOfWorkingConnection, timeout.TimeSeconds, _latestKnowTimeOfWorkingConnection, GetSocketTime());
							timeout.AlreadyCalled = true;
							timeout.Callback();
						}
					});
				});
			}
		}

		private void stopConnectivityRecovery ()
		{
			if (_connectivityRecoveryRepeaterId >= 0)
			{
				_isConnectivityRecoveryInProgress = false;
				_persistentRepeater.StopRepeat(_connectivityRecoveryRepeaterId);
				_connectivityRecoveryRepeaterId = -1;
			}
		}

		private void sendConnectivityRecoveryPing ()
		{
			// Any successful reply counts, and its value is not read. A reply that arrives after
			// recovery was stopped does nothing, and an error is only logged, leaving the next
			// tick to retry.
			_currentRecoveryPing = _api.GET<bool>(
				"ping",
				(pingResult) =>
				{
					_currentRecoveryPing = null;

					if (_isConnectivityRecoveryInProgress)
					{
						_log.Info("recovery ping was successful, will reconnect");
						reconnect();
					}
				},
				code =>
				{
					_currentRecoveryPing = null;
					_log.Info("Recovery ping error");
					return true;
				},
				connectTimeoutMs: 9000,
				responseTimeoutMs: 9000
			);
		}

		private void closeAndCleanupInternalSocket ()
		{
			if (_internalSocket != null)
			{
				// Close is followed at once by handler removal.
				_internalSocket.Close();
				cleanupClosedInternalSocket();
			}
		}

		private void cleanupClosedInternalSocket ()
		{
			if (_internalSocket != null)
			{
				// With the handlers nulled, a closed socket that still raises events cannot affect
				// this instance. With _internalSocket null, internalSend only queues tracked
				// messages.
				_internalSocket.OnMessage = null;
				_internalSocket.OnBinary = null;
				_internalSocket.OnClosed = null;
				_internalSocket.OnError = null;
				_internalSocket.OnOpen = null;
				_internalSocket = null;
			}
		}

		private void reconnect ()
		{
			_log.Info("reconnecting...");
			// Set even for a fresh session. It is cleared by "socket id", "reco accepted" or the
			// refusal.
			_isTryingToReconnect = true;
			
			if (_socketId > 0)
			{
				// Example: socket 42 with max received id 17 resumes at /api/ws/reco/42/17/
				// followed by the socket hash.
				createInternalSocket(new Uri("wss://" + _hostname + string.Format("/api/ws/reco/{0}/{1}/{2}", _socketId, _maxReceivedMessageId, _socketHash)));
			}
			else
			{
				createCompletelyNewSocket();
			}

			// Recovery stops as soon as the open has started. If the open fails, socket_OnError
			// starts it again.
			stopConnectivityRecovery();
		}

		// --------------------------------------------
		// MESSAGE METHODS
		// --------------------------------------------

		private APISocket openInternalSocket ()
		{
			_log.Info("opening socket...");
			// Stays true until socket_OnOpen, which lets socket_OnError tell a failed open from a
			// later error.
			_isTryingToOpenSocket = true;
			_internalSocket.Open();
			return this;
		}

		/// <summary>
		/// Tracked by default: the message gets an id and stays queued until acked. It is resent on
		/// resume or after 5 s without an ack, and with spanReconnect it stays queued even across a
		/// fresh session.
		/// </summary>
		public void Send (string message, object data = null, bool track = true, bool spanReconnect = false, Action ackCallback = null)
		{
			internalSend(message, data, track, -1, spanReconnect, ackCallback);
		}

		/// <summary>
		/// A messageId of -1 takes the next id, while resends pass their existing id. Tracked
		/// messages are queued before sending, so with no socket they wait in the queue. Untracked
		/// ones are then lost.
		/// </summary>
		private void internalSend (string message, object data = null, bool trackResponseAck = false, int messageId = -1, bool spanReconnect = false, Action ackCallback = null)
		{
			var messageAndData = new UpstreamSocketMessage() {
				Soc = _socketId,
				M = message,
				D = data
			};
			
			if (trackResponseAck)
			{
				if (messageId < 0)
				{
					messageId = _nextMessageId;
					_nextMessageId++;
				}

				messageAndData.Id = messageId;
				_log.Info("Sending message \"{0}\" with id {1}", message, messageAndData.Id);
				_messagesWaitingAck.Add(
					new UpstreamSocketMessageInQueue() {
						Message = messageAndData,
						SendTimeS = GetSocketTime(),
						SpanReconnect = spanReconnect,
						AckCallback = ackCallback
					}
				);
			}
			
			if (_internalSocket != null)
			{
				string rawJson = JsonConvert.SerializeObject(messageAndData); 
				_internalSocket.Send(rawJson);
			}
		}

		// --------------------------------------------
		// EXPECTORS
		// --------------------------------------------

		private void repeatExpectorsCheck ()
		{
			// currentTime is read once per pass. Example: an Expect registered at 30 s with a 10 s
			// timeout fails on the first check after 40 s. The entry is removed before
			// FailCallback runs.
			float currentTime = GetSocketTime();

			loopThroughReceivers((receiver) =>
			{
				receiver.ExpectedMessages.Foreach((expect) =>
				{
					if (currentTime - expect.StartTime > expect.TimeoutSeconds)
					{
						receiver.ExpectedMessages.Remove(expect);
						expect.FailCallback();
					}
				});
			});
		}

		/// <summary>
		/// Fails every pending expectation in every receiver, then empties the tables.
		/// </summary>
		private void failAllExpectorsBecauseRecoRefused()
		{
			loopThroughReceivers((receiver) =>
			{
				receiver.ExpectedMessages.Foreach((expect) =>
				{
					expect.FailCallback();
				});
			
				receiver.ExpectedMessages.Clear();
			});
		}

		// --------------------------------------------
		// PUBLIC PROPERTIES
		// --------------------------------------------

		public bool IsOpen
		{
			get
			{
				// All of these must hold: a socket object, an assigned id, an open transport, no
				// broken mark and no pending reconnect. Each false read writes a log line.
				bool retValue = _internalSocket != null && _socketId > 0 && _internalSocket.IsOpen && !_isConnectionBroken && !_isTryingToReconnect;

				if (!retValue && _log != null)
				{
					_log.Info("Socket is not open, here is some debug info, _internalSocket null: {0}, _socketId: {1}, _internalSocket.IsOpen: {2}, _isConnectionBroken: {3}, _isTryingToReconnect: {4}", _internalSocket == null, _socketId, _internalSocket != null && _internalSocket.IsOpen, _isConnectionBroken, _isTryingToReconnect);
				}

				return retValue;
			}
		}

		public bool IsAuthenticated
		{
			get
			{
				// Reset on each fresh session and by LoginWithEmail. Set by authresult, ac:tlr and
				// autologinresult.
				return _isAuthenticated;
			}
		}

		public bool IsTryingToReconnect
		{
			get
			{
				return _isTryingToReconnect;
			}
		}

		public int SocketId
		{
			get
			{
				return _socketId;
			}
		}

		// --------------------------------------------
		// PRIVATE PROPERTIES
		// --------------------------------------------
		private WebSocket _internalSocket;
		private bool _isAuthenticated;
		private ILogger _log;
		/// <summary>
		/// Weak references to MessageReceiverData, pruned lazily by loopThroughReceivers.
		/// </summary>
		private List<WeakReference> _messageReceivers;
		private int _socketId;
		private string _socketHash;
		private Action _authenticationRefusedCallback;
		private string _hostname;
		/// <summary>
		/// Next id for a tracked upstream message; restarts at 1 on each fresh session.
		/// </summary>
		private int _nextMessageId;
		/// <summary>
		/// Tracked messages not yet acked, in send order; the key for acks is Message.Id.
		/// </summary>
		private List<UpstreamSocketMessageInQueue> _messagesWaitingAck;
		private UnityPersistenInvoker _persistentRepeater;
		private float _latestKnowTimeOfWorkingConnection;
		private bool _isConnectionBroken;
		private APIAccessor _api;
		private bool _isConnectivityRecoveryInProgress;
		/// <summary>
		/// Highest server message id seen on this session; 0 until one arrives.
		/// </summary>
		private int _maxReceivedMessageId;
		private Dictionary<int, object> _unreceivedMessageIds;
		private bool _isSocketPingInProgress;
		private APIRequest _currentRecoveryPing;
		/// <summary>
		/// Set when authentication was asked for before the session had an id, or after a refused
		/// resume of an authenticated session.
		/// </summary>
		private bool _waitingSocketOpenForAuth;							   
		private string _authEmail;
		private string _authPassword;
		private IMonoBehaviourEventDispatcher _persistentMbed;
		private Stopwatch _stopwatch;
		private ELoginType _loginType;
		private string _socialId;
		private string _socialUsername;
		private bool _isTryingToOpenSocket;
		private bool _isTryingToReconnect;
		private string _appVersion;
		private string _loginToken;
		/// <summary>
		/// Also exempt from the socket id mismatch check in socket_OnMessage.
		/// </summary>
		private string _recoRefusedMessage = "reco refused";
	}
}

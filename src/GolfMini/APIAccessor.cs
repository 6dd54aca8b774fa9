/*
 * Client for an HTTPS JSON API plus a persistent socket. Construction starts a handshake that
 * sends the app version; a compatible answer opens the socket and raises OnSuccessfulHandshake,
 * and any failure schedules another handshake. POST and GET build a request, optionally under the
 * authenticated route with the stored login credentials, and serialize a body to JSON. A 200
 * response body is deserialized for the success callback, while anything else goes to the caller's
 * error handler and then OnUnhandledError, and a 401 on an authenticated call also raises
 * OnAuthenticationRefused.
 */
using Talletra.Logging;
using Newtonsoft.Json;
using System;
using System.Text;
using UnityEngine;
using BestHTTP;
using BestHTTP.Authentication;
using BestHTTP.Cookies;
using BestHTTP.SocketIO;
using Talletra;

namespace GolfMini
{
	public class APIAccessor
	{
		public event Action OnSuccessfulHandshake = () => { };
		public event Action<bool, string, string> OnNewVersionAvailable = (a, b, c) => { };
		public event Action OnAuthenticationRefused;
		public event Action<int> OnUnhandledError;

		private ILogger _log;
		private string _hostname;
		private string _login;
		private string _password;
		private APISocket _persistentSocket;
		private bool _useWebSocket;
		private IDelayedMethodInvoker _delayed;
		private float _tPreviousHandshakeTrial;
		private bool _isServerVersionIncompatible;
		private string _appVersion;
		private bool _successfulHandshakeHasBeenMade;

		public bool SuccessfulHandshakeHasBeenMade { get { return _successfulHandshakeHasBeenMade; } }

		public bool IsServerVersionIncompatible { get { return _isServerVersionIncompatible; } }
		public APISocket Socket { get { return _persistentSocket; } }

		public APIAccessor(string hostname, IMonoBehaviourEventDispatcher persistentMbed, GMPreference<bool> useWebSocketPref, IDelayedMethodInvoker delayed, string appVersion)
		{
			_log = Logger.Current;
			_appVersion = appVersion;
			_hostname = hostname;
			_delayed = delayed;
			_useWebSocket = useWebSocketPref.Value;
			_persistentSocket = new APISocket(this, persistentMbed, _hostname, onAuthenticationRefused, appVersion);

			startHandshake();
		}

		private void startHandshake()
		{
			_tPreviousHandshakeTrial = UnityEngine.Time.unscaledTime;
            POST<APIHandshakeResult>("handshake",
                                     new
                                      {
				                        Version = _appVersion
				                      },
			                          res => {
				    _isServerVersionIncompatible = !res.IsClientVersionCompatible;
					// Raised for any latest version that differs from the app's, whether or not
					// the app is still compatible; an incompatible version only sets the flag and
					// leaves the socket closed.
					if (res.LatestClientVersion != _appVersion)
					{
						OnNewVersionAvailable(res.IsClientVersionCompatible, res.LatestClientVersion, _appVersion);
					}

					if (res.IsClientVersionCompatible)
					{
						_persistentSocket.Open();
						_successfulHandshakeHasBeenMade = true;
						OnSuccessfulHandshake();
					}
			}, code =>
			{
				float tCurrent = UnityEngine.Time.unscaledTime;
				// Spaces handshake attempts at least 9 s apart: a failure 3 s after the attempt
				// waits 6 s more, and one after 12 s waits the 0.1 s floor. Returning true marks
				// the error as handled.
				float waitTimeBeforeRequest = Math.Max(9 - (tCurrent - _tPreviousHandshakeTrial), 0.1f);

                _delayed.InvokeLater(startHandshake, waitTimeBeforeRequest);
				return true;
			}, authenticated: false, connectTimeoutMs: 9000, responseTimeoutMs: 9000);
		}

		/// <summary>
		/// Stores the credentials for later authenticated HTTP requests and logs the socket in with
		/// them.
		/// </summary>
		public void AuthenticateWithPassword(string login, string password)
		{
			_login = login;
			_password = password;

			_persistentSocket.LoginWithEmail(login, password);
		}


		private class APIHandshakeResult
		{
			public bool IsClientVersionCompatible { get; set; }
			public string LatestClientVersion { get; set; }
		}

		/// <summary>
		/// Negative timeouts keep the HTTP library's defaults; the request is sent before it is
		/// logged and wrapped.
		/// </summary>
		public APIRequest POST<TPostReturn>(string location, object objectToPost, Action<TPostReturn> success = null, Func<int, bool> error = null, bool authenticated = true, int connectTimeoutMs = -1, int responseTimeoutMs = -1)
		{
			HTTPRequest request = createRequest(location, HTTPMethods.Post, authenticated, connectTimeoutMs, responseTimeoutMs);
			addObjectAsJsonBody(objectToPost, request);
			sendRequest(request, success, error, authenticated);

			_log.Info("POST {0}", request.Uri);

			return new APIRequest(request);
		}

		public APIRequest GET<TGETReturn>(string location, Action<TGETReturn> success, Func<int, bool> error = null, bool authenticated = true, object body = null, int connectTimeoutMs = -1, int responseTimeoutMs = -1, bool reiterateOnError = false)
		{
			HTTPRequest request = null;
			APIRequest apiRequest = null;
			// Builds and sends a fresh HTTP request each time it runs, overwriting the captured
			// request so that a retry can hand it to the APIRequest.
			Action sendRequestAction = () =>
				{
					request = createRequest(location, HTTPMethods.Get, authenticated, connectTimeoutMs, responseTimeoutMs);
					if (body != null)
					{
						addObjectAsJsonBody(body, request);
					}
					sendRequest(request, success, error, authenticated);

					_log.Info("GET {0}", request.Uri);
				};

			// With retries on, the caller's error handler is replaced, so errors never reach it or
			// OnUnhandledError; each failure resends with attempts spaced 5 s apart, so a failure
			// 2 s in waits 3 s more.
			if (reiterateOnError)
			{
				float tPreviousTrial = UnityEngine.Time.unscaledTime;
				error = code => 
				{
					float tCurrent = UnityEngine.Time.unscaledTime;
					float waitTimeBeforeRequest = Math.Max(5 - (tCurrent - tPreviousTrial), 0.1f);

					_delayed.InvokeLater(() =>
					{
						// A request cancelled by the caller is not sent again.
						if (apiRequest.IsCancelled)
							return;
						tPreviousTrial = UnityEngine.Time.unscaledTime;
						sendRequestAction();
						apiRequest.ReplaceInternalRequest(request);
					}, waitTimeBeforeRequest);
					return true;
				};
			}

			sendRequestAction();

			// The retry closure reads apiRequest, which is assigned only after the first send.
			apiRequest = new APIRequest(request);
			return apiRequest;
		}

		private HTTPRequest createRequest(string location, HTTPMethods method, bool authenticated, int connectTimeoutMs, int responseTimeoutMs)
		{
			if (authenticated)
				location = "auth/" + location;

			var req = new HTTPRequest(new Uri(string.Format("https://{0}/api/{1}", _hostname, location)), method, true, null);
			req.DisableCache = true;
            if (connectTimeoutMs >= 0)
            {
                req.ConnectTimeout = new System.TimeSpan(0, 0, 0, 0, connectTimeoutMs);
            }
            if (responseTimeoutMs >= 0)
            {
                req.Timeout = new System.TimeSpan(0, 0, 0, 0, responseTimeoutMs);
            }
			return req;
		}

		private static void addObjectAsJsonBody(object objectToPost, HTTPRequest request)
		{
			var json = JsonConvert.SerializeObject(objectToPost);
			request.AddHeader("Content-Type", "application/json");
			request.RawData = Encoding.UTF8.GetBytes(json);
		}

		private void sendRequest<TReturn>(HTTPRequest request, Action<TReturn> success, Func<int, bool> error, bool authenticated)
		{
			// Credentials are read at send time, so requests sent before AuthenticateWithPassword
			// carry unset credentials.
			if (authenticated)
				request.Credentials = new Credentials(_login, _password);
	
			request.Callback = (req, res) =>
				{
					var errorMsg = (string)null;
					if(req.Exception != null)
					{
						errorMsg = string.Format("There was an exception on the request : {0}", req.Exception.Message);
					}
					else if(res != null)
					{
						// A 401 is logged and reported here but, not being 200, also falls through
						// to the error path below.
						if (res.StatusCode == 401)
						{
							if (authenticated)
							{
								_log.Info("Unauthorized request, an authenticated endpoint was accessed with credentials which aren't valid, the password was changed or something.");
								onAuthenticationRefused();
							}
							else
							{
								_log.Error("Trying to access an authenticated endpoint (\"{0}\") without credentials (authenticated = false)", req.Uri);
							}
						}

						if(res.StatusCode == 200)
						{
							var resText = res.DataAsText;
							_log.Info("Response received for request \"{0}\".", req.Uri);
							// Deserialization happens even when no success callback was given.
							var success_data = JsonConvert.DeserializeObject<TReturn>(resText);
							if(success != null)
								success(success_data);
						}
						else	errorMsg = string.Format("{0} Response : {1}", res.StatusCode, res.Message);
					}
					else errorMsg = string.Format("Received a null response for request {0}, probably because it was canceled", req.Uri);
					
					if(errorMsg != null)
					{
						// The code stays -1 when no response came back.
						var errorCode = -1;
						var errorHandled = false;

						if(res != null)
							errorCode = res.StatusCode;

						// A caller handler returning true stops escalation; otherwise a subscriber
						// to OnUnhandledError receives the code and the error counts as handled.
						if(error != null)
							errorHandled = error(errorCode);
						if(errorHandled == false && OnUnhandledError != null)
						{
							errorHandled = true;
							OnUnhandledError(errorCode);
						}

						if(errorHandled)
							_log.Info("There was a request error which was handled (a callback was provided): {0}", errorMsg);
						else
							_log.Warning("Unhandled request error (no callback provided, and OnUnhandledError is null): {0}", errorMsg);
					}
				};
	
			request.Send();
		}

		private void onAuthenticationRefused()
		{
			if(OnAuthenticationRefused != null)
				OnAuthenticationRefused();
		}

	}
}

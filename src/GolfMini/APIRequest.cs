/*
 * Wraps the HTTP request behind a call so the caller can cancel it. On retries the wrapper is
 * pointed at each new request, and the cancelled flag stops further resends.
 */
using Talletra.Logging;
using BestHTTP.SocketIO;
using BestHTTP;

namespace GolfMini
{
	public class APIRequest
	{
		private HTTPRequest _internalRequest;
		private bool _isCancelled;

		public APIRequest(HTTPRequest internalRequest)
		{
			_internalRequest = internalRequest;
		}

		public bool IsCancelled { get { return _isCancelled; } }

		/// <summary>
		/// A retry sends a new request: Cancel aborts that one.
		/// </summary>
		public void ReplaceInternalRequest(HTTPRequest internalRequest)
		{
			_internalRequest = internalRequest;
		}
		
		public void Cancel()
		{
			_isCancelled = true;
			Logger.Current.Info("request state on cancel: " + _internalRequest.State.ToString());
			_internalRequest.Abort();
		}
	}
}

using Talletra.Logging;
using BestHTTP.SocketIO;
using BestHTTP;

namespace GolfMini
{
	public class APIRequest
	{
		private HTTPRequest _internalRequest;

		public APIRequest(HTTPRequest internalRequest)
		{
			_internalRequest = internalRequest;
		}
		
		public void Cancel()
		{
			Logger.Current.Info("request state on cancel: " + _internalRequest.State.ToString());
			_internalRequest.Abort();
		}
	}
}

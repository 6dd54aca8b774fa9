// Stand-in for BestHTTP's HTTPResponse: status, reason phrase and body of a finished request.
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }
		public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

		private string _text;
		public string DataAsText
		{
			get { return Data == null ? null : _text ?? (_text = Encoding.UTF8.GetString(Data)); }
		}

		internal HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
		}
	}
}

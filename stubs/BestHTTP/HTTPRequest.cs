// Stand-in for BestHTTP's HTTPRequest (with HTTPMethods, HTTPRequestStates, OnRequestFinishedDelegate):
// sends one request on System.Net.Http.HttpClient and delivers the callback on the player loop's thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Authentication;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post }

	public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		private static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("BestHTTP.ConnectTimeout");
		/// <summary>
		/// Cookies are neither stored nor sent in this stub because the handler's cookie handling
		/// is off. BestHTTP keeps and sends cookies by default.
		/// </summary>
		private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseCookies = false, ConnectCallback = connect, SslOptions = { RemoteCertificateValidationCallback = StandIn.Tls.ValidateServerCertificate } }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
		private readonly CancellationTokenSource _abort = new CancellationTokenSource();
		private volatile bool _aborted;

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public bool IsKeepAlive { get; private set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public byte[] RawData { get; set; }
		public bool DisableCache { get; set; } // HttpClient keeps no response cache.
		public TimeSpan ConnectTimeout { get; set; }
		public TimeSpan Timeout { get; set; }
		/// <summary>
		/// Stored but never applied to the request in this stub. BestHTTP uses these credentials to
		/// authenticate the request.
		/// </summary>
		public Credentials Credentials { get; set; }
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			IsKeepAlive = isKeepAlive;
			Callback = callback;
			ConnectTimeout = TimeSpan.FromSeconds(20);
			Timeout = TimeSpan.FromSeconds(60);
		}

		public void AddHeader(string name, string value)
		{
			_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void Send()
		{
			HTTPUpdateDelegator pump = HTTPUpdateDelegator.Get();
			State = HTTPRequestStates.Processing;
			Task.Run(() => run(pump));
		}

		// The callback still comes, with a null response and State Aborted.
		public void Abort()
		{
			if (State != HTTPRequestStates.Processing)
				return;
			_aborted = true;
			_abort.Cancel();
		}

		private async Task run(HTTPUpdateDelegator pump)
		{
			HTTPResponse response = null;
			try
			{
				using (var message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri))
				{
					if (RawData != null)
						message.Content = new ByteArrayContent(RawData);
					foreach (var header in _headers)
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
							message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					message.Headers.ConnectionClose = !IsKeepAlive;
					message.Options.Set(ConnectTimeoutKey, ConnectTimeout);
					_abort.CancelAfter(Timeout);
					using (HttpResponseMessage reply = await Client.SendAsync(message, _abort.Token))
					{
						byte[] data = await reply.Content.ReadAsByteArrayAsync(_abort.Token);
						response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, data);
					}
				}
				State = HTTPRequestStates.Finished;
			}
			catch (Exception e)
			{
				if (_aborted)
					State = HTTPRequestStates.Aborted;
				else if (e.InnerException is TimeoutException)
					State = HTTPRequestStates.ConnectionTimedOut;
				else if (e is OperationCanceledException)
					State = HTTPRequestStates.TimedOut;
				else
				{
					State = HTTPRequestStates.Error;
					Exception = e;
				}
			}
			pump.Enqueue(() => { if (Callback != null) Callback(this, response); });
		}

		// Opens the TCP connection within the request's ConnectTimeout.
		private static async ValueTask<System.IO.Stream> connect(SocketsHttpConnectionContext context, CancellationToken token)
		{
			TimeSpan timeout;
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			try
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
				{
					if (context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out timeout))
						cts.CancelAfter(timeout);
					try
					{
						await socket.ConnectAsync(context.DnsEndPoint, cts.Token);
					}
					catch (OperationCanceledException) when (!token.IsCancellationRequested)
					{
						throw new TimeoutException("Connection timed out");
					}
				}
				return new System.Net.Sockets.NetworkStream(socket, true);
			}
			catch
			{
				socket.Dispose();
				throw;
			}
		}
	}
}

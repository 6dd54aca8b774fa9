// Stand-in for BestHTTP's BestHTTP.WebSocket.WebSocket and its delegates: a client on
// System.Net.WebSockets.ClientWebSocket whose callbacks are delivered on the player loop's thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
	public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
	public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

	public class WebSocket
	{
		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketBinaryDelegate OnBinary;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;

		private readonly ClientWebSocket _socket = new ClientWebSocket();
		private readonly CancellationTokenSource _closing = new CancellationTokenSource();
		private readonly object _sendLock = new object();
		private Task _sendTail = Task.CompletedTask;
		private HTTPUpdateDelegator _pump;
		private volatile bool _open;
		private int _failed;

		// The upgrade request; its ConnectTimeout bounds the connect.
		public HTTPRequest InternalRequest { get; private set; }
		public bool IsOpen { get { return _open; } }

		public WebSocket(Uri uri)
		{
			// Only the Uri and ConnectTimeout of this request are read. Headers or other settings
			// put on it are not sent with the handshake, whereas BestHTTP performs the upgrade
			// through this request.
			InternalRequest = new HTTPRequest(uri, null);
			_socket.Options.RemoteCertificateValidationCallback = StandIn.Tls.ValidateServerCertificate;
		}

		public void Open()
		{
			if (_pump != null)
				return;
			_pump = HTTPUpdateDelegator.Get();
			Task.Run(run);
		}

		public void Close()
		{
			if (_pump == null || _closing.IsCancellationRequested)
				return;
			_closing.Cancel();
			if (!_open)
				return;
			// The close handshake ends the receive loop, which reports OnClosed; a silent server is cut off.
			chain(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
			Task.Delay(5000).ContinueWith(t => _socket.Abort());
		}

		// Text frame; sends go out in call order. Dropped while the socket is not open.
		public void Send(string message)
		{
			if (!_open || _closing.IsCancellationRequested)
				return;
			var bytes = Encoding.UTF8.GetBytes(message);
			chain(() => _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
		}

		private void chain(Func<Task> send)
		{
			lock (_sendLock)
				_sendTail = _sendTail.ContinueWith(t => send(), TaskScheduler.Default).Unwrap()
					.ContinueWith(t => { if (t.IsFaulted) fail(t.Exception.InnerException); }, TaskScheduler.Default);
		}

		private async Task run()
		{
			try
			{
				using (var connect = CancellationTokenSource.CreateLinkedTokenSource(_closing.Token))
				{
					connect.CancelAfter(InternalRequest.ConnectTimeout);
					try
					{
						await _socket.ConnectAsync(InternalRequest.Uri, connect.Token);
					}
					catch (OperationCanceledException) when (!_closing.IsCancellationRequested)
					{
						throw new TimeoutException("WebSocket connection timed out");
					}
				}
				_open = true;
				_pump.Enqueue(() => { if (OnOpen != null) OnOpen(this); });

				var buffer = new byte[8192];
				var message = new MemoryStream();
				while (true)
				{
					WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						_open = false;
						if (_socket.State == WebSocketState.CloseReceived)
							chain(() => _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
						ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty);
						string reason = result.CloseStatusDescription;
						_pump.Enqueue(() => { if (OnClosed != null) OnClosed(this, code, reason); });
						return;
					}
					message.Write(buffer, 0, result.Count);
					if (!result.EndOfMessage)
						continue;
					byte[] data = message.ToArray();
					message.SetLength(0);
					if (result.MessageType == WebSocketMessageType.Text)
					{
						string text = Encoding.UTF8.GetString(data);
						_pump.Enqueue(() => { if (OnMessage != null) OnMessage(this, text); });
					}
					else
						_pump.Enqueue(() => { if (OnBinary != null) OnBinary(this, data); });
				}
			}
			catch (Exception e)
			{
				fail(e);
			}
		}

		// Reports the first transport failure, unless the game closed the socket itself.
		private void fail(Exception e)
		{
			_open = false;
			if (_closing.IsCancellationRequested || Interlocked.Exchange(ref _failed, 1) != 0)
				return;
			_socket.Abort();
			_pump.Enqueue(() => { if (OnError != null) OnError(this, e); });
		}
	}
}

// Stand-in for the game's server: WebSocket sessions (socket ids, numbering, acks, ping/pong, reconnects).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;

namespace GameServer
{
	public sealed partial class GameServerStandIn
	{
		/// <summary>One WebSocket; frames go out in order through its queue.</summary>
		sealed class Connection
		{
			public WebSocket Ws;
			public readonly Channel<string> Out = Channel.CreateUnbounded<string>();
		}

		/// <summary>What a socket id stands for: numbering, unacked messages and the identity; outlives reconnects.</summary>
		sealed partial class Session
		{
			public int SocketId;
			public string Hash;
			public Connection Conn;
			public int NextId = 1;
			public readonly List<(int Id, string Frame)> Unacked = new List<(int Id, string Frame)>();
			public readonly HashSet<int> SeenClientIds = new HashSet<int>();
			public int AccountId;
			public string Locale;
		}

		readonly Dictionary<int, Session> _sessions = new Dictionary<int, Session>();
		readonly HashSet<Connection> _connections = new HashSet<Connection>();
		readonly Dictionary<string, Action<Session, JsonElement>> _handlers = new Dictionary<string, Action<Session, JsonElement>>();
		int _nextSocketId = 1;

		// ---------------- public ----------------

		/// <summary>Every socket id issued so far.</summary>
		public IReadOnlyList<int> SocketIds { get { lock (_sync) return _sessions.Keys.ToList(); } }
		public bool IsSocketConnected(int socketId) { lock (_sync) return session(socketId)?.Conn != null; }
		/// <summary>The account bound to a socket id, or null.</summary>
		public ServerAccount AccountOfSocket(int socketId) { lock (_sync) { var s = session(socketId); return s == null ? null : accountOf(s); } }
		/// <summary>The last "client locale" of a socket id, or null.</summary>
		public string LocaleOfSocket(int socketId) { lock (_sync) return session(socketId)?.Locale; }

		/// <summary>Sends message m (dJson = its payload JSON, or null) to every connected socket.</summary>
		public void PushToAll(string m, string dJson) { lock (_sync) pushToAll(m, dJson); }

		/// <summary>Aborts every WebSocket from the server side (sessions stay, so the client can reconnect).</summary>
		public void DropConnections()
		{
			lock (_sync)
			{
				foreach (var c in _connections)
					c.Ws.Abort();
			}
		}

		// ---------------- connections ----------------

		async Task handleWebSocket(HttpContext ctx, string path)
		{
			string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			bool single = path == "/api/ws/single";
			bool reco = parts.Length == 6 && parts[0] == "api" && parts[1] == "ws" && parts[2] == "reco";
			if (!single && !reco)
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			var conn = new Connection { Ws = await ctx.WebSockets.AcceptWebSocketAsync() };
			Session s;
			lock (_sync)
			{
				_connections.Add(conn);
				if (single)
				{
					s = new Session { SocketId = _nextSocketId++, Hash = Guid.NewGuid().ToString("N").Substring(0, 16), Conn = conn };
					_sessions.Add(s.SocketId, s);
					log("WS single -> socket " + s.SocketId);
				}
				else
				{
					int.TryParse(parts[3], out int socketId);
					int.TryParse(parts[4], out int max);
					s = reconnect(conn, socketId, max, parts[5]);
				}
			}
			var writer = writeLoop(conn);
			await readLoop(conn, s);
			lock (_sync)
			{
				_connections.Remove(conn);
				if (s != null && s.Conn == conn)
					s.Conn = null;
			}
			conn.Out.Writer.TryComplete();
			await writer;
			try
			{
				if (conn.Ws.State == WebSocketState.CloseReceived)
					await conn.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
			}
			catch (Exception) { }
		}

		/// <summary>Binds conn to the socket id and answers "reco accepted" (then resends what the client lacks), or "reco refused".</summary>
		Session reconnect(Connection conn, int socketId, int max, string hash)
		{
			var s = session(socketId);
			if (s == null || s.Hash != hash || Settings.RefuseReco)
			{
				log("WS reco " + socketId + " refused");
				conn.Out.Writer.TryWrite(frameText(socketId, max + 1, "reco refused", null));
				return null;
			}
			log("WS reco " + socketId + " accepted (client has up to " + max + ")");
			var old = s.Conn;
			s.Conn = conn;
			old?.Ws.Abort();
			s.Unacked.RemoveAll(u => u.Id <= max);
			var missed = s.Unacked.ToList();
			sendJson(s, "reco accepted", null);
			foreach (var u in missed)
				conn.Out.Writer.TryWrite(u.Frame);
			return s;
		}

		async Task readLoop(Connection conn, Session s)
		{
			var buffer = new byte[16384];
			var message = new MemoryStream();
			while (true)
			{
				WebSocketReceiveResult r;
				try
				{
					r = await conn.Ws.ReceiveAsync(buffer, CancellationToken.None);
				}
				catch (Exception)
				{
					return;
				}
				if (r.MessageType == WebSocketMessageType.Close)
					return;
				message.Write(buffer, 0, r.Count);
				if (!r.EndOfMessage)
					continue;
				string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
				message.SetLength(0);
				if (r.MessageType == WebSocketMessageType.Text && s != null)
				{
					lock (_sync)
						onFrame(s, conn, text);
				}
			}
		}

		static async Task writeLoop(Connection conn)
		{
			try
			{
				await foreach (string frame in conn.Out.Reader.ReadAllAsync())
					await conn.Ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
			}
			catch (Exception) { }
		}

		// ---------------- frames ----------------

		/// <summary>A client frame {"Soc","Id","M","D"}: acks and pings first, then ack, de-duplication and the handler.</summary>
		void onFrame(Session s, Connection conn, string text)
		{
			var frame = Parse(text);
			string m = Str(frame, "M");
			if (m == null)
			{
				log("socket " + s.SocketId + ": unreadable frame " + text);
				return;
			}
			int id = Int(frame, "Id");
			frame.TryGetProperty("D", out var d);
			if (m == "ack")
			{
				int acked = Int(d);
				s.Unacked.RemoveAll(u => u.Id == acked);
				return;
			}
			if (m == "ping")
			{
				conn.Out.Writer.TryWrite(frameText(s.SocketId, 0, "pong", null));
				return;
			}
			if (id > 0)
			{
				conn.Out.Writer.TryWrite(frameText(s.SocketId, 0, "ack", id.ToString()));
				if (!s.SeenClientIds.Add(id))
					return;
			}
			string raw = d.ValueKind == JsonValueKind.Undefined || d.ValueKind == JsonValueKind.Null ? null : d.GetRawText();
			_received.Add(new ReceivedSocketMessage(s.SocketId, id, m, raw));
			log("socket " + s.SocketId + " <- " + m + " " + raw);
			if (_handlers.TryGetValue(m, out var handler))
			{
				try
				{
					handler(s, d);
				}
				catch (Exception e)
				{
					log("handler of \"" + m + "\" failed: " + e);
				}
			}
		}

		/// <summary>Sends a numbered message; payload is serialized into the string D (null = no payload).</summary>
		void send(Session s, string m, object payload = null)
		{
			sendJson(s, m, payload == null ? null : JsonSerializer.Serialize<object>(payload, Json));
		}

		void sendJson(Session s, string m, string dJson)
		{
			int id = s.NextId++;
			string frame = frameText(s.SocketId, id, m, dJson);
			s.Unacked.Add((id, frame));
			s.Conn?.Out.Writer.TryWrite(frame);
			log("socket " + s.SocketId + " -> " + m + " " + dJson);
		}

		void pushToAll(string m, string dJson)
		{
			foreach (var s in _sessions.Values.Where(x => x.Conn != null).ToList())
				sendJson(s, m, dJson);
		}

		static string frameText(int soc, int id, string m, string dJson)
		{
			return JsonSerializer.Serialize(new { Soc = soc, Id = id, M = m, D = dJson }, Json);
		}

		Session session(int socketId)
		{
			return _sessions.TryGetValue(socketId, out var s) ? s : null;
		}

		ServerAccount accountOf(Session s)
		{
			return s.AccountId > 0 ? findById(s.AccountId) : null;
		}
	}
}

// Stand-in for the game's server: plain, in memory. Answers the client's HTTP calls and its WebSocket protocol
// (shared/gaps/protocol.md) on 127.0.0.1 only. Run as a program (Program.cs) or in-process from tests.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GameServer
{
	/// <summary>
	/// The server: HTTP part and public state here, socket sessions in Sockets.cs, message handlers in the other
	/// partial files. Every state change happens under one lock.
	/// </summary>
	public sealed partial class GameServerStandIn : IDisposable
	{
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		readonly object _sync = new object();
		readonly List<ServerAccount> _accounts = new List<ServerAccount>();
		readonly List<StoredCourseScore> _scores = new List<StoredCourseScore>();
		readonly List<ReceivedSocketMessage> _received = new List<ReceivedSocketMessage>();
		readonly List<HttpRequestLogEntry> _httpLog = new List<HttpRequestLogEntry>();
		WebApplication _app;
		int _nextAccountId = 1;

		public ServerSettings Settings { get; } = new ServerSettings();
		/// <summary>The loopback port actually bound.</summary>
		public int Port { get; private set; }
		/// <summary>The self-signed certificate made at start for 127.0.0.1; the client is told to trust it (BestHTTP.StandIn.Tls).</summary>
		public X509Certificate2 Certificate { get; private set; }
		/// <summary>"127.0.0.1:port", the value for the client's Custom endpoint.</summary>
		public string Endpoint { get { return "127.0.0.1:" + Port; } }
		/// <summary>The news sent on "client news version" (data/news.json); replaceable.</summary>
		public JsonNode News { get; set; }

		GameServerStandIn()
		{
			News = LoadData("news.json");
			StoreManifest = LoadData("store-manifest.json");
			registerAccountHandlers();
			registerGameHandlers();
			registerShopHandlers();
		}

		/// <summary>Starts listening on https://127.0.0.1:port; port 0 picks a free port (see Port).</summary>
		public static GameServerStandIn Start(int port = 0)
		{
			var server = new GameServerStandIn();
			server.Certificate = createCertificate();
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.UseHttps(server.Certificate)));
			server._app = builder.Build();
			server._app.UseWebSockets();
			server._app.Run(server.handleRequest);
			server._app.StartAsync().GetAwaiter().GetResult();
			string address = server._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			server.Port = new Uri(address).Port;
			return server;
		}

		static X509Certificate2 createCertificate()
		{
			using var key = RSA.Create(2048);
			var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			var names = new SubjectAlternativeNameBuilder();
			names.AddIpAddress(IPAddress.Loopback);
			request.CertificateExtensions.Add(names.Build());
			using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
			return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
		}

		/// <summary>Blocks until the process is asked to stop (Ctrl+C) or Stop is called.</summary>
		public void WaitForShutdown()
		{
			_app.WaitForShutdown();
		}

		public void Stop()
		{
			if (_app == null)
				return;
			_strokeClock.Dispose();
			DropConnections();
			using (var cts = new CancellationTokenSource(3000))
				_app.StopAsync(cts.Token).GetAwaiter().GetResult();
			((IDisposable)_app).Dispose();
			_app = null;
		}

		public void Dispose()
		{
			Stop();
		}

		// ---------------- public state ----------------

		/// <summary>Snapshot of the accounts (the objects are live: tests may change their fields).</summary>
		public IReadOnlyList<ServerAccount> Accounts { get { lock (_sync) return _accounts.ToList(); } }
		public ServerAccount FindAccount(int id) { lock (_sync) return findById(id); }
		public ServerAccount FindAccountByEmail(string email) { lock (_sync) return findByEmail(email); }

		ServerAccount findById(int id) { return _accounts.Find(a => a.Id == id); }

		/// <summary>Adds an account as "ac:tr" would (tests use it to seed rankings or logins).</summary>
		public ServerAccount CreateAccount(string displayName = null, string email = null, string password = null)
		{
			lock (_sync)
			{
				var account = createAccount();
				account.DisplayName = displayName;
				account.Email = email;
				account.Password = password;
				return account;
			}
		}

		/// <summary>Snapshot of the stored 18-holes scores, oldest first.</summary>
		public IReadOnlyList<StoredCourseScore> Scores { get { lock (_sync) return _scores.ToList(); } }
		/// <summary>Stores a score as "18 holes score" would (tests use it to seed course records).</summary>
		public void AddScore(StoredCourseScore score) { lock (_sync) _scores.Add(score); }
		/// <summary>Snapshot of the tracked socket messages received, in order.</summary>
		public IReadOnlyList<ReceivedSocketMessage> ReceivedMessages { get { lock (_sync) return _received.ToList(); } }
		/// <summary>Snapshot of the HTTP requests received, in order.</summary>
		public IReadOnlyList<HttpRequestLogEntry> HttpRequests { get { lock (_sync) return _httpLog.ToList(); } }

		ServerAccount createAccount()
		{
			var account = new ServerAccount { Id = _nextAccountId++, Token = Guid.NewGuid().ToString("N") };
			_accounts.Add(account);
			return account;
		}

		ServerAccount findByEmail(string email)
		{
			return email == null ? null : _accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		// ---------------- HTTP ----------------

		async Task handleRequest(HttpContext ctx)
		{
			string path = ctx.Request.Path.Value ?? "";
			if (ctx.WebSockets.IsWebSocketRequest)
			{
				await handleWebSocket(ctx, path);
				return;
			}
			while (Settings.HoldHandshake && path == "/api/handshake")
				await Task.Delay(5);
			string body;
			using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
				body = await reader.ReadToEndAsync();
			byte[] bytes = null;
			string reply = null;
			lock (_sync)
			{
				_httpLog.Add(new HttpRequestLogEntry(ctx.Request.Method, path, body));
				log("HTTP " + ctx.Request.Method + " " + path + " " + body);
				if (path.StartsWith("/api/"))
				{
					// "auth/" only says that credentials were attached; both forms are answered alike.
					string api = path.Substring(5);
					if (api.StartsWith("auth/"))
						api = api.Substring(5);
					object answer = answerApi(api, Parse(body));
					if (answer != null)
						reply = JsonSerializer.Serialize<object>(answer, Json);
				}
				else if (path == "/admin/push" && ctx.Request.Method == "POST" && Parse(body) is var push && Str(push, "M") != null)
				{
					pushToAll(Str(push, "M"), push.TryGetProperty("D", out var d) && d.ValueKind != JsonValueKind.Null ? d.GetRawText() : null);
					reply = "true";
				}
				else
				{
					bytes = answerFile(path);
				}
			}
			if (reply != null)
			{
				ctx.Response.ContentType = "application/json";
				await ctx.Response.WriteAsync(reply);
			}
			else if (bytes != null)
			{
				ctx.Response.ContentType = "image/png";
				await ctx.Response.Body.WriteAsync(bytes);
			}
			else
			{
				ctx.Response.StatusCode = 404;
			}
		}

		/// <summary>The JSON answer to /api/{api} (without "auth/"), or null for an unknown call.</summary>
		object answerApi(string api, JsonElement body)
		{
			switch (api)
			{
				case "handshake":
					string version = Str(body, "Version");
					return new { IsClientVersionCompatible = !Settings.ClientIncompatible, LatestClientVersion = Settings.LatestClientVersion ?? version };
				case "ping":
				case "error-report":
				case "send-log-to-sam":
					return true;
				case "register":
					return register(body);
				case "login":
					return login(body);
				case "course-records":
					return courseRecords(body);
				case "ladder/rankings":
					return ladderRankings(body);
				default:
					return answerShopApi(api, body);
			}
		}

		object register(JsonElement body)
		{
			string email = Str(body, "Email");
			string name = Str(body, "DisplayName")?.Trim();
			if (findByEmail(email) != null)
				return loginReturn(null, 1);
			if (_accounts.Exists(a => a.DisplayName != null && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
				return loginReturn(null, 2);
			var account = createAccount();
			account.Email = email;
			account.DisplayName = name;
			account.Password = Str(body, "Password");
			return loginReturn(account, 0);
		}

		object login(JsonElement body)
		{
			var account = findByEmail(Str(body, "Email"));
			if (account == null)
				return loginReturn(null, 1);
			if (account.Password != Str(body, "Password"))
				return loginReturn(null, 2);
			return loginReturn(account, 0);
		}

		/// <summary>LoginAPIReturn: the APIUserModel fields plus Ok and ReturnCode.</summary>
		static JsonObject loginReturn(ServerAccount account, int returnCode)
		{
			var result = account == null ? new JsonObject() : JsonSerializer.SerializeToNode(account.ToUserModel(), Json).AsObject();
			result["Ok"] = account != null;
			result["ReturnCode"] = returnCode;
			return result;
		}

		/// <summary>Each player's best score for course c (and content version v when given), ascending Total, paged.</summary>
		object courseRecords(JsonElement body)
		{
			int course = Int(body, "c"), version = Int(body, "v");
			var best = _scores.Where(s => s.Course == course && (version == 0 || s.Version == version))
				.GroupBy(s => s.AccountId)
				.Select(g => g.OrderBy(s => s.Total).First())
				.OrderBy(s => s.Total)
				.ToList();
			return new
			{
				TotalCount = best.Count,
				ScoresPerPlayer = page(best, body).Select(s => new { PlayerName = findById(s.AccountId)?.DisplayName ?? s.PlayerName, s.LaneScores, s.Total })
			};
		}

		/// <summary>Named accounts by LadderPoints, highest first, paged.</summary>
		object ladderRankings(JsonElement body)
		{
			var ranked = rankedAccounts();
			return new { PageRankings = page(ranked, body).Select(a => new { N = a.DisplayName, P = a.LadderPoints }), TotalCount = ranked.Count };
		}

		List<ServerAccount> rankedAccounts()
		{
			return _accounts.Where(a => !string.IsNullOrEmpty(a.DisplayName)).OrderByDescending(a => a.LadderPoints).ThenBy(a => a.Id).ToList();
		}

		static IEnumerable<T> page<T>(List<T> items, JsonElement body)
		{
			int limit = Int(body, "limit");
			var rest = items.Skip(Math.Max(0, Int(body, "skip")));
			return limit > 0 ? rest.Take(limit) : rest;
		}

		// ---------------- helpers ----------------

		static JsonNode LoadData(string name)
		{
			using var stream = typeof(GameServerStandIn).Assembly.GetManifestResourceStream(name);
			return JsonNode.Parse(stream);
		}

		static JsonElement Parse(string text)
		{
			try
			{
				return string.IsNullOrWhiteSpace(text) ? default : JsonDocument.Parse(text).RootElement.Clone();
			}
			catch (JsonException)
			{
				return default;
			}
		}

		static string Str(JsonElement e, string name)
		{
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		static int Int(JsonElement e, string name)
		{
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? Int(v) : 0;
		}

		/// <summary>An int payload; also accepts a number written as a string.</summary>
		static int Int(JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.Number)
				return (int)v.GetDouble();
			return v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out int i) ? i : 0;
		}

		void log(string text)
		{
			if (Settings.LogToConsole)
				Console.WriteLine(text);
		}
	}
}

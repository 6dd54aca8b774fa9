// Stand-in for the game's server: the in-memory data it keeps (accounts, scores, logs) and its settings.
namespace GameServer
{
	/// <summary>One player account, as the server stores it (fields of the client's APIUserModel plus login data).</summary>
	public class ServerAccount
	{
		public int Id { get; set; }
		public string Token { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string SocialId { get; set; }
		public string DisplayName { get; set; }
		public int Credits { get; set; } = 100;
		public int GoldCredits { get; set; }
		public int LadderPoints { get; set; } = 1000;
		public List<int> Balls { get; set; } = new List<int>();
		public int BallCapacity { get; set; } = 5;
		public List<int> Courses { get; set; } = new List<int> { 1 };
		public List<int> Clubs { get; set; } = new List<int> { 1 };
		public int FreeSoloGames { get; set; }
		public int FreeLadderGames { get; set; }
		public string PushId { get; set; }
		public string PushToken { get; set; }

		/// <summary>The APIUserModel the client reads.</summary>
		public object ToUserModel()
		{
			return new { Id, Token, DisplayName, Credits, GoldCredits, LadderPoints, Balls, BallCapacity, Courses, Clubs };
		}
	}

	/// <summary>One "18 holes score" the server accepted.</summary>
	public class StoredCourseScore
	{
		public int AccountId { get; set; }
		public string PlayerName { get; set; }
		public int Course { get; set; }
		public int Version { get; set; }
		public List<int> LaneScores { get; set; }
		public int Total { get; set; }
	}

	/// <summary>A tracked client socket message (acks and pings are not logged; duplicates are logged once). D is its raw JSON, null when absent.</summary>
	public record ReceivedSocketMessage(int SocketId, int Id, string M, string D);

	/// <summary>An HTTP request (WebSocket upgrades excluded). Path is the request path, e.g. "/api/auth/error-report".</summary>
	public record HttpRequestLogEntry(string Method, string Path, string Body);

	/// <summary>What the server does where it has a choice; tests may change these at any time.</summary>
	public class ServerSettings
	{
		/// <summary>Handshake answers IsClientVersionCompatible = false.</summary>
		public bool ClientIncompatible { get; set; }
		/// <summary>LatestClientVersion of the handshake; null = the version the client sent.</summary>
		public string LatestClientVersion { get; set; }
		/// <summary>While true, the handshake waits unanswered (a far server: the client goes on meanwhile).</summary>
		public bool HoldHandshake { get; set; }
		/// <summary>Every reconnect gets "reco refused".</summary>
		public bool RefuseReco { get; set; }
		public bool HalfPricePromotionEnabled { get; set; }
		/// <summary>Every in-app purchase receipt is refused (Status 1); empty receipts always are.</summary>
		public bool RejectIapReceipts { get; set; }
		public int EighteenHolesFee { get; set; } = 10;
		public int MatchFee { get; set; } = 10;
		public int CourseUnlockGoldPrice { get; set; } = 10;
		/// <summary>Course ids that exist (18 holes unlocks the next one, "unlock course" accepts these).</summary>
		public List<int> Courses { get; set; } = new List<int> { 1, 2, 3, 4 };
		/// <summary>"find opponent" gets the matchmaking info only: nobody else is looking for an opponent.</summary>
		public bool NoOpponent { get; set; }
		/// <summary>"accept match" is answered with "accept timeout" instead of "start match".</summary>
		public bool AnswerAcceptTimeout { get; set; }
		public string OpponentName { get; set; } = "Bot";
		public int OpponentLadderPoints { get; set; } = 1000;
		public int DuelCourse { get; set; } = 1;
		public int DuelFirstLane { get; set; }
		/// <summary>Strokes of the stand-in opponent on a lane index without an entry in OpponentStrokesPerLane.</summary>
		public int OpponentStrokes { get; set; } = 3;
		/// <summary>Strokes of the stand-in opponent by lane index (0-17).</summary>
		public Dictionary<int, int> OpponentStrokesPerLane { get; } = new Dictionary<int, int>();
		/// <summary>Seconds a duel player has for a lane's first stroke, then for each next one (as the client counts down); a loss past them.</summary>
		public double FirstStrokeSeconds { get; set; } = 45;
		public double StrokeSeconds { get; set; } = 25;
		public bool LogToConsole { get; set; }
	}
}

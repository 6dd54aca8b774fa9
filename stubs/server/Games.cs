// Stand-in for the game's server: the paid 18-holes challenge and the duel against a server-side stand-in opponent.
using System.Text.Json;

namespace GameServer
{
	public sealed partial class GameServerStandIn
	{
		/// <summary>Course par used for the score reward: 18 lanes of 3 strokes.</summary>
		const int ScoreRewardMaxScore = 54;
		const int WorldRecordReward = 50;
		const int LadderPointsPerMatch = 20;
		const int AceBonus = 5;
		const int FailedLanePenalty = 2;
		const int LanesPerCourse = 18;

		sealed partial class Session
		{
			/// <summary>Fee paid for the running 18-holes challenge; -1 when none runs.</summary>
			public int ChallengeFee = -1;
			public Duel Duel;
		}

		sealed class Duel
		{
			public bool Started;
			public int Lane;
			public int Fee;
			public readonly List<int> Strokes = new List<int>();
			/// <summary>When the running stroke started ("stroke start" until "ball hit"); null when none runs.</summary>
			public DateTime? StrokeStartedAt;
			/// <summary>The lane of the last stroke started: the lane's first stroke has longer.</summary>
			public int StrokeLane = -1;
			public bool FirstStrokeOfLane;
		}

		/// <summary>Ends, every tenth of a second, the duels whose running stroke took longer than its time.</summary>
		Timer _strokeClock;

		void endTimedOutStrokes()
		{
			foreach (var s in _sessions.Values.Where(x => x.Duel != null && x.Duel.StrokeStartedAt != null).ToList())
			{
				var duel = s.Duel;
				double limit = duel.FirstStrokeOfLane ? Settings.FirstStrokeSeconds : Settings.StrokeSeconds;
				var account = accountOf(s);
				if (account != null && (DateTime.UtcNow - duel.StrokeStartedAt.Value).TotalSeconds > limit)
					endMatch(s, account, false, opponentStrokes(duel.Lane), "stroke timeout");
			}
		}

		void registerGameHandlers()
		{
			_strokeClock = new Timer(_ => { lock (_sync) endTimedOutStrokes(); }, null, 100, 100);
			_handlers["request 18 holes challenge"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null)
					return;
				if (!pay(s, account, Settings.EighteenHolesFee, true, out int fee))
				{
					send(s, "18 holes insufficient funds");
					return;
				}
				s.ChallengeFee = fee;
				send(s, "start 18 holes challenge");
			};
			_handlers["18 holes score"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account != null)
					send(s, "18 holes challenge result", s.ChallengeFee < 0 ? noReward(account, 0) : scoreChallenge(account, s.ChallengeFee, d));
				s.ChallengeFee = -1;
			};
			_handlers["18 holes abandonned"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account != null)
					send(s, "18 holes challenge result", noReward(account, Math.Max(0, s.ChallengeFee)));
				s.ChallengeFee = -1;
			};

			_handlers["find opponent"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null || s.Duel != null && s.Duel.Started)
					return;
				if (account.FreeLadderGames == 0 && account.Credits < Settings.MatchFee)
				{
					send(s, "insufficient funds");
					return;
				}
				s.Duel = new Duel { Lane = Settings.DuelFirstLane };
				send(s, "match making info", new
				{
					ActiveConnections = _sessions.Values.Count(x => x.Conn != null) + 1,
					MatchMakingPoolCount = _sessions.Values.Count(x => x.Duel != null && !x.Duel.Started) + 1,
					PlayersInMatch = 2 * _sessions.Values.Count(x => x.Duel != null && x.Duel.Started),
					C = Settings.DuelCourse
				});
				if (!Settings.NoOpponent)
					send(s, "match", new { OtherPlayerName = Settings.OpponentName, OpponentLadderPoints = Settings.OpponentLadderPoints, LaneIndex = s.Duel.Lane, C = Settings.DuelCourse });
			};
			_handlers["cancel matchmaking"] = (s, d) =>
			{
				if (s.Duel != null && !s.Duel.Started)
					s.Duel = null;
			};
			_handlers["accept match"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account == null || s.Duel == null || s.Duel.Started)
					return;
				if (Settings.AnswerAcceptTimeout)
				{
					s.Duel = null;
					send(s, "accept timeout");
				}
				else if (!pay(s, account, Settings.MatchFee, false, out int fee))
				{
					s.Duel = null;
					send(s, "insufficient funds");
				}
				else
				{
					s.Duel.Started = true;
					s.Duel.Fee = fee;
					send(s, "start match");
				}
			};
			_handlers["lane finished"] = (s, d) =>
			{
				var account = accountOf(s);
				var duel = s.Duel;
				if (account == null || duel == null || !duel.Started)
					return;
				int strokes = Int(d), other = opponentStrokes(duel.Lane);
				duel.Strokes.Add(strokes);
				if (strokes == other)
				{
					duel.Lane = (duel.Lane + 1) % LanesPerCourse;
					send(s, "draw", new { OtherPlayerStrokeCount = other, NextLaneIndex = duel.Lane });
				}
				else
				{
					endMatch(s, account, strokes < other, other, null);
				}
			};
			_handlers["stroke start"] = (s, d) =>
			{
				var duel = s.Duel;
				if (duel == null || !duel.Started)
					return;
				duel.FirstStrokeOfLane = duel.StrokeLane != duel.Lane;
				duel.StrokeLane = duel.Lane;
				duel.StrokeStartedAt = DateTime.UtcNow;
			};
			_handlers["ball hit"] = (s, d) =>
			{
				if (s.Duel != null)
					s.Duel.StrokeStartedAt = null;
			};
			_handlers["surrender"] = (s, d) =>
			{
				var account = accountOf(s);
				if (account != null && s.Duel != null && s.Duel.Started)
					endMatch(s, account, false, opponentStrokes(s.Duel.Lane), "surrender");
			};
		}

		/// <summary>Takes a free game when the account has one, else the fee; false when the credits are short.</summary>
		bool pay(Session s, ServerAccount account, int fee, bool solo, out int paid)
		{
			paid = 0;
			if (solo ? account.FreeSoloGames > 0 : account.FreeLadderGames > 0)
			{
				if (solo)
					account.FreeSoloGames--;
				else
					account.FreeLadderGames--;
				sendFreeGames(s, account);
				return true;
			}
			if (account.Credits < fee)
				return false;
			account.Credits -= fee;
			paid = fee;
			return true;
		}

		/// <summary>Stores the score and rewards it: credits for strokes under par, a world-record bonus, the next course.</summary>
		object scoreChallenge(ServerAccount account, int fee, JsonElement d)
		{
			var lanes = d.TryGetProperty("LaneScores", out var l) && l.ValueKind == JsonValueKind.Array ? l.EnumerateArray().Select(Int).ToList() : new List<int>();
			int course = Int(d, "Course"), version = Int(d, "Version"), total = lanes.Sum();
			var sameCourse = _scores.Where(x => x.Course == course && x.Version == version).ToList();
			int best = sameCourse.Where(x => x.AccountId == account.Id).Select(x => x.Total).DefaultIfEmpty(int.MaxValue).Min();
			int world = sameCourse.Select(x => x.Total).DefaultIfEmpty(int.MaxValue).Min();
			_scores.Add(new StoredCourseScore { AccountId = account.Id, PlayerName = account.DisplayName, Course = course, Version = version, LaneScores = lanes, Total = total });

			int unlocked = course + 1;
			bool unlocks = Settings.Courses.Contains(unlocked) && !account.Courses.Contains(unlocked);
			if (unlocks)
				account.Courses.Add(unlocked);
			int scoreReward = Math.Max(0, ScoreRewardMaxScore - total);
			int recordReward = total < world ? WorldRecordReward : 0;
			account.Credits += scoreReward + recordReward;
			return new
			{
				IsNewPersonalBest = total < best,
				IsNewWorldRecord = total < world,
				UserCurrentPB = Math.Min(total, best),
				IsWorldRecordMatched = total == world,
				NextCourseWasJustUnlocked = unlocks,
				RegistrationFee = fee,
				UnlockedCourseId = unlocks ? unlocked : 0,
				ScoreRewardMaxScore,
				ScoreReward = scoreReward,
				WorldRecordReward = recordReward,
				NewCredits = account.Credits
			};
		}

		static object noReward(ServerAccount account, int fee)
		{
			return new
			{
				IsNewPersonalBest = false, IsNewWorldRecord = false, UserCurrentPB = 0, IsWorldRecordMatched = false, NextCourseWasJustUnlocked = false,
				RegistrationFee = fee, UnlockedCourseId = 0, ScoreRewardMaxScore, ScoreReward = 0, WorldRecordReward = 0, NewCredits = account.Credits
			};
		}

		int opponentStrokes(int lane)
		{
			return Settings.OpponentStrokesPerLane.TryGetValue(lane, out int strokes) ? strokes : Settings.OpponentStrokes;
		}

		/// <summary>The winner gets twice the fee, ladder points move by 20, aces earn and failed lanes (7 strokes) cost credits.</summary>
		void endMatch(Session s, ServerAccount account, bool won, int otherStrokes, string reason)
		{
			var duel = s.Duel;
			s.Duel = null;
			int rankBefore = rankOf(account);
			int pointsDiff = won ? LadderPointsPerMatch : -Math.Min(LadderPointsPerMatch, account.LadderPoints);
			account.LadderPoints += pointsDiff;
			int rank = rankOf(account);
			int aces = duel.Strokes.Count(x => x == 1), failed = duel.Strokes.Count(x => x >= 7);
			int compensation = won ? 2 * Settings.MatchFee : 0;
			int penalty = Math.Min(failed * FailedLanePenalty, account.Credits + compensation + aces * AceBonus);
			account.Credits += compensation + aces * AceBonus - penalty;
			send(s, won ? "win" : "lost", new
			{
				OtherPlayerStrokeCount = otherStrokes,
				Rank = rank,
				RankDiff = rank - rankBefore,
				Points = account.LadderPoints,
				PointsDiff = pointsDiff,
				EndMatchReason = reason,
				CreditsDetail = new
				{
					MatchCompensation = compensation, Aces = aces, AcesBonus = aces * AceBonus, FailedLanes = failed,
					FailedLanesCreditsPenlaty = penalty, RegistrationFee = duel.Fee, NewCredits = account.Credits
				}
			});
		}

		/// <summary>1-based place in the ladder rankings (0 for a nameless account, which is not ranked).</summary>
		int rankOf(ServerAccount account)
		{
			return rankedAccounts().IndexOf(account) + 1;
		}
	}
}

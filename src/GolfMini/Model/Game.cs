/*
 * State of a round: players, course, current lane and per-lane results. Lookups go by reference:
 * GameResults finds a LaneResults by Lane, and LaneResults finds a player's entry by Player, both
 * through List.Find, which returns null when nothing matches.
 */
using System.Collections.Generic;
using System;
using Talletra;
using Talletra.Services;
using Talletra.UI.Manager;
using Talletra.UnityPlatformUtils;
using SimpleJSON;
using UnityEngine;
using Talletra.Logging;
using Talletra.UI.IGUI;
using GolfMini.Anim;
using GolfMini.Model;
using Talletra.Flows.InterruptedYield;
using System.Linq;

namespace GolfMini.Model
{
	public class Game
	{
		public Game ()
		{
		}

		public List<Player> Players {get;set;}
		public Course Course {get;set;}
		public GameResults Results {get;set;}
		public Lane CurrentLane {get;set;}

		public bool IsSoloMode {
			get {return Players.Count == 1;}
		}

		/// <summary>
		/// 1-based position of CurrentLane in the course. A lane not in the list gives IndexOf -1,
		/// so the result is 0.
		/// </summary>
		public int CurrentLaneNumber {
			get {return Course.Lanes.IndexOf(CurrentLane) + 1;}
		}

		public LaneResults CurrentLaneResults {
			get {
				return Results[CurrentLane];
			}
		}
	}

	public class GameResults
	{
		public GameResults ()
		{	
		}

		public List<LaneResults> ResultsPerLane {get;set;}

		public LaneResults this[Lane lane] {
			get {
				return ResultsPerLane.Find(x => x.Lane == lane);
			}
		}

		/// <summary>
		/// One score per lane, in ResultsPerLane order. Every lane must hold an entry for the
		/// player, since a null entry throws on .Strokes; GetPlayerTotal has the same requirement.
		/// </summary>
		public List<int> GetPlayerLaneScores (Player player)
		{
			return ResultsPerLane.ConvertAll(x => x[player].Strokes);
		}

		public int GetPlayerTotal (Player player)
		{
			int total = 0;

			foreach (var laneResult in ResultsPerLane) {
				total += laneResult[player].Strokes;
			}

			return total;
		}
	}

	public class LaneResults {
		
		public LaneResults() {
		}

		public Lane Lane {
			get; 
			set;
		}

		public List<PlayerResultsOnLane> ResultsPerPlayer {
			get; 
			set;
		}

		/// <summary>
		/// Works on a copy, so ResultsPerPlayer keeps its order. Example: strokes 3, 0, 2 give 2, 3
		/// by default and 0, 2, 3 with includeScoresAt0.
		/// </summary>
		public List<PlayerResultsOnLane> GetSortedResults(bool includeScoresAt0 = false) {
			var results = new List<PlayerResultsOnLane>(ResultsPerPlayer);

			if (!includeScoresAt0) {
				results.RemoveAll(x => x.Strokes == 0);
			}

			results.Sort((a,b) => a.Strokes.CompareTo(b.Strokes));

			return results;
		}
		
		public PlayerResultsOnLane this[Player player] {
			get {
				return ResultsPerPlayer.Find(x => x.Player == player);
			}
		}

		public bool IsEmpty {
			get {return ResultsPerPlayer.All(x => x.Strokes == 0);}
		}

		/// <summary>
		/// Zero-stroke entries count too, so 3, 0, 2 gives 0. An empty list gives int.MaxValue, and
		/// WorstScore likewise gives int.MinValue.
		/// </summary>
		public int BestScore {
			get {
				int best = int.MaxValue;

				foreach (var item in ResultsPerPlayer) {
					best = Math.Min(best, item.Strokes);
				}

				return best;
			}
		}

		public int WorstScore {
			get {
				int worst = int.MinValue;

				foreach (var item in ResultsPerPlayer) {
					worst = Math.Max(worst, item.Strokes);
				}

				return worst;
			}
		}
	}

	public class PlayerResultsOnLane
	{	
		public PlayerResultsOnLane() {
		}

		public Player Player {get;set;}
		public int Strokes {get;set;}
	}
}

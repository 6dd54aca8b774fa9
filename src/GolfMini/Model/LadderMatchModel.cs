/*
 * Holds a ladder match: opponent name and points, course, lane, stroke counts and the active match
 * controller. PreviousLanesStrokeCounts starts as an empty list.
 */
using System.Collections.Generic;

namespace GolfMini.Model
{
	public class LadderMatchModel
	{
		public LadderMatchModel() {
			PreviousLanesStrokeCounts = new List<int>();
		}

		public string OpponentDisplayName {get;set;}
		public int OpponentLadderPoints {get;set;}

		public Course Course {get;set;}
		public Lane Lane {get;set;}

		public int CurrentPlayerStrokeCount {get;set;}

		public List<int> PreviousLanesStrokeCounts {get;set;}

		public LadderMatchController CurrentMatchControllerInstance;
	}
}

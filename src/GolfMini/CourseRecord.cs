/*
 * Holds one player's course result: a name, per-lane scores and a total score.
 */
using System.Collections.Generic;

namespace GolfMini
{
    public class CourseRecord
    {
        public string PlayerName { get; set; }
        public List<int> LaneScores { get; set; }
        public int Total { get; set; }
    }
}

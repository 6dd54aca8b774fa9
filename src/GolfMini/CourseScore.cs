/*
 * Stores the lane scores for one course number along with a version number.
 */
using System;

namespace GolfMini
{
    public class CourseScore
    {
        public int[] LaneScores { get; set; }
        public int Version { get; set; }
        public int Course { get; set; }
    }
}

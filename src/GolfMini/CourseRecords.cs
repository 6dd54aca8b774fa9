/*
 * Wraps a total count together with a list of per-player course records.
 */
using System.Collections.Generic;

namespace GolfMini
{
    public class CourseRecords
    {
        public int TotalCount { get; set; }
        public List<CourseRecord> ScoresPerPlayer { get; set; }
    }
}

/*
 * Tracks the course and lane of a training session and derives the lane's position within the
 * course.
 */
using GolfMini;

namespace GolfMini.Model
{
    public class Training
    {
        public Course CurrentCourse { get; set; }
        public Lane CurrentLane { get; set; }

        /// <summary>
        /// IndexOf yields -1 when CurrentLane is not in the course's lane list; CurrentCourse must
        /// be set.
        /// </summary>
        public int CurrentLaneIndex
        {
            get { return CurrentCourse.Lanes.IndexOf(CurrentLane); }
        }
    }
}

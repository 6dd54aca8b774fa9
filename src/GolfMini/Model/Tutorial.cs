/*
 * Holds the tutorial's current lane and an integer step counter.
 */
using GolfMini;

namespace GolfMini.Model
{
    public class Tutorial
    {
        public Lane CurrentLane { get; set; }
        public int CurrentStep { get; set; }
    }
}

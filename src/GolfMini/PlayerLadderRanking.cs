/*
 * Declares a class with a string property N and an integer property P.
 */
namespace GolfMini {
		public class PlayerLadderRanking
		{
				public string N {
						get;
						set;
				}

				public int P {
						get;
						set;
				}
		}
}

/*
 * Lane play for local games, tracking the current player and game; CurrentLaneResults reads
 * through Game, so Game must be set first.
 */
using Talletra;

namespace GolfMini.Model
{
	public class LocalGameLanePlay : GameLanePlay
	{
		public LocalGameLanePlay (LiveBallProperties ballProperties) : base (ballProperties)
		{
			
		}

		public Player CurrentPlayer {get;set;}
		public Game Game {get;set;}

		public LaneResults CurrentLaneResults {
			get {
				return Game.CurrentLaneResults;
			}
		}
	}
}

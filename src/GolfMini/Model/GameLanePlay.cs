/*
 * Lane play model that adds a stroke counter observable and stroke countdown timing fields to
 * LaneRulesModel; nothing here updates them.
 */
using GolfMini.Model;
using Talletra;

namespace GolfMini.Model
{
	public class GameLanePlay : LaneRulesModel
	{
		public GameLanePlay (LiveBallProperties ballProperties) : base (ballProperties)
		{
		}

		public ObscuredIntObservable CurrentPlayerStrokeCount {get;set;}

		public bool StrokeCountdownInProgress { get; set; }
		public float StrokeCountdownStartTime { get; set; }
		public float StrokeAvailableTime { get; set; }
	}
}

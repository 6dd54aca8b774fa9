/*
 * Per-lane rule state: the ball is fixed at construction, while the stroke-number and
 * authorization observables stay null until a caller assigns them.
 */
using Talletra;

namespace GolfMini
{
	public class LaneRulesModel
	{
		public LaneRulesModel(LiveBallProperties ballProperties)
		{
			_ballProperties = ballProperties;
		}

		public ObscuredIntObservable CurrentPlayerStrokeNumber {get;set;}
		public ObjectObservable<bool> IsTeeingOffPlacementAuthorized { get; set; }
		public ObjectObservable<bool> IsBallSelectionAuthorized { get; set; }
		private LiveBallProperties _ballProperties;
		public LiveBallProperties Ball
		{
			get
			{
				return _ballProperties;
			}
		}
	}
}

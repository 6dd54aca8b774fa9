/*
 * Rules for the first tutorial step. The constructor turns off club orientation, shifts the ball
 * and stores the shifted spot as the reset position, then registers flows for level ready, club
 * contact, a missed hole and ball speed. The three speed flows set flags saying how hard the last
 * hit was; the flags stay set until ResetLastHitVars clears them. Tee-off placement and ball
 * selection are never granted, and neither holing nor missing touches results or the stroke count.
 */
using System;
using Talletra.Flows;
using GolfMini.Model;
using static GolfMini.MulitpleAndEnable;
using UnityEngine;

namespace GolfMini
{
	public class TutorialStep1LaneRulesController : LaneRulesController
	{
		/// <summary>
		/// Raised from two places: the ball leaving the "tutorial reset area", and
		/// shouldExecuteBallStopsFlowOnBallStopsOutOfHole.
		/// </summary>
		public event Action OnHoleWasMissed = delegate {};
		
		public event Action OnBallInHole = delegate { };
		public event Action OnLevelReady = delegate {}; // null ref if not here
		public event Action OnClubTouchedBall = delegate {};
		
		LevelController _levelController;
		
		GameObject _ball;
		
		bool _lastHitWasWayTooHard = false;
		bool _lastHitWasABitTooHard = false;
		bool _lastHitWasHardEnough = false;
		
		MultipleEnableAccessToken _swingEnabledToken;

		public TutorialStep1LaneRulesController(
			LevelController levelController,
			IClubInfoProvider clubInfoProvider,
			ClubOrientationManager clubOrientationManager,
			ClubSwingManager swingManager,
			AreaIncludeExcludeEngine borderLineAreaEngine,
			AreaIncludeExcludeEngine repoLineAreaEngine,
			ObstaclePath obstaclePath,
			LineRepoPointFinder lineRepoPointFinder,
			GameObject resetArea,
			LaneRulesModel laneModel,
			IFlowBuilder f,
			IGameObjectSubject club,
			IGameObjectSubject ball,
			IGameObjectSubject nearPlane,
			IGameObjectSubject hole,
			IGameObjectSubject logicalPlateau,
			ObstaclePath holePath,
			Vector3 holeTargetPositionForOrientingClub,
			ICollisionDetector collisionDetector)
			: base(levelController,
			       clubInfoProvider,
			       clubOrientationManager,
			       borderLineAreaEngine,
			       repoLineAreaEngine,
			       obstaclePath,
			       lineRepoPointFinder,
			       resetArea,
			       f,
			       hole,
			       logicalPlateau,
			       holePath,
			       club,
			       ball,
			       nearPlane,
			       laneModel,
			       holeTargetPositionForOrientingClub,
			       collisionDetector
			)
		{
			_levelController = levelController;
			
			_ball = ball.GameObject;
			
			// The token isn't kept, so this class has no way to switch orientation back on.
			clubOrientationManager.EnabledMultiple.Token().Enabled = false;
			
			// offset a bit to cover the main elements of first shot
			_ball.transform.position = _ball.transform.position.ChangeX(1);
			// Stored so that later ResetBall calls bring the ball back to the shifted spot rather
			// than the original one.
			_levelController.SetBallPositionForResets(_ball.transform.position);
			
			_swingEnabledToken = swingManager.EnabledMultiple.Token();
			
			// If no object has this name, there is no reset-area flow, and misses are reported
			// only when the ball stops out of the hole.
			var resetAreaObj = GameObject.Find("tutorial reset area");
			
			if(resetAreaObj != null)
			{
				// The collider is switched on before the flow starts watching the ball leave the
				// area.
				resetAreaObj.collider.enabled = true;
				
				f
				.NamedFlow("tutorial reset ball")
				.When(ball).GetsOutOf(resetAreaObj.Talletra())
				.Do().Execute(() => OnHoleWasMissed());
			}
			
			f
			.When(_levelController.LevelReady)
			.Do().Execute(() => OnLevelReady());
			
			f
			.When(club)
			.Hits(ball)
			.Do().Execute(() => OnClubTouchedBall());
			
			// The thresholds are nested. A speed of 7 sets all three flags, 2 sets the
			// bit-too-hard and hard-enough flags, 1 sets only hard-enough, and 0.5 sets none. The
			// flows only ever set flags, so they record the highest speed reached since the last
			// reset.
			f
			.If(ball.Speed()).Is().GreaterThan(6)
			.Do().Execute(()=> _lastHitWasWayTooHard = true);
			
			f
			.If(ball.Speed()).Is().GreaterThan(1.8f)
			.Do().Execute(()=> _lastHitWasABitTooHard = true);
			
			f
			.If(ball.Speed()).Is().GreaterThan(0.6f)
			.Do().Execute(()=> _lastHitWasHardEnough = true);
		}
		
		/// <summary>
		/// Also true for hits that were too hard, so callers should check the harder flags first.
		/// </summary>
		public bool LastHitWasHardEnough // condition to move on hole rotation onlt for now
		{
			get
			{
				return _lastHitWasHardEnough;
			}
		}
		
		public bool LastHitWasABitTooHard
		{
			get
			{
				return _lastHitWasABitTooHard;
			}
		}
		
		public bool LastHitWasWayTooHard
		{
			get
			{
				return _lastHitWasWayTooHard;
			}
		}
		
		/// <summary>
		/// Must be called before each new shot, or flags from an earlier, harder shot stay set.
		/// </summary>
		public void ResetLastHitVars()
		{
			_lastHitWasHardEnough = false;
			_lastHitWasABitTooHard = false;
			_lastHitWasWayTooHard = false;
		}

		protected override void authorizeTeeingOffPlacement()
		{
			// nope here
			return;
		}
		
		protected override void authorizeBallSelection()
		{
			// nope here
			return;
		}
		
		protected override void ballGotInHole()
		{
			// The base's hole handling isn't called, so holing the ball only raises this event.
			OnBallInHole();
			
			// results of the tutorial aren't saved because they could mess with ranking
		}
		
		protected override bool shouldExecuteBallStopsFlowOnBallStopsOutOfHole()
		{
			// Every time the base asks this question it also raises the missed-hole event, then
			// returns false so the base's ball-stops flow doesn't run.
			OnHoleWasMissed();
			// no updating of strokecounter neihter (that would break save of first attempt done at a stone's throw away from the hole)
					
			return false;
		}
		
		public void ResetBall()
		{
			_levelController.ResetBall();
		}
		
		public bool SwingEnabled
		{
			get
			{
				return _swingEnabledToken.Enabled;
			}
			set
			{
				_swingEnabledToken.Enabled = value;
			}
		}
	}
}

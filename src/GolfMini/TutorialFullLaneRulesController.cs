/*
 * Tutorial version of the full game lane. It extends GameLaneRulesController and turns its rule
 * hooks into public events a tutorial script can listen to: ball left the borderline, stopped
 * before it, stopped outside the repo lines, went in the hole, and sixth stroke missed. It also
 * offers toggles for swing, club orientation, tee-off placement and ball selection. Some behaviour
 * depends on Tutorial.CurrentStep, compared against step 3 for tee-off and step 4 for ball
 * selection. Every flow is registered once, in the constructor.
 */
using System;
using Talletra.Flows;
using GolfMini.Model;
using static GolfMini.MulitpleAndEnable;
using UnityEngine;

namespace GolfMini
{
	public class TutorialFullLaneRulesController : GameLaneRulesController
	{
		public event Action OnBallInHole = delegate { };
		public event Action OnLevelReady = delegate {}; // null ref if not here
		public event Action OnClubTouchedBall = delegate {};
		public event Action OnBallStoppedOutsideOfRepoLines = delegate {};
		public event Action OnBallLeftBorderline = delegate {};
		public event Action OnBallStoppedBeforeBorderline = delegate {};
		public event Action OnPlayerMissed6thStroke = delegate {};
		public event Action OnBallWasMovedInFrontOfLoop = delegate {};
		
		LevelController _levelController;
		
		GameObject _ball;
		
		/// <summary>
		/// The SwingEnabled property reads and writes through this token.
		/// </summary>
		MultipleEnableAccessToken _swingEnabledToken;
		
		Tutorial _tutorialModel;
		
		GameLanePlay _laneModel;
		
		ClubOrientationManager _clubOrientationManager;
		/// <summary>
		/// Starts disabled in the constructor, so the club can't be rotated until
		/// OrientationEnabled is set to true.
		/// </summary>
		MultipleEnableAccessToken _orientationEnabledToken;
		
		/// <summary>
		/// Both values are compared with _tutorialModel.CurrentStep.
		/// </summary>
		int _teeoffStep = 3;
		int _ballSelectionStep = 4;
		
		public TutorialFullLaneRulesController(
			LevelController levelController,
			StrokeCounter strokeCounter,
			IClubInfoProvider clubInfoProvider,
			ClubOrientationManager clubOrientationManager,
			ClubSwingManager swingManager,
			AreaIncludeExcludeEngine borderLineAreaEngine,
			AreaIncludeExcludeEngine repoLineAreaEngine,
			ObstaclePath obstaclePath,
			LineRepoPointFinder lineRepoPointFinder,
			GameObject resetArea,
			GameLanePlay laneModel,
			Tutorial tutorialModel,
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
			       strokeCounter,
			       clubInfoProvider,
			       clubOrientationManager,
			       borderLineAreaEngine,
			       repoLineAreaEngine,
			       obstaclePath,
			       lineRepoPointFinder,
			       swingManager,
			       resetArea,
			       laneModel,
			       f,
			       club,
			       ball,
			       nearPlane,
			       hole,
			       logicalPlateau,
			       holePath,
			       holeTargetPositionForOrientingClub,
			       collisionDetector
			)
		{
			_levelController = levelController;
			_tutorialModel = tutorialModel;
			_laneModel = laneModel;
			_clubOrientationManager = clubOrientationManager;
			
			_ball = ball.GameObject;
			
			// Each token is fetched once and kept, so the property setters always act on the same
			// token.
			_swingEnabledToken = swingManager.EnabledMultiple.Token();
			
			_orientationEnabledToken = clubOrientationManager.EnabledMultiple.Token();
			_orientationEnabledToken.Enabled = false;
			
			f
			.When(_levelController.LevelReady)
			.Do().Execute(() => OnLevelReady());
			
			// The step is checked only at construction, so this flow exists only if the controller
			// is built while the tutorial is at step 3.
			if(tutorialModel.CurrentStep == _teeoffStep)
			{
				// All bounds are strict. A ball at X 5.2 and Z -0.15 matches, while X 5.175
				// exactly doesn't.
				f
				.If(ball.Position().Z()).Is().SmallerThan(-0.13f).And().Is().GreaterThan(-0.184f)
						.And(ball.Position().X()).Is().SmallerThan(5.24f).And(ball.Position().X()).Is().GreaterThan(5.175f)
				.Do().Execute(() => OnBallWasMovedInFrontOfLoop ());
			}
			
			f
			.When(club)
			.Hits(ball)
			.Do().Execute(() => OnClubTouchedBall());
			
			// Since disableSwingAtEndOf6Strokes is overridden to do nothing, play goes on after
			// this event fires.
			f
			.When(PlayerJustMissedTheSixthStroke)
			.Do().Execute(() => OnPlayerMissed6thStroke());
		}
		
		protected override void disableSwingAtEndOf6Strokes()
		{
			// don't disable, we want tutorial at infinite strokes
			return;
		}
		
		/// <summary>
		/// The event is raised before the base handling runs, so tutorial listeners react first;
		/// the two overrides below follow the same order.
		/// </summary>
		protected override void ballStoppedOutsideOfRepoLines()
		{
			OnBallStoppedOutsideOfRepoLines();
				
			base.ballStoppedOutsideOfRepoLines();
		}
		
		protected override void ballLeftBorderline()
		{
			OnBallLeftBorderline();
			
			base.ballLeftBorderline();
		}
		
		protected override void ballStoppedBeforeBorderline()
		{
			OnBallStoppedBeforeBorderline();
			
			base.ballStoppedBeforeBorderline();
		}

		protected override void authorizeTeeingOffPlacement()
		{
			// Only steps after 3 grant placement: at step 3 nothing changes, at step 5 the flag is
			// set. The flag is never set to false here.
			if(_tutorialModel.CurrentStep > _teeoffStep)
				_laneModel.IsTeeingOffPlacementAuthorized.Set(true);
		}
		
		protected override void authorizeBallSelection()
		{
			// Only at exactly step 4; at other steps the flag is left as it is.
			if(_tutorialModel.CurrentStep == _ballSelectionStep)
				_laneModel.IsBallSelectionAuthorized.Set(true);
		}
		
		protected override void ballGotInHole()
		{
			// The base's hole handling isn't called, so holing a ball in the tutorial only raises
			// the event.
			OnBallInHole();
		}
		
		
		
		protected override bool shouldExecuteBallStopsFlowOnBallStopsOutOfHole()
		{
			// Returning true lets the ball-stops flow run when the ball stops outside the hole;
			// the step-1 tutorial returns false.
			return true;
		}
		
		public void ResetBall()
		{
			_levelController.ResetBall();
		}
		
		public bool HasViewBeenRotated
		{
			get
			{
				// For example, a rotation of -5 or 4.5 counts as rotated, but 4 does not.
				return Mathf.Abs(_clubOrientationManager.CurrentRotation) > 4f;
			}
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
		
		public bool OrientationEnabled
		{
			get
			{
				return _orientationEnabledToken.Enabled;
			}
			set
			{
				_orientationEnabledToken.Enabled = value;
			}
		}
		
		public bool TeeingOffPlacementAuthorized
		{
			// Reads and writes the lane model flag directly, bypassing the step checks in
			// authorizeTeeingOffPlacement and authorizeBallSelection.
			get
			{
				return _laneModel.IsTeeingOffPlacementAuthorized.Get();
			}
			set
			{
				_laneModel.IsTeeingOffPlacementAuthorized.Set(value);
			}
		}
		
		public bool BallSelectionAuthorized
		{
			get
			{
				return _laneModel.IsBallSelectionAuthorized.Get();
			}
			set
			{
				_laneModel.IsBallSelectionAuthorized.Set(value);
			}
		}
	}
}

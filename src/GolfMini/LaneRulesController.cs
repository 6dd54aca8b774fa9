/*
 * Enforces the rules of a mini-golf lane by wiring event flows through the given flow builder. A
 * club hit clears the teeing-off and ball-selection authorizations and enables a group of "reset
 * ball flows". Those flows watch for the ball stopping, leaving the border line, leaving the reset
 * area, touching the near plane or reaching the hole. Depending on which happens first, they reset
 * the ball, reposition it, start hitting mode or raise the ball-in-hole event. Most flows in the
 * group switch the group off when they fire, so one outcome acts per shot until the next hit turns
 * it back on; subclasses react through the protected virtual hooks.
 */
using System;
using Talletra;
using Talletra.Flows;
using Talletra.Logging;
using UnityEngine;

namespace GolfMini
{
    public class LaneRulesController
    {
        /// <summary>
        /// A ball inside the hole only counts as holed while ball.Speed() is below this value; a
        /// faster ball is left to keep rolling.
        /// </summary>
        const float _speedAboveWhichBallCanBounceOffHole = 0.8f;
        /// <summary>
        /// In seconds: the border-line repositioning wait and the near-plane reset wait.
        /// </summary>
        const float _ballRepositionDelay = 0.5f;
        /// <summary>
        /// Seconds between detecting the ball in the hole or on the plateau and either notifying or
        /// resetting.
        /// </summary>
        const float _ballInHoleNotificationDelay = 0.45f;
        /// <summary>
        /// Seconds between the ball leaving the reset area and the call to ResetBall.
        /// </summary>
        const float _resetAreaReactionDelay = 0.45f;

        /// <summary>
        /// Triggered only through notifyBallGotInHole, so it fires at most once per club hit.
        /// </summary>
        readonly SimpleEvent _ballGotInHoleEvent;

        public IEvent BallGotInHole
        {
            get
            {
                return _ballGotInHoleEvent;
            }
        }
        
        /// <summary>
        /// Set when the event fires and cleared by every club hit, so the hole, plateau and
        /// hole-path routes cannot raise the event twice for one shot.
        /// </summary>
        bool _ballInHoleAlreadyDetected;
        
        /// <summary>
        /// Time.time of the latest IsAboutToResetBall, recorded only on border-line lanes because
        /// only the border repositioning flow reads it.
        /// </summary>
        float _lastBallResetTime;

        readonly bool _isLaneWithBorderline;
        /// <summary>
        /// Set when the ball enters the border-line area and cleared on each reset; decides whether
        /// a stopped ball is reset or allowed to play on.
        /// </summary>
        bool _ballReachedBorderLineSinceLastReset;
        
        readonly bool _isLaneWithRepoLine;

        /// <summary>
        /// Only its x and z matter: rotateClubTowardsHole replaces y with the ball's height.
        /// </summary>
        Vector3 _holeTargetPositionForOrientingClub;
        GameObject _ball;

        /// <summary>
        /// Hook called just before a ball that stopped short of the border line is reset.
        /// </summary>
        protected virtual void ballStoppedBeforeBorderline()
        {
        }

        protected virtual void ballLeftBorderline()
        {
        }

        protected virtual void ballStoppedOutsideOfRepoLines()
        {
        }

        /// <summary>
        /// The base version grants placement; an override that skips the call leaves it
        /// unauthorized until the next level-ready or reset.
        /// </summary>
        protected virtual void authorizeTeeingOffPlacement()
        {
            _model.IsTeeingOffPlacementAuthorized.Set(true);
        }

        protected virtual void authorizeBallSelection()
        {
            _model.IsBallSelectionAuthorized.Set(true);
        }

        ClubOrientationManager _clubOrientationManager;
        LaneRulesModel _model;

        /// <summary>
        /// Optional features are switched off by passing null: border line, repositioning line,
        /// obstacle path, hole path, hole, logical plateau and reset area each only get their flows
        /// when present.
        /// </summary>
        public LaneRulesController(
            LevelController levelController, 
            IClubInfoProvider clubInfoProvider,
            ClubOrientationManager clubOrientationManager,
            AreaIncludeExcludeEngine borderLineAreaEngine,
            AreaIncludeExcludeEngine repoLineAreaEngine,
            ObstaclePath obstaclePath,
            LineRepoPointFinder lineRepoPointFinder,
            GameObject resetArea,
            IFlowBuilder f,
            IGameObjectSubject hole, 
            IGameObjectSubject logicalPlateau, 
            ObstaclePath holePath,
            IGameObjectSubject club, 
            IGameObjectSubject ball,
            IGameObjectSubject nearPlane,
            LaneRulesModel model,
            Vector3 holeTargetPositionForOrientingClub,
            ICollisionDetector collisionDetector)
        {
            _model = model;
            _ball = ball.GameObject;
            _clubOrientationManager = clubOrientationManager;
            _holeTargetPositionForOrientingClub = holeTargetPositionForOrientingClub;
            
            // Groups every flow that may end a shot; starting disabled keeps them quiet until the
            // first club hit.
            var resetBallFlows = f.Context("reset ball flows");
            _ballGotInHoleEvent = new SimpleEvent("ball got in hole");

            var log = Talletra.Logging.Logger.Current;
            resetBallFlows.Config.FlowExecution.Enabled = false;
            
            // Fresh observables are installed here, so anything reading the model must do so after
            // construction.
            model.IsTeeingOffPlacementAuthorized = new ObjectObservable< bool>(false, "IsTeeingOffPlacementAuthorized");
            model.IsBallSelectionAuthorized = new ObjectObservable<bool>(false, "IsBallSelectionAuthorized");

            // Enabling the group only on a hit means the outcome flows judge the shot that was
            // just played, not a ball being placed.
            f.NamedFlow("lane rules controller club hits ball flow").When(club).Hits(ball)
                .Do().Execute(() => 
                {
                    model.IsTeeingOffPlacementAuthorized.Set(false);
                    model.IsBallSelectionAuthorized.Set(false);
                    
                    resetBallFlows.Config.FlowExecution.Enabled = true;
                });

            // Authorization waits for the club controls to be enabled, so placement and ball
            // selection are never offered while the club cannot be used.
            f.NamedFlow("enable teeing off placement").When(levelController.LevelReady).Or(levelController)
                .IsAboutToResetBall()
                .Do().WaitUntil(
                    () => clubInfoProvider.AreClubControlsEnabled)
                .Then().Do().Execute(() => 
                {
                    authorizeTeeingOffPlacement();
                    authorizeBallSelection();
                });

            _isLaneWithBorderline = borderLineAreaEngine != null;
            _isLaneWithRepoLine = repoLineAreaEngine != null;

            _ballReachedBorderLineSinceLastReset = false;

            f.NamedFlow("lane rules reacts to ball reset")
                .When(levelController)
                .IsAboutToResetBall()
                .Do().Execute(() =>
                    {
                        // The reset time is stored before the border repositioning flow runs its
                        // delayed step, letting it detect that a reset overtook it.
                        if (_isLaneWithBorderline)
                        {
                            _ballReachedBorderLineSinceLastReset = false;
                            _lastBallResetTime = Time.time;
                        }

                        if (obstaclePath != null)
                        {
                            obstaclePath.Reset();
                        }

                        if (holePath != null)
                        {
                            holePath.Reset();
                        }

                        // Clears the flag set by hole or plateau detection so the next shot starts
                        // from "not holed".
                        _ballIsInHoleOrOnPlateau = false;
                    });

            if (_isLaneWithBorderline)
            {
                // Built on the builder rather than the group, so entering the border line is
                // recorded even while the group is disabled.
                f.NamedFlow("set _ballReachedBorderLineSinceLastReset to true")
                    .When(borderLineAreaEngine.EnteredArea)
                    .Do().Execute(() =>
                        _ballReachedBorderLineSinceLastReset = true);
            }

            // The stop condition is extended only with the areas that exist: a stopped ball inside
            // the hole or on the plateau is left to the detection flows.
            var ballStopsOutOfHole = resetBallFlows.NamedFlow("ball stops out of hole").If(ball).Isnt().Moving();
            if (hole != null)
            {
                ballStopsOutOfHole = ballStopsOutOfHole.And().Isnt().In(hole);
            }
            if (logicalPlateau != null)
            {
                ballStopsOutOfHole = ballStopsOutOfHole.And().Isnt().In(logicalPlateau);
            }
            
            // After 100 ms the checks run in order and the first match wins; for example, a ball
            // that crossed the border line but missed the obstacle path is reset even if it
            // stopped inside the repositioning lines.
            ballStopsOutOfHole.Do().WaitFor(100).Milliseconds()
                .Then()
                .Do().Execute(() =>
                    {
                        // Subclasses can return false to skip this whole decision.
                        if (shouldExecuteBallStopsFlowOnBallStopsOutOfHole())
                        {
                            if (!_isLaneWithBorderline)
                            {
                                log.Info("=> the lane doesn't have a border line, so we will reset the ball.");
                                levelController.ResetBall();
                            }
                            else if (!_ballReachedBorderLineSinceLastReset)
                            {
                                ballStoppedBeforeBorderline();
                                log.Info("=> the ball didn't reach the border line, so we will reset the ball.");
                                levelController.ResetBall();
                            }
                            else if (obstaclePath != null && !obstaclePath.PassedThroughCorrectly)
                            {
                                log.Info("=> the ball didn't pass through the obstacle path correcly, so we will reset the ball.");
                                levelController.ResetBall();
                            }
                            else if (_isLaneWithRepoLine && !repoLineAreaEngine.IsObjectInArea)
                            {
                                ballStoppedOutsideOfRepoLines();
                                log.Info("=> the ball has reached the border line but the ball stopped outside of the repo line, so the ball will be put on the repo line.");
                                // The ball is moved to the point on the repositioning line closest
                                // to where it stopped, then the club is aimed at the hole.
                                levelController.RepositionBall(lineRepoPointFinder.GetClosestPointOnRepositionningLine(ball.GameObject.transform.position), false);
                                rotateClubTowardsHole();
                            }
                            else
                            {
                                log.Info("=> the ball reached the border line and stopped inside of the repositionning lines, so we just start hitting mode.");
                                levelController.StartHittingMode();
                                rotateClubTowardsHole(); 
                            }
                        }
                    });

            if (_isLaneWithBorderline)
            {
                // Shared by the steps of this flow, so the delayed step can compare its own start
                // time with the last reset.
                var leftBorderLineFlowStart = 0f;
                resetBallFlows.NamedFlow("ball repo flow")
                    .When(borderLineAreaEngine.LeftArea)
                    .Do().Execute(() => 
                        {
                            leftBorderLineFlowStart = Time.time;
                            
                            // Disabling the group keeps the stop-out-of-hole flow from also acting
                            // during the wait.
                            resetBallFlows.Config.FlowExecution.Enabled = false;
                        })
                    .Then().Do().WaitUntil(
                        () =>
                        !clubInfoProvider.AreClubControlsEnabled &&
                        Time.time - leftBorderLineFlowStart > _ballRepositionDelay)
                    .Then().Do().Execute(() => 
                    {
                        // Example: left at 10.0 and a reset announced at 10.3 gives 10.3 > 10.0,
                        // so the repositioning is dropped because the reset already moved the
                        // ball.
                        var lastResetTimeHasChanged = _lastBallResetTime > leftBorderLineFlowStart;
                        
                        if(!lastResetTimeHasChanged)
                        {
                            ballLeftBorderline();
                            
                            if (obstaclePath != null && !obstaclePath.PassedThroughCorrectly)
                            {
                                log.Info("=> the ball didn't pass through the obstacle path correcly, so we will reset the ball.");
                                levelController.ResetBall();
                            }
                            else
                            {
                                log.Info("The ball left the border line, will reposition it");

                                // Repositioning starts from where the ball last exited the border
                                // area; it is snapped onto the repositioning line when the ball is
                                // currently outside that area.
                                var position = borderLineAreaEngine.PositionWhereLastLeftArea;

                                if (_isLaneWithRepoLine && !repoLineAreaEngine.IsObjectInArea)
                                {
                                    var tempPosition = position;
                                    position = lineRepoPointFinder.GetClosestPointOnRepositionningLine(tempPosition);
                                    log.Info("=> it's outside of repositionning lines, so the ball will be placed on it, position outside = {0}, position on repositionning lines = {1}", tempPosition, position);
                                }

                                levelController.RepositionBall(position, false);

                                rotateClubTowardsHole();
                            }
                        }
                        else
                        {
                            log.Info("Level was reset in between, won't reposition ball (flow start at {0}, last reset at {1})", leftBorderLineFlowStart, _lastBallResetTime);
                        }
                    });
	        }

            if (resetArea != null)
            {
                Action ballLeftResetArea = () =>
                    {
                        log.Info("The ball left the reset area, will reset the lane");
                        levelController.ResetBall();
                    };

                // A reset area with children is tracked by an AreaIncludeExcludeEngine; otherwise
                // the flow watches the ball getting out of the object itself.
                if (resetArea.transform.childCount > 0) 
                {
                    var resetAreaEngine = new AreaIncludeExcludeEngine(ball.GameObject, resetArea, collisionDetector, false);

                    resetBallFlows
                        .When(resetAreaEngine.LeftArea)
                        .Do().Execute(() =>
                            resetBallFlows.Config.FlowExecution.Enabled = false) 
                        .Then()
                        .Do().WaitFor(_resetAreaReactionDelay).Seconds() 
                        .Then()
                        .Do().Execute(ballLeftResetArea);
                }
                else
                {
                    resetBallFlows
                        .When(ball).GetsOutOf(resetArea.Talletra())
                        .Do().Execute(() =>
                            resetBallFlows.Config.FlowExecution.Enabled = false) 
                        .Then()
                        .Do().WaitFor(_resetAreaReactionDelay).Seconds() 
                        .Then()
                        .Do().Execute(ballLeftResetArea);
                }
            }
            // Shared first step of all three hole detections: turning the group off stops a reset
            // or reposition from firing during the notification delay.
            Action onBallGotInHoleBeforeDelay = () =>
                {
                    resetBallFlows.Config.FlowExecution.Enabled = false;
                    _ballIsInHoleOrOnPlateau = true;
                };

            // Any reset or reposition announced by the level controller ends the shot, so no other
            // outcome in the group can act until the next hit.
            f.NamedFlow("disable reset ball flows execution")
                .When(levelController)
                .IsAboutToRepositionOrResetBall()
                .Do().Execute(() =>
                    resetBallFlows.Config.FlowExecution.Enabled = false);

            // The ball landing on the near plane, or leaving its area, resets it after
            // _ballRepositionDelay seconds.
            resetBallFlows.NamedFlow("reset level")
                .When(ball).GetsOn(nearPlane).Or().LeavesAreaOf(nearPlane)
                .Do().Execute(() =>
                {
                    resetBallFlows.Config.FlowExecution.Enabled = false;
                })
                .Then()
                .Do().WaitFor(_ballRepositionDelay).Seconds()
                .Then()
                .Do().Execute(() =>
                    levelController.ResetBall());


            if (hole != null)
            {
                // Fires once per hit, when the ball is in the hole and slower than the bounce
                // threshold.
                resetBallFlows.NamedFlow("ball in hole detection flow")
                    .If(ball).Is().In(hole).And(ball.Speed())
                    .Is().SmallerThan(_speedAboveWhichBallCanBounceOffHole)
                    .ForTheFirstTimeSince(club).Hit(ball)
                    .Do().Execute(() => 
                    {
                        onBallGotInHoleBeforeDelay();
                    })
                    .Then()
                    .Do().WaitFor(_ballInHoleNotificationDelay).Seconds()
                    .Then()
                    .Do().Execute(() => 
                    {
                        hanleBallGotInHoleAfterDelay(levelController, obstaclePath, log);
                    }); 
            }

            f.When(club).Hits(ball)
                .Do().Execute(() =>
                {
                    _ballInHoleAlreadyDetected = false;
                });

            if (logicalPlateau != null)
            {
                // A ball at rest on the logical plateau is treated the same way as a holed ball.
                resetBallFlows.NamedFlow("ball on logical plateau detection")
                    .If(ball).Is().In(logicalPlateau).And(ball)
                    .Isnt().Moving()
                    .ForTheFirstTimeSince(club).Hit(ball)
                    .Do().Execute(() =>
                    {
                        onBallGotInHoleBeforeDelay();
                    })
                    .Then()
                    .Do().WaitFor(_ballInHoleNotificationDelay).Seconds()
                    .Then()
                    .Do().Execute(() =>
                    { 
                        hanleBallGotInHoleAfterDelay(levelController, obstaclePath, log);
                    });
	        }
            

            if (holePath != null)
            {
                // Passing through the hole path also counts as holing the ball, once per hit.
                resetBallFlows.NamedFlow("hole path based hole detection")
                    .When(holePath.PassedThrough).ForTheFirstTimeSince(club).Hit(ball)
                    .Do().Execute(() => 
                        {
                            onBallGotInHoleBeforeDelay();
                        })                   
                    .Then()
                    .Do().WaitFor(_ballInHoleNotificationDelay).Seconds()
                    .Then()
                    .Do().Execute(() => 
                        {
                            hanleBallGotInHoleAfterDelay(levelController, obstaclePath, log);
                        });
            }
        }

        /// <summary>
        /// After the delay the ball only counts as holed when there is no obstacle path or it was
        /// passed correctly; otherwise the ball is reset.
        /// </summary>
        void hanleBallGotInHoleAfterDelay(LevelController levelController, ObstaclePath obstaclePath, Talletra.Logging.ILogger log)
        {
            if (obstaclePath == null || obstaclePath.PassedThroughCorrectly)
            {
                notifyBallGotInHole();
            }
            else
            {
                log.Info("the ball got in the hole but didn't pass through the obstacle path correcly, will reset the ball.");
                levelController.ResetBall();
            }
        }

        /// <summary>
        /// Turns the club about Y so it faces the hole target as seen from the ball's height.
        /// </summary>
        void rotateClubTowardsHole()
        {
            var ballToHoleVector = (_holeTargetPositionForOrientingClub.ChangeY(_ball.transform.position.y) - _ball.transform.position);

            // Vector3.Angle gives an unsigned angle between 0 and 180, e.g. 180 for a hole lying
            // straight along +X, so the sign has to be found separately.
            var testAngle = Vector3.Angle(Vector3.left, ballToHoleVector);
            // Rotating Vector3.left by the candidate angle tests whether the positive sign lands
            // on the ball-to-hole direction.
            var rotatedVector = Matrix.RotateY(testAngle).TransformVector(Vector3.left);
            var diffAngle = Vector3.Angle(rotatedVector, ballToHoleVector);

            // More than 1 degree off means the rotation went the wrong way, so the negative angle
            // is used; the tolerance absorbs float error.
            if (Mathf.Abs(diffAngle) > 1)
            {
                testAngle = -testAngle;
            };

            _clubOrientationManager.SetOrientation(testAngle);   
        }

        void notifyBallGotInHole()
        {
            // Guards against a second detection route firing for the same shot.
            if (!_ballInHoleAlreadyDetected)
            {
                _ballInHoleAlreadyDetected = true;
                _ballGotInHoleEvent.Trigger();

                // The public event is raised before the subclass hook runs.
                ballGotInHole();
            }
        }

        protected virtual void ballGotInHole()
        {
        }

        /// <summary>
        /// Subclasses can return false to stop a stopped ball from being reset, repositioned or put
        /// into hitting mode.
        /// </summary>
        protected virtual bool shouldExecuteBallStopsFlowOnBallStopsOutOfHole()
        {
            return true;
        }

        /// <summary>
        /// True from the moment any hole or plateau detection fires until the next ball reset;
        /// readable by subclasses.
        /// </summary>
        protected bool _ballIsInHoleOrOnPlateau;
    }
}

/*
 * Runs one player's turn on a lane under a six-stroke limit, building on the shared lane rules in
 * the base controller. Two observables on the lane model carry the state: the stroke number starts
 * at 1 and the stroke count starts at 0. Changes to them, plus a flow that runs when the ball
 * settles after a hit, are turned into the PlayerStartsStroke, BallWasHit and
 * PlayerJustMissedTheSixthStroke events. A turn ends either through ballGotInHole with the real
 * stroke count or through MoveOnAfterPlayerMissedSixthStroke with 7, and that score goes to the
 * one callback registered with OnPlayerFinishedHisTurn.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using GolfMini.Model;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using UnityEngine;
using static GolfMini.MulitpleAndEnable;

namespace GolfMini
{
    public class GameLaneRulesController : LaneRulesController
    {
        LevelController _levelController;
        readonly StrokeCounter _strokeCounter;
        readonly GameLanePlay _model;

        /// <summary>
        /// Holds a single callback, replaced on each registration, and it must be set before any
        /// turn ends.
        /// </summary>
        Action<int /* playerFinalScoreForLane*/> _onPlayerFinishedHisTurn;

        readonly SimpleEvent _playerJustMissedTheSixthStroke;
        public IEvent PlayerJustMissedTheSixthStroke { get { return _playerJustMissedTheSixthStroke; } }
        readonly SimpleEvent _playerStartsStroke;
        public IEvent PlayerStartsStroke { get { return _playerStartsStroke; } }
        readonly SimpleEvent _ballWasHit;
        public IEvent BallWasHit { get { return _ballWasHit; } }

        /// <summary>
        /// This controller's own enable switch on the swing manager: it is cleared after a missed
        /// sixth stroke and set again by ResetLane.
        /// </summary>
        readonly MultipleEnableAccessToken _swingEnabledToken;

        public GameLaneRulesController(
            LevelController levelController
                       , StrokeCounter strokeCounter
                       , IClubInfoProvider clubInfoProvider
                       , ClubOrientationManager clubOrientationManager
                       , AreaIncludeExcludeEngine borderLineAreaEngine
                       , AreaIncludeExcludeEngine repoLineAreaEngine
                       , ObstaclePath obstaclePath
                       , LineRepoPointFinder lineRepoPointFinder
                       , ClubSwingManager swingManager
                       , GameObject resetArea
                       , GameLanePlay model
                       , IFlowBuilder f
                       , IGameObjectSubject club
                       , IGameObjectSubject ball
                       , IGameObjectSubject nearPlane
                       , IGameObjectSubject hole
                       , IGameObjectSubject logicalPlateau
                       , ObstaclePath holePath
                       , Vector3 holeTargetPositionForOrientingClub
                       , ICollisionDetector collisionDetector
            )
            : base(levelController, clubInfoProvider, clubOrientationManager, borderLineAreaEngine, repoLineAreaEngine,
                  obstaclePath, lineRepoPointFinder, resetArea, f,
                  /* passed to base: */ hole, logicalPlateau, holePath, club, ball, nearPlane, model, holeTargetPositionForOrientingClub, collisionDetector)
        {
            _strokeCounter = strokeCounter;

            _playerJustMissedTheSixthStroke = new SimpleEvent("player just missed the sixth stroke");
            _playerStartsStroke = new SimpleEvent("player starts a new stroke");
            _ballWasHit = new SimpleEvent("ball was hit");

            _model = model;
            _levelController = levelController;

            // Both observables are replaced here, so subscribers must attach after this
            // constructor runs.
            model.CurrentPlayerStrokeNumber = new ObscuredIntObservable(1, "CurrentPlayerStrokeNumber");
            model.CurrentPlayerStrokeCount = new ObscuredIntObservable(0, "CurrentPlayerStrokeCount");

            _swingEnabledToken = swingManager.EnabledMultiple.Token();

            // Fires once per stroke, when the ball first comes to rest after the club hits it. It
            // uses the base class's in-hole-or-on-plateau flag to tell a sixth stroke that missed.
            f.NamedFlow("6th stroke check")
                .If(ball).Isnt().Moving()
                    .ForTheFirstTimeSince(club).Hit(ball)
                .Do().Execute(() =>
                {
                    // Note: Sometime the ball stop at the border of ball-in-plateau and ball-out-of-plateau.
                    // In this case, it won't lead to finishing the game.
                    if (!_ballIsInHoleOrOnPlateau && _model.CurrentPlayerStrokeCount == 6)
                    {
                        disableSwingAtEndOf6Strokes();
                        _playerJustMissedTheSixthStroke.Trigger();
                    }
                });

            // Every reported change to the stroke count is taken as a hit and raised as
            // BallWasHit.
            model.CurrentPlayerStrokeCount.OnChange(x =>
            {
                _ballWasHit.Trigger();
            });

            model.CurrentPlayerStrokeNumber.OnChange(strokeNumber =>
            {
                // Number 7 comes only after the sixth stroke, so no seventh stroke start is
                // announced.
                if (strokeNumber < 7)
                    _playerStartsStroke.Trigger();
            });
            
            // The stroke number starts at 1 without a change notification, so the first stroke's
            // start is raised here instead. It waits until the club controls are enabled.
            var firstStrokeStartedCheckFlow = new SimpleEvent("first stroke started check");
            f.When(firstStrokeStartedCheckFlow).Do().WaitUntil(() => clubInfoProvider.AreClubControlsEnabled).Then().Do().Execute(() =>
            {
                _playerStartsStroke.Trigger();
            });
            firstStrokeStartedCheckFlow.Trigger();
        }

        protected virtual void disableSwingAtEndOf6Strokes()
        {
            _swingEnabledToken.Enabled = false;
        }

        /// <summary>
        /// At six strokes the base's ball-stops handling is skipped, and the "6th stroke check"
        /// flow decides the outcome instead.
        /// </summary>
        protected override bool shouldExecuteBallStopsFlowOnBallStopsOutOfHole()
        {
            return _model.CurrentPlayerStrokeCount < 6;
        }

        protected override void ballGotInHole()
        {
            handlePlayerFinishedHisTurn(_model.CurrentPlayerStrokeCount);
        }

        /// <summary>
        /// A count of 0 means the ball has not been hit yet on this turn.
        /// </summary>
        protected override void authorizeBallSelection()
        {
            // only allow dragging ball on first stroke
            if (_model.CurrentPlayerStrokeCount == 0)
                base.authorizeBallSelection();
        }

        public void MoveOnAfterPlayerMissedSixthStroke()
        {
            // A missed sixth stroke scores 7, one more than the highest count that can finish in
            // the hole.
            handlePlayerFinishedHisTurn(7);
        }

        void handlePlayerFinishedHisTurn(int playerFinalScoreForLane)
        {
            // Invoke on an unset delegate throws NullReferenceException.
            _onPlayerFinishedHisTurn.Invoke(playerFinalScoreForLane);
        }

        /// <summary>
        /// Returns the lane to its first-stroke state and re-enables swinging if six strokes had
        /// disabled it. The ball is then reset to its initial position.
        /// </summary>
        public void ResetLane()
        {
            _model.CurrentPlayerStrokeNumber.SetValue(1);
            _model.CurrentPlayerStrokeCount.SetValue(0);
            _swingEnabledToken.Enabled = true;

            _levelController.SetBallResetPositionBackToInitial();
            _levelController.ResetBall();
        }

        public void OnPlayerFinishedHisTurn(Action<int> callback)
        {
            _onPlayerFinishedHisTurn = callback;
        }
    }
}

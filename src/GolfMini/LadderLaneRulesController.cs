/*
 * Adds a per-stroke time limit for ladder matches on top of GameLaneRulesController. When a stroke
 * starts, it sets the time allowed (45 s for the first stroke, 25 s after that), stamps the start
 * time and marks a countdown in progress. A ball hit or either player finishing the lane clears
 * that flag. Finished-turn scores go to the ladder match controller first, and then this class's
 * own callback runs.
 */
using System;
using Talletra.Flows;
using Talletra.PubSub;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
    public class LadderLaneRulesController
    {
        Action _onPlayerFinishedHisTurn;

        bool _firstStrokeHasBeenMade;

        public LadderLaneRulesController(GameLanePlay laneModel, GameLaneRulesController gameLaneController,
            LadderMatchController ladderMatchController, IFlowBuilder f)
        {
            // Stays -1 until the first stroke start writes a real timestamp.
            laneModel.StrokeCountdownStartTime = -1;

            gameLaneController.OnPlayerFinishedHisTurn(strokeCount =>
            {
                ladderMatchController.OnLaneFinished(strokeCount);
                // OnPlayerFinishedHisTurn must be registered before the lane ends, or this call
                // throws.
                _onPlayerFinishedHisTurn.Invoke();
            });

            ladderMatchController.OnLaneFinishedByEitherPlayer.Subscribe(() =>
            {
                laneModel.StrokeCountdownInProgress = false;
            });

            f.When(gameLaneController.PlayerStartsStroke).Do().Execute(() =>
            {
                if (_firstStrokeHasBeenMade)
                {
                    laneModel.StrokeAvailableTime = 25f;
                }
                else
                {
                    laneModel.StrokeAvailableTime = 45f;
                    _firstStrokeHasBeenMade = true;
                }

                // Uses real time since startup, so the countdown keeps its own clock apart from
                // game time.
                laneModel.StrokeCountdownStartTime = Time.realtimeSinceStartup;
                laneModel.StrokeCountdownInProgress = true;

                ladderMatchController.StrokeStarted();
            });

            f.When(gameLaneController.BallWasHit).Do().Execute(() =>
            {
                laneModel.StrokeCountdownInProgress = false;
                ladderMatchController.BallHit();
            });
        }

        public void OnPlayerFinishedHisTurn(Action callback)
        {
            _onPlayerFinishedHisTurn = callback;
        }
    }
}

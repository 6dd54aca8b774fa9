/*
 * Adds one to the player's stroke number only after a hit ball comes to rest. A flag set on each
 * hit is cleared either when the ball stops or when it goes in the hole, and in the hole case no
 * stroke is added.
 */
using System;
using Talletra.Flows;
using Talletra.Extensions;
using GolfMini;
using GolfMini.Model;
using UnityEngine;


/// <summary>
/// Observes the player's stroke count for current lane. Also checks when ball got in hole
/// and prevent incrementing stroke count in such cases.
/// </summary>
public class StrokeNumberCalculator : IClubHitObserver
{
    bool _waitingForBallToStop = false;
    bool _enabled = true;
    Talletra.Logging.ILogger _log;
    IFlowBuilder _f;

    public StrokeNumberCalculator(BallTakeOffDetector ballHitDetector, IFlowBuilder baseFlowBuilder, LaneRulesModel model, LaneRulesController laneRulesController)
    {
        // When the model has no stroke number, nothing is subscribed or built, and this instance
        // does nothing.
        if (model.CurrentPlayerStrokeNumber == null)
            return;

        _f = baseFlowBuilder.Context(GetType().Name);
        // Enabled is read once here; setting it later only changes whether hits set the wait flag.
        _f.Config.FlowExecution.Enabled = Enabled;

        _log = Talletra.Logging.Logger.Current;
        ballHitDetector.Subscribe(this);
        var ball = Talletra.Flows.FlowGameObjectExtensions.Talletra("ball");
        _f.NamedFlow("+1 stroke")
            .When(ball).Stops()
                .And(() => _waitingForBallToStop)
                .Do().Execute(() => 
                    {
                        _waitingForBallToStop = false;
                        model.CurrentPlayerStrokeNumber++;
                    });

        _f.NamedFlow("stroke number calculator stops waiting for ball to stop")
            .When(laneRulesController.BallGotInHole)
            .Do().Execute(() =>
                {
                    // Clearing the flag here means a ball that stops after dropping in the hole no
                    // longer matches the "+1 stroke" condition.
                    _waitingForBallToStop = false;
                });
    }

    void IClubHitObserver.BallWasJustHit()
    {
        if (Enabled)
        {
            _waitingForBallToStop = true;
        }
    }

    public bool Enabled
    {
        get
        {
            return _enabled;
        }

        set
        {
            _enabled = value;
        }
    }
}

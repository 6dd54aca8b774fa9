/*
 * Counts strokes on the lane model: it subscribes to the hit detector and adds one to the player's
 * stroke count for each reported hit while Enabled, which starts true.
 */
using System;
using Talletra.Flows;
using Talletra.Extensions;
using GolfMini;
using GolfMini.Model;
using UnityEngine;


/// <summary>
/// Observes the player's stroke count.
/// </summary>
public class StrokeCounter : IClubHitObserver
{
    GameLanePlay _model;

    public StrokeCounter(BallTakeOffDetector ballHitDetector, GameLanePlay model)
    {
        Enabled = true;
        ballHitDetector.Subscribe(this);
        _model = model;
    }

    void IClubHitObserver.BallWasJustHit()
    {
        if (Enabled)
            _model.CurrentPlayerStrokeCount++;
    }

    public bool Enabled { get; set; }
}

/*
 * On each hit notification from the take-off detector, reports the club bottom's velocity from its
 * speed processor, the ball rigidbody's speed and their ratio through Dbg.Var. Nothing is reported
 * when the processor has no current velocity.
 */
using UnityEngine;

public class ClubAndBallVelocityComparisonExperiment : IClubHitObserver 
{
    ISpeedProcessor _bottomOfClubStickRoughSpeedProcessor;
    GameObject _ball;

    public ClubAndBallVelocityComparisonExperiment(GameObject bottomOfClubStick, GameObject ball, ISpeedProcessor bottomOfClubStickRoughSpeedProcessor, BallTakeOffDetector clubHitEndDetector)
    {
        bottomOfClubStickRoughSpeedProcessor.SetObservedGameObject(bottomOfClubStick);

        _ball = ball;
        _bottomOfClubStickRoughSpeedProcessor = bottomOfClubStickRoughSpeedProcessor;

        clubHitEndDetector.Subscribe(this);
    }

    void IClubHitObserver.BallWasJustHit()
    {
        var clubVelocity = _bottomOfClubStickRoughSpeedProcessor.GetCurrentVelocity();

        if (clubVelocity.HasValue)
        {
            Dbg.Var("club vel.", clubVelocity.Value.ToString("0.00"));

            var ballVelocity = _ball.GetComponent<Rigidbody>().velocity.magnitude;

            Dbg.Var("ball vel.", ballVelocity.ToString("0.00"));
            // A ball at 3.0 and a club at 2.0 report 1.50. A club value of 0 gives Infinity or NaN
            // rather than throwing.
            Dbg.Var("ball to club vel ratio", (ballVelocity/clubVelocity.Value).ToString("0.00"));
        }
    }
}

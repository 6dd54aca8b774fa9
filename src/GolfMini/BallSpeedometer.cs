/*
 * Runs a rolling-distance test. Triggering the launch speeds time up tenfold, reports a forced hit
 * to the take-off detector, gives the ball a fixed velocity and records its start position. A
 * separate flow, enabled only during the test, then reports the distance travelled once the ball
 * stops, restores normal time and switches itself off.
 */
using Talletra.Flows;
using UnityEngine;
using Talletra;

namespace GolfMini
{
    public class BallSpeedometer
    {
        IFlowBuilder _f;
        LevelController _levelController;
        BallTakeOffDetector _ballTakeOffDetector;
        GameObject _ball;
        SimpleEvent _lauchTrigger;
        Vector3 _positionAtStart;
        IFlowBuilder _ballStopDetectionFlow;

        public BallSpeedometer(IFlowBuilder f, LevelController levelController, BallTakeOffDetector ballTakeOffDetector, GameObject ball)
        {
            _f = f;
            _ball = ball;
            _levelController = levelController;
            _ballTakeOffDetector = ballTakeOffDetector;


            _lauchTrigger = new SimpleEvent("ball speed measurement launch trigger");

            Vector3 direction = new Vector3(-1f, 0f, 0f).normalized;
            float speed = 1.5f;

            _f.When(_lauchTrigger).Do( () =>
                {
                    Time.timeScale = 10f;
                    _ballTakeOffDetector.ForceNotifyHit();
                    _ball.GetComponent<Rigidbody>().velocity = direction * speed;
                    _positionAtStart = _ball.transform.position;

                    // The field is read when the action runs, not when it is built, so the trigger
                    // must not fire before the stop-detection flow is assigned below.
                    _ballStopDetectionFlow.Config.FlowExecution.Enabled = true;
                }).Execute();


            _ballStopDetectionFlow = _f.Context();

            _ballStopDetectionFlow
              .When(_ball.Talletra()).Stops()
              .Do( () =>
                  {
                      Time.timeScale = 1f;
                      Dbg.Var("ball distance", (_ball.transform.position - _positionAtStart).magnitude);
                      _ballStopDetectionFlow.Config.FlowExecution.Enabled = false;
                  }).Execute();

            // Kept off until a launch, so a stop before any test is not measured.
            _ballStopDetectionFlow.Config.FlowExecution.Enabled = false;
        }


        public void StartTest()
        {
            Dbg.Var("ball distance", "waiting...");
            _lauchTrigger.Trigger();
        }
    }
}

/*
 * Holds the ball still once it rests on flat ground below a speed threshold, and uses the
 * rigidbody's gravity flag as the stopped state. Each fixed step refreshes the cached slope angle
 * on a timer and then re-evaluates when horizontal speed has changed. Moving into the stopped
 * state turns gravity off, snaps the ball onto the lane surface and zeroes both velocities.
 * Leaving it turns gravity back on.
 */
using UnityEngine;
using Talletra;
using Talletra.PubSub;
using Talletra.Flows;
using Talletra.Logging;

namespace GolfMini
{
	public class BallStopper : IFixedUpdateConsumer
	{
		private BallOnGroundDetector _ballOnGroundDetector;
		private float _previousXZSpeed;
		private float _ballRadius;
		private ILogger _log;

		private float _stopSpeedThreshold;
		private LaneElevationProcessor _laneHeightProcessor;
		private SlopeUnderBallCalculator _slopeUnderBallCalculator;

		private Rigidbody _ballRigidbody;
		private Transform _ballTransform;


		private float _slopeAngleUpdateFrequency;
		private float _tLastSlopeAngleUpdate = 0f;
		private float _currentSlopeAngle = 0f;

		public BallStopper (
			IMonoBehaviourEventDispatcher mbed,
			BallOnGroundDetector ballOnGroundDetector,
			LaneElevationProcessor laneHeightProcessor,
			SlopeUnderBallCalculator slopeUnderBallCalculator,
			GameObject ball,
			float stopSpeedThreshold
		)
		{
			_log = Logger.Current;

			_ballOnGroundDetector = ballOnGroundDetector;
			_ballRigidbody = ball.GetComponent<Rigidbody> ();
			_ballTransform = ball.transform;
			_stopSpeedThreshold = stopSpeedThreshold;
			_laneHeightProcessor = laneHeightProcessor;
			_slopeUnderBallCalculator = slopeUnderBallCalculator;

			// Half the collider's height, used as the ball's radius.
			_ballRadius = ball.collider.bounds.extents.y;

			_ballRigidbody.useGravity = false;
			// Infinity differs from any real speed, so the first step always evaluates.
			_previousXZSpeed = Mathf.Infinity;


			mbed.SubscribeFixedUpdate (this);
		}

		void IFixedUpdateConsumer.FixedUpdate ()
		{
			var now = Time.fixedTime;

			if (now - _tLastSlopeAngleUpdate > _slopeAngleUpdateFrequency) {
				_currentSlopeAngle = _slopeUnderBallCalculator.GetSlopeAngle ();
				_tLastSlopeAngleUpdate = now;
			}

			update ();
		}

		void update ()
		{
			var xzSpeed = _ballRigidbody.velocity.ChangeY (0f).magnitude;

			// An unchanged speed skips evaluation; a resting ball at zero velocity is not
			// re-checked each step.
			if (xzSpeed != _previousXZSpeed) {

				var shouldStopBall = _ballOnGroundDetector.IsBallOnTheGround && xzSpeed < _stopSpeedThreshold && _currentSlopeAngle == 0f;
				var isGravityOff = !_ballRigidbody.useGravity;

				// Acts only when the wanted state differs from the current one, as read from the
				// gravity flag.
				if (shouldStopBall != isGravityOff) {
					_ballRigidbody.useGravity = !shouldStopBall;

					if (shouldStopBall) {
						_log.Info ("BallStopper will stop ball because speed is lower than threshold");
						StopBall ();
					} else {
						_ballRigidbody.useGravity = true;
						_log.Info ("BallStopper just enabled gravity");
					}
				}

				_previousXZSpeed = xzSpeed;
			}
		}

		public void StopBall ()
		{
			_ballRigidbody.useGravity = false;

			// Adds the radius to the lane elevation so the ball's center sits one radius above the
			// surface.
			var footLevel = _laneHeightProcessor.GetLaneElevationUnderPosition (
								_ballTransform.position, _ballTransform.position.y - _ballRadius, _ballRadius * 2f)
								 + _ballRadius;

			_ballTransform.position = _ballTransform.position.ChangeY (footLevel);
			_ballRigidbody.velocity = Vector3.zero;
			_ballRigidbody.angularVelocity = Vector3.zero;
		}
	}
}

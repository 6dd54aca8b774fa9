/*
 * Sets the ball rigidbody's linear and angular drag on each fixed step. While the ball is on the
 * ground after a hit, it adds drag that grows as the ball slows, and it ramps toward a stop drag
 * once the ball crawls on flat ground. Tunable values come from observables, which write into
 * fields through OnChange callbacks. Two flows switch ground drag on when the club hits the ball
 * and off when the ball stops. FixedUpdate refreshes the cached slope angle on a timer and then
 * calls updateDrag, which reads the ground detector and writes drag and angularDrag.
 */
using UnityEngine;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using Talletra.Logging;
using GolfMini;

public class BallDragPhysics : IFixedUpdateConsumer
{
	private float _groundDragStartThreshold;
	private float _minGroundDrag;
	private float _maxGroundDrag;
	private float _airDrag;
	private float _stopThreshold;
	private float _stopDrag;
	private float _angularDrag;
	/// <summary>
	/// Ground drag is added only while this is true. It is set when the ball is hit and cleared
	/// when it stops, so a resting ball keeps only air drag.
	/// </summary>
	private bool _groundDragEnabled = false;

	private BallOnGroundDetector _ballOnGroundDetector;

	private SlopeUnderBallCalculator _slopeUnderBallCalculator;

	private float _minAngularGroundDrag;
	private float _maxAngularGroundDrag;
	private float _angularGroundDragStartThreshold;

	private Rigidbody _ballRigidbody;

	/// <summary>
	/// Caps the slope used when scaling angular drag, so slopes of 35 degrees or more scale it to
	/// zero.
	/// </summary>
	private float _maxSlopeAngle = 35f;

	private float _slopeAngleUpdateFrequency;
	private float _tLastSlopeAngleUpdate = 0f;
	private float _currentSlopeAngle = 0f;

	private float _spinDrag;

	/// <summary>
	/// Marks an active stop ramp. It is cleared after five seconds or when the ball's velocity
	/// reaches zero.
	/// </summary>
	private bool _isStoppingBall = false;
	private float _stopBallStartTime;

	public BallDragPhysics (
		IMonoBehaviourEventDispatcher mbed,
		SlopeUnderBallCalculator slopeUnderBallCalculator,
		GameObject ballGameObject,
		IObservable<float> minGroundDragPref,
		IObservable<float> maxGroundDragPref,
		IObservable<float> minAngularGroundDrag,
		IObservable<float> maxAngularGroundDrag,
		IObservable<float> groundDragStartThreshold,
		IObservable<float> angularGroundDragStartThreshold,
		IObservable<float> spinDrag,
		float airDrag,
		float stopThreshold,
		float stopDrag,
		IFlowBuilder baseFlowBuilder,
		IGameObjectSubject ball,
		ClubControls clubControls,
		BallOnGroundDetector ballOnGroundDetector
	)
	{
		var contextFlow = baseFlowBuilder.Context (GetType ().Name);



		_ballRigidbody = ballGameObject.GetComponent<Rigidbody> ();

		_ballOnGroundDetector = ballOnGroundDetector;

		_slopeUnderBallCalculator = slopeUnderBallCalculator;

		_airDrag = airDrag;
		_stopThreshold = stopThreshold;
		_stopDrag = stopDrag;

		_groundDragEnabled = false;

		minGroundDragPref.OnChange (val => {
			_minGroundDrag = val;
		}, true);

		maxGroundDragPref.OnChange (val => {
			_maxGroundDrag = val;
		}, true);

		minAngularGroundDrag.OnChange (val => {
			_minAngularGroundDrag = val;
		}, true);

		maxAngularGroundDrag.OnChange (val => {
			_maxAngularGroundDrag = val;
		}, true);

		groundDragStartThreshold.OnChange (val => {
			_groundDragStartThreshold = val;
		}, true);

		angularGroundDragStartThreshold.OnChange (val => {
			_angularGroundDragStartThreshold = val;
		}, true);

		spinDrag.OnChange (val => {
			_spinDrag = val;
		}, true);



		contextFlow.NamedFlow ("disable ground drag").When (ball)
			.Stops ()
			.Do ()
			.Execute (() => {
				_groundDragEnabled = false;
			});

		contextFlow.NamedFlow ("enable ground drag").When (clubControls)
			.BallWasJustHit ()
			.Do ()
			.Execute (() => {
				_groundDragEnabled = true;
			});


		mbed.SubscribeFixedUpdate (this);

	}

	void IFixedUpdateConsumer.FixedUpdate ()
	{
		var now = Time.fixedTime;

		// The slope is re-read only once more than _slopeAngleUpdateFrequency seconds have passed;
		// between reads, updateDrag uses the cached angle.
		if (now - _tLastSlopeAngleUpdate > _slopeAngleUpdateFrequency) {
			_currentSlopeAngle = _slopeUnderBallCalculator.GetSlopeAngle ();
			_tLastSlopeAngleUpdate = now;
		}

		updateDrag ();
	}

	float calculateGroundDrag (float speed, float groundDragStartThreshold, float minGroundDrag, float maxGroundDrag)
	{
		// The ratio is 1 at speed 0 and falls to 0 at the threshold. It is only called when speed
		// is below the threshold, and speed is a non-negative magnitude, so the threshold is above
		// zero here. Example: threshold 2, speed 0.5, min 1, max 3 gives 0.75 * 2 = 1.5; after
		// updateDrag adds min, the total is 2.5.
		var speedRatio = (groundDragStartThreshold - speed) / groundDragStartThreshold;

		return speedRatio * (maxGroundDrag - minGroundDrag);
	}

	void updateDrag ()
	{
		var groundDrag = 0f;
		var angularGroundDrag = 0f;

		if (_ballOnGroundDetector.IsBallOnTheGround && _groundDragEnabled) {
			var speed = _ballRigidbody.velocity.magnitude;

			var xzSpeed = _ballRigidbody.velocity.ChangeY (0f).magnitude;

			// Slow horizontal motion on flat ground starts the stop ramp. On that step the
			// speed-based drag is skipped, so only the minimum drag is added below.
			if (xzSpeed < _stopThreshold && _currentSlopeAngle == 0f && !_isStoppingBall) {
				_isStoppingBall = true;
				_stopBallStartTime = Time.time;
			} else {

				if (speed < _groundDragStartThreshold) {
					groundDrag = calculateGroundDrag (speed, _groundDragStartThreshold, _minGroundDrag, _maxGroundDrag);
				}

				var cappedSlopeAngle = Mathf.Min (_maxSlopeAngle, _currentSlopeAngle);

				if (speed < _angularGroundDragStartThreshold && _currentSlopeAngle == 0f) { // disable angular drag entirely on slopes
					angularGroundDrag = calculateGroundDrag (
						speed,
						_angularGroundDragStartThreshold,
						_minAngularGroundDrag,
						_maxAngularGroundDrag
					);
				}

				// Scales angular drag by how far the slope is below the cap. Example: a 17.5
				// degree slope gives (35 - 17.5) / 35 = 0.5, and 35 degrees or more gives 0.
				angularGroundDrag *= (_maxSlopeAngle - cappedSlopeAngle) / _maxSlopeAngle;
			}

			if (_spinDrag > 0f) {

				var initialAngularVelocityY = _ballRigidbody.angularVelocity.y;
				var angularVelocityY = Mathf.Abs (initialAngularVelocityY);

				if (angularVelocityY > 0f) {
					// Reduces the magnitude of spin about Y by _spinDrag per second, clamps it at
					// zero and keeps its sign. Example: Y spin -3, spin drag 2 and a step of 0.02
					// give -2.96.
					var angularDragWithDeltaTime = _spinDrag * Time.deltaTime;

					angularVelocityY -= angularDragWithDeltaTime;
					angularVelocityY = Mathf.Max (angularVelocityY, 0f);

					float newAngularVelocityY;

					if (initialAngularVelocityY > 0f) {
						newAngularVelocityY = angularVelocityY;
					} else {
						newAngularVelocityY = -angularVelocityY;
					}

					_ballRigidbody.angularVelocity = _ballRigidbody.angularVelocity.ChangeY (newAngularVelocityY);
				}
			}

			// The minimum drags act as floors whenever ground drag applies, including on the step
			// that starts the stop ramp.
			groundDrag += _minGroundDrag;
			angularGroundDrag += _minAngularGroundDrag;
		}

		// This block runs even when the ball is off the ground; in that case it blends from zero
		// ground drag.
		if (_isStoppingBall) {
			// Blends linearly from the current ground drag to _stopDrag over five seconds.
			// Example: at 2.5 s, p is 0.5, so ground drag 1 and stop drag 9 give 5. The blended
			// value replaces both the linear and the angular drag.
			var p = (Time.time - _stopBallStartTime) / 5f;

			if (p >= 1f || _ballRigidbody.velocity.magnitude == 0f) {
				p = 1f;
				_isStoppingBall = false;
			}

			var stopDrag = groundDrag + p * (_stopDrag - groundDrag);

			groundDrag = stopDrag;
			angularGroundDrag = stopDrag;

		}

		// Air drag is added on top in every state, so airborne or disabled cases end up with air
		// drag alone.
		_ballRigidbody.drag = groundDrag + _airDrag;
		_ballRigidbody.angularDrag = angularGroundDrag + _airDrag;
	}
}

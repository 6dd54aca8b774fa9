/*
 * Adjusts the ball's motion when it hits border obstacles. For each obstacle, a flow runs when the
 * obstacle hits the ball: it first scales velocity down by an angle-based energy loss. If the
 * bounce angle exceeds a threshold, it then records the horizontal speed and scales the roll and Y
 * spin by retention ratios. When speed restitution is set, it subscribes to fixed updates and
 * returns part of the lost horizontal speed once the spin-to-speed ratio exceeds 50, then
 * unsubscribes. The whole flow context is enabled only while some spin or energy loss is
 * configured.
 */
using UnityEngine;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using Talletra.Logging;

namespace GolfMini
{
	public class BallBorderBounceHack : IFixedUpdateConsumer
	{
		/// <summary>
		/// Compared against angular speed divided by linear speed.
		/// </summary>
		const float _balancedAngularSpeedRatioThreshold = 50f;

		private float _previousCollisionTime = 0f;
		private float _ballXZSpeedOnLastBorderBounce = 0f;

		private IMonoBehaviourEventDispatcher _mbed;

		private float _minAngleForStoppingSpin = 3f;
		private float _rollRetentionRatio;
		private float _ySpinRetentionRatio;
		private float _speedRestitutionAfterSpinLoss = 0f;
		private float _bounceEnergyLoss = 0f;

		private bool _isSubscribedToFixedUpdate = false;

		private Rigidbody _ballRigidbody;

		public BallBorderBounceHack(
			IMonoBehaviourEventDispatcher mbed,
			IFlowBuilder baseFlowBuilder,
			GameObject ballGo,
			GameObject[] obstacleObjects,
			GameObject[] trackObjects,
			IObservable<float> thresholdForSpinLossOnBounce,
			IObservable<float> spinLossOnBounce,
			IObservable<float> ySpinLossOnBounce,
			IObservable<float> bounceEnergyLoss,
			IObservable<float> speedRestitutionAfterSpinLoss
			)
		{
			_ballRigidbody = ballGo.GetComponent<Rigidbody> ();
			_mbed = mbed;

			var bounceHacksFlow = baseFlowBuilder.Context (GetType ().Name);

			thresholdForSpinLossOnBounce.OnChange (val => {
				_minAngleForStoppingSpin = val;
			}, true);

			spinLossOnBounce.OnChange (val => {
				// Stores the share of spin that is kept; a loss of 0.3 keeps 0.7.
				_rollRetentionRatio = 1f - val;
				updateHacksEnabled (bounceHacksFlow);
			}, true);

			ySpinLossOnBounce.OnChange (val => {
				_ySpinRetentionRatio = 1f - val;
				updateHacksEnabled (bounceHacksFlow);
			}, true);

			bounceEnergyLoss.OnChange (val => {
				_bounceEnergyLoss = val;
				updateHacksEnabled (bounceHacksFlow);
			}, true);

			speedRestitutionAfterSpinLoss.OnChange (val => {
				_speedRestitutionAfterSpinLoss = val;
			}, true);

			var ballSubject = ballGo.Talletra ();

			// Shared by the closures: the And callback stores the collision and always passes, so
			// Execute can read it.
			Collision lastCollision = null;

			foreach (var obstacleObject in obstacleObjects) {
				var obstacleObjectSubject = obstacleObject.Talletra ();

				bounceHacksFlow.NamedFlow ("border bounce hacks").When (obstacleObjectSubject)
					.HasHit (ballSubject)
					.And (collision => {
						lastCollision = collision;
						return true;
					})
					.Do ()
					.Execute (() => {
						processBounceEnergyLoss (lastCollision);

						if (isBouncingCollision (lastCollision)){
							// Recorded after processBounceEnergyLoss has already scaled the
							// velocity, so restitution measures against the post-loss speed.
							_ballXZSpeedOnLastBorderBounce = getBallXZSpeedForRestitution ();

							var ballSpinVelocity = _ballRigidbody.angularVelocity;
							_ballRigidbody.angularVelocity = ballSpinVelocity
								.ChangeX (ballSpinVelocity.x *_rollRetentionRatio)
								.ChangeZ (ballSpinVelocity.z *_rollRetentionRatio)
								.ChangeY (ballSpinVelocity.y * _ySpinRetentionRatio);

							// The flag keeps repeated bounces from subscribing more than once
							// before the ratio check unsubscribes.
							if (_speedRestitutionAfterSpinLoss > 0f && !_isSubscribedToFixedUpdate){
								_isSubscribedToFixedUpdate = true;
								mbed.SubscribeFixedUpdate (this);
							}
						}


					});
			}


			updateHacksEnabled (bounceHacksFlow);
		}

		void IFixedUpdateConsumer.FixedUpdate ()
		{
			var ballSpeedBeforeCollision = _ballRigidbody.velocity.magnitude;
			var ballAngularSpeedBeforeCollision = _ballRigidbody.angularVelocity.magnitude;

			// A ball with spin but zero velocity gives infinity, which passes the test. If both
			// speeds are zero, the result is NaN and the test fails, so the subscription stays.
			var angularSpeedRatio = ballAngularSpeedBeforeCollision / ballSpeedBeforeCollision;

			if (angularSpeedRatio > _balancedAngularSpeedRatioThreshold) {
				// the spin decelerated enough ... we can end our control and restitute speed

				_mbed.UnSubscribeFixedUpdate (this);
				_isSubscribedToFixedUpdate = false;

				restituteBallSpeed ();

			}
		}



		void processBounceEnergyLoss (Collision lastCollision, bool onlyXZ = true)
		{

			// getBounceAngle reads contacts[0], so an empty contact array is logged instead.
			if (lastCollision.contacts.Length == 0) {
				Logger.Current.Error ("collision for bounce energy loss hack had no contacts");
			} else {
				if (_bounceEnergyLoss > 0) {

					// Normalises the bounce angle to the range 0 to 1. Example: with loss 0.2, a
					// head-on hit (1) scales velocity by 0.8, a 45 degree hit by 0.9, and a
					// grazing hit by 1.
					var bounceAngle = getBounceAngle (lastCollision, onlyXZ) / 90f;

					var friction = 1f - bounceAngle * _bounceEnergyLoss;

					_ballRigidbody.velocity *= friction;

				}
			}

		}

		void updateHacksEnabled (IFlowBuilder bounceHacksFlow)
		{
			// Turns off every flow in this context when no roll, Y spin or energy loss is
			// configured.
			bounceHacksFlow.Config.FlowExecution.Enabled = _rollRetentionRatio < 1f || _ySpinRetentionRatio < 1f || _bounceEnergyLoss > 0f;
		}


		void restituteBallSpeed ()
		{

			var ballXZSpeedAfterCollision = getBallXZSpeedForRestitution ();

			// Only speed lost since the bounce is returned, scaled by the restitution factor and
			// added along the current direction. Example: recorded 4, now 3, factor 0.5 gives
			// current speed + 0.5.
			var restitutionMagnitude = _ballXZSpeedOnLastBorderBounce - ballXZSpeedAfterCollision;

			if (restitutionMagnitude < 0f)
				restitutionMagnitude = 0f;

			var ballVelocity = _ballRigidbody.velocity;
			var ballSpeed = ballVelocity.magnitude;

			_ballRigidbody.velocity = ballVelocity.normalized * (ballSpeed + restitutionMagnitude * _speedRestitutionAfterSpinLoss);


		}

		float getBallXZSpeedForRestitution ()
		{
			return _ballRigidbody.velocity.ChangeY (0f).magnitude;
		}

		bool isBouncingCollision (Collision collision)
		{
			return getBounceAngle (collision) > _minAngleForStoppingSpin;
		}

		float getBounceAngle (Collision collision, bool onlyXZ = true)
		{
			var obstacleNormalAtContactPoint = collision.contacts [0].normal;
			var ballVelocity = _ballRigidbody.velocity;

			if (onlyXZ){
				ballVelocity = ballVelocity.ChangeY (0f);
			}

			var angleBetweenBallAndNormal = Vector3.Angle (ballVelocity, obstacleNormalAtContactPoint);
			// Returns the angle from the obstacle's surface: 90 when the velocity runs along the
			// normal, 0 when it runs parallel to the surface.
			var angleBetweenBallAndInverseNormal = Mathf.Abs(90f - angleBetweenBallAndNormal);

			return angleBetweenBallAndInverseNormal;
		}
	}

}

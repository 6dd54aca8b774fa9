/*
 * Applies a continuous acceleration to a ball while it is inside this object's trigger collider
 * and has gravity on. Subclasses supply the direction by overriding getForceDirection, because the
 * base version throws. Awake checks that Ball is set and that this object has a trigger collider,
 * and throws otherwise. The trigger callbacks switch the in-collider flag, and FixedUpdate reads
 * it to push the ball each physics step, with less force when the ball is slow.
 */
using System;
using UnityEngine;

namespace GolfMini
{
	public class ForceFieldBase : MonoBehaviour
	{
		public Rigidbody Ball;
		public float ForceMagnitude;

		protected Rigidbody _ballRigidbody;
		protected bool _isInCollider;
		protected Collider _ballCollider;

		/// <summary>
		/// Speed threshold of 0.25 units per second, below which the force is reduced.
		/// </summary>
		private float _lowSpeedThreshold = 250f / 1000f;

		void Awake ()
		{
			Collider collider = GetComponent <Collider> ();
			
			if (Ball == null)
			{
				throw new System.Exception (string.Format("The ForceField {0} doesn't contain the reference to the ball", name));
			}
			_ballRigidbody = Ball.GetComponent <Rigidbody> ();
			_ballCollider = Ball.GetComponent <Collider> ();
			
			if (collider == null)
			{
				throw new System.Exception (string.Format ("The ForceField {0} doesn't contain a collider", name));
			}
			if (!collider.isTrigger)
			{
				throw new System.Exception (string.Format ("The collider for ForceField {0} isn't a trigger collider", name));
			}
		}
		
		void FixedUpdate ()
		{
			if (_isInCollider && Ball.useGravity)
			{
				float getOutOfTheHoleCurve = 1f;
				var ballVelocity = Ball.velocity.magnitude;
				if (ballVelocity < _lowSpeedThreshold)
				{
					// Example: at a speed of 0.1 the factor is (0.25-0.1)/0.25=0.6. With a drag of
					// 0.35 the constant is 1, so max is 0.6 and the curve is 0.4, which leaves 40%
					// of ForceMagnitude. More drag raises the constant, and the Max(0, …) stops
					// the force at zero instead of reversing it.
					var remainingFactor = (_lowSpeedThreshold - ballVelocity) / _lowSpeedThreshold;
					var constant = Mathf.Pow(Ball.drag / 0.35f, 1.8f);
					var max = constant * remainingFactor;
					getOutOfTheHoleCurve = Mathf.Max(0f, 1 - max);
				}
				var currentForceMagnitude = ForceMagnitude * getOutOfTheHoleCurve;
				// The direction is normalized so that only ForceMagnitude and the curve set the
				// strength. ForceMode.Acceleration makes the result independent of the ball's
				// mass.
				_ballRigidbody.AddForce (getForceDirection ().normalized * currentForceMagnitude, ForceMode.Acceleration);
			}
		}
		
		protected virtual Vector3 getForceDirection ()
		{
			throw new NotImplementedException ();
		}
		
		/// <summary>
		/// Only the ball's own collider changes the flag, and other objects passing through are
		/// ignored.
		/// </summary>
		void OnTriggerEnter (Collider otherCollider) {
			if (otherCollider == _ballCollider)
			{
				_isInCollider = true;
			}
		}

		void OnTriggerExit (Collider otherCollider) {
			if (otherCollider == _ballCollider)
			{
				_isInCollider = false;
			}
		}
	}
}

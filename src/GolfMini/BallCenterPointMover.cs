/*
 * Each fixed step, moves the center-point object and the ground-detector collider object to the
 * ball's position so they follow it.
 */
using UnityEngine;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;

namespace GolfMini
{
	class BallCenterPointMover : IFixedUpdateConsumer
	{
		private Transform _ballTransform;
		private Transform _ballCenterPointTransform;
		private Transform _ballGroundDetectorColliderTransform;

		public BallCenterPointMover (
			GameObject ball, GameObject ballCenterPoint, GameObject ballGroundDetectorCollider,
			IMonoBehaviourEventDispatcher mbed
		)
		{
			_ballTransform = ball.transform;
			_ballCenterPointTransform = ballCenterPoint.transform;
			_ballGroundDetectorColliderTransform = ballGroundDetectorCollider.transform;

			mbed.AutoSubscribe (this);
		}

		void IFixedUpdateConsumer.FixedUpdate ()
		{
			_ballCenterPointTransform.position = _ballTransform.position;
			// The detector collider's position drives the trigger counts in BallOnGroundDetector.
			_ballGroundDetectorColliderTransform.position = _ballTransform.position;
		}
	}
}

/*
 * While the club touches the ball, redirects the ball's velocity each physics step so it moves
 * along the track surface just ahead. Two named flows subscribe and unsubscribe the fixed-update
 * handler as contact starts and ends. The handler casts down from the ball and from a point just
 * ahead along its horizontal heading, then turns the velocity toward that surface while keeping
 * its speed.
 */
using Talletra;
using Talletra.Flows;
using System.Collections.Generic;
using UnityEngine;

namespace GolfMini
{
	public class ClubSwingBallVerticalVelocityAdjuster : IFixedUpdateConsumer, IMonoBehaviourEventConsumer
	{
		GameObject _club;
		GameObject _clubBase;
		IMonoBehaviourEventDispatcher _mbed;
		bool _isZeroingBallVelocity;
		Transform _ballTransform;
		Rigidbody _ballRigidBody;
		List<Collider> _trackObjectColliders;

		public ClubSwingBallVerticalVelocityAdjuster(IMonoBehaviourEventDispatcher mbed, IFlowBuilder baseFlowBuilder, GameObject ball, GameObject club, GameObject[] trackObjects)
		{
			var f = baseFlowBuilder.Context (GetType ().Name);

			_trackObjectColliders = new List<Collider>(trackObjects.Length);
			foreach (var t in trackObjects)
			{
				_trackObjectColliders.Add(t.collider);
			}

			_club = club;
			_mbed = mbed;
			_ballTransform = ball.transform;
			_ballRigidBody = ball.GetComponent<Rigidbody> ();

			var gsClub = club.Talletra ();
			var gsBall = ball.Talletra ();

			f.NamedFlow ("start adjusting ball y vel").If (gsClub).Is ().Touching (gsBall).Do (startZeroingBallVelocity).Execute ();
			f.NamedFlow ("stop adjusting ball y vel").If (gsClub).Isnt ().Touching (gsBall).Do (stopZeroingBallVelocity).Execute ();
		}

		void IFixedUpdateConsumer.FixedUpdate ()
		{
		var ballPosition = _ballTransform.position;
		var altitudeAbove = getAltitudeOfPointAboveTrack(ballPosition);
		
		var ballVel = _ballRigidBody.velocity;
		// With no horizontal velocity the sample point is the ball position and the new direction
		// normalizes to zero, so the ball's velocity becomes zero.
		var testPosition = ballPosition + ballVel.ChangeY (0).normalized * 0.015f;
		var altitudeBelow = getAltitudeOfPointAboveTrack (testPosition);
		// Zero or more means the track ahead is level or higher. Example: 0.02 under the ball and
		// 0.015 ahead gives 0.005, so the new direction rises about 18 degrees over the 0.015
		// step.
		var delta = altitudeAbove - altitudeBelow;


		// A falling surface, or no track ahead, leaves the velocity unchanged.
		if (delta >= 0 && altitudeBelow >= 0) {

			var newDirection = (testPosition.ChangeY (testPosition.y + delta) - ballPosition).normalized;
			var newVel = newDirection * ballVel.magnitude;
			
			_ballRigidBody.velocity = newVel;
		}
	}

		float getAltitudeOfPointAboveTrack(Vector3 point)
		{
			RaycastHit hitInfo = new RaycastHit ();
			float altitude = -1;
			foreach (var coll in _trackObjectColliders) {
				// The nearest hit counts, so with overlapping track pieces it is the surface right
				// under the point, whatever their list order.
				if (coll.Raycast (new Ray (point, Vector3.down), out hitInfo, Mathf.Infinity) && (altitude < 0 || hitInfo.distance < altitude)) {
					altitude = hitInfo.distance;
				}
			}
			// A -1 result means nothing lies below the point; FixedUpdate then leaves the velocity
			// as it is.
			return altitude;
		}

		void startZeroingBallVelocity()
		{
			// The flag keeps repeated touch signals from subscribing the handler twice.
			if (!_isZeroingBallVelocity) {
				_isZeroingBallVelocity = true;
				_mbed.SubscribeFixedUpdate (this);
			}
		}

		void stopZeroingBallVelocity()
		{
			if (_isZeroingBallVelocity) {
				_isZeroingBallVelocity = false;
				_mbed.UnSubscribeFixedUpdate (this);
			}
		}


	}
}

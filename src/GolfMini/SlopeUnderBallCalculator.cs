using System.Collections.Generic;
using Talletra;
using UnityEngine;

namespace GolfMini
{
	public class SlopeUnderBallCalculator
	{
		GameObject _ball;
		List<Collider> _trackObjectColliders;
		Rigidbody _ballRigidbody;
		Transform _ballTransform;

		public SlopeUnderBallCalculator(GameObject ball, GameObject[] trackObjects)
		{
			_trackObjectColliders = new List<Collider>(trackObjects.Length);
			foreach (var t in trackObjects)
			{
				_trackObjectColliders.Add(t.collider);
			}

			_ball = ball;
			_ballRigidbody = _ball.GetComponent<Rigidbody> ();
			_ballTransform = _ball.transform;
		}

		public float GetSlopeAngle ()
		{
			var ballPosition = _ballTransform.position;
			var altitudeAbove = getAltitudeOfPointAboveTrack(ballPosition);
			
			var ballVel = _ballRigidbody.velocity;
			// A ball at rest is given a forward direction so there is always a horizontal sample
			// point.
			if (ballVel == Vector3.zero) ballVel = Vector3.forward;
			var testPosition = ballPosition + ballVel.ChangeY (0).normalized * 0.015f;
			var altitudeBelow = getAltitudeOfPointAboveTrack (testPosition);
			// The signs are flipped compared with the velocity adjuster. Only the size of the
			// angle matters, because Vector3.Angle is never negative. With no track under the
			// sample point, the step counts as level.
			var delta = altitudeBelow < 0 ? 0 : altitudeBelow - altitudeAbove;
			
			var testPositionWithDeltaY = testPosition.ChangeY (testPosition.y + delta);
			
			// Returns degrees between the horizontal step and the step raised by the height
			// change. Example: a 0.015 step and a delta of 0.015 give 45.
			return Vector3.Angle (testPositionWithDeltaY - ballPosition, testPosition - ballPosition);
		}

		float getAltitudeOfPointAboveTrack(Vector3 point)
		{
			RaycastHit hitInfo = new RaycastHit ();
			// The nearest hit counts, so with stacked track pieces it is the surface right under
			// the point, whatever the list order.
			float altitude = -1;
			foreach (var coll in _trackObjectColliders) {
				if (coll.Raycast (new Ray (point, Vector3.down), out hitInfo, Mathf.Infinity) && (altitude < 0 || hitInfo.distance < altitude)) {
					altitude = hitInfo.distance;
				}
			}
			// A -1 result means nothing is below the point.
			return altitude;
		}

	}
}

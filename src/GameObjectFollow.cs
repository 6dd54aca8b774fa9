/*
 * Moves a follower object each step so its distance from a followed object stays within a band.
 * Beyond the too-far threshold it closes part of the gap, and inside the too-close threshold it
 * steps sideways away from the followed object's path. When enabled, it also eases its height
 * toward a fixed offset above the target. It is configured through chained setters and driven by
 * calling ExecuteFollowStep once per frame, and both movements ramp up over an ease-in period.
 */
using UnityEngine;

public class GameObjectFollow
{
	private	GameObject	_followerObject;
	private	GameObject	_followedObject;

	private	float		_tooFarThreshold;
	private	float		_tooCloseThreshold;
	private	float?		_minimumYDistance = null;
	private	float		_catchUpSpeed;
	private	float		_goAwaySpeed;

	private	float		_previousDistance;

	public	bool		ChangeCameraHeight { get; set; }

	private	Vector3		_currentCamVelocity = Vector3.zero;

	private	Rigidbody	_followedObjectRigidbody;

	private	float		_heightCatchUpSpeed;
	private	float		_heightEaseInProgress;

	// desired time spent on easing in.
	private	float		_easeInTime = 0.5f;

	// time of the last update, used to detect restarting when a new level is launched while
	// the previous one is reactivated.
	private	float		_previousTime;

	// progress of ease in for "horizontal" and "vertical" following.
	private	float		_followEaseInProgress;

	public			GameObjectFollow()
	{
		ChangeCameraHeight = false;
	}

	public GameObjectFollow		SetFollower(GameObject follower)
	{
		_followerObject = follower;
		return this;
	}

	public GameObjectFollow		SetFollowedObject(GameObject followedObject)
	{
		_followedObject = followedObject;
		_followedObjectRigidbody = followedObject.GetComponent<Rigidbody>();
		return this;
	}

	public GameObjectFollow		SetTooFarThreshold(float distance)
	{
		_tooFarThreshold = distance;
		return this;
	}

	public GameObjectFollow		SetTooCloseThreshold(float distance)
	{
		_tooCloseThreshold = distance;
		return this;
	}

	public GameObjectFollow		SetMinimumYDistanceAboveFollowedObject(float minimumYDistance)
	{
		_minimumYDistance = minimumYDistance;
		return this;
	}

	public GameObjectFollow		SetCatchUpSpeed(float speed)
	{
		_catchUpSpeed = speed;
		return this;
	}

	public GameObjectFollow		SetHeightCatchUpSpeed(float speed)
	{
		_heightCatchUpSpeed = speed;
		return this;
	}

	public GameObjectFollow		SetGoAwaySpeed(float speed)
	{
		_goAwaySpeed = speed;
		return this;
	}

	public void			ExecuteFollowStep()
	{
		Vector3 cameraToBallVector = _followedObject.transform.position - _followerObject.transform.position;

		float time = Time.time;
		// Example: steps 0.02 s apart keep the ramps going, while a 0.6 s pause exceeds the 0.5 s
		// ease-in time and resets them.
		if (time - _previousTime > _easeInTime)
		{
			// if the gameObjectFollow has restarted, we reset the "ease in" progress,
			// ongoing and ready to start again.
			_heightEaseInProgress = 0;
			_followEaseInProgress = 0;
		}

		if (_minimumYDistance != null)
		{
			// if we have minimumYDistance defined, clamp down y so that it doesn't affect computations.
			cameraToBallVector.y = 0;
		}

		// With a minimum height set, this is the horizontal distance only; otherwise it also
		// includes the vertical gap.
		float distanceCameraBallXZ = cameraToBallVector.magnitude;

		if (_previousDistance >= 0)
		{
			bool isInLookaheadBand = distanceCameraBallXZ > _tooFarThreshold;
			bool isInTooCloseBand = distanceCameraBallXZ < _tooCloseThreshold;

			if (isInLookaheadBand)
			{
				Vector3 direction = cameraToBallVector.normalized;

				// Example: too-far 10, distance 12, catch-up speed 2, smoothDeltaTime 0.02 and
				// full ease-in give a factor of 0.04, so the follower moves 0.08 units toward the
				// target this step.
				float distanceToCatchUp = distanceCameraBallXZ - _tooFarThreshold;

				// ease in after a while
				// there is no "_followEaseOutProgress" because if it's easing out it's a transition/not permanent
				float easeInFollowSpeed =
			        easeIn(_catchUpSpeed * Time.smoothDeltaTime, ref _followEaseInProgress);

				var posDelta = direction * distanceToCatchUp;

				Vector3 lerpedToCatchUpOfSmoothDeltaTime =
				    Vector3.Lerp(Vector3.zero, posDelta, easeInFollowSpeed);

				_followerObject.transform.position += lerpedToCatchUpOfSmoothDeltaTime;
			}
			else if (isInTooCloseBand)
			{
				// A zero velocity normalizes to zero, so a resting followed object gives zero side
				// vectors and no move.
				Vector3 ballVelocity = _followedObjectRigidbody.velocity.normalized;

				Vector3 left = new Vector3(-ballVelocity.z, 0, +ballVelocity.x);
				Vector3 right = new Vector3(+ballVelocity.z, 0, -ballVelocity.x);

				Vector3 direction;

				// Of the two horizontal perpendiculars to the velocity, picks the one closer in
				// angle to the follower-to-target vector.
				if (Vector3.Angle(left, cameraToBallVector) <
				    Vector3.Angle(right, cameraToBallVector))
				{
					direction = left;
				}
				else
				{
					direction = right;
				}

				// This is negative because the distance is under the threshold, so the step points
				// against the chosen perpendicular, toward the follower's side and away from the
				// target's path; this move has no ease-in.
				float distanceToCatchUp = distanceCameraBallXZ - _tooCloseThreshold;

				float baseMoveFactor = _goAwaySpeed * Time.smoothDeltaTime;

				Vector3 posDelta = direction * distanceToCatchUp;

				Vector3 lerpedToCatchUpOfSmoothDeltaTime =
				    Vector3.Lerp(Vector3.zero, posDelta, baseMoveFactor);

				_followerObject.transform.position += lerpedToCatchUpOfSmoothDeltaTime;
			}
			
			if (ChangeCameraHeight)
			{
				processHeight();
			}
		}

		_previousTime = time;
		
		_previousDistance = distanceCameraBallXZ;
	}

	private void			processHeight()
	{
		// Only acts when a minimum height is set; it lerps the follower's y toward the target's y
		// plus that offset and leaves x and z as they are.
		if (_minimumYDistance != null)
		{
			var currPos = _followerObject.transform.position;
			var changeSpeed = easeIn(_heightCatchUpSpeed * Time.smoothDeltaTime, ref _heightEaseInProgress);

			_followerObject.transform.position =
			    new Vector3(currPos.x,
			                Mathf.Lerp(currPos.y, _followedObject.transform.position.y + (float)_minimumYDistance, changeSpeed),
			                currPos.z);
		}
	}

	private float			easeIn(float timeLerp, ref float progressVar)
	{
		// Adds smoothDeltaTime divided by the ease-in time per call, capped at 1, so the returned
		// factor grows linearly to timeLerp over 0.5 s; with 0.1 s steps it gives 20%, 40% and so
		// on of timeLerp.
		if (progressVar < 1)
		{
			progressVar += Time.smoothDeltaTime / _easeInTime;

			if (progressVar > 1)
			{
				progressVar = 1;
			}
		}
		return timeLerp * progressVar;
	}
}

/*
 * Turns a camera toward a looked-at object only when the object leaves a cone of the given
 * half-angle around the view direction. The turn is gradual, with an ease-in that restarts
 * whenever the object is back inside the cone. Configure it with the chained setters, then call
 * ExecuteLookatStep each frame.
 */
using UnityEngine;

public class GameObjectLookat
{
	private GameObject _cameraGameObject;
	private Camera _camera;
	private GameObject _lookedAtObject;

	private float _easeInProgress = 0;
	
	private float _maxAngleFromCenterOfView = 10;
	private float _catchUpSpeed = 1f;
	private float _easeInTime = 0.5f;
	
	public GameObjectLookat()
	{
	}

	public GameObjectLookat		SetCamera(GameObject camera)
	{
		_cameraGameObject = camera;
		_camera = camera.camera;

		return this;
	}

	public GameObjectLookat		SetLookedAtObject(GameObject lookedAtObject)
	{
		_lookedAtObject = lookedAtObject;

		return this;
	}

	public GameObjectLookat		SetMaxAngleFromCenterOfView(float maxAngle)
	{
		_maxAngleFromCenterOfView = maxAngle;

		return this;
	}

	public GameObjectLookat		SetCatchUpSpeed(float catchUpSpeed)
	{
		_catchUpSpeed = catchUpSpeed;

		return this;
	}

	public GameObjectLookat		SetEaseInTime(float easeInTime)
	{
		_easeInTime = easeInTime;

		return this;
	}

	public void					ExecuteLookatStep()
	{
		// A point one unit ahead of the camera stands for the current view direction; the target
		// point lies one unit toward the object.
		Vector3 cameraLookAtPosition = _cameraGameObject.transform.position + _cameraGameObject.transform.forward;

		float ballAngleDistance = calculateBallAngleDistanceFromCenterOfView();

		if (ballAngleDistance > _maxAngleFromCenterOfView)
		{
			float angleBeyondMax = ballAngleDistance - _maxAngleFromCenterOfView;
			Vector3 targetLookAtPosition = _cameraGameObject.transform.position + (_lookedAtObject.transform.position - _cameraGameObject.transform.position).normalized;

			Vector3 deltaPos = targetLookAtPosition - cameraLookAtPosition;
			// Scales the offset to the angle outside the cone; for example, 25° with a 10° cone
			// keeps 15/25 = 0.6 of it.
			deltaPos *= angleBeyondMax / ballAngleDistance;

			if (_easeInProgress < 1)
			{
				_easeInProgress += Time.smoothDeltaTime / _easeInTime;
				if (_easeInProgress > 1)
				{
					_easeInProgress = 1;
				}
			}

			// The fraction applied this frame, which grows with the ease-in progress up to
			// smoothDeltaTime times the catch-up speed.
			float catchUp = Time.smoothDeltaTime * _catchUpSpeed * _easeInProgress;

			deltaPos = Vector3.Lerp(Vector3.zero, deltaPos, catchUp);

			_cameraGameObject.transform.LookAt(cameraLookAtPosition + deltaPos, Vector3.up);
		}
		else
		{
			_easeInProgress = 0;
		}
	}

	private	float				calculateBallAngleDistanceFromCenterOfView()
	{
		return Vector3.Angle(_cameraGameObject.transform.forward, _lookedAtObject.transform.position - _cameraGameObject.transform.position);
	}
}

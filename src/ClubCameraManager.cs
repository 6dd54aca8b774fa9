/*
 * Keeps the club camera at its Awake-time offset from the ball and aims it between ball and club
 * base, only while the camera is enabled and club controls are on.
 */
using UnityEngine;

public class ClubCameraManager : MonoBehaviour {
	IClubInfoProvider _clubInfoProvider;
	Transform _clubBaseTransform;
	Quaternion _cameraInitialRotation;
	Transform _ballTransform;
	Vector3 _ballToClubCamOffset;

	float _ratioLookBetweenBallAndClubBase =  0.6f;

	void Awake()
	{
		_clubInfoProvider = (IClubInfoProvider)FindObjectOfType(typeof(ClubControls));
		_clubBaseTransform = GameObject.FindGameObjectWithTag ("clubBase").transform;
		_ballTransform = GameObject.FindWithTag ("ball").transform;
		_ballToClubCamOffset = camera.transform.position - _ballTransform.position;
		_cameraInitialRotation = transform.rotation;
	}

	void Update ()
	{
		if (camera.enabled && _clubInfoProvider.AreClubControlsEnabled) {
			transform.position = _ballTransform.position + _ballToClubCamOffset;
			// Resetting rotation first makes LookAt use the initial up direction each frame; the
			// target lies 60% of the way from ball to club base.
			transform.rotation = _cameraInitialRotation;
			transform.LookAt (_ballTransform.position + (_clubBaseTransform.position - _ballTransform.position)*_ratioLookBetweenBallAndClubBase, transform.up);
		}
	}
}

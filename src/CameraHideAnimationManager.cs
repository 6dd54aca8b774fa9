/*
 * Slides the club and map cameras in from the right edge while club controls are enabled, and out
 * again when they are disabled, narrowing or widening the main camera to match. The constructor
 * records the starting viewports and subscribes to start, update and the club-controls state.
 * State changes only set flags and reset progress; Update advances progress and rewrites every
 * viewport each frame until it reaches 1. A hide waits a short delay before it starts and disables
 * the side cameras when it finishes.
 */
using UnityEngine;
using Talletra;
using Talletra.Flows;

public class CameraHideAnimationManager : MonoBehaviour, IMonoBehaviourEventConsumer, IStartConsumer, IUpdateConsumer, IStateObserver
{
	Camera _clubCamera;
	Camera _mapCamera;
	Camera _mainCamera;

	bool _areCamerasActivated;
	bool _isAnimationInProgress;
	bool _isHideAnimation;
	/// <summary>
	/// Progress grows by deltaTime / 0.25 per frame, so each slide lasts a quarter second, about 15
	/// frames at 60 fps.
	/// </summary>
	float _animationDuration = 0.25f;
	float _animationProgress;

	float _hideAnimationDelay = 0.3f;
	bool _isHideAnimationPending;
	float _tLeftBeforeHideAnimation;

	Rect _clubCameraInitialViewPortRect;
	Rect _mapCameraInitialViewPortRect;
	/// <summary>
	/// Read from the main camera at construction; after a show the main camera is this wide, and a
	/// hide adds the club camera's initial width to it.
	/// </summary>
	Rect _mainCameraSmallViewPortRect;
	IClubInfoProvider _clubInfoProvider;

	public CameraHideAnimationManager(IClubInfoProvider clubInfoProvider, Camera mainCamera, Camera clubCamera, Camera mapCamera, IMonoBehaviourEventDispatcher mbed)
	{
		mbed.SubscribeStart(this);
		mbed.SubscribeUpdate(this);

		_clubInfoProvider = clubInfoProvider;
		_clubCamera = clubCamera;
		if (clubCamera != null) _clubCameraInitialViewPortRect = _clubCamera.rect;
		_mainCamera = mainCamera;
		_mapCamera = mapCamera;
		if (_mapCamera != null) _mapCameraInitialViewPortRect = _mapCamera.rect;
		_mainCameraSmallViewPortRect = _mainCamera.rect;

		StateSync.Instance.Subscribe (StateName.AreClubControlsEnabled, this);
	}

	void IStateObserver.NewState (StateName name, object state)
	{
		if (name == StateName.AreClubControlsEnabled) {
			// Reads the provider rather than the state argument; the activated flag keeps a
			// repeated value from restarting an animation already under way.
			if (_clubInfoProvider.AreClubControlsEnabled) {
				if (!_areCamerasActivated)
					StartShowAnimation ();
			} else if (_areCamerasActivated) {
				StartHideAnimation ();
			}
		}
	}

	public void Start()
	{
		if (	_clubCamera!=null)	initCamera (_clubCamera);
		if (_mapCamera != null) initCamera (_mapCamera);

		StartShowAnimation();
	}

	public void Update()
	{
		UpdateAnimation ();
	}

	void initCamera(Camera cam)
	{
		// Zero width at x = 1 parks the camera on the right edge, the point the show slide grows
		// from.
		cam.rect = new Rect (1, cam.rect.yMin, 0, cam.rect.height);
	}

	void StartShowAnimation()
	{
		if (_clubCamera != null)
			_clubCamera.enabled = true;
		if (_mapCamera != null)
			_mapCamera.enabled = true;

		_areCamerasActivated = true;
		_isHideAnimationPending = false;

		_isAnimationInProgress = true;
		_isHideAnimation = false;
		// Restarting at 0 means a show that interrupts a running hide begins again from zero
		// width.
		_animationProgress = 0f;
	}

	void StartHideAnimation()
	{
		_isHideAnimationPending = true;
		_tLeftBeforeHideAnimation = _hideAnimationDelay;
		// The flag is cleared at once, so a re-enable during the 0.3 s delay starts a show, which
		// cancels the pending hide.
		_areCamerasActivated = false;
	}

	void UpdateAnimation()
	{
		if (_isHideAnimationPending)
		{
			_tLeftBeforeHideAnimation -= Time.deltaTime;
			if (_tLeftBeforeHideAnimation < 0)
			{
				_isHideAnimationPending = false;
				_isAnimationInProgress = true;
				_isHideAnimation = true;
				_animationProgress = 0f;
			}
		}

		if (_isAnimationInProgress)
		{
			_animationProgress += (1 / _animationDuration) * Time.deltaTime;
			// Clamping to exactly 1 lets the equality check below end the animation, with the last
			// frame on the final viewport.
			if (_animationProgress > 1) _animationProgress = 1;

			if (_clubCamera != null) {
				UpdateCameraAnimation (_clubCamera, _clubCameraInitialViewPortRect);
			}

			if (_mapCamera != null) {
				UpdateCameraAnimation (_mapCamera, _mapCameraInitialViewPortRect);
			}

			UpdateMainCameraAnimation ();

			if (_animationProgress == 1) {
				EndAnimation ();
			}
		}
	}

	void UpdateMainCameraAnimation()
	{
		if (_isHideAnimation)
		{
			// Example: small width 0.7, club width 0.3 and progress 0.5 give a main width of 0.85
			// during a hide.
			_mainCamera.rect = new Rect(_mainCameraSmallViewPortRect.x, _mainCameraSmallViewPortRect.yMin, _mainCameraSmallViewPortRect.width + _clubCameraInitialViewPortRect.width * _animationProgress, _mainCameraSmallViewPortRect.height);
		}
		else
		{
			_mainCamera.rect = new Rect(_mainCameraSmallViewPortRect.x, _mainCameraSmallViewPortRect.yMin, _mainCameraSmallViewPortRect.width + _clubCameraInitialViewPortRect.width * (1 - _animationProgress), _mainCameraSmallViewPortRect.height);
		}
	}

	void UpdateCameraAnimation(Camera cam, Rect cameraInitialViewport)
	{
		if (_isHideAnimation)
		{
			// The left edge moves right as the width shrinks, so the right edge stays put; x 0.7,
			// width 0.3 at progress 0.4 gives x 0.82, width 0.18.
			cam.rect = new Rect(cameraInitialViewport.x + cameraInitialViewport.width * _animationProgress, cameraInitialViewport.yMin, cameraInitialViewport.width * (1 - _animationProgress), cameraInitialViewport.height);
		}
		else
		{
			cam.rect = new Rect(cameraInitialViewport.x + cameraInitialViewport.width * (1 - _animationProgress), cameraInitialViewport.yMin, cameraInitialViewport.width * _animationProgress, cameraInitialViewport.height);
		}
	}

	void EndAnimation()
	{
		_isAnimationInProgress = false;
		// Side cameras are disabled only after a hide; after a show they stay enabled from
		// StartShowAnimation.
		if (_isHideAnimation) {
			if (_clubCamera != null)
				_clubCamera.enabled = false;
			if (_mapCamera != null)
				_mapCamera.enabled = false;
		}
	}
}

/*
 * Rotates the club and the hitting camera around the vertical axis from circular drag input. While
 * the combined enabled state is on, each Update with input disables the swing. It measures the
 * angle between the previous and current input vectors, scales it by sensitivity, signs it with
 * the cross product and shapes it by acceleration. The result is clamped to MaxSpeed and fed into
 * an inertia value. Without input the inertia value is updated with no sample. Its value times
 * Time.smoothDeltaTime accumulates into _currentRotation, which is pushed to ClubPositionManager
 * and MainCameraManager. ClubControls turns the enabled state on and off through a token.
 */
using Talletra;
using UnityEngine;

namespace GolfMini
{
	public class ClubOrientationManager : IMonoBehaviourEventConsumer, IUpdateConsumer
	{
		private ClubControls _clubControls;
		private IClubOrientationControls _clubOrientationUIControls;
		private IClubSwingManager _clubSwingManager;
		private ClubPositionManager _clubPositionManager;
		private MainCameraManager _mainCameraManager;
		private ClubToBallDirectionBasedYawDirectionProvider _clubToBallDirectionBasedYawDirectionProvider;
		private Vector2? _vPrevious;
		private FloatInertiaValue _currentDeltaWithInertia;
		private float _currentRotation = 0;
		private float _acceleration;
		/// <summary>
		/// Duration passed both to the direction refresh and to
		/// ClubControls.IgnoreCollisionWithBall on each refresh.
		/// </summary>
		private float _approximateTimeItTakesForOrientConfigJointToRotateToTargetRotation = 0.25f;
		private float _sensitivity = 1;
		private float _maxSpeed = 3;

		/// <summary>
		/// Starts disabled.
		/// </summary>
		private MulitpleAndEnable _enabled = new MulitpleAndEnable(false);


		public ClubOrientationManager(IMonoBehaviourEventDispatcher mbed, IClubOrientationControls clubOrientationControls,
			IClubSwingManager clubSwingManager, ClubControls clubControls, ClubPositionManager clubPositionManager,
			MainCameraManager mainCameraManager, ClubToBallDirectionBasedYawDirectionProvider clubToBallDirectionBasedYawDirectionProvider) 
		{
			_currentDeltaWithInertia =  new FloatInertiaValue();
			new InertiaProcessor(0.75f, 100, _currentDeltaWithInertia, 10);
			_clubSwingManager = clubSwingManager;
			_clubOrientationUIControls = clubOrientationControls;
			_clubControls = clubControls;
			_clubPositionManager = clubPositionManager;
			_mainCameraManager = mainCameraManager;
			_clubToBallDirectionBasedYawDirectionProvider = clubToBallDirectionBasedYawDirectionProvider;
			mbed.AutoSubscribe(this);
		}
			
		void IUpdateConsumer.Update ()
		{
			if(_enabled.IsEnabledCombined) {
				var clubIsBeingOriented = false;
				if(_clubOrientationUIControls.IsUserGivingInput()) {
					forceRefreshExternalStuff();
					clubIsBeingOriented = true;

					_clubSwingManager.Enabled = false;
					// The first input frame only records the vector, because an angle needs two
					// samples.
					if(_vPrevious == null)
						_vPrevious = _clubOrientationUIControls.GetVector();
					else {
						Vector2 vCurrent = _clubOrientationUIControls.GetVector();
						float angleDelta;
						if(_vPrevious.Value == vCurrent) angleDelta = 0;
						else angleDelta = Vector2.Angle(_vPrevious.Value, vCurrent) * _sensitivity;

						Vector3 cross = Vector3.Cross(
							new Vector3(_vPrevious.Value.x, _vPrevious.Value.y, 0), 
							new Vector3(vCurrent.x, vCurrent.y, 0));

						// A zero cross z, as with equal or opposite vectors, gives -1; equal
						// vectors already have a zero delta.
						var sign = cross.z > 0 ? 1 : -1;

						// Blends linear and squared response: with acceleration 0.5 and angleDelta
						// 2, speed is 0.5*2 + 0.5*4 = 3.
						var speed = (1-_acceleration)*angleDelta+_acceleration*angleDelta*angleDelta;

						// With MaxSpeed 3, a signed speed of -5 becomes -3.
						_currentDeltaWithInertia.Update(Mathf.Clamp(speed*sign, -_maxSpeed, _maxSpeed));

						_vPrevious = vCurrent;
					}

				} else {
					_currentDeltaWithInertia.Update();
				}

				var delta = _currentDeltaWithInertia.GetValue() * Time.smoothDeltaTime;

				if(delta != 0) {
					_currentRotation += delta;
					applyCurrentRotation();

					// Refreshing after every applied change keeps the collision-ignore window
					// open, including while inertia coasts after release.
					forceRefreshExternalStuff();
				}

				// When input stops, the swing is re-enabled and the previous vector cleared, so
				// the next drag starts from a fresh sample.
				if(!clubIsBeingOriented) {
					if(!_clubSwingManager.Enabled)
						_clubSwingManager.Enabled = true;
					if(_vPrevious != null)
						_vPrevious = null;
				}
			}
		}

		public float Sensitivity  {
			get {
				return _sensitivity;
			}
			set {
				_sensitivity = value;
			}
		}

		public float Acceleration {
			get {
				return _acceleration;
			}
			set {
				_acceleration = value;
			}
		}

		public float MaxSpeed {
			get {
				return _maxSpeed;
			}
			set {
				_maxSpeed = value;
			}
		}

		public float CurrentRotation {
			get {
				return _currentRotation;
			}
		}

		public MulitpleAndEnable EnabledMultiple {
			get {
				return _enabled;
			}
		}

		public void ResetOrientation ()
		{
			_currentRotation = 0;
			applyCurrentRotation();
		}

		/// <summary>
		/// Sets the angle directly and leaves the inertia value as it is.
		/// </summary>
		public void SetOrientation(float angle) {
			_currentRotation = angle;
			applyCurrentRotation();
		}

		private void forceRefreshExternalStuff() 
		{
			_clubToBallDirectionBasedYawDirectionProvider.ForceRefreshClubToBallDirectionVector(_approximateTimeItTakesForOrientConfigJointToRotateToTargetRotation);
			_clubControls.IgnoreCollisionWithBall(_approximateTimeItTakesForOrientConfigJointToRotateToTargetRotation);
		}
		private void applyCurrentRotation()
		{
			_clubPositionManager.SetClubYRotation(_currentRotation);
			_mainCameraManager.SetHittingCameraYRotation (_currentRotation);
		}
	}
}

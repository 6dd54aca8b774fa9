/*
 * Drives a physics golf club through two configurable joints. Each Update turns the yaw joint
 * toward the ball and turns the player's swing input into a target angular velocity on the
 * pitch/roll joint, after scaling it for screen or DPI, limiting its speed by club-to-ball
 * distance and smoothing it. Two flows handle resets: the swing reset puts the pitch/roll joint in
 * position mode toward a given orientation, waits for the club to settle, then returns it to
 * velocity mode and raises FinishedClubSwingReset. The touch-lift reset runs when input stops and
 * wraps the swing reset with softer drives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Talletra;
using Talletra.Flows;
using Talletra.Flows.Extend;

namespace GolfMini
{
    public class ClubSwingManager : IFlowSubject, INamedObject, IClubSwingManager
    {
        private IClubSwingControls _clubSwingControls;
        private DirectionVectorClubYawProcessor _clubYawProcessor;

        private ConfigurableJoint _yaw_AnchorConfigJoint;
        private ConfigurableJoint _pitchRoll_AchorConfigJoint;
        private ClubToBallDirectionBasedYawDirectionProvider _clubYawDirectionVectorProvider;

        private ClubPositionManager _clubPositionManager;

        /// <summary>
        /// Set by ResetClubSwing; when true the settle check also requires the club base to lie
        /// within a narrow distance band from the ball.
        /// </summary>
        private bool _makeSureClubBaseIsNotTouchingBallAfterReset;
        private Quaternion _clubSwingResetOrientation;

        private bool _enabled = false;
        private bool _yawEnabled = true;
        private MulitpleAndEnable _externalEnabled = new MulitpleAndEnable(true);


        private SimpleEvent _clubSwingResetTrigger;
        public IEvent IsAboutToResetSwing;

        public IEvent FinishedClubSwingReset;

        private SimpleEvent _touchLiftSwingReset;
        private ClubControls _clubControls;

        /// <summary>
        /// Both flags feed IsSwingResetInProgress; the second stays true for the whole touch-lift
        /// flow, including the swing reset it starts.
        /// </summary>
        bool _isSwingResetInProgress = false;
        private bool _isTouchLiftSwingResetInProgress = false;

        private GameObject _club;
        private GameObject _ball;
        private GameObject _clubBase;

        private Talletra.Logging.ILogger _log;
        private float _dpi;
        private GMPreference<SwingControlsRelativeMode> _swingControlsRelativeMode;
        private GMPreference<float> _swingResponsiveness_lerp;
        private GMPreference<float> _swingSpeed;

        /// <summary>
        /// Starts true so no touch-lift reset fires before the first input; Update sets it false
        /// while input is given and back to true once the lift is handled.
        /// </summary>
        private bool _lastTouchLiftAlreadyHandled = true;

        /// <summary>
        /// Speed cap for forward swings; Update recomputes it only while the user is not giving
        /// forward input, so it stays fixed through a forward stroke.
        /// </summary>
        private float _maxSpeed;
        private GMPreference<bool> _dynamicSwingLimiterEnabled;
        private ForwardSwingDetector _forwardSwingDetector;
        private GMPreference<float> _maxSwingDistance;

        private GMPreference<float> _lateralSensitivityRatio;

        /// <summary>
        /// Set once by calculateClubBaseToBallDistanceAtRest and subtracted from the distance in
        /// the speed limiter formula.
        /// </summary>
        private float _clubBaseToBallDistanceAtRest = 0;

        private GameObject _clubBaseCenterPoint;
        private GMPreference<float> _minSwingSpeed;
        private GMPreference<float> _maxSwingSpeed;

        private Rigidbody _clubRigidbody;

        public ClubSwingManager(IFlowBuilder f, IClubSwingControls clubSwingControls, 
                                DirectionVectorClubYawProcessor clubYawProcessor,
                                ClubToBallDirectionBasedYawDirectionProvider clubYawDirectionProvider,
                                ClubPositionManager clubPositionManager,
                                ClubControls clubControls,
                                ConfigurableJoint pitchRoll_AchorConfigJoint,
                                ConfigurableJoint yaw_AnchorConfigJoint,
                                GameObject club,
                                GameObject clubBase,
                                GameObject ball,
                                GameObject clubBaseCenterPoint,
                                Vector3 orientationOnReset,
                                Preferences preferences,
                                ForwardSwingDetector forwardSwingDetector)
        {
            _log = Talletra.Logging.Logger.Current;
            _club = club;
            _clubBase = clubBase;
            _clubRigidbody = club.GetComponent<Rigidbody>();
            _ball = ball;
            _clubBaseCenterPoint = clubBaseCenterPoint;

            _clubSwingResetTrigger = new SimpleEvent("club swing reset trigger");
            IsAboutToResetSwing = new SimpleEvent("is about to reset swing");
            FinishedClubSwingReset = new SimpleEvent("finished club swing reset");
            _touchLiftSwingReset = new SimpleEvent("touch lift swing reset");

            _clubControls = clubControls;
            _clubSwingControls = clubSwingControls;
            _clubYawProcessor = clubYawProcessor;
            _clubYawDirectionVectorProvider = clubYawDirectionProvider;
            _clubPositionManager = clubPositionManager;
            _pitchRoll_AchorConfigJoint = pitchRoll_AchorConfigJoint;
            _yaw_AnchorConfigJoint = yaw_AnchorConfigJoint;
            _forwardSwingDetector = forwardSwingDetector;

            _swingControlsRelativeMode = preferences.GamePlay.SwingControlsRelativeMode;
            _swingResponsiveness_lerp = preferences.GamePlay.SwingResponsiveness_Lerp;

            _swingSpeed = preferences.GamePlay.SwingSpeed;
            _maxSwingDistance = preferences.GamePlay.MaxSwingDistance;
            _minSwingSpeed = preferences.GamePlay.MinSwingSpeed;
            _maxSwingSpeed = preferences.GamePlay.MaxSwingSpeed;

            _dynamicSwingLimiterEnabled = preferences.GamePlay.DynamicSwingSpeedLimiter;
            _lateralSensitivityRatio = preferences.GamePlay.SwingLateralSensitivityRatio;
                        
            // Screen.dpi reports 0 when the platform cannot tell, so a default keeps the DPI
            // scaling in Update from dividing by zero.
            _dpi = Screen.dpi;

            if (_dpi == 0)
            {
                _dpi = 96;
            }

            YawEnabled = true;

            calculateClubBaseToBallDistanceAtRest(orientationOnReset);

            defineClubSwingResetFlow(f, orientationOnReset);            
        }  
		
		string INamedObject.GetName()
		{
			return typeof(ClubSwingManager).Name;
		}
		
		public bool IsSwingResetInProgress
        {
            get
            {
                return _isSwingResetInProgress || _isTouchLiftSwingResetInProgress;
            }
        }

        public MulitpleAndEnable EnabledMultiple
        {
            get
            {
                return _externalEnabled;
            }
        }

        /// <summary>
        /// Rotates the club base's offset from the yaw joint by the reset orientation's y angle
        /// with Matrix.RotateZ and stores how far that moves the base, i.e. the length of rotated
        /// minus unrotated offset.
        /// </summary>
        private void calculateClubBaseToBallDistanceAtRest(Vector3 orientationOnReset)
        {
            var clubBaseToYawJoint = _clubBase.transform.position - _yaw_AnchorConfigJoint.transform.position;
            var restedClubBasePosition = Matrix.RotateZ(orientationOnReset.y).TransformVector(clubBaseToYawJoint);
            _clubBaseToBallDistanceAtRest = (restedClubBasePosition - clubBaseToYawJoint).magnitude;
        }

        private void defineClubSwingResetFlow(IFlowBuilder fBase, Vector3 orientationOnReset)
        {
            var f = fBase.Context();

            f.Config.ReentranceMode = ReentranceMode.Stack;

            // Steps run in order: prepare the joints, wait a millisecond, wait until the club
            // settles or the timeout passes, then restore velocity control and announce
            // completion.
            f.NamedFlow("club swing reset").When(_clubSwingResetTrigger).Do().Execute(() =>
            {
                _isSwingResetInProgress = true;

                ((SimpleEvent)IsAboutToResetSwing).Trigger();

                // Zeroing the velocity target and switching both angular drives to position mode
                // lets the joint spring to the reset orientation, while the yaw joint goes back to
                // its neutral rotation.
                _pitchRoll_AchorConfigJoint.targetAngularVelocity = Vector3.zero;
                setDrivesMode(_pitchRoll_AchorConfigJoint, JointDriveMode.Position);
                _pitchRoll_AchorConfigJoint.targetRotation = _clubSwingResetOrientation;
                _yaw_AnchorConfigJoint.targetRotation = Quaternion.Euler(Vector3.zero);
            })
            .Then().Do().WaitFor(1).Milliseconds()
            .Then().Do().WaitUntil(() =>
            {
                // Settled means the club's angular speed is at most 0.005; when the reset was
                // asked to keep the base off the ball, the base-to-ball distance must also lie
                // strictly between the two bounds.
                bool result = _clubRigidbody.angularVelocity.magnitude <= 0.005f;

                var clubBaseToBallDistance = (_clubBase.transform.position - _ball.transform.position).magnitude;

                if(_makeSureClubBaseIsNotTouchingBallAfterReset)
                {
                    if(!(clubBaseToBallDistance > 0.0762f && clubBaseToBallDistance < 0.0774f))
                    {
                        result = false;
                    }
                }
                return result;    
            }).WithTimeOut(1.5f, () =>
            {
                _log.Warning("club swing timeout was reached!");
            })
            .Then().Do().Execute(() =>
            {
                // Back to velocity mode so Update's targetAngularVelocity drives the club again;
                // the forced refresh makes the yaw provider take the live club-to-ball direction
                // for the next 0.05 of frame time even during a detected forward swing.
                setDrivesMode(_pitchRoll_AchorConfigJoint, JointDriveMode.Velocity);
                _isSwingResetInProgress = false;
                _clubYawDirectionVectorProvider.ForceRefreshClubToBallDirectionVector(0.05f);

                ((SimpleEvent)FinishedClubSwingReset).Trigger();
            });

            // JointDrive is a struct, so these are copies taken when the flow is defined: the
            // velocity-mode drive restores the joint after a touch-lift reset, and the
            // position-mode copy with spring 400 and damper 20 gives the softer return.
            var postResetJointDrive = _pitchRoll_AchorConfigJoint.angularXDrive;
            postResetJointDrive.mode = JointDriveMode.Velocity;

            JointDrive slowJointDrive = postResetJointDrive;
            slowJointDrive.mode = JointDriveMode.Position;
            slowJointDrive.positionSpring = 400;
            slowJointDrive.positionDamper = 20;

            f.NamedFlow("touch lift swing reset").When(_touchLiftSwingReset).Do().Execute(() =>
            {
                _isTouchLiftSwingResetInProgress = true;
                _pitchRoll_AchorConfigJoint.angularXDrive = slowJointDrive;
                _pitchRoll_AchorConfigJoint.angularYZDrive = slowJointDrive;
                // Starts the swing reset flow toward the constructor's orientation without the
                // ball-distance check; setDrivesMode there only changes the mode, so the soft
                // spring and damper stay in effect while it runs.
                ResetClubSwing(orientationOnReset, false);
            })
            .Then().Do().WaitUntil((IClubSwingManager)this).FinishedClubSwingReset()
            .Then().Do().Execute(() =>
            {
                // Restores the drives captured at definition time once the swing reset has raised
                // FinishedClubSwingReset.
                _pitchRoll_AchorConfigJoint.angularXDrive = postResetJointDrive;
                _pitchRoll_AchorConfigJoint.angularYZDrive = postResetJointDrive;
                _isTouchLiftSwingResetInProgress = false;
            });
        }

        public void Update()
        {
            if (_enabled && _externalEnabled.IsEnabledCombined)
            {
                Vector3 yawVector = Vector3.zero;

                Vector3 clubToBallDirectionVector = _clubYawDirectionVectorProvider.GetCurrentDirectionVector();

                // Yaw is skipped while the touch-lift reset runs or YawEnabled is false, leaving
                // yawVector at zero for the rotations below.
                if (shouldProcessYaw())
                {
                    // The target is the angle toward the ball relative to
                    // ClubPositionManager.YRotation.
                    yawVector = new Vector3(0, _clubYawProcessor.ProcessYawAngleFromDirectionVector(clubToBallDirectionVector) - _clubPositionManager.YRotation, 0);
                    _yaw_AnchorConfigJoint.targetRotation = Quaternion.Euler(yawVector);
                }

                Vector3 rawSwingVector= _clubSwingControls.GetCurrentAngularVelocity();

                // Screen mode rescales x and y by screen height and drops z, e.g. 90 px on a 900
                // px tall screen becomes 0.1 * 450 = 45; DPI mode divides by dpi/100, halving the
                // input at 200 dpi; other modes leave it unchanged.
                switch (_swingControlsRelativeMode.Value)
                {
                    case SwingControlsRelativeMode.Screen:
                        rawSwingVector = new Vector3(rawSwingVector.x / Screen.height, rawSwingVector.y / Screen.height) * 450;
                        break;
                    case SwingControlsRelativeMode.DPI:
                        rawSwingVector /= (_dpi / 100);
                        break;
                }

                rawSwingVector *= _swingSpeed.Value;

                float clubBaseToBallDistance = (_clubBaseCenterPoint.transform.position - _ball.transform.position).magnitude;

                if (_dynamicSwingLimiterEnabled.Value)
                {
                    bool isForwardSwing = _forwardSwingDetector.IsForwardSwing;
                    bool userIsInNoInputOrBackwardPhase = !(_clubSwingControls.IsUserGivingInput() && isForwardSwing);
                    if(userIsInNoInputOrBackwardPhase)
                    {
                        var distance = clubBaseToBallDistance;
                        if(distance > _maxSwingDistance.Value)
                        {
                            distance = _maxSwingDistance.Value;
                        }
                        // Linear map from distance to speed after clamping distance to the max,
                        // e.g. min 1, max 5, max distance 2, rest distance 0.2 and distance 1.2
                        // give 4 * 1.0 / 2 + 1 = 3.
                        _maxSpeed = (_maxSwingSpeed.Value - _minSwingSpeed.Value) * (distance - _clubBaseToBallDistanceAtRest) / _maxSwingDistance.Value + _minSwingSpeed.Value;
                    }

                    float rawMagnitude = rawSwingVector.magnitude;
                    // Only forward swings are capped; the direction is kept and the magnitude cut
                    // to _maxSpeed.
                    if (isForwardSwing && rawMagnitude > _maxSpeed)
                    {
                        rawSwingVector = rawSwingVector.normalized * _maxSpeed;
                    }

                }

                // Rotating by the yaw angle gives a frame independent of where the club faces, so
                // x is scaled as lateral motion and negative y is taken as the forward phase.
                Vector3 translatedSwingVector = translateOutYaw(yawVector, rawSwingVector);

                translatedSwingVector = translatedSwingVector.ChangeX(translatedSwingVector.x * _lateralSensitivityRatio.Value);

                bool userIsInForwardPhase = translatedSwingVector.y < 0;
                bool maxSwingDistanceIsReached = false;
                // Forward motion past _maxSwingDistance marks that the forward component of the
                // applied velocity must be cut after smoothing.
                if(userIsInForwardPhase && clubBaseToBallDistance > _maxSwingDistance.Value)
                {
                    maxSwingDistanceIsReached = true;
                }

                // Rotates back by the opposite yaw angle before the vector is smoothed and
                // applied.
                rawSwingVector = restoreYaw(yawVector, translatedSwingVector);

                if (_clubSwingControls.IsUserGivingInput())
                {
                    _lastTouchLiftAlreadyHandled = false;
                }
                else if (!_lastTouchLiftAlreadyHandled)
                {
                    // Runs once per lift of input: clearing the smoothing history keeps the next
                    // stroke from starting with the old velocity, and the touch-lift reset is
                    // skipped if a swing reset is already running.
                    _previousAppliedAngularVelocity = Vector3.zero;
                    _previousMeasuredAngularVelocity = Vector3.zero;

                    if (!_isSwingResetInProgress)
                    {
                        _touchLiftSwingReset.Trigger();
                    }

                    _lastTouchLiftAlreadyHandled = true;
                }

                // When smoothDeltaTime is not positive the smoothing state is left unchanged and
                // the previous applied velocity is reused.
                if (Time.smoothDeltaTime > 0)
                {
                    _previousAppliedAngularVelocity = SuperSmoothLerp.Step(_previousAppliedAngularVelocity, _previousMeasuredAngularVelocity, rawSwingVector, Time.smoothDeltaTime, _swingResponsiveness_lerp.Value);
                    _previousMeasuredAngularVelocity = rawSwingVector;
                }

                // Zeroes only the forward component in the yaw-free frame, so lateral motion still
                // reaches the joint.
                if (maxSwingDistanceIsReached)
                {
                    Vector3 translatedAppliedVelocity = translateOutYaw(yawVector, _previousAppliedAngularVelocity);

                    translatedAppliedVelocity.y = 0;

                    _previousAppliedAngularVelocity = restoreYaw(yawVector, translatedAppliedVelocity);
                }

                _pitchRoll_AchorConfigJoint.targetAngularVelocity = _previousAppliedAngularVelocity;
            }
        }

        /// <summary>
        /// Smoothing state for SuperSmoothLerp.Step: the last applied and last measured velocities;
        /// both are reset to zero when input is lifted.
        /// </summary>
        private Vector3 _previousMeasuredAngularVelocity = Vector3.zero;
        private Vector3 _previousAppliedAngularVelocity = Vector3.zero;

        /// <summary>
        /// restoreYaw and translateOutYaw rotate about Z by opposite angles taken from yawVector.y.
        /// </summary>
        private static Vector3 restoreYaw(Vector3 yawVector, Vector3 translatedAngularVelocity)
        {
            return Matrix.RotateZ(-yawVector.y).TransformVector(translatedAngularVelocity);
        }

        private static Vector3 translateOutYaw(Vector3 yawVector, Vector3 swingAngularVelocity)
        {
            return Matrix.RotateZ(yawVector.y).TransformVector(swingAngularVelocity);
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;

                // Disabling stops Update from writing the joint, so the velocity target is zeroed
                // here rather than left at its last value.
                if (!_enabled)
                {
                    _pitchRoll_AchorConfigJoint.targetAngularVelocity = Vector3.zero;
                }
            }
        }

        public bool YawEnabled
        {
            get
            {
                return _yawEnabled;
            }

            set
            {
                _yawEnabled = value;
            }
        }

        /// <summary>
        /// The orientation is in Euler angles; both arguments are stored for the flow's steps
        /// before the trigger starts it.
        /// </summary>
        public void ResetClubSwing(Vector3 clubSwingResetOrientation, bool makeSureClubBaseIsNotTouchingBallAfterReset)
        {
            _makeSureClubBaseIsNotTouchingBallAfterReset = makeSureClubBaseIsNotTouchingBallAfterReset;
            _clubSwingResetOrientation = Quaternion.Euler(clubSwingResetOrientation);

            _clubSwingResetTrigger.Trigger();
        }      

        private bool shouldProcessYaw()
        {
            if (_isTouchLiftSwingResetInProgress)
            {
                return false;
            }

            return _yawEnabled;
        }

        /// <summary>
        /// Drives are structs, so each is copied, changed and assigned back; only the mode changes
        /// while spring and damper stay.
        /// </summary>
        private void setDrivesMode(ConfigurableJoint joint, JointDriveMode mode)
        {
            var angularXDrive = joint.angularXDrive;
            var angularYZDrive = joint.angularYZDrive;
            angularXDrive.mode = mode;
            angularYZDrive.mode = mode;
            joint.angularXDrive = angularXDrive;
            joint.angularYZDrive = angularYZDrive;
        }
    }

    public static class ClubSwingControlsFlowExtensions
    {
        /// <summary>
        /// Both extensions cast the flow subject to ClubSwingManager, so another IClubSwingManager
        /// implementation would throw an InvalidCastException.
        /// </summary>
        public static ISubjectEventInFlow<TContext, IClubSwingManager> IsAboutToResetSwing<TContext>(this IExpectEventFor<TContext, IClubSwingManager> eventExpector) where TContext : IFlowBaseKeyword
        {
            var clubSwingControls = (ClubSwingManager)eventExpector.GetSubject();
            return eventExpector.CreateEventInFlow(clubSwingControls.IsAboutToResetSwing);
        }

        public static ISubjectEventInFlow<TContext, IClubSwingManager> FinishedClubSwingReset<TContext>(this IExpectEventFor<TContext, IClubSwingManager> eventExpector) where TContext : IFlowBaseKeyword
        {
            var clubSwingControls = (ClubSwingManager)eventExpector.GetSubject();
            return eventExpector.CreateEventInFlow(clubSwingControls.FinishedClubSwingReset);
        }
    }   
}

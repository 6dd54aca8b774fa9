/*
 * Manages two cameras around the ball: a hitting-mode camera posed at a fixed offset and angle
 * from the ball, and a main camera that either eases onto that pose or follows and looks at the
 * ball in flight. Flows built in the constructor share flags: _isCameraInTransitionMovement keeps
 * progressive moves from overlapping each other or the follow handover, and _waitingForBallMoving,
 * set when club controls are enabled, lets the next ball movement hand over to the main camera.
 * StateSync notifications switch the mode, Update steps the follow camera in LookBall mode, and
 * StartInitCamFlow runs the opening movement.
 */
using System;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using UnityEngine;

public class MainCameraManager : IMonoBehaviourEventConsumer, IUpdateConsumer, IStateObserver
{
	GameObject _hittingModeCamera;
	GameObject _ball;
	GameObjectFollow _ballFollow;
	GameObjectLookat _ballLookat;
	MainCameraMode _camMode;
		
	float _hittingCameraYRotation;
	/// <summary>
	/// Defaults for the hitting camera's tilt, roll and offset from the ball; the preference
	/// callbacks below can replace the tilt and the offset's X and Y.
	/// </summary>
	float _cameraAngleLookUp = -60;
	float _cameraAngleLookSide = 90;
	Vector3 _cameraOffset = new Vector3(1.1f, 0.95f, 0);	
	GameObject _mainCameraGameObject;
	bool _followCamEnabled = false;
	bool _isCameraInTransitionMovement = false;
	bool _waitingForBallMoving;
	
	SimpleEvent _initCamFinished;
	
	bool _skipInitCam;
	SimpleEvent _initCamFlowTrigger;
	
	public MainCameraManager(GameObject mainCameraGameObject, GameObject clubCameraGameObject, GameObject ballGameObject, IMonoBehaviourEventDispatcher mbed, 
		LevelController levelController, ClubControls clubControls, GolfMini.GraphicsPreferences graphicsPrefs, IFlowBuilder f, 
		IGameObjectSubject baseAnchorPoint, IGameObjectSubject mainCamera, IGameObjectSubject ball, IClubSwingControls clubSwingControls, GolfMini.Model.RootModel rootModel)
	{
		_ball = ballGameObject;
		_mainCameraGameObject = mainCameraGameObject;
		_hittingModeCamera = clubCameraGameObject;
		
		_initCamFlowTrigger = new SimpleEvent("init cam flow trigger");
		_initCamFinished = new SimpleEvent("init cam finished event");
		
		switchCameras(false);
		
		float lookAtEaseInTime = 0.35f;
		
		
		_ballFollow = new GameObjectFollow()
			.SetFollowedObject(_ball)
			.SetFollower( mainCameraGameObject)
			.SetTooFarThreshold(3.Meters()) 			// threshold too far from target to catch up
			.SetCatchUpSpeed(2f)						// desired catch up speed, excess speed is applied to height catch up until the base position is within the tooCloseThreshold
			.SetTooCloseThreshold(1.Meters())			// for debouncing, we don't pull it away as soon as it is no longer too far
			.SetGoAwaySpeed(4f)							// desired away from target speed, excesss speed is applied to height
			.SetMinimumYDistanceAboveFollowedObject(60.Centimeters())	//desired follower height above target
			.SetHeightCatchUpSpeed(0.4f);				// speed at which it changes its height for height changes
			
		// Each lane override replaces a follow default only when the lane sets a value.
		if(rootModel.CurrentLane.ChangeCameraHeightOverride!=null)
			_ballFollow.ChangeCameraHeight = rootModel.CurrentLane.ChangeCameraHeightOverride.Value;
		
		if(rootModel.CurrentLane.FollowHeightOverride!=null)
			_ballFollow.SetMinimumYDistanceAboveFollowedObject(rootModel.CurrentLane.FollowHeightOverride.Value);
		
		if(rootModel.CurrentLane.FollowFarThresholdOverride!=null)
			_ballFollow.SetTooFarThreshold(rootModel.CurrentLane.FollowFarThresholdOverride.Value);
			
		// Add camera settings options
		graphicsPrefs.CameraFOV.OnChange(val => { _mainCameraGameObject.camera.fieldOfView = val; _hittingModeCamera.camera.fieldOfView = val; }, true);
		// Distance and height each rewrite one axis of the offset, then re-place the hitting
		// camera at once.
		graphicsPrefs.CameraDistance.OnChange(dist => { _cameraOffset = _cameraOffset.ChangeX(dist); updateHittingModeCamera(); }, true);
		graphicsPrefs.CameraHeight.OnChange(height => { _cameraOffset = _cameraOffset.ChangeY(height); updateHittingModeCamera(); }, true);
		// Stored negated: a preference of 60 gives -60, the same as the field default.
		graphicsPrefs.LookUp.OnChange(angle => { _cameraAngleLookUp = -angle; updateHittingModeCamera(); }, true);
		
		// main cam progressive movement
		var runningCamFlow = f.Context();
		// Once the ball speed exceeds 0.001 and no transition is running, this enables the
		// running-cam context, which starts disabled. If controls were enabled since the last
		// shot, it also copies the hitting camera's pose into the main camera, shows it and turns
		// following on, so the follow starts from the view the player had.
		f.NamedFlow("follow cam")
			.If( ball.Speed() ).Is().GreaterThan(0.001f)
			.Do().WaitUntil( () => !_isCameraInTransitionMovement )
			.Then().Do().Execute( () => {
				if (!runningCamFlow.Config.FlowExecution.Enabled)
					runningCamFlow.Config.FlowExecution.Enabled = true;
				if (_waitingForBallMoving)
				{
					_waitingForBallMoving = false;
					_followCamEnabled = true;
					copyTransform(_hittingModeCamera, _mainCameraGameObject);
					switchCameras(false);
				}
			} );
		
		// Before a reset or reposition, following stops and the main camera snaps to whichever
		// camera is showing, so the next movement starts from the visible view.
		f.NamedFlow("cam prep")
			.When(levelController).IsAboutToRepositionOrResetBall()
			.Do().Execute(()=> { 
				_followCamEnabled = false; 
				copyTransform(getCurrentlyEnabledCam(), _mainCameraGameObject); 
				switchCameras(false); } );
						
			
		// When the anchor moves or the ball was reset, and no transition runs, this recomputes the
		// hitting pose, shows the main camera, moves and rotates it onto that pose over 700 ms,
		// then swaps to the hitting camera.
		runningCamFlow.NamedFlow("running cam progressive movement")
			.When( baseAnchorPoint.Position() ).Changes().Or( levelController ).BallWasResetOrRepositionned()
			.And( () => !_isCameraInTransitionMovement )
			.Do().Execute( () => { 
				_isCameraInTransitionMovement = true; } )
			.Then().Do().Execute( () => {
				updateHittingModeCamera();
				switchCameras(false); } )
			.Then().Do(mainCamera).Move().ToPosition( () => _hittingModeCamera.transform.position, true).WithDuration(700.ms() )
			.And(mainCamera).Do().Rotate().ToRotation( () => _hittingModeCamera.transform.rotation, true).WithDuration(700.ms())
			.Then().Do().Execute( () => {_isCameraInTransitionMovement = false; switchCameras(true); } ) ;
		// Off until the follow flow first sees the ball moving, so anchor changes before the first
		// shot don't start this movement.
		runningCamFlow.Config.FlowExecution.Enabled = false;
			
			
		// Init cam progressive movement			
		float initCamDuration = 3f;
		// The rate is normally 1/3; once the user gives input it becomes 4/3, four times faster,
		// and _skipInitCam keeps it fast for later calls.
		Func<float> initCamRate = () => { if(_skipInitCam||clubSwingControls.IsUserGivingInput()) { _skipInitCam = true; return 1f/initCamDuration*4f; }  return 1f/initCamDuration; };
		
		var initCamFlow = f.Context();
		
		// Same steps as the running-cam movement, but paced by initCamRate instead of 700 ms, and
		// it triggers InitCamFinished at the end.
		initCamFlow.NamedFlow("init cam progressive movement")
			.When(_initCamFlowTrigger)
			.Do().Execute( () => { 
				_isCameraInTransitionMovement = true;} )
			.Then().Do().Execute( () => {
				updateHittingModeCamera();
				switchCameras(false); } )
			.Then().Do(mainCamera).Move().ToPosition( () => _hittingModeCamera.transform.position, true).WithRate(initCamRate)
			.And(mainCamera).Do().Rotate().ToRotation( () => _hittingModeCamera.transform.rotation, true).WithRate(initCamRate)
			.Then().Do().Execute( () => {_isCameraInTransitionMovement = false; switchCameras(true); _initCamFinished.Trigger();} ) ;
		
		_ballLookat = new GameObjectLookat()
			.SetCamera(mainCameraGameObject)
			.SetLookedAtObject( _ball )
			.SetMaxAngleFromCenterOfView( 15.Degrees() ) 		// set the max angle tolerance above which the camera will catch up
			.SetCatchUpSpeed( 5f ) 								// set the max angular speed at which the camera will center on the object
			.SetEaseInTime(lookAtEaseInTime); 
		
		mbed.AutoSubscribe(this);

		StateSync.Instance.Subscribe(StateName.AreClubControlsEnabled, this);
		StateSync.Instance.Subscribe(StateName.ClubAnchorPointPosition, this);
	}
		
	void IStateObserver.NewState(StateName name, object state)
	{
		switch (name)
		{
			case StateName.ClubAnchorPointPosition:
				// updating auto camera every time swing is changed
				updateAutoCamera();
				break;
			// Enabled controls arm the follow handover and select Hitting mode; disabled controls
			// select LookBall, where Update steps the follow camera.
			case StateName.AreClubControlsEnabled:
				if ((bool)state)
				{
					_waitingForBallMoving = true;
					CamMode = MainCameraMode.Hitting;
				}
				else
				{
					setupCameraLookBall();
				}
				break;
		}
	}
	
	public void Update()
	{
		if (CamMode == MainCameraMode.LookBall)
		{
			updateAutoCamera();
		}
	}

	public IEvent InitCamFinished { get { return _initCamFinished; } }
	public void StartInitCamFlow()
	{
		_initCamFlowTrigger.Trigger();
	}
	
	public void SetHittingCameraYRotation(float yRotation)
	{
		_hittingCameraYRotation = yRotation;
		updateAutoCamera();
	}
	
	/// <summary>
	/// Every assignment publishes the mode through StateSync, even when the value is unchanged.
	/// </summary>
	MainCameraMode CamMode
	{
		get
		{
			return _camMode;
		}
		set
		{
			_camMode = value;
			StateSync.Instance.NotifyState(StateName.MainCameraMode, _camMode);
		}
	}
	
	/// <summary>
	/// Keeps exactly one camera active; enabling the hitting camera also refreshes its pose through
	/// updateAutoCamera.
	/// </summary>
	void switchCameras(bool enableHittingModeCam)
	{
		_hittingModeCamera.active = enableHittingModeCam;
		_mainCameraGameObject.active = !enableHittingModeCam;
		if (enableHittingModeCam)
			updateAutoCamera();
	}
	
	GameObject getCurrentlyEnabledCam()
	{
		// Reads the GameObject's active flag that switchCameras sets.
		if (_mainCameraGameObject.active)
		{
			return _mainCameraGameObject;
		}
		else
		{
			return _hittingModeCamera;
		}
	}
	
	void copyTransform(GameObject src, GameObject dst)
	{
		dst.transform.position = src.transform.position;
		dst.transform.rotation = src.transform.rotation;
	}
	
	void setupCameraLookBall()
	{
		CamMode = MainCameraMode.LookBall;
	}
		
	void updateAutoCamera()
	{
		switch (CamMode)
		{
			case MainCameraMode.Hitting:
				updateHittingModeCamera();
				break;
			case MainCameraMode.LookBall:
				// Following runs only after the ball moved with controls enabled; cam prep clears
				// the flag before each reset.
				if(_followCamEnabled)
				{
					_ballFollow.ExecuteFollowStep();
					_ballLookat.ExecuteLookatStep();
				}
				break;
		}
	}
	
	/// <summary>
	/// Order matters: the camera is placed at the ball plus the offset, pointed straight down,
	/// tilted about its local up axis, rolled 90 degrees about its local forward axis, then orbited
	/// around the ball's vertical axis by the yaw, which moves position and rotation together. With
	/// the default offset it starts 1.1 units along X and 0.95 above the ball; a yaw of 90 swings
	/// it a quarter turn around the ball.
	/// </summary>
	void updateHittingModeCamera()
	{
		// position camera
		_hittingModeCamera.transform.position = _ball.transform.position + _cameraOffset;
		// straight down
		_hittingModeCamera.transform.eulerAngles = new Vector3(90,0 ,0);
		// offset
		_hittingModeCamera.transform.Rotate(Vector3.up, _cameraAngleLookUp, Space.Self);
		_hittingModeCamera.transform.Rotate(Vector3.forward, _cameraAngleLookSide, Space.Self);
		
		//Yawing dem
		_hittingModeCamera.transform.RotateAround(_ball.transform.position, Vector3.up, _hittingCameraYRotation);
	}
}

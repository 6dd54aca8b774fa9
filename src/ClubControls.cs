/*
 * Manages the golf club's visibility, hitting-mode state and whether physics ignores collisions
 * between the club and the ball. setDependencies must run first: it stores the collaborators and
 * builds a "club reset" flow that StartHittingMode starts through _clubResetTrigger. The flow
 * hides the club, waits out swing resets, moves the club beside the ball, then shows it and
 * re-enables yaw and orientation. When the subscribed detector reports a hit, handleBallWasHit
 * disables the controls and raises the BallWasJustHit flow event. Each Update ticks the swing
 * manager and then re-evaluates the collision-ignore state.
 */
using UnityEngine;
using System.Collections.Generic;
using Talletra.Flows;
using System;
using Talletra.Flows.Extend;
using GolfMini;
using Talletra;
using Talletra.Logging;

public class ClubControls : MonoBehaviour, IFlowSubject, INamedObject, IClubControlsFlowEvents, IClubHitObserver, IClubInfoProvider 
{
	private List<GameObject> _clubColliderObjects;
	private GameObject _ball;
	private IClubSwingManager _clubSwingManager ;
	private ClubPositionManager _clubPositionControls ;
	private ClubOrientationManager _clubOrientationManager;
	private bool _areClubControlsEnabled;
	private MeshRenderer[] _clubRenderers;
	private SimpleEvent _clubResetTrigger;
	private SimpleEvent _ballWasJustHitEvent;

	private float _minDelayAfterReposition = 0.3f;
	private IDelayedMethodInvoker _delayedMethodInvoyer;
	/// <summary>
	/// Id of the delayed action that closes an external collision-ignore window; the code treats
	/// zero as no window being active.
	/// </summary>
	private int _currentExternalIgnoreActionID = 0;
	/// <summary>
	/// True from the first step of the reset flow until its last step.
	/// </summary>
	private bool _isCurrentlyResetting = false;

	private ILogger _log;

	public ClubControls() {
	}

	#region IClubHitObserver implementation
	void IClubHitObserver.BallWasJustHit ()
	{
		handleBallWasHit();
	}
	#endregion

	#region IClubControlsFlowEvents implementation
	IEvent IClubControlsFlowEvents.BallWasJustHit {
		get {
			return _ballWasJustHitEvent;
		}
	}
	#endregion

	#region INamedObject implementation

	string INamedObject.GetName() 
	{
		return typeof(ClubControls).Name;
	}

	#endregion

	public bool IsCurrentlyResetting {
		get {
			return _isCurrentlyResetting;
		}
	}

	/// <summary>
	/// Must run before StartHittingMode or Update, because it creates the events, the reset flow
	/// and the references they use.
	/// </summary>
	public void setDependencies(
		GameObject ball, 
		GameObject ballCenterPoint,
		List<GameObject> clubColliders , 
		GameObject clubBaseCenterPoint, 
		IClubSwingManager clubSwingControls,
		ClubPositionManager clubPositionControls, 
		ClubOrientationManager clubOrientationManager,
		OccludingObjectsTransparencyManager occludingObjectsTransparencyManager,
		BallTakeOffDetector clubHitEndDetector,
		ICollisionDetector collisionDetector,
		IFlowBuilder f,
		GameObject club,
		Vector3 orientationOnReset,
		IDelayedMethodInvoker delayedMethodInvoyer) 
	{
		// Token through which the reset flow and handleBallWasHit switch the orientation manager's
		// enabled state on and off.
		_clubOrientationManagerEnableToken = clubOrientationManager.EnabledMultiple.Token();
		_log = Logger.Current;
		_clubResetTrigger = new SimpleEvent("club reset trigger");
		_ballWasJustHitEvent = new SimpleEvent("ball was just hit");

		_delayedMethodInvoyer = delayedMethodInvoyer;

		_clubRenderers = club.GetComponentsInChildren<MeshRenderer>();
		_occludingObjectsTransparencyManager = occludingObjectsTransparencyManager;

		// Steps run in order, each after the previous finishes; the swing is reset twice, first to
		// Vector3.zero with false, then to orientationOnReset with true.
		f.NamedFlow("club reset")
			.When(_clubResetTrigger)
			.Do()
			.Execute(() => {
				using(_log.Section("club reset beginning")) {
					_isCurrentlyResetting = true;
					HideClub ();
				}
			})
			.Then()
			.Do()
			.WaitUntil(() => !_clubSwingManager.IsSwingResetInProgress)
			.Then()
			.Do()
			.Execute(() => {

				// Runs only after any earlier swing reset has finished, so this reset starts from
				// a settled swing.
				_clubSwingManager.ResetClubSwing(Vector3.zero, false);

			})
			.Then()
			.Do()
			.WaitUntil(clubSwingControls)
			.FinishedClubSwingReset()
			.Then()
			.Do()
			.Execute(() => {
				// The club is moved while still hidden, between the two swing resets.
				_clubPositionControls.MoveClubNextToBall();
				_clubSwingManager.ResetClubSwing(orientationOnReset, true);
			})
			.Then()
			.Do(this)
			.WaitUntil(clubSwingControls)
			.FinishedClubSwingReset()
			.Then()
			.Do()
			.Execute(() => {
				using(_log.Section("End of club reset")) {
					
					// Once this step ends the reset, the next Update stops ignoring ball
					// collisions if the controls are enabled and no other ignore reason applies.
					ShowClub();
					clubSwingControls.YawEnabled = true;
					_clubOrientationManagerEnableToken.Enabled = true;

					_isCurrentlyResetting = false;
				}
			});

		// The flow's lambdas read these fields only when they run, which is after this assignment.
		_ball = ball;
		_ballCenterPoint = ballCenterPoint;
		_clubColliderObjects = clubColliders;
		_clubSwingManager = clubSwingControls;
		_clubPositionControls = clubPositionControls;
		_clubOrientationManager = clubOrientationManager;
		// The detector calls IClubHitObserver.BallWasJustHit, which forwards to handleBallWasHit.
		clubHitEndDetector.Subscribe (this);
		// The club stays hidden until the reset flow's last step shows it.
		HideClub();
	}

	public void ShowClub() 
	{
		foreach(MeshRenderer clubRenderer in _clubRenderers)
			clubRenderer.enabled = true;
	}

	public void HideClub() 
	{
		foreach(MeshRenderer clubRenderer in _clubRenderers)
			clubRenderer.enabled = false;
	}

	/// <summary>
	/// Yaw stays off here; setupHittingMode disables it and only the end of the reset flow turns it
	/// back on.
	/// </summary>
	public void StartHittingMode() 
	{
		_clubResetTrigger.Trigger();
		_clubSwingManager.Enabled = true;
		setupHittingMode();
	}

	private void setupHittingMode() 
	{
		_clubSwingManager.YawEnabled = false;
		AreClubControlsEnabled = true;
		_occludingObjectsTransparencyManager.Enabled = true;

		StateSync.Instance.NotifyState(StateName.AreClubControlsEnabled, _areClubControlsEnabled);
	}

	/// <summary>
	/// Starts a window or extends the running one, never shortening it: with 0.1 s left and
	/// forDuration 0.25 the wait becomes 0.25, with 0.5 s left it stays 0.5. When the action fires,
	/// the id returns to 0.
	/// </summary>
	public void IgnoreCollisionWithBall(float forDuration) {
		if(_currentExternalIgnoreActionID == 0)
		_currentExternalIgnoreActionID = _delayedMethodInvoyer.InvokeLater(()=> {
			_currentExternalIgnoreActionID = 0;
		}, forDuration);
		else {
			var timeLeft = _delayedMethodInvoyer.GetTimeLeftForActionID(_currentExternalIgnoreActionID);
			_delayedMethodInvoyer.UpdateTimeToWaitForActionID(_currentExternalIgnoreActionID, Mathf.Max(forDuration, timeLeft));
		}
	}

	#region framework integration
	public bool AreClubControlsEnabled {
		get {
			return _areClubControlsEnabled;
		}
		set {
			if(value)
				_log.Info("ENABLING CLUB CONTROLS");
			_areClubControlsEnabled = value;
		}
	}
	public float MinDelayAfterReposition {
		get {
			return _minDelayAfterReposition;
		}
	}
	#endregion

	private MulitpleAndEnable.MultipleEnableAccessToken _clubOrientationManagerEnableToken;
	/// <summary>
	/// Controls are disabled before the event fires, so flow steps reacting to BallWasJustHit
	/// already see them off.
	/// </summary>
	private void handleBallWasHit ()
	{
		_log.Info("DISABLING CLUB CONTROLS because ball was hit");
		AreClubControlsEnabled = false;
		_clubSwingManager.YawEnabled = false;
		_clubOrientationManagerEnableToken.Enabled = false;
		_occludingObjectsTransparencyManager.Enabled = false;

		_ballWasJustHitEvent.Trigger();

		StateSync.Instance.NotifyState(StateName.AreClubControlsEnabled, _areClubControlsEnabled);
	}

	private void Update()
	{
		// The swing manager is updated before the collision state is recomputed, so
		// IsSwingResetInProgress reflects this frame.
		_clubSwingManager.Update();
		updateCollisionIgnoreWithBall();
	}

	private void debugShowDimensions(GameObject go) 
	{
		var size = go.renderer.bounds.size.y;
		Dbg.Var(go.name+" height", size);

		var rayOrigin = go.renderer.bounds.center;
		rayOrigin.x += 0.2f;
		rayOrigin.y -= go.renderer.bounds.extents.y;
		Dbg.PersistentRay(go.name+" height", rayOrigin, new Vector3(0, size, 0));
	}

	private bool _currentCollisionIgnoreState;
	private GameObject _ballCenterPoint;
	private OccludingObjectsTransparencyManager _occludingObjectsTransparencyManager;

	/// <summary>
	/// Collisions are ignored while the controls are off, the club is resetting, an external window
	/// is open or a swing reset runs. Physics is called only when the target state changes. That
	/// change applies to both the ball collider and the ball center point collider of every club
	/// collider.
	/// </summary>
	public void updateCollisionIgnoreWithBall()
	{
		var targetState = !_areClubControlsEnabled || _isCurrentlyResetting || _currentExternalIgnoreActionID > 0
			|| _clubSwingManager.IsSwingResetInProgress;

		if(_currentCollisionIgnoreState != targetState) {
			_currentCollisionIgnoreState = targetState;
			foreach(var clubCollider in _clubColliderObjects)  {
				Physics.IgnoreCollision(_ball.collider, clubCollider.collider, _currentCollisionIgnoreState);
				Physics.IgnoreCollision(_ballCenterPoint.collider, clubCollider.collider, _currentCollisionIgnoreState);
			}
		}
	}
}

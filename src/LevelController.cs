/*
 * Controls where the level's ball sits and when play can start. It keeps the ball's starting pose
 * and a reset position. RepositionBall computes a grounded target and fires a trigger. The
 * reposition flow then waits for the club to stop resetting, moves and stops the ball, and waits
 * until it is motionless. Only then does it restart hitting mode and raise
 * BallWasResetOrRepositionned. The init flow, built in SetCyclicDependencies, starts recording and
 * hitting mode once the camera intro finishes. The club orientation manager, ball stopper and
 * camera dependencies are set after construction and must be in place before a reset, a reposition
 * or the display-ready event.
 */
using Talletra;
using Talletra.Flows;
using Talletra.Logging;
using GolfMini;
using UnityEngine;
using Ext;

public class LevelController : IFlowSubject, INamedObject
{
    GameObject _ballGameObject;
    /// <summary>
    /// Target for ResetBall; it starts at the initial position and moves when teeing-off placement
    /// ends or through SetBallPositionForResets.
    /// </summary>
    Vector3 _ballPositionForResets;
    public SimpleEvent IsAboutToRepositionOrResetBall { get; set; }
    public SimpleEvent IsAboutToResetBall { get; set; }
    public SimpleEvent BallWasResetOrRepositionned { get; set; }
    public SimpleEvent LevelReady { get; set; }

    Quaternion _ballInitialRotationForLevel;
    ClubControls _clubControls;

    SimpleEvent _ballRepositionFlowTrigger;
    SimpleEvent _initLevelFlowTrigger;
    ObjectObservable<bool> _isTeeingOffPlacementEnabled;
    /// <summary>
    /// Written by RepositionBall and read later by the flow, so the latest call's target is the one
    /// used.
    /// </summary>
    Vector3 _ballPositionForNextReposition;
    LaneElevationProcessor _laneHeightProcessor;
    ClubOrientationManager _clubOrientationManager;
    Vector3 _ballInitialPositionForLevel;
    BallStopper _ballStopper;
    IFlowBuilder _f;
    Rigidbody _ballRigidbody;
    EveryplayHelper _everyplayHelper;
    IDelayedMethodInvoker _delayed;

    public LevelController(ClubControls clubControls, 
        LaneElevationProcessor laneHeightProcessor, 
        GameObject ballGO, 
        IFlowBuilder f, 
        ObjectObservable<bool> isTeeingOffPlacementEnabled, 
        EveryplayHelper everyplayHelper, 
        IDelayedMethodInvoker delayed)
    {
        _laneHeightProcessor = laneHeightProcessor;
        _everyplayHelper = everyplayHelper;
        _delayed = delayed;
        
        _f = f;
        IsAboutToRepositionOrResetBall = new SimpleEvent("is about to reposition ball");
        IsAboutToResetBall = new SimpleEvent("is about to reset ball");
        BallWasResetOrRepositionned = new SimpleEvent("ball was reset");
        LevelReady = new SimpleEvent("level ready");
 

        _ballRepositionFlowTrigger = new SimpleEvent("reposition/reset ball flow trigger");
        _initLevelFlowTrigger = new SimpleEvent("init level flow trigger");
        _ballRigidbody = ballGO.GetComponent<Rigidbody>();

        // These lambdas read _clubControls and _ballStopper only when the flow runs, which is why
        // they can be assigned after this point.
        _f.NamedFlow("reposition/reset ball flow").
            When(_ballRepositionFlowTrigger).
            Do().WaitUntil(() => !_clubControls.IsCurrentlyResetting).
            Then().Do().Execute(() => {
                IsAboutToRepositionOrResetBall.Trigger();
                moveBallAndClub(_ballPositionForNextReposition);
            }).
            Then().Do().Execute(() => {
                _ballStopper.StopBall();
            }).
            Then().Do().WaitUntil(() => _ballRigidbody.velocity == Vector3.zero && _ballRigidbody.angularVelocity == Vector3.zero).
            Then().Do().Execute(() => {
                _clubControls.StartHittingMode();
                BallWasResetOrRepositionned.Trigger();
            });

        _ballGameObject = ballGO;
        _clubControls = clubControls;
        // The level's initial pose is taken from the ball's transform at construction time.
        _ballInitialPositionForLevel = _ballGameObject.transform.position;
        _ballPositionForResets = _ballInitialPositionForLevel;
        _ballInitialRotationForLevel = _ballGameObject.transform.rotation;
        _isTeeingOffPlacementEnabled = isTeeingOffPlacementEnabled;
    }

    #region INamedObject

    string INamedObject.GetName()
    {
        return typeof(LevelController).Name;
    }

    #endregion

    public void SetClubOrientationManager(ClubOrientationManager clubOrientationManager)
    {
        _clubOrientationManager = clubOrientationManager;
    }

    public void SetCyclicDependencies(MainCameraManager mainCameraManager, IDisplayReadyDetector displayReadyDetector)
    {
        _f.NamedFlow("init level flow").
            When(_initLevelFlowTrigger).
            Do(this).WaitUntil(mainCameraManager.InitCamFinished).
            Then().Do().Execute(() => {
                _everyplayHelper.StartAutoRecording();
                StartHittingMode();
                LevelReady.Trigger();
            
            });

        // When the display is ready, this starts the camera intro and fires the init flow, which
        // then waits for InitCamFinished.
        _f.When(displayReadyDetector.OnDisplayReadyFlowEvent).
            Do().Execute(() => {
                _everyplayHelper.OnLevelReadyForEveryplayBenchmark();
                mainCameraManager.StartInitCamFlow();
                _initLevelFlowTrigger.Trigger();
            });
    }

    public void SetBallStopper(BallStopper ballStopper)
    {
        _ballStopper = ballStopper;
    }

    public void ResetBall()
    {
        // The event is raised before the ball moves; isReset keeps the elevation lookup tied to
        // the reset height.
        IsAboutToResetBall.Trigger();
        RepositionBall(_ballPositionForResets, true);

        _clubOrientationManager.ResetOrientation();

        // Recording is stopped and restarted after a 0.8 delay through the delayed invoker.
        _everyplayHelper.StopAutoRecording();
        _delayed.InvokeLater(() => {
            _everyplayHelper.StartAutoRecording();
        }, 0.8f);
    }

    public void SetBallResetPositionBackToInitial()
    {
        _ballPositionForResets = _ballInitialPositionForLevel;
    }

    /// <summary>
    /// Repositions the ball and the club at some location.
    /// 
    /// Will apply a height treatment.
    /// 
    /// If reset, the ball will go back to the last position it was, and the club will be moved talletra style
    /// 
    /// </summary>
    /// <param name="ballPosition">Ball position.</param>
    /// <param name="isReset">If set to <c>true</c> is reset.</param>
    public void RepositionBall(Vector3 ballPosition, bool isReset = false)
    {
        _ballPositionForNextReposition = ballPosition;

        // Half the collider's bounds height, the distance from the ball's centre down to its
        // bottom.
        var ballSphereBarycenterToColliderBottomDistance = _ballGameObject.collider.bounds.extents.y;

        float? resetElevation = null;
        if (isReset) {
            resetElevation = _ballPositionForResets.y - ballSphereBarycenterToColliderBottomDistance;
        }

        // Lane height is looked up from a point raised 300 above the request, with the reset
        // elevation passed along on resets.
        _ballPositionForNextReposition.y = _laneHeightProcessor.GetLaneElevationUnderPosition(ballPosition.ChangeY(ballPosition.y + 300), resetElevation, 1000f);


        // Lifts the centre above the ground: ground 1.5 with extents.y 0.02 gives y 1.52.
        _ballPositionForNextReposition.y += ballSphereBarycenterToColliderBottomDistance;





        // Forces Time.timeScale back to 1 even if the level was paused, and leaves placement mode
        // before the flow starts.
        ResumeLevel();
        _isTeeingOffPlacementEnabled.Set(false);
       
        _ballRepositionFlowTrigger.Trigger();
    }



    public void PauseLevel()
    {
        Time.timeScale = 0;
    }

    public void ResumeLevel()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Enabling hides the club and disables its controls, but if the club is resetting nothing
    /// changes at all. Disabling restarts hitting and makes the current ball position the new reset
    /// position.
    /// </summary>
    public void ToggleTeeingOffPlacementMode()
    {
        var didNotEnableBecauseClubIsResetting = false;
        var isEnablingPlacement = !_isTeeingOffPlacementEnabled.Get();
        if (isEnablingPlacement) {
            if (!_clubControls.IsCurrentlyResetting) {
                _clubControls.HideClub();

                Talletra.Logging.Logger.Current.Info("DISABLING CLUB CONTROLS for teeing off ball placement");
                _clubControls.AreClubControlsEnabled = false;
            } else {
                Talletra.Logging.Logger.Current.Info("Didn't enable teeing off placement because club is currently resetting");
                didNotEnableBecauseClubIsResetting = true;
            }

        } else {
            _clubControls.StartHittingMode();
        }

        if (!isEnablingPlacement && !didNotEnableBecauseClubIsResetting) {
            _ballPositionForResets = _ballGameObject.transform.position; //we want to reset the ball at the current position from now on
        }

        if (!didNotEnableBecauseClubIsResetting)
            _isTeeingOffPlacementEnabled.Set(isEnablingPlacement);
    }

    public void SetBallPositionForResets(Vector3 position)
    {
        _ballPositionForResets = position;
    }

    public bool IsBallRoughlyAtInitialPositionForResets
    {
        get
        {
            var dist = (_ballGameObject.transform.position - _ballPositionForResets).magnitude;
            // The ball counts as at its reset position within 0.0015 units.
            return dist < .0015f;
        }
    }

    void moveBallAndClub(Vector3 position)
    {
        // The ball is stopped and given back the level's initial rotation, so a repositioned ball
        // keeps no spin or tilt.
        _ballRigidbody.velocity = Vector3.zero;
        _ballGameObject.transform.position = position;
        _ballGameObject.transform.rotation = _ballInitialRotationForLevel;
        _ballRigidbody.angularVelocity = Vector3.zero;
    }


    public void StartHittingMode()
    {
        // Does nothing when club controls are already enabled.
        if (!_clubControls.AreClubControlsEnabled)
        {
            _clubControls.StartHittingMode();
        }
    }
}

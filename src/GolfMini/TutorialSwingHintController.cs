/*
 * Plays a looping demonstration swing on a tutorial level by feeding scripted angular velocities
 * into the swing controls overrider while interception is on. A timed flow, started once the level
 * is ready, steps through target velocities that Update eases in frame by frame, then releases the
 * override, resets the ball if the hint struck it, and retriggers itself. User input from the real
 * controls during interception triggers an interrupt flow that zeroes the override and ends the
 * hint. Stroke counting is disabled while the hint drives the club.
 */
using System;
using Talletra;
using Talletra.Flows;
using UnityEngine;

namespace GolfMini
{
    public class TutorialSwingHintController : IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        public event Action OnSwingHintStarting = () => {};
        public event Action OnSwingHintEnds = () => {};

        /// <summary>
        /// Base step length in seconds, also used as the easing duration, which nothing here
        /// changes.
        /// </summary>
        const float _movementPartBaseDuration = 0.6f;

        IClubSwingControls _realSwingControls;
        ISwingControlsOverrider _swingControlsOverrider;
        SimpleEvent _interruptHint = new SimpleEvent("_interruptHint");
        /// <summary>
        /// Scaled by screen height over 500 in the constructor, e.g. 0.6 becomes 1.2 on a
        /// 1000-pixel-tall screen.
        /// </summary>
        float _movementSpeed = 0.6f;
        float _angValChangeLeftProgress;
        Vector3 _previousAngVel;
        Vector3 _targetOverridenAngVel = Vector3.zero;
        float _angVelChangeDuration = _movementPartBaseDuration;
        bool _ballWasHitByHint;
        /// <summary>
        /// Set by the interrupt flow and never cleared here, so after an interruption the later
        /// steps of a running hint are skipped and the hint does not retrigger itself.
        /// </summary>
        bool _wasInterrupted;
        SimpleEvent _startSwingHint;
        StrokeCounter _strokeCounter;
        StrokeNumberCalculator _strokeNumberCalculator;

        public TutorialSwingHintController(IClubSwingControls realSwingControls, ISwingControlsOverrider swingControlsOverrider, LevelController levelController, IFlowBuilder f, IMonoBehaviourEventDispatcher mbed
            , IGameObjectSubject ball, IGameObjectSubject club, StrokeCounter strokeCounter, StrokeNumberCalculator strokeNumberCalculator)
        {
            _swingControlsOverrider = swingControlsOverrider;
            _startSwingHint = new SimpleEvent("_resetSwingHint");
            _realSwingControls = realSwingControls;
            _strokeCounter = strokeCounter;
            _strokeNumberCalculator = strokeNumberCalculator;

            var builder = f.Context().NamedFlow("Reset swing hint");
            builder.Config.ReentranceMode = ReentranceMode.Stack;

            _movementSpeed *= (Screen.height / 500f);

            //start hint
            f.When(levelController.LevelReady).Do(() =>
                {
                    _startSwingHint.Trigger();
                }).Execute();

            // Timeline after each start: 0.6 s idle, then targets (0,-0.5,0), (1,0,0) and (-1,0,0)
            // 0.6 s apart, (1,1,0) after 1.2 s, zero after 0.9 s, then input released 1.2 s later
            // and the hint restarted 20 ms after that.
            builder.When(_startSwingHint).WaitFor(_movementPartBaseDuration).Seconds()
                .Then().Do(() =>
                {
                    //trigger hint anim
                    OnSwingHintStarting();
                    setInterceptionEnabled(true);
                    swingControlsOverrider.OverridenIsUserGivingInput = true;
                    changeTargetAngularVelocity(new Vector3(0, -0.5f, 0));
                }).WaitFor(_movementPartBaseDuration).Seconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        changeTargetAngularVelocity(new Vector3(1f, 0, 0));
                    }
                }).WaitFor(_movementPartBaseDuration).Seconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        changeTargetAngularVelocity(new Vector3(-1f, 0, 0));
                    }
                }).WaitFor(1.2f).Seconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        changeTargetAngularVelocity(new Vector3(1f, 1f, 0));
                    }
                }).WaitFor(_movementPartBaseDuration * 1.5f).Seconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        changeTargetAngularVelocity(new Vector3(0, 0, 0));
                    }
                }).WaitFor(1.2f).Seconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        swingControlsOverrider.OverridenIsUserGivingInput = false;
                        if (_ballWasHitByHint) {
                            levelController.ResetBall();
                        }
                    }
                }).WaitFor(20f).Milliseconds()
                .Then().Do(() =>
                {
                    if (!_wasInterrupted) {
                        OnSwingHintEnds();
                        setInterceptionEnabled(false);
                        _ballWasHitByHint = false;
                        _startSwingHint.Trigger();
                    }
                }).Execute();
            
            //detect when ball has been swung
            f.When(club).Hits(ball).Do(() =>
            {
                // Only hits while interception is on count as the hint's, so the ball is reset
                // only for those.
                if (_swingControlsOverrider.InterceptionEnabled) {
                    _ballWasHitByHint = true;
                }
            }).Execute();

            //detect swing input by user -> stop hint
            f.When(_interruptHint).Do(() => {
                _wasInterrupted = true;
                // Stopping the easing first keeps Update from overwriting the zeroed velocity on
                // the next frame.
                _angValChangeLeftProgress = 0f;
                _swingControlsOverrider.OverridenAngularVelocity = Vector3.zero;
                _swingControlsOverrider.OverridenIsUserGivingInput = false;
            }).WaitFor(100).Milliseconds()
                .Then().Do(() =>
                {
                    OnSwingHintEnds();
                    setInterceptionEnabled(false);
                    if (_ballWasHitByHint) {
                        levelController.ResetBall();
                    }
                }).Execute();

            mbed.AutoSubscribe(this);
        }

        void IUpdateConsumer.Update()
        {
            if (_angValChangeLeftProgress > 0) {
                // Example: with a 0.6 s duration and a 30 ms frame, progress drops by 0.05 per
                // frame, so the lerp factor reaches 1 after about 20 frames.
                _angValChangeLeftProgress -= Time.deltaTime / _angVelChangeDuration;
                if (_angValChangeLeftProgress < 0) {
                    _angValChangeLeftProgress = 0;
                }
                _swingControlsOverrider.OverridenAngularVelocity = Vector3.Lerp(_previousAngVel, _targetOverridenAngVel, 1 - _angValChangeLeftProgress);
            }

            // Checked every frame, so the interrupt can fire repeatedly until the interrupt flow
            // turns interception off 100 ms later.
            if (_realSwingControls.IsUserGivingInput() && _swingControlsOverrider.InterceptionEnabled) {
                _interruptHint.Trigger();
            }
        }

        void setInterceptionEnabled(bool value)
        {
            _swingControlsOverrider.InterceptionEnabled = value;
            // The stroke counter may be null and is then skipped; the stroke number calculator is
            // always toggled.
            if (_strokeCounter != null) {
                _strokeCounter.Enabled = !value;
            }
            _strokeNumberCalculator.Enabled = !value; 
        }

        void changeTargetAngularVelocity(Vector3 angVel)
        {
            // Eases from the current overridden velocity, so a target set mid-ease continues from
            // where the club already is.
            _previousAngVel = _swingControlsOverrider.OverridenAngularVelocity;
            _angValChangeLeftProgress = 1;
            _targetOverridenAngVel = angVel * _movementSpeed;
        }
    }
}

/*
 * Turns a GameObject's world rotation toward a target over time, built like the move action but
 * interpolating quaternions. Fluent setters store a fixed or delegate-supplied target rotation, a
 * duration or rate delegate, and easing flags. initializeExecution copies the starting rotation,
 * the target and the current time into a new GameObjectRotateAction_ExecutionData. Each
 * executeProgressiveStep adds elapsed time times rate to a progress value, clamps it to 1, eases
 * it, and writes Quaternion.Slerp of start and target into transform.rotation. If neither
 * WithDuration nor WithRate was called, the first step sets progress to 1 and snaps to the target.
 */
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows
{
    internal class GameObjectRotateAction<TContext, TGameObjectSubject> :
        ProgressiveActionFor<TContext, TGameObjectSubject, GameObjectRotateAction_ExecutionData>, IGameObjectRotateAction<TContext, TGameObjectSubject>
        where TContext : IFlowBaseKeyword
        where TGameObjectSubject : IGameObjectSubject

    {
        /// <summary>
        /// Defaults select EaseInOut. EasedIn(false) alone leaves ease-out only, and turning both
        /// off gives a linear turn.
        /// </summary>
        private bool _easedIn = true;
        private bool _easedOut = true;
        private Quaternion _destinationRotation;
        /// <summary>
        /// Checked before _destinationRotation, so a delegate supplied through ToRotation overrides
        /// a fixed rotation set earlier or later.
        /// </summary>
        private System.Func<Quaternion> _destinationRotationRetriever;
        private GameObject _gameObject;
        private bool _isProgressiveMovement;
        private float _rate;
        private bool _isLiveUpdateEnabledForDest;
        private ITimeProvider _timeProvider;
        private System.Func<float> _rateFunc;

        public GameObjectRotateAction(IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
            : base(finiteActionExpector)
        {
            _gameObject = getSubject().GameObject;
            _timeProvider = finiteActionExpector.GetContext().GetFlowBuilder().Config.TimeProvider;
        }

        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.ToRotation(Quaternion destinationRotation)
        {
            _destinationRotation = destinationRotation;
            return this;
        }

        /// <summary>
        /// withLiveUpdate decides whether the delegate is consulted on every step or only once,
        /// when execution begins.
        /// </summary>
        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.ToRotation(
            System.Func<Quaternion> destinationRotationFunc, 
            bool withLiveUpdate)
        {
            _destinationRotationRetriever = destinationRotationFunc;
            _isLiveUpdateEnabledForDest = withLiveUpdate;
            return this;
        }

        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.WithDuration(System.TimeSpan movementDuration)
        {
            
            // Example: a 4 s duration stores 0.25 progress per second. A zero duration stores
            // infinity, which the clamp in executeProgressiveStep handles.
            _rate = 1.0f / (float) movementDuration.TotalSeconds;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.WithRate(System.Func<float> rateFunc)
        {
            // A rate delegate is evaluated on every step and takes precedence over any _rate from
            // WithDuration.
            _rateFunc = rateFunc;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.EasedIn(bool value)
        {
            _easedIn = value;
            return this;
        }

        IGameObjectRotateAction<TContext, TGameObjectSubject> IGameObjectRotateAction<TContext, TGameObjectSubject>.EasedOut(bool value)
        {
            _easedOut = value;
            return this;
        }

        private Quaternion getDestinationRotation()
        {
            if (_destinationRotationRetriever != null)
            {
                return _destinationRotationRetriever();
            }

            return _destinationRotation;
        }

        public override RefreshRate GetRefreshRateNeeded()
        {
            return RefreshRate.EveryUpdate;
        }

        protected override void initializeExecution(out GameObjectRotateAction_ExecutionData executionData)
        {
            executionData = new GameObjectRotateAction_ExecutionData();
            executionData._movementProgress = 0;
            // Start and target are snapshotted here, so a run slerps from the rotation held when
            // it began. The timestamp makes the first step's elapsed time count from this call.
            executionData._initialRotation = _gameObject.transform.rotation;
            executionData._executionDestinationRotation = getDestinationRotation();
            executionData._prevStepTime = _timeProvider.GetTimeSinceStartup();
        }

        /// <summary>
        /// Completion is reported one call late. The step that pushes progress to 1 still applies
        /// the final rotation and returns false, and the next call returns true without touching
        /// the transform.
        /// </summary>
        protected override bool executeProgressiveStep(ref GameObjectRotateAction_ExecutionData executionData)
        {
            bool movementComplete = false;
            if (executionData._movementProgress < 1.0f)
            {
                if (_isLiveUpdateEnabledForDest)
                {
                    // Live update replaces only the target; the start rotation stays fixed at the
                    // snapshot.
                    executionData._executionDestinationRotation = getDestinationRotation();
                }

                float currentTime = _timeProvider.GetTimeSinceStartup();
                if (_isProgressiveMovement)
                {
                    var timeElapsedSincePrevStep = currentTime - executionData._prevStepTime;
                    // Worked step: rate 0.25 and 0.2 time units since the previous step add 0.05,
                    // so progress moves from 0.40 to 0.45.
                    executionData._movementProgress += timeElapsedSincePrevStep * (_rateFunc == null ? _rate : _rateFunc());
                }
                else
                {
                    executionData._movementProgress = 1.0f;
                }

                // The clamp keeps the easing input in 0..1 so the last step ends exactly at the
                // target; it also takes the NaN of a zero duration's first step (no time elapsed
                // times an infinite rate).
                if (executionData._movementProgress > 1.0f || float.IsNaN(executionData._movementProgress))
                {
                    executionData._movementProgress = 1.0f;
                }

                float progressToApplyOnMove;
                if (_easedIn && _easedOut)
                {
                    progressToApplyOnMove = Cubic.EaseInOut(executionData._movementProgress, 0, 1, 1);
                } else if (_easedIn)
                {
                    progressToApplyOnMove = Cubic.EaseIn(executionData._movementProgress, 0, 1, 1);
                } else if (_easedOut)
                {
                    progressToApplyOnMove = Cubic.EaseOut(executionData._movementProgress, 0, 1, 1);
                }
                else
                {
                    progressToApplyOnMove = executionData._movementProgress;
                }
                
                // Slerp interpolates along the arc between the two orientations using the eased
                // fraction.
                _gameObject.transform.rotation = Quaternion.Slerp(
                    executionData._initialRotation,
                    executionData._executionDestinationRotation,
                    progressToApplyOnMove);
                
                // Saved last so the next step measures only the time since this one.
                executionData._prevStepTime = currentTime;
            }
            else
            {
                movementComplete = true;
            }


            return movementComplete;
        }

        public override string GetName()
        {
            return "rotate";
        }

        System.Type IFluentInterface.GetType()
        {
            return base.GetType();
        }
    }

    internal class GameObjectRotateAction_ExecutionData
    {

        public Quaternion _initialRotation;
        public float _movementProgress;
        public Quaternion _executionDestinationRotation;
        public float _prevStepTime;
    }
}

/*
 * Grows or shrinks a GameObject's local scale toward a target over time as a progressive flow
 * action, following the same scheme as the move and rotate actions. The fluent setters record a
 * fixed or delegate-supplied target scale, timing through a duration or a rate delegate, and
 * easing flags. initializeExecution stores the starting localScale, the target and a timestamp in
 * a fresh GameObjectScaleAction_ExecutionData. executeProgressiveStep raises progress by elapsed
 * time times rate, caps it at 1, eases it, and lerps localScale between start and target. Scale is
 * local, unlike the world-space position and rotation of the other two actions.
 */
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows
{
    internal class GameObjectScaleAction<TContext, TGameObjectSubject> :
        ProgressiveActionFor<TContext, TGameObjectSubject, GameObjectScaleAction_ExecutionData>, IGameObjectScaleAction<TContext, TGameObjectSubject>
        where TContext : IFlowBaseKeyword
        where TGameObjectSubject : IGameObjectSubject

    {
        /// <summary>
        /// Both true by default, which selects EaseInOut in executeProgressiveStep.
        /// </summary>
        private bool _easedIn = true;
        private bool _easedOut = true;
        private Vector3 _destinationScale;
        /// <summary>
        /// A non-null delegate wins over _destinationScale, whichever ToValue overload was called
        /// last.
        /// </summary>
        private System.Func<Vector3> _destinationScaleRetriever;
        private GameObject _gameObject;
        private bool _isProgressiveMovement;
        /// <summary>
        /// Set only by the delegate overload of ToValue. When true, the target is fetched again on
        /// each step.
        /// </summary>
        private bool _isLiveUpdateEnabledForDest;
        private float _rate;
        private ITimeProvider _timeProvider;
        private System.Func<float> _rateFunc;

        public GameObjectScaleAction(IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
            : base(finiteActionExpector)
        {
            _gameObject = getSubject().GameObject;
            _timeProvider = finiteActionExpector.GetContext().GetFlowBuilder().Config.TimeProvider;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.ToValue(Vector3 destinationScale)
        {
            _destinationScale = destinationScale;
            return this;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.ToValue(
            System.Func<Vector3> destinationScaleFunc, 
            bool withLiveUpdate)
        {
            _destinationScaleRetriever = destinationScaleFunc;
            _isLiveUpdateEnabledForDest = withLiveUpdate;
            return this;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.WithDuration(System.TimeSpan movementDuration)
        {
            
            // Progress per second: 0.5 s gives a rate of 2, so the scaling finishes once the
            // summed elapsed time reaches 0.5.
            _rate = 1.0f / (float) movementDuration.TotalSeconds;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.WithRate(System.Func<float> rateFunc)
        {
            _rateFunc = rateFunc;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.EasedIn(bool value)
        {
            _easedIn = value;
            return this;
        }

        IGameObjectScaleAction<TContext, TGameObjectSubject> IGameObjectScaleAction<TContext, TGameObjectSubject>.EasedOut(bool value)
        {
            _easedOut = value;
            return this;
        }

        private Vector3 getDestinationScale()
        {
            if (_destinationScaleRetriever != null)
            {
                return _destinationScaleRetriever();
            }

            return _destinationScale;
        }

        public override RefreshRate GetRefreshRateNeeded()
        {
            return RefreshRate.EveryUpdate;
        }

        /// <summary>
        /// The snapshot fixes the lerp's start for this run, and the timestamp makes the first step
        /// count elapsed time from this call.
        /// </summary>
        protected override void initializeExecution(out GameObjectScaleAction_ExecutionData executionData)
        {
            executionData = new GameObjectScaleAction_ExecutionData();
            executionData._movementProgress = 0;
            executionData._initialScale = _gameObject.transform.localScale;
            executionData._executionDestinationScale = getDestinationScale();
            executionData._prevStepTime = _timeProvider.GetTimeSinceStartup();
        }

        /// <summary>
        /// Returns true only on the call after progress has reached 1. The call that reaches 1
        /// writes the final scale and still returns false.
        /// </summary>
        protected override bool executeProgressiveStep(ref GameObjectScaleAction_ExecutionData executionData)
        {
            bool movementComplete = false;
            if (executionData._movementProgress < 1.0f)
            {
                if (_isLiveUpdateEnabledForDest)
                {
                    executionData._executionDestinationScale = getDestinationScale();
                }

                float currentTime = _timeProvider.GetTimeSinceStartup();
                if (_isProgressiveMovement)
                {
                    var timeElapsedSincePrevStep = currentTime - executionData._prevStepTime;
                    // Example: rate 2 and 0.1 elapsed since the last step add 0.2. From 0.9 that
                    // gives 1.1, which the clamp below cuts to 1.
                    executionData._movementProgress += timeElapsedSincePrevStep * (_rateFunc == null ? _rate : _rateFunc());
                }
                else
                {
                    // Untimed scale: jump to full progress on the first step.
                    executionData._movementProgress = 1.0f;
                }

                // Clamping stops overshoot past the target and keeps the easing input within 0..1;
                // it also takes the NaN of a zero duration's first step (no time elapsed times an
                // infinite rate).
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
                
                // With live update, the target may change between steps while the start stays the
                // snapshot, so each result is a blend of the original scale and the latest target.
                _gameObject.transform.localScale = Vector3.Lerp(
                    executionData._initialScale,
                    executionData._executionDestinationScale,
                    progressToApplyOnMove);
                
                // Updated after applying the scale so the next step's elapsed time does not count
                // this span again.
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
            return "move";
        }

        System.Type IFluentInterface.GetType()
        {
            return base.GetType();
        }
    }

    internal class GameObjectScaleAction_ExecutionData
    {

        public Vector3 _initialScale;
        public float _movementProgress;
        public Vector3 _executionDestinationScale;
        public float _prevStepTime;
    }
}

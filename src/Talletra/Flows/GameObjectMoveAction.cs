/*
 * Moves a GameObject's world position toward a target over time as a progressive flow action. The
 * fluent setters, reachable only through the IGameObjectMoveAction interface, store configuration
 * in fields: a fixed or delegate-supplied destination, a duration or rate delegate, and easing
 * flags. initializeExecution snapshots the start position, the destination and a timestamp into a
 * fresh GameObjectMoveAction_ExecutionData. Each executeProgressiveStep then advances a 0..1
 * progress by elapsed time times rate, eases it, and lerps the transform from the snapshot start
 * toward the destination. Without WithDuration or WithRate, the first step jumps straight to the
 * end.
 */
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows
{
    internal class GameObjectMoveAction<TContext, TGameObjectSubject> :
        ProgressiveActionFor<TContext, TGameObjectSubject, GameObjectMoveAction_ExecutionData>, IGameObjectMoveAction<TContext, TGameObjectSubject>
        where TContext : IFlowBaseKeyword
        where TGameObjectSubject : IGameObjectSubject

    {
        /// <summary>
        /// Both flags default to true, so an unconfigured move uses EaseInOut; turning both off
        /// gives linear progress.
        /// </summary>
        private bool _easedIn = true;
        private bool _easedOut = true;
        private Vector3 _destinationPosition;
        /// <summary>
        /// When set, this delegate takes priority over _destinationPosition in
        /// getDestinationPosition, even if the fixed overload was also called.
        /// </summary>
        private System.Func<Vector3> _destinationPositionRetriever;
        private GameObject _gameObject;
        private bool _isProgressiveMovement;
        /// <summary>
        /// If true, the destination is fetched again on every step; otherwise it is read only once,
        /// when execution starts.
        /// </summary>
        private bool _isLiveUpdateEnabledForDest;
        private float _rate;
        private ITimeProvider _timeProvider;
        /// <summary>
        /// Overrides _rate whenever non-null and is called on every step, so the speed may change
        /// during a move.
        /// </summary>
        private System.Func<float> _rateFunc;

        public GameObjectMoveAction(IExpectFiniteActionFor<TContext, TGameObjectSubject> finiteActionExpector)
            : base(finiteActionExpector)
        {
            _gameObject = getSubject().GameObject;
            _timeProvider = finiteActionExpector.GetContext().GetFlowBuilder().Config.TimeProvider;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.ToPosition(Vector3 destinationPosition)
        {
            _destinationPosition = destinationPosition;
            return this;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.ToPosition(
            System.Func<Vector3> destinationPositionFunc, 
            bool withLiveUpdate)
        {
            _destinationPositionRetriever = destinationPositionFunc;
            _isLiveUpdateEnabledForDest = withLiveUpdate;
            return this;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.WithDuration(System.TimeSpan movementDuration)
        {
            
            // Rate is 1 divided by the seconds. A 2 s duration gives 0.5, so a step whose elapsed
            // time is 0.1 adds 0.05 progress.
            _rate = 1.0f / (float) movementDuration.TotalSeconds;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.WithRate(System.Func<float> rateFunc)
        {
            _rateFunc = rateFunc;
            _isProgressiveMovement = true;
            return this;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.EasedIn(bool value)
        {
            _easedIn = value;
            return this;
        }

        IGameObjectMoveAction<TContext, TGameObjectSubject> IGameObjectMoveAction<TContext, TGameObjectSubject>.EasedOut(bool value)
        {
            _easedOut = value;
            return this;
        }

        private Vector3 getDestinationPosition()
        {
            if (_destinationPositionRetriever != null)
            {
                return _destinationPositionRetriever();
            }

            return _destinationPosition;
        }

        public override RefreshRate GetRefreshRateNeeded()
        {
            return RefreshRate.EveryUpdate;
        }

        /// <summary>
        /// Start position and destination are captured per run, so the lerp starts from where the
        /// object was when execution began, not from where it is at each step. _prevStepTime is
        /// seeded so the first step measures time since this call.
        /// </summary>
        protected override void initializeExecution(out GameObjectMoveAction_ExecutionData executionData)
        {
            executionData = new GameObjectMoveAction_ExecutionData();
            executionData._movementProgress = 0;
            executionData._initialPosition = _gameObject.transform.position;
            executionData._executionDestinationPosition = getDestinationPosition();
            executionData._prevStepTime = _timeProvider.GetTimeSinceStartup();
        }

        /// <summary>
        /// Returns false on every step that still moves the object, including the one that brings
        /// progress to 1. Only the following call, seeing progress already at 1, reports completion
        /// without touching the transform.
        /// </summary>
        protected override bool executeProgressiveStep(ref GameObjectMoveAction_ExecutionData executionData)
        {
            bool movementComplete = false;
            if (executionData._movementProgress < 1.0f)
            {
                if (_isLiveUpdateEnabledForDest)
                {
                    executionData._executionDestinationPosition = getDestinationPosition();
                }

                float currentTime = _timeProvider.GetTimeSinceStartup();
                if (_isProgressiveMovement)
                {
                   var timeElapsedSincePrevStep = currentTime - executionData._prevStepTime;
                   
                    // Example: with _rate 0.5 and steps 0.1 apart, progress goes 0.05, 0.10 and so
                    // on, reaching 1 after about twenty steps.
                    executionData._movementProgress += timeElapsedSincePrevStep * (_rateFunc == null ? _rate : _rateFunc());
                }
                else
                {
                    // No duration or rate was configured, so the move completes on its first step.
                    executionData._movementProgress = 1.0f;
                }

                // Clamping keeps the easing input within 0..1 and makes the last step land exactly
                // on the destination; a zero duration's first step (no time elapsed times an
                // infinite rate) gives NaN, which is clamped too.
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
                
                // With live update on, the end point of this lerp may move each step while the
                // start stays the snapshot from initializeExecution, so the object follows a
                // moving target.
                _gameObject.transform.position = Vector3.Lerp(
                    executionData._initialPosition,
                    executionData._executionDestinationPosition,
                    progressToApplyOnMove);
                
                // Stored after the move so the next step's elapsed time is measured from this
                // step.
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

    internal class GameObjectMoveAction_ExecutionData
    {

        public Vector3 _initialPosition;
        public float _movementProgress;
        public Vector3 _executionDestinationPosition;
        public float _prevStepTime;
    }
}

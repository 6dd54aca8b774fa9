/*
 * Two wait actions for flows; both request RefreshRate.EveryUpdate and are timed with the flow
 * builder's time provider. WaitForAction finishes once a fixed span has passed since execution
 * started; that span comes from a unitless number scaled by a time-unit multiplier.
 * WaitUntilDelegateTrueAction finishes as soon as a caller-supplied delegate returns true, or when
 * a positive timeout elapses first, in which case an optional callback runs. Each run keeps only
 * its start time in a small execution-data object.
 */
using System;
using Talletra.Extend;
using Talletra.Flows.Extend;

namespace Talletra.Flows
{
    internal class WaitForAction<TContext, TSubject> :
        ProgressiveActionFor<TContext, TSubject, WaitForActionExecutionData>, IWaitForAction<TContext, TSubject>
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
    {

        private float _timeToWaitInSeconds;
        private ITimeProvider _timeProvider;

        public WaitForAction(IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector, float timeToWaitWithoutUnit) 
            : base(finiteActionExpector)
        {
            _timeProvider = finiteActionExpector.GetContext().GetFlowBuilder().Config.TimeProvider;
            // The unit's multiplier, applied next, gives milliseconds per unit, so the wait is in
            // seconds once it is set: WaitFor(2).Seconds() waits 2 s.
            _timeToWaitInSeconds = timeToWaitWithoutUnit / 1000.0f;
        }

        /// <summary>
        /// Multiplies rather than assigns, so calling it twice compounds the factor.
        /// </summary>
        void IExpectTimeUnitMultiplier.SetTimeUnitMultiplier(float multiplier)
        {
            _timeToWaitInSeconds *= multiplier;
        }

        public override RefreshRate GetRefreshRateNeeded()
        {
            return RefreshRate.EveryUpdate;
        }

        protected override void initializeExecution(out WaitForActionExecutionData executionData)
        {
            executionData = new WaitForActionExecutionData()
            {
                StartTime = _timeProvider.GetTimeSinceStartup()
            };
            
        }

        protected override bool executeProgressiveStep(ref WaitForActionExecutionData executionData)
        {

            // Strict comparison: a 2 s wait started at time 10 completes on the first step where
            // the provider reports more than 12. Completion therefore lands on the step cadence,
            // not exactly at 12.
            if (_timeProvider.GetTimeSinceStartup() - executionData.StartTime > _timeToWaitInSeconds)
            {
                return true;
            }
            
            return false;
        }
        
        public override string GetName()
        {
            return "rotate";
        }
        
        Type IFluentInterface.GetType()
        {
            return base.GetType();
        }
        
      
    }

    internal class WaitForActionExecutionData
    {
        public float StartTime { get; set; }
    
    }
    
    internal class WaitUntilDelegateTrueAction<TContext, TSubject> :
        ProgressiveActionFor<TContext, TSubject, WaitUntil_ExecutionData>, IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject>
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
    {

        private Func<bool> _predicateToWaitFor;
        private float _timeout;
        private Action _timeoutCallback;
        private ITimeProvider _timeProvider;

        public WaitUntilDelegateTrueAction(IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector,
            System.Func<bool> predicateToWaitFor) 
            : base(finiteActionExpector)
        {
            _timeProvider = finiteActionExpector.GetContext().GetFlowBuilder().Config.TimeProvider;
            _predicateToWaitFor = predicateToWaitFor;
            // -1 marks no timeout. The check in executeProgressiveStep requires a value above 0,
            // so 0 disables the timeout as well.
            _timeout = -1;
        }

        /// <summary>
        /// The timeout is compared with differences of GetTimeSinceStartup, so it uses the
        /// provider's units; the callback may be null.
        /// </summary>
        IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject> IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject>.WithTimeOut(float timeout, Action timeoutCallback)
        {
            _timeout = timeout;
            _timeoutCallback = timeoutCallback;
            return this;
        }
        


        public override RefreshRate GetRefreshRateNeeded()
        {
            return RefreshRate.EveryUpdate;
        }

        protected override void initializeExecution(out WaitUntil_ExecutionData executionData)
        {
            executionData = new WaitUntil_ExecutionData()
            {
                StartTime = _timeProvider.GetTimeSinceStartup()
            };
            
        }

        protected override bool executeProgressiveStep(ref WaitUntil_ExecutionData executionData)
        {

            
            // The predicate is evaluated first on every step. Once it returns true, the step
            // reports completion and the timeout is not checked.
            bool waitStatus = _predicateToWaitFor();
            if (!waitStatus && _timeout > 0)
            {
                // Example: timeout 5 and start 3 time out on the first step after the clock
                // exceeds 8, provided the predicate is still false.
                bool timeouted = _timeProvider.GetTimeSinceStartup() - executionData.StartTime > _timeout;
                if (timeouted)
                {
                    // A timeout ends the wait just as success does. The return value is the same,
                    // and only the callback distinguishes the two.
                    waitStatus = true;

                    if (_timeoutCallback != null)
                    {
                        _timeoutCallback();
                    }

                }
            }
            
            return waitStatus;
        }
        
        public override string GetName()
        {
            return "wait until predicate is true";
        }

        Type IFluentInterface.GetType()
        {
            return base.GetType();
        }
        
      
    }

    internal class WaitUntil_ExecutionData
    {
        public float StartTime { get; set; }
    
    }
}

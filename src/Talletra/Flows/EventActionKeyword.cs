/*
 * Builds a waiting step of a flow. AddEvent subscribes this keyword to each event, and each
 * execution of the step only parks its observer in an EventActionManager. When any subscribed
 * event fires, ProcessEvent checks the optional observable predicate and every delegate predicate.
 * Only if all pass does each manager finish the executions it holds. An event that fires while a
 * condition fails releases nothing, and the parked executions wait for a later occurrence.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
    /// <summary>
    /// The action made by WaitUntil(subject).SomeEvent(): each execution waits until one of the
    /// subscribed events fires while the conditions (And) hold, then finishes.
    /// </summary>
    public class EventActionKeyword<TContext, TSubject> : FiniteActionFor<TContext, TSubject>, IEventActionKeyword<TContext, TSubject>,
        IExpectEventFor<IEventActionKeyword<TContext, TSubject>, TSubject>, IEventObserver
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
    {
        private IObservable<bool> _predicate;
        private List<Func<bool>> _delegatePredicates = new List<Func<bool>>();
        private List<IEvent> _events = new List<IEvent>();

        public EventActionKeyword(TContext context, TSubject subject)
            : base(context, subject)
        {
        }

        public override string GetName()
        {
            var names = _events.ConvertAll(e => e.GetName());
            // Events named A and B give "wait until A or B"; with no events the name is just "wait
            // until ".
            return "wait until " + string.Join(" or ", names.ToArray());
        }

        protected override IFiniteActionManager instantiateActionManager(IFlowBuilder flowBuilder)
        {
            return new EventActionManager(flowBuilder);
        }

        void IExpectEventBase<IEventActionKeyword<TContext, TSubject>, TSubject>.AddEvent(IEvent anEvent)
        {
            _events.Add(anEvent);
            anEvent.Subscribe(this);
        }

        IEventActionKeyword<TContext, TSubject> IExposeContext<IEventActionKeyword<TContext, TSubject>>.GetContext()
        {
            return this;
        }

        void IEventBuilderKeyword<TSubject>.SetPredicate(IObservable<bool> predicate)
        {
            _predicate = predicate;
        }

        void IEventBuilderKeyword<TSubject>.AddDelegatePredicate(Func<bool> delegatePredicate)
        {
            _delegatePredicates.Add(delegatePredicate);
        }

        void IFlowBaseKeyword.SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The flow name and the flow builder come from the context this keyword was created with.
        /// </summary>
        string IFlowBaseKeyword.GetFlowName()
        {
            return getContext().GetFlowName();
        }

        IFlowBuilder IExposeFlowBuilder.GetFlowBuilder()
        {
            return getContext().GetFlowBuilder();
        }

        void IEventObserver.ProcessEvent(IEvent eventWhichOccured)
        {
            // Same conditions as the When keyword: a predicate must hold a true value, every
            // delegate must return true.
            if (_predicate != null)
            {
                var observable = _predicate.GetObservableManager();
                // A predicate with no value yet counts as false, so events before its first value
                // release nothing.
                if (!observable.HasValue() || !observable.GetValue())
                    return;
            }
            foreach (var delegatePredicate in _delegatePredicates)
            {
                if (!delegatePredicate())
                    return;
            }
            // Iterates over a copy, so the loop is unaffected if releasing changes what
            // getActionManagers returns. The cast holds because instantiateActionManager only
            // creates EventActionManager.
            foreach (EventActionManager manager in new List<IFiniteActionManager>(getActionManagers()))
                manager.ReleaseWaitingExecutions();
        }

        private class EventActionManager : FiniteActionManager
        {
            private List<IFlowExecutionObserver> _waitingExecutions = new List<IFlowExecutionObserver>();

            public EventActionManager(IFlowBuilder flowBuilder)
                : base(flowBuilder)
            {
            }

            protected override void execute(IFlowExecutionObserver observer)
            {
                // Nothing finishes here; the observer waits for ReleaseWaitingExecutions, so an
                // execution started before any passing event stays pending.
                _waitingExecutions.Add(observer);
            }

            /// <summary>
            /// Only the executions waiting when the event fired finish; one that starts from the
            /// chained actions waits for the next occurrence.
            /// </summary>
            public void ReleaseWaitingExecutions()
            {
                var released = _waitingExecutions.ToArray();
                // The list is cleared before notifying, so an observer added during a callback
                // lands in the fresh list and is not finished by this loop.
                _waitingExecutions.Clear();
                foreach (var observer in released)
                    actionExecutionFinished(observer);
            }
        }
    }
}

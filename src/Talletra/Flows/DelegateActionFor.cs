/*
 * Wraps a plain delegate as a finite flow action. When its manager executes it, the delegate runs
 * and the action reports itself finished within the same call. DirectActionManager hands the
 * action a FinishedRelay instead of its caller's observer. The finish therefore returns through
 * the manager's actionExecutionFinished, together with the observer captured when execution began.
 */
using System;

namespace Talletra.Flows
{
    /// <summary>
    /// Runs a delegate and finishes at once (Execute(() => ...)).
    /// </summary>
    public class DelegateActionFor<TContext, TSubject> : FiniteActionFor<TContext, TSubject>, IDelegateActionFor<TContext, TSubject>, IDirectAction
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject
    {
        private Action _action;

        public DelegateActionFor(IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector, Action action)
            : base(finiteActionExpector)
        {
            _action = action;
        }

        void IDirectAction.Execute(IFlowExecutionObserver executionObserver)
        {
            // A null delegate is allowed; the action then only reports that it finished.
            if (_action != null)
                _action();
            // Reached only after the delegate returns; if the delegate throws, the exception
            // leaves Execute and no finish is reported.
            OutputActionsExecutor.NotifyFinished(executionObserver);
        }

        public override string GetName()
        {
            return "execute";
        }

        protected override IFiniteActionManager instantiateActionManager(IFlowBuilder flowBuilder)
        {
            // The action is its own IDirectAction, so the manager calls back into the Execute
            // above.
            return new DirectActionManager(flowBuilder, this);
        }
    }

    /// <summary>
    /// Manager of an action that runs in one call and reports its end to the observer it is given.
    /// </summary>
    public class DirectActionManager : FiniteActionManager
    {
        private IDirectAction _action;

        public DirectActionManager(IFlowBuilder flowBuilder, IDirectAction action)
            : base(flowBuilder)
        {
            _action = action;
        }

        protected override void execute(IFlowExecutionObserver observer)
        {
            _action.Execute(new FinishedRelay(this, observer));
        }

        private class FinishedRelay : IFlowExecutionObserver
        {
            private DirectActionManager _manager;
            private IFlowExecutionObserver _observer;

            public FinishedRelay(DirectActionManager manager, IFlowExecutionObserver observer)
            {
                _manager = manager;
                _observer = observer;
            }

            /// <summary>
            /// The controller passed in is ignored; the manager needs only the observer captured at
            /// execute time.
            /// </summary>
            void IFlowExecutionObserver.ExecutionIsFinished(FlowExecutionController executionController)
            {
                _manager.actionExecutionFinished(_observer);
            }
        }
    }
}

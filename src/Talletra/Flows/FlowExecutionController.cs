/*
 * Counts down finished output actions and notifies its observers, passing itself, once the count
 * drops to exactly zero.
 */
using System.Collections.Generic;
using Talletra.Logging;

namespace Talletra.Flows
{
    public class FlowExecutionController : IFlowExecutionObserver
    {
        private int _outputActionsCount;
        private List<IFlowExecutionObserver> _observers = new List<IFlowExecutionObserver>();

        public FlowExecutionController(IFlowExecutionObserver observer,  int outputActionsCount)
        {
            Subscribe(observer);
            _outputActionsCount = outputActionsCount;
        }

        void IFlowExecutionObserver.ExecutionIsFinished(FlowExecutionController executionController)
        {
            _outputActionsCount--;
            // Only the call that reaches 0 notifies: with a starting count of 2, the second call
            // fires, and later calls go negative without firing.
            if (_outputActionsCount == 0)
            {
                foreach (var observer in _observers)
                    observer.ExecutionIsFinished(this);
            }
        }

        public void Subscribe(IFlowExecutionObserver observer)
        {
            _observers.Add(observer);
        }
    }
}

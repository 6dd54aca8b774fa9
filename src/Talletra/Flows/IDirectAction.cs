/*
 * Finite action that is executed directly and receives the execution observer for its run.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IDirectAction : IFiniteAction
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void Execute(IFlowExecutionObserver executionObserver);
    }
}

/*
 * Finite action run over several steps. It declares the refresh rate it needs and has an
 * initialization call and a step call, both of which take the execution observer; each step
 * returns a boolean.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IProgressiveAction : IFiniteAction
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        RefreshRate GetRefreshRateNeeded();

        [EditorBrowsable(EditorBrowsableState.Never)]
        void InitializeExecution(IFlowExecutionObserver execution);
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool ExecuteProgressiveStep(IFlowExecutionObserver execution);
    }
}

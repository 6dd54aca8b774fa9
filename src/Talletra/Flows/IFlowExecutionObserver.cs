/*
 * Notified with the controller of an execution once that execution has finished.
 */
namespace Talletra.Flows
{
    public interface IFlowExecutionObserver
    {
        void ExecutionIsFinished(FlowExecutionController executionController);
    }
}

/*
 * Action manager that executes against an execution observer and also accepts further output
 * actions.
 */
namespace Talletra.Flows
{
    public interface IFiniteActionManager : IAcceptOutputFiniteActionManager
    {
        void Execute(IFlowExecutionObserver observer);
    }
}

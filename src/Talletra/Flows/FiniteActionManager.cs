namespace Talletra.Flows
{
    /// <summary>
    /// Runs one action for a builder. When an execution of the action finishes, the actions
    /// chained after it with Then run, and the execution's observer hears once they are done too.
    /// </summary>
    public abstract class FiniteActionManager : IFiniteActionManager
    {
        private IFlowBuilder _flowBuilder;
        private OutputActionsExecutor _outputActionsExecutor;

        protected FiniteActionManager(IFlowBuilder flowBuilder)
        {
            _flowBuilder = flowBuilder;
            _outputActionsExecutor = new OutputActionsExecutor(flowBuilder, false);
        }

        public void Execute(IFlowExecutionObserver observer)
        {
            execute(observer);
        }

        protected abstract void execute(IFlowExecutionObserver observer);

        protected void actionExecutionFinished(IFlowExecutionObserver observer)
        {
            _outputActionsExecutor.Trigger(observer);
        }

        public void AddOutputFiniteAction(IFiniteAction finiteAction)
        {
            _outputActionsExecutor.AddOutputAction(finiteAction);
        }

        public IFlowBuilder GetFlowBuilder()
        {
            return _flowBuilder;
        }
    }
}

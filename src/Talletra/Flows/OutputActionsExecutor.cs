/*
 * Runs a flow step's output actions. Trigger starts the manager of every registered action with
 * one shared FlowExecutionController sized to the action count, so the observer hears once all of
 * them have finished. When reentrance applies, each run is wrapped in a FlowRun that counts it as
 * in progress until it finishes or throws. A trigger arriving during a run is then dropped unless
 * the mode is Stack. A dropped or action-less trigger still notifies its observer at once, so a
 * caller waiting on it never hangs.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
    /// <summary>
    /// Holds the output actions of a flow step and starts them all at once on each trigger; the
    /// observer hears when every one of them (and what is chained after them) has finished.
    /// The executor of a flow's root keyword also applies Config.ReentranceMode.
    /// </summary>
    public class OutputActionsExecutor
    {
        private IFlowBuilder _flowBuilder;
        private List<IFiniteAction> _outputActions = new List<IFiniteAction>();
        /// <summary>
        /// The public constructor sets this to true; the internal one lets an executor skip the
        /// reentrance check entirely.
        /// </summary>
        private bool _appliesReentranceMode;
        /// <summary>
        /// Counts runs started and not yet ended; it changes only when reentrance applies, through
        /// Trigger and FlowRun.End.
        /// </summary>
        private int _runsInProgress;

        public OutputActionsExecutor(IFlowBuilder flowBuilder)
            : this(flowBuilder, true)
        {
        }

        internal OutputActionsExecutor(IFlowBuilder flowBuilder, bool appliesReentranceMode)
        {
            _flowBuilder = flowBuilder;
            _appliesReentranceMode = appliesReentranceMode;
        }

        public void AddOutputAction(IFiniteAction finiteAction)
        {
            _outputActions.Add(finiteAction);
        }

        public void Trigger(IFlowExecutionObserver executionObserver)
        {
            FlowRun run = null;
            if (_appliesReentranceMode)
            {
                // Example: in Drop mode, a second trigger while the first run is going is dropped.
                // In Stack mode both run, and the count reaches 2.
                if (_runsInProgress > 0 && _flowBuilder.Config.ReentranceMode != ReentranceMode.Stack)
                {
                    logDroppedTrigger(executionObserver);
                    NotifyFinished(executionObserver);
                    return;
                }
                run = new FlowRun(this, executionObserver);
                _runsInProgress++;
                // The caller's observer is now reached through the run, so the run's end also
                // lowers the counter.
                executionObserver = run;
            }

            // Iterates over a copy, so actions added while these run only take part from the next
            // trigger.
            var actions = _outputActions.ToArray();
            if (actions.Length == 0)
            {
                // With no actions the run still ends here, because executionObserver may be the
                // FlowRun.
                NotifyFinished(executionObserver);
                return;
            }
            var executionController = new FlowExecutionController(executionObserver, actions.Length);
            try
            {
                foreach (var action in actions)
                {
                    action.GetActionManager(_flowBuilder).Execute(executionController);
                }
            }
            catch (Exception)
            {
                // A run broken by an exception must not keep the flow busy forever.
                if (run != null)
                    run.End();
                throw;
            }
        }

        /// <summary>
        /// Tells an observer that an execution finished, through a controller of one branch.
        /// </summary>
        internal static void NotifyFinished(IFlowExecutionObserver observer)
        {
            IFlowExecutionObserver controller = new FlowExecutionController(observer, 1);
            controller.ExecutionIsFinished(null);
        }

        private void logDroppedTrigger(IFlowExecutionObserver executionObserver)
        {
            var baseController = executionObserver as FlowBaseExecutionController;
            // Logs only when the observer carries a flow name and
            // FlowTriggersLog.EnabledWithAncestors is true.
            if (baseController != null && !string.IsNullOrEmpty(baseController.FlowName)
                && _flowBuilder.Config.FlowTriggersLog.EnabledWithAncestors)
            {
                _flowBuilder.Config.Logger.Info(baseController.FlowName + " is still running: trigger dropped");
            }
        }

        private class FlowRun : IFlowExecutionObserver
        {
            private OutputActionsExecutor _executor;
            private IFlowExecutionObserver _observer;
            private bool _ended;

            public FlowRun(OutputActionsExecutor executor, IFlowExecutionObserver observer)
            {
                _executor = executor;
                _observer = observer;
            }

            public void End()
            {
                // Guards against a double decrement, for example when the catch in Trigger ends a
                // run and a finish for that run arrives later.
                if (!_ended)
                {
                    _ended = true;
                    _executor._runsInProgress--;
                }
            }

            void IFlowExecutionObserver.ExecutionIsFinished(FlowExecutionController executionController)
            {
                End();
                _observer.ExecutionIsFinished(executionController);
            }
        }
    }
}

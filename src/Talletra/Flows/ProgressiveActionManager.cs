/*
 * Drives progressive actions from the MonoBehaviour update loops. execute puts each execution in
 * the Update or FixedUpdate list according to the action's refresh rate. It subscribes to the
 * dispatcher when a list gains its first entry, creates the run's data, and runs a step at once.
 * Each Update or FixedUpdate then advances every execution in its list. Finished ones are removed
 * and reported to the base class. Once both lists are empty the manager unsubscribes, so it costs
 * nothing while idle.
 */
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
	public class ProgressiveActionManager : FiniteActionManager, IUpdateConsumer, IFixedUpdateConsumer, IMonoBehaviourEventConsumer
	{
		private IMonoBehaviourEventDispatcher _mbed;
		private IProgressiveAction _progressiveAction;
		/// <summary>
		/// ListEnumerationManager is used because finished executions are removed from inside
		/// Foreach.
		/// </summary>
		private ListEnumerationManager<IFlowExecutionObserver> _executionsInProgressForUpdate = new ListEnumerationManager<IFlowExecutionObserver>();
		private ListEnumerationManager<IFlowExecutionObserver> _executionsInProgressForFixedUpdate = new ListEnumerationManager<IFlowExecutionObserver>();

		public ProgressiveActionManager(IFlowBuilder flowBuilder, IProgressiveAction progressiveAction)
				: base(flowBuilder)
		{
			_mbed              = flowBuilder.GetMBED();
			_progressiveAction = progressiveAction;
		}

		#region IUpdateConsumer, IFixedUpdateConsumer
		void IUpdateConsumer.Update()
		{
			executeProgressiveStep(_executionsInProgressForUpdate);
		}

		void IFixedUpdateConsumer.FixedUpdate()
		{
			executeProgressiveStep(_executionsInProgressForFixedUpdate);
		}
		#endregion

		protected override void execute(IFlowExecutionObserver execution)
		{
			ListEnumerationManager<IFlowExecutionObserver> executionsManager;
			switch( _progressiveAction.GetRefreshRateNeeded() ) {
				case RefreshRate.EveryUpdate:
					executionsManager = _executionsInProgressForUpdate;
					_executionsInProgressForUpdate.Add(execution);
					// A count of 1 right after Add means the list was empty, so the dispatcher is
					// subscribed once, not once per execution.
					if (_executionsInProgressForUpdate.Count == 1) {
						_mbed.SubscribeUpdate(this);
					}
					break;
				case RefreshRate.EveryFixedUpdate:
					executionsManager = _executionsInProgressForFixedUpdate;
					_executionsInProgressForFixedUpdate.Add(execution);
					if (_executionsInProgressForFixedUpdate.Count == 1) {
						_mbed.SubscribeFixedUpdate(this);
					}
					break;
				default:
					// Any other rate throws before the execution is added to a list.
					throw new NotImplementedException();
			}
			// Data must exist before the step below reads it from the action's dictionary.
			_progressiveAction.InitializeExecution(execution);

			// Advances every execution in that list, including the new one. An action that
			// finishes in its first step is removed and reported immediately.
			executeProgressiveStep(executionsManager);
		}

		private void executeProgressiveStep(ListEnumerationManager<IFlowExecutionObserver> executionsInProgress)
		{
			executionsInProgress.Foreach((execution) => {
				bool executionIsFinished = _progressiveAction.ExecuteProgressiveStep(execution);
				if (executionIsFinished) {
					executionsInProgress.Remove(execution);
					actionExecutionFinished(execution);
				}
			});

			// A single UnSubscribe covers both loops. For example, if the last Update execution
			// finishes while a FixedUpdate one still runs, the manager stays subscribed.
			if (_executionsInProgressForUpdate.Count == 0 && _executionsInProgressForFixedUpdate.Count == 0) {
				_mbed.UnSubscribe(this);
			}
		}

	}
}

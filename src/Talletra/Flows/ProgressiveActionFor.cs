/*
 * Base for actions that run over several frames. A subclass gives its refresh rate, creates
 * per-run data, and advances one step at a time, returning true when done. The data is kept per
 * execution observer, so several runs of the same action don't share state.
 * ProgressiveActionManager calls InitializeExecution and then ExecuteProgressiveStep on each frame
 * of the chosen rate.
 */
using System.Collections.Generic;

namespace Talletra.Flows
{
	public abstract class ProgressiveActionFor<TContext, TSubject, TExecutionData>: FiniteActionFor<TContext, TSubject>, IProgressiveActionFor<TContext, TSubject>
		where TContext : IFlowBaseKeyword
		where TSubject : IFlowSubject
		where TExecutionData : class
	{
		public abstract RefreshRate GetRefreshRateNeeded();
		protected abstract void initializeExecution(out TExecutionData executionData);
		protected abstract bool executeProgressiveStep(ref TExecutionData executionData);

		/// <summary>
		/// One entry per running execution. It is removed when that execution's step reports
		/// completion.
		/// </summary>
		private Dictionary<IFlowExecutionObserver, TExecutionData> _executionData = new Dictionary<IFlowExecutionObserver, TExecutionData>();

		protected ProgressiveActionFor(IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector)
				: base(finiteActionExpector)
		{
		}

		#region IProgressiveAction
		void IProgressiveAction.InitializeExecution(IFlowExecutionObserver execution)
		{
			TExecutionData executionData;
			initializeExecution(out executionData);
			// Dictionary.Add throws ArgumentException if the same execution is initialized again
			// while still running.
			_executionData.Add(execution, executionData);
		}
		bool IProgressiveAction.ExecuteProgressiveStep(IFlowExecutionObserver execution)
		{
			// The indexer throws KeyNotFoundException for an execution that was never initialized
			// or has already finished.
			TExecutionData executionData = _executionData[execution];

			bool executionFinished = executeProgressiveStep(ref executionData);

			if (executionFinished) {
				_executionData.Remove(execution);
			} else {
				// The data is written back because the subclass receives it by ref and may replace
				// the object.
				_executionData[execution] = executionData;
			}
			return executionFinished;
		}
		#endregion


		/// <summary>
		/// Makes every progressive action run under ProgressiveActionManager instead of the plain
		/// finite manager.
		/// </summary>
		protected override IFiniteActionManager instantiateActionManager(IFlowBuilder flowBuilder)
		{
			return new ProgressiveActionManager(flowBuilder, this);
		}
	}
}

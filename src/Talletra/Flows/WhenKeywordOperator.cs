/*
 * Serves as the root and context of a flow. It collects the events to listen for, an optional
 * observable predicate, delegate conditions, an optional first-time-since operator, and the output
 * actions. Each added event is subscribed to this object. On an event, ProcessEvent checks, in
 * order, that flow execution is enabled, the predicate, each delegate and the first-time operator.
 * It then logs and runs the output actions with a new execution controller. Because it returns
 * itself as context, the operators in the chain all write back to it.
 */
using Talletra.Extend;
using Talletra.Logging;
using System;
using System.Collections.Generic;

namespace Talletra.Flows
{
	public class WhenKeywordOperator<TSubject>: IAcceptOutputFiniteActionManager, IExposeFlowBuilder, IEventObserver, IFlowBaseKeyword, IFluentInterface, IExpectEventFor<IWhenKeyword<TSubject>, TSubject>, IExpectEventBase<IWhenKeyword<TSubject>, TSubject>, IExposeSubject<TSubject>, IExposeContext<IWhenKeyword<TSubject>>, IWhenKeyword<TSubject>, IEventBuilderKeyword<TSubject>
		where TSubject : IFlowSubject
	{
		private IFlowBuilder       _flowBuilder;
		private TSubject           _subject;
		private bool               _hasReceivedAtLeastOneEvent;
		private IObservable<bool>  _predicate;
		/// <summary>
		/// Delegates from "And(Func&lt;bool&gt;)". They are kept in the order added and checked in
		/// that order.
		/// </summary>
		private List<Func<bool>>   _delegatePredicates = new List<Func<bool>>();
		private string             _flowName;
		private OutputActionsExecutor _outputActionsExecutor;
		/// <summary>
		/// Optional gate from a first-time-since step. It is consulted only after every other
		/// condition has passed.
		/// </summary>
		private IForTheFirstTimeSinceOperator_ForBaseOperator _forTheFirstTimeSinceOperator;

		public WhenKeywordOperator(IFlowBuilder flowBuilder, TSubject subject)
		{
			_flowBuilder     = flowBuilder;
			_subject         = subject;
			// The flow name is fixed at construction. It labels the log line and the execution
			// controller.
			_flowName        = flowBuilder.GetNextFlowName();
			_outputActionsExecutor = new OutputActionsExecutor(flowBuilder);
		}


		void IAcceptOutputFiniteActionManager.AddOutputFiniteAction(IFiniteAction finiteAction)
		{
			// Actions must come after at least one event in the chain, otherwise this throws.
			if (!_hasReceivedAtLeastOneEvent) {
				throw new Exception("An action was provided on the When keyword, but no event (SetEvent() hasn't been called).");
			}
			_outputActionsExecutor.AddOutputAction(finiteAction);
		}

		IFlowBuilder IExposeFlowBuilder.GetFlowBuilder()
		{
			return _flowBuilder;
		}


		void IEventObserver.ProcessEvent(IEvent eventWhichOccured)
		{
            // A disabled flow-execution setting stops processing before any condition is
            // evaluated.
            if( !_flowBuilder.Config.FlowExecution.EnabledWithAncestors )
            {
                return;
            }
			if (_predicate != null) {
				IObservableManager<bool> observable = _predicate.GetObservableManager();
				// A predicate with no value yet counts as false. For example, an IsOperator whose
				// inner predicate has not emitted blocks the flow.
				if (!observable.HasValue() || !observable.GetValue()) {
					return;
				}
			}
			foreach (Func<bool> delegatePredicate in _delegatePredicates) {
				// Stops at the first false, so later delegates are not called for this event.
				if (!delegatePredicate()) {
					return;
				}
			}
			if (_forTheFirstTimeSinceOperator != null) {
				// Called last, so RegisterBaseOperatorExecution is reached only by events that
				// passed every other check.
				if (!_forTheFirstTimeSinceOperator.RegisterBaseOperatorExecution()) {
					return;
				}
			}

			ILogger logger = _flowBuilder.Config.Logger;

			if (_flowBuilder.Config.FlowTriggersLog.EnabledWithAncestors) { 
				// A null or empty flow name skips the log line.
				if (!string.IsNullOrEmpty(_flowName)) {
					// The message text is built inside the delegate passed to Info. An example
					// result is "<event> and <predicate> =(triggers)=> <flow name>".
					logger.Info(() => {
						string eventMergedWithOtherInfo = eventWhichOccured.GetName();
						if (_predicate != null) {
							eventMergedWithOtherInfo += " and " + _predicate.GetName();
						}
						if (_forTheFirstTimeSinceOperator != null) {
							eventMergedWithOtherInfo += " " + _forTheFirstTimeSinceOperator.GetName();
						}
						return string.Format("{0} =(triggers)=> {1}", eventMergedWithOtherInfo, _flowName);
					});
				}
			}

			// A new controller is made for each trigger, so every firing gets its own execution.
			FlowBaseExecutionController flowBaseExecutionController = new FlowBaseExecutionController(_flowBuilder, _flowName);
			_outputActionsExecutor.Trigger(flowBaseExecutionController);
		}


		#region IExpectEventFor

		void IExpectEventBase<IWhenKeyword<TSubject>, TSubject>.AddEvent(IEvent anEvent)
		{
			_hasReceivedAtLeastOneEvent = true;
			// Several events, for example ones added through Or, all subscribe this same keyword,
			// and any of them triggers the flow.
			anEvent.Subscribe(this);
		}
		TSubject IExposeSubject<TSubject>.GetSubject()
		{
			return _subject;
		}

        IWhenKeyword<TSubject> IExposeContext<IWhenKeyword<TSubject>>.GetContext()
		{
			return this;
		}

		void IEventBuilderKeyword<TSubject>.SetPredicate(IObservable<bool> predicate)
		{
			// Only one predicate is kept, and a later call replaces the earlier one.
			_predicate = predicate;
		}

		void IEventBuilderKeyword<TSubject>.AddDelegatePredicate(Func<bool> delegatePredicate)
		{
			// Delegates accumulate, and every one must pass for the flow to fire.
			_delegatePredicates.Add(delegatePredicate);
		}

		void IFlowBaseKeyword.SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator)
		{
			_forTheFirstTimeSinceOperator = forTheFirstTimeSinceOperator;
		}

		string IFlowBaseKeyword.GetFlowName()
		{
			return _flowName;
		}

		#endregion
	}
}

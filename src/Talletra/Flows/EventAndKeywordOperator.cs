/*
 * Holds the link between an event already in a flow and the subject of the predicate written after
 * "And". Its context is the keyword of the underlying event. When a predicate operator such as
 * IsOperator attaches itself through SetPredicateBaseOperator, that operator is handed to the
 * keyword as the flow's boolean predicate.
 */
using Talletra.Extend;
using Talletra.Logging;
using System;


namespace Talletra.Flows
{
	public class EventAndKeywordOperator<TWhenKeyword, TWhenKeywordSubject, TPreviousAttributeSubject, TAndPredicateSubject> : IExposeContext<TWhenKeyword>, IFluentInterface, IExpectPredicateBaseOperator<TWhenKeyword, TAndPredicateSubject>, IExposeSubject<TAndPredicateSubject>
		where TWhenKeyword             : IEventBuilderKeyword<TWhenKeywordSubject>
		where TWhenKeywordSubject      : IFlowSubject
		where TPreviousAttributeSubject : IFlowSubject
		where TAndPredicateSubject     : IFlowSubject
	{
		/// <summary>
		/// The event this "And" follows. Both the context and the predicate target are reached
		/// through it.
		/// </summary>
		private ISubjectEventInFlow<TWhenKeyword, TPreviousAttributeSubject> _subjectEventInFlow;
		/// <summary>
		/// Subject that the next predicate operator reads through GetSubject.
		/// </summary>
		private TAndPredicateSubject               _newPredicateSubject;


		public EventAndKeywordOperator(
				ISubjectEventInFlow<TWhenKeyword, TPreviousAttributeSubject> subjectEventInFlow,
				TAndPredicateSubject newPredicateSubject)
		{
			_subjectEventInFlow  = subjectEventInFlow;
			_newPredicateSubject = newPredicateSubject;
		}

		void IExpectPredicateBaseOperator<TWhenKeyword, TAndPredicateSubject>.SetPredicateBaseOperator(IPredicateBaseOperator isOperator)
		{
			// IsOperator implements IObservable<bool>, so the cast yields the operator itself.
			// WhenKeywordOperator keeps only the last predicate set, so a later "And" replaces an
			// earlier one.
			_subjectEventInFlow.GetContext().SetPredicate(isOperator as IObservable<bool>);
		}

		TAndPredicateSubject IExposeSubject<TAndPredicateSubject>.GetSubject()
		{
			return _newPredicateSubject;
		}

		TWhenKeyword IExposeContext<TWhenKeyword>.GetContext()
		{
			return _subjectEventInFlow.GetContext();
		}
	}
}

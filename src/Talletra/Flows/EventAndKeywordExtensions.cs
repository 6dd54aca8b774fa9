/*
 * Adds the fluent "And" step after an event in a flow, in one set of overloads for When keywords
 * and one for event-action keywords. The overloads with no argument or with a new subject start a
 * predicate clause. They wrap the event in an EventAndKeywordOperator, which later passes the
 * predicate operator to the keyword. The Func<bool> overloads skip that wrapper: they register the
 * delegate on the keyword and return the same event, so the chain goes on at once.
 */
using System;


namespace Talletra.Flows
{
	public static class EventAndKeywordExtensions
	{
		/// <summary>
		/// Keeps the event's current subject as the subject of the predicate that follows.
		/// </summary>
		public static IExpectPredicateBaseOperator<IWhenKeyword<TWhenKeywordSubject>, TKeywordAttributeSubject> And<TWhenKeywordSubject, TKeywordAttributeSubject>(
					this ISubjectEventInFlow<IWhenKeyword<TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow)
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
		{
			return new EventAndKeywordOperator<IWhenKeyword<TWhenKeywordSubject>, TWhenKeywordSubject, TKeywordAttributeSubject, TKeywordAttributeSubject>(
					subjectEventInFlow,
					subjectEventInFlow.GetSubject());
		}

		/// <summary>
		/// Switches the predicate to a different subject than the one the event was declared on,
		/// such as checking another object's state when this event fires.
		/// </summary>
		public static IExpectPredicateBaseOperator<IWhenKeyword<TWhenKeywordSubject>, TNewPredicateSubject> And<TWhenKeywordSubject, TKeywordAttributeSubject, TNewPredicateSubject>(
				this ISubjectEventInFlow<IWhenKeyword<TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow,
				TNewPredicateSubject newPredicateSubject)
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
				where TNewPredicateSubject     : IFlowSubject
		{
			return new EventAndKeywordOperator<IWhenKeyword<TWhenKeywordSubject>, TWhenKeywordSubject, TKeywordAttributeSubject, TNewPredicateSubject>(
					subjectEventInFlow,
					newPredicateSubject);
		}

		/// <summary>
		/// Adds a plain delegate condition. No operator object is built, so nothing else is needed
		/// before the next step.
		/// </summary>
		public static ISubjectEventInFlow<IWhenKeyword<TWhenKeywordSubject>, TKeywordAttributeSubject> And<TWhenKeywordSubject, TKeywordAttributeSubject>(
					this ISubjectEventInFlow<IWhenKeyword<TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow,
					Func<bool> delegatePredicate)
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
		{
			// The delegate is stored on the keyword, not on this link. Every stored delegate must
			// return true for the flow to fire.
			subjectEventInFlow.GetContext().AddDelegatePredicate(delegatePredicate);
			return subjectEventInFlow;
		}


		/// <summary>
		/// Same as the When form above, for events that hang off an event-action keyword whose
		/// context type is TContext.
		/// </summary>
		public static IExpectPredicateBaseOperator<IEventActionKeyword<TContext, TWhenKeywordSubject>, TKeywordAttributeSubject> And<TContext, TWhenKeywordSubject, TKeywordAttributeSubject>(
					this ISubjectEventInFlow<IEventActionKeyword<TContext, TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow)
				where TContext                 : IFlowBaseKeyword
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
		{
			return new EventAndKeywordOperator<IEventActionKeyword<TContext, TWhenKeywordSubject>, TWhenKeywordSubject, TKeywordAttributeSubject, TKeywordAttributeSubject>(
					subjectEventInFlow,
					subjectEventInFlow.GetSubject());
		}

		/// <summary>
		/// Event-action form of the subject-switching overload.
		/// </summary>
		public static IExpectPredicateBaseOperator<IEventActionKeyword<TContext, TWhenKeywordSubject>, TNewPredicateSubject> And<TContext, TWhenKeywordSubject, TKeywordAttributeSubject, TNewPredicateSubject>(
				this ISubjectEventInFlow<IEventActionKeyword<TContext, TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow,
				TNewPredicateSubject newPredicateSubject)
				where TContext                 : IFlowBaseKeyword
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
				where TNewPredicateSubject     : IFlowSubject
		{
			return new EventAndKeywordOperator<IEventActionKeyword<TContext, TWhenKeywordSubject>, TWhenKeywordSubject, TKeywordAttributeSubject, TNewPredicateSubject>(
					subjectEventInFlow,
					newPredicateSubject);
		}

		/// <summary>
		/// Event-action form of the delegate overload. It stores the delegate on the same keyword
		/// context and returns the event unchanged.
		/// </summary>
		public static ISubjectEventInFlow<IEventActionKeyword<TContext, TWhenKeywordSubject>, TKeywordAttributeSubject> And<TContext, TWhenKeywordSubject, TKeywordAttributeSubject>(
					this ISubjectEventInFlow<IEventActionKeyword<TContext, TWhenKeywordSubject>, TKeywordAttributeSubject> subjectEventInFlow,
					Func<bool> delegatePredicate)
				where TContext                 : IFlowBaseKeyword
				where TWhenKeywordSubject      : IFlowSubject
				where TKeywordAttributeSubject : IFlowSubject
		{
			subjectEventInFlow.GetContext().AddDelegatePredicate(delegatePredicate);
			return subjectEventInFlow;
		}
	}
}

/*
 * Entry points that start a flow. Each builds a WhenKeywordOperator, which takes the builder's
 * next flow name. Inputs that are not already subjects, such as observables and events, are first
 * wrapped in subject adapters. The observable overloads return a keyword that still awaits an
 * event. The event overloads also register the event, returning an event in the flow that is ready
 * for And, Or or actions.
 */
using Talletra.Extend;
using Talletra.Flows.Extend;
using System;

namespace Talletra.Flows
{
	public static class WhenKeywordExtensions
	{
		public static IExpectEventFor<IWhenKeyword<TSubject>, TSubject> When<TSubject>(
				this IFlowBuilder flow,
				TSubject subject)
				where TSubject : IFlowSubject
		{
			return new WhenKeywordOperator<TSubject>(flow, subject);
		}
		/// <summary>
		/// Any base observable is wrapped so it can serve as the flow's subject.
		/// </summary>
		public static IExpectEventFor<IWhenKeyword<IBaseObservableSubject>, IBaseObservableSubject> When(
				this IFlowBuilder flow,
				IBaseObservable   observable)
		{
			return new WhenKeywordOperator<IBaseObservableSubject>(flow, new BaseObservableWrapperSubject(observable));
		}
		/// <summary>
		/// Int and float observables become value-variable subjects through
		/// ObservableWrapperSubject.
		/// </summary>
		public static IExpectEventFor<IWhenKeyword<IValueVariable<int>>, IValueVariable<int>> When(
				this IFlowBuilder flow,
				IObservable<int>  observable)
		{
			return new WhenKeywordOperator<IValueVariable<int>>(flow, new ObservableWrapperSubject<int>(observable));
		}
		public static IExpectEventFor<IWhenKeyword<IValueVariable<float>>, IValueVariable<float>> When(
				this IFlowBuilder flow,
				IObservable<float>  observable)
		{
			return new WhenKeywordOperator<IValueVariable<float>>(flow, new ObservableWrapperSubject<float>(observable));
		}
		public static IExpectEventFor<IWhenKeyword<IValueVariable<int>>, IValueVariable<int>> When(
				this IFlowBuilder flow,
				IntObservable  observable)
		{
			return new WhenKeywordOperator<IValueVariable<int>>(flow, new ObservableWrapperSubject<int>(observable));
		}

		public static ISubjectEventInFlow<IWhenKeyword<IFlowSubject>, IFlowSubject> When(this IFlowBuilder flow, IEvent         simpleEvent)
		{
			IFlowSubject subject = new SimpleEventSubject(simpleEvent);
			// The event serves both as the subject, through SimpleEventSubject, and as the event
			// the keyword listens for.
			return flow.When(subject).CreateEventInFlow(simpleEvent);
		}

		public static ISubjectEventInFlow<IWhenKeyword<IFlowSubject>, IFlowSubject> When(this IFlowBuilder flow, SimpleEvent simpleEvent)
		{
			// The cast picks the IEvent overload. Without it, overload resolution would choose
			// this same method and recurse forever.
			return flow.When((IEvent)simpleEvent);
		}
	}
}

using System;
using Talletra.Flows.Extend;

namespace Talletra.Flows
{
    /// <summary>
    /// Short forms of the DSL: Do(action), Execute(), When(..).WaitFor(n), WaitUntil(subject or
    /// event) and And(subject) after an action.
    /// </summary>
    public static class FlowShortcutExtensions
    {
        /// <summary>
        /// Registers the action as Do().Execute(action) and continues as .Then().Do(), so the
        /// action counts even when nothing follows.
        /// </summary>
        public static IExpectFiniteActionFor<IExpectDoKeyword<TSubject>, TSubject> Do<TContext, TSubject>(this ISubjectKeywordAttributeInFlow<TContext, TSubject> subjectAttribute, Action action)
            where TContext : IFlowBaseKeyword, IAcceptOutputFiniteActionManager
            where TSubject : IFlowSubject
        {
            var expector = new DoOperatorOnFiniteAction<TContext, TSubject>(subjectAttribute.GetContext(), subjectAttribute.GetSubject());
            return expector.Execute(action).Then().Do();
        }

        public static IExpectFiniteActionFor<IExpectDoKeyword<TSubject>, TSubject> Do<TSubject>(this IExpectDoKeyword<TSubject> thenKeyword, Action action)
            where TSubject : IFlowSubject
        {
            return thenKeyword.Do().Execute(action).Then().Do();
        }

        /// <summary>
        /// An action that does nothing: ends a chain built with Do(action).
        /// </summary>
        public static IDelegateActionFor<TContext, TSubject> Execute<TContext, TSubject>(this IExpectFiniteActionFor<TContext, TSubject> actionExpect)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            return actionExpect.Execute(() => { });
        }

        /// <summary>
        /// When(event).WaitFor(n) is When(event).Do().WaitFor(n).
        /// </summary>
        public static ITimeUnitConnector<IWaitForAction<IWhenKeyword<TWhenKeywordSubject>, TWhenKeywordSubject>> WaitFor<TWhenKeywordSubject, TLastSubject>(
            this ISubjectKeywordAttributeInFlow<IWhenKeyword<TWhenKeywordSubject>, TLastSubject> subjectEvent, float timeToWaitWithoutUnit)
            where TWhenKeywordSubject : IFlowSubject
            where TLastSubject : IFlowSubject
        {
            return subjectEvent.Do().WaitFor(timeToWaitWithoutUnit);
        }

        /// <summary>
        /// Waits for an event of another subject: WaitUntil(subject).SomeEvent().
        /// </summary>
        public static IExpectEventFor<IEventActionKeyword<TContext, TNewSubject>, TNewSubject> WaitUntil<TContext, TSubject, TNewSubject>(
            this IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector, TNewSubject subject)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
            where TNewSubject : IFlowSubject
        {
            return new EventActionKeyword<TContext, TNewSubject>(finiteActionExpector.GetContext(), subject);
        }

        /// <summary>
        /// Waits for the next occurrence of an event.
        /// </summary>
        public static ISubjectEventInFlow<IEventActionKeyword<TContext, IFlowSubject>, IFlowSubject> WaitUntil<TContext, TSubject>(
            this IExpectFiniteActionFor<TContext, TSubject> finiteActionExpector, IEvent anEvent)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            IExpectEventFor<IEventActionKeyword<TContext, IFlowSubject>, IFlowSubject> keyword =
                new EventActionKeyword<TContext, IFlowSubject>(finiteActionExpector.GetContext(), new SimpleEventSubject(anEvent));
            return keyword.CreateEventInFlow(anEvent);
        }

        /// <summary>
        /// Another action, about another subject, that runs together with previousAction.
        /// </summary>
        public static IExpectDoKeyword<TNewSubject> And<TContext, TSubject, TNewSubject>(this IFiniteActionFor<TContext, TSubject> previousAction, TNewSubject subject)
            where TContext : IFlowBaseKeyword, IAcceptOutputFiniteActionManager
            where TSubject : IFlowSubject
            where TNewSubject : IFlowSubject
        {
            return new ThenAndKeywordOperator<TNewSubject>(previousAction.GetContext().GetFlowBuilder(), subject, previousAction.GetContext());
        }
    }
}

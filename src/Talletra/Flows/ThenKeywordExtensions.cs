/*
 * Then starts a follow-up step after a finite action, either directly or through an event-action
 * keyword. And hands later actions to the original context, but Then uses the action manager that
 * the previous action returns for the flow builder, so the next Do attaches there.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
    public static class ThenKeywordExtensions
    {
        public static IExpectDoKeyword<TSubject> Then<TContext, TSubject>(this IFiniteActionFor<TContext, TSubject> previousAction)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            return new ThenAndKeywordOperator<TSubject>(previousAction.GetContext().GetFlowBuilder(), previousAction.GetSubject(), previousAction.GetActionManager(previousAction.GetContext().GetFlowBuilder())); 
        }

        public static IExpectDoKeyword<TSubject> Then<TContext, TSubject>(this ISubjectKeywordAttributeInFlow<IEventActionKeyword<TContext, TSubject>, TSubject> subjectEventForAction)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            // The keyword reached through the event step supplies the flow builder, the subject
            // and the action manager.
            var keyword = subjectEventForAction.GetContext();
            return new ThenAndKeywordOperator<TSubject>(keyword.GetContext().GetFlowBuilder(), keyword.GetSubject(), keyword.GetActionManager(keyword.GetContext().GetFlowBuilder()));
        }

    }

}

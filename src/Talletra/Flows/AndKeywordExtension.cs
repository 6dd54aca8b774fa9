/*
 * And continues a flow after a finite action with a ThenAndKeywordOperator that keeps that
 * action's subject and passes any later actions to the same context as that action.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
    public static class AndKeywordExtension
    {
        public static IExpectDoKeyword<TSubject> And<TContext, TSubject>(this IFiniteActionFor<TContext, TSubject> previousAction)
            where TContext : IFlowBaseKeyword, IAcceptOutputFiniteActionManager
            where TSubject : IFlowSubject
        {
            return new ThenAndKeywordOperator<TSubject>(previousAction.GetContext().GetFlowBuilder(), previousAction.GetSubject(), previousAction.GetContext());            
        }

    }

}

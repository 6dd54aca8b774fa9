/*
 * Execute ends an action step by wrapping a plain Action delegate in a DelegateActionFor, together
 * with the step that expects it.
 */
using System;

namespace Talletra.Flows
{
    public static class ExecuteKeywordExtension
    {
        public static IDelegateActionFor<TContext, TSubject> Execute<TContext, TSubject>(this IExpectFiniteActionFor<TContext, TSubject> actionExpect, Action directDelegateAction)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            return new DelegateActionFor<TContext, TSubject>(actionExpect, directDelegateAction);
        }
    }

}

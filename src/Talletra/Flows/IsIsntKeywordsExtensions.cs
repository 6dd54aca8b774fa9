/*
 * Is and Isnt both build an IsOperator for the waiting predicate step and its subject; they differ
 * only in the third constructor argument, which is false for Is and true for Isnt.
 */
namespace Talletra.Flows
{
    public static class IsIsntKeywordsExtensions
    {
        public static IExpectPredicateFor<TContext, TSubject> Is<TContext, TSubject>(this IExpectPredicateBaseOperator<TContext, TSubject> expectIsIsNot)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            return new IsOperator<TContext, TSubject>(expectIsIsNot, expectIsIsNot.GetSubject(), false);
        }

        public static IExpectPredicateFor<TContext, TSubject> Isnt<TContext, TSubject>(this IExpectPredicateBaseOperator<TContext, TSubject> expectIsIsNot)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
        {
            return new IsOperator<TContext, TSubject>(expectIsIsNot, expectIsIsNot.GetSubject(), true);
        }

    }

}

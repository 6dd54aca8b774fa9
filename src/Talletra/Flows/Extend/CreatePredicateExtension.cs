/*
 * CreatePredicate starts a standalone predicate for a subject and returns an
 * ObservablePredicateBuilder that waits for an is/isn't operator to be set.
 */
namespace Talletra.Flows.Extend
{
    public static class CreatePredicateExtension
    {
        public static IExpectPredicateBaseOperator<ICreatePredicateKeyword, TPredicateSubject> CreatePredicate<TPredicateSubject>(this IFlowBuilder flowBuilder, TPredicateSubject subPreciateSubject)
            where TPredicateSubject : IFlowSubject
        {
            return new ObservablePredicateBuilder<TPredicateSubject>(flowBuilder, subPreciateSubject);
        }
    }



}

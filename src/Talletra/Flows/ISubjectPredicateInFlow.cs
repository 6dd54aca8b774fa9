namespace Talletra.Flows
{
    /// <summary>
    /// Subject keyword attribute that is also an IPredicate; adds no members.
    /// </summary>
    public interface ISubjectPredicateInFlow<TContext, TSubject> : ISubjectKeywordAttributeInFlow<TContext, TSubject>, IPredicate
        where TSubject : IFlowSubject
    {
    }
}

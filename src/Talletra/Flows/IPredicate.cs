namespace Talletra.Flows
{
    /// <summary>
    /// Predicate interface with no members beyond those of IPredicateBase.
    /// </summary>
    public interface IPredicate : IPredicateBase
    {
    }
}

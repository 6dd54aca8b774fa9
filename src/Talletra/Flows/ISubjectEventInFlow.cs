namespace Talletra.Flows
{
    /// <summary>
    /// Subject keyword attribute with no members beyond its base interface.
    /// </summary>
    public interface ISubjectEventInFlow<TContext, TSubject> : ISubjectKeywordAttributeInFlow<TContext, TSubject>
        where TSubject : IFlowSubject
    {
    }
}

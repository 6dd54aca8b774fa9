namespace Talletra.Flows
{
    /// <summary>
    /// A step waiting for the event that re-arms a "for the first time since" gate.
    /// </summary>
    public interface IExpectPastEventFor<TContext, TSubject> : IExpectEventBase<TContext, TSubject>
        where TSubject : IFlowSubject
    {
    }
}

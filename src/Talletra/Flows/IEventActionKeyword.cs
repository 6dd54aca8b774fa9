namespace Talletra.Flows
{
    /// <summary>
    /// An action that waits for an event (WaitUntil(subject).Event()), with optional conditions.
    /// </summary>
    public interface IEventActionKeyword<TContext, TSubject> : IFiniteActionFor<TContext, TSubject>, IEventBuilderKeyword<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

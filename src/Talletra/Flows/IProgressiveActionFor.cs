namespace Talletra.Flows
{
    /// <summary>
    /// Finite action that is also an IProgressiveAction; adds no members.
    /// </summary>
    public interface IProgressiveActionFor<TContext, TSubject> : IFiniteActionFor<TContext, TSubject>, IProgressiveAction
        where TSubject : IFlowSubject
    {
    }
}

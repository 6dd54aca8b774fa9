namespace Talletra.Flows
{
    /// <summary>
    /// Interface DelegateActionFor implements; adds nothing to IFiniteActionFor's members.
    /// </summary>
    public interface IDelegateActionFor<TContext, TSubject> : IFiniteActionFor<TContext, TSubject>
        where TSubject : IFlowSubject
    {
    }
}

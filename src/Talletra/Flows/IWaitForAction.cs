namespace Talletra.Flows
{
    /// <summary>
    /// Progressive action that also takes a time-unit multiplier; adds no members.
    /// </summary>
    public interface IWaitForAction<TContext, TSubject> : IProgressiveActionFor<TContext, TSubject>, IExpectTimeUnitMultiplier
        where TSubject : IFlowSubject
    {
    }
}

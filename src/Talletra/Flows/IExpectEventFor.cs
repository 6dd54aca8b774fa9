namespace Talletra.Flows
{
    /// <summary>
    /// A step waiting for the event that triggers (When) or ends (WaitUntil) something.
    /// </summary>
    public interface IExpectEventFor<TContext, TSubject> : IExpectEventBase<TContext, TSubject>
        where TSubject : IFlowSubject
    {
    }
}

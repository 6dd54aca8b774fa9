using System;

namespace Talletra.Flows
{
    public interface IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject> : IProgressiveActionFor<TContext, TSubject>
        where TSubject : IFlowSubject
    {
        /// <summary>
        /// Ends the wait after timeout seconds even if the delegate is still false, calling
        /// timeoutCallback.
        /// </summary>
        IWaitUntilWaitUntilDelegateTrueAction<TContext, TSubject> WithTimeOut(float timeout, Action timeoutCallback);
    }
}

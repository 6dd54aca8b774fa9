/*
 * Fluent step that exposes its context and accepts the finite action built for a subject, through
 * a setter hidden from editor completion.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IAcceptFiniteActionFor<TContext, TSubject> : IExposeContext<TContext>
        where TContext : IFlowBaseKeyword
        where TSubject : IFlowSubject 
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetFiniteAction(IFiniteActionFor<TContext, TSubject> finiteAction);
    }
}

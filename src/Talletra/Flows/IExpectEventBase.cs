/*
 * Fluent step that exposes its subject and context and collects events added to it through a
 * hidden method.
 */
using Talletra.Extend;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExpectEventBase<TContext, TSubject> :
        IFluentInterface,
        IExposeSubject<TSubject>,
        IExposeContext<TContext>
        where TSubject : IFlowSubject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void AddEvent(IEvent anEvent);
    }
}

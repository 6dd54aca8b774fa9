/*
 * Fluent accessor that returns the context object of the current step.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExposeContext<TContext>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        TContext GetContext();   
    }
}

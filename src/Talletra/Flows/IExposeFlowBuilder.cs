/*
 * Returns the flow builder that a fluent step belongs to.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExposeFlowBuilder
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        IFlowBuilder GetFlowBuilder();   
    }
}

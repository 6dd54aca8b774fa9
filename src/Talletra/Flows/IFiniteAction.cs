/*
 * Named action that produces a manager for itself from a given flow builder.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IFiniteAction : INamedObject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        IFiniteActionManager GetActionManager(IFlowBuilder flowBuilder);
    }
}

/*
 * Flow builder step that accepts finite actions added as its output.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IAcceptOutputFiniteActionManager : IExposeFlowBuilder
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void AddOutputFiniteAction(IFiniteAction finiteAction);
    }
}

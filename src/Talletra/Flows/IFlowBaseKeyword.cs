/*
 * Base for flow keywords: it exposes the flow builder, reports the flow name and can be linked to
 * a first-time-since operator.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IFlowBaseKeyword : IExposeFlowBuilder
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetForTheFirstTimeSinceOperator(IForTheFirstTimeSinceOperator_ForBaseOperator forTheFirstTimeSinceOperator);

		string GetFlowName();
    }
}

/*
 * Conditional keyword that combines predicate operators through a hidden method and carries output
 * actions.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IIFKeyword : IFlowBaseKeyword, IAcceptOutputFiniteActionManager
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void AddAndIsOperator(IPredicateBaseOperator isOperator);
    }
}

/*
 * Observable boolean operator that reports whether it has received the predicate it expects.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IPredicateBaseOperator : IObservable<bool>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool HasReceivedExpectedPredicate();
    }
}

/*
 * Flow keyword that is itself an observable boolean predicate and can be given a name.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface ICreatePredicateKeyword : IFlowBaseKeyword, IObservable<bool>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetName(string name);
    }
}

/*
 * Fluent step that is both a predicate base and an observable boolean, and takes its underlying
 * observable predicate through a hidden setter.
 */
using Talletra.Extend;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExpectPredicateFor<TContext, TSubject> : IFluentInterface, IExposeSubject<TSubject>, IExposeContext<TContext>, IPredicateBase, IObservable<bool>
        where TSubject : IFlowSubject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetPredicate(IObservable<bool> predicate);
    }
}

/*
 * Flow keyword that builds an event for a subject, either from an observable predicate or from
 * delegate predicates added one at a time.
 */
using System;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IEventBuilderKeyword<TSubject> : IFlowBaseKeyword, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetPredicate(IObservable<bool> predicate);

        void AddDelegatePredicate(Func<bool> delegatePredicate);
    }
}

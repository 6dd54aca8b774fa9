/*
 * Fluent step that exposes its subject and context and takes a predicate base operator through a
 * setter hidden from editor completion.
 */
using Talletra.Extend;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExpectPredicateBaseOperator<TContext, TSubject> : 
        IFluentInterface,
        IExposeSubject<TSubject>,
        IExposeContext<TContext>
        where TSubject : IFlowSubject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetPredicateBaseOperator(IPredicateBaseOperator isOperator);
    }
}

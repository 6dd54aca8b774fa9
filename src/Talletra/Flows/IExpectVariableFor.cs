/*
 * Fluent interface exposing a subject through IExposeSubject; adds no members.
 */
using Talletra.Extend;

namespace Talletra.Flows
{
    public interface IExpectVariableFor<TSubject> : IFluentInterface, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

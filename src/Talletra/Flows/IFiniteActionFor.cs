using Talletra.Extend;

namespace Talletra.Flows
{
    /// <summary>
    /// An action of a flow, about a subject, registered on a context; Then and And continue from it.
    /// </summary>
    public interface IFiniteActionFor<TContext, TSubject> : IFiniteAction, IFluentInterface, IExposeContext<TContext>, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

using Talletra.Extend;

namespace Talletra.Flows
{
    /// <summary>
    /// The step after Do, expecting the action (Execute, Move, WaitFor...).
    /// </summary>
    public interface IExpectFiniteActionFor<TContext, TSubject> : IFluentInterface, IExposeContext<TContext>, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

using Talletra.Extend;

namespace Talletra.Flows
{
    /// <summary>
    /// The step after Then or And, expecting Do.
    /// </summary>
    public interface IExpectDoKeyword<TSubject> : IFluentInterface, IFlowBaseKeyword, IAcceptOutputFiniteActionManager, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

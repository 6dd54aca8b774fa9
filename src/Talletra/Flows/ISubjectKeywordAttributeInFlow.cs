using Talletra.Extend;

namespace Talletra.Flows
{
    /// <summary>
    /// An event or predicate about a subject, attached to a flow keyword (the context).
    /// </summary>
    public interface ISubjectKeywordAttributeInFlow<TContext, TSubject> : IFluentInterface, IExposeContext<TContext>, IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
    }
}

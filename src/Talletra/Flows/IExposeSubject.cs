/*
 * Returns the subject a fluent step applies to; the subject type is constrained to flow subjects.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExposeSubject<TSubject>
        where TSubject : IFlowSubject
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        TSubject GetSubject();   
    }
}

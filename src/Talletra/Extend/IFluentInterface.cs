/*
 * Base for fluent builder interfaces that hides object members such as GetType from editor
 * completion.
 */
using System.ComponentModel;

namespace Talletra.Extend
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IFluentInterface
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        System.Type GetType();
    }
}

/*
 * Returns the exposed object of the given type.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExposeObject<TExposed>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        TExposed GetExposedObject();   
    }
}

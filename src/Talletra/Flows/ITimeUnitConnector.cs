/*
 * Fluent connector that exposes an object and accepts a time unit multiplier through a hidden
 * setter.
 */
using Talletra.Extend;
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface ITimeUnitConnector<TExposed> :
        IFluentInterface,
        IExposeObject<TExposed>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetTimeUnitMultiplier(float multiplier);
    }

}

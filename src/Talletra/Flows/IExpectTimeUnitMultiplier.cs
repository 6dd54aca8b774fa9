/*
 * Receives a time unit multiplier through a setter hidden from editor completion.
 */
using System.ComponentModel;

namespace Talletra.Flows
{
    public interface IExpectTimeUnitMultiplier
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetTimeUnitMultiplier(float multiplier);
    }
}

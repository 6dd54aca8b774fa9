/*
 * Flow subject that wraps a game object and exposes its position, velocity, bounds and speed as
 * flow variables.
 */
using UnityEngine;

namespace Talletra.Flows
{
    public interface IGameObjectSubject : IFlowSubject, ISubjectWithSpeed
    {
        IVector3Variable Position();
        IVector3Variable Velocity();
        IValueVariable<Bounds> Bounds();

        GameObject GameObject { get; }
    }
}

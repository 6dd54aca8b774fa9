/*
 * Observable Vector3 flow variable whose X, Y and Z components are also available as separate
 * float variables.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IVector3Variable : IFlowSubject, IObservable<Vector3>, IValueVariable<Vector3>
    {
        IValueVariable<float> X();
        IValueVariable<float> Y();
        IValueVariable<float> Z();
    }
}

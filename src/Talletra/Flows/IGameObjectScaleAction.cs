/*
 * Fluent progressive action that scales a game object subject to a fixed or computed scale, over a
 * duration or at a rate, with optional easing in and out.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IGameObjectScaleAction<TContext, TGameObjectSubject> : IProgressiveActionFor<TContext, TGameObjectSubject> 
        where TContext : IFlowBaseKeyword 
        where TGameObjectSubject : IGameObjectSubject
    {
        IGameObjectScaleAction<TContext, TGameObjectSubject> ToValue(Vector3 destinationScale);
        /// <summary>
        /// Takes the target scale as a function instead of a fixed value; the live-update flag
        /// defaults to false.
        /// </summary>
        IGameObjectScaleAction<TContext, TGameObjectSubject> ToValue(Func<Vector3> destinationScaleFunc, bool withLiveUpdate = false);
        IGameObjectScaleAction<TContext, TGameObjectSubject> WithDuration(TimeSpan movementDuration);
        /// <summary>
        /// The rate is supplied as a function, not as a fixed number.
        /// </summary>
        IGameObjectScaleAction<TContext, TGameObjectSubject> WithRate(Func<float> rateFunc);
        IGameObjectScaleAction<TContext, TGameObjectSubject> EasedIn(bool value);
        IGameObjectScaleAction<TContext, TGameObjectSubject> EasedOut(bool value);
    }
}

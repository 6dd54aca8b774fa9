/*
 * Fluent progressive action that rotates a game object subject to a fixed or computed rotation,
 * over a duration or at a rate, with optional easing in and out.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IGameObjectRotateAction<TContext, TGameObjectSubject> : IProgressiveActionFor<TContext, TGameObjectSubject> 
        where TContext : IFlowBaseKeyword 
        where TGameObjectSubject : IGameObjectSubject
    {
        IGameObjectRotateAction<TContext, TGameObjectSubject> ToRotation(Quaternion destinationRotation);
        /// <summary>
        /// Takes the target rotation as a function instead of a fixed value; the live-update flag
        /// defaults to false.
        /// </summary>
        IGameObjectRotateAction<TContext, TGameObjectSubject> ToRotation(Func<Quaternion> destinationRotationFunc, bool withLiveUpdate = false);
        IGameObjectRotateAction<TContext, TGameObjectSubject> WithDuration(TimeSpan movementDuration);
        /// <summary>
        /// The rate is supplied as a function, not as a fixed number.
        /// </summary>
        IGameObjectRotateAction<TContext, TGameObjectSubject> WithRate(Func<float> rateFunc);
        IGameObjectRotateAction<TContext, TGameObjectSubject> EasedIn(bool value);
        IGameObjectRotateAction<TContext, TGameObjectSubject> EasedOut(bool value);
    }
}

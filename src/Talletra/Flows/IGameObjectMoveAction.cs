/*
 * Fluent progressive action that moves a game object subject to a fixed or computed position, over
 * a duration or at a rate, with optional easing in and out.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IGameObjectMoveAction<TContext, TGameObjectSubject> : IProgressiveActionFor<TContext, TGameObjectSubject>
        where TContext : IFlowBaseKeyword 
        where TGameObjectSubject : IGameObjectSubject
    {
        IGameObjectMoveAction<TContext, TGameObjectSubject> ToPosition(Vector3 destinationPosition);
        /// <summary>
        /// Takes the destination as a function instead of a fixed value; the live-update flag
        /// defaults to false.
        /// </summary>
        IGameObjectMoveAction<TContext, TGameObjectSubject> ToPosition(Func<Vector3> destinationPositionFunc, bool withLiveUpdate = false);
        IGameObjectMoveAction<TContext, TGameObjectSubject> WithDuration(TimeSpan movementDuration);
        /// <summary>
        /// The rate is supplied as a function, not as a fixed number.
        /// </summary>
        IGameObjectMoveAction<TContext, TGameObjectSubject> WithRate(Func<float> rateFunc);
        IGameObjectMoveAction<TContext, TGameObjectSubject> EasedIn(bool value);
        IGameObjectMoveAction<TContext, TGameObjectSubject> EasedOut(bool value);
    }
}

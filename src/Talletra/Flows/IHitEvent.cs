/*
 * Event for a subject being hit, which can be narrowed by chaining predicates on the collision.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IHitEvent<TContext, TSubject> :
        ISubjectEventInFlow<TContext, TSubject>
        where TContext : IFlowBaseKeyword 
        where TSubject : IGameObjectSubject
    {
        IHitEvent<TContext, TSubject> And(Func<Collision, bool> collisionPredicate);
    }
}

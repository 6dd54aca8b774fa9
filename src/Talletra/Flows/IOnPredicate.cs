/*
 * Predicate on a game object subject that can be given a tolerance and further filtered by chained
 * conditions on the raycast hit.
 */
using System;
using UnityEngine;

namespace Talletra.Flows
{
    public interface IOnPredicate<TContext, TSubject> : ISubjectPredicateInFlow<TContext, TSubject>, IPredicate
        where TContext : IFlowBaseKeyword 
        where TSubject : IGameObjectSubject
    {
        IOnPredicate<TContext, TSubject> WithToleranceOf(float tolerance);
        IOnPredicate<TContext, TSubject> And(Func<RaycastHit, bool> raycastHitPredicate);
    }
}

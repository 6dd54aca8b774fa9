/*
 * Provides collision-based flow events: the event fires when the tracked subject's GameObject
 * collides with one particular other GameObject. HitEvent registers itself with the flow builder's
 * collision detector for the tracked subject's GameObject at construction. It receives enter and
 * exit callbacks as an ICollisionConsumer and reacts to only one of them, depending on a flag
 * fixed in the constructor. A matching collision must involve the target's collider and pass the
 * predicate check before fireEvent is called. The HitsEventExtension methods are the fluent entry
 * points that construct it.
 */
using System;
using Talletra.Flows.Extend;
using UnityEngine;
using PExtensions = Talletra.Extend.ProgrammingExtensions;

namespace Talletra.Flows
{
    internal class HitEvent<TContext, TTrackedSubject, THitSubject> : BaseEventInFlow<TContext, TTrackedSubject>, 
        IHitEvent<TContext, TTrackedSubject>, 
        ICollisionConsumer
        where TContext : IFlowBaseKeyword
        where THitSubject : IGameObjectSubject
        where TTrackedSubject : IGameObjectSubject
    {
        private GameObject _gameObjectToHit;
        /// <summary>
        /// Chosen once in the constructor: false reacts to collision enter, true to collision exit.
        /// </summary>
        private bool _ratherObserveCollisionExit;
        /// <summary>
        /// Null until And is called. And replaces any earlier predicate rather than combining them.
        /// </summary>
        private System.Func<Collision, bool> _collisionPredicate;
        private TTrackedSubject _subject;

        public HitEvent(
            IExpectEventBase<TContext, TTrackedSubject> eventExpector, 
            THitSubject subjectToHit,
            bool ratherObserveCollisionExit = false)
            : base(eventExpector)
        {
            _ratherObserveCollisionExit = ratherObserveCollisionExit;

            _gameObjectToHit = subjectToHit.GameObject;
            _subject = eventExpector.GetSubject();


            // Registration happens during construction, so every constructed HitEvent is handed to
            // the detector, with itself as the consumer, without a further call.
            ICollisionDetector collisionDetector = eventExpector.GetContext().GetFlowBuilder().GetCollisionDetector();
            collisionDetector.DetectCollisionsFor(eventExpector.GetSubject().GameObject, this);
        }

        void ICollisionConsumer.HandleCollisionEnter(GameObject baseObject, Collision collision)
        {
            if (!_ratherObserveCollisionExit)
            {
                checkAndFireEvent(baseObject, collision);
            }
        }

        void ICollisionConsumer.HandleCollisionExit(GameObject baseObject, Collision collision)
        {
            if (_ratherObserveCollisionExit)
            {
                checkAndFireEvent(baseObject, collision);
            }
        }

        IHitEvent<TContext, TTrackedSubject> IHitEvent<TContext, TTrackedSubject>.And(
            System.Func<Collision, bool> collisionPredicate)
        {
            _collisionPredicate = collisionPredicate;
            return this;
        }

        private void checkAndFireEvent(GameObject baseObject, Collision collision)
        {
            // Collisions are matched by collider identity against the target GameObject's
            // collider. The stored predicate goes through VerifyPredicateIfExists.
            if (collision.collider == _gameObjectToHit.collider &&
                VerifyPredicateHelperMethods.VerifyPredicateIfExists(
                    _collisionPredicate,
                    collision)
            )
            {
                fireEvent();
            }
        }

        public override string GetName()
        {
            return $"{_subject.GetName()} hits {_gameObjectToHit.name}";
        }
    }
    
    public static class HitsEventExtension
    {
        public static IHitEvent<TContext, TSubject> Hits<TContext, TSubject, THitSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, THitSubject subjectToHit)
            where TContext : IFlowBaseKeyword
            where THitSubject : IGameObjectSubject
            where TSubject : IGameObjectSubject
        {
            return new HitEvent<TContext, TSubject, THitSubject>(eventExpector, subjectToHit);
        }
        
        /// <summary>
        /// Passes true, so this event reacts when the collision with the target ends rather than
        /// when it starts.
        /// </summary>
        public static IHitEvent<TContext, TSubject> HasHit<TContext, TSubject, THitSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, THitSubject subjectToHit)
            where TContext : IFlowBaseKeyword
            where THitSubject : IGameObjectSubject
            where TSubject : IGameObjectSubject
        {
            return new HitEvent<TContext, TSubject, THitSubject>(eventExpector, subjectToHit, true);
        }
        
        public static IHitEvent<TContext, TSubject> Hit<TContext, TSubject, THitSubject>(this IExpectPastEventFor<TContext, TSubject> eventExpector, THitSubject subjectToHit)
            where TContext : IFlowBaseKeyword
            where THitSubject : IGameObjectSubject
            where TSubject : IGameObjectSubject
        {
            return new HitEvent<TContext, TSubject, THitSubject>(eventExpector, subjectToHit);
        }
        
        /// <summary>
        /// Constructed without the exit flag, so like Hit it reacts to collision enter.
        /// </summary>
        public static IHitEvent<TContext, TSubject> HasHit<TContext, TSubject, THitSubject>(this IExpectPastEventFor<TContext, TSubject> eventExpector, THitSubject subjectToHit)
            where TContext : IFlowBaseKeyword
            where THitSubject : IGameObjectSubject
            where TSubject : IGameObjectSubject
        {
            return new HitEvent<TContext, TSubject, THitSubject>(eventExpector, subjectToHit);
        }
    }
}

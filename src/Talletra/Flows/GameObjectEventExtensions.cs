/*
 * Extension methods that turn a subject's spatial state into flow events. Each one takes the flow
 * builder from the expector's context and asks it for a predicate about the expected subject. It
 * sets the polarity with Is or Isnt and the condition with Moving, In, InXZ or On. It then passes
 * the builder, the expector, that predicate and a readable name to CreatePredicateEvent and
 * returns the result. The present-tense methods extend IExpectEventFor, Stopped extends
 * IExpectPastEventFor, and Leaves is a second name for GetsOutOf.
 */
using Talletra.Extend;
using Talletra.Flows.Extend;
using UnityEngine;

namespace Talletra.Flows
{
    public static class GameObjectEventExtensions
    {
        /// <summary>
        /// Builds the event for the subject no longer moving. The predicate is Isnt().Moving() on
        /// the expected subject, and the label is the subject's name followed by " stops", e.g.
        /// "Ball stops".
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> Stops<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            // The builder fetched here is the same one the predicate argument reaches again
            // through the context, so the predicate and the event come from one builder.
            var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
            return CreatePredicateEventExtension.CreatePredicateEvent
                                (
                                    flowBuilder,
                                    eventExpector,
                                    eventExpector
                                        .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                                        .Isnt()
                                        .Moving(), 
                                    eventExpector.GetSubject().GetName() + " stops"
                                );
            
        }

        /// <summary>
        /// Past-tense counterpart of Stops for IExpectPastEventFor expectors. It passes the same
        /// not-moving predicate and the same " stops" label to CreatePredicateEvent.
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> Stopped<TContext, TSubject>(this IExpectPastEventFor<TContext, TSubject> eventExpector)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
            return CreatePredicateEventExtension.CreatePredicateEvent
                                (
                                    flowBuilder,
                                    eventExpector,
                                    eventExpector
                                        .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                                        .Isnt()
                                        .Moving(), 
                                    eventExpector.GetSubject().GetName() + " stops"
                                );
            
        }

        /// <summary>
        /// The predicate is built first and kept in a local so its own name can go into the label.
        /// For a subject named Ball, the text becomes "Ball gets " plus whatever GetName returns
        /// for the Is().In(container) predicate.
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> GetsIn<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IGameObjectSubject containerSubject)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
            var predicate = eventExpector
                .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                .Is()
                .In(containerSubject);
            return CreatePredicateEventExtension.CreatePredicateEvent
            (
                flowBuilder,
                eventExpector,
                predicate,
                $"{eventExpector.GetSubject().GetName()} gets {predicate.GetName()}"
            );
            
        }
        
        /// <summary>
        /// Negated containment, Isnt().In(container). Unlike GetsIn, the label spells out the
        /// container's name directly, e.g. "Ball gets out of Box".
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> GetsOutOf<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IGameObjectSubject containerSubject)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
            return CreatePredicateEventExtension.CreatePredicateEvent
            (
                flowBuilder,
                eventExpector,
                eventExpector
                    .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                    .Isnt()
                    .In(containerSubject),
                $"{eventExpector.GetSubject().GetName()} gets out of {containerSubject.GetName()}"
            );
            
        }
        
        /// <summary>
        /// Forwards both arguments to GetsOutOf, so it builds the same predicate and the same "gets
        /// out of" label.
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> Leaves<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IGameObjectSubject containerSubject)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            return GetsOutOf(eventExpector, containerSubject);
            
        }
        
        /// <summary>
        /// Same shape as GetsOutOf, but the negated condition is InXZ instead of In. The label
        /// reads "&lt;subject&gt; leaves area of &lt;container&gt;".
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> LeavesAreaOf<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IGameObjectSubject containerSubject)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
          var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
          return CreatePredicateEventExtension.CreatePredicateEvent
            (
                flowBuilder,
                eventExpector,
                eventExpector
                    .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                    .Isnt()
                    .InXZ(containerSubject),
                $"{eventExpector.GetSubject().GetName()} leaves area of {containerSubject.GetName()}"
            );
            
        }
        
        /// <summary>
        /// Positive surface condition Is().On(surface). Label example: "Ball gets on Table".
        /// </summary>
        public static ISubjectEventInFlow<TContext, TSubject> GetsOn<TContext, TSubject>(this IExpectEventFor<TContext, TSubject> eventExpector, IGameObjectSubject surfaceSubject)
            where TContext : IFlowBaseKeyword
            where TSubject : IGameObjectSubject
        {
            var flowBuilder = eventExpector.GetContext().GetFlowBuilder();
            return CreatePredicateEventExtension.CreatePredicateEvent
            (
                flowBuilder,
                eventExpector,
                eventExpector
                    .GetContext().GetFlowBuilder().CreatePredicate(eventExpector.GetSubject())
                    .Is()
                    .On(surfaceSubject),
                $"{eventExpector.GetSubject().GetName()} gets on {surfaceSubject.GetName()}"
            );
            
        }
        
    }
}

/*
 * Adds a "Moving" predicate for subjects that have a speed. It builds an inner predicate "Speed()
 * is Positive" and wraps it, together with the expector, in a compound predicate named "moving".
 */
using Talletra.Extend;
using Talletra.Flows.Extend;
using UnityEngine;

namespace Talletra.Flows
{
	public static class SubjectWithSpeedPredicateExtensions
	{
		public static ISubjectPredicateInFlow<TContext, TSubjectWithSpeed> Moving
				<TContext, TSubjectWithSpeed>(
				this IExpectPredicateFor<TContext, TSubjectWithSpeed> predicateExpector)
				where TSubjectWithSpeed : ISubjectWithSpeed
				where TContext: IFlowBaseKeyword
		{
			// The builder comes from the keyword context, so the new predicates belong to the same
			// flow.
			IFlowBuilder flowBuilder = predicateExpector.GetContext().GetFlowBuilder();
			return flowBuilder.CreateCompoundPredicate(
					predicateExpector,
					flowBuilder.CreatePredicate(predicateExpector.GetSubject().Speed()).Is().Positive(),
					"moving");
		}
	}
}

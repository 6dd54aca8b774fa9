/*
 * Builds an OnPredicate over several surfaces, registers it with the expector, and returns it as
 * IOnPredicate so that a tolerance and a hit filter can be chained on.
 */
namespace Talletra.Flows {
	public static class OnAnyOfPredicateExtension {
		public static IOnPredicate<TContext, TSubject> OnAnyOf<TContext, TSubject>(
				 this IExpectPredicateFor<TContext, TSubject> expect, params IGameObjectSubject[] surfaceSubjects)
				 where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {
					 var pred =  new OnPredicate<TContext, TSubject>(expect.GetContext(), expect.GetSubject(), surfaceSubjects);
					 expect.SetPredicate(pred);
					 return pred;
		}
	}
}

/*
 * Fluent extensions that attach float comparisons to a flow subject by building a
 * FloatVariablePredicate with a test lambda and a readable name.
 */
using Talletra.Flows;
using Talletra.Extend;

namespace Talletra.Flows {

	public static class NumericTypePredicatesExtensions {
		/// <summary>
		/// The test is strictly greater than zero, so 0 evaluates to false.
		/// </summary>
		public static ISubjectPredicateInFlow<TContext, TSubject> Positive<TContext, TSubject>(
			 this IExpectPredicateFor<TContext, TSubject> predicateExpector)
			 where TContext : IFlowBaseKeyword where TSubject : IFlowSubject, IObservable<float> {
				 // No SetPredicate call is needed here because the FloatVariablePredicate
				 // constructor registers itself with the expector.
				 return new FloatVariablePredicate<TContext, TSubject>(predicateExpector, predicateExpector.GetSubject(), (x) => { return x > 0; }, "positive");
		}

		public static ISubjectPredicateInFlow<TContext, TSubject> GreaterThan<TContext, TSubject>(
			 this IExpectPredicateFor<TContext, TSubject> predicateExpector, float minValue)
			 where TContext : IFlowBaseKeyword where TSubject : IFlowSubject, IObservable<float> {
				 // The comparison is strict: with minValue 5, a value of 5 gives false and 5.1
				 // gives true, and the name reads "greater than 5".
				 return new FloatVariablePredicate<TContext, TSubject>(predicateExpector, predicateExpector.GetSubject(), (x) => { return x > minValue; }, string.Format("greater than {0}", minValue));
		}

		public static ISubjectPredicateInFlow<TContext, TSubject> SmallerThan<TContext, TSubject>(
			 this IExpectPredicateFor<TContext, TSubject> predicateExpector, float value)
			 where TContext : IFlowBaseKeyword where TSubject : IFlowSubject, IObservable<float> {
				 return new FloatVariablePredicate<TContext, TSubject>(predicateExpector, predicateExpector.GetSubject(), (x) => { return x < value; }, string.Format("smaller than {0}", value));
		}
	}
}

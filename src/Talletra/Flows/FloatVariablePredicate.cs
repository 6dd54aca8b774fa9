/*
 * Turns a float observable into a boolean observable. Each float value the variable reports is run
 * through a caller-supplied test, and the result is pushed to this object's own bool observers.
 * The constructor hooks the predicate into a flow by handing itself to the predicate expector and
 * subscribing to the variable, so one construction is all the setup needed.
 */
using System;
namespace Talletra.Flows {

	using Talletra.Extend;
	using Extend;

	public class FloatVariablePredicate <TContext, TSubject> : IObservable<bool>, IExposeContext<TContext>, IExposeSubject<TSubject>, IPredicate, IFluentInterface
		, INamedObject, IBaseObservable, ISubjectPredicateInFlow<TContext, TSubject>, ISubjectKeywordAttributeInFlow<TContext, TSubject>, IObserver<float>
        where TContext : IFlowBaseKeyword where TSubject : IFlowSubject, IObservable<float> {

			private TSubject _subject;
			private Func<float, bool> _predicateEvaluator;
			private ObservableManager<bool> _observableManager;
			private TContext _context;
			private string _name;

			public FloatVariablePredicate(IExpectPredicateFor<TContext, TSubject> predicateExpector, TSubject variable, Func<float, bool> predicateEvaluator, string name) {
				this._name = name;
				this._observableManager = new ObservableManager<bool>(this);
				this._context = predicateExpector.GetContext();
				this._subject = predicateExpector.GetSubject();
				this._predicateEvaluator = predicateEvaluator;
				predicateExpector.SetPredicate(this);
				// Subscribing comes last, so if subscribing delivers a value right away, the
				// evaluator and the manager are already in place.
				variable.GetObservableManager().Subscribe(this);
			}

			TSubject IExposeSubject<TSubject>.GetSubject() {
				return this._subject;
			}

			void IObserver<float>.ProcessObservedValueChange(IObservable<float> observable, float newVariableValue) {
				// No result is cached here and each incoming float is evaluated fresh: with a test
				// of x > 0, a value of 0 sends false and 0.5 sends true.
				_observableManager.UpdateValue(this._predicateEvaluator.Invoke(newVariableValue));
			}

			IObservableManager<bool> IObservable<bool>.GetObservableManager() {
				return this._observableManager;
			}

			TContext IExposeContext<TContext>.GetContext() {
				return _context;
			}

			IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return _observableManager; }

			string INamedObject.GetName() {
				return _name;
			}
		}
}

/*
 * Relays a boolean predicate, optionally inverted, to its own observers. The constructor registers
 * this object with the preceding operator, which for EventAndKeywordOperator makes it the
 * keyword's predicate. The next fluent step later supplies the inner predicate through
 * SetPredicate, which subscribes this object to it. Each inner value then passes through
 * ProcessObservedValueChange, is flipped when inverted, and is stored in the observable manager
 * that the keyword reads.
 */
using Talletra.Extend;
using Talletra.Logging;
using System;


namespace Talletra.Flows
{
	internal class IsOperator<TContext, TSubject> : IObservable<bool>, IExposeContext<TContext>, IPredicateBaseOperator, IPredicateBase, IFluentInterface, IObserver<bool>, INamedObject, IBaseObservable, IExpectPredicateFor<TContext, TSubject>, IExposeSubject<TSubject>
		where TContext : IFlowBaseKeyword
		where TSubject : IFlowSubject
	{
		/// <summary>
		/// Subject named in GetName and exposed to the fluent steps that choose the predicate.
		/// </summary>
		private TSubject      _subject;
		private bool          _mustInvertPredicate;
		private TContext      _context;
		private ObservableManager<bool> _observableManager;
		/// <summary>
		/// Becomes true only once SetPredicate has run, and is reported through
		/// HasReceivedExpectedPredicate.
		/// </summary>
		private bool _hasReceivedExpectedPredicate;
		private IObservable<bool> _predicate;


		public IsOperator(
				IExpectPredicateBaseOperator<TContext, TSubject> predicateOperator,
				TSubject subject,
				bool     shouldInvertPredicate)
		{
			// The manager is created before this object is handed to the preceding operator, so it
			// exists as soon as other code holds this object as an observable.
			_observableManager = new ObservableManager<bool>(this);
			predicateOperator.SetPredicateBaseOperator(this);
			// The context is taken from the preceding operator, so later steps reach the same
			// keyword.
			_context             = predicateOperator.GetContext();
			_subject             = subject;
			_mustInvertPredicate = shouldInvertPredicate;
		}

		#region Predicate connection

		void IExpectPredicateFor<TContext, TSubject>.SetPredicate(IObservable<bool> predicate)
		{
			_predicate                   = predicate;
			_hasReceivedExpectedPredicate = true;
			// From here on, every value change of the inner predicate arrives in
			// ProcessObservedValueChange.
			predicate.GetObservableManager().Subscribe(this);
		}

		#endregion
		#region Getters

		TSubject IExposeSubject<TSubject>.GetSubject()
		{
			return _subject;
		}

		TContext IExposeContext<TContext>.GetContext()
		{
			return _context;
		}

		IObservableManager<bool> IObservable<bool>.GetObservableManager()
		{
			return _observableManager;
		}

		IBaseObservableManager IBaseObservable.GetBaseObservableManager()
		{
			return _observableManager;
		}

		#endregion
		#region observer

		void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
		{
			// Inversion happens on each value. For example, with "isn't", an inner true is stored
			// as false, and the keyword then blocks the flow.
			if (_mustInvertPredicate) {
				newValue = !newValue;
			}
			_observableManager.UpdateValue(newValue);
		}

		#endregion

		bool IPredicateBaseOperator.HasReceivedExpectedPredicate()
		{
			return _hasReceivedExpectedPredicate;
		}

        string INamedObject.GetName()
        {
            string isOrIsnt = _mustInvertPredicate ? "isn't" : "is";
            // Call only after SetPredicate, because _predicate is read here. For example, an
            // inverted operator on a subject named "door" gives "door isn't" followed by the
            // predicate's name.
            return string.Format("{0} {1} {2}", _subject.GetName(), isOrIsnt, _predicate.GetName());
        }
	}
}

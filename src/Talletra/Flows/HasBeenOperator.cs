/*
 * Sits between a predicate base operator and a predicate. At construction it registers itself with
 * the preceding step; it then receives the predicate through SetPredicate and subscribes to it.
 * Each value the predicate reports is inverted if requested and republished through the operator's
 * own ObservableManager for downstream subscribers. HasReceivedExpectedPredicate lets the flow
 * check that SetPredicate was called before any actions are added.
 */
using System;
using Talletra.Extend;

namespace Talletra.Flows
{
    internal class HasBeenOperator<TPrevContext, TSubject> : IObservable<bool>, IExposeContext<TPrevContext>, IPredicateBaseOperator, IObserver<bool>, IExpectPredicateFor<TPrevContext, TSubject>
    where TSubject : IFlowSubject
    {
        private TSubject _subject;
        private bool _mustInvertPredicate;
        private TPrevContext _context;
        private ObservableManager<bool> _observableManager;
        private bool _hasReceivedExpectedPredicate;
        private IObservable<bool> _predicate;
        private float _forTimeInMilliseconds;

        public HasBeenOperator(IExpectPredicateBaseOperator<TPrevContext, TSubject> predicateOperator, TSubject subject, bool shouldInvertPredicate)
        {
            // The manager is created before SetPredicateBaseOperator is called because the
            // preceding step may subscribe to this operator's manager right away, as
            // ObservablePredicateBuilder does.
            _observableManager = new ObservableManager<bool>(this);
            predicateOperator.SetPredicateBaseOperator(this);
            _context = predicateOperator.GetContext();
            _subject = subject;
            _mustInvertPredicate = shouldInvertPredicate;
        }

        void IExpectPredicateFor<TPrevContext, TSubject>.SetPredicate(IObservable<bool> predicate)
        {
            _predicate = predicate;
            _hasReceivedExpectedPredicate = true;
            predicate.GetObservableManager().Subscribe(this);
        }

        TSubject IExposeSubject<TSubject>.GetSubject()
        {
            return _subject;
        }

        TPrevContext IExposeContext<TPrevContext>.GetContext()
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

        void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
        {
            if (_mustInvertPredicate)
            {
                // With inversion on, a predicate value of true is republished as false, and false
                // as true.
                newValue = !newValue;
            }
            _observableManager.UpdateValue(newValue);
        }

        bool IPredicateBaseOperator.HasReceivedExpectedPredicate()
        {
            return _hasReceivedExpectedPredicate;
        }

        string INamedObject.GetName()
        {
            // Reads the predicate's name, so SetPredicate must have been called first.
            return string.Format("{0} has been {1} for {2}ms", _subject.GetName(), _predicate.GetName(), _forTimeInMilliseconds);
        }

        private void SetForHowMuchTime(float timeInMilliseconds)
        {
            _forTimeInMilliseconds = timeInMilliseconds;
        }

    }
}

/*
 * Turns a boolean predicate into an event that fires on each rising edge. The extension overloads
 * build a PredicateEvent for either a present-event or a past-event expector. The base class
 * receives the expector, and the constructor subscribes to the observable manager of the
 * sub-predicate's context. The first value received only sets up the stored state, and later
 * values fire the event when they go from false to true.
 */
using System;

namespace Talletra.Flows.Extend
{
    public static class CreatePredicateEventExtension
    {
        public static ISubjectEventInFlow<TContext, TSubject> CreatePredicateEvent<TContext, TSubject, TSubPredicateSubject>(this IFlowBuilder flowBuilder, IExpectEventFor<TContext, TSubject> predicateExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> subPredicate, string eventName)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
            where TSubPredicateSubject : IFlowSubject
        {
            return new PredicateEvent<TContext, TSubject, TSubPredicateSubject>(predicateExpector, subPredicate, eventName);
        }

        public static ISubjectEventInFlow<TContext, TSubject> CreatePredicateEvent<TContext, TSubject, TSubPredicateSubject>(this IFlowBuilder flowBuilder, IExpectPastEventFor<TContext, TSubject> predicateExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> subPredicate, string eventName)
            where TContext : IFlowBaseKeyword
            where TSubject : IFlowSubject
            where TSubPredicateSubject : IFlowSubject
        {
            return new PredicateEvent<TContext, TSubject, TSubPredicateSubject>(predicateExpector, subPredicate, eventName);
        }
    }

    public class PredicateEvent<TContext, TSubject, TSubPredicateSubject> : BaseEventInFlow<TContext, TSubject>, IObserver<bool> 
    where TContext : IFlowBaseKeyword
    where TSubject : IFlowSubject
    where TSubPredicateSubject : IFlowSubject
    {
        
        /// <summary>
        /// Null until the first value arrives; after that it holds the last value seen, so edges
        /// are detected between consecutive notifications.
        /// </summary>
        private bool? _currentPredicateValue;
        private string _eventName;

        public PredicateEvent(IExpectEventFor<TContext, TSubject> eventExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> eventPredicate, string eventName) : base(eventExpector)
        {
            _eventName = eventName;
            eventPredicate.GetContext().GetObservableManager().Subscribe(this);
        }

        public PredicateEvent(IExpectPastEventFor<TContext, TSubject> eventExpector, ISubjectPredicateInFlow<ICreatePredicateKeyword, TSubPredicateSubject> eventPredicate, string eventName) : base(eventExpector)
        {
            _eventName = eventName;
            eventPredicate.GetContext().GetObservableManager().Subscribe(this);            
        }

        void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
        {
            if (_currentPredicateValue == null)
            {
                _currentPredicateValue = newValue; //Not event. It is initialisation.
            }
            else
            {
                // Only a change from false to true fires. For the sequence true, false, true,
                // false, true the event fires twice, and it never fires on the first value, even
                // when that value is true.
                if (_currentPredicateValue.Value == false && newValue == true)
                {
                    //Event
                    fireEvent();
                }
                _currentPredicateValue = newValue;
            }
        }

        public override string GetName()
        {
            // The event is identified by the name given at creation, not by a name taken from the
            // predicate.
            return _eventName;
        }

    }
}

/*
 * Stores the current value of one observable and delivers changes to three kinds of listener:
 * typed observers, basic observers that are only told something changed, and plain actions.
 * UpdateValue is the only place the value changes. It notifies all three kinds, in that order, and
 * only when the value really differs. New typed and basic observers receive the current value at
 * once if there is one, while actions receive it only when asked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Talletra
{
    public class ObservableManager<TObservedValue> : IBaseObservableManager, IObservableManager<TObservedValue>
    {
        private List<IObserver<TObservedValue>> _observers = new List<IObserver<TObservedValue>>();
        private List<Action<TObservedValue>> _onChangeActions = new List<Action<TObservedValue>>();
        private List<IBasicObserver> _basicObservers = new List<IBasicObserver>();
        private TObservedValue _currentValue;
        private Action _actionToExecuteWhenObserverIsAdded;
        private IObservable<TObservedValue> _observable;
        /// <summary>
        /// Separates "never set" from "set to the default", since default(T) can be a real value
        /// such as 0 or false.
        /// </summary>
        private bool _hasValue;


        public ObservableManager(IObservable<TObservedValue> observable)
        {
            _observable = observable;
        }

        public bool UpdateValue(TObservedValue newValue)
        {
            var updated = false;
            var currentIsNull = (object)_currentValue == null;
            var newValueIsNull = (object)newValue == null;

            // The first update always passes. After that, null to null is no change, a switch
            // between null and non-null is a change, and two non-null values are compared with
            // Equals. Example for int: 5 then 5 returns false, while 5 then 6 returns true.
            if (_hasValue == false || currentIsNull != newValueIsNull || (newValueIsNull == false && newValue.Equals(_currentValue) == false))
            {
                updated = true;
                // Stored before notifying so that listeners reading GetValue inside their callback
                // see the new value, which AndExpression relies on.
                _currentValue = newValue;
                _hasValue = true;
                foreach (var observer in _observers)
                {
                    observer.ProcessObservedValueChange(_observable, _currentValue);
                }
                foreach (var basicObserver in _basicObservers)
                {
                    basicObserver.ProcessObservableChange();
                }
                foreach (var action in _onChangeActions)
                {
                    action(_currentValue);
                }
            }
            return updated;
        }

        /// <summary>
        /// Only one action is kept, and a later call replaces the earlier one.
        /// </summary>
        public void SetActionToExecuteWhenObserverIsAdded(Action action)
        {
            this._actionToExecuteWhenObserverIsAdded = action;
        }

        public void Subscribe(IObserver<TObservedValue> observer)
        {
            _observers.Add(observer);
            // Runs after the observer is in the list and before it is sent the current value.
            if (_actionToExecuteWhenObserverIsAdded != null)
            {
                _actionToExecuteWhenObserverIsAdded();
            }
            if (_hasValue)
            {
                observer.ProcessObservedValueChange(_observable, _currentValue);
            }
        }

        public void Subscribe(IBasicObserver observer)
        {
            _basicObservers.Add(observer);
            if (_actionToExecuteWhenObserverIsAdded != null)
            {
                _actionToExecuteWhenObserverIsAdded();
            }
            if (_hasValue)
            {
                observer.ProcessObservableChange();
            }
        }

        public void OnChange(Action<TObservedValue> action, bool callNowIfAssigned = false)
        {
            _onChangeActions.Add(action);
            if (_actionToExecuteWhenObserverIsAdded != null)
            {
                _actionToExecuteWhenObserverIsAdded();
            }
            if (callNowIfAssigned && _hasValue)
            {
                action(_currentValue);
            }
        }

        public TObservedValue GetValue()
        {
            return _currentValue;
        }

        public bool HasValue()
        {
            return _hasValue;
        }

        public object GetObjectValue()
        {
            return _currentValue;
        }
    }
}

/*
 * Publishes the logical AND of a set of boolean observables and recomputes it whenever any
 * component changes. It subscribes to each component as it is added. On every change it rereads
 * each component's current value rather than trusting the single value delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talletra.PubSub;
using UnityEngine;
using Talletra.Extend;


namespace Talletra
{
    public class AndExpression : IObservable<bool>, IObserver<bool>
    {
        private ObservableManager<bool> _observableManager;
        private List<IObservable<bool>> _components;

        public AndExpression()
        {
            _observableManager = new ObservableManager<bool>(this);
            _components = new List<IObservable<bool>>();
        }

        void IObserver<bool>.ProcessObservedValueChange(IObservable<bool> observable, bool newValue)
        {
            var result = true;
            foreach (var component in _components)
            {
                var componentObservableManager = component.GetObservableManager();
                var componentValue = componentObservableManager.GetValue();
                if (componentValue == false)
                {
                    result = false;
                    break;
                }
            }
            _observableManager.UpdateValue(result);
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        string INamedObject.GetName()
        {
            // Example: components named A and B give "(A) and (B)", while a single component gives
            // just its name without brackets.
            var result = string.Join(") and (", _components.ConvertAll(c => c.GetName()).ToArray());
            if (_components.Count > 1)
            {
                result = "(" + result + ")";
            }
            return result;
        }

        public void AddExpressionComponent(IObservable<bool> observable)
        {
            _components.Add(observable);
            // Subscribing replays the component's current value if it has one, so the combined
            // value is recomputed as soon as the component is added.
            observable.GetObservableManager().Subscribe(this);
        }

        public IObservableManager<bool> GetObservableManager()
        {
            return _observableManager;
        }
    }
}

/*
 * Holds one value of any type as a named observable, read with Get and written with Set.
 * Subscribers hear about a Set only when the new value differs.
 */
using System;
using Talletra.PubSub;


namespace Talletra
{
    public class ObjectObservable<T> : IObservable<T>
    {
        private ObservableManager<T> _observableManager;
        private string _name;

        public ObjectObservable(T initial, string name)
        {
            _observableManager = new ObservableManager<T>(this);
            // The first update always counts, even for null or default, so the observable has a
            // value right after construction.
            _observableManager.UpdateValue(initial);
            _name = name;
        }

        IObservableManager<T> IObservable<T>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        string INamedObject.GetName()
        {
            return _name;
        }

        public T Get()
        {
            return _observableManager.GetValue();
        }

        public void Set(T value)
        {
            // Change is judged with Equals, so mutating a class instance and setting the same
            // reference again notifies no one.
            _observableManager.UpdateValue(value);
        }
    }
}

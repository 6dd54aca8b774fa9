/*
 * Extension shortcuts that reach an observable's manager to subscribe, attach change actions, or
 * read the value.
 */
using System;
using Talletra.Extend;


namespace Talletra.PubSub
{
    public static class PubSubExtensions
    {
        public static void Subscribe<T>(this IObservable<T> observable, IObserver<T> observer)
        {
            observable.GetObservableManager().Subscribe(observer);
        }

        public static void OnChange<T>(this IObservable<T> observable, Action<T> action, bool callNowIfAssigned = false)
        {
            observable.GetObservableManager().OnChange(action, callNowIfAssigned);
        }

        /// <summary>
        /// Returns defaultValue until a value has been published. Once a value has been set, it is
        /// returned even if it equals default(T).
        /// </summary>
        public static T GetValue<T>(this IObservable<T> observable, T defaultValue = default(T))
        {
            var manager = observable.GetObservableManager();
            if (manager.HasValue() == false)
            {
                return defaultValue;
            }
            return manager.GetValue();
        }
    }
}

/*
 * Lets code holding a concrete class reach GetObservableManager, which those classes implement
 * explicitly, by calling it through the interface.
 */
using System;
using UnityEngine;


namespace Talletra.Extend
{
    public static class IObservableExtensions
    {
        public static IObservableManager<T> GetObservableManager<T>(this IObservable<T> observable)
        {
            return observable.GetObservableManager();
        }
    }
}

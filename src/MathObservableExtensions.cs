/*
 * Adds an Abs() step to float observables that republishes the absolute value of each source
 * change.
 */
using Talletra;
using Talletra.Extend;
using UnityEngine;


    public static class MathObservableExtensions
    {
        public static IObservable<float> Abs(this IObservable<float> source)
        {
            return new ObservableConverter<float, float>(source, x => Mathf.Abs(x));
        }
    }

/*
 * Derives one observable from another by passing every value the source publishes through a
 * conversion function and republishing the result. It subscribes in its constructor, so if the
 * source already holds a value, the converted value is ready when construction ends.
 */
using System;
using Talletra.Extend;
using UnityEngine;


namespace Talletra.Extend
{
    public class ObservableConverter<TSource, TTarget> : IObservable<TTarget>, IObserver<TSource>
    {
        private Func<TSource, TTarget> _converterFunc;
        private ObservableManager<TTarget> _observableManager;
        private IObservable<TSource> _sourceObservable;

        public ObservableConverter(IObservable<TSource> sourceObservable, Func<TSource, TTarget> converterFunc)
        {
            _sourceObservable = sourceObservable;
            // Must be created before the Subscribe call below, because subscribing can immediately
            // call ProcessObservedValueChange, which writes to this manager.
            _observableManager = new ObservableManager<TTarget>(this);
            _converterFunc = converterFunc;

            sourceObservable.GetObservableManager().Subscribe(this);
        }

        void IObserver<TSource>.ProcessObservedValueChange(IObservable<TSource> observable, TSource newValue)
        {
            // The converted result is republished only if it differs from the last one. For
            // example, Abs over -3 and then 3 notifies once, since both map to 3.
            _observableManager.UpdateValue(_converterFunc(newValue));
        }

        IObservableManager<TTarget> IObservable<TTarget>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        string INamedObject.GetName()
        {
            return string.Format("observable converter based on {0}", _sourceObservable.GetName());
        }
    }
}

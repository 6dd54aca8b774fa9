/*
 * Turns an int observable into a string observable by formatting each count with the singular
 * format when it is exactly 1 and with the plural format otherwise.
 */
using System;
using Talletra.Extend;
using UnityEngine;


namespace Talletra
{
    public class PluralStringObservable : IObservable<string>, IObserver<int>
    {
        private ObservableManager<string> _observableManager;
        private IObservable<int> _observable;
        private string _singularStringFormat;
        private string _pluralStringFormat;

        public PluralStringObservable(IObservable<int> observable, string singularStringFormat, string pluralStringFormat)
        {
            _observableManager = new ObservableManager<string>(this);
            _observable = observable;
            _singularStringFormat = singularStringFormat;
            _pluralStringFormat = pluralStringFormat;

            // Subscribed last because the callback writes to _observableManager and reads both
            // formats. If the count already has a value, the string is built immediately.
            _observable.GetObservableManager().Subscribe(this);
        }

        void IObserver<int>.ProcessObservedValueChange(IObservable<int> observable, int newValue)
        {
            string stringFormat = _singularStringFormat;
            // Only exactly 1 counts as singular; 0 and negative numbers use the plural format.
            // With formats "{0} item" and "{0} items", 1 gives "1 item" and 0 gives "0 items".
            if (newValue != 1)
            {
                stringFormat = _pluralStringFormat;
            }
            _observableManager.UpdateValue(string.Format(stringFormat, newValue));
        }

        IObservableManager<string> IObservable<string>.GetObservableManager()
        {
            return _observableManager;
        }

        IBaseObservableManager IBaseObservable.GetBaseObservableManager()
        {
            return _observableManager;
        }

        string INamedObject.GetName()
        {
            return string.Format("plural string observable for string \"{0}\" depending on {1}", _singularStringFormat, _observable.GetName());
        }
    }
}

/*
 * Typed manager for subscriptions, change callbacks and the current value; by default a callback
 * is not invoked immediately.
 */
using System;

namespace Talletra
{
	public interface IObservableManager<TObservedValue> : IBaseObservableManager
	{
		void Subscribe(IObserver<TObservedValue> observer);

		void OnChange(Action<TObservedValue> action, bool callNowIfAssigned = false);

		TObservedValue GetValue();
	}
}

/*
 * Adapts any IObservable<TValue> to IValueVariable<TValue> by passing the name and both
 * observable-manager requests straight to the wrapped observable, so subscribers end up on the
 * wrapped observable's manager.
 */
using Talletra.Extend;

namespace Talletra.Flows {

	public class ObservableWrapperSubject <TValue> : IValueVariable<TValue> where TValue : struct {
		private IObservable<TValue> _observable;

		public ObservableWrapperSubject(IObservable<TValue> observable) {
			this._observable = observable;
		}

		string INamedObject.GetName() {
			return _observable.GetName();
		}

		IObservableManager<TValue> IObservable<TValue>.GetObservableManager() {
			return _observable.GetObservableManager();
		}

		IBaseObservableManager IBaseObservable.GetBaseObservableManager() {
			return _observable.GetBaseObservableManager();
		}
	}
}

using Talletra.Extend;

namespace Talletra.Flows {

	/// <summary>
	/// Presents a typed observable as a value variable. All calls are forwarded to the wrapped
	/// observable.
	/// </summary>
	public class ObservableWrapperSubject <Type> : IValueVariable<Type> where Type : struct {
		private IObservable<Type> _observable;

		public ObservableWrapperSubject(IObservable<Type> observable) {
			this._observable = observable;
		}

		string INamedObject.GetName() {
			return _observable.GetName();
		}

		IObservableManager<Type> IObservable<Type>.GetObservableManager() {
			return _observable.GetObservableManager();
		}

		IBaseObservableManager IBaseObservable.GetBaseObservableManager() {
			return _observable.GetBaseObservableManager();
		}
	}
}

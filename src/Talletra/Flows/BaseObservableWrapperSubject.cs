/*
 * Presents any IBaseObservable as an IBaseObservableSubject by forwarding its name and its base
 * observable manager to the wrapped object.
 */
namespace Talletra.Flows {

	using Talletra.Extend;

	public class BaseObservableWrapperSubject : IBaseObservableSubject {
		private IBaseObservable _observable;

		public BaseObservableWrapperSubject(IBaseObservable observable) {
			this._observable = observable;
		}

		string INamedObject.GetName() {
			return _observable.GetName();
		}

		IBaseObservableManager IBaseObservable.GetBaseObservableManager() {
			return _observable.GetBaseObservableManager();
		}
	}
}

/*
 * A plain observable variable whose value is set from code. UpdateValue stores the value for
 * GetValue and passes it on to the observable manager's observers.
 */
using Talletra.Extend;

namespace Talletra.Flows {

	public class GenericValueVariable<TValue> : IValueVariable<TValue> where TValue : struct {
		private TValue _currentValue;
		private ObservableManager<TValue> _observableManager;
		private string _name;

		public GenericValueVariable(string name) {
			this._observableManager = new ObservableManager<TValue>(this);
			this._name = name;
		}

		IObservableManager<TValue> IObservable<TValue>.GetObservableManager() { return this._observableManager; }
		IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return this._observableManager; }

		string INamedObject.GetName() {
			return _name;
		}

		public void UpdateValue(TValue newValue) {
			// The value is stored before notifying, so an observer that calls GetValue during
			// notification sees the new value.
			this._currentValue = newValue;
			this._observableManager.UpdateValue(newValue);
		}

		public TValue GetValue() {
			return _currentValue;
		}
	}
}

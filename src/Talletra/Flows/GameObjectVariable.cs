/*
 * Wraps a value read from a GameObject as an observable variable that is polled rather than
 * pushed. The owning subject calls Update each frame, and the getter is invoked only once
 * something observes the variable.
 */
using System;
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows {

	internal class GameObjectVariable<TValue> : IValueVariable<TValue>, IInternalGameObjectVariable where TValue : struct {
		private Func<TValue> _valueGetter;
		private ObservableManager<TValue> _observableManager;
		private Func<string> _name;

		/// <summary>
		/// Set by the manager's observer-added action and never cleared, so polling starts with the
		/// first observer and keeps going afterwards.
		/// </summary>
		protected bool _isObserved;

		public GameObjectVariable(GameObjectSubject parentSubject, Func<TValue> valueGetter, string variableName) {
			// Registers with the parent before anything else, so the subject's Update loop will
			// reach this variable.
			parentSubject.SubscribeInternalVariable(this);
			this._observableManager = new ObservableManager<TValue>(this);
			this._valueGetter = valueGetter;
			this._observableManager.SetActionToExecuteWhenObserverIsAdded(() => _isObserved = true);
			// The component's name is read when asked: the engine gives none inside its constructor.
			this._name = () => String.Format("{0}'s {1}", parentSubject.name, variableName);
		}

		IObservableManager<TValue> IObservable<TValue>.GetObservableManager() { return this._observableManager; }
		IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return this._observableManager; }

		string INamedObject.GetName() {
			return _name();
		}

		public virtual void Update() {
			if (_isObserved) {
				_observableManager.UpdateValue(_valueGetter.Invoke());
			}
		}
	}

	public static class UnityVariablesExtensions {
		public static IValueVariable<float> Speed( this IExpectVariableFor<IGameObjectSubject> expectsVariable ) {
			return expectsVariable.GetSubject().Speed();
		}
	}
}

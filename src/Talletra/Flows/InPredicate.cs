/*
 * Boolean observable that reports whether one GameObject subject's position lies inside another
 * subject's bounds. It subscribes to the contained subject's Position and to the container's
 * Bounds, keeps the latest value of each, and re-evaluates whenever either one changes. With
 * ignoreYPart the vertical axis is flattened, so only the X and Z coordinates decide the result.
 * The In and InXZ extensions build it from a predicate expector and register it there.
 */
using System;
namespace Talletra.Flows {

	using Talletra.Extend;
	using UnityEngine;
	using Extend;

	public class InPredicate<TContext, TSubject> : IObservable<bool>, IPredicate, IFluentInterface
		, INamedObject, IBaseObservable, ISubjectPredicateInFlow<TContext, TSubject>, ISubjectKeywordAttributeInFlow<TContext, TSubject>
		, IExposeSubject<TSubject>, IExposeContext<TContext>, IObserver<Vector3>, IObserver<Bounds>
		where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {

		private TSubject _containedSubject;
		private IGameObjectSubject _containerSubject;
		private TContext _context;
		private ObservableManager<bool> _observableManager;
		/// <summary>
		/// Nullable so that evaluation can wait until both the position and the bounds have been
		/// reported at least once.
		/// </summary>
		private Vector3? _currentContainedObjectPosition;
		private Bounds? _currentContainerObjectBounds;
		private bool _ignoreYPart;

		public InPredicate(TContext context, TSubject containedSubject, IGameObjectSubject containerSubject, bool ignoreYPart = false) {
			this._observableManager = new ObservableManager<bool>(this);
			this._context = context;
			this._containedSubject = containedSubject;
			this._containerSubject = containerSubject;
			this._ignoreYPart = ignoreYPart;
			containedSubject.Position().GetObservableManager().Subscribe(this);
			containerSubject.Bounds().GetObservableManager().Subscribe(this);
		}
		
		IObservableManager<bool> IObservable<bool>.GetObservableManager() { return this._observableManager; }
		IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return this._observableManager; }

		TSubject IExposeSubject<TSubject>.GetSubject() { return this._containedSubject; }
		TContext IExposeContext<TContext>.GetContext() { return this._context; }

		void IObserver<Vector3>.ProcessObservedValueChange(IObservable<Vector3> observable, Vector3 newValue) {
			this._currentContainedObjectPosition = newValue;
			this.verifyPredicate();
		}

		void IObserver<Bounds>.ProcessObservedValueChange(IObservable<Bounds> observable, Bounds newValue) {
			this._currentContainerObjectBounds = newValue;
			this.verifyPredicate();
		}

		string INamedObject.GetName() {
			// Only the container's name is placed in the result, giving for example "in Room".
			return string.Format("in {1}", this._containedSubject.GetName(), this._containerSubject.GetName());
		}

		private void verifyPredicate() {
			// Until both values have arrived, no value is published.
			if (_currentContainedObjectPosition != null && _currentContainerObjectBounds != null) {
				var pos = _currentContainedObjectPosition.Value;
				var bounds = _currentContainerObjectBounds.Value;

				// Forcing the point to y = 1 and the box to span y 0 to 2 always puts Y inside.
				// For example, position (3, 100, 4) in bounds from (0, 5, 0) to (10, 8, 10) counts
				// as inside.
				if (this._ignoreYPart) {
					pos.y = 1;
					Vector3 min = bounds.min;
					Vector3 max = bounds.max;
					min.y = 0;
					max.y = 2;
					// Bounds is a struct, so SetMinMax changes only this local copy and the stored
					// container bounds stay as they are.
					bounds.SetMinMax(min, max);
				}

				this._observableManager.UpdateValue(bounds.Contains(pos));
			}
		}
	}

	public static class InPredicateExtensions {
		public static ISubjectPredicateInFlow<TContext, TSubject> In<TContext, TSubject>(
				 this IExpectPredicateFor<TContext, TSubject> expect, IGameObjectSubject containerSubject) 
				 where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {
					 var pred =  new InPredicate<TContext, TSubject>(expect.GetContext(), expect.GetSubject(), containerSubject);
					 expect.SetPredicate(pred);
					 return pred;
		}

		public static ISubjectPredicateInFlow<TContext, TSubject> InXZ<TContext, TSubject>(
				 this IExpectPredicateFor<TContext, TSubject> expect, IGameObjectSubject containerSubject)
				 where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {
					 var pred =  new InPredicate<TContext, TSubject>(expect.GetContext(), expect.GetSubject(), containerSubject, true);
					 expect.SetPredicate(pred);
					 return pred;
		}
	}
}

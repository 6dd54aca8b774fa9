/*
 * Boolean observable that reports whether a GameObject subject is resting on at least one of a set
 * of surface objects. Whenever the subject's position changes, a ray is cast straight down from
 * that position against each surface collider. A hit close enough below the subject's collider
 * counts as standing on that surface. WithToleranceOf and And change the closeness limit and add a
 * filter on the hit, and both return the same object so calls can be chained.
 */
using System;
namespace Talletra.Flows {

	using System.Collections.Generic;
	using System.Linq;
	using Talletra.Extend;
	using UnityEngine;
	using Extend;

	public class OnPredicate<TContext, TSubject> : IObservable<bool>, IPredicate, IFluentInterface
		, INamedObject, IBaseObservable, IObserver<Vector3>, IOnPredicate<TContext, TSubject>, 
		  ISubjectPredicateInFlow<TContext, TSubject>, ISubjectKeywordAttributeInFlow<TContext, TSubject>
		, IExposeSubject<TSubject>, IExposeContext<TContext> where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {

		private TSubject _subject;
		private TContext _context;
		private ObservableManager<bool> _observableManager;
		/// <summary>
		/// Default allowed gap, in world units, between the bottom of the subject's collider and
		/// the surface that is hit.
		/// </summary>
		private float _tolerance = 0.001f;
		private Vector3? _currentBaseSubjectPosition;
		private List<Collider> _surfaceGameObjectsColliders;
		private Collider _baseSubjectCollider;
		private Func<RaycastHit, bool> _raycastHitPredicate;
		private string _name;

		public OnPredicate(TContext context, TSubject baseSubject, params IGameObjectSubject[] surfaceSubjects) {
			// Colliders are fetched up front, so a surface or subject without one throws during
			// construction, before any subscription is made.
			this._surfaceGameObjectsColliders = new List<Collider>(surfaceSubjects.Length);
			foreach (var surfaceSubject in surfaceSubjects) {
				_surfaceGameObjectsColliders.Add(
					UnityFlowHelperMethods.GetCollider(surfaceSubject, "OnAnyOf() predicate", context.GetFlowBuilder()));
			}
			this._baseSubjectCollider = UnityFlowHelperMethods.GetCollider(baseSubject, "OnAnyOf() predicate", context.GetFlowBuilder());
			this._observableManager = new ObservableManager<bool>(this);
			this._context = context;
			this._subject = baseSubject;
			baseSubject.Position().GetObservableManager().Subscribe(this);
			// One surface gives "on Floor", and any other count gives "on any of A, B".
			if (surfaceSubjects.Length == 1) {
				_name = "on " + surfaceSubjects[0].GetName();
			} else {
				_name = "on any of " + String.Join(", ", surfaceSubjects.ToList().ConvertAll(s => s.GetName()).ToArray());
			}
		}

		IObservableManager<bool> IObservable<bool>.GetObservableManager() { return this._observableManager; }
		IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return this._observableManager; }
		TSubject IExposeSubject<TSubject>.GetSubject() { return this._subject; }
		TContext IExposeContext<TContext>.GetContext() { return this._context; }	

		void IObserver<Vector3>.ProcessObservedValueChange(IObservable<Vector3> observable, Vector3 newValue) {
			this._currentBaseSubjectPosition = newValue;
			this.verifyPredicate();
		}

		IOnPredicate<TContext, TSubject> IOnPredicate<TContext, TSubject>.WithToleranceOf(float tolerance) {
			this._tolerance = tolerance;
			return this;
		}	

		/// <summary>
		/// Replaces any earlier filter and takes effect from the next position change.
		/// </summary>
		IOnPredicate<TContext, TSubject> IOnPredicate<TContext, TSubject>.And(Func<RaycastHit, bool> raycastHitPredicate) {
			this._raycastHitPredicate = raycastHitPredicate;
			return this;
		}

		string INamedObject.GetName() {
			return _name;
		}

		private void verifyPredicate() {
			if (this._currentBaseSubjectPosition != null) {
				var rayDirection = Vector3.down;
				bool foundSuitableSurface = false;
				Vector3 basePosition = this._currentBaseSubjectPosition.Value;

				foreach (Collider surfaceCollider in this._surfaceGameObjectsColliders) {
					RaycastHit hitData;
					// The ray is only as long as the subject's collider height: with a height of
					// 1, a surface more than 1 unit below the position is not hit at all.
					if (surfaceCollider.Raycast(new Ray(basePosition, rayDirection), out hitData, this._baseSubjectCollider.bounds.size.y)) {
						var distance = basePosition.y - hitData.point.y;
						// With extents.y 0.5 and a position at y 1.0 over a hit at y 0.5, the gap
						// is 0.5 - 0.5 = 0, which is within tolerance; a negative gap also passes.
						if ((distance - this._baseSubjectCollider.bounds.extents.y) <= this._tolerance) {
							if (VerifyPredicateHelperMethods.VerifyPredicateIfExists<RaycastHit>(this._raycastHitPredicate, hitData)) {
								foundSuitableSurface = true;
							}
						}
					}
				}

				// The loop checks every surface without stopping, one suitable surface is enough
				// for true, and the result is published on every position change.
				this._observableManager.UpdateValue(foundSuitableSurface);
			}
		}
	}

	public static class OnPredicateExtension {
		public static IOnPredicate<TContext, TSubject> On<TContext, TSubject>(
				 this IExpectPredicateFor<TContext, TSubject> expect, IGameObjectSubject surfaceSubject)
				 where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {
					 var pred =  new OnPredicate<TContext, TSubject>(expect.GetContext(), expect.GetSubject(), surfaceSubject);
					 expect.SetPredicate(pred);
					 return pred;
		}
	}
}

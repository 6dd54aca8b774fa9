/*
 * Boolean observable that turns physics collision events into a touching state between two
 * GameObject subjects. The constructor registers it with the flow builder's collision detector for
 * the base subject's GameObject. Enter and exit events then set the value to true or false, but
 * only when the other collider is the one attached to the touched object.
 */
namespace Talletra.Flows {

	using UnityEngine;
	using Talletra.Extend;
	using Extend;

	public class TouchingPredicate<TContext, TSubject> : IObservable<bool>, IPredicate, IFluentInterface
		, INamedObject, IBaseObservable, ICollisionConsumer, ISubjectPredicateInFlow<TContext, TSubject>
		, ISubjectKeywordAttributeInFlow<TContext, TSubject>, IExposeSubject<TSubject>, IExposeContext<TContext> where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {	

		private TSubject _baseSubject;
		private TContext _context;
		private ObservableManager<bool> _observableManager;
		/// <summary>
		/// Only the GameObject is kept, and its collider is looked up again on every collision
		/// event.
		/// </summary>
		private GameObject _touchedGameOject;

		public TouchingPredicate(TContext context, TSubject baseSubject, IGameObjectSubject touchedSubject) {
			this._observableManager = new ObservableManager<bool>(this);
			this._context = context;
			this._baseSubject = baseSubject;
			this._touchedGameOject = touchedSubject.GameObject;
			context.GetFlowBuilder().GetCollisionDetector().DetectCollisionsFor(this._baseSubject.GameObject, this);
		}

		IObservableManager<bool> IObservable<bool>.GetObservableManager() { return this._observableManager; }
		IBaseObservableManager IBaseObservable.GetBaseObservableManager() { return this._observableManager; }
		TSubject IExposeSubject<TSubject>.GetSubject() { return this._baseSubject; }
		TContext IExposeContext<TContext>.GetContext() { return this._context; }

		void ICollisionConsumer.HandleCollisionEnter(GameObject baseObject, Collision collision) {
			// Collisions with any other collider are ignored and leave the current value
			// unchanged.
			if (collision.collider == this._touchedGameOject.collider) {
				this._observableManager.UpdateValue(true);
			}
		}

		void ICollisionConsumer.HandleCollisionExit(GameObject baseObject, Collision collision) {
			// Leaving contact sets false, so the value follows each enter and exit with the
			// touched collider.
			if (collision.collider == this._touchedGameOject.collider) {
				this._observableManager.UpdateValue(false);
			}
		}

		string INamedObject.GetName() {
			// Uses the touched object's name, for example "touching Wall".
			return string.Format("touching {0}", this._touchedGameOject.name);
		}
	}

	public static class TouchingPredicateExtension {
		public static ISubjectPredicateInFlow<TContext, TSubject> Touching<TContext, TSubject>(
				 this IExpectPredicateFor<TContext, TSubject> expect, IGameObjectSubject touchedObject )
				 where TContext : IFlowBaseKeyword where TSubject : IGameObjectSubject {
					 var pred =  new TouchingPredicate<TContext, TSubject>(expect.GetContext(), expect.GetSubject(), touchedObject);
					 expect.SetPredicate(pred);
					 return pred;
		}
	}
}

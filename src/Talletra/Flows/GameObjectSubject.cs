/*
 * A MonoBehaviour that exposes a GameObject's speed, position, velocity and collider bounds as
 * observable variables. Each variable registers itself in _variables when it is constructed, and
 * Unity's per-frame Update call then asks every registered variable to refresh.
 */
namespace Talletra.Flows {

	using System.Collections.Generic;
	using Talletra.Extend;
	using UnityEngine;
	using Extend;

	public class GameObjectSubject : MonoBehaviour, IFlowSubject, ISubjectWithSpeed, IGameObjectSubject {

		private GameObjectVariable<float> _speed;
		private Vector3Variable _position;
		private Vector3Variable _velocity;
		private GameObjectVariable<Bounds> _bounds;
		/// <summary>
		/// Initialized at declaration so the list exists before the constructor body creates the
		/// variables that add themselves to it.
		/// </summary>
		private List<IInternalGameObjectVariable> _variables = new List<IInternalGameObjectVariable>();

		public GameObjectSubject() {
			// The getters read rigidbody, transform and collider only when an observed variable
			// refreshes, not here.
			_speed = new GameObjectVariable<float>(this, () => { return this.rigidbody.velocity.magnitude; }, "speed");
			_position = new Vector3Variable(this, () => { return this.transform.position; }, "position");
			_velocity = new Vector3Variable(this, () => { return this.rigidbody.velocity; }, "velocity");
			_bounds = new GameObjectVariable<Bounds>(this, () => { return this.collider.bounds; }, "bounds");
		}

		GameObject IGameObjectSubject.GameObject { get { return this.gameObject; } }
		string INamedObject.GetName() { return this.name; }
		public IValueVariable<float> Speed() { return this._speed; }
		public IVector3Variable Velocity() { return this._velocity; }
		public IVector3Variable Position() { return this._position; }
		public IValueVariable<Bounds> Bounds() { return this._bounds; }

		private void Update() {
			foreach (var variable in this._variables) {
				variable.Update();
			}
		}

		internal void SubscribeInternalVariable(IInternalGameObjectVariable variable) {
			this._variables.Add(variable);
		}
	}
}

/*
 * A polled Vector3 variable that also exposes its x, y and z components as separate float
 * variables, named like "Player's x".
 */
using System;
using Talletra.Extend;
using UnityEngine;

namespace Talletra.Flows {

	internal class Vector3Variable : GameObjectVariable<Vector3>, IVector3Variable {
		private GameObjectVariable<float> _x;
		private GameObjectVariable<float> _y;
		private GameObjectVariable<float> _z;

		public Vector3Variable(GameObjectSubject parentSubject, Func<Vector3> valueGetter, string name) : base(parentSubject, valueGetter, name) {
			// Each component reads the whole vector again, so refreshing x and y costs two getter
			// calls.
			_x = new GameObjectVariable<float>(parentSubject, () => { return valueGetter.Invoke().x; }, "x");
			_y = new GameObjectVariable<float>(parentSubject, () => { return valueGetter.Invoke().y; }, "y");
			_z = new GameObjectVariable<float>(parentSubject, () => { return valueGetter.Invoke().z; }, "z");
		}

		IValueVariable<float> IVector3Variable.X() { return this._x; }
		IValueVariable<float> IVector3Variable.Y() { return this._y; }
		IValueVariable<float> IVector3Variable.Z() { return this._z; }

		/// <summary>
		/// Each component refreshes on its own and publishes only if it has an observer of its own.
		/// </summary>
		public override void Update() {
			base.Update();
			_x.Update();
			_y.Update();
			_z.Update();
		}
	}
}

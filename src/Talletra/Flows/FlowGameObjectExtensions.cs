/*
 * Extension entry points that give a Unity GameObject, or the name of one, its single
 * GameObjectSubject component, adding the component on first use.
 */
using System;
using UnityEngine;

namespace Talletra.Flows {

	public static class FlowGameObjectExtensions {
		public static IGameObjectSubject Talletra(this GameObject gameObject) {
			if (gameObject == null) {
				return null;
			}

			GameObjectSubject subject = gameObject.GetComponent<GameObjectSubject>();
			// Reusing an existing component keeps one subject, and one set of variables, per
			// GameObject.
			if (subject == null) {
				subject = gameObject.AddComponent<GameObjectSubject>();
			}

			return subject;
		}

		public static IGameObjectSubject Talletra(this string gameObjectName) {
			GameObject gameObject = GameObject.Find(gameObjectName);
			
			if (gameObject == null) {
				throw new Exception("Could not find a GameObject with name \"" + gameObjectName + "\"");
			}

			return gameObject.Talletra();
		}
	}
}

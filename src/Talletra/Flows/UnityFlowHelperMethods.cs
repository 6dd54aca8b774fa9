/*
 * Fetches the collider a flow keyword needs from a subject's GameObject. When none is attached, it
 * throws an exception that names both the keyword and the object.
 */
using System;
using Talletra.Extend;
using Talletra.Logging;
using UnityEngine;

namespace Talletra.Flows {

	internal static class UnityFlowHelperMethods {
		public static Collider GetCollider(IGameObjectSubject subject, string flowKeywordDesc, IFlowBuilder flowBuilder) {
			GameObject go = subject.GameObject;
			if (go.collider == null) {
				throw new Exception(String.Format("{0} cannot work with supplied game object \"{1}\" because it has no collider attached.", flowKeywordDesc, go.name));
			}
			return go.collider;
		}
	}
}

/*
 * Makes physics ignore collisions between a base object and a list of other objects, with null
 * entries dropped at construction. The pairs are applied once when the object is built, and
 * ReapplyIgnoreCollisions can apply them again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollisionIgnore
{
	private GameObject _baseObject;
	private List<GameObject> _ignoreCollisionsWith;

	public CollisionIgnore (GameObject baseObject, params GameObject[] ignoreCollisionsWith)
	{
		_baseObject = baseObject;
		_ignoreCollisionsWith = new List<GameObject> ();
		
		foreach (GameObject go in ignoreCollisionsWith)
		{
			if (go != null)
				_ignoreCollisionsWith.Add (go);
		}
		
		ReapplyIgnoreCollisions ();
	}

	public void ReapplyIgnoreCollisions ()
	{
		foreach (GameObject go in _ignoreCollisionsWith)
		{
			// Uses the collider property of each object, so every listed object and the base
			// object need a collider.
			Physics.IgnoreCollision (go.collider, _baseObject.collider);
		}
	}
}

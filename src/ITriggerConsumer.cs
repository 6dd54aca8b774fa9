/*
 * Receives trigger enter, stay and exit callbacks for the base object, together with the other
 * collider involved.
 */
using UnityEngine;

public interface ITriggerConsumer
{
	void HandleTriggerEnter(GameObject baseObject, Collider otherCollider);
	void HandleTriggerStay(GameObject baseObject, Collider otherCollider);
	void HandleTriggerExit(GameObject baseObject, Collider otherCollider);
}

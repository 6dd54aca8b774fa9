/*
 * Receives the movement vector observed for a given game object.
 */
using UnityEngine;

public interface IMovementConsumer
{
	void NewMovementObserved(GameObject observedObject, Vector3 movement);
}

/*
 * Watches one game object and hands its movement to a configured consumer.
 */
using UnityEngine;

public interface IMovementObserver
{
	void SetMovementConsumer(IMovementConsumer movementConsumer);
	void SetObservedGameObject(GameObject gameObject);
}

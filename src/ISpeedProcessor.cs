/*
 * Tracks a game object and returns its current velocity, or null when no value is available.
 */
using UnityEngine;

public interface ISpeedProcessor
{
	void SetObservedGameObject(GameObject gameObject);
	float? GetCurrentVelocity();
}

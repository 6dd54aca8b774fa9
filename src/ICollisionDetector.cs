/*
 * Routes a base object's physics collisions and trigger contacts to the given consumer.
 */
using UnityEngine;

public interface ICollisionDetector
{
	void DetectCollisionsFor(GameObject baseObject, ICollisionConsumer consumer);
	void DetectTriggerCollisionsFor(GameObject baseObject, ITriggerConsumer consumer);
}

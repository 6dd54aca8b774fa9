/*
 * Receives collision enter and exit notifications tied to the base object they were detected for.
 */
using UnityEngine;

public interface ICollisionConsumer
{
	void HandleCollisionEnter(GameObject baseObject, Collision collision);
	void HandleCollisionExit(GameObject baseObject, Collision collision);
}

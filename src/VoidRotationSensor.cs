/*
 * Rotation sensor that always reports a zero rotation.
 */
using UnityEngine;

public class VoidRotationSensor : IRotationSensor
{
	public Vector3 GetCurrentRotation ()
	{
		return Vector3.zero;
	}
}

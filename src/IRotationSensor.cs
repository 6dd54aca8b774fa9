/*
 * Returns the current rotation reading as a three-component vector.
 */
using UnityEngine;

public interface IRotationSensor
{
    Vector3 GetCurrentRotation();
}

/*
 * Declares a source for the most recently sampled rotation rate, returned as a three-component
 * vector.
 */
using UnityEngine;

public interface IAttitudeProvider
{
    Vector3 GetLastRotationRate();
}

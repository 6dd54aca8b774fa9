/*
 * Supplies the current direction as a three-component vector.
 */
using UnityEngine;

public interface IDirectionVectorProvider
{
    Vector3 GetCurrentDirectionVector();
}

/*
 * UI control contract that supplies the swing's current angular velocity alongside the user-input
 * check.
 */
using UnityEngine;

public interface IClubSwingControls : IUIControls
{
    Vector3 GetCurrentAngularVelocity();
}

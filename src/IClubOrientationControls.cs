/*
 * UI control contract that adds a two-dimensional orientation vector to the shared user-input
 * check.
 */
using UnityEngine;

public interface IClubOrientationControls : IUIControls
{
    Vector2 GetVector();
}

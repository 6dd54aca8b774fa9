/*
 * Wraps mouse queries: left and right button state, movement delta and pointer position.
 */
using UnityEngine;

public interface IMouseHelper
{
    bool IsMouseLeftButtonDown();
    bool IsMouseRightButtonDown();
    Vector2 GetMouseDelta();
    Vector2 GetMousePosition();
}

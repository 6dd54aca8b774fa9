/*
 * Tracks whether the left and right mouse buttons are held, using press and release events polled
 * in the dispatcher's update callback. Cursor movement and position are read directly from Unity's
 * Input.
 */
using Talletra;
using UnityEngine;

public class MouseHelper : IMonoBehaviourEventConsumer, IUpdateConsumer, IMouseHelper
{
	public MouseHelper(IMonoBehaviourEventDispatcher mbed) {
		mbed.AutoSubscribe(this);
	}

	private bool _isMouseLeftButtonDown;
	private bool _isMouseRightButtonDown;

	public void Update () {
		if (Input.GetMouseButtonDown(0))
			_isMouseLeftButtonDown = true;
		if (Input.GetMouseButtonUp(0))
			_isMouseLeftButtonDown = false;

		if (Input.GetMouseButtonDown(1))
			_isMouseRightButtonDown = true;
		if (Input.GetMouseButtonUp(1))
			_isMouseRightButtonDown = false;
	}

	public bool IsMouseLeftButtonDown() {
		return _isMouseLeftButtonDown;
	}

	public bool IsMouseRightButtonDown()
	{
		return _isMouseRightButtonDown;
	}

	public Vector2 GetMouseDelta() {
		// Reads the "Mouse X" and "Mouse Y" input axes, so the delta follows the project's input
		// settings rather than pixel differences.
		return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
	}

	public Vector2 GetMousePosition() {
		Vector3 mPos = Input.mousePosition;
		return new Vector2(mPos.x, mPos.y);
	}
}

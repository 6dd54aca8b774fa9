/*
 * Turns left-button mouse drags into a swing angular velocity, and ignores any press that begins
 * while a touch is on a UI control. GetCurrentAngularVelocity both latches the press state and
 * computes the output, so it must be polled every frame to keep the press tracking current.
 * IsUserGivingInput reads the latch that this polling sets.
 */
using UnityEngine;
using Talletra;
using Talletra.UI;
using GolfMini;

public class MouseSwingControls : IClubSwingControls, IUIControls
{
	/// <summary>
	/// Scales pointer speed, in delta units per second, to degrees per second before the conversion
	/// to radians.
	/// </summary>
	const float _speed = 2f;
	IMouseHelper _mouseHelper;
	ITouchManagerIgnore _touchManagerIgnore;
    /// <summary>
    /// True from the first poll that sees the button down until a poll sees it released; it marks
    /// the current press as already classified.
    /// </summary>
    bool _isMouseDownAlreadyHandled;
    /// <summary>
    /// Stays set for the whole press when that press began while a UI touch was present.
    /// </summary>
    bool _mouseDownOrigninatedOnUiControl;

    public MouseSwingControls(IMonoBehaviourEventDispatcher mbed, IMouseHelper mouseHelper, ITouchManagerIgnore touchManagerIgnore) 
	{
		_mouseHelper = mouseHelper;
		_touchManagerIgnore = touchManagerIgnore;

        _isMouseDownAlreadyHandled = false;
        _mouseDownOrigninatedOnUiControl = false;
	}

    #region IClubSwingControls implementation

    Vector3 IClubSwingControls.GetCurrentAngularVelocity() 
    {
        Vector3 result = Vector3.zero;

        bool isMouseDown = _mouseHelper.IsMouseLeftButtonDown();
        bool thereIsATouchOnAUIControl = _touchManagerIgnore.ThereIsATouchOnAUIControl();

        // Only the first poll of a press checks for a UI touch; a UI touch that appears later in
        // the press does not set the latch.
        if (isMouseDown && !_isMouseDownAlreadyHandled)
        {
            _isMouseDownAlreadyHandled = true;
            if (thereIsATouchOnAUIControl)
            {
                _mouseDownOrigninatedOnUiControl = true;
            }
        }
        // On release both latches clear, so the next press is classified afresh.
        if (!isMouseDown && _isMouseDownAlreadyHandled)
        {
            _isMouseDownAlreadyHandled = false;
            _mouseDownOrigninatedOnUiControl = false;
        }

        // No velocity while the pointer is on UI, nor for a press that began on UI.
        if(!thereIsATouchOnAUIControl && !_mouseDownOrigninatedOnUiControl && isMouseDown)
		{
			// Dividing by frame time turns the delta into a rate; for example, a delta of (4, 2)
			// over 0.02 s becomes (200, 100) per second.
			Vector2 mouseDelta = _mouseHelper.GetMouseDelta() / Time.deltaTime;

			// Continuing the example, (200, 100) times 2 is (400, 200); assigning a Vector2 leaves
			// z at zero.
			result = new Vector2(mouseDelta.x * _speed, mouseDelta.y * _speed);
		}

		// Treats the scaled rate as degrees and converts it to radians, so (400, 200) becomes
		// about (6.98, 3.49); a zero result stays zero.
		return result * Mathf.Deg2Rad;
	}

    #endregion
    #region IUIControls implementation

    public bool IsUserGivingInput()
    {
        // Checks the start-of-press latch but not the current UI touch, so a press that began off
        // UI still counts as input while it is over UI.
        return !_mouseDownOrigninatedOnUiControl && _mouseHelper.IsMouseLeftButtonDown();
    }

    #endregion
}

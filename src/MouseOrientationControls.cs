/*
 * Turns the mouse into a club-orientation vector while the right button is held. The vector runs
 * from a fixed point far below the screen's centre to the mouse, with the mouse's height pinned to
 * mid-screen, so only horizontal movement changes it.
 */
using UnityEngine;

public class MouseOrientationControls : IUIControls, IClubOrientationControls
{
    private IMouseHelper _mouseHelper;
    private Camera _clubCamera;
    private GameObject _ball;
    private Vector2 _referencePointPosition;
    private int _mouseLockedYPosition;

    public MouseOrientationControls(IMouseHelper mouseHelper, GameObject ball, Camera clubCamera)
    {
        _clubCamera = clubCamera;
        _ball = ball;
        _mouseHelper = mouseHelper;

        // The reference point and locked row are taken from the screen size at construction and
        // are not updated on resize; integer division rounds odd widths down.
        _referencePointPosition = new Vector2(Screen.width / 2, -2000);
        _mouseLockedYPosition = Screen.height / 2;
    }

    bool IUIControls.IsUserGivingInput()
    {
        return _mouseHelper.IsMouseRightButtonDown();
    }

    Vector2 IClubOrientationControls.GetVector()
    {
        var currentMousePosition = _mouseHelper.GetMousePosition();

        // Example on 1920x1080: the reference is (960,-2000) and the locked y is 540, so mouse x
        // 1200 gives (240, 2540) and the vector tilts right as the mouse moves right.
        var mousePosition = currentMousePosition.ChangeY(_mouseLockedYPosition);

        return mousePosition - _referencePointPosition;
    }
}

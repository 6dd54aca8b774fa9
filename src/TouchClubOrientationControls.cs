/*
 * Turns a two-finger touch into a club-orientation vector pointing from the first finger to the
 * second. It registers with TouchManager as a whole-screen observer at background priority and
 * feeds each touch position into its own TouchDeltaProcessor. Input counts as active once both
 * processors report a non-zero position.
 */
using Talletra.UI;
using System.Collections.Generic;
using UnityEngine;

public class TouchClubOrientationControls : ITouchObserver, IUIControls, IClubOrientationControls
{
    private bool _clubControlsEnabled;
    private TouchDeltaProcessor _firstTouchDeltaProcessor;
    private TouchDeltaProcessor _secondTouchDeltaProcessor;
    private Vector2 _currentVector = Vector2.zero;

    public TouchClubOrientationControls(TouchManager touchManager)
    {
        touchManager.RegisterWholeScreenObserver(this, 2, TouchManager.BACKGROUND_PRIORITY);
        _firstTouchDeltaProcessor = new TouchDeltaProcessor();
        _secondTouchDeltaProcessor = new TouchDeltaProcessor();
    }

    bool IUIControls.IsUserGivingInput()
    {
        return _clubControlsEnabled;
    }

    void ITouchObserver.AreaTouchesUpdated(int areaID, List<Touch> touches, bool isInsideOriginalArea)
    {
        // With no touches, both processors are told the touch lifted and input turns off, but
        // _currentVector keeps its last value for later GetVector calls.
        if (touches.Count == 0)
        {
            _firstTouchDeltaProcessor.RegisterTouchLifted();
            _secondTouchDeltaProcessor.RegisterTouchLifted();
            _clubControlsEnabled = false;
        }
        else
        {
            _firstTouchDeltaProcessor.UpdateTouchPosition(touches[0].position);
            _secondTouchDeltaProcessor.UpdateTouchPosition(touches[1].position);

            // Zero is treated as "no position yet", so until both processors report one, neither
            // the vector nor the enabled flag changes; a finger exactly at the screen origin
            // counts as absent.
            if (_firstTouchDeltaProcessor.GetCurrentPosition() != Vector2.zero && _secondTouchDeltaProcessor.GetCurrentPosition() != Vector2.zero)
            {
                // Example: a first finger at (100,200) and a second at (300,250) give (200,50).
                _currentVector = _secondTouchDeltaProcessor.GetCurrentPosition() - _firstTouchDeltaProcessor.GetCurrentPosition();
                _clubControlsEnabled = true;
            }
        }
    }

    Vector2 IClubOrientationControls.GetVector()
    {
        return _currentVector;
    }
}

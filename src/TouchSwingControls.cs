/*
 * Converts whole-screen touch drags into a swing angular velocity. It registers with the touch
 * manager at construction, and the manager then pushes touch lists in through AreaTouchesUpdated.
 * Each push computes a velocity from the first touch's delta, which GetCurrentAngularVelocity
 * hands out once and then clears. When no touches remain, the velocity is zeroed and the delta
 * processor is told the touch ended.
 */
using System.Collections.Generic;
using UnityEngine;
using Talletra;
using Talletra.UI;

public class TouchSwingControls : ITouchObserver, IClubSwingControls, IUIControls
{
    /// <summary>
    /// Scales touch delta per second to degrees per second before the conversion to radians.
    /// </summary>
    const float _speed = 0.18f;
	/// <summary>
	/// Written by touch updates; each read returns it and then sets it back to zero.
	/// </summary>
	Vector3 _currentAngularVelocity = Vector3.zero;
	Vector2 _previousPosition;
    bool _isUserTouching;
    TouchDeltaProcessor _touchDeltaProcessor;

    public TouchSwingControls(IMonoBehaviourEventDispatcher mbed, TouchManager touchManager)
	{
        _touchDeltaProcessor = new TouchDeltaProcessor();
        // Registration happens in the constructor, so updates can arrive as soon as the object
        // exists.
        touchManager.RegisterWholeScreenObserver(this, 1, TouchManager.BACKGROUND_PRIORITY);
	}

    #region ITouchObserver implementation

    void ITouchObserver.AreaTouchesUpdated(int areaID, List<Touch> touches, bool isInsideOriginalArea)
	{
		if(touches.Count > 0)
		{
			_isUserTouching = true;
			// Only the first touch drives the swing; any extra fingers are ignored.
			Touch touch0 = touches[0];

            // The processor is given the new position before its delta is read.
            _touchDeltaProcessor.UpdateTouchPosition(touch0.position);
            Vector2 currentDelta = _touchDeltaProcessor.GetCurrentDelta();
            if (currentDelta != Vector2.zero)
            {
                // For example, a delta of (10, 5) over 0.02 s is (500, 250) per second; times 0.18
                // that is (90, 45) degrees per second, which becomes about (1.571, 0.785) radians.
                Vector2 touchToTouchDelta = currentDelta / Time.deltaTime * _speed;
                _currentAngularVelocity = new Vector3(touchToTouchDelta.x, touchToTouchDelta.y, 0f) * Mathf.Deg2Rad;
            }
            else
            {
                // A stationary touch sets zero rather than keeping the last velocity.
                _currentAngularVelocity = Vector3.zero;
            }

            _previousPosition = touch0.position;
		}
		else
		{
            // Tells the delta processor the touch ended before this control's own state is
            // cleared.
            _touchDeltaProcessor.RegisterTouchLifted();
			_currentAngularVelocity = Vector3.zero;
            _isUserTouching = false;
		}
	}

    #endregion
    #region IClubSwingControls implementation

    Vector3 IClubSwingControls.GetCurrentAngularVelocity()
    {
        // Each read clears the velocity, so a second read before the next touch update returns
        // zero and only one caller per update sees the value.
        Vector3 angularVel = _currentAngularVelocity;
        _currentAngularVelocity = Vector3.zero;
        return angularVel;
    }

    #endregion
    #region IUIControls implementation

    bool IUIControls.IsUserGivingInput()
    {
        // Set by any update that has touches, and cleared by an update that has none.
        return _isUserTouching;
    }

    #endregion
}

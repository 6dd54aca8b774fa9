/*
 * Wraps a real swing control and, while interception is enabled, returns stored override values
 * for angular velocity and user-input state instead of querying the wrapped control. With
 * interception off, both calls pass straight through. The override values persist across toggles,
 * so disabling and then re-enabling interception reuses the last values set.
 */
using UnityEngine;
using GolfMini;

public class SwingControlsOverrider : IClubSwingControls, IUIControls, ISwingControlsOverrider
{
    bool _interceptionEnabled;
    Vector3 _overridenAngularVelocity;
    bool _overridenIsUserGivingInput;
    /// <summary>
    /// The wrapped control, queried only when interception is off.
    /// </summary>
    IClubSwingControls _realSwingControls;

    public SwingControlsOverrider(IClubSwingControls realSwingControls) 
    {
        _realSwingControls = realSwingControls;
    }

    #region ISwingControlsOverrider implementation

    /// <summary>
    /// Both query methods read this on every call, so a change takes effect at the next poll.
    /// </summary>
    bool ISwingControlsOverrider.InterceptionEnabled 
    {
        get { return _interceptionEnabled; }
        set { _interceptionEnabled = value; }
    }
    /// <summary>
    /// Returned unchanged while intercepting; it stays at zero until set.
    /// </summary>
    Vector3 ISwingControlsOverrider.OverridenAngularVelocity
    {
        get { return _overridenAngularVelocity; }
        set { _overridenAngularVelocity = value; }
    }

    /// <summary>
    /// Stays false until set.
    /// </summary>
    bool ISwingControlsOverrider.OverridenIsUserGivingInput 
    {
        get { return _overridenIsUserGivingInput; }
        set { _overridenIsUserGivingInput = value; }
    }
    #endregion

    #region IClubSwingControls inmplementation

    public Vector3 GetCurrentAngularVelocity()
    {
        if (_interceptionEnabled)
        {
            return _overridenAngularVelocity;
        }
        else
        {
            // Any side effect of the wrapped control's read happens only on this path, not while
            // intercepting.
            return _realSwingControls.GetCurrentAngularVelocity();
        }
    }

    #endregion

    #region IUIControls implementation

    public bool IsUserGivingInput()
    {
        if (_interceptionEnabled)
        {
            return _overridenIsUserGivingInput;
        }
        else
        {
            // This call is available because IClubSwingControls extends IUIControls.
            return _realSwingControls.IsUserGivingInput();
        }    
    }

    #endregion
}

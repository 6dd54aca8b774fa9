using UnityEngine;

namespace GolfMini
{
    /// <summary>
    /// While interception is enabled, the swing controls report the overriden values instead of the
    /// player's input (tutorial hints drive the club with it).
    /// </summary>
    public interface ISwingControlsOverrider
    {
        bool InterceptionEnabled { get; set; }
        Vector3 OverridenAngularVelocity { get; set; }
        bool OverridenIsUserGivingInput { get; set; }
    }
}

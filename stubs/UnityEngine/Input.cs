// Stand-in for Unity's UnityEngine.Input: keys, mouse buttons and axes, touches and the gyroscope,
// read per frame. The host or a test drives it through UnityEngine.StandIn.Devices; a change takes
// effect at the next frame, so GetKeyDown/GetMouseButtonDown hold for exactly one frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Escape, H, R, F10, F12, LeftControl, RightControl }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Unity's attitude and rotationRateUnbiased are read-only sensor readings; here they can be
    /// set and keep whatever was last set, with an identity attitude and a zero rate by default.
    /// </summary>
    public class Gyroscope
    {
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public Vector3 rotationRateUnbiased { get; set; }
        public bool enabled { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _keysDown = new HashSet<KeyCode>();
        private static readonly bool[] _buttons = new bool[3], _buttonsDown = new bool[3], _buttonsUp = new bool[3];
        private static Vector3 _mousePosition, _previousMousePosition;
        private static Touch[] _touches = new Touch[0];
        private static readonly Gyroscope _gyro = new Gyroscope();

        /// <summary>Input Manager sensitivity of the "Mouse X"/"Mouse Y" axes (per pixel).</summary>
        public const float MouseSensitivity = 0.1f;

        public static bool GetKey(KeyCode key) { return _keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return _buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return _buttonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return _buttonsUp[button]; }
        public static Vector3 mousePosition { get { return _mousePosition; } }
        public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
        public static int touchCount { get { return _touches.Length; } }
        public static Touch GetTouch(int index) { return _touches[index]; }
        public static Gyroscope gyro { get { return _gyro; } }

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return (_mousePosition.x - _previousMousePosition.x) * MouseSensitivity;
                case "Mouse Y": return (_mousePosition.y - _previousMousePosition.y) * MouseSensitivity;
                // Every other axis reads 0 here, including Unity's default Horizontal and Vertical
                // axes, which Unity drives from keys; Unity throws an ArgumentException for an
                // axis that is not set up in the Input Manager.
                default: return 0f;
            }
        }

        internal static void NewFrame()
        {
            var d = StandIn.Devices.Take();
            _keysDown.Clear();
            foreach (var k in d.KeysPressed) { if (_keys.Add(k)) _keysDown.Add(k); }
            foreach (var k in d.KeysReleased) _keys.Remove(k);
            for (int i = 0; i < 3; i++)
            {
                _buttonsDown[i] = d.ButtonsPressed.Contains(i) && !_buttons[i];
                _buttonsUp[i] = d.ButtonsReleased.Contains(i) && (_buttons[i] || _buttonsDown[i]);
                if (_buttonsDown[i]) _buttons[i] = true;
                if (_buttonsUp[i]) _buttons[i] = false;
            }
            _previousMousePosition = _mousePosition;
            if (d.MousePosition.HasValue) _mousePosition = d.MousePosition.Value;
            if (d.Touches != null) _touches = d.Touches;
        }

        internal static void ResetState()
        {
            _keys.Clear(); _keysDown.Clear();
            for (int i = 0; i < 3; i++) _buttons[i] = _buttonsDown[i] = _buttonsUp[i] = false;
            _mousePosition = _previousMousePosition = Vector3.zero;
            _touches = new Touch[0];
            StandIn.Devices.Take();
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>Input devices of the stand-in (not Unity API): what the host or a test presses and moves.</summary>
    public static class Devices
    {
        internal class Pending
        {
            public List<KeyCode> KeysPressed = new List<KeyCode>(), KeysReleased = new List<KeyCode>();
            public List<int> ButtonsPressed = new List<int>(), ButtonsReleased = new List<int>();
            public Vector3? MousePosition;
            public Touch[] Touches;
        }

        private static Pending _pending = new Pending();

        internal static Pending Take() { var p = _pending; _pending = new Pending(); return p; }

        public static void PressKey(KeyCode key) { _pending.KeysPressed.Add(key); }
        public static void ReleaseKey(KeyCode key) { _pending.KeysReleased.Add(key); }
        public static void PressMouseButton(int button) { _pending.ButtonsPressed.Add(button); }
        public static void ReleaseMouseButton(int button) { _pending.ButtonsReleased.Add(button); }
        public static void MoveMouse(Vector2 screenPosition) { _pending.MousePosition = new Vector3(screenPosition.x, screenPosition.y, 0); }
        public static void SetTouches(params Touch[] touches) { _pending.Touches = touches.ToArray(); }
    }
}

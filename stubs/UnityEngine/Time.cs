// Stand-in for Unity's UnityEngine.Time: simulated time. Each frame advances the unscaled clock by
// the player's frame step and the game clock by that step times timeScale; inside FixedUpdate,
// time and deltaTime read the fixed clock, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        private static float _time, _deltaTime, _unscaledTime, _unscaledDeltaTime;
        internal static float levelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }

        public static float time { get { return StandIn.Player.InFixedStep ? fixedTime : _time; } }
        public static float deltaTime { get { return StandIn.Player.InFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float smoothDeltaTime { get { return _deltaTime; } }
        public static float unscaledTime { get { return _unscaledTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return _unscaledTime; } }
        public static float timeSinceLevelLoad { get { return _time - levelLoadTime; } }
        public static int frameCount { get { return StandIn.Player.FrameCount; } }

        internal static void AdvanceFrame(float step)
        {
            _unscaledDeltaTime = step;
            _unscaledTime += step;
            _deltaTime = step * timeScale;
            _time += _deltaTime;
        }

        internal static void ResetClock()
        {
            _time = _deltaTime = _unscaledTime = _unscaledDeltaTime = levelLoadTime = 0f;
            fixedTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}

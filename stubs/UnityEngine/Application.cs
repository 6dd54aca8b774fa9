// Stand-ins for Unity's UnityEngine.Application, Debug, Screen, SystemInfo and QualitySettings.
// Values a device would report are settable by the host or a test; scene loads go to the player.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WP8Player }

    public enum SystemLanguage { Dutch, English, French, German, Italian, Japanese, Portuguese, Spanish, Unknown }

    public enum NPOTSupport { None, Restricted, Full }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static LogCallback _logCallback;
        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "golfmini-standin");

        public static string loadedLevelName { get; internal set; } = "";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static bool isEditor { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get; set; } = AppContext.BaseDirectory;

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistentDataPath); return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        public static void LoadLevel(string name) { Player.RequestLoad(name, false); }
        public static void LoadLevelAdditive(string name) { Player.RequestLoad(name, true); }
        public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }
        /// <summary>
        /// Does nothing in this stub. Unity opens the URL in the device's browser.
        /// </summary>
        public static void OpenURL(string url) { }

        /// <summary>Writes the frame as a PNG of the screen's size (the stand-in renderer's blank image).</summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.GetFullPath(filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, StandIn.Renderer.BlankPng(Screen.width, Screen.height));
        }

        public static void Quit()
        {
            if (Player.QuitRequested) return;
            Player.QuitRequested = true;
            Player.BroadcastToAll("OnApplicationQuit");
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            Player.LogOutput?.Invoke(condition, type);
            _logCallback?.Invoke(condition, stackTrace ?? "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(str(message), "", LogType.Log); }
        public static void LogWarning(object message) { Application.Log(str(message), "", LogType.Warning); }
        public static void LogError(object message) { Application.Log(str(message), Environment.StackTrace, LogType.Error); }

        public static void LogException(Exception e)
        {
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        private static string str(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        /// <summary>The display's resolution (the desktop's when windowed, as in Unity); SetResolution sizes the window only.</summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// The full argument is ignored and only the window size changes. In Unity this call also
        /// switches full-screen mode.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }

        internal static void Reset()
        {
            width = 1280; height = 720;
            currentResolution = new Resolution { width = 1920, height = 1080 };
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in desktop";
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
        public static string processorType { get; set; } = "Stand-in CPU";
        public static int processorCount { get; set; } = Environment.ProcessorCount;
        public static int systemMemorySize { get; set; } = 4096;
        public static string graphicsDeviceName { get; set; } = "Stand-in renderer";
        public static string graphicsDeviceVendor { get; set; } = "Stand-in";
        public static int graphicsMemorySize { get; set; } = 1024;
        public static int graphicsShaderLevel { get; set; } = 30;
        public static int graphicsPixelFillrate { get; set; } = -1;
        public static int maxTextureSize { get; set; } = 4096;
        public static bool supportsShadows { get; set; } = true;
        public static NPOTSupport npotSupport { get; set; } = NPOTSupport.Full;
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int masterTextureLimit { get; set; }
        public static int GetQualityLevel() { return _level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = Math.Max(0, Math.Min(index, names.Length - 1)); }
    }
}

// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs: typed values stored in PlayerPrefs under the
// same key names (ints and bools as ints, floats as floats, the rest as invariant strings), so the
// host can seed a preference before the game sets its crypto key.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private static readonly CultureInfo _inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The key is ignored here, and every Set stores its value in PlayerPrefs readable as it
        /// is. The toolkit's ObscuredPrefs encrypts what it saves with this key.
        /// </summary>
        public static void SetNewCryptoKey(string newKey) { }

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
        public static void Save() { PlayerPrefs.Save(); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
        public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

        public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
        public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

        public static float GetFloat(string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }
        public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

        public static bool GetBool(string key, bool defaultValue) { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0; }
        public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); }

        public static long GetLong(string key, long defaultValue)
        {
            long v;
            return long.TryParse(PlayerPrefs.GetString(key, null), NumberStyles.Integer, _inv, out v) ? v : defaultValue;
        }
        public static void SetLong(string key, long value) { PlayerPrefs.SetString(key, value.ToString(_inv)); }

        public static double GetDouble(string key, double defaultValue)
        {
            double v;
            return double.TryParse(PlayerPrefs.GetString(key, null), NumberStyles.Float, _inv, out v) ? v : defaultValue;
        }
        public static void SetDouble(string key, double value) { PlayerPrefs.SetString(key, value.ToString("R", _inv)); }

        public static Vector3 GetVector3(string key, Vector3 defaultValue)
        {
            var parts = PlayerPrefs.GetString(key, "").Split(';');
            float x, y, z;
            if (parts.Length == 3 && float.TryParse(parts[0], NumberStyles.Float, _inv, out x)
                && float.TryParse(parts[1], NumberStyles.Float, _inv, out y) && float.TryParse(parts[2], NumberStyles.Float, _inv, out z))
                return new Vector3(x, y, z);
            return defaultValue;
        }
        public static void SetVector3(string key, Vector3 value)
        {
            PlayerPrefs.SetString(key, string.Join(";", value.x.ToString("R", _inv), value.y.ToString("R", _inv), value.z.ToString("R", _inv)));
        }
    }
}

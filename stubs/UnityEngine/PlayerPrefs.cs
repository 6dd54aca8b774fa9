// Stand-in for Unity's UnityEngine.PlayerPrefs: typed values (int, float, string) kept in memory and
// written to a JSON file whose path the host or a test sets (FilePath); every change is written.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values live in _values with their stored type. A Get of a different type than was set
    /// returns the default, as in Unity. Setting FilePath drops every value held and reloads from
    /// the file. Only int, float and string JSON values come back as typed values.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private static string _filePath;

        /// <summary>Stand-in setting: the JSON file the preferences live in (null: memory only). Setting it loads the file.</summary>
        public static string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                _values.Clear();
                if (value == null || !File.Exists(value)) return;
                foreach (var p in JObject.Parse(File.ReadAllText(value)).Properties())
                {
                    var v = p.Value;
                    _values[p.Name] = v.Type == JTokenType.Integer ? (object)v.Value<int>()
                        : v.Type == JTokenType.Float ? (object)v.Value<float>() : v.Value<string>();
                }
            }
        }

        public static bool HasKey(string key) { return _values.ContainsKey(key); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return _values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v; return _values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return _values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { set(key, value); }
        public static void SetFloat(string key, float value) { set(key, value); }
        public static void SetString(string key, string value) { set(key, value ?? ""); }
        public static void DeleteKey(string key) { if (_values.Remove(key)) Save(); }
        public static void DeleteAll() { _values.Clear(); Save(); }

        public static void Save()
        {
            if (_filePath == null) return;
            var o = new JObject();
            foreach (var kv in _values) o[kv.Key] = JToken.FromObject(kv.Value);
            string dir = Path.GetDirectoryName(Path.GetFullPath(_filePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(_filePath, o.ToString(Formatting.Indented));
        }

        private static void set(string key, object value)
        {
            object old;
            if (_values.TryGetValue(key, out old) && old.Equals(value)) return;
            _values[key] = value;
            Save();
        }
    }
}

// Stand-in for Unity's UnityEngine.Resources: prefabs that the host registers by path (built once
// as templates, in no scene) and assets registered by path; any other art asked for by type
// (Texture, Sprite, Material, AudioClip, Font, ...) is a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Func<GameObject>> _prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> _instances = new Dictionary<string, Object>();

        /// <summary>Stand-in API: a prefab at path, built on first load.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { _prefabBuilders[path] = build; _instances.Remove(path); }

        /// <summary>Stand-in API: an asset object at path.</summary>
        public static void RegisterAsset(string path, Object asset) { _assets[path] = asset; }

        internal static void ClearInstances() { _instances.Clear(); }

        public static Object Load(string path)
        {
            Object o;
            if (_instances.TryGetValue(path, out o) && o) return o;
            if (_assets.TryGetValue(path, out o)) return o;
            Func<GameObject> build;
            if (_prefabBuilders.TryGetValue(path, out build))
            {
                var go = Player.BuildTemplate(build);
                go.name = path.Substring(path.LastIndexOf('/') + 1);
                _instances[path] = go;
                return go;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object o = Load(path);
            if (o is T) return (T)o;
            if (o != null || typeof(T) == typeof(GameObject) || typeof(Component).IsAssignableFrom(typeof(T))) return null;
            var blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = path.Substring(path.LastIndexOf('/') + 1);
            _assets[path] = blank;
            return blank;
        }
    }
}

// The Unity stand-in's Instantiate (not Unity API): deep-copies a GameObject hierarchy with its
// components. Serialized fields are copied as Unity would (public fields of the game's types, every
// field of the stand-in's own types); references that point inside the copied
// hierarchy are re-pointed to the copy; delegates are not copied. Active copies get Awake.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Cloning runs in two passes inside Player.Deferred. First copyObjects builds the whole copied
    /// tree and fills map with each original object and its copy. Then copyFields fills the fields
    /// of every copied component. Doing the fields last means a reference to any object in the
    /// hierarchy already has an entry in map, so it points at the copy. References to objects
    /// outside the hierarchy are kept as they are.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly _stubs = typeof(Cloner).Assembly;

        public static Object Instantiate(Object original)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null) return cloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            Player.Deferred(() =>
            {
                copy = copyObjects(srcRoot, null, map);
                copy.transform.position = srcRoot.transform.position;
                copy.transform.rotation = srcRoot.transform.rotation;
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        copyFields(pair.Key, pair.Value, map);
            });
            if (original is GameObject) return copy;
            return (Object)map[original];
        }

        private static Object cloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            copyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject copyObjects(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(parent == null ? src.name + "(Clone)" : src.name);
            go.tag = src.tag;
            go.m_activeSelf = src.m_activeSelf;
            if (src.transform is RectTransform)
            {
                go.AddComponent(typeof(RectTransform));
                ((RectTransform)go.transform).sizeDelta = ((RectTransform)src.transform).sizeDelta;
            }
            go.transform.CopyPoseFrom(src.transform);
            if (parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = go;
                go.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (var c in go.m_components.ToArray()) if (!(c is Transform)) Player.ComponentAdded(c);
            foreach (var child in src.transform.m_children) copyObjects(child.gameObject, go.transform, map);
            return go;
        }

        private static bool isStub(Type t) { return t.Assembly == _stubs; }

        private static void copyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !isStub(t)) continue;
                    // Private fields of the game's types are never copied, even those marked
                    // SerializeField. Unity copies those fields.
                    bool serialized = isStub(t) || f.IsPublic;
                    if (!serialized || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(src);
                    object cloned;
                    if (tryClone(value, map, out cloned)) f.SetValue(dst, cloned);
                }
            }
        }

        private static bool tryClone(object value, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsValueType) return true;
            object mapped;
            if (map.TryGetValue(value, out mapped)) { result = mapped; return true; }
            if (value is Object) return true;
            if (value is Delegate) return false;
            var type = value.GetType();
            if (type.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(type.GetElementType(), src.Length);
                map[value] = arr;
                for (int i = 0; i < src.Length; i++) { object e; if (tryClone(src.GetValue(i), map, out e)) arr.SetValue(e, i); }
                result = arr;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value) { object e; if (tryClone(item, map, out e)) list.Add(e); }
                result = list;
                return true;
            }
            bool gameSerializable = !type.Assembly.FullName.StartsWith("System") && type.Assembly != typeof(object).Assembly
                && type.IsDefined(typeof(SerializableAttribute), false);
            if (isStub(type) || gameSerializable)
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) ctor.Invoke(copy, null);
                map[value] = copy;
                copyFields(value, copy, map);
                result = copy;
                return true;
            }
            return false;
        }
    }
}

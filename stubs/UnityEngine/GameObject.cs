// Stand-in for Unity's UnityEngine.GameObject: components, activation, tags, lookups of active
// objects, and the Unity 4 shortcuts (collider, renderer, camera, rigidbody, active).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_persistent;
        internal bool m_template;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_template = Player.BuildingTemplate;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Player.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws a UnityException when the tag
        /// is not defined in the Tag Manager.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value; } }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reports false here, where Unity throws a
                // MissingReferenceException on access.
                if (m_destroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        /// <summary>Unity 4 shortcut; writing it is SetActive.</summary>
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            var before = Player.SnapshotActive(this);
            m_activeSelf = value;
            Player.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (type == typeof(RectTransform))
            {
                if (m_transform is RectTransform) return m_transform;
                var rt = new RectTransform();
                rt.TakeOver(m_transform);
                m_components[m_components.IndexOf(m_transform)] = rt;
                m_transform = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.m_components.Where(c => !c.m_destroyed).OfType<T>());
            foreach (var child in go.m_transform.m_children.ToList()) collect(child.m_gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                var found = t.m_gameObject.GetComponent(typeof(T));
                if (found != null) return (T)(object)found;
            }
            return default(T);
        }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        /// <summary>By name among active objects, or by a "a/b/c" path from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var go in Player.LiveObjects())
                {
                    if (go.m_transform.m_parent != null || go.name != parts[0] || !go.activeInHierarchy) continue;
                    Transform t = go.m_transform;
                    for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Player.LiveObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// An undefined tag finds nothing here, so this gives null and FindGameObjectsWithTag below
        /// gives an empty array; Unity throws a UnityException for a tag not defined in the Tag
        /// Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Player.LiveObjects().FirstOrDefault(go => go._tag == tag && go.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Player.LiveObjects().Where(go => go._tag == tag && go.activeInHierarchy).ToArray();
        }
    }
}

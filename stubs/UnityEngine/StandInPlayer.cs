// The Unity stand-in's player (not Unity API): the object registry, message delivery by name, the
// component lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy), the frame loop with simulated
// time and fixed steps, Destroy at the end of the frame, and scene loading through builders that the
// host registers per scene name. Reset() destroys every object, persistent ones too, for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<KeyValuePair<string, bool>> _pendingLoads = new List<KeyValuePair<string, bool>>();
        private static int _deferAwake;
        private static List<Component> _deferred;

        /// <summary>Simulated seconds each frame lasts (unscaled).</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Number of frames run since the last reset.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Called with each Unity log line (Debug.Log and the log callback's input); the host prints it.</summary>
        public static Action<string, LogType> LogOutput;

        internal static bool BuildingTemplate;
        internal static bool InFixedStep;

        public static void RegisterScene(string name, Action build) { _sceneBuilders[name] = build; }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(o => !o.m_destroyed).ToList();
        }

        internal static void Register(GameObject go)
        {
            if (!go.m_template) _objects.Add(go);
        }

        /// <summary>Builds a prefab template: objects made inside are in no scene and get no messages.</summary>
        public static GameObject BuildTemplate(Func<GameObject> build)
        {
            bool was = BuildingTemplate;
            BuildingTemplate = true;
            try { return build(); }
            finally { BuildingTemplate = was; }
        }

        // ---- lifecycle -------------------------------------------------------------------------

        internal static bool IsLive(GameObject go) { return !go.m_template && !go.m_destroyed; }

        internal static void ComponentAdded(Component c)
        {
            if (!IsLive(c.m_gameObject)) return;
            if (_deferAwake > 0) { _deferred.Add(c); return; }
            if (c.m_gameObject.activeInHierarchy) awakeAndEnable(c);
        }

        private static void awakeAndEnable(Component c)
        {
            if (c.m_destroyed) return;
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Messages.Send(c, "Awake");
            }
            if (!c.m_enableNotified && c.IsEnabledForMessages && c.m_gameObject.activeInHierarchy && !c.m_destroyed)
            {
                c.m_enableNotified = true;
                Messages.Send(c, "OnEnable");
            }
        }

        private static void disable(Component c)
        {
            if (!c.m_enableNotified) return;
            c.m_enableNotified = false;
            Messages.Send(c, "OnDisable");
        }

        internal static List<GameObject> SnapshotActive(GameObject go)
        {
            var list = new List<GameObject>();
            collectActive(go, list);
            return list;
        }

        private static void collectActive(GameObject go, List<GameObject> list)
        {
            if (go.activeInHierarchy) list.Add(go);
            foreach (var t in go.m_transform.m_children) collectActive(t.m_gameObject, list);
        }

        internal static void ActivationChanged(GameObject go, List<GameObject> activeBefore)
        {
            if (!IsLive(go)) return;
            var all = new List<GameObject>();
            collectAll(go, all);
            foreach (var o in all)
            {
                bool was = activeBefore.Contains(o), now = o.activeInHierarchy;
                if (was == now) continue;
                foreach (var c in o.m_components.ToList())
                {
                    if (now)
                    {
                        if (_deferAwake > 0) { if (!_deferred.Contains(c)) _deferred.Add(c); }
                        else awakeAndEnable(c);
                    }
                    else
                    {
                        disable(c);
                        Coroutines.StopAll(c as MonoBehaviour);
                    }
                }
            }
        }

        private static void collectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var t in go.m_transform.m_children.ToList()) collectAll(t.m_gameObject, list);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_gameObject == null || !IsLive(b.m_gameObject) || !b.m_gameObject.activeInHierarchy || !b.m_awoken) return;
            if (b.m_enabled) awakeAndEnable(b);
            else disable(b);
        }

        /// <summary>Runs Awake/OnEnable for objects created by build only after build has made them all.</summary>
        internal static void Deferred(Action build)
        {
            if (_deferAwake++ == 0) _deferred = new List<Component>();
            try { build(); }
            finally
            {
                if (--_deferAwake == 0)
                {
                    var list = _deferred;
                    _deferred = null;
                    foreach (var c in list)
                        if (!c.m_destroyed && c.m_gameObject.activeInHierarchy) awakeAndEnable(c);
                }
            }
        }

        // ---- destruction -----------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float when)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            var go = obj as GameObject;
            if (go != null) { destroyGameObject(go); return; }
            var c = obj as Component;
            if (c != null)
            {
                // This destroys the whole GameObject. Unity instead refuses to destroy a Transform
                // component, logs an error and leaves the object in place.
                if (c is Transform) { destroyGameObject(c.m_gameObject); return; }
                if (IsLive(c.m_gameObject)) disable(c);
                Coroutines.StopAll(c as MonoBehaviour);
                if (c.m_awoken) Messages.Send(c, "OnDestroy");
                c.m_destroyed = true;
                c.m_gameObject.m_components.Remove(c);
                return;
            }
            obj.m_destroyed = true;
        }

        private static void destroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            var all = new List<GameObject>();
            collectAll(go, all);
            bool live = IsLive(go);
            foreach (var o in all)
                foreach (var c in o.m_components.ToList())
                {
                    if (live) disable(c);
                    Coroutines.StopAll(c as MonoBehaviour);
                }
            foreach (var o in all)
            {
                foreach (var c in o.m_components.ToList())
                    if (live && c.m_awoken && !c.m_destroyed) Messages.Send(c, "OnDestroy");
            }
            foreach (var o in all)
            {
                foreach (var c in o.m_components) c.m_destroyed = true;
                o.m_destroyed = true;
            }
            var p = go.m_transform.m_parent;
            if (p != null) p.m_children.Remove(go.m_transform);
            _objects.RemoveAll(o => o.m_destroyed);
        }

        private static void processDestroyQueue()
        {
            if (_destroyQueue.Count == 0) return;
            float now = Time.time;
            var due = _destroyQueue.Where(e => e.Value <= now).ToList();
            _destroyQueue.RemoveAll(e => e.Value <= now);
            foreach (var e in due) DestroyNow(e.Key);
        }

        // ---- scenes ----------------------------------------------------------------------------

        internal static void RequestLoad(string name, bool additive)
        {
            _pendingLoads.Add(new KeyValuePair<string, bool>(name, additive));
        }

        private static void processLoads()
        {
            while (_pendingLoads.Count > 0)
            {
                var load = _pendingLoads[0];
                _pendingLoads.RemoveAt(0);
                Action build;
                if (!_sceneBuilders.TryGetValue(load.Key, out build))
                {
                    Debug.LogError("Level '" + load.Key + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                    continue;
                }
                if (!load.Value)
                {
                    foreach (var go in _objects.Where(o => o.m_transform.m_parent == null && !o.m_persistent).ToList())
                        destroyGameObject(go);
                    Application.loadedLevelName = load.Key;
                    Time.levelLoadTime = Time.time;
                }
                Deferred(build);
            }
        }

        // ---- frame loop ------------------------------------------------------------------------

        /// <summary>Runs one frame: Start, fixed steps (FixedUpdate, physics), Update, coroutines, LateUpdate, OnGUI, destroys, loads.</summary>
        public static void Frame()
        {
            processLoads();
            Time.AdvanceFrame(FrameStep);
            FrameCount++;
            Input.NewFrame();

            var targets = messageTargets();
            foreach (var c in targets)
            {
                if (c.m_started || c.m_destroyed || !c.IsEnabledForMessages || !c.m_gameObject.activeInHierarchy) continue;
                c.m_started = true;
                Messages.Send(c, "Start");
            }

            float fdt = Time.fixedDeltaTime;
            // No limit like Unity's Time.maximumDeltaTime caps how many fixed steps one frame may
            // catch up.
            while (Time.timeScale > 0 && Time.fixedTime + fdt <= Time.time + 1e-6f)
            {
                Time.fixedTime += fdt;
                InFixedStep = true;
                try
                {
                    broadcast(targets, "FixedUpdate");
                    PhysicsWorld.Step(fdt);
                }
                finally { InFixedStep = false; }
                fdt = Time.fixedDeltaTime;
            }

            broadcast(targets, "Update");
            Coroutines.Resume();
            broadcast(targets, "LateUpdate");
            // OnGUI runs once per frame here, with no GUI event. Unity calls it once per GUI
            // event, so at least a layout pass and a repaint pass each frame.
            broadcast(targets, "OnGUI");
            processDestroyQueue();
            processLoads();
        }

        /// <summary>Awoken components of live objects, in creation order; activity is checked when a message is sent.</summary>
        private static List<Component> messageTargets()
        {
            var list = new List<Component>();
            foreach (var go in _objects)
            {
                if (go.m_destroyed) continue;
                foreach (var c in go.m_components) if (c.m_awoken && !(c is Transform)) list.Add(c);
            }
            return list;
        }

        private static void broadcast(List<Component> targets, string message)
        {
            foreach (var c in targets)
            {
                if (!c.m_started || c.m_destroyed || !c.IsEnabledForMessages || !c.m_gameObject.activeInHierarchy) continue;
                Messages.Send(c, message);
            }
        }

        /// <summary>Sends a message with arguments to every live, enabled component (OnApplicationPause, OnApplicationQuit).</summary>
        public static void BroadcastToAll(string message, params object[] args)
        {
            foreach (var c in messageTargets())
                if (!c.m_destroyed && c.IsEnabledForMessages && c.m_gameObject.activeInHierarchy) Messages.Send(c, message, args);
        }

        /// <summary>Destroys every object (persistent ones too), clears pending loads and destroys, resets time, input and the screen.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.Where(o => o.m_transform.m_parent == null).ToList()) destroyGameObject(go);
            _objects.Clear();
            _destroyQueue.Clear();
            _pendingLoads.Clear();
            Coroutines.Clear();
            PhysicsWorld.Reset();
            Resources.ClearInstances();
            Application.loadedLevelName = "";
            QuitRequested = false;
            FrameCount = 0;
            Time.ResetClock();
            Input.ResetState();
            Screen.Reset();
        }
    }

    /// <summary>Unity messages: instance methods found by name (any visibility, base classes too).</summary>
    public static class Messages
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        private static MethodInfo find(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!_cache.TryGetValue(type, out byName)) _cache[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (byName.TryGetValue(name, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            byName[name] = m;
            return m;
        }

        /// <summary>Calls the message if the component declares it; an exception is logged, as Unity does.</summary>
        public static void Send(Component c, string name, params object[] args)
        {
            var m = find(c.GetType(), name);
            if (m == null) return;
            var ps = m.GetParameters();
            object[] callArgs = ps.Length == 0 ? null : ps.Length == args.Length ? args : null;
            if (ps.Length > 0 && callArgs == null) return;
            // The return value is dropped. A message declared as IEnumerator, such as an
            // IEnumerator Start, is never run here, while Unity starts it as a coroutine.
            try { m.Invoke(c, callArgs); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}

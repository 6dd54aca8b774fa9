using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talletra
{
    /// <summary>
    /// Calls back once when the scene that is current at construction unloads.
    /// </summary>
    public class SceneUnloadDetector
    {
        public SceneUnloadDetector(Action onSceneUnload)
        {
            SceneUnloadNotifier.Current.Unloading += onSceneUnload;
        }
    }

    /// <summary>
    /// Lives on the non persistent talletra container, which every scene load destroys: its
    /// OnDestroy marks the end of the scene it was created in.
    /// </summary>
    public class SceneUnloadNotifier : MonoBehaviour
    {
        public event Action Unloading;

        public bool IsUnloaded { get; private set; }

        /// <summary>
        /// The notifier of the scene loaded now.
        /// </summary>
        public static SceneUnloadNotifier Current
        {
            get { return TalletraContainer.GetScriptInstance<SceneUnloadNotifier>(); }
        }

        /// <summary>
        /// True once the scene this notifier belongs to has unloaded.
        /// </summary>
        public static bool HasUnloaded(SceneUnloadNotifier notifier)
        {
            return notifier == null || notifier.IsUnloaded;
        }

        private void OnDestroy()
        {
            IsUnloaded = true;
            var handlers = Unloading;
            Unloading = null;
            if (handlers != null)
            {
                handlers();
            }
        }
    }

    /// <summary>
    /// Subscriptions of a SceneEvent: each one is tied to the scene current when it was made and
    /// is dropped once that scene has unloaded.
    /// </summary>
    internal class SceneEventSubscriptions<THandler>
    {
        private List<KeyValuePair<THandler, SceneUnloadNotifier>> _subscriptions = new List<KeyValuePair<THandler, SceneUnloadNotifier>>();
        private readonly bool _processPastEvents;
        private Action<THandler> _lastCall;

        public SceneEventSubscriptions(bool processPastEvents)
        {
            _processPastEvents = processPastEvents;
        }

        /// <summary>
        /// With processPastEvents, a handler added after an invocation gets that invocation at once.
        /// </summary>
        public void Add(THandler handler)
        {
            removeDead();
            _subscriptions.Add(new KeyValuePair<THandler, SceneUnloadNotifier>(handler, SceneUnloadNotifier.Current));
            if (_processPastEvents && _lastCall != null)
            {
                _lastCall(handler);
            }
        }

        /// <summary>
        /// Calls the live handlers, over a copy, so handlers may subscribe while the event is invoked.
        /// </summary>
        public void Invoke(Action<THandler> call)
        {
            _lastCall = call;
            removeDead();
            foreach (var handler in _subscriptions.ConvertAll(s => s.Key))
            {
                call(handler);
            }
        }

        private void removeDead()
        {
            _subscriptions.RemoveAll(s => SceneUnloadNotifier.HasUnloaded(s.Value));
        }
    }
}

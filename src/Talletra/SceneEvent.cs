using System;

namespace Talletra
{
    /// <summary>
    /// Event for scene objects: a subscription lasts until the scene that was loaded when it was
    /// made unloads. With processPastEvents, a late subscriber gets the last invocation at once.
    /// persistent and auto change nothing here.
    /// </summary>
    public class SceneEvent
    {
        private SceneEventSubscriptions<Action> _subscriptions = new SceneEventSubscriptions<Action>();
        private bool _processPastEvents;
        private bool _wasInvoked;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _processPastEvents = processPastEvents;
        }

        public void Subscribe(Action action)
        {
            _subscriptions.Add(action);
            if (_processPastEvents && _wasInvoked)
            {
                action();
            }
        }

        public void Invoke()
        {
            _wasInvoked = true;
            foreach (var action in _subscriptions.GetLiveHandlers())
            {
                action();
            }
        }
    }

    public class SceneEvent<T>
    {
        private SceneEventSubscriptions<Action<T>> _subscriptions = new SceneEventSubscriptions<Action<T>>();
        private bool _processPastEvents;
        private bool _wasInvoked;
        private T _lastArg;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _processPastEvents = processPastEvents;
        }

        public void Subscribe(Action<T> action)
        {
            _subscriptions.Add(action);
            if (_processPastEvents && _wasInvoked)
            {
                action(_lastArg);
            }
        }

        public void Invoke(T arg)
        {
            _wasInvoked = true;
            _lastArg = arg;
            foreach (var action in _subscriptions.GetLiveHandlers())
            {
                action(arg);
            }
        }
    }

    public class SceneEvent<T1, T2>
    {
        private SceneEventSubscriptions<Action<T1, T2>> _subscriptions = new SceneEventSubscriptions<Action<T1, T2>>();
        private bool _processPastEvents;
        private bool _wasInvoked;
        private T1 _lastArg1;
        private T2 _lastArg2;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _processPastEvents = processPastEvents;
        }

        public void Subscribe(Action<T1, T2> action)
        {
            _subscriptions.Add(action);
            if (_processPastEvents && _wasInvoked)
            {
                action(_lastArg1, _lastArg2);
            }
        }

        public void Invoke(T1 arg1, T2 arg2)
        {
            _wasInvoked = true;
            _lastArg1 = arg1;
            _lastArg2 = arg2;
            foreach (var action in _subscriptions.GetLiveHandlers())
            {
                action(arg1, arg2);
            }
        }
    }
}

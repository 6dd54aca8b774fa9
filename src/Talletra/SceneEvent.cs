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
        private readonly SceneEventSubscriptions<Action> _subscriptions;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _subscriptions = new SceneEventSubscriptions<Action>(processPastEvents);
        }

        public void Subscribe(Action action)
        {
            _subscriptions.Add(action);
        }

        public void Invoke()
        {
            _subscriptions.Invoke(action => action());
        }
    }

    public class SceneEvent<T>
    {
        private readonly SceneEventSubscriptions<Action<T>> _subscriptions;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _subscriptions = new SceneEventSubscriptions<Action<T>>(processPastEvents);
        }

        public void Subscribe(Action<T> action)
        {
            _subscriptions.Add(action);
        }

        public void Invoke(T arg)
        {
            _subscriptions.Invoke(action => action(arg));
        }
    }

    public class SceneEvent<T1, T2>
    {
        private readonly SceneEventSubscriptions<Action<T1, T2>> _subscriptions;

        public SceneEvent(bool persistent = false, bool processPastEvents = false, bool auto = false)
        {
            _subscriptions = new SceneEventSubscriptions<Action<T1, T2>>(processPastEvents);
        }

        public void Subscribe(Action<T1, T2> action)
        {
            _subscriptions.Add(action);
        }

        public void Invoke(T1 arg1, T2 arg2)
        {
            _subscriptions.Invoke(action => action(arg1, arg2));
        }
    }
}

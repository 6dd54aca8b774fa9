using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talletra
{
    /// <summary>
    /// Calls actions repeatedly at an interval, across scene loads: it ticks from the persistent
    /// dispatcher, with unscaled time. Ids start at 0.
    /// </summary>
    public class UnityPersistenInvoker : IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        private class RepeatedAction
        {
            public int Id;
            public Action Action;
            public float Interval;
            public float TimeLeft;
            public string Name;
        }

        private List<RepeatedAction> _actions = new List<RepeatedAction>();
        private int _nextId;
        private MonoBehaviourEventDispatcher _mbed;

        /// <summary>
        /// delayBeforeFirstCall below 0 waits one interval before the first call.
        /// </summary>
        public int Repeat(Action action, float intervalSeconds, float delayBeforeFirstCall, string name)
        {
            ensureTicking();
            var repeated = new RepeatedAction
            {
                Id = _nextId++,
                Action = action,
                Interval = intervalSeconds,
                TimeLeft = delayBeforeFirstCall < 0 ? intervalSeconds : delayBeforeFirstCall,
                Name = name
            };
            _actions.Add(repeated);
            return repeated.Id;
        }

        public void StopRepeat(int id)
        {
            _actions.RemoveAll(a => a.Id == id);
        }

        void IUpdateConsumer.Update()
        {
            float deltaTime = Time.unscaledDeltaTime;
            foreach (var action in _actions.ToArray())
            {
                // Skips actions stopped by an earlier one in this frame.
                if (!_actions.Contains(action))
                {
                    continue;
                }
                action.TimeLeft -= deltaTime;
                if (action.TimeLeft <= 0)
                {
                    // Keeps the overshoot so calls stay on the interval; never more than one call a frame.
                    action.TimeLeft += action.Interval;
                    if (action.TimeLeft <= 0)
                    {
                        action.TimeLeft = action.Interval;
                    }
                    action.Action();
                }
            }
        }

        /// <summary>
        /// The persistent dispatcher only goes away when everything is torn down; a new one is
        /// then fetched on the next Repeat.
        /// </summary>
        private void ensureTicking()
        {
            if (_mbed == null)
            {
                _mbed = TalletraContainer.GetPersistentScriptInstance<MonoBehaviourEventDispatcher>();
                _mbed.SubscribeUpdate(this);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talletra
{
    /// <summary>
    /// Runs actions once after a delay, counted down in the given dispatcher's Update with
    /// unscaled time, so waits go on while the game is paused (Time.timeScale 0). Ids start at 1.
    /// </summary>
    public class DelayedMethodInvoker : IDelayedMethodInvoker, IMonoBehaviourEventConsumer, IUpdateConsumer
    {
        private class DelayedAction
        {
            public int Id;
            public Action Action;
            public float TimeLeft;
        }

        private List<DelayedAction> _actions = new List<DelayedAction>();
        private int _lastActionId;

        public DelayedMethodInvoker(IMonoBehaviourEventDispatcher mbed)
        {
            mbed.SubscribeUpdate(this);
        }

        public int InvokeLater(Action actionDelegate, float timeToWaitBeforeCall = 0.001f)
        {
            _lastActionId++;
            _actions.Add(new DelayedAction { Id = _lastActionId, Action = actionDelegate, TimeLeft = timeToWaitBeforeCall });
            return _lastActionId;
        }

        public void UpdateTimeToWaitForActionID(int actionID, float timeToWait)
        {
            var action = find(actionID);
            if (action != null)
            {
                action.TimeLeft = timeToWait;
            }
        }

        /// <summary>
        /// 0 for an action that already ran or is unknown.
        /// </summary>
        public float GetTimeLeftForActionID(int actionID)
        {
            var action = find(actionID);
            return action != null ? Mathf.Max(0, action.TimeLeft) : 0;
        }

        void IUpdateConsumer.Update()
        {
            float deltaTime = Time.unscaledDeltaTime;
            // Actions added while these run wait for the next frame.
            foreach (var action in _actions.ToArray())
            {
                action.TimeLeft -= deltaTime;
                if (action.TimeLeft <= 0 && _actions.Remove(action))
                {
                    action.Action();
                }
            }
        }

        private DelayedAction find(int actionID)
        {
            return _actions.Find(a => a.Id == actionID);
        }
    }
}

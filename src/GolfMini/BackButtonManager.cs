using System;
using System.Collections.Generic;
using Talletra;
using UnityEngine;

namespace GolfMini
{
    /// <summary>
    /// One per scene. Keeps the stack of foreground windows (and open alerts) that the device back
    /// key closes, top first; with none open, raises BackHitWithoutForegroundWindow.
    /// </summary>
    public class BackButtonManager : IUpdateConsumer
    {
        private class Entry
        {
            public GameObject Window;
            public Func<bool> OnBack;
            public Alert Alert;

            // Windows closed by their own buttons are never removed, so they are skipped here.
            public bool IsLive
            {
                get { return Alert != null ? Alert.AlertPanel != null : Window != null && Window.activeInHierarchy; }
            }
        }

        private readonly List<Entry> _stack = new List<Entry>();

        public SceneEvent BackHitWithoutForegroundWindow { get; private set; }

        /// <summary>
        /// The back key is read on every platform (Escape on desktop).
        /// </summary>
        public BackButtonManager(IMonoBehaviourEventDispatcher mbed, IPlatform platform)
        {
            BackHitWithoutForegroundWindow = new SceneEvent();
            Alert.NewAlertOpened.Subscribe(alert => _stack.Add(new Entry { Alert = alert }));
            mbed.AutoSubscribe(this);
        }

        /// <summary>
        /// onBack returning true means it handled the back key; null or false deactivates the window.
        /// </summary>
        public void AddNewlyOpenedForegroundWindow(GameObject window, Func<bool> onBack = null)
        {
            _stack.Add(new Entry { Window = window, OnBack = onBack });
        }

        public void RemoveTopWindowFromStack()
        {
            Entry top = popDeadEntriesAndPeek();
            if (top != null)
            {
                _stack.RemoveAt(_stack.Count - 1);
            }
        }

        void IUpdateConsumer.Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                onBackHit();
            }
        }

        private void onBackHit()
        {
            Entry top = popDeadEntriesAndPeek();
            if (top == null)
            {
                BackHitWithoutForegroundWindow.Invoke();
                return;
            }

            if (top.Alert != null)
            {
                // An alert the user cannot close stays open and keeps its place.
                top.Alert.CloseWithBackButton();
                if (top.Alert.AlertPanel == null)
                {
                    _stack.Remove(top);
                }
                return;
            }

            _stack.RemoveAt(_stack.Count - 1);
            if (top.OnBack == null || !top.OnBack())
            {
                top.Window.SetActive(false);
            }
        }

        private Entry popDeadEntriesAndPeek()
        {
            while (_stack.Count > 0 && !_stack[_stack.Count - 1].IsLive)
            {
                _stack.RemoveAt(_stack.Count - 1);
            }
            return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        }
    }
}

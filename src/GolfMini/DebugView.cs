/*
 * Debug overlay whose own visibility follows the model's DevCodeEntered flag. It also toggles a
 * log panel and a graph panel. The log text is copied from the persistent in-memory log repo only
 * while the log panel is active. Init must run before RefreshDebugButtonVisibility.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Talletra;
using Talletra.Logging;
using GolfMini.Model;
using GolfMini;

namespace GolfMini {
    public class DebugView : MonoBehaviour {
        private InMemoryTextLogRepo _logRepo;
        private RootModel _rootModel;

        public Text LogText;
        public GameObject LogView;
        public GameObject GraphView;

        void Awake() {
            LogView.SetActive(false);
            GraphView.SetActive(false);
            _logRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>();
            _logRepo.LogTextChanged.Subscribe(onLogTextChanged);
        }

        private void onLogTextChanged() {
            if(LogView.activeInHierarchy) {
                LogText.text = _logRepo.CurrentLogText;
            }
        }

        public void RefreshDebugButtonVisibility() {
            // SetActive is called only when the state differs from the flag.
            if((bool)_rootModel.DevCodeEntered != gameObject.activeSelf) {
                gameObject.SetActive((bool)_rootModel.DevCodeEntered);
            }
        }

        public void Init(RootModel rootModel) {
            _rootModel = rootModel;
            RefreshDebugButtonVisibility();
        }

        public void ToggleDebugView() {
            LogView.SetActive(!LogView.activeSelf);
            // Log changes were skipped while the panel was hidden, so the text is refreshed right
            // after toggling.
            onLogTextChanged();
        }

        public void ToggleGraphView() {
            GraphView.SetActive(!GraphView.activeSelf);
        }
    }
}

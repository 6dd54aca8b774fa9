using System;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    /// <summary>
    /// Widgets of the "game-ui/AlertPanel" prefab; Alert fills them and listens to the events,
    /// which the panel's buttons raise.
    /// </summary>
    public class AlertBehaviour : MonoBehaviour
    {
        public Text Title;
        public Text Message;
        public Text OkButtonText;
        public Text CancelButtonText;

        public GameObject OkCancelButtonsContainer;
        public GameObject ProgressWheel;
        public GameObject TapAnywhere;

        public event Action OnClose;
        public event Action OnOK;
        public event Action OnCancel;

        /// <summary>
        /// The full-panel button.
        /// </summary>
        public void TapAnywhereClick()
        {
            if (OnClose != null)
                OnClose();
        }

        public void OkClick()
        {
            if (OnOK != null)
                OnOK();
        }

        public void CancelClick()
        {
            if (OnCancel != null)
                OnCancel();
        }
    }
}

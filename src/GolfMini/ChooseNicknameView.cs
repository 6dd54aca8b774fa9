using System;
using UnityEngine;
using UnityEngine.UI;
using GolfMini.Model;

namespace GolfMini
{
    /// <summary>
    /// Asks for a display name, sends it to the server and closes once the account has it.
    /// </summary>
    public class ChooseNicknameView : MonoBehaviour
    {
        public InputField NicknameField;
        public Button OkButton;
        public GameObject ProgressWheel;

        private RootModel _rootModel;
        private AccountController _accountController;
        private Action _afterChosen;
        private bool _waitingForServer;

        public void Init(RootModel rootModel, AccountController accountController)
        {
            _rootModel = rootModel;
            _accountController = accountController;

            rootModel.Account.DisplayNameUpdated.Subscribe(onDisplayNameUpdated);
        }

        /// <summary>
        /// afterChosen runs once the name is set; it may be null.
        /// </summary>
        public void Show(Action afterChosen)
        {
            _afterChosen = afterChosen;
            _waitingForServer = false;
            NicknameField.text = _rootModel.Account.DisplayName ?? string.Empty;
            ProgressWheel.SetActive(false);
            OkButton.interactable = true;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The OK button: an empty name is refused.
        /// </summary>
        public void Submit()
        {
            string nickname = (NicknameField.text ?? string.Empty).Trim();
            if (nickname.Length == 0)
            {
                Alert.Info(Translation.Get("ALERT_TITLE_VALIDATION_ERROR"), Translation.Get("NICKNAME_REQUIRED"));
                return;
            }

            _waitingForServer = true;
            ProgressWheel.SetActive(true);
            OkButton.interactable = false;
            _accountController.ChangeDisplayName(nickname);
        }

        public void Close()
        {
            _waitingForServer = false;
            _afterChosen = null;
            gameObject.SetActive(false);
        }

        private void onDisplayNameUpdated()
        {
            if (!_waitingForServer)
                return;

            if (String.IsNullOrEmpty(_rootModel.Account.DisplayName))
            {
                // Refused by the server: let the player try another name.
                _waitingForServer = false;
                ProgressWheel.SetActive(false);
                OkButton.interactable = true;
                return;
            }

            Action afterChosen = _afterChosen;
            Close();
            if (afterChosen != null)
                afterChosen();
        }
    }
}

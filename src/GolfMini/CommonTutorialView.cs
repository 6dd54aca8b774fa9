/*
 * Drives the shared tutorial overlay. It shows paged messages in a top or bottom box, the
 * step-finished panel, the title and the skip and exit buttons, and it reports step actions to
 * analytics and the tutorial controller. Init must run first, because it stores the model and
 * controller and makes the bottom box the current one. A message is split into pages: the first
 * page is shown at once and the rest wait in _currentMultiMessage, and CheckTutorialMessage
 * advances through them. On the last step, finishing shows a closing message, and the tutorial
 * only advances once that message is dismissed.
 */
using UnityEngine;
using System;
using Talletra.EffectsModule;
using UnityEngine.UI;
using System.Collections.Generic;

namespace GolfMini
{
    public class CommonTutorialView : MonoBehaviour
    {
        public GameObject StepFinishedContainer;
        public GameObject BottomTutorialMessageContainer;
        public GameObject TopTutorialMessageContainer;
        public Text StepFinishedMessageLabel;
        public GameObject Step1Container;
        public GameObject OtherStepsContainer;

        public GameObject ExitButton;
        public GameObject SkipButton;
        public Text TutorialTitle;        
        public Text SkipButtonText;

        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check when
        /// nothing has subscribed.
        /// </summary>
        public event Action OnRetryStep = delegate {};
        public event Action OnLastMessageShown = delegate {};

        private GameObject _currentTutorialMessageContainer;
        private Text _tutorialMessageLabel;

        /// <summary>
        /// This step number ends the flow in FinishTutorialStep, decides the skip button's handling
        /// in LevelIsReady and is the total shown in the title.
        /// </summary>
        private int _lastStepNumber = 3;

        protected TutorialController _tutorialController;
        private GolfMini.Model.Tutorial _model;

        /// <summary>
        /// Holds the pages still to show, in order; the page currently on screen has already been
        /// removed from it.
        /// </summary>
        private List<string> _currentMultiMessage = new List<string>();
        /// <summary>
        /// Set only while the last step's finish message is up, so that the dismissal after its
        /// last page calls GoToNextStep exactly once.
        /// </summary>
        private bool _waitingForNextMessageValidatedBeforeEndingTheStep;

        public void Init(GolfMini.Model.Tutorial model, TutorialController tutorialController, BackButtonManager backButtonManager)
        {
            _currentTutorialMessageContainer = BottomTutorialMessageContainer;
            fetchCurrentTutorialMessageLabel();
            _tutorialController = tutorialController;
            _model = model;

            StepFinishedContainer.SetActive(false);
            BottomTutorialMessageContainer.SetActive(false);
            TopTutorialMessageContainer.SetActive(false);

            Step1Container.SetActive(false);
            OtherStepsContainer.SetActive(false);
            SkipButton.SetActive(false);
            ExitButton.SetActive(false);

            // Every container is hidden first, then only OtherStepsContainer is shown again, so
            // Step1Container stays hidden.
            OtherStepsContainer.SetActive(true);

            backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() =>
            {
                SkipTutorial();
            });

            // The current step and _lastStepNumber are passed as format arguments, so step 2
            // yields the title followed by the step text built from 2 and 3.
            TutorialTitle.text = Translation.Get("TUTORIAL_TITLE")+" - "+Translation.Get("TUT_STEP_NUMBER", model.CurrentStep, _lastStepNumber);
        }

        private void fetchCurrentTutorialMessageLabel()
        {
            // Expects the container's first child to carry the Text label; this must run again
            // whenever _currentTutorialMessageContainer changes.
            _tutorialMessageLabel = _currentTutorialMessageContainer.transform.GetChild(0).GetComponent<Text>();
        }

        public void FinishTutorialStep()
        {
            StepFinishedContainer.SetActive(false);

            Analytics.CustomEvent("TutorialStep", 
                new Dictionary<string, object>
                {
                    {"Action","Finish"},
                    {"StepNumber",_model.CurrentStep}
                });

            // On the last step the controller is not advanced here; CheckTutorialMessage does it
            // after the finish message is closed.
            if(_model.CurrentStep == _lastStepNumber)
            {
                ShowTutorialMessage_Translate("TUTORIAL_FINISH_MESSAGE", showOkButton: true);
                _waitingForNextMessageValidatedBeforeEndingTheStep = true;
            }
            else
                _tutorialController.GoToNextStep();
        }

        public void SkipTutorialStep()
        {
            SkipButton.SetActive(false);
            ExitButton.SetActive(false);

            Analytics.CustomEvent("TutorialStep", 
                new Dictionary<string, object>
                {
                    {"Action","Skip"},
                    {"StepNumber",_model.CurrentStep}
                });

            _tutorialController.GoToNextStep();
        }

        public void SkipTutorial()
        {
            SkipButton.SetActive(false);
            ExitButton.SetActive(false);
            _tutorialController.SkipTutorial();
        }

        public void HideCurrentTutorialMessage()
        {
            _currentMultiMessage.Clear();
            _currentTutorialMessageContainer.SetActive(false);
        }

        /// <summary>
        /// Shows the pages in the bottom box with an OK button and returns true when more pages
        /// remain. At least one message is required, because messages[0] is read.
        /// </summary>
        public bool ShowTutorialMessage(params string[] messages)
        {
            return showTutorialMessage(messages, false, true);
        }

        private bool showTutorialMessage(string[] messages, bool putToTopOfScreen, bool showOkButton)
        {
			// The previous box is hidden before the switch, so moving from bottom to top does not
			// leave both boxes visible.
			_currentTutorialMessageContainer.SetActive(false);
            // A new message replaces the pages still queued from an earlier one.
            _currentMultiMessage.Clear();

            if(putToTopOfScreen)
                _currentTutorialMessageContainer = TopTutorialMessageContainer;
            else
                _currentTutorialMessageContainer = BottomTutorialMessageContainer;

            // The second child is taken to be the OK button, shown or hidden for each message.
            _currentTutorialMessageContainer.transform.GetChild(1).gameObject.SetActive(showOkButton);

            fetchCurrentTutorialMessageLabel();

            bool isMultiMessage = false;

            _currentTutorialMessageContainer.SetActive(true);
            // For the pages "A", "B", "C", "A" is shown, the queue becomes "B", "C" and the method
            // returns true. A single page raises OnLastMessageShown at once and returns false.
            _tutorialMessageLabel.SetText(messages[0]);
    
            if(messages.Length > 1)
            {
                _currentMultiMessage.AddRange(messages);
                _currentMultiMessage.RemoveAt(0);

                isMultiMessage = true;
            }
            else
                 OnLastMessageShown();

            return isMultiMessage;
            
        }

        public bool ShowTutorialMessage_Translate(string translationKey, bool putToTopOfScreen = false, 
            bool showOkButton = true)
        {
            return showTutorialMessage(GetTranslatedMessage(translationKey), putToTopOfScreen, showOkButton);
        }

        public string[] GetTranslatedMessage(string key)
        {
            // With StringSplitOptions.None the result always has at least one element and keeps
            // empty pieces: "A<cut>B" gives two pages, and text without the marker gives one.
            return Translation.Get(key).Split(new[] { "<cut>" }, StringSplitOptions.None);
        }

        public void CheckTutorialMessage()
        {
            // With the queue "B", "C", the first call shows B; the second shows C, empties the
            // queue and raises OnLastMessageShown; the third hides the box.
            if(_currentMultiMessage.Count > 0)
            {
                _tutorialMessageLabel.SetText(_currentMultiMessage[0]);
                _currentMultiMessage.RemoveAt(0);

                if(_currentMultiMessage.Count == 0)
                    OnLastMessageShown();
            }
            else
            {
                HideCurrentTutorialMessage();

                // On the final step, the confirmation that closes the finish message (its last page
                // read) asks the controller to advance, once.
                if(_waitingForNextMessageValidatedBeforeEndingTheStep)
                {
                    _waitingForNextMessageValidatedBeforeEndingTheStep = false;
                    _tutorialController.GoToNextStep();
                }
            }
        }

        public void RetryStep()
        {          
            Analytics.CustomEvent("TutorialStep", 
                new Dictionary<string, object>
                {
                    {"Action","Retry"},
                    {"StepNumber",_model.CurrentStep}
                });

            // Subscribers are notified before the panel is hidden.
            OnRetryStep();
            StepFinishedContainer.SetActive(false);
        }

        public void ShowStepFinishedMessage(string text)
        {
            StepFinishedMessageLabel.SetText(text);
            StepFinishedContainer.SetActive(true);
        }

        public void LevelIsReady()
        {
            ExitButton.SetActive(true);

            // On the last step the skip button is not shown, but its label is changed to the
            // end-of-tutorial text; every other step shows the skip button.
            if(_model.CurrentStep == _lastStepNumber)
                SkipButtonText.SetText(Translation.Get("TUT_END_TUTORIAL"));
            else
                SkipButton.SetActive(true);
        }
    }
}

/*
 * Adds step-specific guidance on top of a playable tutorial lane. It listens to lane-rule events
 * and to the common tutorial view, shows translated messages, hint arrows and a 3D helper canvas,
 * and switches swinging, orientation and tee-off placement on the lane rules. The current step
 * number sets most of the behavior: step 2 covers orientation, step 3 teeing off and step 4 ball
 * selection. Init must run before Update, because Update reads the tutorial model. Progress
 * through a step is kept in per-instance flags that onRetryStep clears, while the three
 * rule-explanation flags are static.
 */
using UnityEngine;
using Talletra;
using Talletra.PubSub;

namespace GolfMini
{
    public class FullLanesTutorialView : MonoBehaviour
    {
        public GameObject Hand;
        public GameObject TeeOffButtonArrow;
        public GameObject BallButtonHintArrow;

        private LevelController _levelController;
        private IDelayedMethodInvoker _delayed;

        private CommonTutorialView _commonTutView;
        private CommonLaneView _commonLaneView;

        protected TutorialFullLaneRulesController _laneRules;
        private GolfMini.Model.GameLanePlay _model;
        private GolfMini.Model.Tutorial _tutorialModel;

        private bool _viewHasAlreadyBeenRotated;
        private bool _teeingOffHasBeenEnabledAlready;
        private bool _ballWasMovedInFrontOfLoopAlready;
        private bool _teeingOffHasBeenCompletedAlready;
        /// <summary>
        /// These three flags are static, so every instance shares them and onRetryStep does not
        /// clear them; each rule is explained at most once while the type stays loaded.
        /// </summary>
        private static bool _borderlineNotReachedAlreadyExplained;
        private static bool _leftBorderlineRuleAlreadyExplained;
        private static bool _repolineRuleAlreadyExplained;

        private GameObject _tutorial3dCanvas;
        /// <summary>
        /// These are compared with _tutorialModel.CurrentStep throughout this class.
        /// </summary>
        private int _orientationStepNumber = 2;
        private int _teeoffStepNumber = 3;
        private int _ballSelectionStepNumber = 4;

        /// <summary>
        /// Becomes true when a last page first enables the swing on a lane that has no action
        /// required before swinging.
        /// </summary>
        bool _firstMultimessagesWasShown;

        /// <summary>
        /// True only on the tee-off step, where the swing waits for the ball placement instead of
        /// the intro message.
        /// </summary>
        bool _isLaneWithSpecialActionBeforeSwing;

        bool _initialTeeingOffArrowShownAlready;

        ISwingControlsOverrider _swingControlsOverrider;

        public void Init(TutorialFullLaneRulesController laneRules, 
            LevelController levelController, CommonTutorialView commonTutView, CommonLaneView commonLaneView, 
            GolfMini.Model.GameLanePlay model, GolfMini.Model.Tutorial tutorialModel, 
            ObjectObservable<bool> isTeeingOffPlacementEnabled, GameObject tutorial3dCanvas, 
            IDelayedMethodInvoker delayed, ISwingControlsOverrider swingControlsOverrider)
        {
            _tutorialModel = tutorialModel;
            _commonTutView = commonTutView;
            _laneRules = laneRules;
            _levelController = levelController;
            _model = model;
            _tutorial3dCanvas = tutorial3dCanvas;
            _delayed = delayed;
            _commonLaneView = commonLaneView;
            _swingControlsOverrider = swingControlsOverrider;

            _commonTutView.OnRetryStep += onRetryStep;
            _commonTutView.OnLastMessageShown += _commonTutView_OnLastMessageShown;

            laneRules.OnBallInHole += laneRules_OnBallInHole;
            laneRules.OnLevelReady += onLevelReady;
            laneRules.OnClubTouchedBall += onClubTouchedBall;
            laneRules.OnBallStoppedOutsideOfRepoLines += onBallStoppedOutsideOfRepoLines;
            laneRules.OnBallLeftBorderline += onBallLeftBorderline;
            laneRules.OnBallStoppedBeforeBorderline += onBallStoppedBeforeBorderline;
            laneRules.OnPlayerMissed6thStroke += onPlayerMissed6thStroke;          

            _isLaneWithSpecialActionBeforeSwing = _tutorialModel.CurrentStep == _teeoffStepNumber;

            TeeOffButtonArrow.SetActive(false);
            BallButtonHintArrow.SetActive(false);

            Hand.SetActive(false);

            // Steps after orientation start with orientation on; on step 2 it is switched on only
            // when a message's last page appears.
            if (_tutorialModel.CurrentStep > _orientationStepNumber)
            {
                _laneRules.OrientationEnabled = true;
            }

            if(_tutorialModel.CurrentStep == _teeoffStepNumber)
            {
                // Every change hides the arrow. The first enable asks the player to drag the ball.
                // A disable after the ball was placed in front of the loop shows the after-tee-off
                // message once.
                isTeeingOffPlacementEnabled.OnChange(value => 
                {
                    TeeOffButtonArrow.SetActive(false);

                    if(value && !_teeingOffHasBeenEnabledAlready)
                    {
                        _teeingOffHasBeenEnabledAlready = true;
                        _commonTutView.ShowTutorialMessage_Translate("TUT_STEP4_MOVEBALL_WITHFINGER", putToTopOfScreen: true);
                    }

                    if(!value && _ballWasMovedInFrontOfLoopAlready && !_teeingOffHasBeenCompletedAlready)
                    {
                        _teeingOffHasBeenCompletedAlready = true;
                        _commonTutView.ShowTutorialMessage_Translate("TUT_STEP4_AFTER_TEEEINGOFF");
                    }
                });
                    
                // Only the first placement in front of the loop counts; it shows the tee-off arrow
                // again to prompt the player to confirm the position.
                _laneRules.OnBallWasMovedInFrontOfLoop += () => 
                {
                    if(!_ballWasMovedInFrontOfLoopAlready)
                    {
                        _ballWasMovedInFrontOfLoopAlready = true;
                        TeeOffButtonArrow.SetActive(true);
                        _commonTutView.ShowTutorialMessage_Translate("TUT_STEP4_CLICKAGAIN_TOVALIDATE_BALLPOSITION");
                    }
                };
            }
                
        }

        void CommonLaneView_OnBallSelectionButtonTapped()
        {
            BallButtonHintArrow.SetActive(false);
        }

        /// <summary>
        /// Runs whenever any message reaches its last page. On step 3, before the ball is placed,
        /// it shows the arrow once and authorizes placement but leaves the swing off. A later last
        /// page, after placement, enables the swing through the check at the end.
        /// </summary>
        private void _commonTutView_OnLastMessageShown()
        {
            if(!_isLaneWithSpecialActionBeforeSwing && !_firstMultimessagesWasShown)
            {
                _firstMultimessagesWasShown = true;
                enableSwing();
            }

            if(_tutorialModel.CurrentStep == _orientationStepNumber)
            {
                _laneRules.OrientationEnabled = true;
            }

            if(_tutorialModel.CurrentStep == _teeoffStepNumber && !_ballWasMovedInFrontOfLoopAlready)
            {
                if(!_initialTeeingOffArrowShownAlready)
                {
                    _initialTeeingOffArrowShownAlready = true;
                    TeeOffButtonArrow.SetActive(true);
                }

                _laneRules.TeeingOffPlacementAuthorized = true;
            }

            // After rotation or placement, every later last page sets SwingEnabled to true again,
            // which only repeats the same assignment.
            if(_viewHasAlreadyBeenRotated || _ballWasMovedInFrontOfLoopAlready)
                enableSwing();       
        }

        private void enableSwing()
        {
            _laneRules.SwingEnabled = true;
        }

        /// <summary>
        /// On the ball-selection step no message is shown, but the lane is still reset.
        /// </summary>
        private void onPlayerMissed6thStroke()
        {
            if(_tutorialModel.CurrentStep != _ballSelectionStepNumber)
                _commonTutView.ShowTutorialMessage_Translate("TUT_MISTAKE_6THSTROKEMISSED");
            
            resetLane();
        }

        void resetLane()
        {
            // On step 2 the helper canvas returns on each reset; onClubTouchedBall hides it 3
            // seconds after the next hit.
            if(_tutorialModel.CurrentStep == _orientationStepNumber)
            {
                _tutorial3dCanvas.SetActive(true);
            }

            _laneRules.ResetLane();
        }

        private void onBallStoppedBeforeBorderline()
        {
            if(!_borderlineNotReachedAlreadyExplained)
            {
                _borderlineNotReachedAlreadyExplained = true;
                _commonTutView.ShowTutorialMessage_Translate("TUT_INFO_BORDERLINE_NOTREACHED");
            }
        }

        private void onBallLeftBorderline()
        {           
            if(!_leftBorderlineRuleAlreadyExplained)
            {
                _leftBorderlineRuleAlreadyExplained = true;
                _commonTutView.ShowTutorialMessage_Translate("TUT_INFO_OUTOFLANE");
            }
        }

        private void onBallStoppedOutsideOfRepoLines()
        {
            if(!_repolineRuleAlreadyExplained)
            {
                _repolineRuleAlreadyExplained = true;
                _commonTutView.ShowTutorialMessage_Translate("TUT_INFO_OUTOFREPOLINES");
            }
        }
            
        private void onClubTouchedBall()
        {
            // The message stays up while the swing controls overrider is intercepting input;
            // otherwise a hit hides it.
            if(_swingControlsOverrider == null || !_swingControlsOverrider.InterceptionEnabled)
                _commonTutView.HideCurrentTutorialMessage();

            if(_tutorialModel.CurrentStep == _orientationStepNumber && _tutorial3dCanvas.activeSelf)
            {
                _delayed.InvokeLater(() => 
                {                    
                    _tutorial3dCanvas.SetActive(false);
                }, 3.0f);
            }
        }

        private void onRetryStep()
        {
            // On the tee-off step the swing is switched off again so that it waits for the
            // placement.
            if(_isLaneWithSpecialActionBeforeSwing)
            {
                _laneRules.SwingEnabled = false;
                _firstMultimessagesWasShown = false;
            }
            
            // The per-attempt flags are cleared before the intro is shown, so the step's messages
            // and arrows can appear again.
            _viewHasAlreadyBeenRotated = false;
            _teeingOffHasBeenEnabledAlready = false;
            _teeingOffHasBeenCompletedAlready = false;
            _ballWasMovedInFrontOfLoopAlready = false;
            _initialTeeingOffArrowShownAlready = false;
    
            showTutIntroMessage();            
            resetLane();
        }

        private void onLevelReady()
        {
            // With several intro pages the swing is switched off until the last page. With a
            // single page, OnLastMessageShown has already fired inside showTutIntroMessage, so the
            // swing keeps whatever state that handler set.
            bool isMultiMessage = showTutIntroMessage();

            if(isMultiMessage)
                _laneRules.SwingEnabled = false;

            if(_tutorialModel.CurrentStep == _ballSelectionStepNumber)
            {
                BallButtonHintArrow.SetActive(true);

                // The ball-selection arrow stays visible until the ball button is first tapped.
                _commonLaneView.OnBallSelectionButtonTapped += CommonLaneView_OnBallSelectionButtonTapped;
            }

            _commonTutView.LevelIsReady();
        }

        bool showTutIntroMessage()
        {
            // The key comes from the step number, so step 2 uses "TUT_INTRO_STEP2" at the top of
            // the screen. Step 1 also goes at the top but without an OK button; other steps go at
            // the bottom with one.
            bool pushToTopOfScreen = _tutorialModel.CurrentStep == _orientationStepNumber || _tutorialModel.CurrentStep == 1;
            bool showOkButton = _tutorialModel.CurrentStep != 1;

            return _commonTutView.ShowTutorialMessage_Translate("TUT_INTRO_STEP"+_tutorialModel.CurrentStep, 
                putToTopOfScreen: pushToTopOfScreen,
                showOkButton: showOkButton);
        }

        private void laneRules_OnBallInHole()
        {
            // Steps 3 and 4 have their own texts for a hole in one and for several strokes. The
            // other steps use generic texts, with one set for step 2 and "_SMALL" variants for the
            // rest.
            string stepFinishMessage = null;

            if(_tutorialModel.CurrentStep == _teeoffStepNumber)
            {
                if(_model.CurrentPlayerStrokeCount > 1)
                    stepFinishMessage = Translation.Get("TUT_STEP4_SUCCEDED_NSTROKES");
                else
                    stepFinishMessage = Translation.Get("TUT_STEP4_SUCCEDED_ACE");
            }
            else if(_tutorialModel.CurrentStep == _ballSelectionStepNumber)
            {
                if(_model.CurrentPlayerStrokeCount > 1)
                    stepFinishMessage = Translation.Get("TUT_STEPBALLSELECTION_SUCCEDED_NSTROKES");
                else
                    stepFinishMessage = Translation.Get("TUT_STEPBALLSELECTION_SUCCEDED_ACE");
            }

            if(stepFinishMessage == null)
            {
                if(_model.CurrentPlayerStrokeCount == 1)
                {
                    if(_tutorialModel.CurrentStep == 2)
                        stepFinishMessage = Translation.Get("TUT_STEP_SUCCEEDED");
                    else
                        stepFinishMessage = Translation.Get("TUT_STEP_SUCCEEDED_SMALL");
                }
                else
                {
                    if(_tutorialModel.CurrentStep == 2)
                        stepFinishMessage = Translation.Get("TUT_STEP_INHOLE_AFTERMULTIPLESTROKES");
                    else
                        stepFinishMessage = Translation.Get("TUT_STEP_INHOLE_AFTERMULTIPLESTROKES_SMALL");
                }
            }
   

            // The stroke count is passed as format argument 0. For example, step 1 finished in 3
            // strokes formats the "_SMALL" multiple-strokes text with 3.
            _commonTutView.ShowStepFinishedMessage(string.Format(stepFinishMessage,_model.CurrentPlayerStrokeCount));
        }

        void Update()
        {
            // Rotation is polled from the lane rules each frame rather than received as an event;
            // the second part of the intro is shown once per attempt.
            if(_tutorialModel.CurrentStep == _orientationStepNumber && !_viewHasAlreadyBeenRotated && _laneRules.HasViewBeenRotated)
            {
                _viewHasAlreadyBeenRotated = true;
                _commonTutView.ShowTutorialMessage_Translate("TUT_INTRO_STEP2_PART2");
            }
        }

    }
}

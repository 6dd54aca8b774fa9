/*
 * Runs a three-step tutorial in which each step number maps to a lane (straight, angle, loop), and
 * moving to a step loads that lane's scene through the scene switcher. The current step and a done
 * flag are kept in PlayerPrefs, so an unfinished tutorial can resume at its saved step. Any step
 * past the mapped ones marks the tutorial done, clears it from the root model and returns to the
 * startup scene. The straight and angle lanes come from the first course, while the loop lane is
 * defined here.
 */
using System;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
    public class TutorialController
    {
        private RootModel _rootModel;
        private SceneSwitcher _sceneSwitcher;
        private Lane _straightLane;
        private Lane _angleLane;
        /// <summary>
        /// The loop lane is not looked up in the courses; it is built inline with its own camera
        /// follow overrides.
        /// </summary>
        private Lane _loopLane = new Lane()
        {
            SceneName = "loop",
            TranslationKey = "LANE_LOOP",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Loop",

            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride = 2.3f,
            FollowHeightOverride = 1.3f,
        };
        /// <summary>
        /// Set on the first GoToNextStep and never cleared in this class, so one controller
        /// instance advances at most one step.
        /// </summary>
        private bool _alreadyWentToNextStepForThisLesson;
        private string _tutorialDonePrefkey = "TutorialAlreadyDone";
        private string _currentTutorialStepPrefkey = "CurrentTutorialStep";

        public TutorialController(RootModel rootModel, SceneSwitcher sceneSwitcher)
        {
            _sceneSwitcher = sceneSwitcher;
            _rootModel = rootModel;
            // Find returns null if no lane of the first course has this scene name.
            _straightLane = _rootModel.AllCourses[0].Lanes.Find(delegate (Lane x) { return x.SceneName == "straight"; });
            _angleLane = _rootModel.AllCourses[0].Lanes.Find(delegate (Lane x) { return x.SceneName == "angle"; });
        }

        public void StartTutorial()
        {
            _rootModel.CurrentTutorial = new Tutorial();
            _rootModel.CurrentTutorial.CurrentStep = 1;

            gotoSceneOfCurrentStep();
        }

        public bool ResumeOrStartTutorialIfNotCompletedYet()
        {
            if (!hasTutorialBeenDone) {
                _rootModel.CurrentTutorial = new Tutorial();
                // Starts from the saved step, or from step 1 when none is saved.
                _rootModel.CurrentTutorial.CurrentStep = PlayerPrefs.GetInt(_currentTutorialStepPrefkey, 1);

                gotoSceneOfCurrentStep();
                return true;
            }
            return false;
        }

        private bool hasTutorialBeenDone
        {
            get
            {
                return PlayerPrefs.GetInt(_tutorialDonePrefkey, 0) == 1;
            }
        }

        public void GoToNextStep()
        {
            if (!_alreadyWentToNextStepForThisLesson) {
                _alreadyWentToNextStepForThisLesson = true;
                _rootModel.CurrentTutorial.CurrentStep++;
                PlayerPrefs.SetInt(_currentTutorialStepPrefkey, _rootModel.CurrentTutorial.CurrentStep);

                gotoSceneOfCurrentStep();
            }
        }

        public void SkipTutorial()
        {
            _rootModel.CurrentTutorial = null;
            PlayerPrefs.SetInt(_tutorialDonePrefkey, 1);
            _sceneSwitcher.ReturnToStartupScene();
        }

        private void gotoSceneOfCurrentStep()
        {
            // Example: after step 3, GoToNextStep makes the step 4, which falls to the default
            // case and finishes the tutorial.
            switch (_rootModel.CurrentTutorial.CurrentStep) {
                case 1:
                    _rootModel.CurrentTutorial.CurrentLane = _straightLane;
                    _sceneSwitcher.SwitchToLane(_straightLane);
                    break;
                case 2:
                    _rootModel.CurrentTutorial.CurrentLane = _angleLane;
                    _sceneSwitcher.SwitchToLane(_angleLane);
                    break;
                case 3:
                    _rootModel.CurrentTutorial.CurrentLane = _loopLane;
                    _sceneSwitcher.SwitchToLane(_loopLane);
                    break;
                default:
                    PlayerPrefs.SetInt(_tutorialDonePrefkey, 1);
                    _rootModel.CurrentTutorial = null;
                    _sceneSwitcher.ReturnToStartupScene();
                    break;
            }
        }
    }
}

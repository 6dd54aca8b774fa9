using System.Linq;
using GolfMini.Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Jobs 16, 18, 19 and 20 (game modes), and the mode rules they rest on.</summary>
    public class ModesJobsTests : GameTest
    {
        static CommonTutorialView Tutorial { get { return Object.FindObjectOfType<CommonTutorialView>(); } }

        static string MessageText(GameObject container) { return container.transform.GetChild(0).GetComponent<Text>().text; }

        /// <summary>Holds a mouse button and drags the pointer by step pixels a frame, for frames frames, then lets go.</summary>
        static void Drag(int button, Vector2 step, int frames)
        {
            var at = new Vector2(640, 360);
            Devices.MoveMouse(at);
            Devices.PressMouseButton(button);
            RunFrames(2);
            for (int i = 0; i < frames; i++)
            {
                at += step;
                Devices.MoveMouse(at);
                RunFrames(1);
            }
        }

        [Fact]
        public void Job16_TutorialOnTheFirstLaunch()
        {
            HostStart.LoadSplash();
            RunUntil(() => Application.loadedLevelName == "straight");
            WaitLaneReady();
            var view = Tutorial;
            Assert.Equal("Tutorial - Step 1 of 3", view.TutorialTitle.text);
            Assert.Equal(Translation.Get("TUT_INTRO_STEP1"), MessageText(view.TopTutorialMessageContainer));
            Assert.True(view.SkipButton.activeSelf);
            // Step 1 has no OK button: the player swings at once (the swing hint gives way to real input).
            var swingJoint = GameObject.Find("pitch and roll anchor point").GetComponent<ConfigurableJoint>();
            Drag(0, new Vector2(0, -8), 15);
            Assert.True(swingJoint.targetAngularVelocity.magnitude > 0.1f);
            Devices.ReleaseMouseButton(0);
            WaitLaneReady();
            Stroke(1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            Assert.Equal(Translation.Get("TUT_STEP_SUCCEEDED_SMALL"), view.StepFinishedMessageLabel.text);
            view.FinishTutorialStep();
            RunUntil(() => Application.loadedLevelName == "angle");

            // The next launch resumes at the unfinished step.
            Player.Reset();
            PlayerPrefs.FilePath = PrefsFile;
            HostStart.LoadSplash();
            RunUntil(() => Application.loadedLevelName == "angle");
            WaitLaneReady();
            view = Tutorial;
            Assert.Equal(2, Game.CurrentTutorial.CurrentStep);
            Assert.True(GameObject.Find("tutorial 3d canvas").activeSelf);
            // Two hint pages, then the view is turned, then the swing.
            view.CheckTutorialMessage();
            Assert.Equal("Turn the view to aim before you swing.", MessageText(view.TopTutorialMessageContainer));
            Drag(1, new Vector2(8, 0), 20);
            Devices.ReleaseMouseButton(1);
            RunUntil(() => view.BottomTutorialMessageContainer.activeSelf);
            Assert.Equal(Translation.Get("TUT_INTRO_STEP2_PART2"), MessageText(view.BottomTutorialMessageContainer));
            WaitLaneReady();
            Stroke(1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            Assert.Equal(Translation.Get("TUT_STEP_SUCCEEDED"), view.StepFinishedMessageLabel.text);
            view.FinishTutorialStep();
            RunUntil(() => Application.loadedLevelName == "loop");

            // The last step: no skip button; its end message, then the menu.
            WaitLaneReady();
            view = Tutorial;
            Assert.False(view.SkipButton.activeSelf);
            Assert.Equal(Translation.Get("TUT_END_TUTORIAL"), view.SkipButtonText.text);
            Stroke(1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            view.FinishTutorialStep();
            Assert.Equal(Translation.Get("TUTORIAL_FINISH_MESSAGE"), MessageText(view.BottomTutorialMessageContainer));
            view.CheckTutorialMessage();
            RunUntil(() => Menu != null);
            Assert.Null(Game.CurrentTutorial);
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialAlreadyDone"));
        }

        [Fact]
        public void TutorialStepsAndTheWholeTutorialCanBeSkipped()
        {
            LaunchToMenu().StartTutorial();
            RunUntil(() => Application.loadedLevelName == "straight");
            WaitLaneReady();
            Tutorial.SkipTutorialStep();
            RunUntil(() => Application.loadedLevelName == "angle");
            Assert.Equal(2, PlayerPrefs.GetInt("CurrentTutorialStep"));
            WaitLaneReady();
            Tutorial.SkipTutorial();
            RunUntil(() => Menu != null);
            Assert.Null(Game.CurrentTutorial);
        }
    }
}

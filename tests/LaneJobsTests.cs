using System.Linq;
using GolfMini;
using GolfMini.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Jobs 17 and 21–27 (in a lane), and the lane rules they rest on.</summary>
    public class LaneJobsTests : GameTest
    {
        static readonly Vector3 Start = new Vector3(0, LaneScenes.R, 0);

        static TrainingView Training { get { return Object.FindObjectOfType<TrainingView>(); } }
        static CommonLaneView LaneView { get { return Object.FindObjectOfType<CommonLaneView>(); } }

        /// <summary>Menu → training → course → lane, until a stroke is possible.</summary>
        TrainingView OpenTrainingLane(int course, int lane)
        {
            var menu = LaunchToMenu();
            menu.TrainingModeClick();
            menu.CourseSelectionView.SelectCourse(course);
            menu.TrackSelectionView.OpenLane(lane);
            WaitLaneReady();
            return Training;
        }

        /// <summary>Menu → 18 holes → first course, until the first stroke is possible (the lane counts strokes).</summary>
        void OpenEighteenHoles()
        {
            var menu = LaunchToMenu();
            menu.EighteenHolesButtonClick();
            menu.CourseSelectionView.SelectCourse(0);
            // A guest plays the challenge once it has a nickname.
            menu.ChooseNicknameView.NicknameField.text = "Lanes";
            menu.ChooseNicknameView.Submit();
            RunUntil(() => Application.loadedLevelName == "pyramids");
            WaitLaneReady();
        }

        /// <summary>The first lane's score of the 18-holes player (0 while the lane is played).</summary>
        static int LaneScore { get { var game = Game.CurrentLocalGame; return game.Results.GetPlayerLaneScores(game.Players[0])[0]; } }

        static void HitTowardsHole(float speed)
        {
            HitBall((LaneScenes.HolePosition - Ball.transform.position).normalized * speed);
        }

        static void AssertAt(Vector3 expected)
        {
            Assert.True((Ball.transform.position - expected).magnitude < 0.002f, "ball at " + Ball.transform.position + ", expected " + expected);
        }

        [Fact]
        public void TrainingLaneFromTheMenu()
        {
            var menu = LaunchToMenu();
            menu.TrainingModeClick();
            menu.CourseSelectionView.SelectCourse(0);
            menu.TrackSelectionView.OpenLane(0);
            RunUntil(() => Application.loadedLevelName == "pyramids");
            Vector3 from = GameObject.Find("main camera").transform.position;
            WaitLaneReady();
            // The glide ends on the hitting camera, behind the ball, and the club waits next to the ball.
            Assert.Null(GameObject.Find("main camera"));
            var hitting = GameObject.Find("hitting mode camera").transform.position;
            Assert.NotEqual(from, hitting);
            Assert.True(hitting.x > 1);
            Assert.InRange((GameObject.Find("club base").transform.position - Ball.transform.position).magnitude, 0.0762f, 0.0774f);
            var view = Training;
            Assert.Equal("1 - " + Game.AllCourses[0].Lanes[0].DisplayName, view.LaneNameLabel.text);
            Assert.True(LaneView.TeeingOffButton.gameObject.activeSelf);

            HitTowardsHole(1.2f);
            RunUntil(() => view.LaneFinishedPanel.activeSelf, 30);
            AssertAt(LaneScenes.HolePosition + Start);
            view.Retry();
            Assert.False(view.LaneFinishedPanel.activeSelf);
            WaitLaneReady();
            AssertAt(Start);

            view.NextLane();
            RunUntil(() => Application.loadedLevelName == "lightning");
            WaitLaneReady();
            Training.ChooseOtherLane();
            Assert.True(Training.TrackSelectionView.gameObject.activeSelf);
            Training.TrackSelectionView.OpenLane(2);
            RunUntil(() => Application.loadedLevelName == "window");
            WaitLaneReady();
            Assert.StartsWith("3 - ", Training.LaneNameLabel.text);
            Training.ExitTraining();
            RunUntil(() => Menu != null);
            Assert.Null(Game.CurrentTraining);
        }

        [Fact]
        public void StrokesAreCountedAndTheBallIsPlayedWhereItLies()
        {
            OpenEighteenHoles();
            var strokeText = LaneView.StrokeNumberText;
            Assert.StartsWith("1", strokeText.text);
            // Stopped short of the border line: back to the tee, the stroke counts.
            Stroke(0.05f);
            WaitLaneReady();
            AssertAt(Start);
            Assert.StartsWith("2", strokeText.text);
            // Stopped on the lane: the next stroke starts where the ball lies.
            Stroke(0.5f);
            var lies = Ball.transform.position;
            Assert.True(lies.x < -1);
            WaitLaneReady();
            AssertAt(lies);
            Assert.StartsWith("3", strokeText.text);
            Assert.InRange((GameObject.Find("club base").transform.position - lies).magnitude, 0.0762f, 0.0774f);
            // Slow into the cup: holed in three.
            HitTowardsHole(0.8f);
            RunUntil(() => LaneScore != 0, 30);
            Assert.Equal(3, LaneScore);
            AssertAt(LaneScenes.HolePosition + Start);
        }

        [Fact]
        public void OutOfBoundsAndTheSixthStroke()
        {
            OpenEighteenHoles();
            // Off the side of the lane: out over the near plane's edge, back to the tee (strokes 1-5).
            for (int i = 0; i < 5; i++)
            {
                HitBall(new Vector3(0, 0, 3));
                RunUntil(() => Ball.transform.position.z > 0.3f);
                WaitLaneReady();
                AssertAt(Start);
            }
            Assert.StartsWith("6", LaneView.StrokeNumberText.text);
            // Too fast over the cup: not holed; it leaves the border line past the hole and is put
            // back where it left it. That missed sixth stroke scores 7 once its alert is closed.
            HitTowardsHole(1.8f);
            RunUntil(() => Object.FindObjectOfType<AlertBehaviour>() != null, 30);
            Assert.True(Ball.transform.position.x < -2.8f && Ball.transform.position.x > -3);
            Assert.Equal(0, LaneScore);
            Object.FindObjectOfType<AlertBehaviour>().TapAnywhereClick();
            RunUntil(() => LaneScore != 0);
            Assert.Equal(7, LaneScore);
        }
    }
}

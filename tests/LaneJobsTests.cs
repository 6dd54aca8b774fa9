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
            RequestChallenge(LaunchToMenu());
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
            // The lane rows show no mark (the other lists' "locked", "unread" or "current").
            var rows = menu.TrackSelectionView.LanesContainer.GetComponentsInChildren<ListRowView>();
            Assert.Equal(18, rows.Length);
            Assert.All(rows, r => Assert.False(r.Mark.activeSelf));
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
            Assert.True(LaneView.BallSelectionButton.gameObject.activeSelf);
            // Stopped short of the border line: back to the tee, the stroke counts; the ball may
            // be changed before the first stroke only.
            Stroke(0.05f);
            WaitLaneReady();
            AssertAt(Start);
            Assert.StartsWith("2", strokeText.text);
            Assert.False(LaneView.BallSelectionButton.gameObject.activeSelf);
            Assert.True(LaneView.TeeingOffButton.gameObject.activeSelf);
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
            var alert = WaitForAlert("ALERT_TITLE_SIXTH_STROKE_MISSED");
            Assert.True(Ball.transform.position.x < -2.8f && Ball.transform.position.x > -3);
            Assert.Equal(0, LaneScore);
            alert.TapAnywhereClick();
            RunUntil(() => LaneScore != 0);
            Assert.Equal(7, LaneScore);
        }

        [Fact]
        public void SwingAndAim()
        {
            OpenTrainingLane(0, 0);
            var swingJoint = GameObject.Find("pitch and roll anchor point").GetComponent<ConfigurableJoint>();
            var clubBase = GameObject.Find("club base").transform;
            var camera = GameObject.Find("hitting mode camera").transform;
            Vector3 baseAtRest = clubBase.position, cameraAtRest = camera.position;
            // Left drag swings: the club joint is driven while the button is held, and eased back after.
            Drag(0, new Vector2(0, -8), 10);
            Assert.True(swingJoint.targetAngularVelocity.magnitude > 0.1f);
            Devices.ReleaseMouseButton(0);
            RunFrames(10);
            Assert.Equal(Vector3.zero, swingJoint.targetAngularVelocity);
            // Right drag aims: the club turns around the ball, and the hitting camera with it.
            Drag(1, new Vector2(8, 0), 20);
            Devices.ReleaseMouseButton(1);
            RunFrames(30);
            var aim = GameObject.Find("orientation anchor point").transform.rotation;
            Assert.True(Quaternion.Angle(aim, Quaternion.identity) > 1);
            Assert.NotEqual(baseAtRest, clubBase.position);
            Assert.InRange((clubBase.position - Ball.transform.position).magnitude, 0.0762f, 0.0774f);
            Assert.NotEqual(cameraAtRest, camera.position);
            Vector3 look = camera.forward;
            Assert.True(Vector3.Angle(aim * Vector3.left, new Vector3(look.x, 0, look.z)) < 1);
            // A restart while aiming: the main camera takes over from the hitting camera's view.
            Vector3 aimed = camera.position;
            Training.RestartLane();
            Assert.Equal(aimed, GameObject.Find("main camera").transform.position);
        }

        [Fact]
        public void TeeingOffPlacement()
        {
            OpenTrainingLane(0, 0);
            var button = LaneView.TeeingOffButton;
            Assert.True(button.gameObject.activeSelf);
            button.onClick.Invoke();
            Assert.False(Club.AreClubControlsEnabled);
            // Pointer up moves the ball towards the hole, right to +z; it stays on the tee.
            Drag(0, new Vector2(4, 20), 30);
            Devices.ReleaseMouseButton(0);
            RunFrames(1);
            var placed = Ball.transform.position;
            Assert.Equal(-0.2f, placed.x, 3);
            Assert.InRange(placed.z, 0.1f, 0.2f);
            button.onClick.Invoke();
            WaitLaneReady();
            AssertAt(placed);
            // From now on a reset brings the ball back to where it was placed.
            HitBall(new Vector3(0, 0, 3));
            RunUntil(() => Ball.transform.position.z > 0.5f);
            WaitLaneReady();
            AssertAt(placed);

            // A non-square tee: the ball goes where the drag takes it unless a collider stands in the way.
            Training.ChooseOtherLane();
            Training.TrackSelectionView.OpenLane(1);
            RunUntil(() => Application.loadedLevelName == "lightning");
            WaitLaneReady();
            LaneView.TeeingOffButton.onClick.Invoke();
            Drag(0, new Vector2(4, 4), 20);
            Devices.ReleaseMouseButton(0);
            RunFrames(1);
            AssertAt(Start + new Vector3(-0.1f, 0, 0.1f));
        }

        [Fact]
        public void BallSelectionInTheLane()
        {
            OpenTrainingLane(0, 0);
            LaneView.ShowBallSelectionView();
            Assert.Equal(0, Time.timeScale);
            var products = Object.FindObjectOfType<ProductsView>();
            // The balls the player may use (the default ones of a new account), the slug among them.
            var slug = Game.AvailableBalls.Single(b => b.Name == "Slug");
            products.ThumbnailClick(slug.Id);
            Assert.Equal(1, Time.timeScale);
            Assert.False(products.gameObject.activeSelf);
            Assert.Equal("slug", Ball.renderer.material.mainTexture.name);
            var physics = Ball.collider.material;
            Assert.Equal((float)slug.Bounciness, physics.bounciness);
            Assert.Equal((float)slug.Grip, physics.dynamicFriction);
        }

        [Fact]
        public void TheDevBallTakesItsPreferencesAgainAfterTheDefaultBall()
        {
            // The tutorial's lanes carry the dev menu (its screen is attached a second after the lane).
            LaunchToMenu().StartTutorial();
            RunUntil(() => Application.loadedLevelName == "straight");
            WaitLaneReady();
            RunFrames(90);
            var dev = OpenDevMenu();
            var useDevBall = DevItem<iGUI.iGUISwitch>(dev, "Use Dev Ball");
            useDevBall.setValue(true, true);
            DevItem<iGUI.iGUIFloatHorizontalSlider>(dev, "Bounciness").setValue(0.3f);
            Assert.Equal(0.3f, Ball.collider.material.bounciness);
            useDevBall.setValue(false, true);
            Assert.Equal(0.6f, Ball.collider.material.bounciness);
            useDevBall.setValue(true, true);
            Assert.Equal(0.3f, Ball.collider.material.bounciness);
        }

        [Fact]
        public void PauseRestartAndHideTheUI()
        {
            var view = OpenTrainingLane(0, 0);
            HitTowardsHole(1);
            RunFrames(10);
            view.Pause();
            Assert.Equal(0, Time.timeScale);
            Assert.True(view.PauseMenu.activeSelf);
            var x = Ball.transform.position.x;
            RunFrames(10);
            Assert.Equal(x, Ball.transform.position.x);
            view.Resume();
            Assert.Equal(1, Time.timeScale);
            Assert.False(view.PauseMenu.activeSelf);
            view.Pause();
            view.RestartLane();
            Assert.Equal(1, Time.timeScale);
            WaitLaneReady();
            AssertAt(Start);
            // Ctrl+H hides the lane's canvas and shows it again; H alone does nothing.
            var canvas = LaneView.transform.parent.gameObject;
            PressKeys(KeyCode.H);
            Assert.True(canvas.activeSelf);
            Devices.PressKey(KeyCode.LeftControl);
            Devices.PressKey(KeyCode.H);
            RunFrames(1);
            Assert.False(canvas.activeSelf);
            Devices.ReleaseKey(KeyCode.H);
            RunFrames(1);
            Devices.PressKey(KeyCode.H);
            RunFrames(1);
            Assert.True(canvas.activeSelf);
        }

        [Fact]
        public void ReplaysOfTrainingLanes()
        {
            // A device whose auto-record benchmark is done and kept auto-record on.
            PlayerPrefs.SetInt("EveryplayAutoRecordBenchmarkDone", 1);
            PlayerPrefs.SetInt("EveryplayAutoRecordEnabled", 1);
            var view = OpenTrainingLane(0, 0);
            Assert.True(Everyplay.IsRecording());
            HitTowardsHole(1.2f);
            RunUntil(() => view.LaneFinishedPanel.activeSelf, 30);
            Assert.False(Everyplay.IsRecording());
            Assert.Equal("Dolphin", Everyplay.StandInLastMetadata["ball"]);
            Assert.Equal(1, Everyplay.StandInLastMetadata["laneNumber"]);
            Assert.True(view.WatchReplayButton.activeSelf);
            view.WatchReplay();
            Assert.Equal(1, Everyplay.StandInPlayLastRecordingCount);
            view.ExitTraining();
            RunUntil(() => Menu != null);
            Menu.WatchReplays();
            Assert.Equal(1, Everyplay.StandInShowCount);
        }
    }
}

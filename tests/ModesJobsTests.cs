/*
 * End-to-end tests of the game modes: the tutorial, the eighteen-holes challenge, online duels and
 * hotseat play. Each test launches the game against the in-process Server, drives it through
 * simulated mouse input and UI button calls, and checks the views, saved prefs and account
 * figures. Data flows one way: the server settings and accounts set up first decide what the
 * client receives and shows. The helpers at the top (EnterLane, StartMatchmaking, FindOpponent)
 * chain, so a test can reach a playable lane or a found opponent in one call.
 */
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
        /// <summary>
        /// Looked up fresh on each read, because every lane load brings a new view instance; a test
        /// that keeps an older reference must re-read it after a scene change.
        /// </summary>
        static CommonTutorialView Tutorial { get { return Object.FindObjectOfType<CommonTutorialView>(); } }

        /// <summary>
        /// The message text is always the first child's Text component of the given container.
        /// </summary>
        static string MessageText(GameObject container) { return container.transform.GetChild(0).GetComponent<Text>().text; }

        /// <summary>
        /// Runs until the lane is loaded and a stroke is possible, the player tapping through the
        /// opening camera glide (it then runs four times faster).
        /// </summary>
        static void EnterLane(string scene)
        {
            // Both conditions are needed: the level name changes before the camera-glide object
            // exists, and pressing too early would not reach the glide.
            RunUntil(() => Application.loadedLevelName == scene && GameObject.Find("main camera") != null);
            // The held button is what speeds the glide up; it stays down until the glide object is
            // gone, then is released so it cannot count as the start of a swing.
            Devices.PressMouseButton(0);
            RunUntil(() => GameObject.Find("main camera") == null);
            Devices.ReleaseMouseButton(0);
            WaitLaneReady();
        }

        [Fact]
        public void Job16_TutorialOnTheFirstLaunch()
        {
            HostStart.LoadSplash();
            EnterLane("straight");
            var view = Tutorial;
            Assert.Equal("Tutorial - Step 1 of 3", view.TutorialTitle.text);
            Assert.Equal(Translation.Get("TUT_INTRO_STEP1"), MessageText(view.TopTutorialMessageContainer));
            Assert.True(view.SkipButton.activeSelf);
            // Step 1 has no OK button: the player swings at once (the swing hint gives way to real input).
            var swingJoint = GameObject.Find("pitch and roll anchor point").GetComponent<ConfigurableJoint>();
            // A downward left-button drag on step 1 must drive the swing joint at once, since this
            // step has no OK button to pass first.
            Drag(0, new Vector2(0, -8), 15);
            Assert.True(swingJoint.targetAngularVelocity.magnitude > 0.1f);
            Devices.ReleaseMouseButton(0);
            WaitLaneReady();
            Stroke(1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            Assert.Equal(Translation.Get("TUT_STEP_SUCCEEDED_SMALL"), view.StepFinishedMessageLabel.text);
            // Finishing step 1 loads the next lane and saves step 2 to PlayerPrefs, which the
            // second launch below reads back.
            view.FinishTutorialStep();
            RunUntil(() => Application.loadedLevelName == "angle");
            Assert.Equal(2, PlayerPrefs.GetInt("CurrentTutorialStep"));

            // The next launch resumes at the unfinished step.
            Player.Reset();
            // The prefs path is set again after the reset so that the new launch reads the same
            // file and resumes at the saved step 2.
            PlayerPrefs.FilePath = PrefsFile;
            HostStart.LoadSplash();
            EnterLane("angle");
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
            // Step 2 uses the full success message, while step 1 used the small one.
            Assert.Equal(Translation.Get("TUT_STEP_SUCCEEDED"), view.StepFinishedMessageLabel.text);
            // A retry shows the intro again; the view turned before its second page: that page is not left queued.
            view.RetryStep();
            Drag(1, new Vector2(8, 0), 20);
            Devices.ReleaseMouseButton(1);
            RunUntil(() => view.BottomTutorialMessageContainer.activeSelf);
            view.CheckTutorialMessage();
            Assert.False(view.BottomTutorialMessageContainer.activeSelf);
            WaitLaneReady();
            Stroke(1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            view.FinishTutorialStep();

            // The last step: no skip button; its end message, then the menu.
            EnterLane("loop");
            view = Tutorial;
            Assert.False(view.SkipButton.activeSelf);
            // The skip button is hidden on the last step, yet its label is still set to the
            // end-tutorial text.
            Assert.Equal(Translation.Get("TUT_END_TUTORIAL"), view.SkipButtonText.text);
            // The swing waits for the ball placed in front of the loop: the intro's last page, the
            // tee-off button, a drag to the right place, the button again.
            swingJoint = GameObject.Find("pitch and roll anchor point").GetComponent<ConfigurableJoint>();
            Drag(0, new Vector2(0, -8), 15);
            // Unlike steps 1 and 2, the drag must not move the swing joint: the swing is locked
            // until the ball has been placed.
            Assert.Equal(Vector3.zero, swingJoint.targetAngularVelocity);
            Devices.ReleaseMouseButton(0);
            RunFrames(1);
            // The tee-off button only works once the last intro page has been dismissed, one frame
            // after the mouse is released.
            view.CheckTutorialMessage();
            var teeOff = Object.FindObjectOfType<CommonLaneView>().TeeingOffButton;
            teeOff.onClick.Invoke();
            Assert.Equal(Translation.Get("TUT_STEP4_MOVEBALL_WITHFINGER"), MessageText(view.TopTutorialMessageContainer));
            // A leftward drag while the tee-off is active moves the ball; a second click on the
            // same button then confirms the position and unlocks the swing.
            Drag(0, new Vector2(-3, 0), 40);
            Devices.ReleaseMouseButton(0);
            RunFrames(1);
            Assert.Equal(Translation.Get("TUT_STEP4_CLICKAGAIN_TOVALIDATE_BALLPOSITION"), MessageText(view.BottomTutorialMessageContainer));
            teeOff.onClick.Invoke();
            WaitLaneReady();
            Drag(0, new Vector2(0, -8), 15);
            Assert.True(swingJoint.targetAngularVelocity.magnitude > 0.1f);
            Devices.ReleaseMouseButton(0);
            WaitLaneReady();
            // The shot is aimed from the ball toward the point LoopOrigin + HolePosition with
            // strength 1.2, a shot the test expects to reach the hole through the loop.
            HitBall((LaneScenes.LoopOrigin + LaneScenes.HolePosition - Ball.transform.position).normalized * 1.2f);
            RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
            view.FinishTutorialStep();
            // Finishing the last step shows the closing message instead of loading a lane;
            // dismissing it returns to the menu, clears the tutorial and sets the done flag.
            Assert.Equal(Translation.Get("TUTORIAL_FINISH_MESSAGE"), MessageText(view.BottomTutorialMessageContainer));
            view.CheckTutorialMessage();
            RunUntil(() => Menu != null);
            Assert.Null(Game.CurrentTutorial);
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialAlreadyDone"));
        }

        /// <summary>
        /// Skipping one step or the whole tutorial, and reading a multi-page finish message.
        /// </summary>
        [Fact]
        public void TutorialStepsAndTheWholeTutorialCanBeSkipped()
        {
            // The server's manifest gives the finish message two pages (its overrides stay for the process: undone below).
            Server.StoreManifest["LocalizationOverrides"] = System.Text.Json.Nodes.JsonNode.Parse(
                "{\"ProductionLanguages\":[\"EN\",\"FR\"],\"TranslationOverrides\":{\"TUTORIAL_FINISH_MESSAGE\":{\"EN\":\"Well done!<cut>Ready to play.\"}}}");
            // The finally block clears the translation overrides even when an assertion fails,
            // since they would otherwise carry into later tests in the same process.
            try
            {
                LaunchToMenu().StartTutorial();
                EnterLane("straight");
                Tutorial.SkipTutorialStep();
                EnterLane("angle");
                // Skipping step 1 saves progress just as finishing it does.
                Assert.Equal(2, PlayerPrefs.GetInt("CurrentTutorialStep"));
                // Skipping the whole tutorial goes straight to the menu and clears the current
                // tutorial.
                Tutorial.SkipTutorial();
                RunUntil(() => Menu != null);
                Assert.Null(Game.CurrentTutorial);

                // Again, to the last step's hole: each page of the finish message is read before the menu.
                RunUntil(() => !Menu.LoadingView.gameObject.activeSelf);
                Menu.StartTutorial();
                EnterLane("straight");
                Tutorial.SkipTutorialStep();
                EnterLane("angle");
                Tutorial.SkipTutorialStep();
                EnterLane("loop");
                var view = Tutorial;
                // The intro page, the tee-off, the ball move and the confirm click repeat the
                // last-step sequence of Job16, because skipping earlier steps does not unlock the
                // final swing.
                view.CheckTutorialMessage();
                var teeOff = Object.FindObjectOfType<CommonLaneView>().TeeingOffButton;
                teeOff.onClick.Invoke();
                Drag(0, new Vector2(-3, 0), 40);
                Devices.ReleaseMouseButton(0);
                RunFrames(1);
                teeOff.onClick.Invoke();
                WaitLaneReady();
                HitBall((LaneScenes.LoopOrigin + LaneScenes.HolePosition - Ball.transform.position).normalized * 1.2f);
                RunUntil(() => view.StepFinishedContainer.activeSelf, 30);
                view.FinishTutorialStep();
                // The "<cut>" marker in the override splits the finish message into two pages, one
                // per CheckTutorialMessage call.
                Assert.Equal("Well done!", MessageText(view.BottomTutorialMessageContainer));
                view.CheckTutorialMessage();
                Assert.Equal("Ready to play.", MessageText(view.BottomTutorialMessageContainer));
                // The tutorial stays current until its last page is dismissed.
                Assert.NotNull(Game.CurrentTutorial);
                view.CheckTutorialMessage();
                RunUntil(() => Menu != null);
                Assert.Null(Game.CurrentTutorial);
            }
            finally
            {
                Translation.SetTranslationOverrides(null);
            }
        }

        /// <summary>
        /// Like Tutorial, read fresh after every lane load.
        /// </summary>
        static EighteenHolesChallengeView Challenge { get { return Object.FindObjectOfType<EighteenHolesChallengeView>(); } }

        [Fact]
        public void Job18_EighteenHolesChallenge()
        {
            // Plays the first course's 18 lanes, acing each with Stroke(1.2f).
            RequestChallenge(LaunchToMenu());
            var lanes = Game.AllCourses[0].Lanes;
            for (int i = 0; i < 18; i++)
            {
                EnterLane(lanes[i].SceneName);
                Assert.Equal((i + 1) + " - " + lanes[i].DisplayName, Challenge.LaneName.text);
                Stroke(1.2f);
                // After the 18th lane the results panel appears instead of the scorecard, so the
                // loop stops before the scorecard checks, which would also read a row past the
                // last lane.
                if (i == 17) break;
                // The scorecard after each lane: this lane's ace, the lanes to come unplayed.
                RunUntil(() => Challenge.Scorecard.activeSelf, 30);
                var rows = Challenge.ScorecardView.LanesContainer.GetComponentsInChildren<ListRowView>();
                // Row i holds this lane's score of 1, row i + 1 the unplayed "-"; the total equals
                // the lanes played, e.g. "5" after the fifth lane.
                Assert.Equal(new[] { "1", "-" }, new[] { rows[i].Value.text, rows[i + 1].Value.text });
                Assert.Equal(i + 1 + "", Challenge.ScorecardView.TotalText.text);
                Challenge.SkipScoreCard();
            }
            // The results: fee, reward under par, world record (the first score of the course), the next course unlocked.
            var view = Challenge;
            RunUntil(() => view.EndGamePanelContainer.activeSelf && view.TotalValueText.text != "", 30);
            Assert.False(view.Scorecard.activeSelf);
            Assert.Equal("18", view.EndScorecardView.TotalText.text);
            Assert.Contains("-10", view.RegistrationFeeValueText.text);
            Assert.Contains("+36", view.ScoreRewardValueText.text);
            Assert.Contains("+50", view.WorldRecordRewardValueText.text);
            // The total is -10 + 36 + 50 = +76, which brings the 100 credits asserted at the start
            // of the last test in this file up to the 176 checked below.
            Assert.Contains("+76", view.TotalValueText.text);
            Assert.Equal(Translation.Get("ALERT_MESSAGE_NEW_WORLD_RECORD").ToUpper(), view.SubtitleText.text);
            Assert.Equal(Translation.Get("NEW_COURSE_UNLOCKED"), view.UnderCourseDetailText.text);
            Assert.True(view.NextCourseButtonGO.activeSelf);
            Assert.Equal(176, Game.Account.Credits);
            Assert.Contains(2, Game.Account.Courses);
            // The server has stored exactly one score: eighteen ones.
            var score = Server.Scores.Single();
            Assert.Equal(Enumerable.Repeat(1, 18), score.LaneScores);

            // The next course, straight from the results; left again through Abort.
            view.PlayNextCourse();
            EnterLane("pyramids france");
            Assert.Same(Game.AllCourses[1], Game.CurrentLocalGame.Course);
            view = Challenge;
            // A restart plays the same course again from its first lane.
            ((BaseLocalGameController)typeof(EighteenHolesChallengeView).GetField("_challengeController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view)).RestartGame();
            Assert.Same(Game.AllCourses[1], Game.CurrentLocalGame.Course);
            // The check compares with the old reference to wait for the replacement view.
            RunUntil(() => Challenge != view);
            EnterLane("pyramids france");
            view = Challenge;
            view.Abort();
            // Aborting asks for confirmation; only OK leads to the end panel.
            WaitForAlert("ALERT_ARE_YOU_SURE_TITLE").OkClick();
            RunUntil(() => view.EndGamePanelContainer.activeSelf);
            view.BackToMenu();
            // The records list stays empty until the records button is clicked; the only row then
            // joins two child texts into "Ace 18".
            RunUntil(() => Menu != null && Menu.CourseRecordsView._lines.Count == 0);
            Menu.CourseRecordsButtonClick();
            RunUntil(() => Menu.CourseRecordsView._lines.Count == 1);
            var row = Menu.CourseRecordsView._lines[0].transform;
            Assert.Equal("Ace 18", row.GetChild(1).GetChild(0).GetComponent<Text>().text + " " + row.GetChild(2).GetChild(0).GetComponent<Text>().text);
        }

        [Fact]
        public void AnAbortedChallengeKeepsTheFeeAndCanBeTriedAgain()
        {
            RequestChallenge(LaunchToMenu());
            EnterLane("pyramids");
            // A result that comes before the lane is over waits: no end panel mid-lane, one fill later.
            float subtitleY = Challenge.SubtitleText.rectTransform.anchoredPosition.y;
            // A result pushed mid-lane updates the credits at once (95) but opens no end panel; it
            // waits for the lane to end.
            Server.PushToAll("18 holes challenge result", "{\"RegistrationFee\":10,\"NewCredits\":95}");
            RunUntil(() => Game.Account.Credits == 95);
            Assert.False(Challenge.EndGamePanelContainer.activeSelf);
            Challenge.Pause();
            Challenge.Abort();
            WaitForAlert("ALERT_ARE_YOU_SURE_TITLE").OkClick();
            var view = Challenge;
            // After the abort is confirmed, a waiting panel covers the time until the server
            // answers.
            Assert.True(view.WaitingForServerPanel.activeSelf);
            RunUntil(() => view.EndGamePanelContainer.activeSelf && view.TotalValueText.text != "");
            // The filled end panel moves the subtitle up by exactly 15.5 from where it was during
            // play.
            Assert.Equal(subtitleY + 15.5f, view.SubtitleText.rectTransform.anchoredPosition.y);
            Assert.Equal(1, Received("18 holes abandonned"));
            Assert.False(view.WaitingForServerPanel.activeSelf);
            Assert.Contains("-10", view.TotalValueText.text);
            // The abort leaves 90 credits, a -10 total and no stored score; only a retry, not the
            // next course, is offered.
            Assert.Equal(90, Game.Account.Credits);
            Assert.True(view.TryAgainButtonGO.activeSelf);
            Assert.False(view.NextCourseButtonGO.activeSelf);
            Assert.Empty(Server.Scores);

            view.TryAgain();
            RunUntil(() => Challenge != view);
            EnterLane("pyramids");
            // The retry sends a second challenge request and restarts at lane 1.
            Assert.Equal(2, Received("request 18 holes challenge"));
            Assert.Equal("1 - " + Game.AllCourses[0].Lanes[0].DisplayName, Challenge.LaneName.text);
        }

        /// <summary>
        /// A player short of credits is offered gold conversion; declining cancels, accepting
        /// converts and starts.
        /// </summary>
        [Fact]
        public void EighteenHolesWithTooFewCreditsConvertsGoldThenStarts()
        {
            LaunchToMenu();
            var account = Server.Accounts.Single();
            // The account is changed on the server side and then relaunched so the client loads 5
            // credits and 1 gold.
            account.Credits = 5;
            account.GoldCredits = 1;
            var menu = RequestChallenge(Relaunch());
            var alert = WaitForAlert("ALERT_INSUFFICIENT_FUNDS_TITLE");
            Assert.StartsWith(Translation.Get("ALERT_INSUFFICIENT_FUNDS_FOR_18HOLES"), alert.Message.text);
            Assert.Equal(1, Received("request 18 holes challenge"));
            // Declined, then the course is chosen again: the challenge is requested again.
            alert.CancelClick();
            // The cancel leaves a waiting-for-server alert that must be tapped away before the
            // course can be picked again.
            WaitForAlert("COMMON_TITLE_WAITING_FOR_SERVER").TapAnywhereClick();
            RunUntil(() => Alerts.Length == 0);
            menu.CourseSelectionView.SelectCourse(0);
            alert = WaitForAlert("ALERT_INSUFFICIENT_FUNDS_TITLE");
            Assert.Equal(2, Received("request 18 holes challenge"));
            alert.OkClick();
            EnterLane("pyramids");
            // OK sends a third request; the end state of 5 credits and 0 gold shows that the gold
            // was spent and the fee taken from what it brought.
            Assert.Equal(3, Received("request 18 holes challenge"));
            Assert.Equal(new[] { 5, 0 }, new[] { account.Credits, account.GoldCredits });
        }

        /// <summary>
        /// Read fresh after every lane load, like the other view properties.
        /// </summary>
        static SuddenDeathMatchView Duel { get { return Object.FindObjectOfType<SuddenDeathMatchView>(); } }

        /// <summary>Menu → online duel (a guest picks a nickname first).</summary>
        static StartupView StartMatchmaking(StartupView menu)
        {
            menu.SuddenDeathButton();
            // The nickname view appears only for a guest; once submitted, "Duelist" is the name
            // the duel shows.
            if (menu.ChooseNicknameView.gameObject.activeSelf)
            {
                menu.ChooseNicknameView.NicknameField.text = "Duelist";
                menu.ChooseNicknameView.Submit();
            }
            return menu;
        }

        /// <summary>Matchmaking until the stand-in opponent is found.</summary>
        static StartupView FindOpponent(StartupView menu)
        {
            StartMatchmaking(menu);
            // A non-null ladder match marks the opponent as found, and the let's-go button must be
            // showing by then.
            RunUntil(() => Game.CurrentLadderMatch != null);
            Assert.True(menu.LetsGoButton.activeSelf);
            return menu;
        }

        [Fact]
        public void Job19_OnlineDuel()
        {
            // The stand-in opponent aces the first lane (a draw) and takes three strokes on the next.
            Server.Settings.OpponentStrokesPerLane[0] = 1;
            // Rival's 1010 points place the player second before the duel; ending at 1020 puts the
            // player above it.
            Server.CreateAccount("Rival").LadderPoints = 1010;
            var menu = FindOpponent(LaunchToMenu());
            Assert.Equal("2 players online" + System.Environment.NewLine + "2 players looking for an opponent" + System.Environment.NewLine + "0 players in a match", menu.MatchMakingInfoLabel.text);
            Assert.Equal(Translation.Get(Game.AllCourses[0].TranslationKey), menu.DuelCourseText.text);
            Assert.Equal(Translation.Get("OPPONENT_FOUND_TITLE"), menu.MatchMakingSmallTitle.text);
            menu.AcceptMatch();
            // The duel loading view appears over the first lane's scene, before the camera glide
            // that EnterLane taps through.
            RunUntil(() => Application.loadedLevelName == "pyramids" && Object.FindObjectOfType<DuelLoadingView>() != null);
            var loading = Object.FindObjectOfType<DuelLoadingView>();
            Assert.Equal(new[] { "Duelist", "Bot" }, new[] { loading.PlayerCard.PlayerNameText.text, loading.OpponentCard.PlayerNameText.text });
            EnterLane("pyramids");
            Assert.Null(Object.FindObjectOfType<DuelLoadingView>());
            Assert.Equal(Game.AllCourses[0].Lanes[0].DisplayName, Duel.LaneName.text);
            Stroke(1.2f);
            // Both players ace lane 1, so a draw alert must be tapped away before the second lane
            // loads.
            WaitForAlert("LADDER_LANE_DRAW_TITLE").TapAnywhereClick();
            EnterLane("lightning");
            Stroke(1.2f);
            var view = Duel;
            RunUntil(() => view.EndMatchPanel.activeSelf && view.ScoresLabel.text != "", 30);
            // The client reported one stroke for each lane, in order.
            Assert.Equal(new[] { "1", "1" }, Server.ReceivedMessages.Where(m => m.M == "lane finished").Select(m => m.D));
            Assert.True(view.VictoryTitleBanner.activeSelf);
            // Each pair gives the player's strokes first and the opponent's second.
            Assert.Equal("Scores: 1-1 / 1-3", view.ScoresLabel.text);
            Assert.Equal(1020, Game.Account.LadderPoints);
            // Up from second place to first.
            Assert.EndsWith("(<color=#96D890FF>▲1</color>)", view.RankingLabel.text);
            // Fee 10, winner's prize 20, two aces 5 each.
            Assert.Equal(120, Game.Account.Credits);
            Assert.Contains("+20", view.TotalLabel.text);
            view.BackToMenu();
            RunUntil(() => Menu != null);
            Assert.Null(Game.CurrentLadderMatch);
        }

        [Fact]
        public void ADuelSurrenderedFromThePauseMenuIsLost()
        {
            // Surrender ends the duel as a defeat, with the fee lost and ladder points down to
            // 980.
            FindOpponent(LaunchToMenu()).AcceptMatch();
            EnterLane("pyramids");
            var view = Duel;
            view.Pause();
            view.Surrender();
            WaitForAlert("ALERT_ARE_YOU_SURE_TITLE").OkClick();
            RunUntil(() => view.EndMatchPanel.activeSelf && view.ScoresLabel.text != "");
            Assert.True(view.DefeatTitle.activeSelf);
            // A surrender shows "X-X" in place of scores, followed by the surrender explanation.
            Assert.Equal("Scores: X-X (" + Translation.Get("YOU_SURRENDERED_MINI_EXPLANATION") + ")", view.ScoresLabel.text);
            Assert.Equal(new[] { 90, 980 }, new[] { Game.Account.Credits, Game.Account.LadderPoints });
            view.BackToMenu();
            RunUntil(() => Menu != null);
        }

        [Fact]
        public void ADuelPlayerWhoTakesTooLongToStrokeLoses()
        {
            FindOpponent(LaunchToMenu()).AcceptMatch();
            EnterLane("pyramids");
            var view = Duel;
            // The lane's first stroke has 45 s on the client's countdown; the server's own limit is
            // then cut short, so that the test need not wait the 45 real seconds.
            RunFrames(46 * 60);
            Assert.Equal("0 : 00", view.TimeLeftLabel.text);
            Assert.False(view.EndMatchPanel.activeSelf);
            // With the server's first-stroke limit set to zero, its own timeout fires now and the
            // timeout alert follows.
            Server.Settings.FirstStrokeSeconds = 0;
            WaitForAlert("STROKE_TIMEOUT_ALERT_TITLE").TapAnywhereClick();
            RunUntil(() => view.EndMatchPanel.activeSelf && view.ScoresLabel.text != "");
            Assert.True(view.DefeatTitle.activeSelf);
            Assert.Equal("Scores: X-X (" + Translation.Get("STROKE_TIMEOUT_MINI_EXPLANATION") + ")", view.ScoresLabel.text);
            var account = Server.Accounts.Single();
            // Server and client must agree on the loss: 90 credits, 980 ladder points.
            Assert.Equal(new[] { 90, 980 }, new[] { account.Credits, account.LadderPoints });
            Assert.Equal(new[] { 90, 980 }, new[] { Game.Account.Credits, Game.Account.LadderPoints });
        }

        [Fact]
        public void MatchmakingCanBeCancelledAndAnUnansweredMatchTimesOut()
        {
            // With no opponent offered, matchmaking keeps running, so it can be cancelled.
            Server.Settings.NoOpponent = true;
            var menu = StartMatchmaking(LaunchToMenu());
            RunUntil(() => menu.MatchMakingInfoLabel.text.StartsWith("2 players online"));
            Assert.True(menu.DuelBackButton.activeSelf);
            // Cancelling returns to the main panel at once; the server is told asynchronously,
            // hence the wait for its message.
            menu.CancelMatchMaking();
            Assert.True(menu.MainPanel.activeSelf);
            Assert.False(menu.MatchMakingPanel.activeSelf);
            RunUntil(() => Received("cancel matchmaking") == 1);

            Server.Settings.NoOpponent = false;
            // The server now lets the accepted match time out instead of starting it.
            Server.Settings.AnswerAcceptTimeout = true;
            FindOpponent(menu).AcceptMatch();
            WaitForAlert("ALERT_MATCH_CANCELED_TITLE").TapAnywhereClick();
            Assert.Null(Game.CurrentLadderMatch);
            Assert.True(menu.MainPanel.activeSelf);
            // A match that never started leaves the balance untouched at 100: no fee is taken.
            Assert.Equal(100, Server.Accounts.Single().Credits);
        }

        [Fact]
        public void Job20_HotseatGame()
        {
            LaunchToMenu();
            // Starts a two-player local game with Ann first and Bob second.
            Object.FindObjectOfType<iGUICode_startup>().HotseatController.StartLocalMultiplayerGame(new System.Collections.Generic.List<string> { "Ann", "Bob" });
            EnterLane("pyramids");
            var game = Game.CurrentLocalGame;
            var strokes = game.CurrentLaneResults.ResultsPerPlayer;
            // Ann misses six strokes (each stops short of the border line): told so, she scores 7;
            // the lane starts again for Bob, who takes two.
            for (int i = 0; i < 6; i++)
            {
                WaitLaneReady();
                Stroke(0.05f);
            }
            WaitForAlert("ALERT_TITLE_SIXTH_STROKE_MISSED").TapAnywhereClick();
            Assert.Equal(7, strokes[0].Strokes);
            // The lane is reset for Bob (the ball-stops check resets it once more 0.1 s later).
            RunFrames(30);
            WaitLaneReady();
            Assert.Equal(0, strokes[1].Strokes);
            // Bob starts from the tee at height R with the stroke counter back at 1.
            Assert.Equal(new Vector3(0, LaneScenes.R, 0), Ball.transform.position);
            Assert.StartsWith("1", Object.FindObjectOfType<CommonLaneView>().StrokeNumberText.text);
            // Bob's left drag drives the swing again.
            var swingJoint = GameObject.Find("pitch and roll anchor point").GetComponent<ConfigurableJoint>();
            Drag(0, new Vector2(0, -8), 15);
            Assert.True(swingJoint.targetAngularVelocity.magnitude > 0.1f);
            Devices.ReleaseMouseButton(0);
            WaitLaneReady();
            // One weak stroke, then a shot straight at the hole with strength 0.8, gives Bob two
            // strokes.
            Stroke(0.5f);
            WaitLaneReady();
            HitBall((LaneScenes.HolePosition - Ball.transform.position).normalized * 0.8f);
            // Both done: on to the next lane.
            EnterLane("lightning");
            Assert.Equal(new[] { 7, 2 }, strokes.Select(r => r.Strokes));
            Assert.Same(game.Course.Lanes[1], game.CurrentLane);
        }

    }
}

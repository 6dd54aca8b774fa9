/*
 * Drives the startup scene end to end against the in-process game server. Each test launches or
 * relaunches the game, acts through menu views, simulated keys and the dev menu, then pumps frames
 * with RunUntil until the awaited state appears. Assertions check both sides: labels and active
 * panels on the client, and on the server the socket messages received, HTTP requests, accounts,
 * scores and sockets. Server data and Settings flags that shape startup (accounts, scores,
 * handshake flags) must be set before LaunchToMenu, LaunchForEmail or HostStart runs. Small
 * helpers cover quiet launches, form submission, reading visible list rows and pressing Back.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GolfMini.Host;
using GameServer;
using iGUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Jobs 1-15 of the start and the menu (startup scene); job 14 (error reports) is ErrorReportTests, the process having three reports a run.</summary>
    public class MenuJobsTests : GameTest
    {
        /// <summary>The menu with no alert open and the store manifest in (one without ball images: no download prompt).</summary>
        private StartupView LaunchToQuietMenu()
        {
            // Emptying Images before launch leaves no ball images in the manifest, so no download
            // prompt opens. The wait then requires a manifest version of at least 1 and no alert
            // left, so later taps reach the bare main panel instead of an overlay.
            Server.StoreManifest["Images"] = new System.Text.Json.Nodes.JsonArray();
            var menu = LaunchToMenu();
            RunUntil(() => Game.StoreManifest.Version >= 1 && AlertTitles().Length == 0);
            return menu;
        }

        /// <summary>
        /// First launch asks the server for a new token account ("ac:tr"). A relaunch must log back
        /// in with the stored token ("ac:tl") and create no second account.
        /// </summary>
        [Fact]
        public void Job01_LaunchAsReturningPlayer()
        {
            var menu = LaunchToMenu();
            // Exactly one "ac:tr": the server's handler creates one account per request, so a
            // second call here would mean a duplicate guest.
            Assert.Equal(1, Received("ac:tr"));
            Assert.Equal("startup", Application.loadedLevelName);
            Assert.Equal("Guest", menu.PlayerNameLabel.text);
            Assert.Equal("100", menu.CreditsLabel.text);
            string token = Server.Accounts[0].Token;

            Relaunch();
            // The "ac:tl" handler finds the account by this token. If the token were not sent, the
            // client would get "ac:tlf" instead of its old account.
            Assert.Contains(token, Server.ReceivedMessages.Single(m => m.M == "ac:tl").D);
            Assert.Single(Server.Accounts);
            Assert.Equal("100", Menu.CreditsLabel.text);
        }

        /// <summary>
        /// Incompatible server version: the handshake is held until the menu exists, so the alert
        /// comes up over the menu, and online features then stay locked.
        /// </summary>
        [Fact]
        public void Job02_IncompatibleVersion()
        {
            Server.Settings.ClientIncompatible = true;
            Server.Settings.LatestClientVersion = "99.0";
            Server.Settings.HoldHandshake = true;
            PlayerPrefs.SetInt("TutorialAlreadyDone", 1);
            HostStart.LoadSplash();
            RunUntil(() => Menu != null);
            Server.Settings.HoldHandshake = false;
            // Waits for both the API flag and an alert, because the flag alone can be set a frame
            // before the alert view appears.
            RunUntil(() => Api.IsServerVersionIncompatible && AlertTitles().Length > 0);
            Assert.Equal(new[] { Translation.Get("ALERT_TITLE_NEW_VERSION_AVAILABLE") }, AlertTitles());
            Menu.LeaderBoardsButtonClick();
            Assert.Contains(Alerts, a => a.Message.text == Translation.Get("ALERT_MESSAGE_UPDATE_REQUIRED_FOR_ONLINE"));
            Assert.False(Menu.LeaderboardContainer.activeSelf);
            // No socket ids on the server: an incompatible client never opens the socket.
            Assert.Empty(Server.SocketIds);
        }

        [Fact]
        public void Job03_ChooseNickname()
        {
            var menu = LaunchToMenu();
            menu.ProfileCardClick();
            var view = menu.ChooseNicknameView;
            Assert.True(view.gameObject.activeInHierarchy);
            // A blank-only nickname fails client validation. It must show the validation alert and
            // send no "ac:cdn" to the server.
            view.NicknameField.text = "  ";
            view.Submit();
            Assert.Contains(Translation.Get("ALERT_TITLE_VALIDATION_ERROR"), AlertTitles());
            Assert.Equal(0, Received("ac:cdn"));
            view.NicknameField.text = "Putter";
            view.Submit();
            // The label changes only after the server answers "ac:cdnr" with the name, so this
            // waits for the round trip, not for the field.
            RunUntil(() => menu.PlayerNameLabel.text == "Putter");
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal("Putter", Server.Accounts[0].DisplayName);
        }

        /// <summary>
        /// Invokes the form's validate button the way a tap would, so the form's own validation
        /// runs before anything is sent.
        /// </summary>
        private static void Submit(GameObject screen)
        {
            screen.GetComponent<ValidatedForm>().ValidateButton.onClick.Invoke();
        }

        /// <summary>
        /// Email registration: an empty password is refused before any "/register" request; a valid
        /// form registers, then the client logs in over the socket with "auth".
        /// </summary>
        [Fact]
        public void Job04_RegisterWithEmail()
        {
            var menu = LaunchForEmail();
            // The email launch path makes no guest account, which would otherwise be bound to the
            // socket before registering.
            Assert.Equal(0, Received("ac:tr"));
            menu.ProfileCardClick();
            Assert.True(menu.AccountPrompterPanel.activeSelf);
            menu.RegisterWithEmail();
            // One frame lets the register screen come up before its fields are filled.
            RunFrames(1);
            menu.RegisterEmailField.text = "ann@example.org";
            menu.RegisterDisplayNameField.text = "Ann";
            menu.RegisterPasswordField.text = "";
            Submit(menu.RegisterScreen);
            WaitForAlert("ALERT_TITLE_VALIDATION_ERROR").TapAnywhereClick();
            Assert.DoesNotContain(Server.HttpRequests, r => r.Path.EndsWith("/register"));
            menu.RegisterPasswordField.text = "secret";
            Submit(menu.RegisterScreen);
            WaitForAlert("ALERT_TITLE_REGISTER_SUCCEEDED").TapAnywhereClick();
            // The "auth" handler checks email and password and, on a match, binds the account and
            // answers "authresult" true before the free games and online params.
            RunUntil(() => Received("auth") == 1);
            Assert.Equal("Ann", Server.FindAccountByEmail("ann@example.org").DisplayName);
            RunUntil(() => Api.Socket.IsAuthenticated);
            Assert.Equal("Ann", menu.PlayerNameLabel.text);
            Assert.Equal("100", menu.CreditsLabel.text);
            Assert.False(menu.RegisterScreen.activeSelf);
        }

        /// <summary>
        /// A wrong password makes the server unbind the socket (AccountId 0) and answer
        /// "authresult" false. The client must show its error alert and stay logged out until the
        /// right password is sent.
        /// </summary>
        [Fact]
        public void Job05_LoginWithEmail()
        {
            Server.CreateAccount("Bob", "bob@example.org", "right");
            var menu = LaunchForEmail();
            menu.ShowAccountPrompt();
            menu.LoginWithEmail();
            RunFrames(1);
            menu.LoginEmailField.text = "bob@example.org";
            menu.LoginPasswordField.text = "wrong";
            Submit(menu.LoginScreen);
            // The expected alert title is the literal French text the client shows for a wrong
            // password, not a translation key.
            RunUntil(() => AlertTitles().Contains("Mot de passe incorrect"));
            Assert.False(Game.Account.IsLoggedIn);

            menu.LoginPasswordField.text = "right";
            Submit(menu.LoginScreen);
            RunUntil(() => Api.Socket.IsAuthenticated);
            Assert.Equal(1, Received("auth"));
            Assert.Equal("Bob", menu.PlayerNameLabel.text);
            Assert.False(menu.LoginScreen.activeSelf);
        }

        /// <summary>
        /// Returns one string per row under the container, skipping inactive rows, so only lines
        /// shown on screen are compared.
        /// </summary>
        private static string[] Rows<T>(Transform container, System.Func<T, string> text) where T : Component
        {
            return container.GetComponentsInChildren<T>().Where(r => r.gameObject.activeSelf).Select(text).ToArray();
        }

        /// <summary>
        /// 80 scores on course 1, version 5, with totals 30 to 109 (P0 to P79). The first page
        /// holds 75 lines and a next button; the second page's second line is rank 76 (P75, 30 + 75
        /// = 105) with no next button; course 2 shows one line.
        /// </summary>
        [Fact]
        public void Job06_CourseRecords()
        {
            for (int i = 0; i < 80; i++)
            {
                var player = Server.CreateAccount("P" + i);
                Server.AddScore(new StoredCourseScore { AccountId = player.Id, Course = 1, Version = 5, Total = 30 + i });
            }
            // AccountId 1 is P0, the first account created above, as the course 2 line "P0 44"
            // expects.
            Server.AddScore(new StoredCourseScore { AccountId = 1, Course = 2, Version = 5, Total = 44 });
            var menu = LaunchToMenu();
            var view = menu.CourseRecordsView;
            System.Func<GameObject, string> line = row => row.transform.GetChild(0).GetChild(0).GetComponent<Text>().text + " "
                + row.transform.GetChild(1).GetChild(0).GetComponent<Text>().text + " " + row.transform.GetChild(2).GetChild(0).GetComponent<Text>().text;

            menu.CourseRecordsButtonClick();
            RunUntil(() => view._lines.Count == 75);
            Assert.True(menu.CourseRecordsContainer.activeSelf);
            // Rank 1 is shown as the world-record abbreviation instead of the number 1.
            Assert.Equal(Translation.Get("WORLD_RECORD_ABBREV") + " P0 30", line(view._lines[0]));
            Assert.Equal("2 P1 31", line(view._lines[1]));
            Assert.True(view.NextResultsButton.activeSelf);

            view.LoadNextResults();
            RunUntil(() => view._lines.Count == 6);
            Assert.Equal("76 P75 105", line(view._lines[1]));
            Assert.False(view.NextResultsButton.activeSelf);

            view.NextCourse();
            RunUntil(() => view._lines.Count == 1);
            Assert.Equal(Translation.Get("WORLD_RECORD_ABBREV") + " P0 44", line(view._lines[0]));
            // The course 2 page must come from a request naming course 2 in its JSON body.
            Assert.Contains(Server.HttpRequests, r => r.Path == "/api/course-records" && r.Body.Contains("\"c\":2"));
        }

        /// <summary>
        /// Equal ladder points share a place: the two 1200-point players are both shown second,
        /// after the 1500-point player.
        /// </summary>
        [Fact]
        public void Job07_LadderRankings()
        {
            Server.CreateAccount("Ann").LadderPoints = 1500;
            Server.CreateAccount("Bob").LadderPoints = 1200;
            Server.CreateAccount("Cy").LadderPoints = 1200;
            var menu = LaunchToMenu();
            menu.LeaderBoardsButtonClick();
            var rows = menu.LadderScoresView.ScrollContentPanel.transform;
            RunUntil(() => Rows<LadderLeaderboardLine>(rows, l => l.PlayerNameLabel.text).Length == 3);
            Assert.True(menu.LeaderboardContainer.activeSelf);
            Assert.Equal(new[] { "1 Ann 1500", "2 Bob 1200", "2 Cy 1200" },
                Rows<LadderLeaderboardLine>(rows, l => l.PlayerPositionLabel.text + " " + l.PlayerNameLabel.text + " " + l.PlayerPointsLabel.text));
            Assert.Contains(Server.HttpRequests, r => r.Path == "/api/ladder/rankings");
        }

        [Fact]
        public void Job08_News()
        {
            ObscuredPrefs.SetBool("News", true);
            var menu = LaunchToMenu();
            RunUntil(() => Game.News.Version == 3);
            Assert.True(menu.NewsButtonView.gameObject.activeSelf);
            Assert.Equal("3", menu.NewsButtonView.UnreadCountText.text);

            menu.NewsButtonView.NewsButtonClick();
            Assert.True(menu.NewsView.gameObject.activeSelf);
            var titles = Rows<ListRowView>(menu.NewsView.PostsContainer.transform, r => r.Title.text);
            Assert.Equal(new[] { "New balls in the shop", "Duels", "Welcome" }, titles);
            Assert.False(menu.NewsButtonView.UnreadBadge.activeSelf);
            Assert.Equal(3, PlayerPrefs.GetInt("MaxReadNewsId"));
        }

        [Fact]
        public void Job09_ServerPushes()
        {
            var menu = LaunchToMenu();
            // One "client info" message marks the socket session as set up, so the pushes below
            // reach a listening client.
            RunUntil(() => Received("client info") == 1);
            Assert.False(menu.SoloBannerImage.gameObject.activeSelf);
            Server.PushToAll("free solo games info", "{\"FreeGames\":2}");
            Server.PushToAll("online params", "{\"HalfPricePromotionEnabled\":true}");
            // Half-price promotion alone gives the duel banner the fifty-percent sprite, while the
            // solo banner shows the free sprite once free solo games arrive.
            RunUntil(() => menu.DuelBannerImage.gameObject.activeSelf);
            Assert.Equal(2, Game.Account.FreeSoloGamesLeft);
            Assert.Same(menu.FreeBannerSprite, menu.SoloBannerImage.sprite);
            Assert.Same(menu.FiftyPercentSprite, menu.DuelBannerImage.sprite);
            Server.PushToAll("free ladder games info", "{\"FreeGames\":1}");
            // A free ladder game then replaces the promotion sprite on the duel banner: a free
            // game takes precedence over half price.
            RunUntil(() => menu.DuelBannerImage.sprite == menu.FreeBannerSprite);

            Server.PushToAll("service alert", "{\"Title\":\"Maintenance\",\"Message\":\"Back at noon\"}");
            RunUntil(() => AlertTitles().Contains("Maintenance"));
            Assert.Equal("Back at noon", Alerts.Single(a => a.Title.text == "Maintenance").Message.text);
        }

        /// <summary>
        /// After the connection drops, an online button must show the connecting alert and stay
        /// closed. Once the client reconnects (ping, then one new socket), the pending leaderboard
        /// opens, rankings are fetched and the news version is reported again, two times in all.
        /// </summary>
        [Fact]
        public void Job10_Reconnect()
        {
            var menu = LaunchToMenu();
            RunUntil(() => Received("client info") == 1);
            Server.DropConnections();
            RunUntil(() => !Api.Socket.IsOpen);
            menu.LeaderBoardsButtonClick();
            WaitForAlert("TITLE_CONNECTING_TO_SERVER");
            Assert.False(menu.LeaderboardContainer.activeSelf);

            // The second argument extends the wait, as reconnecting takes longer than the default
            // allows.
            RunUntil(() => menu.LeaderboardContainer.activeSelf, 30);
            Assert.DoesNotContain(Translation.Get("TITLE_CONNECTING_TO_SERVER"), AlertTitles());
            Assert.Contains(Server.HttpRequests, r => r.Path == "/api/auth/ping");
            int socket = Assert.Single(Server.SocketIds);
            Assert.True(Server.IsSocketConnected(socket));
            RunUntil(() => Server.HttpRequests.Any(r => r.Path == "/api/ladder/rankings"));
            RunUntil(() => Received("client news version") == 2);
        }

        /// <summary>
        /// Holds Escape for one frame and releases it in the next, so the game sees one key press
        /// and one release, not a held key.
        /// </summary>
        private static void PressBack()
        {
            Devices.PressKey(KeyCode.Escape);
            RunFrames(1);
            Devices.ReleaseKey(KeyCode.Escape);
            RunFrames(1);
        }

        /// <summary>
        /// Back first closes the leaderboard and returns to the main panel without quitting. Back
        /// on the main panel opens the exit panel, requests quit and closes the socket, which the
        /// server then sees as disconnected.
        /// </summary>
        [Fact]
        public void Job11_Exit()
        {
            var menu = LaunchToQuietMenu();
            int socket = Server.SocketIds.Single();
            menu.LeaderBoardsButtonClick();
            PressBack();
            Assert.False(menu.LeaderboardContainer.activeSelf);
            Assert.True(menu.MainPanel.activeSelf);
            Assert.False(Player.QuitRequested);

            PressBack();
            Assert.True(menu.ExitGamePanel.activeSelf);
            Assert.True(Player.QuitRequested);
            Assert.False(Api.Socket.IsOpen);
            RunUntil(() => !Server.IsSocketConnected(socket));
        }

        [Fact]
        public void Job12_ChangeLanguage()
        {
            var menu = LaunchToQuietMenu();
            var shopLabel = menu.MainPanel.GetComponentInChildren<LocalizedText>().GetComponent<Text>();
            Assert.Equal("Shop", shopLabel.text);
            // The language list lives in the dev menu. Setting the index and calling the change
            // callback by hand performs the selection.
            var languages = DevItem<iGUIDropDownList>(OpenDevMenu(), "Language*");
            languages.selectedIndex = languages.options.FindIndex(o => o.text == "FR");
            languages.valueChangeCallback(languages);

            Assert.Equal(LanguageCode.FR, Language.CurrentLanguage());
            Assert.Equal("Boutique", shopLabel.text);
            // Changing the key of a localized text must re-translate it at once in the current
            // language.
            shopLabel.GetComponent<LocalizedText>().SetLanguageKey("COMMON_CANCEL");
            Assert.Equal(Translation.Get("COMMON_CANCEL"), shopLabel.text);
            Assert.Equal("FR", ObscuredPrefs.GetString("CurrentLanguage"));
            // The server stores the locale from the "client locale" message; a non-string payload
            // would set it to null.
            RunUntil(() => Server.LocaleOfSocket(Server.SocketIds.Single()) == "FR");
        }

        /// <summary>
        /// F12 toggles dev mode and the debug view; opening the dev menu turns both on. Its
        /// settings persist across a relaunch until the reset buttons clear them.
        /// </summary>
        [Fact]
        public void Job13_DevMenu()
        {
            var menu = LaunchToQuietMenu();
            var ui = Object.FindObjectOfType<iGUICode_debugui>();
            var debugView = Object.FindObjectOfType<Canvas>().GetComponentsInChildren<DebugView>(true).Single();
            Assert.False(debugView.gameObject.activeSelf);
            PressKeys(KeyCode.F12);
            Assert.True(Game.DevCodeEntered);
            Assert.True(debugView.gameObject.activeSelf);
            PressKeys(KeyCode.F12);
            Assert.False(Game.DevCodeEntered);
            Assert.False(debugView.gameObject.activeSelf);
            Assert.Same(ui, OpenDevMenu());
            Assert.True(Game.DevCodeEntered);
            Assert.True(debugView.gameObject.activeSelf);
            Assert.True(ui.DbgButton.enabled);
            Assert.True(ui.DebugScreen.enabled);

            DevItem<iGUISwitch>(ui, "Show FPS").setValue(true, true);
            Assert.NotNull(Object.FindObjectOfType<HUDFPS>());
            // The slider writes its value straight to ObscuredPrefs, which the assertion reads
            // with a default of 0.
            DevItem<iGUIFloatHorizontalSlider>(ui, "Swing Speed").setValue(2.5f);
            Assert.Equal(2.5f, ObscuredPrefs.GetFloat("SwingSpeed", 0));

            ui.SendToSamButton.clickCallback(ui.SendToSamButton);
            RunUntil(() => ui.SendToSamButton.label.text == "Sent ok");
            // The log report must reach the server with the client version line in its body.
            Assert.Contains(Server.HttpRequests, r => r.Path == "/api/auth/send-log-to-sam" && r.Body.Contains("Golf Mini Version: 1.0.0"));

            Relaunch();
            // The FPS counter comes back after a relaunch, so the switch's value is stored, not
            // only applied.
            Assert.NotNull(Object.FindObjectOfType<HUDFPS>());
            ui = OpenDevMenu();
            DevItem<iGUIButton>(ui, "Reset tutorial state").clickCallback(null);
            Assert.Equal(0, PlayerPrefs.GetInt("TutorialAlreadyDone"));
            // After the reset the FPS counter is gone and the swing speed key is deleted, not
            // merely set back to a value.
            DevItem<iGUIButton>(ui, "Reset to default*").clickCallback(null);
            Assert.Null(Object.FindObjectOfType<HUDFPS>());
            Assert.False(ObscuredPrefs.HasKey("SwingSpeed"));
        }

        /// <summary>
        /// The social buttons only start provider logins. With no login result, no "autologin" is
        /// sent, the account keeps no display name, no alert opens and the menu stays usable.
        /// </summary>
        [Fact]
        public void Job15_SocialButtons()
        {
            var menu = LaunchToQuietMenu();
            var attempts = Soomla.Profile.SoomlaProfile.StandInLoginAttempts;
            // Attempts made before this point are skipped, so only the two taps below are
            // compared, in order.
            int before = attempts.Count;
            menu.ConnectWithFacebook();
            menu.ConnectWithGoogle();
            RunFrames(10);
            Assert.Equal(new[] { Soomla.Profile.Provider.FACEBOOK, Soomla.Profile.Provider.GOOGLE }, attempts.Skip(before));
            Assert.Equal(0, Received("autologin"));
            Assert.Null(Game.Account.DisplayName);
            Assert.Empty(AlertTitles());
            Assert.True(menu.MainPanel.activeSelf);
            menu.LeaderBoardsButtonClick();
            Assert.True(menu.LeaderboardContainer.activeSelf);
        }
    }
}

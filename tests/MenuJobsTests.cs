using System.Linq;
using GolfMini.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Jobs 1-15 of the start and the menu (startup scene).</summary>
    public class MenuJobsTests : GameTest
    {
        /// <summary>Titles of the alerts open now.</summary>
        private static string[] Alerts()
        {
            return Object.FindObjectsOfType<AlertBehaviour>().Select(a => a.Title.text).ToArray();
        }

        /// <summary>Waits for an open alert with the translated title.</summary>
        private static AlertBehaviour WaitAlert(string titleKey)
        {
            string title = Translation.Get(titleKey);
            RunUntil(() => Object.FindObjectsOfType<AlertBehaviour>().Any(a => a.Title.text == title));
            return Object.FindObjectsOfType<AlertBehaviour>().First(a => a.Title.text == title);
        }

        private static APIAccessor Api
        {
            get { return (APIAccessor)typeof(MainConfiguration).GetField("_apiAccessor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MainConfiguration.Instance); }
        }

        [Fact]
        public void Job01_LaunchAsReturningPlayer()
        {
            var menu = LaunchToMenu();
            Assert.Equal(1, Received("ac:tr"));
            Assert.Equal("startup", Application.loadedLevelName);
            Assert.Equal("Guest", menu.PlayerNameLabel.text);
            Assert.Equal("100", menu.CreditsLabel.text);
            string token = Server.Accounts[0].Token;

            Relaunch();
            RunUntil(() => Received("ac:tl") == 1);
            var login = Server.ReceivedMessages.Single(m => m.M == "ac:tl");
            Assert.Contains(token, login.D);
            Assert.Equal(1, Server.Accounts.Count);
            Assert.Equal("100", Menu.CreditsLabel.text);
        }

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
            RunUntil(() => Api.IsServerVersionIncompatible && Alerts().Length > 0);
            Assert.Equal(new[] { Translation.Get("ALERT_TITLE_NEW_VERSION_AVAILABLE") }, Alerts());
            Menu.LeaderBoardsButtonClick();
            RunFrames(2);
            Assert.Contains(Object.FindObjectsOfType<AlertBehaviour>(), a => a.Message.text.Contains("update"));
            Assert.Empty(Server.SocketIds);
        }

        [Fact]
        public void Job03_ChooseNickname()
        {
            var menu = LaunchToMenu();
            menu.ProfileCardClick();
            var view = menu.ChooseNicknameView;
            Assert.True(view.gameObject.activeInHierarchy);
            view.NicknameField.text = "  ";
            view.Submit();
            Assert.Single(Alerts());
            Assert.Equal(0, Received("ac:cdn"));
            view.NicknameField.text = "Putter";
            view.Submit();
            RunUntil(() => menu.PlayerNameLabel.text == "Putter");
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal("Putter", Server.Accounts[0].DisplayName);
        }
    
        /// <summary>E-mail accounts: no token login, no autologin; waits for the menu and the open socket.</summary>
        private StartupView LaunchForEmail()
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("TokenLogin", false);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("DisableAutologin", true);
            PlayerPrefs.SetInt("TutorialAlreadyDone", 1);
            HostStart.LoadSplash();
            RunUntil(() => Menu != null && Api.Socket.IsOpen);
            return Menu;
        }

        private static void Submit(GameObject screen)
        {
            screen.GetComponent<ValidatedForm>().ValidateButton.onClick.Invoke();
        }

        [Fact]
        public void Job04_RegisterWithEmail()
        {
            var menu = LaunchForEmail();
            Assert.Equal(0, Received("ac:tr"));
            menu.ProfileCardClick();
            Assert.True(menu.AccountPrompterPanel.activeSelf);
            menu.RegisterWithEmail();
            RunFrames(1);
            menu.RegisterEmailField.text = "ann@example.org";
            menu.RegisterDisplayNameField.text = "Ann";
            menu.RegisterPasswordField.text = "";
            Submit(menu.RegisterScreen);
            WaitAlert("ALERT_TITLE_VALIDATION_ERROR").TapAnywhereClick();
            Assert.Empty(Server.HttpRequests.Where(r => r.Path.EndsWith("/register")));
            menu.RegisterPasswordField.text = "secret";
            Submit(menu.RegisterScreen);
            WaitAlert("ALERT_TITLE_REGISTER_SUCCEEDED").TapAnywhereClick();
            Assert.Equal(1, Received("auth"));
            Assert.Equal("Ann", Server.FindAccountByEmail("ann@example.org").DisplayName);
            RunUntil(() => Api.Socket.IsAuthenticated);
            Assert.Equal("Ann", menu.PlayerNameLabel.text);
            Assert.Equal("100", menu.CreditsLabel.text);
            Assert.False(menu.RegisterScreen.activeSelf);
        }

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
            RunUntil(() => Alerts().Contains("Mot de passe incorrect"));
            Assert.False(Game.Account.IsLoggedIn);

            menu.LoginPasswordField.text = "right";
            Submit(menu.LoginScreen);
            RunUntil(() => Api.Socket.IsAuthenticated);
            Assert.Equal(1, Received("auth"));
            Assert.Equal("Bob", menu.PlayerNameLabel.text);
            Assert.False(menu.LoginScreen.activeSelf);
        }
    }
}

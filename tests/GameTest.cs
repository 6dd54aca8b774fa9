using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameServer;
using GolfMini.Host;
using UnityEngine;
using UnityEngine.StandIn;

namespace GolfMini.Tests
{
    /// <summary>
    /// A test of the game as the host starts it: a fresh Unity stand-in, the server stand-in on a
    /// free loopback port, preferences in a temporary file, the host's scenes.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly GameServerStandIn Server;
        protected readonly string PrefsFile;
        private readonly Talletra.Logging.ILogRepository[] _logRepositoriesBefore = logRepositories();

        protected GameTest()
        {
            Player.Reset();
            Bugsnag.StandInReset();
            Everyplay.StandInReset();
            Soomla.Store.SoomlaStore.StandInReset();
            Application.platform = RuntimePlatform.WindowsPlayer;
            Application.isEditor = false;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "golfmini-tests", Guid.NewGuid().ToString("N"));
            Application.dataPath = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Data")).FullName;
            Server = GameServerStandIn.Start(0);
            BestHTTP.StandIn.Tls.TrustedCertificate = Server.Certificate;
            PrefsFile = Path.Combine(Application.persistentDataPath, "prefs.json");
            HostStart.Prepare(Server.Endpoint, PrefsFile);
        }

        public virtual void Dispose()
        {
            // The game's launch registers its log repositories on the process-wide logger; they end
            // with this run, as they would when the process ends.
            foreach (var repository in logRepositories().Except(_logRepositoriesBefore))
                Talletra.Logging.Logger.Config.RemoveRepository(repository);
            Player.Reset();
            Server.Dispose();
            try { Directory.Delete(Application.persistentDataPath, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the game from splash as a returning player and waits for the menu with a logged-in
        /// account, shown (its loading screen gone: a tap during its fade-out is lost, as it would be on a device).
        /// </summary>
        protected StartupView LaunchToMenu()
        {
            PlayerPrefs.SetInt("TutorialAlreadyDone", 1);
            HostStart.LoadSplash();
            RunUntil(() => Menu != null && Server.Accounts.Count > 0 && Game.Account.IsLoggedIn && !Menu.LoadingView.gameObject.activeSelf);
            return Menu;
        }

        /// <summary>Starts the game again on the same preferences, as a second launch would.</summary>
        protected StartupView Relaunch()
        {
            Player.Reset();
            Soomla.Store.SoomlaStore.StandInReset();
            PlayerPrefs.FilePath = PrefsFile;
            HostStart.LoadSplash();
            // The stored user data alone reads as logged in: wait for the server's login answer too.
            RunUntil(() => Menu != null && Game.Account.IsLoggedIn && Api.Socket.IsAuthenticated && !Menu.LoadingView.gameObject.activeSelf);
            return Menu;
        }

        /// <summary>E-mail accounts: no token login, no autologin; waits for the menu and the open socket.</summary>
        protected StartupView LaunchForEmail()
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("TokenLogin", false);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("DisableAutologin", true);
            PlayerPrefs.SetInt("TutorialAlreadyDone", 1);
            HostStart.LoadSplash();
            RunUntil(() => Menu != null && Api.Socket.IsOpen);
            return Menu;
        }

        protected static StartupView Menu { get { return UnityEngine.Object.FindObjectOfType<StartupView>(); } }

        protected static AlertBehaviour[] Alerts { get { return UnityEngine.Object.FindObjectsOfType<AlertBehaviour>(); } }

        protected static string[] AlertTitles() { return Alerts.Select(a => a.Title.text).ToArray(); }

        /// <summary>Waits for an open alert with the translated title (the latest of them).</summary>
        protected static AlertBehaviour WaitForAlert(string titleKey, double realSeconds = 30)
        {
            string title = Translation.Get(titleKey);
            RunUntil(() => Alerts.Any(a => a.Title.text == title), realSeconds);
            return Alerts.Last(a => a.Title.text == title);
        }

        /// <summary>
        /// Opens the dev menu as a person does: the dev tap code (7 taps left, 3 right, 4 left, 6 right,
        /// closed by a left tap: DebugModeTouchInvoker), then the debug button; waits for its items.
        /// </summary>
        protected static iGUICode_debugui OpenDevMenu()
        {
            foreach (var (count, left) in new[] { (7, true), (3, false), (4, true), (6, false), (1, true) })
                for (int i = 0; i < count; i++)
                {
                    Devices.MoveMouse(new Vector2(Screen.width * (left ? 0.25f : 0.75f), Screen.height * 0.25f));
                    Devices.PressMouseButton(0);
                    RunFrames(1);
                    Devices.ReleaseMouseButton(0);
                    RunFrames(1);
                }
            var dev = UnityEngine.Object.FindObjectOfType<iGUICode_debugui>();
            dev.DbgButton_Click(dev.DbgButton);
            RunUntil(() => dev.DevMenu.GetComponentsInChildren<iGUI.iGUIButton>().Length > 0);
            return dev;
        }

        /// <summary>Holds the keys down together for one frame, then lets go.</summary>
        protected static void PressKeys(params KeyCode[] keys)
        {
            foreach (var key in keys) Devices.PressKey(key);
            RunFrames(1);
            foreach (var key in keys) Devices.ReleaseKey(key);
            RunFrames(1);
        }

        /// <summary>The dev menu element with this label (a switch, slider or list: the control in its row).</summary>
        protected static T DevItem<T>(iGUICode_debugui ui, string label) where T : iGUI.iGUIElement
        {
            var row = ui.DevMenu.GetComponentsInChildren<iGUI.iGUIElement>().First(e => e.transform.parent == ui.DevMenu.transform && e.label.text == label);
            return row as T ?? row.GetComponentInChildren<T>();
        }

        protected static GolfMini.Model.RootModel Game
        {
            get { return (GolfMini.Model.RootModel)mainConfigurationField("_rootModel"); }
        }

        protected static APIAccessor Api { get { return (APIAccessor)mainConfigurationField("_apiAccessor"); } }

        protected static AccountController AccountController { get { return (AccountController)mainConfigurationField("_accountController"); } }

        protected static object mainConfigurationField(string name)
        {
            return typeof(MainConfiguration).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MainConfiguration.Instance);
        }

        private static Talletra.Logging.ILogRepository[] logRepositories()
        {
            return (Talletra.Logging.ILogRepository[])typeof(Talletra.Logging.LoggerConfig)
                .GetProperty("Repositories", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Talletra.Logging.Logger.Config);
        }

        internal static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Player.Frame();
        }

        /// <summary>Runs frames until the condition holds (network replies arrive in real time), failing after the bound.</summary>
        protected static void RunUntil(Func<bool> condition, double realSeconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > realSeconds) throw new TimeoutException("condition not met within " + realSeconds + " s");
                Player.Frame();
                System.Threading.Thread.Sleep(1);
            }
        }

        // ---- lanes (host/LaneScenes.cs: the ball rests at (0, r, 0), the hole lies towards -x) ----

        protected static GameObject Ball { get { return GameObject.Find("ball"); } }

        protected static ClubControls Club { get { return UnityEngine.Object.FindObjectOfType<ClubControls>(); } }

        /// <summary>Runs until a stroke is possible: club controls on, no club reset running, club-ball contact no longer ignored.</summary>
        protected static void WaitLaneReady(double realSeconds = 30)
        {
            RunUntil(() =>
            {
                var club = Club;
                return club != null && club.AreClubControlsEnabled && !club.IsCurrentlyResetting
                    && !PhysicsWorld.IsIgnored(GameObject.Find("club base").collider, Ball.collider);
            }, realSeconds);
        }

        /// <summary>The club head meets the ball (the contact PhysX would give): the ball leaves with this velocity.</summary>
        protected static void HitBall(Vector3 velocity)
        {
            PhysicsWorld.HitBall(GameObject.Find("club base").collider, Ball.collider, velocity);
        }

        /// <summary>Hits the ball along the track (negative speed: away from the hole) and runs until it rests.</summary>
        protected static void Stroke(float speed)
        {
            HitBall(new Vector3(-speed, 0, 0));
            RunFrames(2);
            RunUntil(() => Ball.rigidbody.velocity == Vector3.zero, 60);
        }

        /// <summary>Points at the screen's middle, holds a mouse button and drags the pointer by step pixels a frame, for frames frames (the caller lets go).</summary>
        protected static void Drag(int button, Vector2 step, int frames)
        {
            var at = new Vector2(640, 360);
            Devices.MoveMouse(at);
            RunFrames(1);
            Devices.PressMouseButton(button);
            RunFrames(2);
            for (int i = 0; i < frames; i++)
            {
                at += step;
                Devices.MoveMouse(at);
                RunFrames(1);
            }
        }

        /// <summary>Menu → 18 holes → course (a guest picks a nickname first).</summary>
        protected static StartupView RequestChallenge(StartupView menu)
        {
            menu.EighteenHolesButtonClick();
            menu.CourseSelectionView.SelectCourse(0);
            menu.ChooseNicknameView.NicknameField.text = "Ace";
            menu.ChooseNicknameView.Submit();
            return menu;
        }

        /// <summary>Tracked messages the server received, by name.</summary>
        protected int Received(string m) { return Server.ReceivedMessages.Count(x => x.M == m); }
    }
}

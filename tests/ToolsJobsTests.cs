/*
 * Drives the whole game in a test player to check several features. These are push registration
 * and invite answers, the editor log file and the in-memory log in the dev menu, the Ctrl+F10
 * screenshot run, and the dev menu's language dumps and diff. Tests go through the game's real
 * entry points (launching to the menu, pressing keys, clicking dev-menu items and posting to the
 * local test server), then wait with RunUntil for the game's reaction. Tests that write relative
 * paths run inside inTempDirectory, which moves the process's current directory and puts it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using GolfMini.Tools;
using iGUI;
using Newtonsoft.Json;
using Talletra;
using Talletra.Logging;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Job 34. The game sets up push once a process, on its first splash launch: this collection runs first.</summary>
    [Collection("0 First launch of the process")]
    public class PushNotificationsTest : GameTest
    {
        [Fact]
        public void PushIdsAndInviteAnswers()
        {
            // An Android device: this launch also initialises the game's store (the in-app purchase tests need it).
            Application.platform = RuntimePlatform.Android;
            LaunchToMenu();
            // The game sets this saved flag once it has sent the push ids, and waiting on it lets
            // the account checks below see the stored values.
            RunUntil(() => ObscuredPrefs.GetBool("PushIdsSentCustom", false));
            var account = Server.FindAccount(Game.Account.Id);
            Assert.Equal(OneSignal.StandInPlayerId, account.PushId);
            Assert.Equal(OneSignal.StandInPushToken, account.PushToken);
            Assert.Equal(account.Id.ToString(), OneSignal.StandInTags["CustomDb_Id"]);

            using (var http = new HttpClient(new SocketsHttpHandler { SslOptions = { RemoteCertificateValidationCallback = BestHTTP.StandIn.Tls.ValidateServerCertificate } }))
            {
                foreach (var yes in new[] { true, false })
                {
                    string question = yes ? "Play now?" : "Play later?";
                    // Result blocks until the post completes, and EnsureSuccessStatusCode throws
                    // on a non-success status, which fails the test.
                    http.PostAsync("https://" + Server.Endpoint + "/admin/push",
                        new StringContent(JsonConvert.SerializeObject(new { M = "push invite", D = question }))).Result.EnsureSuccessStatusCode();
                    AlertBehaviour alert = null;
                    // The alert is found by its message text, which is the question sent in the
                    // push.
                    RunUntil(() => (alert = Alerts.FirstOrDefault(a => a.Message.text == question)) != null);
                    Assert.Equal("Mini Golf", alert.Title.text);
                    Assert.Equal("Yes", alert.OkButtonText.text);
                    // The answer sent depends only on the button pressed. OK sends push invite yes
                    // and cancel sends push invite no, and the server must count each exactly
                    // once.
                    if (yes) alert.OkClick(); else alert.CancelClick();
                    RunUntil(() => Received(yes ? "push invite yes" : "push invite no") == 1);
                }
            }
            // After both pushes, the ids were still sent only once.
            Assert.Equal(1, Received("push ids"));
        }
    }

    /// <summary>Jobs 35-37: logging, the screenshot machine and the language differ (dev tools).</summary>
    public class ToolsJobsTests : GameTest
    {
        [Fact]
        public void EditorLogFileAndInMemoryLogInDevMenu()
        {
            Application.isEditor = true;
            inTempDirectory(() =>
            {
                LaunchToMenu();
                // No log file exists before the switch is set.
                Assert.False(File.Exists("log/Test.log"));
                var dev = OpenDevMenu();
                DevItem<iGUIContainer>(dev, "Log to file").GetComponentInChildren<iGUISwitch>().setValue(true, true);

                devButton(dev, "See in-memory logs");
                string memLog = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>().CurrentLogText;
                Assert.Contains("Scene startup was loaded", memLog);
                // The dev menu's label and the toggled DebugView both show exactly the in-memory
                // text.
                Assert.Equal(memLog, dev.LogLabel.label.text);
                var view = UnityEngine.Object.FindObjectOfType<DebugView>();
                view.ToggleDebugView();
                Assert.Equal(memLog, view.LogText.text);

                Relaunch();
                // The file is read after Relaunch, and the line looked for comes from that
                // launch's startup scene load.
                Assert.Contains("Scene startup was loaded", File.ReadAllText("log/Test.log"));
            });
        }

        [Fact]
        public void CtrlF10ShootsEveryLanguageAtThePrefabsResolutions()
        {
            LaunchToMenu();
            var language = Language.CurrentLanguage();
            PressKeys(KeyCode.LeftControl, KeyCode.F10);
            // Time stops while the shots are taken and returns to 1 when the run ends.
            Assert.Equal(0f, Time.timeScale);
            RunUntil(() => Time.timeScale == 1f);

            // A Windows player writes beside its data folder, one folder per language and resolution.
            string shots = Path.Combine(Application.persistentDataPath, "Screenshots");
            foreach (var lang in new[] { "EN", "FR" })
            {
                Assert.Equal(new[] { 960, 640 }, pngSize(Path.Combine(shots, lang, "960x640", "startup.png")));
                Assert.Equal(new[] { 1280, 720 }, pngSize(Path.Combine(shots, lang, "1280x720", "startup.png")));
                // Only 960x640 and 1280x720 are shot, so no 2048x1536 folder appears.
                Assert.False(Directory.Exists(Path.Combine(shots, lang, "2048x1536")));
            }
            // The current language is put back after the run cycles through every language.
            Assert.Equal(language, Language.CurrentLanguage());

            // A second run keeps the first shots.
            PressKeys(KeyCode.RightControl, KeyCode.F10);
            RunUntil(() => Time.timeScale == 1f);
            // The second run's file gets a 1 added to its name, leaving the first shot in place.
            Assert.True(File.Exists(Path.Combine(shots, "FR", "960x640", "startup1.png")));
        }

        [Fact]
        public void LanguageDifferSavesAndDiffsTables()
        {
            inTempDirectory(() =>
            {
                // The folder is a private static field, so it is read by reflection and created
                // before launch.
                string folder = (string)typeof(LanguageDiffer).GetField("folder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Directory.CreateDirectory(folder);
                LaunchToMenu();
                var dev = OpenDevMenu();
                devButton(dev, "Generate language json file");
                // Two presses write lang1.json and then lang2.json, as the reads below show.
                devButton(dev, "Generate language json file");
                var lang2 = readTables(Path.Combine(folder, "lang2.json"));
                Assert.Equal(new[] { "EN", "FR" }, lang2.Keys.ToArray());
                Assert.Equal("Mini-golf", lang2["FR"]["GAME_TITLE"]);

                // An older dump: one English text differs, one French key is missing.
                string lang1Path = Path.Combine(folder, "lang1.json");
                var lang1 = readTables(lang1Path);
                Assert.Equal(lang2["EN"], lang1["EN"]);
                lang1["EN"]["GAME_TITLE"] = "Golf";
                lang1["FR"].Remove("COMMON_YES");
                File.WriteAllText(lang1Path, JsonConvert.SerializeObject(lang1));

                devButton(dev, "Diff lang1 and lang2");
                var diff = readTables(Path.Combine(folder, "diff.json"));
                // The diff is keyed by text key, then by language, and holds lang2's text wherever
                // lang1 differs or lacks the key. The keys are sorted ordinally so the check
                // doesn't depend on dictionary order.
                Assert.Equal(new[] { "COMMON_YES", "GAME_TITLE" }, diff.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray());
                Assert.Equal(new Dictionary<string, string> { { "EN", "Mini Golf" } }, diff["GAME_TITLE"]);
                Assert.Equal(new Dictionary<string, string> { { "FR", "Oui" } }, diff["COMMON_YES"]);
            });
        }

        /// <summary>Runs with a fresh current directory (the code names relative paths), then restores it.</summary>
        private static void inTempDirectory(Action body)
        {
            string previous = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "cwd")).FullName);
            // Restoring in finally keeps a failing body from leaving later tests in this
            // directory.
            try { body(); }
            finally { Directory.SetCurrentDirectory(previous); }
        }

        private static void devButton(iGUICode_debugui dev, string label)
        {
            var button = DevItem<iGUIButton>(dev, label);
            // Calls the click callback directly, with the button as its argument.
            button.clickCallback(button);
        }

        private static Dictionary<string, Dictionary<string, string>> readTables(string path)
        {
            // Reads either shape of file: language, then key, then text for the dumps, and key,
            // then language, then text for the diff.
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
        }

        /// <summary>Width and height of a PNG file, as a texture loaded from it reads them.</summary>
        private static int[] pngSize(string path)
        {
            var texture = new Texture2D();
            // LoadImage sets the texture's width and height from the PNG data.
            texture.LoadImage(File.ReadAllBytes(path));
            return new[] { texture.width, texture.height };
        }
    }
}

/*
 * Registers builders for the menu scenes, the additive scenes, the game-ui prefabs and the ball
 * materials, each making the named objects and components the game code looks for. Scene builders
 * create their objects directly, while prefab builders return the root GameObject. The startup
 * scene wires StartupView to its child views and forms, and startup and shop each get their own
 * MainConfiguration and a main canvas with a loading view.
 */
using iGUI;
using GolfMini;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static GolfMini.Host.SceneKit;

namespace GolfMini.Host
{
    /// <summary>
    /// The menu scenes (splash, startup, shop), the additive scenes and the game-ui prefabs, built as
    /// the plainest objects the code looks up.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            Player.RegisterScene("splash", () => mainConfiguration());
            Player.RegisterScene("startup", buildStartup);
            Player.RegisterScene("shop", buildShop);
            Player.RegisterScene("debug-ui-include", () => debugUI());
            // Registered with an empty builder, so loading training-ui creates no objects.
            Player.RegisterScene("training-ui", () => { });
            Player.RegisterScene("environment", () => new GameObject("Environment Design light", typeof(Light)));

            Resources.RegisterPrefab("game-ui/AlertPanel", alertPanel);
            Resources.RegisterPrefab("game-ui/DebugView", debugView);
            // Built with no canvas, so the prefab's root is the LoadingContainer object itself.
            Resources.RegisterPrefab("game-ui/LoadingContainer", () => loadingView(null).gameObject);
            Resources.RegisterPrefab("HUDFPS", () => new GameObject("HUDFPS", typeof(GUIText), typeof(HUDFPS)));
            Resources.RegisterPrefab("ScreenshotMachine", screenshotMachine);
            // One material per coating key, e.g. "kr" gives the asset path
            // ball-materials/ball-kr-material and a material named ball-kr-material.
            foreach (var coating in new[] { "kr", "kx", "kl", "clicker" })
                Resources.RegisterAsset("ball-materials/ball-" + coating + "-material", new Material { name = "ball-" + coating + "-material" });
        }

        /// <summary>The screenshot machine with its resolutions (the last one is larger than the stand-in display: skipped).</summary>
        private static GameObject screenshotMachine()
        {
            var machine = new GameObject("ScreenshotMachine").AddComponent<ScreenshotMachine>();
            machine.Resolutions = new[]
            {
                new GolfMini.Resolution { Width = 960, Height = 640, Name = "960x640" },
                new GolfMini.Resolution { Width = 1280, Height = 720, Name = "1280x720" },
                new GolfMini.Resolution { Width = 2048, Height = 1536, Name = "2048x1536" },
            };
            return machine.gameObject;
        }

        /// <summary>
        /// Splash, startup and shop each build their own MainConfiguration through this.
        /// </summary>
        internal static MainConfiguration mainConfiguration()
        {
            return new GameObject("MainConfiguration").AddComponent<MainConfiguration>();
        }

        /// <summary>The screen-space canvas tagged "main canvas" (alerts and the debug view go under it).</summary>
        internal static Transform mainCanvas(Transform parent = null)
        {
            // With no parent the canvas is a root object; both scene builders below call it
            // without one.
            var canvas = Ui("Canvas", parent, typeof(Canvas), typeof(CanvasScaler));
            canvas.tag = "main canvas";
            return canvas.transform;
        }

        /// <summary>The loading view, tagged and named "LoadingContainer".</summary>
        private static LoadingView loadingView(Transform canvas)
        {
            var go = Ui("LoadingContainer", canvas);
            go.tag = "LoadingContainer";
            return AddLoadingView(go);
        }

        /// <summary>A loading view that fades out once the scene shows (2.5 s at most on slow frames), with its canvas group.</summary>
        internal static LoadingView AddLoadingView(GameObject go)
        {
            var view = go.AddComponent<LoadingView>();
            view.FadeoutAtStartup = true;
            view.DisplayReadyTimeout = 2.5f;
            // Uses the object's CanvasGroup when GetComponent finds one, otherwise adds one, so
            // the view has a group to fade.
            view.CanvasGroup = go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>();
            return Fill(view);
        }

        private static void buildStartup()
        {
            // Builds the startup scene root by root: configuration, audio source, then the canvas
            // holding StartupView and its loading view.
            mainConfiguration();
            new GameObject("OpponentFoundAudioSource", typeof(AudioSource));
            var canvas = mainCanvas();
            var startup = Ui<StartupView>("StartupView", canvas);
            startup.LoadingView = loadingView(canvas);
            startup.QuickGoldCreditsPurchaseView = Fill(Ui<QuickGoldCreditsPurchaseView>("QuickGoldCreditsPurchaseView", startup.transform));
            var unlock = Ui<CourseUnlockView>("CourseUnlockView", startup.transform);
            // Both views hold the same QuickGoldCreditsPurchaseView instance, the one filled on
            // the line above.
            unlock.QuickGoldCreditsPurchaseView = startup.QuickGoldCreditsPurchaseView;
            unlock.StartupView = startup;
            startup.CourseUnlockView = Fill(unlock);
            startup.ShopButtonBannerTransform = Banner("ShopButtonBanner", startup.transform);
            startup.LoginScreen = form("LoginScreen", startup.transform, out startup.LoginEmailField, out startup.LoginPasswordField);
            // Receives the field's out value, which the next lines don't use; the display-name
            // input is read from the return value instead.
            InputField unused;
            startup.RegisterScreen = form("RegisterScreen", startup.transform, out startup.RegisterEmailField, out startup.RegisterPasswordField);
            startup.RegisterDisplayNameField = field(startup.RegisterScreen.transform, "DisplayName", false, out unused);
            // Runs before the lines below that read startup.MainPanel and
            // startup.CourseRecordsView.
            Fill(startup);
            var shopLabel = Ui<Text>("ShopButtonLabel", Ui("ShopButton", startup.MainPanel.transform, typeof(Button)).transform);
            shopLabel.gameObject.AddComponent<LocalizedText>().LanguageKey = "SHOP";
            foreach (var name in new[] { "WRLinePanel", "LinePanel", "AlternateLinePanel" })
            {
                // Each row name is also the CourseRecordsView field it is stored in: GetField
                // needs a public instance field with exactly that name, or it returns null and
                // SetValue throws.
                var row = ScoreRow(name, startup.CourseRecordsView.transform);
                typeof(CourseRecordsView).GetField(name).SetValue(startup.CourseRecordsView, row);
            }
            // Filled only after its three row fields are set.
            Fill(startup.CourseRecordsView);
            startup.CourseRecordsView.NextCourseButton.AddComponent<Button>();
            startup.CourseRecordsView.PreviousCourseButton.AddComponent<Button>();
            // The iGUICode_startup object is pointed at the same StartupView and given its own
            // VersionLabel.
            var oldStartup = new GameObject("iGUICode_startup").AddComponent<iGUICode_startup>();
            oldStartup.StartupView = startup;
            oldStartup.VersionLabel = new GameObject("VersionLabel").AddComponent<iGUILabel>();
            // The startup scene also carries the iGUI debug screen.
            debugUI();
        }

        /// <summary>A ValidatedForm with a required e-mail field and a required password field.</summary>
        private static GameObject form(string name, Transform parent, out InputField email, out InputField password)
        {
            var screen = Ui(name, parent);
            // Both fields built below are required; only the e-mail one gets the EmailAddress
            // content type.
            Fill(screen.AddComponent<ValidatedForm>());
            field(screen.transform, "Email", true, out email);
            field(screen.transform, "Password", false, out password);
            return screen;
        }

        /// <summary>
        /// Builds "&lt;name&gt;Field" holding a label whose text is the name and an "Input" child;
        /// e.g. name "Email" with isEmail true gives EmailField with an EmailAddress input. The
        /// same InputField goes to the out parameter and the return value.
        /// </summary>
        private static InputField field(Transform form, string name, bool isEmail, out InputField input)
        {
            var info = Ui<UIFieldInfo>(name + "Field", form);
            info.Required = true;
            info.Label = Ui<Text>("Label", info.transform);
            info.Label.text = name;
            input = info.InputField = Ui<InputField>("Input", info.transform);
            if (isEmail) input.contentType = InputField.ContentType.EmailAddress;
            return input;
        }

        /// <summary>
        /// Builds the shop scene: configuration, canvas, ShopView with its loading view and one
        /// banner each for balls, bags and credit packs.
        /// </summary>
        private static void buildShop()
        {
            mainConfiguration();
            var canvas = mainCanvas();
            var shop = Ui<ShopView>("ShopView", canvas);
            shop.LoadingView = loadingView(canvas);
            shop.BallsBannerTransform = Banner("BallsBanner", shop.transform);
            shop.BagsBannerTransform = Banner("BagsBanner", shop.transform);
            shop.CreditPacksBannerTransform = Banner("CreditPacksBanner", shop.transform);
            Fill(shop);
        }

        /// <summary>The old iGUI debug screen: the named objects iGUICode_debugui looks up in Awake.</summary>
        private static void debugUI()
        {
            // DbgButton sits directly under the root; the other named objects sit under
            // DebugScreen.
            var root = new GameObject("debugui").AddComponent<iGUIRoot>();
            var screen = Ui<iGUIContainer>("DebugScreen", root.transform);
            Ui<iGUIButton>("DbgButton", root.transform);
            Ui<iGUILabel>("LogLabel", screen.transform);
            Ui<iGUIImage>("DebugContainerBackgroundImage", screen.transform);
            Ui<IGUIScrollViewModded>("LogsScrollView", screen.transform);
            Ui<IGUIScrollViewModded>("DevMenu", screen.transform);
            Ui<iGUIButton>("CloseButton", screen.transform);
            Ui<iGUIButton>("SendToSamButton", screen.transform);
            // Added last, once every object it looks up already exists.
            root.gameObject.AddComponent<iGUICode_debugui>();
        }

        private static GameObject alertPanel()
        {
            // Null parent: the prefab root is the AlertPanel itself, with the message at
            // MessageBlock/MessageFrame/Message.
            var alert = Ui<AlertBehaviour>("AlertPanel", null);
            var block = Ui("MessageBlock", alert.transform);
            alert.Message = Ui<Text>("Message", Ui("MessageFrame", block.transform).transform);
            alert.TapAnywhere = Ui("TapAnywhere", alert.transform, typeof(Text));
            return Fill(alert).gameObject;
        }

        private static GameObject debugView()
        {
            var view = Ui<DebugView>("DebugView", null);
            view.GraphView = Ui("GraphView", view.transform);
            // The GraphView child's own component is filled before the DebugView that holds it.
            Fill(view.GraphView.AddComponent<GraphView>());
            return Fill(view).gameObject;
        }
    }
}

/*
 * Bootstraps a Unity golf game: a single persistent component sets up the services, model and
 * static content when the first scene loads, then wires the views of each scene loaded after it.
 * Awake keeps the first instance alive across scene loads and runs initApplication once. Each
 * later copy of the component hands its scene to the kept instance's initScene and destroys
 * itself. initApplication must run its steps in a fixed order: logging, security keys, default
 * language, preferences, static courses and balls, network services and controllers. initScene
 * then picks the startup, shop or level wiring by scene name, and if wiring fails it falls back to
 * the startup scene with a retry limit. Preference change handlers, a one-time store and push
 * setup in Start, and the framerate and GUI scale adjustments hang off these two paths.
 */
using Talletra;
using Talletra.Flows;
using Talletra.Logging;
using Talletra.PubSub;
using Talletra.UI.IGUI;
using CodeStage.AntiCheat.ObscuredTypes;
using GolfMini;
using GolfMini.Model;
using iGUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Soomla.Store;

/// <summary>
/// The component is placed in every scene, but only the first copy that wakes lives on. All shared
/// services sit in instance fields of that kept copy, and later copies only reach them through
/// _existingInstance.
/// </summary>
public class MainConfiguration : MonoBehaviour
{
	/// <summary>
	/// Bundle version read at startup, with a space and DevVersion appended on dev builds that set
	/// one. It is static so it can be read without the instance.
	/// </summary>
	private static string _currentVersionString;

	/// <summary>
	/// Neither this flag nor the one below is an instance field; _externalModulesInitialized makes
	/// Start's store and push setup run once per process, even though Start runs on every copy.
	/// </summary>
	private static bool _unityAnalyticsInitialized;

	private static bool _externalModulesInitialized;

	/// <summary>
	/// Set by the first Awake and never cleared here, so it points at the kept copy for the whole
	/// process.
	/// </summary>
	private static MainConfiguration _existingInstance = null;

	public static MainConfiguration Instance { get { return _existingInstance; } }

	public static string CurrentVersionString { get { return _currentVersionString; } }

	/// <summary>
	/// Reads the kept copy's inspector flag, so it throws a NullReferenceException if no instance
	/// has woken yet.
	/// </summary>
	public static bool IsDevBuildStatic { get { return _existingInstance.IsDevBuild; } }

	/// <summary>
	/// Shared game state handed to nearly every controller and view. It is created once in
	/// initApplication and filled there with an account, online parameters, courses and default
	/// balls.
	/// </summary>
	private GolfMini.Model.RootModel _rootModel;

	/// <summary>
	/// True when the screen reports more than 220 dpi at startup; passed on to LevelConfiguration
	/// for level scenes.
	/// </summary>
	private bool _isHighDpiDevice;

	/// <summary>
	/// Created in initApplication after the API and account controller. Scene wiring, error
	/// fallback and all gameplay controllers share this one switcher.
	/// </summary>
	private SceneSwitcher _sceneSwitcher;

	private Talletra.UnityPlatform _platform;

	public Talletra.IPlatform Platform { get { return _platform; } }

	private APIAccessor _apiAccessor;

	private Talletra.Logging.ILogger _log;

	private DebugModeTouchInvoker _debugModeTouchInvoker;

	private AccountController _accountController;

	private PersistentPushReceiver _persistentPushReceiver;

	private NewsController _newsController;

	private ShopController _shopController;

	private DownloadedContentManager _downloadedContentManager;

	private EveryplayHelper _everyplayHelper;

	/// <summary>
	/// Inspector flags read only on the kept instance (through initApplication, initLogging and
	/// initLevel). IsAdditiveScene is the exception: it is read on the new copy in Awake.
	/// </summary>
	public bool UseUnityRemote;

	public bool IsAdditiveScene;

	public bool LogToUnityConsole;

	public bool IsDevBuild;

	public bool DefaultToDevServer;

	/// <summary>
	/// At most one receiver waits for the socket to open to send a locale; it is cleared and
	/// replaced whenever the language changes again before the socket opens.
	/// </summary>
	private GolfMini.APISocket.APISocketMessageReceiver _sendLocaleSocketReceiver;

	/// <summary>
	/// Chooses what the "ui-design" scene starts directly in initApplication. Any other value
	/// throws there.
	/// </summary>
	public enum EDebugMode
	{
		Tutorial,
		Training,
		Solo18Holes
	}

	public EDebugMode DebugMode = EDebugMode.Training;

	public string DevVersion = "";

	/// <summary>
	/// ObscuredPrefs key under which the store manifest's production language list is saved, and
	/// from which setupDefaultLanguage reads it back on the next launch.
	/// </summary>
	private string _prodLanguagesPrefKey = "ProductionLanguages";

	/// <summary>
	/// Built-in language codes allowed in production builds; replaced wholesale by a list saved
	/// under _prodLanguagesPrefKey when one exists.
	/// </summary>
	private List<string> _productionLanguages = new List<string>() { "EN", "FR", "DE", "NL", "JA" };

	public MainConfiguration()
	{
	}

	/// <summary>
	/// Runs on every copy of the component as each scene loads. The first copy becomes the kept
	/// instance and initialises the application; a later copy passes its scene to the kept instance
	/// and removes its own GameObject.
	/// </summary>
	public void Awake()
	{
		if (_existingInstance != null)
		{
			// IsAdditiveScene is this new copy's flag, so an additive scene can carry the
			// component without triggering a second round of scene wiring on the kept instance.
			if (!IsAdditiveScene)
			{
				// A null invoker makes initScene build one from the dispatcher of the newly loaded
				// scene. A fresh TutorialController is passed because the startup screen needs one
				// and this path has none kept.
				_existingInstance.initScene(null, new TutorialController(_existingInstance._rootModel, _existingInstance._sceneSwitcher));
			}

			UnityEngine.Object.Destroy(base.gameObject);
		} 
		else
		{
			_existingInstance = this;

			// Keeps this component alive across level loads, so its fields stay the single home of
			// the shared services.
			DontDestroyOnLoad(this);

			this.initApplication();
		}
	}

	public void Start()
	{
		// Runs only the first time a Start happens while the splash scene is loaded. If the game
		// is started from another scene, the store and push controller are not set up here.
		if (!_externalModulesInitialized && Application.loadedLevelName == "splash")
		{
			// A fresh Preferences object is built; this relies on setupDefaultLanguage having
			// already run in Awake, otherwise buildPreferences throws.
			Preferences preferences = this.buildPreferences();

			FeatureSwitches switches = preferences.FeatureSwitches;

			if (_platform.IsAndroid || _platform.IsIOS)
			{
				if (switches.Shop.Value)
				{
					// The in-app store library is initialised only on Android or iOS and only when
					// the Shop feature switch is on; on other platforms the switch has no effect
					// here.
					SoomlaStore.Initialize(new GolfMini.SoomlaStoreAssets());
				}
			}
            
            _externalModulesInitialized = true;

            // The push controller is created after the API socket exists (from initApplication)
            // and uses the endpoint chosen in preferences.
            _pushNotifiationsController = new PushNotificationsController(_apiAccessor.Socket, preferences.Netcode.ServerEndpoint.Value, _rootModel);
		}
	}

	/// <summary>
	/// Caps iOS at 60 frames per second; other platforms keep their default. Called from the
	/// startup branch of initScene and from initLevel.
	/// </summary>
	private void fixFramerate()
	{
		if (_platform.IsIOS)
		{
			Application.targetFrameRate = 60;
		}
	}

	/// <summary>
	/// Wires the currently loaded scene to the shared services, choosing by scene name: "startup"
	/// builds the main menu views, "shop" the store views, and any other name is treated as a
	/// level. Any exception is logged, reported and answered by loading "startup" again, at most
	/// twice in a row while startup itself is the scene failing. On success it resets that counter.
	/// The tutorial controller is used only by the startup branch, and may be null elsewhere.
	/// </summary>
	private void initScene(Talletra.DelayedMethodInvoker delayedMethodInvoker, TutorialController tutorialController)
	{
		try
		{
			_log.Info("Scene {0} was loaded", new object[]
			{
				Application.loadedLevelName
			});

			MonoBehaviourEventDispatcher mbed = TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>();

			if (delayedMethodInvoker == null)
			{
				delayedMethodInvoker = new DelayedMethodInvoker(mbed);
			}

			// Registers change handlers on a new Preferences object for this scene. The handlers
			// apply quality, language and logging changes as soon as a setting changes.
			Preferences preferences = this.initScenePreferences();

			// Pointer input for this scene, built from the platform and the scene's dispatcher;
			// only the level path and the new debug view use it.
			MultiplatformPointingDevice pointingDevice = new MultiplatformPointingDevice(_platform, mbed, new TouchDeltaProcessor());

			ApplicationController applicationController = new ApplicationController(_apiAccessor);

			// Kept as delegates so each branch can choose when the debug views are attached: at
			// once for startup and shop, one second later for levels. The old debug UI is set up
			// only if the scene contains one.
			Action setupOldDebugView = delegate
			{
				iGUICode_debugui iGUICodeDebugUI = GameObjectHelpers.GetScriptInScene<iGUICode_debugui>();

				if (iGUICodeDebugUI != null)
				{
					iGUICodeDebugUI.Init(this._accountController, this._apiAccessor, this._rootModel, preferences, this._downloadedContentManager, this._shopController);
				}
			};

			// Needs a screen-space canvas in the scene. If there is none, baseCanvas is null, the
			// next line throws, and the exception is handled by the outer catch when called inside
			// the try.
			Action setupNewDebugView = delegate
			{
				Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();

				// Takes the first canvas rendering in ScreenSpaceCamera or ScreenSpaceOverlay
				// mode; world-space canvases are skipped, and the order among several matches is
				// whatever FindObjectsOfType returns.
				Canvas baseCanvas = canvases.ToList().Find((Canvas x) =>
					x.renderMode == RenderMode.ScreenSpaceCamera ||
					x.renderMode == RenderMode.ScreenSpaceOverlay);

				DebugView debugView = UIExtensions.AddChildUIPrefab(baseCanvas.gameObject, "game-ui/DebugView").GetComponent<DebugView>();

				debugView.Init(this._rootModel);

				this._debugModeTouchInvoker = new DebugModeTouchInvoker(pointingDevice, this._rootModel, mbed, debugView, preferences);
			};

			// Built fresh for each scene, then shared by all of that scene's views that handle the
			// back button.
			BackButtonManager backButtonManager = new BackButtonManager(mbed, _platform);

			if (Application.loadedLevelName == "startup")
			{
				// Sets the physics fixed step to half a second while this menu scene is shown.
				Time.fixedDeltaTime = 0.5f;

				CourseRecordsController courseRecordsController = new CourseRecordsController(_apiAccessor);

				HotseatController hotseatController = new HotseatController(this._rootModel, this._sceneSwitcher);

				iGUICode_startup iGUICodeStartup = GameObjectHelpers.GetScriptInScene<iGUICode_startup>();
				
				// The startup iGUI script gets its collaborators by property assignment before
				// Init is called, so these four assignments must stay ahead of Init.
				iGUICodeStartup.HotseatController = hotseatController;

				iGUICodeStartup.RootModel = this._rootModel;

				iGUICodeStartup.Platform = this._platform;

				iGUICodeStartup.Anim = new UIAnim(delayedMethodInvoker, mbed);

				// A FlowBuilder with no parent, shared by the iGUI startup code and the quick
				// purchase product view below.
				FlowBuilder iGUIFlowBuilder = new FlowBuilder(null);

				iGUICodeStartup.Init(iGUIFlowBuilder, this._accountController);

				// Passes a null view as the last argument, unlike the shop branch, which passes
				// its ShopView.
				ShopPuchaseNotifications shopPuchaseNotifications = new ShopPuchaseNotifications(this._shopController, this._rootModel, this._apiAccessor.Socket, preferences.FeatureSwitches, _sceneSwitcher, null);

				StartupView startupView = GameObjectHelpers.GetScriptInScene<StartupView>();

				// Hands the main menu every game mode controller plus the shared services. Its
				// sub-views are initialised after this call, through properties of startupView.
				startupView.Init(
					new TrainingController(this._rootModel, this._sceneSwitcher),
					hotseatController,
					new EighteenHolesChallengeController(
						this._rootModel,
						this._sceneSwitcher,
						this._apiAccessor,
						new CourseRecordsController(_apiAccessor), null),
					tutorialController,
					iGUICodeStartup,
					new LadderMatchController(this._apiAccessor, this._sceneSwitcher, this._rootModel),
					this._rootModel,
					applicationController,
					this._apiAccessor,
					this._platform,
					this._accountController,
					delayedMethodInvoker,
					iGUIFlowBuilder,
					this._persistentPushReceiver,
					this._sceneSwitcher,
					this._shopController,
					shopPuchaseNotifications,
					this._downloadedContentManager,
					preferences,
					backButtonManager);
				
				startupView.LadderScoresView.Init(new LadderRankingsController(this._apiAccessor), this._rootModel, this._shopController, delayedMethodInvoker);

				startupView.CourseRecordsView.Init(this._rootModel, courseRecordsController, delayedMethodInvoker);

				startupView.NewsButtonView.Init(this._rootModel, this._newsController, preferences.FeatureSwitches);
				startupView.NewsView.Init(this._rootModel, this._newsController, delayedMethodInvoker);

				startupView.ChooseNicknameView.Init(this._rootModel, this._accountController);

				startupView.CourseUnlockView.Init(this._shopController, backButtonManager);

				startupView.QuickGoldCreditsPurchaseView.Init(
					this._shopController,
					this._rootModel,
					shopPuchaseNotifications,
					_sceneSwitcher);

				startupView.QuickGoldCreditsPurchaseView.QuickGoldCreditsProductsView.Init(
					new BallTextureApplier(),
					iGUIFlowBuilder,
					this._downloadedContentManager,
					this._rootModel,
					this._shopController,
					backButtonManager,
					delayedMethodInvoker);

				// Both debug views are attached right away in the startup scene, after all menu
				// views are initialised.
				setupOldDebugView();

				setupNewDebugView();

				fixFramerate();

				// Moving the loading container to the last sibling draws it above the other UI of
				// its parent. The switcher is then told to use this scene's loading view for the
				// next switch. A scene without the "LoadingContainer" tag makes this throw into
				// the catch.
				var loadingContainer = GameObject.FindWithTag("LoadingContainer");

				loadingContainer.transform.SetAsLastSibling();

				_sceneSwitcher.SetCurrentLoadingView(loadingContainer.GetComponent<LoadingView>());

				// Set by the catch block when an earlier scene failed and startup was loaded as a
				// fallback. The alert is shown once, after startup has wired up without error, and
				// the flag is then cleared.
				if (_returnedToLoadingStartupBecauseInitSceneError)
				{
					Alert.Info(Translation.Get("SORRY_TITLE"), Translation.Get("ERROR_LOADING_SCENE"));
					_returnedToLoadingStartupBecauseInitSceneError = false;
				}
			}
			else if (Application.loadedLevelName == "shop")
			{
				// The shop has its own parentless FlowBuilder for its product view.
				FlowBuilder iGUIFlowBuilder = new FlowBuilder(null);

				// Same half-second physics step as the startup menu.
				Time.fixedDeltaTime = 0.5f;

				ShopView shopView = GameObjectHelpers.GetScriptInScene<ShopView>();

				// The purchase notifications here receive the ShopView itself as their last
				// argument, where the startup branch passes null.
				shopView.Init(
					this._sceneSwitcher,
					this._shopController,
					this._rootModel,
					this._downloadedContentManager,
					this._accountController,
					new ShopPuchaseNotifications(
						this._shopController,
						this._rootModel,
						this._apiAccessor.Socket,
						preferences.FeatureSwitches,
						_sceneSwitcher,
						shopView),
						backButtonManager);

				shopView.ProductsView.Init(
					new BallTextureApplier(),
					iGUIFlowBuilder,
					this._downloadedContentManager,
					this._rootModel,
					this._shopController,
					backButtonManager,
					delayedMethodInvoker);

				var loadingContainer = GameObject.FindWithTag("LoadingContainer");

				loadingContainer.transform.SetAsLastSibling();

				_sceneSwitcher.SetCurrentLoadingView(loadingContainer.GetComponent<LoadingView>());

				setupNewDebugView();
			}
			else
			{
				// In level scenes the debug views are attached one second later, from inside the
				// delayed call, so an exception there is not caught by this method's catch.
				delayedMethodInvoker.InvokeLater(() =>
				{
					setupOldDebugView();

					setupNewDebugView();
				}, 1f);

				// Level wiring is handed to initLevel with this scene's invoker, preferences,
				// pointer and back button manager.
				this.initLevel(
					delayedMethodInvoker,
					preferences,
					pointingDevice,
					backButtonManager);
			}
			
			// Schedules the iGUI scale check for every scene type once wiring has succeeded.
			this.initIGUIScale(delayedMethodInvoker);

			// A successful load of any scene resets the count, so only failures of startup with no
			// success between them count towards the retry limit.
			_recursiveStartupLoadErrorCount = 0;
		} 
		catch (Exception ex)
		{
			_log.Info("An exception occured while initializing scene \"{0}\"", Application.loadedLevelName);
			
			// Only a failure while startup itself is loading raises the count. For example: a
			// level fails (count 0, reload startup), startup fails (count 1, reload again),
			// startup fails again (count 2, stop reloading).
			if (Application.loadedLevelName == "startup")
			{
				_recursiveStartupLoadErrorCount++;
			}

			// Below two, the error is reported with a "mitigated" label and the user is sent back
			// to startup, where the flag set below makes an alert appear.
			if (_recursiveStartupLoadErrorCount < 2)
			{
				_log.Info("will alert user and load startup scene so that the user doesn't stay stuck");
				
				Bugsnag.Notify(ex, "mitigated");

				_sceneSwitcher.Switch("startup");

				_returnedToLoadingStartupBecauseInitSceneError = true;
			}
			else
			{
				// At the limit the error is reported without the label and no scene is switched,
				// so the current scene stays as it is.
				_log.Info("it's the second time and error occured while loading startup, we won't load it again to avoid looping here...");

				Bugsnag.Notify(ex);
			}
		}
	}

	/// <summary>
	/// Builds preferences with the same defaults as buildPreferences, then subscribes handlers so
	/// later setting changes apply right away: graphics quality, UI language (also sent to the
	/// server), and three logging switches.
	/// </summary>
	private Preferences initScenePreferences()
	{
		Preferences preferences = this.buildPreferences();

		preferences.Graphics.QualityLevel.OnChange(delegate (int level)
		{
			// The second argument to Unity's SetQualityLevel also applies the expensive changes,
			// such as anti-aliasing.
			QualitySettings.SetQualityLevel(level, true);
		});

		preferences.UI.CurrentLanguage.OnChange(delegate (string locale)
		{
			// The language switch happens locally first; the server message and the translation
			// refresh follow, whether or not the socket is open.
			Language.SwitchLanguage(locale);

			Action sendLocale = () =>
			{
				// The locale is captured by the closure, so a send that waits for the socket still
				// sends the value of this change.
				_apiAccessor.Socket.Send("client locale", locale);
			};

			if (_apiAccessor.Socket.IsOpen)
			{
				_log.Info("socket is open, will send locale now");

				sendLocale();
			} 
			else
			{
				_log.Info("waiting for socket to open before sending locale");

				// A persistent receiver is used so the open event is still caught if the socket
				// opens later. One still waiting from an earlier change would send an older
				// locale: it is cleared.
				if (_sendLocaleSocketReceiver != null)
				{
					_sendLocaleSocketReceiver.Clear();
				}
				// A new persistent receiver replaces any earlier one that was cleared above, so
				// only the latest language change waits for the socket.
				_sendLocaleSocketReceiver = _apiAccessor.Socket.PersistentReceiver();

				_sendLocaleSocketReceiver.OnOpen(() =>
				{
					_log.Info("socket is now open, will send locale now");

					sendLocale();

					// After sending, the receiver clears itself and the field is reset, so a later
					// language change starts from a clean state.
					_sendLocaleSocketReceiver.Clear();
					_sendLocaleSocketReceiver = null;
				});
			}

			// Runs right after the local switch, even if the server message is still waiting for
			// the socket.
			Translation.OnTranslationsUpdated.Invoke();
		}, true);

		preferences.Logging.InMemoryLogRepo.OnChange(delegate (bool enabled)
		{
			// The same persistent in-memory repository that initLogging may add is fetched here,
			// so toggling the setting adds or removes that one shared instance.
			InMemoryTextLogRepo memRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>();

			if (enabled)
			{
				Talletra.Logging.Logger.Config.AddRepository(memRepo);
			} 
			else
			{
				Talletra.Logging.Logger.Config.RemoveRepository(memRepo);
			}
		});

		preferences.Logging.FlowLogSections.OnChange(delegate (bool enabled)
		{
			// This flag and the next write to the root flow context, so they affect every flow
			// built from it, not just this scene.
			Talletra.Flows.FlowBuilder.RootContext.Config.FlowLogSections.Enabled = enabled;
		});

		preferences.Logging.FlowTriggersLog.OnChange(delegate (bool enabled)
		{
			Talletra.Flows.FlowBuilder.RootContext.Config.FlowTriggersLog.Enabled = enabled;
		});
		
		return preferences;
	}

	/// <summary>
	/// Creates a Preferences object and sets platform-specific defaults. Values the user has
	/// already stored are read later through Value, not overwritten here. It throws unless
	/// setupDefaultLanguage has run first, because the default UI language comes from it. Shop and
	/// News default to off only on WP8.
	/// </summary>
	private Preferences buildPreferences()
	{
		Preferences preferences = new Preferences(_platform);

		if (_platform.IsWP8)
		{
			preferences.FeatureSwitches.Shop.DefaultValue = false;
			preferences.FeatureSwitches.News.DefaultValue = false;
		}
		else
		{
			preferences.FeatureSwitches.Shop.DefaultValue = true;
			preferences.FeatureSwitches.News.DefaultValue = true;
		}
		
		if (!_platform.IsAndroid)
		{
			// Every platform except Android gets a teeing-off placement speed default of 0.9;
			// Android keeps the class's own default.
			preferences.GamePlay.TeeingOffPlacementSpeed.DefaultValue = 0.9f;
		}

		if (DefaultToDevServer)
		{
			// Only the default changes, so a server endpoint the user has picked still takes
			// precedence when read through Value.
			preferences.Netcode.ServerEndpoint.DefaultValue = EServerEndpoint.Dev;
		}

		if (string.IsNullOrEmpty(_defaultLanguage))
		{
			throw new Exception("initLanguage() must be called before buildPreferences()");
		}

		preferences.UI.CurrentLanguage.DefaultValue = _defaultLanguage;
		
		return preferences;
	}

	/// <summary>
	/// Runs once, from the first Awake. The order matters: logging sets _log, which the later steps
	/// use. Security must come before the default language, which reads obscured prefs, and the
	/// language must come before buildPreferences. The API exists before the controllers that take
	/// it or its socket. At the end it starts the content that fits the scene the game was launched
	/// in.
	/// </summary>
	private void initApplication()
	{
		this._platform = new Talletra.UnityPlatform();

		this._rootModel = new RootModel();

		this._rootModel.Account = new GolfMini.Model.Account();

		// Online parameters start with the half-price promotion turned off.
		this._rootModel.OnlineParams = new OnlineParams()
		{
			HalfPricePromotionEnabled = false
		};

		_currentVersionString = new TrackedBundleVersion().current.version;
		
		// Returns the error-reporting log repository, which gets the API once it exists further
		// down.
		ErrorRepoterLogRepo errRepo = this.initLogging();
		
		// -1 is Unity's SleepTimeout.NeverSleep, keeping the screen from dimming while the game
		// runs.
		Screen.sleepTimeout = -1;

		if (IsDevBuild && !string.IsNullOrEmpty(DevVersion))
		{
			_currentVersionString += " " + DevVersion;
		}
		
		// Constructed only for its side effects; the object is not kept.
		new PerformanceConfiguration(_platform);
		
		_log.Info("Initializing security...");
		
		this.initSecurity();

		_log.Info("Seting up default language...");

		this.setupDefaultLanguage();
		
		_log.Info("Building preferences...");

		// These preferences are used for the analytics event, the server endpoint and controller
		// setup. They carry no change handlers, unlike the ones from initScenePreferences.
		Preferences preferences = this.buildPreferences();

		MonoBehaviourEventDispatcher instanceEventDispatcher = TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>();
		MonoBehaviourEventDispatcher persistentEventDispatcher = TalletraContainer.GetPersistentScriptInstance<MonoBehaviourEventDispatcher>();

		// The Bugsnag tabs set here attach device details to later error reports sent through
		// Bugsnag.Notify.
		using (var deviceInfoSection = _log.Section("Device info"))
		{
			_log.Info("Golf Mini Version: {0}", _currentVersionString);
			_log.Info("Device model: {0}", SystemInfo.deviceModel);
			_log.Info("Operating system: {0}", SystemInfo.operatingSystem);
			_log.Info("Processor count: {0}", SystemInfo.processorCount);
			_log.Info("Processor type: {0}", SystemInfo.processorType);
			_log.Info("System memory size: {0}", SystemInfo.systemMemorySize);
			_log.Info("Graphics device name: {0}", SystemInfo.graphicsDeviceName);
			_log.Info("Graphics device vendor: {0}", SystemInfo.graphicsDeviceVendor);
			_log.Info("VRAM: {0}", SystemInfo.graphicsMemorySize);
			_log.Info("Fillrate: {0}", SystemInfo.graphicsPixelFillrate);
			_log.Info("Shader level: {0}", SystemInfo.graphicsShaderLevel);
			_log.Info("Max texture size: {0}", SystemInfo.maxTextureSize);
			_log.Info("Npot support: {0}", SystemInfo.npotSupport);
			_log.Info("Supports shadows: {0}", SystemInfo.supportsShadows);
			_log.Info("Screen resolution: {0}x{1}", new object[]
			{
			Screen.currentResolution.width,
			Screen.currentResolution.height
			});
			_log.Info("Window resolution: {0}x{1}", Screen.width, Screen.height);
			_log.Info("Screen dpi: {0}", Screen.dpi);
			_log.Info("Screen orientation: {0}", Screen.orientation);
			_log.Info("System language: {0}", Application.systemLanguage);

			Bugsnag.AddToTab("device", "vram", SystemInfo.graphicsMemorySize.ToString());
			Bugsnag.AddToTab("device", "ram", SystemInfo.systemMemorySize.ToString());
			Bugsnag.AddToTab("device", "processorCount", SystemInfo.processorCount.ToString());

			Bugsnag.AddToTab("device", "gpuName", SystemInfo.graphicsDeviceName.ToString());
			Bugsnag.AddToTab("device", "gpuVendor", SystemInfo.graphicsDeviceVendor.ToString());
			Bugsnag.AddToTab("device", "shaderLevel", SystemInfo.graphicsShaderLevel.ToString());
		}
				
		if (IsDevBuild)
		{
			Bugsnag.ReleaseStage = "development";
		}
		
		// Sent once per launch, with the language actually chosen, which can differ from the
		// system language.
		Analytics.CustomEvent("GameStarted", new Dictionary<string, object>
		{
			{ "BundleVersion", _currentVersionString },
			{ "SystemLanguage", Application.systemLanguage.ToString() },
			{ "UsedLanguage", preferences.UI.CurrentLanguage.Value },
			{ "ProcessorCount", SystemInfo.processorCount },
			{ "OperatingSystem", SystemInfo.operatingSystem },
			{ "VRAM", SystemInfo.graphicsMemorySize },
			{ "SupportsShadows", SystemInfo.supportsShadows },
			{ "ScreenResolution", Screen.currentResolution.width + "x" + Screen.currentResolution.height }
		}, false);
		
		using (var applicationInitSection = _log.Section("Application Init"))
		{
			// Strictly above 220 dpi; a device reporting exactly 220 counts as normal.
			_isHighDpiDevice = Screen.dpi > 220f;

			string normalHttpEndpoint;

			string normalTcpEndpoint = "203.0.113.10:1337";

			// Picks the HTTP endpoint for the API from the stored server setting. Dev reuses the
			// TCP address above; Custom takes the user's own endpoint string. Any other value
			// throws and stops the rest of application setup.
			switch (preferences.Netcode.ServerEndpoint.Value)
			{
			case EServerEndpoint.Prod:
				normalHttpEndpoint = "api.example:443";
				break;
			case EServerEndpoint.Dev:
				normalHttpEndpoint = normalTcpEndpoint;
				break;
			case EServerEndpoint.Sam:
				normalHttpEndpoint = "dev.example:443";
				break;
			case EServerEndpoint.Custom:
				normalHttpEndpoint = preferences.Netcode.CustomEndpoint.Value;
				break;
			default:
				throw new NotImplementedException("Server endpoint type not implemented");
			}

			// Two invokers: the first is tied to this scene's dispatcher for the scene-specific
			// work below, the second to the persistent dispatcher for the API.
			var instanceDelayedMethodInvoker = new DelayedMethodInvoker(instanceEventDispatcher);

			var persistentDelayedMethodInvoker = new DelayedMethodInvoker(persistentEventDispatcher);
			
			// An empty default makes the first launch count as an upgrade too. The comparison uses
			// the plain bundle version without the dev suffix, and the stored value is updated
			// right away, so the flag is true for only one launch per version.
			var lastUsedVersion = PlayerPrefs.GetString("LastUsedVersion", string.Empty);

			var currentVersion = new TrackedBundleVersion().current.version;

			bool wasUpgraded = false;

			if (lastUsedVersion != currentVersion)
			{
				Debug.Log(String.Format("Version was upgraded from {0} to {1}", lastUsedVersion, currentVersion));

				PlayerPrefs.SetString("LastUsedVersion", currentVersion);

				wasUpgraded = true;
			}
			
			// Courses and default balls go into the root model before any controller that reads it
			// is created.
			this.initDefaultBalls();

			this.initCourses();

			this._apiAccessor = new APIAccessor(normalHttpEndpoint, persistentEventDispatcher, preferences.Netcode.WebSocket, persistentDelayedMethodInvoker, new TrackedBundleVersion().current.version);
			
			this._persistentPushReceiver = new PersistentPushReceiver(this._apiAccessor.Socket, this._rootModel);

			this._newsController = new NewsController(this._apiAccessor.Socket, this._rootModel);

			this._shopController = new ShopController(this._apiAccessor, this._rootModel, preferences, wasUpgraded);
			// Each time the store manifest updates, its production language list, if the manifest
			// has localization overrides, is saved obscured. setupDefaultLanguage uses it on the
			// next launch, so a list change takes effect only after a restart.
			this._shopController.OnStoreManifestUpdatedPersistent += () =>
			{
				if (_rootModel.StoreManifest.LocalizationOverrides != null)
				{
					ObscuredPrefs.SetString(_prodLanguagesPrefKey, JsonConvert.SerializeObject(_rootModel.StoreManifest.LocalizationOverrides.ProductionLanguages));
				}
			};

			this._downloadedContentManager = new DownloadedContentManager(
				this._shopController,
				this._rootModel,
				this._apiAccessor.Socket,
				preferences.FeatureSwitches);

			// Any unhandled API error shows the same server-unavailable alert.
			this._apiAccessor.OnUnhandledError += this._apiAccessor_OnUnhandledError;
			
			// The error log repository was created before the API existed, so it gets the API
			// here.
			if (errRepo != null)
			{
				errRepo.SetApi(this._apiAccessor);
			}

			this._accountController = new AccountController(this._apiAccessor, this._rootModel, preferences.Account);

			this._sceneSwitcher = new SceneSwitcher(preferences.Physics.EnableSpeedometerTest.Value);

			this._everyplayHelper = new EveryplayHelper(_rootModel, _sceneSwitcher, _apiAccessor.Socket);
			
			// Used only by the splash and startup branches below.
			TutorialController tutorialController = new TutorialController(_rootModel, _sceneSwitcher);

			if (Application.loadedLevelName == "splash")
			{
				// The splash scene waits 0.1 s, then resumes or starts an unfinished tutorial, or
				// loads "startup" when the tutorial call returns false. Loading startup brings a
				// new copy whose Awake calls initScene on this instance.
				instanceDelayedMethodInvoker.InvokeLater(delegate
				{
					if (!tutorialController.ResumeOrStartTutorialIfNotCompletedYet())
					{
						Application.LoadLevel("startup");
					}
				}, 0.1f);
			} 
			else if (Application.loadedLevelName == "startup")
			{
				this.initScene(instanceDelayedMethodInvoker, tutorialController);
			}
			else if (Application.loadedLevelName == "shop")
			{
				this.initScene(instanceDelayedMethodInvoker, null);
			}
			else if (Application.loadedLevelName == "ui-design")
			{
				switch (this.DebugMode)
				{
				case EDebugMode.Tutorial:
					new TutorialController(this._rootModel, this._sceneSwitcher).StartTutorial();
					break;
				case EDebugMode.Training:
					new TrainingController(this._rootModel, this._sceneSwitcher).StartTraining(0, 0);
					break;
				case EDebugMode.Solo18Holes:
					// The debug game request waits until this scene's socket receiver reports the
					// socket open. AllCourses[0] is the course with Id 1.
					_apiAccessor.Socket.SceneReceiver().OnOpen(delegate
					{
						new EighteenHolesChallengeController(
							this._rootModel,
							this._sceneSwitcher,
							this._apiAccessor,
							new CourseRecordsController(_apiAccessor),
							null).RequestGame(this._rootModel.AllCourses[0]);
					});
					break;
				default:
					throw new NotImplementedException();
				}
			}
			else if (Application.loadedLevelName == "training-ui")
			{
				// Test scenes start a mode directly: training with two zero arguments here, an
				// 18-lane game on the first course below.
				new GolfMini.TrainingController(this._rootModel, this._sceneSwitcher).StartTraining(0, 0);
			}
			else if (Application.loadedLevelName == "level-ui")
			{
				new EighteenHolesChallengeController(
					this._rootModel,
					this._sceneSwitcher,
					this._apiAccessor,
					new CourseRecordsController(_apiAccessor),
					null).RequestGame(this._rootModel.AllCourses[0]);
			}
			else
			{
				// Any other scene is treated as a lane being played directly: training starts on
				// it and it is wired as a level through initScene.
				new TrainingController(this._rootModel, this._sceneSwitcher).StartTrainingOnCurrentScene();

				this.initScene(instanceDelayedMethodInvoker, null);
			}
		}
	}

	/// <summary>
	/// Uses a plain Preferences object, not buildPreferences, because the default language is not
	/// set yet at this point and buildPreferences would throw. Adds file, in-memory, console and
	/// error-reporting repositories according to the platform and logging settings. Always returns
	/// a new error-reporting repository.
	/// </summary>
	private ErrorRepoterLogRepo initLogging()
	{
		Preferences preferences = new Preferences(_platform);

		_log = Talletra.Logging.Logger.Current;

		// The disk log is added only in the editor and only when its setting is on; in the editor
		// the path stays relative, "log/Test.log".
		if (_platform.IsEditor && preferences.Logging.DiskLogRepo.Value)
		{
			string logFileDirectory;

			if (_platform.IsEditor)
			{
				logFileDirectory = String.Empty;
			}
			else
			{
				logFileDirectory = Application.dataPath;

				if (Application.platform == RuntimePlatform.OSXPlayer)
				{
					logFileDirectory = logFileDirectory + "/../../";
				}
				else if (Application.platform == RuntimePlatform.WindowsPlayer)
				{
					logFileDirectory = logFileDirectory + "/../";
				}
			}

			logFileDirectory = logFileDirectory + "log/Test.log";

			Talletra.Logging.Logger.Config.AddRepository(new Talletra.Logging.TextFileLogRepository(logFileDirectory, true, long.MaxValue));
		}

		// Flow logging flags are set here from stored values; later changes reach them through the
		// handlers in initScenePreferences.
		Talletra.Flows.FlowBuilder.RootContext.Config.FlowTriggersLog.Enabled = preferences.Logging.FlowTriggersLog.Value;

		Talletra.Flows.FlowBuilder.RootContext.Config.FlowLogSections.Enabled = preferences.Logging.FlowLogSections.Value;

		// Stays null when the in-memory log is off, and is passed as null to both the Unity log
		// handler and the error-reporting repository.
		InMemoryTextLogRepo memRepo = null;

		if (preferences.Logging.InMemoryLogRepo.Value)
		{
			memRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>();

			Talletra.Logging.Logger.Config.AddRepository(memRepo);
		}

		// The Unity console repository is added only when the inspector flag is on and the game
		// runs in the editor.
		if (this.LogToUnityConsole && _platform.IsEditor)
		{
			Talletra.Logging.Logger.Config.AddRepository(new UnityConsoleLogRepository());
		}

		TalletraContainer.GetPersistentScriptInstance<UnityLogHandler>().Init(memRepo);

		ErrorRepoterLogRepo errRepo = null;

		errRepo = new ErrorRepoterLogRepo(memRepo, _rootModel);

		Talletra.Logging.Logger.Config.AddRepository(errRepo);

		return errRepo;
	}

	private string _defaultLanguage;

	/// <summary>
	/// Sets _defaultLanguage and switches to it. Dev builds may use any language the app has;
	/// production builds use only the production list, which can be overridden from obscured prefs.
	/// The system language is used if its code is allowed, otherwise "EN". For example, a French
	/// device gets "FR" in production, while a language missing from the list falls back to "EN".
	/// </summary>
	private void setupDefaultLanguage()
	{
		// Obscured prefs are read below, so their crypto key from initSecurity must already be
		// set.
		if (!_securityIsInitialized)
		{
			throw new System.Exception("security has to be initialized before this");
		}

		var deviceLanguage = Application.systemLanguage;

		var deviceLanguageCode = Language.LanguageNameToCode(deviceLanguage).ToString();

		var availableLanguages = Language.GetLanguages();

		_log.Info("Initiating language... system language is {0}, it was converted to language code {1}", deviceLanguage, deviceLanguageCode);

		var availableLanguagesForBuild = new List<string>();

		// A null default means a missing key skips the override and keeps the built-in list.
		var prodLanguagesJson = ObscuredPrefs.GetString(_prodLanguagesPrefKey, null);

		if (!String.IsNullOrEmpty(prodLanguagesJson))
		{
			// Malformed JSON makes JsonConvert throw, which leaves initApplication; JSON that
			// parses to null keeps the built-in list.
			var prefsProdLanguages = JsonConvert.DeserializeObject<List<string>>(prodLanguagesJson);
			if (prefsProdLanguages != null)
			{
				_productionLanguages = prefsProdLanguages;
				_log.Info("Production languages are overidden in preferences");
			}
		}

		if (IsDevBuild)
		{
			_log.Info("This is a dev build (or we're in editor), so we'll use all available languages {0}", String.Join(", ", availableLanguages));

			availableLanguagesForBuild = availableLanguages.ToList();
		} 
		else
		{
			_log.Info("This is a production build, so we'll only use production languages {0}", String.Join(", ", _productionLanguages.ToArray()));

			// In production the list itself is used, not a copy.
			availableLanguagesForBuild = _productionLanguages;
		}

		if (availableLanguagesForBuild.Contains(deviceLanguageCode))
		{
			_log.Info("The system language ({0}) is in the available language codes, we'll set the default language to {0}", deviceLanguageCode);
			_defaultLanguage = deviceLanguageCode;
		}
		else
		{
			_log.Info("The system language isn't in the available language codes, we'll set the default language to EN");
			_defaultLanguage = "EN";
		}

		// Applied right away so translations are in the chosen language before preferences and the
		// UI are built.
		Language.SwitchLanguage(_defaultLanguage);
    }

	private PushNotificationsController _pushNotifiationsController;
	
	/// <summary>
	/// The error code argument is ignored; every unhandled API error shows the same translated
	/// alert.
	/// </summary>
	private void _apiAccessor_OnUnhandledError(int obj)
	{
		Alert.Info(Translation.Get("ALERT_TITLE_SERVER_UNAVAILABLE"), Translation.Get("ALERT_MESSAGE_SERVER_UNAVAILABLE"));
	}

	/// <summary>
	/// Derives the crypto keys for the anti-cheat obscured types and prefs. A fixed string plus two
	/// digit characters is shuffled with a System.Random seeded by a constant. With the same seed
	/// the same key comes out on each launch, so obscured values saved on one run can still be read
	/// on the next. Must run before anything reads or writes obscured prefs.
	/// </summary>
	private void initSecurity()
	{
		string systemSeed = "<crypto-key-seed>".ToLower();

		systemSeed = systemSeed + 9.ToString() + 6.ToString();

		char[] seedChars = systemSeed.ToCharArray();

		System.Random random = new System.Random(19732);

		int i = seedChars.Length;

		// Fisher–Yates shuffle from the end: each position i, from the last down to 1, swaps with
		// a random index from 0 to i.
		while (i > 1)
		{
			--i;

			int rnd = random.Next(i + 1);

			var tmp = seedChars[rnd];

			seedChars[rnd] = seedChars[i];
			seedChars[i] = tmp;
		}

		string keyString = new string(seedChars);

		// The same Random continues after the shuffle, so this byte depends on the shuffle's draws
		// too. It is 1 plus five draws of 0 to 49, so it ranges from 1 to 246 and never overflows
		// a byte.
		byte keyByte = 1;

		for (int j = 0; j < 5; ++j)
		{
			keyByte += (byte)random.Next(50);
		}
		
		ObscuredPrefs.SetNewCryptoKey(keyString);

		ObscuredBool.SetNewCryptoKey(keyByte);
		ObscuredByte.SetNewCryptoKey(keyByte);
		// The char type takes the first character of the shuffled key string instead of the
		// numeric byte.
		ObscuredChar.SetNewCryptoKey(keyString[0]);
		ObscuredDecimal.SetNewCryptoKey(keyByte);
		ObscuredDouble.SetNewCryptoKey(keyByte);
		ObscuredFloat.SetNewCryptoKey(keyByte);
		ObscuredInt.SetNewCryptoKey(keyByte);
		ObscuredLong.SetNewCryptoKey(keyByte);
		ObscuredQuaternion.SetNewCryptoKey(keyByte);
		ObscuredSByte.SetNewCryptoKey((sbyte)keyByte);
		ObscuredShort.SetNewCryptoKey(keyByte);
		ObscuredString.SetNewCryptoKey(keyString);
		ObscuredUInt.SetNewCryptoKey(keyByte);
		ObscuredULong.SetNewCryptoKey(keyByte);
		ObscuredUShort.SetNewCryptoKey(keyByte);
		ObscuredVector2.SetNewCryptoKey(keyByte);
		ObscuredVector3.SetNewCryptoKey(keyByte);

		// Checked by setupDefaultLanguage, which throws without it.
		_securityIsInitialized = true;
	}

	private bool _securityIsInitialized = false;

	/// <summary>
	/// Sets the iGUI root scale through the invoker a moment later. Windows narrower than 900 px
	/// get 0.75. Screens above 380 dpi and wider than 1350 px (900 × 1.5) get 1.5. All others keep
	/// 1. For example, 800 px wide gives 0.75, and 1440 px at 400 dpi gives 1.5; 1200 px at 400 dpi
	/// stays at 1.
	/// </summary>
	private void initIGUIScale(IDelayedMethodInvoker delayedMethodInvoker)
	{
		delayedMethodInvoker.InvokeLater(() => 
		{
			int maxSmallWindowWidth = 900;
			int maxHighDpi = 380;

			float lowResDpiScale = 0.75f;
			float highDpiScale = 1.5f;

			if (Screen.width < maxSmallWindowWidth)
			{
				iGUIRoot.setAllRootDpiScale(lowResDpiScale);
				_log.Info("Window width < {1}, setting dpi scale to {0}.", lowResDpiScale, maxSmallWindowWidth);
			}
			else if (Screen.dpi > maxHighDpi && Screen.width > maxSmallWindowWidth * highDpiScale)
			{
				iGUIRoot.setAllRootDpiScale(highDpiScale);
				_log.Info("Dpi > {1}, setting dpi scale to {0}.", highDpiScale, maxHighDpi);
			} 
			else
			{
				_log.Info("Resolution and dpi are ok, will keep gui scale of 1.");
			}
		}, 0.001f);
	}

	/// <summary>
	/// Fills the root model with four fixed courses, each with 18 lanes named by scene. Lanes that
	/// need it carry camera or swing-speed overrides. Lanes then get a back-reference to their
	/// course.
	/// </summary>
	private void initCourses()
	{
		this._rootModel.AllCourses = new List<Course>()
		{
			new Course()
			{
				Id = 1,
				TranslationKey = "COURSE_FLATLAND",
				ThumbnailPath = "course-thumbnails/flatland",
        Lanes = new List<Lane>()
        {
          new Lane()
          {
            // Scene names must match scene names in the build. Other courses reuse the same
            // translation keys and thumbnails with a course suffix on the scene name.
            SceneName = "pyramids",
            TranslationKey = "LANE_PYRAMIDS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pyramids"
          },
          new Lane()
          {
            SceneName = "lightning",
            TranslationKey = "LANE_LIGHTNING",
            Type = LaneType.Eternit,
            IsSquareTeeingOff = false,
            ThumbnailPath = "track-screenshots/Lightning"
          },
          new Lane()
          {
            SceneName = "window",
            TranslationKey = "LANE_WINDOW",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Window"
          },
          new Lane()
          {
            SceneName = "volcano",
            TranslationKey = "LANE_VOLCANO",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Volcano"
          },
          new Lane()
          {
            SceneName = "pipe",
            TranslationKey = "LANE_PIPE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pipe",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
		        SceneName = "middle hill",
            TranslationKey = "LANE_MIDDLE_HILL",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Middle hill"
          },
          new Lane()
          {
            SceneName = "labyrinthe",
            TranslationKey = "LANE_LABYRINTHE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Labyrinthe",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2f,
            FollowHeightOverride = 1.3f
        },
          new Lane()
          {
            SceneName = "double waves",
            TranslationKey = "LANE_DOUBLE_WAVES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double waves",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "double wedges",
            TranslationKey = "LANE_DOUBLE_WEDGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double wedges"
          },
          new Lane()
          {
            SceneName = "sticks",
            TranslationKey = "LANE_STICKS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Sticks"
          },
          new Lane()
          {
            SceneName = "flat loop",
            TranslationKey = "LANE_FLAT_LOOP",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Flat loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride =  1.8f
          },
          new Lane()
          {
            SceneName = "angle",
            TranslationKey = "LANE_ANGLE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Angle"
          },
          new Lane()
          {
            SceneName = "passages",
            TranslationKey = "LANE_PASSAGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Passages"
          },
          new Lane()
          {
            SceneName = "net",
            TranslationKey = "LANE_NET",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Net",
            SwingSpeedOverride = 2f,
            MaxSwingSpeedOverride = 70f
          },
          new Lane()
          {
            SceneName = "truncated cones",
            TranslationKey = "LANE_TRUNCATED_CONE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Cones"
          },
          new Lane()
          {
            SceneName = "straight",
            TranslationKey = "LANE_STRAIGHT",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Straight"
          },
          new Lane()
          {
            SceneName = "kidney",
            TranslationKey = "LANE_KIDNEY",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Kidney"
          },
          new Lane()
          {
            SceneName = "bridge",
            TranslationKey = "LANE_BRIDGE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Bridge",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          }
        }
			},
			new Course()
			{
				Id = 2,
				TranslationKey = "COURSE_FRANCE",
				ThumbnailPath = "course-thumbnails/france",
        Lanes = new List<Lane>
        {
          new Lane()
          {
            // This course has a rhombus lane in place of truncated cones; otherwise it reuses the
            // first course's lane types in a different order.
            SceneName = "pyramids france",
            TranslationKey = "LANE_PYRAMIDS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pyramids"
          },
          new Lane()
          {
            SceneName = "rhombus france",
            TranslationKey = "LANE_RHOMBUS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Rhombus"
          },
          new Lane()
          {
            SceneName = "window france",
            TranslationKey = "LANE_WINDOW",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Window"
          },
          new Lane()
          {
		        SceneName = "double wedges france",
            TranslationKey = "LANE_DOUBLE_WEDGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double wedges"
          },
          new Lane()
          {
            SceneName = "labyrinthe france",
            TranslationKey = "LANE_LABYRINTHE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Labyrinthe"
          },
          new Lane()
          {
            SceneName = "bridge france",
            TranslationKey = "LANE_BRIDGE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Bridge",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "double waves france",
            TranslationKey = "LANE_DOUBLE_WAVES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double waves",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "middle hill france",
            TranslationKey = "LANE_MIDDLE_HILL",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Middle hill"
          },
          new Lane()
          {
            SceneName = "angle france",
            TranslationKey = "LANE_ANGLE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Angle"
          },
          new Lane()
          {
            SceneName = "flat loop france",
            TranslationKey = "LANE_FLAT_LOOP",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Flat loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride =  1.8f
          },
          new Lane()
          {
            SceneName = "pipe france",
            TranslationKey = "LANE_PIPE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pipe",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "sticks france",
            TranslationKey = "LANE_STICKS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Sticks"
          },
          new Lane()
          {
            SceneName = "kidney france",
            TranslationKey = "LANE_KIDNEY",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Kidney"
          },
          new Lane()
          {
            SceneName = "straight france",
            TranslationKey = "LANE_STRAIGHT",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Straight"
          },
          new Lane()
          {
            SceneName = "net france",
            TranslationKey = "LANE_NET",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Net",
            SwingSpeedOverride = 2f,
            MaxSwingSpeedOverride = 70f
          },
          new Lane()
          {
            SceneName = "lightning france",
            TranslationKey = "LANE_LIGHTNING",
            Type = LaneType.Eternit,
            IsSquareTeeingOff = false,
            ThumbnailPath = "track-screenshots/Lightning"
          },
          new Lane()
          {
            SceneName = "volcano france",
            TranslationKey = "LANE_VOLCANO",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Volcano"
          },
          new Lane()
          {
            SceneName = "passages france",
            TranslationKey = "LANE_PASSAGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Passages"
          },
        }
			},
			new Course()
			{
				Id = 3,
				TranslationKey = "COURSE_PORTUGAL",
				ThumbnailPath = "course-thumbnails/portugal",
        Lanes = new List<Lane>
        {
          new Lane()
          {
            // Adds loop, wedge window and target hill lanes that the first course does not have.
            SceneName = "pyramids portugal",
            TranslationKey = "LANE_PYRAMIDS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pyramids"
          },
          new Lane()
          {
            SceneName = "kidney portugal",
            TranslationKey = "LANE_KIDNEY",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Kidney"
          },
          new Lane()
          {
            SceneName = "sticks portugal",
            TranslationKey = "LANE_STICKS",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Sticks"
          },
          new Lane()
          {
            SceneName = "labyrinthe portugal",
            TranslationKey = "LANE_LABYRINTHE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Labyrinthe"
          },
          new Lane()
          {
            SceneName = "angle portugal",
            TranslationKey = "LANE_ANGLE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Angle"
          },
          new Lane()
          {
            SceneName = "truncated cones portugal",
            TranslationKey = "LANE_TRUNCATED_CONE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Cones"
          },
          new Lane()
          {
            SceneName = "pipe portugal",
            TranslationKey = "LANE_PIPE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pipe",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "double wedges portugal",
            TranslationKey = "LANE_DOUBLE_WEDGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double wedges"
          },
          new Lane()
          {
            SceneName = "passages portugal",
            TranslationKey = "LANE_PASSAGES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Passages"
          },
          new Lane()
          {
            SceneName = "net portugal",
            TranslationKey = "LANE_NET",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Net",
            SwingSpeedOverride = 2f,
            MaxSwingSpeedOverride = 70f
          },
          new Lane()
          {
            SceneName = "loop portugal",
            TranslationKey = "LANE_LOOP",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "wedge window portugal",
            TranslationKey = "LANE_WEDGE_WINDOW",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Wedge window"
          },
          new Lane()
          {
            SceneName = "flat loop portugal",
            TranslationKey = "LANE_FLAT_LOOP",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Flat loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride =  1.8f
          },
          new Lane()
          {
            SceneName = "bridge portugal",
            TranslationKey = "LANE_BRIDGE",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Bridge",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
          new Lane()
          {
            SceneName = "target hill portugal",
            TranslationKey = "LANE_TARGET_HILL",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Target hill"
          },
          new Lane()
          {
            SceneName = "double waves portugal",
            TranslationKey = "LANE_DOUBLE_WAVES",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double waves",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride =  1.3f
          },
          new Lane()
          {
            SceneName = "lightning portugal",
            TranslationKey = "LANE_LIGHTNING",
            Type = LaneType.Eternit,
            IsSquareTeeingOff = false,
            ThumbnailPath = "track-screenshots/Lightning"
          },
          new Lane()
          {
            SceneName = "middle hill portugal",
            TranslationKey = "LANE_MIDDLE_HILL",
            Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Middle hill"
          }
        }
      },
			new Course()
			{
				Id = 4,
        TranslationKey = "COURSE_NETHERLANDS",
        ThumbnailPath = "course-thumbnails/netherlands",
				Lanes = new List<Lane>()
				{
					new Lane()
					{
						// Adds plateau and diablo lanes; its camera overrides match those of the
						// same lane types in the other courses.
						SceneName = "pyramids netherlands",
						TranslationKey = "LANE_PYRAMIDS",
						Type = LaneType.Eternit,
						ThumbnailPath = "track-screenshots/Pyramids"
					},
					new Lane()
					{
						SceneName = "plateau netherlands",
						TranslationKey = "LANE_PLATEAU",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Plateau"
					},
					new Lane()
					{
						SceneName = "middle hill netherlands",
						TranslationKey = "LANE_MIDDLE_HILL",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Middle hill"
					},
					new Lane()
					{
						SceneName = "bridge netherlands",
						TranslationKey = "LANE_BRIDGE",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Bridge",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
					new Lane()
					{
						SceneName = "rhombus netherlands",
						TranslationKey = "LANE_RHOMBUS",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Rhombus"
					},
					new Lane()
					{
						SceneName = "flat loop netherlands",
						TranslationKey = "LANE_FLAT_LOOP",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Flat loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.8f
          },
					new Lane()
					{
						SceneName = "angle netherlands",
						TranslationKey = "LANE_ANGLE",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Angle"
					},
					new Lane()
					{
						SceneName = "lightning netherlands",
						TranslationKey = "LANE_LIGHTNING",
						Type = LaneType.Eternit,
            IsSquareTeeingOff = false,
            ThumbnailPath = "track-screenshots/Lightning"
					},
					new Lane()
					{
						SceneName = "diablo netherlands",
						TranslationKey = "LANE_DIABLO",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Diablo"
					},
					new Lane()
					{
						SceneName = "truncated cones netherlands",
						TranslationKey = "LANE_TRUNCATED_CONE",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Cones"
					},
					new Lane()
					{
						SceneName = "pipe netherlands",
						TranslationKey = "LANE_PIPE",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Pipe",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
					new Lane()
					{
						SceneName = "kidney netherlands",
						TranslationKey = "LANE_KIDNEY",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Kidney"
					},
					new Lane()
					{
						SceneName = "loop netherlands",
						TranslationKey = "LANE_LOOP",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Loop",
            ChangeCameraHeightOverride = true,
            FollowFarThresholdOverride =  2.3f,
            FollowHeightOverride = 1.3f
          },
					new Lane()
					{
						SceneName = "passages netherlands",
						TranslationKey = "LANE_PASSAGES",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Passages"
					},
					new Lane()
					{
						SceneName = "net netherlands",
						TranslationKey = "LANE_NET",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Net",
            SwingSpeedOverride = 2f,
            MaxSwingSpeedOverride = 70f
          },
					new Lane()
					{
						SceneName = "straight netherlands",
						TranslationKey = "LANE_STRAIGHT",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Straight"
					},
					new Lane()
					{
						SceneName = "double wedges netherlands",
						TranslationKey = "LANE_DOUBLE_WEDGES",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Double wedges"
					},
					new Lane()
					{
						SceneName = "labyrinthe netherlands",
						TranslationKey = "LANE_LABYRINTHE",
						Type = LaneType.Eternit,
            ThumbnailPath = "track-screenshots/Labyrinthe"
					}
				}
			}
		};
		
		// Object initializers cannot refer to the course being built, so each lane's Course is set
		// in this second pass.
		foreach (Course course in this._rootModel.AllCourses)
		{
			foreach (Lane lane in course.Lanes)
			{
				lane.Course = course;
			}
		}
	}

	/// <summary>
	/// Defines five starter balls with their physics values, wraps each in a store product not
	/// offered for sale, and records their ids as the default balls.
	/// </summary>
	private void initDefaultBalls()
	{
    var initialBallProperties = new List<BallProperties>()
    {
      new BallProperties()
      {
        // The physics fields set the ball's feel: shore, speed, bounciness, grip and ground drag
        // thresholds. Textures load from Resources paths, including a 256-pixel variant.
        Id = 1,
        Name = "Dolphin",
        Coating = BallCoating.KL,
		ResourcesTexturePath = "ball-textures/dolphin",
		ResourcesTexture256Path = "ball-textures/256/dolphin",
		ThresholdForSpinLossOnBounce = 0f,
		SpinLossOnBounce = 0f,
		YSpinLossOnBounce = 0f,
		SpeedRestitutionAfterSpinLoss = 0f,
		Shore = .8f,
		Speed = .65f,
		Bounciness = .6f,
		BounceEnergyLoss = 0f,
		SpinDrag = 0f,
		Grip = .45f,
        GroundDragStartThreshold = 2.5f,
        MinGroundDrag = .05f,
        MaxGroundDrag = .4f,
        AngularGroundDragStartThreshold = .5f,
        MinAngularGroundDrag = .1f,
        MaxAngularGroundDrag = .9f
      },
      new BallProperties()
      {
        Id = 2,
        Name = "Slug",
        Coating = BallCoating.KR,
		ResourcesTexturePath = "ball-textures/slug",
		ResourcesTexture256Path = "ball-textures/256/slug",
		ThresholdForSpinLossOnBounce = 3f,
		SpinLossOnBounce = 1f,
		YSpinLossOnBounce = 1f,
		SpeedRestitutionAfterSpinLoss = 0f,
		Shore = .05f,
		Speed = .3f,
		Bounciness = .5f,
		BounceEnergyLoss = 0f,
		SpinDrag = 0f,
		Grip = .95f,
        GroundDragStartThreshold = .2f,
        MinGroundDrag = .3f,
        MaxGroundDrag = 1.5f,
        AngularGroundDragStartThreshold = .5f,
        MinAngularGroundDrag = .1f,
        MaxAngularGroundDrag = .9f
      },
      new BallProperties()
      {
        Id = 3,
        Name = "Snail",
        Coating = BallCoating.KL,
		ResourcesTexturePath = "ball-textures/snail",
        ResourcesTexture256Path = "ball-textures/256/snail",
		ThresholdForSpinLossOnBounce = 0f,
		SpinLossOnBounce = 0f,
		YSpinLossOnBounce = 0f,
		SpeedRestitutionAfterSpinLoss = 0f,
		Shore = .9f,
		Speed = .3f,
		Bounciness = .1f,
		BounceEnergyLoss = 0f,
		SpinDrag = 0f,
		Grip = .2f,
        GroundDragStartThreshold = .2f,
        MinGroundDrag = .3f,
        MaxGroundDrag = 1.5f,
        AngularGroundDragStartThreshold = .5f,
        MinAngularGroundDrag = .1f,
        MaxAngularGroundDrag = .9f
      },
      new BallProperties()
      {
        Id = 4,
        Name = "Kangaroo",
        Coating = BallCoating.KR,
		ResourcesTexturePath = "ball-textures/kangaroo",
		ResourcesTexture256Path = "ball-textures/256/kangaroo",
		ThresholdForSpinLossOnBounce = 3f,
		SpinLossOnBounce = 1f,
		YSpinLossOnBounce = 1f,
		SpeedRestitutionAfterSpinLoss = 0f,
		Shore = .2f,
		Speed = .7f,
		Bounciness = .9f,
		BounceEnergyLoss = 0f,
		SpinDrag = 0f,
		Grip = .95f,
        GroundDragStartThreshold = 2.5f,
        MinGroundDrag = .05f,
        MaxGroundDrag = .4f,
        AngularGroundDragStartThreshold = .5f,
        MinAngularGroundDrag = .1f,
        MaxAngularGroundDrag = .9f
      },
      new BallProperties()
      {
        Id = 5,
        Name = "Winkle",
        Coating = BallCoating.KR,
        ResourcesTexturePath = "ball-textures/winkle",
        ResourcesTexture256Path = "ball-textures/256/winkle",
        ThresholdForSpinLossOnBounce = 0f,
        SpinLossOnBounce = 0f,
        YSpinLossOnBounce = 0f,
        SpeedRestitutionAfterSpinLoss = 0f,
        Shore = 1f,
        Speed = .7f,
        Bounciness = .9f,
        BounceEnergyLoss = 0f,
        SpinDrag = 0f,
        Grip = .1f,
        GroundDragStartThreshold = 2.5f,
        MinGroundDrag = .05f,
        MaxGroundDrag = .4f,
        AngularGroundDragStartThreshold = .5f,
        MinAngularGroundDrag = .1f,
        MaxAngularGroundDrag = .9f
      }
    };

    // Initial manifest with version 0 that holds only the five starter balls, each marked
    // unavailable in the store.
    this._rootModel.StoreManifest = new StoreManifest()
    {
		  Version = 0,
		  Balls = ListExtensions.ConvertAll(initialBallProperties, (BallProperties x) => new BallProduct()
		  {
		    AvailableInStore = false,
		    BallProperties = x
		  })
    };

    // Gives the ids 1 to 5 in list order.
    this._rootModel.DefaultBalls = ListExtensions.ConvertAll(initialBallProperties, (BallProperties x) => x.Id);
	}

	/// <summary>
	/// Level scenes get the iOS frame cap, then a LevelConfiguration that receives every shared
	/// service; the object is not kept here.
	/// </summary>
	private void initLevel(Talletra.IDelayedMethodInvoker delayedMethodInvoker, Preferences preferences, IPointingDevice pointingDevice, BackButtonManager backButtonManager)
	{
		fixFramerate();
		new LevelConfiguration(
			this.UseUnityRemote, 
			this._isHighDpiDevice, 
			this._rootModel, 
			this._sceneSwitcher,
			this._platform,
			pointingDevice, 
			delayedMethodInvoker, 
			preferences, 
			this._apiAccessor,
			this._downloadedContentManager,
			this._shopController,
			backButtonManager,
			this._everyplayHelper);
	}
	
	/// <summary>
	/// Lives on the kept instance, so it counts failures across scene loads; only startup failures
	/// raise it, and any successful initScene sets it back to 0.
	/// </summary>
	private int _recursiveStartupLoadErrorCount = 0;

	/// <summary>
	/// Set when a failed scene load sends the user back to startup; read and cleared by the startup
	/// branch of initScene to show a one-time alert.
	/// </summary>
	private bool _returnedToLoadingStartupBecauseInitSceneError = false;
}

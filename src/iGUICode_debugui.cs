/*
 * Runs an in-game debug overlay whose toggle button opens a container holding either a developer
 * menu of preference controls or a scrolling view of the in-memory log. Awake finds the iGUI
 * objects by name and wires their clicks, Init supplies the models and services, and Update
 * enables the toggle button only while the root model reports that a dev code was entered. The
 * menu is built lazily on first open. Each of its controls is bound both ways to a GMPreference,
 * so edits write the preference and preference changes move the control. When the log repository
 * flags a new error or warning, the overlay opens by itself on the log view.
 */
using System;
using UnityEngine;
using iGUI;
using Talletra.Logging;
using Talletra.Flows;
using Talletra;
using Talletra.PubSub;
using Talletra.UI.IGUI;
using GolfMini;
using GolfMini.Model;
using CodeStage.AntiCheat.ObscuredTypes;

public class iGUICode_debugui : MonoBehaviour 
{
	#region IGUIVariables 
	[HideInInspector] public IGUIScrollViewModded DevMenu;
	[HideInInspector] public iGUIButton CloseButton;
	[HideInInspector] public iGUIButton SendToSamButton;
	[HideInInspector] public iGUILabel LogLabel;
	[HideInInspector] public iGUIImage DebugContainerBackgroundImage;
	[HideInInspector] public iGUIContainer DebugScreen;
	[HideInInspector] public IGUIScrollViewModded LogsScrollView;
	[HideInInspector] public iGUIButton DbgButton;
	#endregion

	private InMemoryTextLogRepo _logRepo;
	private DelayedMethodInvoker _delayedMethodInvoker;
	private Talletra.Logging.ILogger _log;
	private RootModel _rootModel;
	/// <summary>
	/// Starts true, but RefreshIsAuthorized overwrites it from the root model, and Update mirrors
	/// it onto DbgButton every frame.
	/// </summary>
	private bool _debugAuthorized = true;

	/// <summary>
	/// Running total of dev-menu row heights plus bottom margins, grown by addDevMenuElement and
	/// applied once as the menu's scroll area height.
	/// </summary>
	private float _devMenuAreaHeight;
	private int _labelsFontSize = 45;
	/// <summary>
	/// Guards initDebugScreenIfNecessary so layout and menu rows are built only once per component.
	/// </summary>
	private bool _debugScreenInitialized;

	private IPlatform _platform;
	private Preferences _preferences;
	private APIAccessor _api;
	private GameObject _hudFPS;
	private GameObject _debugScreenObject;
	/// <summary>
	/// Set per level by SetLevelDependencies; the Ball Speedometer Test button calls into it, so it
	/// must be set before that button is used.
	/// </summary>
	private BallSpeedometer _ballSpeedometer;
	private DownloadedContentManager _downloadedContentManager;
	private ShopController _shopController;

	public iGUICode_debugui()
	{

	}


	/// <summary>
	/// Stores the services used by the dev menu and the log upload, computes authorization now and
	/// again on every login event, and ties the FPS overlay to the ShowFPS preference.
	/// </summary>
	public void Init(
		AccountController accountController, 
		APIAccessor api, 
		RootModel rootModel, 
		Preferences preferences, 
		DownloadedContentManager downloadedContentManager,
		ShopController shopController)
	{
		_preferences = preferences;
		_rootModel = rootModel;
		_api = api;
		_downloadedContentManager = downloadedContentManager;
		_shopController = shopController;
	
		RefreshIsAuthorized();

		IFlowBuilder b = new FlowBuilder(GetType().Name);
		accountController.OnUserWasLoggedIn.Subscribe(RefreshIsAuthorized);

		// The trailing true runs the handler at once with the current value. The HUDFPS prefab is
		// loaded only the first time FPS display is turned on. After that the same instance is
		// only shown or hidden.
		preferences.UI.ShowFPS.OnChange(val => {
			if (val && _hudFPS == null) {
				_hudFPS = (GameObject)Instantiate(Resources.Load<GameObject>("HUDFPS"));
			}
			if (_hudFPS != null)
				_hudFPS.SetActive (val);
		}, true);

	}

	public void SetLevelDependencies(BallSpeedometer ballSpeedometer)
	{
		_ballSpeedometer = ballSpeedometer;
	}

	
	/// <summary>
	/// Authorization is false while there is no root model; otherwise it equals DevCodeEntered.
	/// Called from Init, on each login and in Start.
	/// </summary>
	public void RefreshIsAuthorized()
	{
		_debugAuthorized = false;

		if (_rootModel != null)
		{
			_debugAuthorized = _rootModel.DevCodeEntered;
		}
	} 

	/// <summary>
	/// Searches by name anywhere under the DebugScreen object, so it only works after Awake has
	/// assigned _debugScreenObject.
	/// </summary>
	private TComponent getUIComponent<TComponent>(string goName) where TComponent : Component
	{
		return _debugScreenObject.GetDescendantWithName(goName).GetComponent<TComponent>();
	}


	/// <summary>
	/// DebugScreen and DbgButton are found by global name and the other widgets under DebugScreen.
	/// The three click callbacks and the log subscription are wired here, and the overlay starts
	/// disabled.
	/// </summary>
	void Awake ()
	{
        _log = Talletra.Logging.Logger.Current;

        //Referencing all of the iGUI objects after being built.
		_debugScreenObject = GameObject.Find("DebugScreen");
		DebugScreen = _debugScreenObject.GetComponent<iGUIContainer>();
		DbgButton = GameObject.Find("DbgButton").GetComponent<iGUIButton>();
		
		LogLabel = getUIComponent<iGUILabel>("LogLabel");
		DebugContainerBackgroundImage = getUIComponent<iGUIImage>("DebugContainerBackgroundImage");
		LogsScrollView = getUIComponent<IGUIScrollViewModded>("LogsScrollView");
		CloseButton = getUIComponent<iGUIButton>("CloseButton");
		SendToSamButton = getUIComponent<iGUIButton>("SendToSamButton");
		DevMenu = getUIComponent<IGUIScrollViewModded>("DevMenu");

		// The casts assume each callback receives the button it was registered on.
		DbgButton.clickCallback = (el) => DbgButton_Click((iGUIButton)el);
		CloseButton.clickCallback = (el) => CloseButton_Click((iGUIButton)el);
		SendToSamButton.clickCallback = (el) => SendToSamButton_Click((iGUIButton)el);

		_logRepo = TalletraContainer.GetPersistentScriptInstance<InMemoryTextLogRepo>();
		_delayedMethodInvoker = new DelayedMethodInvoker(TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>());
		_platform = MainConfiguration.Instance.Platform;

		// Log changes reach the UI only while DebugScreen is enabled; see
		// onLogTextChanged_updateLogText.
		_logRepo.LogTextChanged.Subscribe(onLogTextChanged_updateLogText);

        SendToSamButton.setEnabled(false);
        DebugScreen.setEnabled(false);
        LogsScrollView.setEnabled(false);
	}

	/// <summary>
	/// Uploads the current log with the app version and a user name. The button text shows progress
	/// and outcome, and the original caption comes back five seconds after either response.
	/// </summary>
	private void SendToSamButton_Click(iGUIButton x)
	{
		var logText = _logRepo.CurrentLogText;
		// When the repository has trimmed the log, its kept first lines are placed above a
		// separator so the start of the session is still sent.
		if (_logRepo.IsLogCut) {
			logText =  "LOG WAS CUT, HERE ARE THE FIRST LINES :" + Environment.NewLine + Environment.NewLine +
			_logRepo.FirstLinesOfLog + Environment.NewLine + Environment.NewLine + "############## AND HERE IS THE LOG AFTER THE CUT ############## " +
			Environment.NewLine + Environment.NewLine + logText;
		}
		// Captured before the text becomes Sending..., so the delayed restore puts back the real
		// caption.
		var buttonTextBackup = SendToSamButton.label.text;
		System.Action putBackOriginalTextLater = () => _delayedMethodInvoker.InvokeLater(() => SendToSamButton.SetText(buttonTextBackup), 5);
		SendToSamButton.SetText("Sending...");


        string username=string.Empty;
		// A missing account and a logged-out account are both reported as Guest.
		if (_rootModel.Account != null && _rootModel.Account.IsLoggedIn)
		{
			username = _rootModel.Account.DisplayName;
		}
		else
		{
			username = "Guest";
		}
		// The first callback receives the server's boolean, and false is shown as a server error.
		// The second callback covers request failures and gets an error code.
		_api.POST<bool>("send-log-to-sam",
			new { AppVersion = MainConfiguration.CurrentVersionString, Username = username, Log = logText },
			wasSent => {
				if (wasSent)
				{
					SendToSamButton.SetText("Sent ok");
				}
				else
				{
					SendToSamButton.SetText("Server error");
				}
				putBackOriginalTextLater();
			}, 
		code => {
			SendToSamButton.SetText("Client error");
			putBackOriginalTextLater();
			// True marks the error as handled, so the API accessor does not raise OnUnhandledError.
			return true;
		});
	}

	/// <summary>
	/// Sizes are applied at once. The rows are added through the delayed invoker after 0.001 s, and
	/// the menu's area height is set once they are all in place.
	/// </summary>
	private void initDebugScreenIfNecessary()
	{
		if (!_debugScreenInitialized)
		{
            _log.Info ("Initializing debug screen");
			_debugScreenInitialized = true;

			DevMenu.WhiteScrollBarThumbs = true;
			LogsScrollView.WhiteScrollBarThumbs = true;

            DebugScreen.FillRemainingHeight();
            // Both panes leave room for the close button plus a 10-unit gap.
            LogsScrollView.FillRemainingHeight(CloseButton.rect.height + 10);
            DevMenu.FillRemainingHeight(CloseButton.rect.height + 10);
            LogLabel.AutoHeight();

            _delayedMethodInvoker.InvokeLater(() => {

                // Let's not localize anything here. Users shouldn't need to read it to play the game.

                addDevMenuElement<iGUIButton>("See in-memory logs").clickCallback += (but) => {
                    displayInMemoryLogs();
                };

                // The single asterisk in a label marks a change that needs a scene change, and a
                // double asterisk marks one that needs a restart; the legend rows at the end of
                // the menu say so.
                addDevMenuElement<iGUIButton>("Reset to default*").clickCallback += (but) => _preferences.ResetToDefault();

                addDevMenuElement<iGUIButton>("Reset tutorial state").clickCallback += (but) => {
                    PlayerPrefs.SetInt("TutorialAlreadyDone", 0);
                    PlayerPrefs.SetInt("CurrentTutorialStep", 1);
                };

                addDevMenuElement<iGUIButton>("Reset news data").clickCallback += (but) => {
                    PlayerPrefs.DeleteKey("MaxReadNewsId");
                    PlayerPrefs.DeleteKey("PersistedNews");
                };
                
                addDevMenuElement<iGUIButton>("Clear downloaded texture files**").clickCallback += (but) => _downloadedContentManager.DeleteAllDownloadedTextures();

                addDevMenuElement<iGUIButton>("Delete persisted store manifest**").clickCallback += (but) => _shopController.DeletePersistedStoreManifest();

                addDevMenuElement<iGUIButton>("Delete persisted credentials**").clickCallback += (but) => {
                    ObscuredPrefs.DeleteKey("UserCredentials");
                };

                // How the chosen option is stored depends on the preference's type; see
                // addPrefsDropdown.
                addPrefsDropdown("Language*", _preferences.UI.CurrentLanguage, Language.GetLanguages());
                addPrefsDropdown("Quality", _preferences.Graphics.QualityLevel, QualitySettings.names);
                                
                addPrefsSwitch("In-memory logs", _preferences.Logging.InMemoryLogRepo);
                addPrefsSwitch("Log to file", _preferences.Logging.DiskLogRepo);
                addPrefsSwitch("Flow triggers log", _preferences.Logging.FlowTriggersLog);
                addPrefsSwitch("Flow log sections", _preferences.Logging.FlowLogSections);

				addPrefsSwitch("Show FPS", _preferences.UI.ShowFPS);

				// No options are passed, so for an enum preference the enum names fill the list in
				// declaration order.
				addPrefsDropdown("Server Endpoint**", _preferences.Netcode.ServerEndpoint);
				addPrefsTextfield ("Custom Endpoint**", _preferences.Netcode.CustomEndpoint);
				addPrefsSwitch("Web Socket**", _preferences.Netcode.WebSocket);

				// Each slider is clamped to the given min and max, and its label shows the value
				// with two decimals unless a count is passed.
				addPrefsSlider("Swing Responsiveness", _preferences.GamePlay.SwingResponsiveness_Lerp, 3, 20);
				addPrefsSlider("Swing Speed", _preferences.GamePlay.SwingSpeed, 0.3f, 10f);
				addPrefsSlider("Max swing distance", _preferences.GamePlay.MaxSwingDistance, 0.1f, 0.6f);
				addPrefsSlider("Min swing speed", _preferences.GamePlay.MinSwingSpeed, 0, 1);
				addPrefsSlider("Max swing speed", _preferences.GamePlay.MaxSwingSpeed, 5f, 100f);


                addDevMenuElement<iGUILabel>("-------------------------");
                addDevMenuElement<iGUILabel>("Audio:").style.fontSize = 60;
                addPrefsSlider("SFX Volume*", _preferences.Audio.SFXVolume, 0.1f, 6f);


                addDevMenuElement<iGUILabel>("-------------------------");
                addDevMenuElement<iGUILabel>("Dev Ball:").style.fontSize = 60;
				addPrefsSwitch("Use Dev Ball", _preferences.GamePlay.UseDevBall);
				addPrefsSwitch("Enable Speedometer Test", _preferences.Physics.EnableSpeedometerTest);
				addDevMenuElement<iGUIButton>("Ball Speedometer Test").clickCallback += (but) => _ballSpeedometer.StartTest();
				addPrefsSlider("Spin (roll) loss on bounce", _preferences.GamePlay.SpinLossOnBounce, 0, 1);
				addPrefsSlider("Y-Spin loss on bounce", _preferences.GamePlay.YSpinLossOnBounce, 0, 1);
				addPrefsSlider("Spin loss threshold", _preferences.GamePlay.ThresholdForSpinLossOnBounce, 0, 90);
				addPrefsSlider("Speed restitution", _preferences.GamePlay.SpeedRestitutionAfterSpinLoss, 0, 1);
				addPrefsSlider("Bounciness", _preferences.GamePlay.BallBounciness, 0, 1);
				addPrefsSlider("BallBounceEnergyLoss", _preferences.GamePlay.BallBounceEnergyLoss, 0, 1);
				addPrefsSlider("Grip", _preferences.GamePlay.BallGrip, 0, 1);
				addPrefsSlider("Spin drag", _preferences.GamePlay.BallSpinDrag, 0, 200);
				addPrefsSlider("Ground drag start", _preferences.GamePlay.GroundDragStartThreshold, 0, 3);
				addPrefsSlider("Min drag", _preferences.GamePlay.MinGroundDrag, 0, 3);
				addPrefsSlider("Max drag", _preferences.GamePlay.MaxGroundDrag, 0, 5);
				addPrefsSlider("Ang. drag start", _preferences.GamePlay.AngularGroundDragStartThreshold, 0, 5);
				addPrefsSlider("Min ang. drag", _preferences.GamePlay.MinAngularGroundDrag, 0, 3);
				addPrefsSlider("Max ang. drag", _preferences.GamePlay.MaxAngularGroundDrag, 0, 5);


                addDevMenuElement<iGUILabel>("-------------------------");
				// The trailing argument sets the decimals in the label, so 2 shows a value of 1.5
				// as Teeing off placement speed (1.50).
				addPrefsSlider("Teeing off placement speed", _preferences.GamePlay.TeeingOffPlacementSpeed, 0.01f, 3.0f, 2);

                // Five decimals keep a step such as 0.0002 visible as 0.00020, where the default
                // two would show 0.00.
                addPrefsSlider("Phy. Step", _preferences.Physics.PhysicsTimeStep, 0.00001f, 0.005f, 5);


                addDevMenuElement<iGUILabel>("-------------------------");
                addDevMenuElement<iGUILabel>("Camera:").style.fontSize = 60;
                
                addPrefsSlider("Distance", _preferences.Graphics.CameraDistance, 0.05f, 3, 3);
                
                addPrefsSlider("Height", _preferences.Graphics.CameraHeight, 0.01f, 3.00f, 3);
                addPrefsSlider("LookUp", _preferences.Graphics.LookUp, 0, 120, 1);
                addPrefsSlider("FOV", _preferences.Graphics.CameraFOV, 1.00f, 180, 1);
                




                addDevMenuElement<iGUILabel>("-------------------------");
                addDevMenuElement<iGUILabel>("Features:").style.fontSize = 60;
				addPrefsSwitch("Shop**", _preferences.FeatureSwitches.Shop);
				addPrefsSwitch("News**", _preferences.FeatureSwitches.News);

				addPrefsSwitch("Disable Autologin**", _preferences.Account.DisableAutologin);
				addPrefsSwitch("Token login**", _preferences.Account.TokenLogin);

				addDevMenuElement<iGUILabel>("-------------------------");

				// Throws from inside the click handler to exercise exception handling and logging.
				addDevMenuElement<iGUIButton>("Throw test exception").clickCallback += (but) => {
					throw new Exception("Test exception");
				};

                addDevMenuElement<iGUIButton>("Generate language json file").clickCallback += (but) => GolfMini.Tools.LanguageDiffer.SaveCurrentLanguageToJSONFile();
                addDevMenuElement<iGUIButton>("Diff lang1 and lang2").clickCallback += (but) => GolfMini.Tools.LanguageDiffer.DiffFiles();
                addDevMenuElement<iGUIButton>("Delete all PlayerPrefs").clickCallback += (but) => PlayerPrefs.DeleteAll();


				addDevMenuElement<iGUILabel>("* Requires scene change");
				addDevMenuElement<iGUILabel>("** Requires game restart");

                // Applied only after every row is added, since each addDevMenuElement call grew
                // the total.
                DevMenu.setAreaHeight(_devMenuAreaHeight);

				// The rect is mirrored past the current inset. With containerRect x=20 and
				// width=600 the new rect has x=-20 and width=640, and the height grows by twice
				// the y inset.
				var dbgContainerCurrentRect = DebugScreen.containerRect;
				DebugScreen.setPositionAndSize(new Rect(
					-dbgContainerCurrentRect.x, 
					-dbgContainerCurrentRect.y, 
					dbgContainerCurrentRect.width + dbgContainerCurrentRect.x * 2,
					DebugScreen.positionAndSize.height + dbgContainerCurrentRect.y * 2));

            }, 0.001f);
		}
	}

	/// <summary>
	/// Switches to the log pane by showing the logs and the send button and hiding the dev menu. It
	/// pulls the text at once, because log updates are skipped while the overlay is closed.
	/// </summary>
	private void displayInMemoryLogs()
	{
		LogsScrollView.setEnabled(true);
        SendToSamButton.setEnabled(true);
		DevMenu.setEnabled(false);
        onLogTextChanged_updateLogText();
	}
	
	/// <summary>
	/// Recomputes authorization at Start; with no root model yet it stays false until Init or a
	/// login refreshes it.
	/// </summary>
	void Start ()
	{
		RefreshIsAuthorized();
	}
	

	
	
	#region IGUICODE 


	/// <summary>
	/// Each preference row is a container with a label on the left and the control on the right.
	/// The control's callback writes the preference and OnChange writes back to the control.
	/// </summary>
	private iGUISwitch addPrefsSwitch(string label, GMPreference<bool> pref)
	{
		var cont = addDevMenuElement<iGUIContainer>(label);
		var lbl = cont.addElement<iGUILabel>();
		var checkBox = cont.addElement<iGUISwitch>();

		setupSeparatedLabel (label, lbl, checkBox);
		// Zero, because the row's separate label shows the text instead of the control's built-in
		// label.
		checkBox.labelWidth = 0;
		checkBox.value = pref.Value;
		
		checkBox.valueChangeCallback += (el) => {
			pref.Value = checkBox.value;
		};

		pref.OnChange( (bool prefEnabled) => {
			checkBox.setValue (prefEnabled, false);
		});
		
		return checkBox;
	}

	private iGUITextfield addPrefsTextfield(string labelText, GMPreference<string> pref)
	{
		var cont = addDevMenuElement<iGUIContainer>(labelText);
		var label = cont.addElement<iGUILabel>();
		var textfield = cont.addElement<iGUITextfield>();
	
		setupSeparatedLabel(labelText, label, textfield);
		textfield.labelWidth = 0;

		// Starts the textfield 30 units right of the measured label text with a 50-wide
		// placeholder width, which FillRemainingWidth then stretches across the rest of the row.
		textfield.setPositionAndSize(new Rect(
			label.style.CalcSize(label.label).x + 30,
			textfield.positionAndSize.yMin + textfield.positionAndSize.height / 2,
			50,
			textfield.positionAndSize.height));
		textfield.FillRemainingWidth(0);

		textfield.value = pref.Value;

		textfield.valueChangeCallback += (el) => {
			pref.Value = textfield.value;
		};

		pref.OnChange( (string prefValue) => {
			textfield.setValue (prefValue);		
		});


		return textfield;
	}


	/// <summary>
	/// Builds a labelled float slider bound to the preference, and the label text follows the
	/// current value.
	/// </summary>
	private iGUIFloatHorizontalSlider addPrefsSlider(string labelText, GMPreference<float> pref, float minVal, float maxVal, int decimals = 2)
	{
		var cont = addDevMenuElement<iGUIContainer>(labelText);
		var label = cont.addElement<iGUILabel> ();
		var slider = cont.addElement<iGUIFloatHorizontalSlider>();

		setupSeparatedLabel (labelText, label, slider);

		slider.labelWidth = 0;
		slider.value = pref.Value;
		slider.min = minVal;
		slider.max = maxVal;

		slider.valueTipDuration = 0;
		
		// Builds the format suffix, so decimals=3 gives {1:0.000} and 0.5 displays as 0.500.
		string decimalsString = string.Empty;
		for (int i = 0; i < decimals; i++) {
			decimalsString += "0";
		}
		
		Action<float> updateLabelTextWithValue = (float value) => {
			label.SetText (String.Format ("{0} ({1:0."+decimalsString+"})", labelText, value));
		};
		// Called once with the stored value so the label is correct before any change.
		updateLabelTextWithValue (pref.Value);

		// Same placement as the textfield: 30 units after the label text, then stretched to fill
		// the row.
		slider.setPositionAndSize(new Rect(
			label.style.CalcSize (label.label).x + 30,
			slider.positionAndSize.yMin + slider.positionAndSize.height / 2,
			50,
			slider.positionAndSize.height));
		slider.FillRemainingWidth(0);

		slider.valueChangeCallback += (el) => {
			pref.Value = slider.value;
		};
		
		// External preference changes move the slider and refresh the label text together.
		pref.OnChange( (float prefValue) => {
			slider.setValue (prefValue);
			updateLabelTextWithValue (prefValue);
		});

		return slider;
	}

	/// <summary>
	/// Fills a dropdown from the options, or from the enum names when an enum preference gets none.
	/// String preferences are matched by option text and other types by index.
	/// </summary>
	private iGUIDropDownList addPrefsDropdown<T>(string labelText, GMPreference<T> pref, params string[] options)
	{
		var cont = addDevMenuElement<iGUIContainer>(labelText);
		var label = cont.addElement<iGUILabel> ();
		var dropdown = cont.addElement<iGUIDropDownList>();

		var prefType = typeof(T);
		var isEnumPref = prefType.IsEnum;
		var isStringPref = prefType == typeof(string);

		setupSeparatedLabel (labelText, label, dropdown);

		dropdown.labelWidth = 0;
		dropdown.setWidth ( 200 );

		// Enum names are listed in declaration order, and their positions serve as the int values
		// below, so a caller-supplied list has to follow the same order.
		if (isEnumPref){
			if (options == null || options.Length == 0)
				options = Enum.GetNames (typeof(T));
		}

		foreach (var op in options) {
			dropdown.options.Add(new GUIContent(op));
		}

		
		var applyPrefValueToDropdown = new Action<T>((T prefVal) => {
			// Stays -1 when a string value matches no option.
			int selIndex = -1;

			if ( isStringPref ) {
				var stringPrefVal = (string)(object)prefVal;
				for (int i=0; i < dropdown.options.Count; i++) {
					if (dropdown.options[i].text == stringPrefVal){
						selIndex = i;
						break;
					}
				}
			} else {
				// Other values are unboxed as int, so T must be int or an enum backed by int.
				selIndex = (int)(object)prefVal;
			}

			dropdown.selectedIndex = selIndex;
		});
		applyPrefValueToDropdown(pref.Value);

		dropdown.valueChangeCallback += (el) => { 
			// String preferences store the chosen option's text, and others store its index.
			if (isStringPref)
				pref.Value = (T)(object)(dropdown.options[dropdown.selectedIndex].text);
			else
				pref.Value = (T)(object)(dropdown.selectedIndex);
		};

		pref.OnChange((T val) => {
			applyPrefValueToDropdown(val);
		});
		
		return dropdown;
	}

	/// <summary>
	/// The control gets a fixed 200-wide rect, and the label fills the rest of the row less that
	/// width and a 20-unit gap. Labels do not wrap and are clipped.
	/// </summary>
	private void setupSeparatedLabel(string labelText, iGUILabel label, iGUIElement control)
	{
		control.setPositionAndSize(new Rect(1, 0, 200, 1));

		label.setPositionAndSize(new Rect(0, 0, 0, 1));
		label.FillRemainingWidth(control.positionAndSize.width + 20);

		label.style.wordWrap = false;
		label.style.clipping = TextClipping.Clip;
		label.style.fontSize = _labelsFontSize;
		label.style.normal.textColor = new Color (.9f, .9f, .9f, .9f);

		label.SetText (labelText);
	}

	
	/// <summary>
	/// Appends one 80-high row to DevMenu and adds its height plus the menu's bottom item margin to
	/// _devMenuAreaHeight, so with a margin of 10 each row adds 90.
	/// </summary>
	private T addDevMenuElement<T>(string labelText) where T : iGUIElement
	{
		var element = DevMenu.addElement<T>();
		element.setPositionAndSize( new Rect(0, 0, 1, 80) );

		element.label.text = labelText;
		element.labelColor = Color.white;
		
		
		// Labels get the same light grey text as the labels in the preference rows.
		if (element is iGUILabel) {
			((iGUILabel)(object)element).style.normal.textColor = new Color (.9f, .9f, .9f, .9f);
		}

		_devMenuAreaHeight += element.positionAndSize.height + DevMenu.itemsMargin.bottom;
		return element;
	}

	#endregion




	/// <summary>
	/// Keeps DbgButton's enabled state in step with authorization. While the overlay is closed and
	/// access is authorized, a newly flagged error or warning opens the overlay on the log pane.
	/// </summary>
	void Update() 
	{
		if (_debugAuthorized != DbgButton.enabled)
		{
			DbgButton.setEnabled(_debugAuthorized);
		}

        if (!DebugScreen.enabled && _debugAuthorized)
        {
            if (_logRepo.HasNewError || _logRepo.HasNewWarning)
            {
                System.Action toggleDebugScreen = () => {
                    initDebugScreenIfNecessary();
                    setEnableDebugContainer(true);
                    displayInMemoryLogs();
                };

                // Waits until one second after level load, so at 0.3 s the opening is deferred by
                // 0.7 s, and after one second it runs at once.
                var delayToOpenDebugScreen = 1 - Time.timeSinceLevelLoad;
                if (delayToOpenDebugScreen > 0)
                    _delayedMethodInvoker.InvokeLater(toggleDebugScreen, delayToOpenDebugScreen);
                else
                    toggleDebugScreen();
            }
        }
	}

    /// <summary>
    /// Copies the log into the label, resizes the scroll area to the label's height, and if the
    /// view was near the bottom schedules a scroll to the bottom.
    /// </summary>
    void onLogTextChanged_updateLogText()
    {
        if (DebugScreen.enabled)
        {
            LogLabel.label.text = _logRepo.CurrentLogText;
            // Near means within 10 units of the end, measured against the area height before the
            // resize. For example, area 1000 and view 400 count any position from 590 upward.
            var scrolledNearToBottom = LogsScrollView.scrollPosition.y >= LogsScrollView.areaHeight - LogsScrollView.rect.height - 10;
            if (scrolledNearToBottom)
            {
                _delayedMethodInvoker.InvokeLater(() => LogsScrollView.scrollToBottom(), 0.1f);
            }
            LogsScrollView.setAreaHeight(LogLabel.rect.height);
        }
    }


    /// <summary>
    /// Toggles the overlay, building it on first use.
    /// </summary>
    public void DbgButton_Click(iGUIButton caller)
    {
        initDebugScreenIfNecessary();
        setEnableDebugContainer(!DebugScreen.enabled);
    }

    /// <summary>
    /// Opens the overlay on whichever pane was last shown; it does not itself switch to the dev
    /// menu.
    /// </summary>
    public void ShowDevMenu()
    {
        initDebugScreenIfNecessary();
        setEnableDebugContainer(true);
    }


    /// <summary>
    /// Scrolls the logs to the bottom before showing them so the newest lines are in view.
    /// </summary>
    private void setEnableDebugContainer(bool enabledState)
    {
        if (enabledState)
        {
            LogsScrollView.scrollToBottom();
        }
        DebugScreen.setEnabled(enabledState);
    }

	
	/// <summary>
	/// From the log pane it returns to the dev menu, and from the dev menu it closes the overlay.
	/// </summary>
	public void CloseButton_Click(iGUIButton caller)
	{
		if (LogsScrollView.enabled)
		{
			SendToSamButton.setEnabled(false);
			LogsScrollView.setEnabled(false);
			DevMenu.setEnabled(true);
		}
		else
		{
        	setEnableDebugContainer(false);
		}
	}
	
}

/*
 * Startup screen behaviour that publishes itself through a static instance and controls the
 * version label. Awake stores this object for getInstance and takes the current logger. Start,
 * which Unity runs after Awake, shows the version string on dev builds and otherwise blanks and
 * disables the label. Init only keeps the account controller.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using Talletra.Logging;
using Talletra.UI.IGUI;
using Talletra.UI.Manager;
using UnityEngine;
using iGUI;
using GolfMini;
using GolfMini.Model;

public class iGUICode_startup : MonoBehaviour
{
	[HideInInspector]
	public iGUIButton DbgButton;
	[HideInInspector]
	public iGUIButton SendLogButton; 
	[HideInInspector]
	public iGUIImage DebugContainerBackgroundImage; 
	[HideInInspector]
	public iGUIContainer DebugScreen; 
	[HideInInspector]
	public iGUILabel LogLabel; 
	[HideInInspector]
	public iGUIRoot UIRoot; 
	[HideInInspector]
	public iGUILabel VersionLabel; 
	public StartupView StartupView;

	/// <summary>
	/// Set in Awake, so getInstance returns null before any instance wakes and the latest one
	/// after.
	/// </summary>
	private static iGUICode_startup instance;
	private AccountController _accountController;
	private ILogger _log;

	public HotseatController HotseatController { get; set; }

	public UnityPlatform Platform { get; set; }

	public UIAnim Anim { get; set; }

	public RootModel RootModel { get; set; }

	private bool _alreadyDidFunnyDotsAnimation;

	private List<iGUIElement> _mainMenuButtons;

	void Awake ()
	{
		instance = this;
		_log = Logger.Current;
	}

	public void Init (IFlowBuilder f, AccountController accountController)
	{
		_accountController = accountController;
	}

	// Use this for initialization
	void Start () {
		if (MainConfiguration.IsDevBuildStatic) {
			VersionLabel.SetText (MainConfiguration.CurrentVersionString);
		} else {
			VersionLabel.SetText(string.Empty);
			VersionLabel.setEnabled(false);
		}
	}

	private Action _returnToStartupCallback;
	private Action _returnToLeaderboardCallback;

	public static iGUICode_startup getInstance ()
	{
		return instance;
	}
}

/*
 * Runs the in-lane HUD: a teeing-off toggle and a ball-selection button whose visibility follows
 * lane-rule observables, a stroke counter, and a modal ball picker built on a products view. Init
 * must run before anything else; it stores the collaborators, configures the products view, wires
 * observables and button handlers, preloads textures for the available balls and subscribes to the
 * dispatcher last. Opening the picker pauses the level and overlays a modal on the canvas, and
 * picking a ball or going back hides it and resumes play.
 */
using System.Collections.Generic;
using Talletra;
using Talletra.Logging;
using Talletra.PubSub;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using GolfMini;

using System;

public class CommonLaneView : MonoBehaviour, IMonoBehaviourEventConsumer, IUpdateConsumer
{
	/// <summary>
	/// Starts with an empty handler, so it can be raised with no subscribers without a null check.
	/// </summary>
	public event Action OnBallSelectionButtonTapped = () => { };

	private ObjectObservable<bool> _isTeeingOffPlacementEnabled;
	public Button TeeingOffButton;
	public Button BallSelectionButton;
	public Text StrokeNumberText;
	public GameObject DesignOnlyBackground;
	public GameObject ModalBackground;

	public Color SelectedButtonColor;

	private LaneRulesModel _laneRulesModel;
	private LevelController _levelController;
	private ProductsView _ballProductsView;
	private GolfMini.Model.RootModel _rootModel;
	private DownloadedContentManager _downloadedContentManager;

	private GameObject _thumbnailsWindow;
	private GameObject _canvas;

	private GameObject _currentModalWindow;

	private BackButtonManager _backButtonManager;

	/// <summary>
	/// Ctrl+H shows or hides the whole canvas; _canvas is only set in Init, which subscribes to the
	/// dispatcher after assigning it.
	/// </summary>
	void IUpdateConsumer.Update()
	{
		if (Input.GetKeyDown(KeyCode.H))
		{
			bool areCtrlHPressed = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			if (areCtrlHPressed)
			{
				_canvas.SetActive(!_canvas.activeSelf);
			}
		}
	}

	void Start()
	{
		DesignOnlyBackground.SetActive(false);
	}

	public void Init(

		ObjectObservable<bool> isTeeingOffPlacementEnabled,
		LevelController levelController,
		LaneRulesModel laneRulesModel,
		GolfMini.Model.RootModel rootModel,
		ProductsView ballProductsView,
		GameObject thumbnailsWindow,
		GameObject canvas,
		DownloadedContentManager downloadedContentManager,
		IMonoBehaviourEventDispatcher mbed,
		BackButtonManager backButtonManager)
	{
		_isTeeingOffPlacementEnabled = isTeeingOffPlacementEnabled;

		Image teeOffButtonImage = TeeingOffButton.GetComponent<Image>();
		// The button's original color is captured before the change handler is attached, so
		// turning placement off restores it.
		Color colorBackup = teeOffButtonImage.color;

		_laneRulesModel = laneRulesModel;
		_levelController = levelController;
		_ballProductsView = ballProductsView;
		_thumbnailsWindow = thumbnailsWindow;
		_rootModel = rootModel;
		_canvas = canvas;
		_downloadedContentManager = downloadedContentManager;
		_backButtonManager = backButtonManager;

		_ballProductsView.HideProductsFooter = true;
		_ballProductsView.HideBallOwnershipImage = true;
		_ballProductsView.HideBallLiveData = true;
        _ballProductsView.OpenProductDetailsOnThumbnailClick = false;

		_isTeeingOffPlacementEnabled.OnChange((isEnabled) =>
		{
			if (isEnabled)
				teeOffButtonImage.color = SelectedButtonColor;
			else
				teeOffButtonImage.color = colorBackup;
		});

		//Teeing Off Button
		TeeingOffButton.onClick.AddListener(delegate { levelController.ToggleTeeingOffPlacementMode(); });
		// Both buttons start hidden; only the authorization observables below make them visible.
		TeeingOffButton.gameObject.SetActive(false);

		//Ball Selection Button
		BallSelectionButton.gameObject.SetActive(false);

		// Modal Background
		ModalBackground.SetActive(false);

		laneRulesModel.IsTeeingOffPlacementAuthorized.OnChange((x) => TeeingOffButton.gameObject.SetActive(x));
		laneRulesModel.IsBallSelectionAuthorized.OnChange((x) => BallSelectionButton.gameObject.SetActive(x));

		// Stroke number
		if (laneRulesModel.CurrentPlayerStrokeNumber != null && rootModel.CurrentLadderMatch == null)
		{
			StrokeNumberText.gameObject.SetActive(true);
			laneRulesModel.CurrentPlayerStrokeNumber.OnChange((x) => updateStrokeLabel((int)x));
		} else {
			StrokeNumberText.gameObject.SetActive(false);
		}

		// Products view
		ballProductsView.DirectionalLight.enabled = false;
		ballProductsView.OnThumbnailClick += productsView_OnThumbnailClick;
		ballProductsView.OnBackButtonClick += productsView_OnBackButtonClick;

		preloadBallTextures();

		mbed.AutoSubscribe(this);
	}

	public void ShowModalWindow(GameObject window)
	{
		Transform modalBackgroundTransform = ModalBackground.transform;
		Transform modalWindowTransform = window.transform;

		Transform canvasTransform = _canvas.transform;
		_currentModalWindow = window;

		// Overlay the modal window over the main UI
		modalWindowTransform.SetParent(canvasTransform, false);
		// SetParent appends the window as the last child, so childCount - 2 moves it one step
		// back, leaving the canvas's previous last child above it. With 5 children plus the
		// window, it moves from index 5 to 4.
		modalWindowTransform.SetSiblingIndex(canvasTransform.childCount - 2);
		// Overlay the background mask over the main UI and below the modal window
		modalBackgroundTransform.SetParent(canvasTransform, false);
		// Taking the window's current index inserts the background there and pushes the window up
		// by one, so the mask renders directly beneath it.
		modalBackgroundTransform.SetSiblingIndex(modalWindowTransform.GetSiblingIndex());

		ModalBackground.SetActive(true);
	}

	/// <summary>
	/// Expects a window opened through ShowModalWindow; with none open, _currentModalWindow is
	/// null.
	/// </summary>
	public void HideModalWindow()
	{
		_currentModalWindow.SetActive(false);
		_currentModalWindow = null;
		ModalBackground.SetActive(false);
	}

	private void productsView_OnBackButtonClick()
	{
		_levelController.ResumeLevel();
		HideModalWindow();
	}

	private void productsView_OnThumbnailClick(int ballId)
	{
		BallProperties ball = getAvailableBalls().Find((x) => x.Id == ballId);
		// The comparison runs before UpdateTo, so the analytics event fires only when the player
		// picks a ball other than the one already in play.
		if(_laneRulesModel.Ball.Id.Get() != ballId) 
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{ "Bounciness", ball.Bounciness },
				{ "Grip", ball.Grip }
			};
			Analytics.CustomEvent("ChangedBall", parameters);
		}
		_laneRulesModel.Ball.UpdateTo(ball);

		HideModalWindow();
		_ballProductsView.Close();
		_levelController.ResumeLevel();
	}

	public void ShowBallSelectionView()
	{
		ShowModalWindow(_thumbnailsWindow);
		_levelController.PauseLevel();
		_ballProductsView.Show();

		// Each available ball is wrapped as a product with zero stock and zero price, then sorted
		// by Name with culture-aware string comparison.
		List<BallProduct> ballProducts = getAvailableBalls().ConvertAll((x) => new BallProduct() { BallProperties = x, QuantityInStock = 0, SilverCreditsPrice = 0});
		ballProducts.Sort((a,b) => a.Name.CompareTo(b.Name));
		_ballProductsView.RefreshProductsViewToBalls(ballProducts);

		// The hardware back button does what the view's own back button does, and also closes the
		// products view first.
		_backButtonManager.AddNewlyOpenedForegroundWindow(
			_thumbnailsWindow, 
			() => {
				_ballProductsView.Close();
				productsView_OnBackButtonClick(); 
				return true;
			}
		);

		OnBallSelectionButtonTapped();
	}

	private List<BallProperties> getAvailableBalls()
	{
		// Filtering out balls that don't have corresponding texture files in the device's persistent data path
		// This is primarily for development purposes (when the ball textures don't exist)
		return _rootModel.AvailableBalls.FindAll((ball) => _downloadedContentManager.CheckBallTextureExists(ball));
	}

	/// <summary>
	/// Dictionary.Add throws if two available balls share an Id, and balls without a texture file
	/// are already dropped by getAvailableBalls.
	/// </summary>
	private void preloadBallTextures()
	{
		Dictionary<int, Texture> preloadedBallTextures = new Dictionary<int, Texture>();

		Logger.Current.Info("preloading ball textures...");
		foreach (BallProperties ball in getAvailableBalls())
		{
			preloadedBallTextures.Add(ball.Id, _downloadedContentManager.GetBallTexture256(ball));
		}
		Logger.Current.Info("finished preloading ball textures");

		_ballProductsView.SetPreloadedBallTextures(preloadedBallTextures);
	}

	private void updateStrokeLabel(int strokeNumber)
	{
		string prefix = string.Empty;

		string strokeIterator = Language.Get("INGAME_NTHSTROKE");
		// The label text comes from the stroke number and the label's current font size.
		StrokeNumberText.SetText(prefix + GolfMiniStringGenerator.NthStroke(strokeNumber, StrokeNumberText.fontSize));
	}
}

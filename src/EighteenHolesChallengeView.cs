/*
 * Drives the on-screen interface of a paid eighteen-hole round. This covers the lane title, pause
 * and abort, the scorecard between lanes, and the end panel with its credits breakdown and
 * next-course choice. Init stores the collaborators and subscribes to lane rules, the controller's
 * result and insufficient-funds streams, account course updates and the back button. When a lane
 * ends, a non-last lane shows the scorecard; the last lane shows the results if they have arrived,
 * or a waiting panel until they do. Aborting sets a flag that later changes analytics, the title
 * and the offered buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GolfMini;
using GolfMini.Model;
using System.Linq;
using System.Collections.Generic;
using System;
using Talletra;
using Talletra.Flows;
using Talletra.PubSub;
using CodeStage.AntiCheat.ObscuredTypes;

public class EighteenHolesChallengeView: MonoBehaviour
{
	public Text LaneName;
	public GameObject EndGamePanelContainer;
	public RectTransform EndGamePanel;
	public GameObject Scorecard;
    public ScorecardView ScorecardView;
    public ScorecardView EndScorecardView;
	public GameObject WatchReplayButton;
	public GameObject LastLaneWatchReplayButton;

	public Text RegistrationFeeLabel;
	public Text RegistrationFeeValueText;

	public Text ScoreRewardLabel;
	public Text ScoreRewardValueText;

	public Text WorldRecordRewardLabel;
	public Text WorldRecordRewardValueText;

	public Text TotalValueText;

	public Text CourseUnlockPriceLabel;

	public GameObject PauseButton;
	public GameObject PauseMenu;
	public GameObject WaitingForServerPanel;

	public GameObject TitleBanner;
	public Text TitleBannerText;
	public Text SubtitleText;

	public GameObject CourseButtonGO;
	public Text CourseNameText;
	public Image CourseImage;
	public GameObject LockedCourseImageGO;
	public Text UnderCourseDetailText;
	public GameObject NextCourseButtonGO;
	public GameObject UnlockNextCourseButtonGO;
	public GameObject TryAgainButtonGO;

	/// <summary>
	/// Null until the controller publishes results; laneRules_AllPlayersAreFinished uses this to
	/// choose between showing the results and showing the waiting panel.
	/// </summary>
	private ChallengeResult _challengeResults;

	private IDelayedMethodInvoker _delayed;

	private EighteenHolesChallengeController _challengeController;

	private LevelController _levelController;

	/// <summary>
	/// Set only when an abort is confirmed. It is read by the results handler for analytics and by
	/// the title and next-course displays.
	/// </summary>
	private bool _gameWasAborted;

	/// <summary>
	/// Passed as the negative and positive colours to every credits value written by
	/// ViewStringHelper.SetLabelText.
	/// </summary>
	private string _negativeColorString = "#EAEAEAFF";
	private string _positiveColorString = "#96D890FF";

	private Game _model;
	/// <summary>
	/// Makes SkipScoreCard call GoToNextLevel at most once for this view, however often the button
	/// is tapped.
	/// </summary>
	private bool _alreadyClickedNextLane;
	private CommonLaneView _commonLaneView;

    private LocalGameLanePlay _laneModel;

    public CourseUnlockView CourseUnlockView;

	private RootModel _rootModel;

	/// <summary>
	/// Set only when the next course is locked; UnlockNextCourse hands it to CourseUnlockView.
	/// </summary>
	private Course _nextCourse;
	/// <summary>
	/// The course most recently requested, so the insufficient-funds retry asks for the same course
	/// again.
	/// </summary>
	private Course _currentRequestedCourse;

	private FeatureSwitches _featureSwitches;

	private BackButtonManager _backButtonManager;
	/// <summary>
	/// Non-null while an abort alert opened by the back button is showing, so a second back press
	/// confirms the abort instead of opening another alert.
	/// </summary>
	private Alert _abortConfirmationDialogOpenedThroughBackButton;
    private EveryplayHelper _everyplayHelper;

	public void Init(
		IDelayedMethodInvoker delayed,
		EighteenHolesChallengeController challengeController,
		LevelController levelController,
		RootModel rootModel,
		Game model,
		LocalLaneRulesController laneRules,
		GameLaneRulesController gameLaneRules,
		CommonLaneView commonLaneView,
		LocalGameLanePlay laneModel,
		IFlowBuilder f,
		FeatureSwitches featureSwitches,
		SceneSwitcher sceneSwitcher,
		ShopPuchaseNotifications shopPuchaseNotifications,
		BackButtonManager backButtonManager,
		EveryplayHelper everyplayHelper
	)
	{
		_delayed = delayed;
		_challengeController = challengeController;
		_levelController = levelController;
		_model = model;
		_commonLaneView = commonLaneView;
		_rootModel = rootModel;
        _laneModel = laneModel;
		_featureSwitches = featureSwitches;
        _backButtonManager = backButtonManager;
        _everyplayHelper = everyplayHelper;

		// For example, lane 3 with display name "Dunes" shows "3 - Dunes".
		LaneName.text = string.Format("{0} - {1}", model.CurrentLaneNumber, model.CurrentLane.DisplayName);
		CourseUnlockPriceLabel.text = ShopController.CourseUnlockPrice.ToString();

		EndGamePanelContainer.SetActive(false);
		PauseMenu.SetActive(false);
		Scorecard.SetActive(false);
		WaitingForServerPanel.SetActive(false);
		WatchReplayButton.SetActive(false);
		LastLaneWatchReplayButton.SetActive(false);

		// On the last lane the field is repointed to the last-lane button, so the later
		// SetActive(true) in laneRules_AllPlayersAreFinished shows that button; both buttons were
		// hidden just above.
		var isLastLane = _model.CurrentLane == _model.Course.Lanes.Last();
		if (isLastLane) WatchReplayButton = LastLaneWatchReplayButton;

		laneRules.AllPlayersAreFinished += laneRules_AllPlayersAreFinished;
		// Results may arrive before or after the last lane ends. Storing them lets
		// laneRules_AllPlayersAreFinished show them at once if they came first.
		challengeController.OnChallengeResultsReceived.Subscribe(results =>
		{
			_challengeResults = results;
			// Shown now only when the waiting panel is up (the last lane is over, or the round was
			// abandoned); otherwise the end of the last lane shows it.
			if (WaitingForServerPanel.activeSelf) displayChallengeResults();
			WaitingForServerPanel.SetActive(false);
			// Net credit change: a fee of 10, a score reward of 15 and no world-record reward give
			// 5.
			var scoreDelta = -results.RegistrationFee + results.ScoreReward + results.WorldRecordReward;

			// The abort event records the lane and the current stroke count; the finished event
			// records the reward split instead.
			if (_gameWasAborted) {
				GolfMini.Analytics.CustomEvent("EighteenHolesAction", new Dictionary<string, object>
					{ { "Action", "Abort" }, { "TotalStrokes", _model.Results.GetPlayerTotal(_model.Players[0]) }, { "LaneNumber", _model.CurrentLaneNumber }, { "StrokeCount", (int)_laneModel.CurrentPlayerStrokeCount.GetValue(default(ObscuredInt))}, { "Credits", results.NewCredits }, { "CreditsDiff", scoreDelta } }, false
				);
			} else {
				GolfMini.Analytics.CustomEvent("EighteenHolesAction", new Dictionary<string, object>
					{ { "Action", "Finished" }, { "TotalStrokes", _model.Results.GetPlayerTotal(_model.Players[0]) }, { "Credits", results.NewCredits }, { "CreditsDiff", scoreDelta }, { "ScoreReward", results.ScoreReward }, { "WorldRecordReward", results.WorldRecordReward } }, false
				);

			}
		});

		f.NamedFlow("shows alert")
			.When(gameLaneRules.PlayerJustMissedTheSixthStroke)
			.Do(() => {
				// When the player missed the 6th stroke, tell them and move on once the alert is closed.
				GolfMini.Alert.Info(Language.Get("ALERT_TITLE_SIXTH_STROKE_MISSED"), Language.Get("ALERT_MSG_SIXTH_STROKE_MISSED"), gameLaneRules.MoveOnAfterPlayerMissedSixthStroke, null);
			})
			.Execute();

		// The shop's insufficient-funds UI gets a retry callback that requests
		// _currentRequestedCourse again.
		_challengeController.OnInsufficientFunds.Subscribe(() => {
			shopPuchaseNotifications.ShowInsufficientFundsUI(Translation.Get("ALERT_INSUFFICIENT_FUNDS_FOR_18HOLES"), 10, () => {
				_challengeController.RequestGame(_currentRequestedCourse);
			}, null);
		});

		// Refresh "next course" when courses refresh
		_rootModel.Account.CoursesUpdated.Subscribe(() => {
			// The panel is open only after results are stored, so _challengeResults is set here;
			// re-running updates lock state and buttons for newly owned courses.
			if (EndGamePanelContainer.activeSelf) {
				handleNextCourseDisplay();
			}
		});

		// Back with no other window open leaves for the menu once the end or waiting panel is up.
		// Otherwise it pauses and opens or confirms the abort dialog.
		_backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() => {
			if (EndGamePanelContainer.activeInHierarchy || WaitingForServerPanel.activeSelf) {
				BackToMenu();
				return;
			}
			_levelController.PauseLevel();
			abort(true);
		});
	}
	
	/// <summary>
	/// Runs when the lane's players have all finished. It hides the lane UI and pause button, then
	/// picks the scorecard, the results or the waiting panel.
	/// </summary>
	void laneRules_AllPlayersAreFinished()
	{
		_commonLaneView.gameObject.SetActive(false);
		LaneName.enabled = false;

		PauseButton.SetActive(false);

		var isLastLane = _model.CurrentLane == _model.Course.Lanes.Last();

		if (_everyplayHelper.AutoReplayAvailable) WatchReplayButton.SetActive(true);
		if (isLastLane) {
            // If the results have not arrived, the waiting panel stays until the results
            // subscription closes it and fills the end panel.
            if (_challengeResults != null) {
				displayChallengeResults();
			} else {
				WaitingForServerPanel.SetActive(true);
			}
			return;
        }

        // Non-last lanes show the between-lanes scorecard; SkipScoreCard moves on from it.
        Scorecard.SetActive(true);
        this.ScorecardView.Refresh(_model);
    }

	private void displayChallengeResults()
	{
		// Filled once: a second fill would shift the subtitle again.
		if (EndGamePanelContainer.activeSelf) return;
		EndGamePanelContainer.SetActive(true);

		// The scorecard and the three fill steps run through the delayed invoker after 0.001
		// seconds, in this order.
		_delayed.InvokeLater(() => {
			EndScorecardView.Refresh(_model);
			handleTitleAndSubtitleDisplay();
			handleCreditsDetailDisplay();
			handleNextCourseDisplay();
		}, 0.001f);
	}

	private void handleNextCourseDisplay()
	{
		// Reset all buttons
		UnlockNextCourseButtonGO.SetActive(false);
		// Every call first hides all three action buttons and then turns on only the right ones,
		// so repeated calls from CoursesUpdated leave no stale button.
		NextCourseButtonGO.SetActive(false);
		TryAgainButtonGO.SetActive(false);

		if (_challengeResults.NextCourseWasJustUnlocked) {
			UnderCourseDetailText.text = Translation.Get("NEW_COURSE_UNLOCKED");
		}

		var currentCoursePosition = _rootModel.AllCourses.IndexOf(_model.Course);
		// The next course is the one after the current in AllCourses. With 4 courses and the
		// current one at index 3, 4 < 4 is false, so the course button and detail text are hidden.
		var thereIsAnotherCourse = currentCoursePosition + 1 < _rootModel.AllCourses.Count;

		var button = CourseButtonGO.GetComponent<Button>();

		CourseButtonGO.SetActive(thereIsAnotherCourse);
		UnderCourseDetailText.gameObject.SetActive(thereIsAnotherCourse);

		// After an abort, Try Again is offered whether or not there is a next course.
		if (_gameWasAborted) TryAgainButtonGO.SetActive(true);

		if (thereIsAnotherCourse) {
			var nextCourse = _rootModel.AllCourses[currentCoursePosition + 1];
			var nextCourseIsLocked = !_rootModel.Account.Courses.Contains(nextCourse.Id);

			CourseNameText.text = Translation.Get(nextCourse.TranslationKey);
			CourseImage.sprite = Resources.Load<Sprite>(nextCourse.ThumbnailPath);
			LockedCourseImageGO.SetActive(nextCourseIsLocked);

			// FeatureSwitch: Doubloons on 18 holes buy new courses
			LockedCourseImageGO.transform.GetChild(1).gameObject.SetActive(_featureSwitches.Shop.Value);

			// The lambda captures nextCourseIsLocked at fill time. If the course is locked and the
			// Shop switch is off, a click does nothing.
			var nextLevelAction = new UnityAction(() => {
				if (nextCourseIsLocked) {
					// FeatureSwitch: Doubloons on 18 holes buy new courses
					if (_featureSwitches.Shop.Value) UnlockNextCourse();
				}
				else {
					PlayNextCourse();
				}
			});
			// Clearing listeners first keeps repeated fills from stacking several actions on one
			// button.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(nextLevelAction);

			// Locked: after a finished round, offer Unlock when the shop is on, otherwise Try
			// Again; after an abort only Try Again, set above, is shown.
			if (nextCourseIsLocked) {
				_nextCourse = nextCourse;
				UnderCourseDetailText.text = Translation.Get("HOW_TO_UNLOCK_COURSE_WITH_SCORE");
				if (!_gameWasAborted) {
					if (_featureSwitches.Shop.Value) {
						// FeatureSwitch: Doubloons on 18 holes buy new courses
						UnlockNextCourseButtonGO.SetActive(true);
					}
					else {
						TryAgainButtonGO.SetActive(true);
					}
				}
			}
			else {
				// Unlocked: the Next Course button appears only for a finished round, and "new
				// course unlocked" takes priority over the generic detail text.
				if (!_gameWasAborted) NextCourseButtonGO.SetActive(true);
				if (_challengeResults.NextCourseWasJustUnlocked) {
					UnderCourseDetailText.text = Translation.Get("NEW_COURSE_UNLOCKED");
				}
				else {
					UnderCourseDetailText.text = Translation.Get("NEXT_COURSE_DETAIL_TEXT");
				}
			}
		}
	}

	private void handleTitleAndSubtitleDisplay()
	{
    	// The checks run in order: new world record, matched record, personal best, abort, then
    	// the default, which quotes the player's current best.
    	if (_challengeResults.IsNewWorldRecord) {
			TitleBannerText.text = Translation.Get("ALERT_TITLE_WOW");
    		SubtitleText.text = Translation.Get("ALERT_MESSAGE_NEW_WORLD_RECORD");
    	}
    	else if (_challengeResults.IsWorldRecordMatched) {
			TitleBannerText.text = Translation.Get("ALERT_TITLE_WOW");
    		SubtitleText.text = Translation.Get("ALERT_MESSAGE_WORLD_RECORD_MATCHED");

    	}
    	else if (_challengeResults.IsNewPersonalBest) {
			TitleBannerText.text = Translation.Get("COMMON_NICE_OK_BUTTON");
    		SubtitleText.text = Translation.Get("ALERT_MSG_NEW_PERSONAL_RECORD");
    	}
    	else if (_gameWasAborted) {
			TitleBanner.SetActive(false);
    		SubtitleText.text = Translation.Get("YOU_SURRENDERED_MINI_EXPLANATION").ToUpperFirstLetter();
    	}
    	else {
			TitleBanner.SetActive(false);
    		SubtitleText.text = Translation.Get("SUBTITLE_NO_PERSONAL_RECORD", _challengeResults.UserCurrentPB);
    	}

		// Hide titlebanner stuff
		if (!TitleBanner.activeSelf) {
			EndGamePanel.anchoredPosition = EndGamePanel.anchoredPosition.ChangeY(0);
			// The offset is added to the current y, so a subtitle at 20 moves to 35.5; a second
			// run would move it again.
			SubtitleText.rectTransform.anchoredPosition = SubtitleText.rectTransform.anchoredPosition.ChangeY(SubtitleText.rectTransform.anchoredPosition.y + 15.5f);
		}

		// Ensure uppercase
		TitleBannerText.text = TitleBannerText.text.ToUpper();
    	SubtitleText.text = SubtitleText.text.ToUpper();
	}

	private void handleCreditsDetailDisplay()
	{
		// The fee is always shown as a negative amount.
		RegistrationFeeLabel.text = Translation.Get("ENDMATCH_REGISTRATIONFEE_DETAIL", string.Empty);
		ViewStringHelper.SetLabelText(RegistrationFeeValueText, "{0}", null, -_challengeResults.RegistrationFee, true, _negativeColorString, _positiveColorString);

		// The total starts at minus the fee and adds only the rewards shown. A fee of 10, no score
		// reward and a world-record reward of 20 give 10, with the score row hidden.
		var total = -_challengeResults.RegistrationFee;

		// Score reward
		if (_challengeResults.ScoreReward > 0) {
			total += _challengeResults.ScoreReward;
			// The label is given one more than ScoreRewardMaxScore.
			ScoreRewardLabel.text = Translation.Get("18HOLES_SCORE_REWARD", _challengeResults.ScoreRewardMaxScore + 1);
			ViewStringHelper.SetLabelText(ScoreRewardValueText, "{0}", null, _challengeResults.ScoreReward, true, _negativeColorString, _positiveColorString);
		}
		else {
			hideCreditLabel(ScoreRewardValueText);
		}

		// World record reward
		if (_challengeResults.WorldRecordReward > 0) {
			string key;
			if (_challengeResults.IsNewWorldRecord) {
				key = "18HOLES_CREDITS_NEW_WORLD_RECORD";
			}
			else {
				key = "18HOLES_CREDITS_WORLD_RECORD_MATCHED";
			}
			WorldRecordRewardLabel.text = Translation.Get(key);
			total += _challengeResults.WorldRecordReward;
			ViewStringHelper.SetLabelText(WorldRecordRewardValueText, "{0}", null, _challengeResults.WorldRecordReward, true, _negativeColorString, _positiveColorString);
		}
		else {
			hideCreditLabel(WorldRecordRewardValueText);
		}

		ViewStringHelper.SetLabelText(TotalValueText, "{0}", null, total, true, _negativeColorString, _positiveColorString);
	}

	public void SkipScoreCard()
	{
		if (!_alreadyClickedNextLane) {
			_alreadyClickedNextLane = true;
			_challengeController.GoToNextLevel();
		}
	}

	void showCreditLabel(Text label)
	{
		label.transform.parent.parent.gameObject.SetActive(true);
	}

	void hideCreditLabel(Text label)
	{
		// Hides the value text's grandparent object rather than the text alone.
		label.transform.parent.parent.gameObject.SetActive(false);
	}

	public void Pause()
	{
		PauseButton.SetActive(false);
		_levelController.PauseLevel();
		PauseMenu.SetActive(true);

		// Handle back button
		_backButtonManager.AddNewlyOpenedForegroundWindow(PauseMenu, () => {
			Resume();
			return true;
		});
	}

	public void Resume()
	{
		PauseButton.SetActive(true);
		PauseMenu.SetActive(false);
		_levelController.ResumeLevel();
	}
	
	public void Abort()
	{
		abort(false);
	}

	void abort(bool openedThroughBackButton)
	{
		// Confirmed abort: set the flag, show the waiting panel and tell the controller. The
		// results then arrive through the subscription made in Init.
		System.Action doAbort = () => {
			_gameWasAborted = true;
			WaitingForServerPanel.SetActive(true);
			_challengeController.AbortGame();
		};

		// A second back press while the back-opened alert is up closes it and aborts without
		// asking again.
		if (_abortConfirmationDialogOpenedThroughBackButton != null) {
			_abortConfirmationDialogOpenedThroughBackButton.Close();
			doAbort();
			return;
		}

		PauseMenu.SetActive(false);
		var message = Translation.Get("ALERT_ABORT_SOLO_MESSAGE");
		if (openedThroughBackButton) {
			// The hint is appended on a new line in italics using rich-text tags.
			message += Environment.NewLine + "<i>" + Translation.Get("HIT_BACK_AGAIN_TO_CONFIRM") + "</i>";
		}
		var alert = GolfMini.Alert.OkCancel(Translation.Get("ALERT_ARE_YOU_SURE_TITLE"), message, doAbort, Translation.Get("INGAME_ABORTGAME"), () => {
			// Cancel clears the back-button alert reference, logs the cancel with lane and stroke
			// count, and resumes play.
			_abortConfirmationDialogOpenedThroughBackButton = null;
			GolfMini.Analytics.CustomEvent("EighteenHolesAction",
				new Dictionary<string, object> { { "Action", "AbortCanceled" }, { "LaneNumber", _model.CurrentLaneNumber }, { "StrokeCount", (int)_laneModel.CurrentPlayerStrokeCount.GetValue(default(ObscuredInt))}}, false
			);
			Resume();
		}, Translation.Get("COMMON_CANCEL"));

		// Keeping the alert lets the next back press confirm it. The top window is also removed
		// from the back button manager's stack.
		if (openedThroughBackButton) {
			_abortConfirmationDialogOpenedThroughBackButton = alert;
			_backButtonManager.RemoveTopWindowFromStack();
		}
	}

	public void BackToMenu()
	{
		_challengeController.GoBackToStartup();
	}

	public void PlayNextCourse()
	{
		// The button is disabled so repeated taps send no extra requests; this view does not
		// re-enable it.
		NextCourseButtonGO.GetComponent<Button>().interactable = false;

		var currentCoursePosition = _rootModel.AllCourses.IndexOf(_model.Course);
		var thereIsAnotherCourse = currentCoursePosition + 1 < _rootModel.AllCourses.Count;

		if (thereIsAnotherCourse) {
			var nextCourse = _rootModel.AllCourses[currentCoursePosition + 1];
			// Recorded so an insufficient-funds retry requests this same course.
			_currentRequestedCourse = nextCourse;
			_challengeController.RequestGame(nextCourse);
		}
	}

	public void TryAgain()
	{
		// The button is disabled against repeated requests, and the current course is requested
		// again.
		TryAgainButtonGO.GetComponent<Button>().interactable = false;

		_currentRequestedCourse = _model.Course;
		_challengeController.RequestGame(_currentRequestedCourse);
	}

	public void UnlockNextCourse()
	{
		// _nextCourse is set only when the next course is locked, which is the only case in which
		// the course button calls this.
		CourseUnlockView.Show(_model.Course, _nextCourse);
	}

	public void WatchReplay()
	{
		_everyplayHelper.WatchLastReplay();
	}

}

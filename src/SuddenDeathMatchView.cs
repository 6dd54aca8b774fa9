/*
 * Shows the HUD and end-of-match screen for a one-lane ladder duel. Init stores the models and
 * controllers and subscribes to rule-controller and match-controller events: a sixth-stroke miss,
 * a finished turn, a win, a loss, a draw or a communication timeout each opens an alert, the
 * waiting panel or the end panel. These overlays are counted in _fullScreenUICount, which pauses
 * the level on the first increment and resumes it when the count returns to zero. _alertCount
 * keeps the pause and tee-off buttons disabled while any alert is open. Update drives the stroke
 * countdown, and shownEndGameUI fills the scores, rank and credit breakdown from the finished-game
 * response.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Talletra.PubSub;
using GolfMini.Model;
using GolfMini;
using GolfMini.Flow;
using Talletra.Flows;

public class SuddenDeathMatchView: MonoBehaviour
{
    public Text LaneName;

    public Text WaitingPlayerMessage;
    public Text StrokeCountLabel;

    public Text TimeLeftLabel;
    public GameObject StopWatch;

    public Text ScoresLabel;
    public Text RankingLabel;
    public Text PointsLabel;

    public Text XPLabel;
    public Text RegistrationFeeLabel;
    public Text RewardLossCompensationLabel;

    public Text BonusLabel;
    public Text AcesBonusLabel;
    public Text TotalLabel;
    public Text LeagueBonusLabel;
    public Text MultiplicatorBonusLabel;
    public Text FailedLanesLabel;

    public Button PauseButton;
    Button _teeingOffButton;

    public GameObject WaitingPlayerPanel;
    public GameObject EndMatchPanel;
    public GameObject MoneyContainer;
    public GameObject PauseMenu;
    public GameObject BonusDetailLayout;
    public GameObject VictoryTitleBanner;
    public GameObject DefeatTitle;

    /// <summary>
    /// Colour strings passed to ViewStringHelper for negative and positive values in the rank and
    /// credit labels.
    /// </summary>
    string _negativeColorString = "#EAEAEAFF";
    string _positiveColorString = "#96D890FF";

    RootModel _rootModel;
    System.Action _backToMenuButtonCallback;
    LadderMatchModel _ladderMatchModel;

    Talletra.IDelayedMethodInvoker _delayed;
    LevelController _levelController;
    LadderMatchController _matchController;
    /// <summary>
    /// Set after the first communication-timeout alert, so later timeouts go straight to their
    /// callback.
    /// </summary>
    bool _communicationTimeoutAlertAlreadyShown;

    /// <summary>
    /// Number of alerts currently open; the pause and tee-off buttons stay disabled while it is
    /// above zero.
    /// </summary>
    int _alertCount;
    /// <summary>
    /// Open overlays that keep the level paused; incrementFullScreenUI and decrementFullScreenUI
    /// must be called in pairs for it to return to zero.
    /// </summary>
    int _fullScreenUICount;

    GameLanePlay _laneModel;
    /// <summary>
    /// Holds the abort dialog only while one opened through the back button is showing, so the next
    /// back press confirms the surrender.
    /// </summary>
    GolfMini.Alert _abortConfirmationDialogOpenedThroughBackButton;
    GolfMini.BackButtonManager _backButtonManager;


    public void Init(LadderMatchModel ladderMatchModel,
        RootModel rootModel,
        GameLanePlay laneModel,
        LadderMatchController matchController,
        GameLaneRulesController laneRulesController,
        LadderLaneRulesController ladderLaneRulesController,
        LevelController levelController,
        Talletra.Flows.IFlowBuilder f,
        Talletra.IDelayedMethodInvoker delayed,
        GolfMini.BackButtonManager backButtonManager)
        {
        _rootModel = rootModel;
        _ladderMatchModel = ladderMatchModel;
        _delayed = delayed;
        _levelController = levelController;
        _matchController = matchController;
        _laneModel = laneModel;
        _backButtonManager = backButtonManager;

        LaneName.text = ladderMatchModel.Lane.DisplayName;

        // Found by name in the scene rather than through a serialized field; GameObject.Find
        // returns only active objects, so the button must be active when Init runs.
        _teeingOffButton = GameObject.Find("TeeingOffButton").GetComponent<Button>();
    
        WaitingPlayerPanel.SetActive(false);            
        EndMatchPanel.SetActive(false);
        PauseMenu.SetActive(false);
      
        // Hides the whole aces bonus row; shownEndGameUI reveals it only when the match had aces.
        hideCreditLabel(AcesBonusLabel);        

        BonusLabel.gameObject.SetActive(false);
        TimeLeftLabel.text = string.Empty;

        XPLabel.gameObject.SetActive(false);
        MoneyContainer.SetActive(false);

        hideCreditLabel(LeagueBonusLabel);  
        MultiplicatorBonusLabel.gameObject.SetActive(false);

        // Missing the sixth stroke opens an alert, and its OK hands control back to the lane rules
        // controller.
        f.NamedFlow("shows alert")
            .When(laneRulesController.PlayerJustMissedTheSixthStroke)
            .Do(() =>
            {
                alert(Language.Get("ALERT_MSG_SIXTH_STROKE_MISSED"),
                    Language.Get("ALERT_TITLE_SIXTH_STROKE_MISSED"),
                    laneRulesController.MoveOnAfterPlayerMissedSixthStroke);
            })
            .Execute();

        // When the local player finishes first, the waiting panel is shown and counted once, even
        // if this fires repeatedly.
        ladderLaneRulesController.OnPlayerFinishedHisTurn(() =>
        {
            if(!WaitingPlayerPanel.activeSelf)
            {
                WaitingPlayerPanel.SetActive(true);
                incrementFullScreenUI();
            }

        // The waiting message naming the opponent is filled in 0.001 seconds later through the
        // delayed invoker.
        delayed.InvokeLater(()=>{
            WaitingPlayerMessage.SetText(Translation.Get("OPPONENT_NOT_FINISHED_ON_LANE", ladderMatchModel.OpponentDisplayName));
        }, 0.001f);

        });

        // The callback that comes with the result is kept for BackToMenu to run when the player
        // leaves the end panel.
        matchController.ShowWinUI.Subscribe((res, callback) => {
            _backToMenuButtonCallback = callback;
            shownEndGameUI(true, res);
            
            });
        
        matchController.ShowLostUI.Subscribe((res, callback) =>
        {
            _backToMenuButtonCallback = callback;

            // Timeout losses show an explanatory alert first and open the end panel only after it
            // is dismissed. If a communication-timeout alert was already shown,
            // ShowCommunicationTimeoutAlert runs the callback at once and the panel opens
            // directly.
            if(res.EndMatchReason == "stroke timeout")
            {
                alert(Translation.Get("STROKE_TIMEOUT_ALERT_MSG"),
                    Translation.Get("STROKE_TIMEOUT_ALERT_TITLE"),
                    () =>
                    {
                        shownEndGameUI(false, res);
                    }
                    );
            }
            else if(res.EndMatchReason == "communication timeout")
            {
                Talletra.Logging.Logger.Current.Info("received lost message from server because of communication timeout");
                ShowCommunicationTimeoutAlert( () =>
                {
                    shownEndGameUI(false, res);
                }
                    );
            }
            else
                shownEndGameUI(false, res);
            });


        // A draw ends with an alert quoting the player's stroke count, and dismissing it runs the
        // controller's callback instead of opening the end panel.
        matchController.ShowDrawUI.Subscribe((res, callback) =>
        {
            Talletra.Logging.Logger.Current.Info("show draw ui called");

            alert(Translation.Get("LADDER_LANE_DRAW_MESSAGE",
                         getStrokeCountString(_rootModel.CurrentLadderMatch.CurrentPlayerStrokeCount)),
                Translation.Get("LADDER_LANE_DRAW_TITLE"),
                callback);

            // Closing the waiting panel releases the pause count it held.
            if(WaitingPlayerPanel.activeSelf)
            {
                WaitingPlayerPanel.SetActive(false);
                decrementFullScreenUI();
            }
            
            });

        matchController.ShowCommunicationTimeoutAlert.Subscribe(ShowCommunicationTimeoutAlert);


        // Keeps the stroke label in step with the current stroke number.
        laneModel.CurrentPlayerStrokeNumber.OnChange((strokeNumber) => {
            StrokeCountLabel.text = GolfMini.GolfMiniStringGenerator.NthStroke(strokeNumber, StrokeCountLabel.fontSize);
        }, true);

        // Back is ignored while waiting for the opponent. On the end panel it leaves to the menu;
        // otherwise it counts as an overlay and starts the surrender confirmation in back-button
        // mode.
        backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() =>
        {
            if (!WaitingPlayerPanel.activeInHierarchy)
            {
                if(EndMatchPanel.activeInHierarchy)
                {
                    BackToMenu();
                }
                else
                {
                    incrementFullScreenUI();
                    surrender(true);
                }
            }
        });
    }

    /// <summary>
    /// Each alert adds one to both counters and removes one when OK is pressed, before okCallback
    /// runs. With two alerts open, closing the first leaves the buttons disabled and the level
    /// paused until the second closes.
    /// </summary>
    void alert(string message, string title, System.Action okCallback)
    {
        _alertCount++;

        incrementFullScreenUI();

        if (_alertCount == 1)
        {
            PauseButton.interactable = false;
            _teeingOffButton.interactable = false;
        }

        GolfMini.Alert.Info( title, message, () => {

            _alertCount--;

            decrementFullScreenUI();

            if (_alertCount == 0)
            {
                PauseButton.interactable = true;
                _teeingOffButton.interactable = true;
            }

            okCallback();
        });
    }

    /// <summary>
    /// Shown at most once per view: both the match controller and the loss handler reach this, and
    /// any call after the first runs callback directly.
    /// </summary>
    public void ShowCommunicationTimeoutAlert(System.Action callback)
    {
        if(_communicationTimeoutAlertAlreadyShown)
            callback();
        else
        {
            _communicationTimeoutAlertAlreadyShown = true;
            alert( Translation.Get("COMMUNICATION_TIMEOUT_ALERT_MSG"),
            Translation.Get("COMMUNICATION_TIMEOUT_ALERT_TITLE"),
            callback);
        }
    }


    /// <summary>
    /// Balances the increment from shownEndGameUI, then runs the callback stored by the win or loss
    /// handler.
    /// </summary>
    public void BackToMenu()
    {
        decrementFullScreenUI();
        _backToMenuButtonCallback();
    }

    public void Pause()
    {
        incrementFullScreenUI();
        PauseMenu.SetActive(true);

        // A back press on the pause menu releases its pause count, and the callback returns false.
        _backButtonManager.AddNewlyOpenedForegroundWindow(PauseMenu, () =>
        {
            decrementFullScreenUI();
            return false;
        });
    }

    /// <summary>
    /// Undoes Pause's count; surrender also calls it once the confirmation is resolved.
    /// </summary>
    public void Resume()
    {       
        PauseMenu.SetActive(false);
        decrementFullScreenUI();
    }

    void Update()
    {
        // Toggles the stopwatch only when its state differs from the model's countdown flag.
        if (_laneModel.StrokeCountdownInProgress != StopWatch.activeSelf)
        {
            StopWatch.SetActive(_laneModel.StrokeCountdownInProgress);
        }

        if (_laneModel.StrokeCountdownInProgress)
        {
            // Seconds left are rounded up: with a start time of 100.0, 15 seconds available and
            // 107.3 now, 7.7 becomes 8 and the label reads "0 : 08". Once the time has passed, the
            // label stays at 0.
            int timeLeft = Mathf.CeilToInt(_laneModel.StrokeCountdownStartTime  + _laneModel.StrokeAvailableTime - Time.realtimeSinceStartup);
            
            if(timeLeft < 0)
                timeLeft = 0;

            TimeLeftLabel.text = string.Format("0 : {0:00}", timeLeft);
        }        
    }




    /// <summary>
    /// Pauses the level only for the first open overlay; further overlays just add to the count.
    /// </summary>
    void incrementFullScreenUI()
    {
        _fullScreenUICount++;
        if(_fullScreenUICount == 1)
            _levelController.PauseLevel();
    }
    /// <summary>
    /// Resumes the level only when the last counted overlay closes.
    /// </summary>
    void decrementFullScreenUI()
    {
        _fullScreenUICount--;
        if(_fullScreenUICount == 0)
            _levelController.ResumeLevel();
    }
    

    /// <summary>
    /// Passes false, so no press-back-again hint is added and the dialog is not stored for a
    /// back-button confirm.
    /// </summary>
    public void Surrender()
    {
        surrender(false);
    }

    /// <summary>
    /// Two-step back-button flow: the first call opens the confirmation with an extra line asking
    /// for another back press, stores the dialog and pops it from the back-button stack. The next
    /// back press then arrives here with the dialog stored and surrenders directly.
    /// </summary>
    void surrender(bool openedThroughBackButton)
    {
        if (_abortConfirmationDialogOpenedThroughBackButton != null)
        {
            _abortConfirmationDialogOpenedThroughBackButton.Close();
            _matchController.Surrender();
            Resume();
        }
        else
        {
            var message = Translation.Get("ALERT_ABORT_DUEL_MESSAGE");

            if (openedThroughBackButton)
                message += System.Environment.NewLine + "<i>" + Translation.Get("HIT_BACK_AGAIN_TO_CONFIRM") + "</i>";

            var dialog = Alert.OkCancel(Translation.Get("ALERT_ARE_YOU_SURE_TITLE"), message,
                                        () =>
                                        {
                                            _matchController.Surrender();
                                            Resume();
                                        },
                                        Translation.Get("MATCH_SURRENDER"),
                                        () => { _abortConfirmationDialogOpenedThroughBackButton = null; Resume(); },
                                        Translation.Get("COMMON_CANCEL"));

            if (openedThroughBackButton)
            {
                _abortConfirmationDialogOpenedThroughBackButton = dialog;
                _backButtonManager.RemoveTopWindowFromStack();
            }
        }      
    }   
     
    /// <summary>
    /// Runs at most once, guarded by the end panel's active state.
    /// </summary>
    void shownEndGameUI(bool isWinner, LadderGameFinishedResponse gameData)
    {
        if(!EndMatchPanel.activeSelf)
        {
            EndMatchPanel.SetActive(true);

            // The end panel takes over the pause count from the waiting panel: one increment for
            // the end panel, and one decrement if the waiting panel was open.
            incrementFullScreenUI();
            if (WaitingPlayerPanel.activeSelf)
            {
                WaitingPlayerPanel.SetActive(false);
                decrementFullScreenUI();
            }
            
            MoneyContainer.SetActive(true);

            bool showBonusLabel = false;

            // Aces decide whether the bonus section and the aces row are shown; the row's text is
            // set later, and only if AcesBonus is above zero.
            if (gameData.CreditsDetail.Aces > 0)
            {
                showBonusLabel = true;
                showCreditLabel(AcesBonusLabel);
            }

            if (showBonusLabel)
            {
                BonusDetailLayout.SetActive(true);
                BonusLabel.gameObject.SetActive(true);
            }

            // The labels are filled 0.001 seconds later through the delayed invoker.
            _delayed.InvokeLater(() =>{
                
                VictoryTitleBanner.SetActive(false);
                DefeatTitle.SetActive(false);

                if (isWinner)
                    VictoryTitleBanner.SetActive(true);
                else    
                    DefeatTitle.SetActive(true);

                var strokeStrings = new List<string>(_ladderMatchModel.PreviousLanesStrokeCounts.ConvertAll(s => s + "-" + s));

                // This lane's entry is "X-X" plus the translated reason when a reason is set;
                // otherwise it holds the two stroke counts, so 3 and 4 give "3-4". Entries are
                // joined with " / ", and an unrecognised reason throws inside this delayed call.
                if (!string.IsNullOrEmpty(gameData.EndMatchReason))
                {
                    var str = "X-X";

                    string endReason;
                    if (gameData.EndMatchReason == "surrender")
                    {
                        if (isWinner)
                            endReason = Translation.Get("USER_SURRENDERED_MINI_EXPLANATION", _ladderMatchModel.OpponentDisplayName);
                        else
                            endReason = Translation.Get("YOU_SURRENDERED_MINI_EXPLANATION");
                    }
                    else if (gameData.EndMatchReason == "stroke timeout")
                    {
                        endReason = Translation.Get("STROKE_TIMEOUT_MINI_EXPLANATION");
                    }
                    else if (gameData.EndMatchReason == "communication timeout")
                    {
                        endReason = Translation.Get("COMMUNICATION_TIMEOUT_MINI_EXPLANATION");
                    }
                    else
                        throw new System.NotImplementedException();

                    str += " (" + endReason + ")";

                    strokeStrings.Add(str);
                }
                else
                    strokeStrings.Add(_ladderMatchModel.CurrentPlayerStrokeCount + "-" + gameData.OtherPlayerStrokeCount);

                ScoresLabel.SetText(Translation.Get("SCORES_LABEL", string.Join(" / ", strokeStrings.ToArray())));

                string rankingsLabel = Translation.Get("RANK_LABEL", GolfMiniStringGenerator.NthNumber(gameData.Rank, RankingLabel.fontSize));

                // A negative RankDiff is shown as an up arrow with its magnitude, so -3 gives "▲3"
                // in the positive colour. A positive diff gets a down arrow, and zero adds
                // nothing.
                if(gameData.RankDiff < 0)
                {
                    rankingsLabel += " (" + ViewStringHelper.GetGreenString("▲" + (-gameData.RankDiff), _positiveColorString) + ")";
                }    
                else if(gameData.RankDiff > 0)
                {
                    rankingsLabel += " (" + ViewStringHelper.GetRedString("▼" + gameData.RankDiff, _negativeColorString) + ")";
                }

                RankingLabel.SetText(rankingsLabel);

                // The total is minus the registration fee, minus the failed-lane penalty when
                // lanes failed, plus the match compensation, plus the aces bonus when it is
                // positive. A fee of 50, a penalty of 10, compensation of 100 and an aces bonus of
                // 20 give 60; points are not part of it.
                var bonusCredits = 0;

                ViewStringHelper.SetLabelText_Translated(PointsLabel, "POINTS_LABEL", gameData.Points, gameData.PointsDiff, false, _negativeColorString, _positiveColorString);

                bonusCredits -= gameData.CreditsDetail.RegistrationFee;
                
                ViewStringHelper.SetLabelText_Translated(RegistrationFeeLabel, "ENDMATCH_REGISTRATIONFEE_DETAIL", null, -gameData.CreditsDetail.RegistrationFee, true, _negativeColorString, _positiveColorString);

                if (gameData.CreditsDetail.FailedLanes > 0)
                {
                    string stringId;
                    
                    if(gameData.CreditsDetail.FailedLanes == 1)
                        stringId = "ENDMATCH_FAILED_LANES_SINGULAR";
                    else
                        stringId = "ENDMATCH_FAILED_LANES_PLURAL";
                    
                    // The "<credits lost>" placeholder in the translated text becomes a {0} slot,
                    // and the negated penalty is passed alongside it.
                    ViewStringHelper.SetLabelText(FailedLanesLabel, Translation.Get(stringId, gameData.CreditsDetail.FailedLanes).Replace("<credits lost>", "{0}"), null, -gameData.CreditsDetail.FailedLanesCreditsPenlaty, true, _negativeColorString, _positiveColorString);

                    bonusCredits -= gameData.CreditsDetail.FailedLanesCreditsPenlaty;
                }
                else
                {
                    hideCreditLabel(FailedLanesLabel);
                }

                if (gameData.CreditsDetail.MatchCompensation > 0)
                {
                    if (isWinner)
                        ViewStringHelper.SetLabelText_Translated(RewardLossCompensationLabel, "ENDMATCH_WIN_PRIZE_DETAIL", null, gameData.CreditsDetail.MatchCompensation, true, _negativeColorString, _positiveColorString);
                    else
                        ViewStringHelper.SetLabelText_Translated(RewardLossCompensationLabel, "ENDMATCH_LOSS_COMPENSATION_DETAIL", null, gameData.CreditsDetail.MatchCompensation, true, _negativeColorString, _positiveColorString);
                }
                else
                    hideCreditLabel(RewardLossCompensationLabel);

                // Added whether or not the compensation row was shown.
                bonusCredits += gameData.CreditsDetail.MatchCompensation;

                if (gameData.CreditsDetail.AcesBonus > 0)
                {
                    // The singular and plural texts differ, and only the plural one receives the
                    // ace count.
                    if(gameData.CreditsDetail.Aces == 1)
                        ViewStringHelper.SetLabelText(AcesBonusLabel, Translation.Get("ENDMATCH_ACES_BONUS_DETAIL_SINGULAR").Replace("<credits won>", "{0}"), null, gameData.CreditsDetail.AcesBonus, true, _negativeColorString, _positiveColorString);
                    else
                        ViewStringHelper.SetLabelText(AcesBonusLabel, Translation.Get("ENDMATCH_ACES_BONUS_DETAIL_PLURAL", gameData.CreditsDetail.Aces).Replace("<credits won>", "{0}"), null, gameData.CreditsDetail.AcesBonus, true, _negativeColorString, _positiveColorString);
                    
                    bonusCredits += gameData.CreditsDetail.AcesBonus;
                }
               

                ViewStringHelper.SetLabelText_Translated(TotalLabel, "ENDMATCH_CREDIT_TOTAL", null, bonusCredits, true, _negativeColorString, _positiveColorString);
            

            }, 0.001f);

        }
    }


    void showCreditLabel(Text label)
    {
        // Toggles the object two levels above the label, so the label's whole row appears or
        // disappears with it.
        label.transform.parent.parent.gameObject.SetActive(true);
    }
    void hideCreditLabel(Text label)
    {
        label.transform.parent.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the message with the opponent's name, then the opponent's stroke phrase, then the
    /// player's own.
    /// </summary>
    string getLaneResultsString(GolfMini.LadderLaneResults res)
    {
        return Translation.Get("LADDER_LANE_RESULTS_MESSAGE", _rootModel.CurrentLadderMatch.OpponentDisplayName,                        
            getStrokeCountString(res.OtherPlayerStrokeCount),
            getStrokeCountString(_rootModel.CurrentLadderMatch.CurrentPlayerStrokeCount));
    }
    

    /// <summary>
    /// One stroke reads as an ace; any other count, zero included, uses the N-strokes text.
    /// </summary>
    string getStrokeCountString(int strokeCount)
    {
        if(strokeCount == 1)
            return Translation.Get("COMMON_PART_AN_ACE");
        return Translation.Get("COMMON_PART_N_STROKES", strokeCount);
    }
}

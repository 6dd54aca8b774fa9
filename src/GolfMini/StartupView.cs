/*
 * Drives the game's start menu. Init stores the controllers, models and services it is given,
 * subscribes to their events and puts the listed panels into the main-menu state. The button
 * handlers rely on the fields Init sets. Button handlers swap panels for course and track
 * selection, matchmaking, leaderboards, login and registration, and they register each opened
 * window with the back-button manager so the back key can close it. Online actions go through
 * executeIfConnected. It runs the action at once, or holds one pending action behind a reconnect
 * wait alert that Update or the socket receiver later resolve, or reports the server as
 * unavailable. Store-manifest and content-download alerts are coordinated through flags shared
 * between the event handlers.
 */
using System;
using System.Collections.Generic;

using System.Threading;


using System.Collections;

using Talletra;
using Talletra.Extensions;
using Talletra.Flows;
using Talletra.Logging;
using GolfMini.Model;
using Soomla.Profile;
using UnityEngine;
using UnityEngine.UI;
using Logger = Talletra.Logging.Logger;


namespace GolfMini
{
    /// <summary>
    /// Public fields are scene references assigned outside this code and are used without null
    /// checks. Private fields are filled by Init or by the event handlers below.
    /// </summary>
    public class StartupView : MonoBehaviour
    {
        private TrainingController _trainingController;
        private HotseatController _hotseatController;
        private iGUICode_startup _oldStartupUI;
        private LadderMatchController _ladderMatchController;

        #region UI widgets

        public GameObject MainPanel;
        public GameObject MatchMakingPanel;
        public GameObject MatchMakingThreePoints;
        public GameObject LetsGoButton;
        public Text OnlineDuelTitle;
        public Text MatchMakingSmallTitle;
        public Text MatchMakingInfoLabel;
        public Text DuelCourseText;
        public Image DuelCourseImage;

        public GameObject MatchMakingInfoPanel;
        public Color NobodyOnlineColor;

        public DuelLoadingView DuelLoadingView;
        public GameObject DuelBackButton;
        public GameObject ExitGamePanel;
        public GameObject LeaderboardContainer;
        public GameObject CourseRecordsContainer;
        public GameObject AccountPrompterPanel;
        public GameObject CreditsPanel;
        public GameObject WatchReplaysButton;

        #region Login screen

        public GameObject LoginScreen;
        public InputField LoginEmailField;
        public InputField LoginPasswordField;

        #endregion

        #region Register screen

        public GameObject RegisterScreen;
        public InputField RegisterEmailField;
        public InputField RegisterDisplayNameField;
        public InputField RegisterPasswordField;

        #endregion

        public Transform ShopButtonBannerTransform;

        public TrackSelectionView TrackSelectionView;
        public CourseSelectionView CourseSelectionView;

        public LoadingView LoadingView;
        public CourseUnlockView CourseUnlockView;
        public QuickGoldCreditsPurchaseView QuickGoldCreditsPurchaseView;
        public ChooseNicknameView ChooseNicknameView;
        public Image SoloBannerImage;
        public Image DuelBannerImage;
        public Sprite FreeBannerSprite;
        public Sprite TenCoinsBannerSprite;
        public Sprite FiftyPercentSprite;

        public Text PlayerNameLabel;
        public Text CreditsLabel;
        public Text GoldCreditsLabel;
        public Toggle AlreadyHasAccountToggle;
        public Text FacebookLabel;
        public Text GoogleLabel;
        public Text PasswordAccountLabel;
        public Button FacebookButton;
        public Button GoogleButton;
        public Image TransparentBackground;
        public Button ExitGameButton;
        public Button EighteenHolesButton;

        private ApplicationController _appController;
        private RootModel _rootModel;
        private IDelayedMethodInvoker _delayed;
        public LadderScoresView LadderScoresView;
        public CourseRecordsView CourseRecordsView;
        public NewsButtonView NewsButtonView;
        public NewsView NewsView;
        public PlayerCard PlayerCard;
        public PlayerCard OpponentPlayerCard;
        private APIAccessor _api;
        private Color _matchMakingInfoLabel_initColor;
        private EighteenHolesChallengeController _eighteenHolesController;
        private AccountController _accountController;
        private TutorialController _tutorialController;
        private SceneSwitcher _sceneSwitcher;
        private ShopController _shopController;
        private IPlatform _platform;

        /// <summary>
        /// Set to true by OnApplicationPause on any pause or resume.
        /// OpenFacebookPageOnAppOrUrlCoroutine reads it to decide whether the app link took the
        /// user out of the game.
        /// </summary>
        private bool _leftAppForFacebook = false;
        /// <summary>
        /// Set when content images are announced while a purchase restore is running. The
        /// PurchaseRestoreProcessDone handler clears it and starts the postponed download.
        /// </summary>
        private bool _waitingPurchaseRestoreFinishedForDownloadContent;
        private FeatureSwitches _featureSwitches;
        /// <summary>
        /// True from the moment the download prompt is confirmed until a progress report of zero
        /// images left. While it is true, new image notices restart the download without prompting
        /// again.
        /// </summary>
        private bool _contentDownloadUIInProgress = false;

        private DownloadedContentManager _downloadedContentManager;
        /// <summary>
        /// Non-null only while the manifest wait alert is shown, which keeps
        /// showRetrievingstoreManifestAlert from opening a second one.
        /// </summary>
        private Alert _retrievingStoreManifestWaitAlert;
        /// <summary>
        /// Index into RootModel.AllCourses of the course picked for training.
        /// TrackSelectionView_OnOpenLane reads it when a lane is opened.
        /// </summary>
        private int _currentlySelectedCourse;
        /// <summary>
        /// Set to false by TrainingModeClick and to true by EighteenHolesButtonClick. It decides
        /// whether a course pick starts a challenge or opens the track list.
        /// </summary>
        private bool _courseSelectionOpenForSolo;
        #endregion


        /// <summary>
        /// Remembered so that the insufficient-funds retry requests the same course again.
        /// </summary>
        private Course _currentRequestedCourse = null;
        /// <summary>
        /// Prevents a second download prompt from being stacked while one is open.
        /// </summary>
        private bool _showingDownloadPrompt;
        private ShopPuchaseNotifications _shopPuchaseNotifications;
        /// <summary>
        /// Id of the course last shown in the duel panel. SuddenDeathButton resets it to 0, so the
        /// first matchmaking info with a non-zero course id reloads the course text and thumbnail.
        /// </summary>
        private int _currentDuelCourseId;
        /// <summary>
        /// Stays at -1 until Init finishes. Update only applies its no-handshake timeout once this
        /// holds a real time.
        /// </summary>
        private float _startupViewInitTime = -1;
        private Preferences _preferences;
        private BackButtonManager _backButtonManager;
        /// <summary>
        /// Wait alert shown while one action is held until the socket reconnects. It is non-null
        /// only during that wait.
        /// </summary>
        private Alert _currentReconnectWaitAlert;
        /// <summary>
        /// The single action held by executeIfConnected. A newer request replaces an older one.
        /// </summary>
        private Action _actionWaitingForReconnect;
        private APISocket.APISocketMessageReceiver _sceneReceiver;
        /// <summary>
        /// One limit, in seconds, shared by the receiver's Timeout callback and the elapsed-time
        /// check in Update.
        /// </summary>
        private int _waitingForServerAlertTimeout = 12 /* seconds */;

        public void Init(TrainingController trainingController, HotseatController hotseatController,
            EighteenHolesChallengeController eighteenHolesController,
            TutorialController tutorialController, iGUICode_startup oldStartupUI,
            LadderMatchController ladderMatchController, RootModel rootModel,
            ApplicationController appController, APIAccessor api, IPlatform platform,
            AccountController accountController,
            IDelayedMethodInvoker delayed,
            IFlowBuilder f,
            PersistentPushReceiver persistentPushReceiver,
            SceneSwitcher sceneSwitcher,
            ShopController shopController,
            ShopPuchaseNotifications shopPuchaseNotifications,
            DownloadedContentManager downloadedContentManager,
            Preferences preferences,
            BackButtonManager backButtonManager)
        {
            _hotseatController = hotseatController;
            _eighteenHolesController = eighteenHolesController;
            _trainingController = trainingController;
            _tutorialController = tutorialController;
            _oldStartupUI = oldStartupUI;
            _ladderMatchController = ladderMatchController;
            _appController = appController;
            _rootModel = rootModel;
            _delayed = delayed;
            _api = api;
            _accountController = accountController;
            _sceneSwitcher = sceneSwitcher;
            _shopController = shopController;
            _platform = platform;
            _preferences = preferences;
            _featureSwitches = preferences.FeatureSwitches;
            _downloadedContentManager = downloadedContentManager;
            _shopPuchaseNotifications = shopPuchaseNotifications;
            _backButtonManager = backButtonManager;
            // Receiver whose open-and-authenticated and timeout callbacks resolve the reconnect
            // wait alert.
            _sceneReceiver = _api.Socket.SceneReceiver();
            
            // Looked up by name once and captured by the opponent-found handler below.
            var opponentFoundAudioSource = GameObject.Find("OpponentFoundAudioSource").GetComponent<AudioSource>();
            persistentPushReceiver.OnFreeGamesUpdated.Subscribe(refreshProfileCard);
            persistentPushReceiver.OnlineParamsUpdated.Subscribe(refreshProfileCard);

            // Switches the matchmaking panel into the accept state. The last call pops the top
            // back-stack entry, which at this point is normally the matchmaking panel registered
            // by SuddenDeathButton, so the back key stops cancelling matchmaking.
            _ladderMatchController.OnOpponentFound.Subscribe(opponentName =>
            {
                opponentFoundAudioSource.Play();
                MatchMakingSmallTitle.text = Translation.Get("OPPONENT_FOUND_TITLE");
                MatchMakingInfoPanel.SetActive(false);
                LetsGoButton.SetActive(true);
                MatchMakingThreePoints.SetActive(false);
                DuelBackButton.SetActive(false);

                _backButtonManager.RemoveTopWindowFromStack();
            });

            // Captured before any handler recolours the label, so later code can restore the
            // colour after NobodyOnlineColor was used.
            _matchMakingInfoLabel_initColor = MatchMakingInfoLabel.color;

            // Server refused an 18-hole game for lack of funds. The first callback retries with
            // the remembered course, and the second re-enables the 18-holes button.
            _eighteenHolesController.OnInsufficientFunds.Subscribe(() =>
            {
                // The request was answered: a course can be chosen again.
                _startChallengeAlreadyClicked = false;
                shopPuchaseNotifications.ShowInsufficientFundsUI(Translation.Get("ALERT_INSUFFICIENT_FUNDS_FOR_18HOLES"), 10, () =>
                {
                    _eighteenHolesController.RequestGame(_currentRequestedCourse);
                }, () =>
                    {
                        EighteenHolesButton.interactable = true;
                    });
            });

            // Init everything
            initLadderUI();

            // Only an incompatible server version produces an alert. A compatible newer version is
            // ignored here.
            _api.OnNewVersionAvailable += (isCompatible, serverVersion, clientVersion) =>
            {
                string message = Translation.Get("ALERT_MESSAGE_NEW_VERSION_AVAILABLE", serverVersion, clientVersion);
                if (!isCompatible)
                {
                    message = message + " " + Translation.Get("ALERT_MESSAGE_UPDATE_REQUIRED_FOR_ONLINE");
                    Alert.Info(Translation.Get("ALERT_TITLE_NEW_VERSION_AVAILABLE"), message);
                }
            };

            // Init the TrackSelectionView
            TrackSelectionView.OnClose += () =>
            {
                // The track list replaced the course list when it opened, so closing it brings the
                // course list back.
                CourseSelectionView.gameObject.SetActive(true);
            };

            TrackSelectionView.OnOpenLane += TrackSelectionView_OnOpenLane;
            
            // Init the CourseSelectionView
            CourseSelectionView.Init(rootModel.AllCourses, rootModel.Account, preferences);
            // Closing course selection returns to the main panel that both course-selection entry
            // points hid.
            CourseSelectionView.OnClose += enableStartupMenu;
            CourseSelectionView.OnUnlockedCourseSelected += CourseSelectionView_OnCourseSelected;

            // Register to AccountController
            accountController.OnUserWasLoggedIn.Subscribe(() =>
            {
                // After login the manifest may still be missing, so the wait alert is shown until
                // OnStoreManifestUpdated closes it.
                refreshProfileCard();
                showRetrievingstoreManifestAlert();
            });
            accountController.OnUserLoggedOut.Subscribe(refreshProfileCard);
            _rootModel.Account.CreditsUpdated.Subscribe(refreshProfileCard);
            _rootModel.Account.GoldCreditsUpdated.Subscribe(refreshProfileCard);
            // Besides the profile card, the player's own card is updated when the name changes
            // during matchmaking.
            _rootModel.Account.DisplayNameUpdated.Subscribe(() =>
            {
                refreshProfileCard();

                if (this.MatchMakingPanel.activeInHierarchy)
                {
                    this.PlayerCard.PlayerNameText.text = this._rootModel.Account.DisplayName;
                }
            });

            // Let's make sure we're in the right view
            MainPanel.SetActive(true);
            // Only MainPanel stays active. Every overlay, popup and selection view listed here
            // starts hidden.
            SoloBannerImage.gameObject.SetActive(false);
            DuelBannerImage.gameObject.SetActive(false);
            DuelLoadingView.gameObject.SetActive(false);
            ChooseNicknameView.gameObject.SetActive(false);
            MatchMakingPanel.SetActive(false);
            ExitGamePanel.SetActive(false);
            LeaderboardContainer.SetActive(false);
            CourseRecordsContainer.SetActive(false);
            AccountPrompterPanel.SetActive(false);
            TransparentBackground.gameObject.SetActive(false);
            this.TrackSelectionView.gameObject.SetActive(false);
            this.CourseSelectionView.gameObject.SetActive(false);
            this.NewsView.gameObject.SetActive(false);
			LoginScreen.SetActive(false);
            RegisterScreen.SetActive(false);

            // The replays button is shown only where Everyplay reports support.
            WatchReplaysButton.SetActive(Everyplay.IsSupported());
            ExitGameButton.gameObject.SetActive (false);

            // Init NewsView
            NewsButtonView.OnNewsButtonClick += () =>
            {
                // The news view is registered as a foreground window so the back key closes it and
                // reports the press as handled.
                NewsView.Open();
                _backButtonManager.AddNewlyOpenedForegroundWindow(NewsView.gameObject, () =>
                {
                    NewsView.Close();
                    return true;
                });

            };

            // Finally show the profile card
            refreshProfileCard();
            // Banner and card are drawn once here with the current model, before any update event
            // arrives.
            refreshShopButtonBanner();

            // A manifest arrival ends the wait alert and may change the shop banner's text, colour
            // or visibility.
            _shopController.OnStoreManifestUpdated.Subscribe(() =>
            {
                closeRetrievingStoreManifestAlert();
                refreshShopButtonBanner();
            });
            
            // Image-download notices are subscribed only after the loading view reports ready.
            // During a purchase restore the download is postponed and flagged instead.
            this.LoadingView.OnDisplayReady += () =>
            {
                if (_rootModel.Account.IsLoggedIn)
                {
                    showRetrievingstoreManifestAlert();
                }
                
                // Each notice carries the number of images to fetch, which
                // startAdditionnalContentDownload turns into a ball count.
                downloadedContentManager.OnImagesToDownload.Subscribe(imagesToDownload =>
                {
                    if (!shopPuchaseNotifications.IsPurchaseRestoreInProgress)
                    {
                        startAdditionnalContentDownload(imagesToDownload);
                    }
                    else
                    {
                        _waitingPurchaseRestoreFinishedForDownloadContent = true;
                    }
                });
            };

            shopPuchaseNotifications.PurchaseRestoreProcessDone += () =>
            {
                // Resumes a postponed download only when one was flagged and no in-app purchase
                // restores are still pending. It uses the manager's current queue size, not the
                // count from the earlier notice.
                if (_waitingPurchaseRestoreFinishedForDownloadContent && _shopController.PendingIapPurchaseRestoreCount == 0)
                {
                    _waitingPurchaseRestoreFinishedForDownloadContent = false;
                    startAdditionnalContentDownload(downloadedContentManager.ImageDownloadQueueSize);
                }
            };

            // Both forms call back with a progress-finished action once their fields pass
            // validation.
            var loginForm = LoginScreen.GetComponent<ValidatedForm>();
            loginForm.FormWasValidated += loginValidatedForm_FormWasValidated;

            var registerForm = RegisterScreen.GetComponent<ValidatedForm>();
            registerForm.FormWasValidated += registerValidatedForm_FormWasValidated;

            // Called after all handlers above are attached, so events raised from these calls find
            // them registered.
            _accountController.StartMenuLoaded();
            _shopController.StartMenuLoaded();

            Translation.OnTranslationsUpdated.Subscribe(onTranslationsUpdated);

            // A back press with no foreground window exits the game, except while matchmaking is
            // shown.
            _backButtonManager.BackHitWithoutForegroundWindow.Subscribe(() =>
            {
                if (!MatchMakingPanel.activeInHierarchy)
                {
                    ExitGame();
                }
            });

            // One of three paths that resolve the reconnect wait. The other two are the timeout
            // below and the polling in Update.
            _sceneReceiver.OnOpenAndAuthenticated(() =>
            {
                if (_currentReconnectWaitAlert != null)
                {
                    closeWaitReconnectBecauseConnectionOK();
                }
            });

            // Gives up on the pending action if the receiver times out while the wait alert is
            // still open.
            _sceneReceiver.Timeout(this._waitingForServerAlertTimeout, () =>
            {
                if (_currentReconnectWaitAlert != null)
                {
                    onReconnectWaitAlertTimeout();
                }
            });
            // From here on Update can measure how long the view has waited without a successful
            // handshake.
            _startupViewInitTime = Time.unscaledTime;
        }

        /// <summary>
        /// The action is copied and the field cleared before it runs. If the action itself calls
        /// executeIfConnected and parks a new action, that new action is not wiped afterwards.
        /// </summary>
        private void closeWaitReconnectBecauseConnectionOK()
        {
            _currentReconnectWaitAlert.Close();
            _currentReconnectWaitAlert = null;
            var actionWaitingForReconnect = _actionWaitingForReconnect;
            _actionWaitingForReconnect = null;
            actionWaitingForReconnect();
        }

        /// <summary>
        /// Drops the pending action without running it and replaces the wait alert with the
        /// server-unavailable alert.
        /// </summary>
        private void onReconnectWaitAlertTimeout()
        {
            _currentReconnectWaitAlert.Close();
            _currentReconnectWaitAlert = null;
            _actionWaitingForReconnect = null;
            showServerUnavailableAlert();
        }

        /// <summary>
        /// Polls while a reconnect wait alert is open. For example, with Init at 5.0 s and no
        /// handshake ever made, at 17.1 s the gap of 12.1 exceeds 12 and the wait times out. An
        /// open, authenticated socket instead runs the pending action.
        /// </summary>
        private void Update()
        {
            if (_currentReconnectWaitAlert != null)
            {
                if (!_api.SuccessfulHandshakeHasBeenMade && _startupViewInitTime >= 0)
                {
                    var now = Time.unscaledTime;
                    if (now - _startupViewInitTime > this._waitingForServerAlertTimeout)
                    {
                        onReconnectWaitAlertTimeout();
                    }
                }

                // Checked even right after the timeout branch. That branch nulls the alert but
                // does not return, so this still reads the socket state in the same frame.
                if (_api.Socket.IsOpen && _api.Socket.IsAuthenticated)
                {
                    closeWaitReconnectBecauseConnectionOK();
                }
            }
        }

        private void onTranslationsUpdated()
        {
            refreshShopButtonBanner();
        }

        /// <summary>
        /// Subscribes to every matchmaking event the ladder controller raises and maps each to
        /// panel changes or alerts.
        /// </summary>
        private void initLadderUI()
        {
            _ladderMatchController.OnMatchMakingInfoUpdate.Subscribe(info =>
            {
                // More than one active connection means someone else is online. For example, 3
                // connections with a pool of 1 shows "players online", then "nobody else looking",
                // then the in-match count.
                if (info.ActiveConnections > 1)
                {
                    MatchMakingInfoLabel.color = _matchMakingInfoLabel_initColor;
                    var matchMakingInfoLabel = Translation.Get("PLAYERS_ONLINE", info.ActiveConnections);

                    if (info.MatchMakingPoolCount > 1)
                    {
                        matchMakingInfoLabel += Environment.NewLine + Translation.Get("PLAYERS_LOOKING_FOR_OPPONENT", info.MatchMakingPoolCount);
                    }
                    else
                    {
                        matchMakingInfoLabel += Environment.NewLine + Translation.Get("NOBODY_ELSE_LOOKING_FOR_OPPONENT");
                    }
                    matchMakingInfoLabel += Environment.NewLine + Translation.Get("PLAYERS_IN_MATCH", info.PlayersInMatch);

                    MatchMakingInfoLabel.text = matchMakingInfoLabel;
                }
                else
                {
                    MatchMakingInfoLabel.color = NobodyOnlineColor;
                    MatchMakingInfoLabel.text = Translation.Get("NOBODY_ELSE_ONLINE");
                }

                // The course text and thumbnail are reloaded only when the course id differs from
                // the one last shown. This assumes the id exists in AllCourses.
                if(info.C != _currentDuelCourseId)
                {
                    _currentDuelCourseId = info.C;

                    var course = _rootModel.AllCourses.Find(x => x.Id == _currentDuelCourseId);
                    DuelCourseText.text = Translation.Get(course.TranslationKey);
                    DuelCourseImage.gameObject.SetActive(true);
                    DuelCourseImage.sprite = Resources.Load<Sprite>(course.ThumbnailPath);
                }
            });

            // The cancellation handlers below share one pattern. Hide the matchmaking UI, show an
            // alert, and return to the main panel when the alert is confirmed.
            _ladderMatchController.OnAcceptTimeout.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                Alert.Info(Translation.Get("ALERT_MATCH_CANCELED_TITLE"),
                           Translation.Get("ALERT_ACCEPT_TIMEOUT_MESSAGE"),
                           () => MainPanel.SetActive(true),
                           null);
            });

            // The opponent's name is read from the current ladder match model, so it must still be
            // set when this timeout fires.
            _ladderMatchController.OnOpponentAcceptTimeout.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                Alert.Info(Translation.Get("ALERT_MATCH_CANCELED_TITLE"),
                           Translation.Get("ALERT_OPPONENT_ACCEPT_TIMEOUT_MESSAGE", _rootModel.CurrentLadderMatch.OpponentDisplayName),
                           () => MainPanel.SetActive(true),
                           null);
            });

            // Being bumped out of matchmaking returns straight to the main panel without an alert.
            _ladderMatchController.BumpedOutOfMatchMakingOnRecoRefused.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                MainPanel.SetActive(true);
            });

            // Replaces the generic loading view with the duel loading view. SetAsLastSibling makes
            // the duel view draw above its siblings in the UI hierarchy.
            _ladderMatchController.OnStartMatch.Subscribe(() =>
            {
                LoadingView.gameObject.SetActive(false);
                DuelLoadingView.gameObject.SetActive(true);
                DuelLoadingView.transform.SetAsLastSibling();
                DuelLoadingView.Init(_rootModel);
            });

            // A broken connection only relabels the info text as connecting and leaves matchmaking
            // shown.
            _ladderMatchController.ConnectionBroken.Subscribe(() =>
            {
                displayConnectingOnMatchMakingInfoLabel();
            });

            _ladderMatchController.OnMatchCanceledBecauseConnectionPb.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                Alert.Info(Translation.Get("ALERT_MATCH_CANCELED_TITLE"),
                           Translation.Get("ALERT_MATCH_CANCELED_BECAUSE_CONNECTION_PB"),
                           () => MainPanel.SetActive(true),
                           null);
            });

            _ladderMatchController.OnMatchCanceledBecauseOpponentConnectionPb.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                Alert.Info(Translation.Get("ALERT_MATCH_CANCELED_TITLE"),
                           Translation.Get("ALERT_MATCH_CANCELED_BECAUSE_OPPONENT_CONNECTION_PB", _rootModel.CurrentLadderMatch.OpponentDisplayName),
                           () => MainPanel.SetActive(true),
                           null);
            });

            _ladderMatchController.OnBothAcceptTimeout.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                Alert.Info(Translation.Get("ALERT_MATCH_CANCELED_TITLE"),
                           Translation.Get("ALERT_BOTHPLAYERS_ACCEPT_TIMEOUT_MESSAGE"),
                           () => MainPanel.SetActive(true),
                           null);
            });

            // After the insufficient-funds UI, SuddenDeathButton is passed as the retry action, so
            // matchmaking restarts from scratch.
            _ladderMatchController.OnInsufficientFunds.Subscribe(() =>
            {
                hideAllMatchMakingUI();
                _shopPuchaseNotifications.ShowInsufficientFundsUI(Translation.Get("ALERT_INSUFFICIENT_FUNDS_FOR_MATCH_MESSAGE"), 10, SuddenDeathButton, () =>
                    {
                        MainPanel.SetActive(true);
                    });
            });
        }

        /// <summary>
        /// Appends the localized leaderboard title from the store manifest when the dictionary has
        /// entries. A null or empty dictionary leaves the plain title.
        /// </summary>
        private void updateMatchMakingTitle()
        {
            var dictionary = _rootModel.StoreManifest.LocalizedDuelLeaderboardTitle;

            if (dictionary != null && dictionary.Count > 0)
            {
                this.OnlineDuelTitle.text = Translation.Get("START_LADDER_MATCH") + " - " + Translation.SelectUsingLanguage(dictionary);
            }
            else
            {
                this.OnlineDuelTitle.text = Translation.Get("START_LADDER_MATCH");
            }
        }

        /// <summary>
        /// Handles a pick from the course list in one of two modes, chosen by
        /// _courseSelectionOpenForSolo.
        /// </summary>
        private void CourseSelectionView_OnCourseSelected(int courseIndex)
        {
            if (_courseSelectionOpenForSolo)
            {
                Action startChallenge = () =>
                {
                    // Guards against starting the challenge twice from repeated taps. The first
                    // tap sets the flag, and later taps do nothing until the server answers that
                    // funds are insufficient.
                    if (!_startChallengeAlreadyClicked)
                    {
                        _startChallengeAlreadyClicked = true;

                        //If the server does not reply in a timely manner, we're being proactive
                        //displaying "Waiting for server"
                        _delayed.InvokeLater(() =>
                        {
                            // If 0.7 s after the request the loading view is not yet active, a
                            // waiting-for-server alert is shown. If the game has already started
                            // loading, the alert is skipped.
                            if (!LoadingView.gameObject.activeInHierarchy)
                            {
                                Alert.Wait(Translation.Get("COMMON_TITLE_WAITING_FOR_SERVER"), string.Empty, true);
                            }
                        },
                            0.7f);

                        // courseIndex is a position in AllCourses, not a course id.
                        _currentRequestedCourse = _rootModel.AllCourses[courseIndex];

                        _eighteenHolesController.RequestGame(_currentRequestedCourse);
                    }
                };

                // Requires a connection, a login and, for token login, a display name. The
                // challenge may therefore run later from the reconnect wait or the nickname view.
                executeIfConnectedAndLoggedIn(Translation.Get("ALERT_MESSAGE_MUST_BE_LOGGED_IN_TO_START_CHALLENGE"), () => startChallenge(), null, true);
            }
            else
            {
                // Training mode: the course index is stored for TrackSelectionView_OnOpenLane, and
                // the course list is swapped for that course's lanes.
                _currentlySelectedCourse = courseIndex;
                CourseSelectionView.gameObject.SetActive(false);
                TrackSelectionView.Refresh(_rootModel.AllCourses[courseIndex].Lanes);
                TrackSelectionView.gameObject.SetActive(true);

                _backButtonManager.AddNewlyOpenedForegroundWindow(TrackSelectionView.gameObject, () =>
                {
                    TrackSelectionView.Close();
                    return true;
                });
            }
        }

        /// <summary>
        /// The first callback reports failure, the second success. Both end the form's progress
        /// state before any alert is shown.
        /// </summary>
        private void registerValidatedForm_FormWasValidated(Action progressFinishedCallback)
        {
            _accountController.Register(RegisterEmailField.text,
                RegisterDisplayNameField.text, RegisterPasswordField.text, (title, message) =>
                {
                    progressFinishedCallback();

                    // A failure alert appears only when both title and message are provided.
                    // Otherwise the failure is silent here.
                    if (message != null && title != null)
                    {
                        Alert.Info(title, message, null, null);
                    }
                },
                () =>
                {
                    progressFinishedCallback();

                    // Success
                    Alert.Info(Translation.Get("ALERT_TITLE_REGISTER_SUCCEEDED"),
                        Translation.Get("ALERT_MSG_REGISTER_SUCCEEDED"),
                        () =>
                        {
                            // Confirming the success alert closes registration and its dimmed
                            // background and returns to the main panel.
                            RegisterScreen.SetActive(false);
                            this.TransparentBackground.gameObject.SetActive(false);
                            MainPanel.SetActive(true);
                        }, null);
                });
        }

        /// <summary>
        /// The failure callback returns true when it showed an alert and false when title or
        /// message is missing. That value goes back to AccountController.Login.
        /// </summary>
        private void loginValidatedForm_FormWasValidated(Action progressFinishedCallback)
        {
            _accountController.Login(LoginEmailField.text, LoginPasswordField.text, (isInvalidCredentials, title, message) =>
                {
                    progressFinishedCallback();

                    if (message != null && title != null)
                    {
                        Alert.Info(title, message);
                        return true;
                    }
                    return false;
                },
                () =>
                {
                    progressFinishedCallback();

                    // Success
                    LoginScreen.SetActive(false);
                    this.TransparentBackground.gameObject.SetActive(false);
                    MainPanel.SetActive(true);
                });
        }

        /// <summary>
        /// Shows a "retrieving store manifest" alert.
        /// DOES NOTHING if the store manifest is up to date.
        /// </summary>
        private void showRetrievingstoreManifestAlert()
        {
            // Only a manifest version of zero or below counts as not yet retrieved. An alert that
            // is already open also suppresses a second one.
            if (_rootModel.StoreManifest.Version <= 0 && _retrievingStoreManifestWaitAlert == null)
            {
                _retrievingStoreManifestWaitAlert = Alert.Wait(Translation.Get("COMMON_TITLE_WAITING_FOR_SERVER"), Translation.Get("RETRIEVING_MANIFEST_MESSAGE"));
            }
        }

        /// <summary>
        /// Announces new content and starts its download, or restarts an ongoing download without
        /// asking again.
        /// </summary>
        private void startAdditionnalContentDownload(int imagesToDownload)
        {
            closeRetrievingStoreManifestAlert();

            // While a download's progress alert is up, the download is simply restarted.
            if (_contentDownloadUIInProgress)
            {
                _downloadedContentManager.StartDownloadingContent();
            }
            else if (!_showingDownloadPrompt)
            {
                // The image count is halved to a ball count. For example, 6 images give 3 balls
                // with the plural text, and 2 images give 1 with the singular. 1 image gives 0 and
                // uses the plural text.
                var ballsToDownload = imagesToDownload / 2;
                var ballsInfo = ballsToDownload == 1
                    ? Translation.Get("SINLGUAR_ONE_NEW_BALL")
                    : Translation.Get("PLURAL_NEW_BALLS", ballsToDownload);

                var message = Translation.Get("WILL_DOWNLOAD_CONTENT",ballsInfo);
                var note = Translation.Get("TAP_ANYWHERE_TO_CONTINUE");

                // Set before the alert opens, so notices arriving while the prompt is up are
                // dropped by the else-if above.
                _showingDownloadPrompt = true;

                Alert.Info(Translation.Get("DOWNLOAD_CONTENT_TITLE"), message, () =>
                {
                    _showingDownloadPrompt = false;
                    _contentDownloadUIInProgress = true;
                    _downloadedContentManager.StartDownloadingContent();

                    // Shows downloaded balls against the initial total. For example, with 3 balls
                    // to fetch and 4 images left, 4 / 2 = 2, so the text reads 1 of 3.
                    Func<int, string> progressMessageFormatter = (imagesLeft) =>
                    {
                        var balls = imagesLeft / 2;
                        return Translation.Get("DOWNLOADING_CONTENT") + Environment.NewLine +
                               Translation.Get("DOWNLOAD_PROGRESS_BALLS", ballsToDownload - balls, ballsToDownload);
                    };

                    var progressAlert = Alert.Wait(Translation.Get("DOWNLOAD_CONTENT_TITLE"), progressMessageFormatter(imagesToDownload));
                    // progressAlert is captured. Once a zero count closes it, the variable is set
                    // to null, so later progress events are ignored by this handler.
                    _downloadedContentManager.OnDownloadProgress.Subscribe(imagesLeft =>
                    {
                        if (progressAlert != null)
                        {
                            if (imagesLeft > 0)
                            {
                                progressAlert.UpdateMessage(progressMessageFormatter(imagesLeft));
                            }
                            else
                            {
                                _contentDownloadUIInProgress = false;
                                progressAlert.Close();
                                progressAlert = null;
                            }
                        }
                    });
                }, note);
            }
        }

        /// <summary>
        /// Safe to call when no alert is open. Called both when the manifest arrives and when a
        /// download starts.
        /// </summary>
        private void closeRetrievingStoreManifestAlert()
        {
            if (_retrievingStoreManifestWaitAlert != null)
            {
                _retrievingStoreManifestWaitAlert.Close();
                _retrievingStoreManifestWaitAlert = null;
            }
        }

        /// <summary>
        /// The banner is hidden first and shown again only when the shop switch is on and the
        /// manifest has banner info.
        /// </summary>
        private void refreshShopButtonBanner()
        {
            var bannerGameObject = ShopButtonBannerTransform.gameObject;
            var bannerInfo = _rootModel.StoreManifest.ShopBanner;
            bannerGameObject.SetActive(false);

            if (_featureSwitches.Shop.Value && bannerInfo != null)
            {
                bannerGameObject.SetActive(true);

                // Expects the banner's first child to hold the background Image and its second
                // child to hold the Text. The colour, text and font size are all picked by
                // language.
                var backgroundImage = ShopButtonBannerTransform.GetChild(0).GetComponent<Image>();
                backgroundImage.color = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerColor).ToColor();

                var textComponent = ShopButtonBannerTransform.GetChild(1).GetComponent<Text>();
                textComponent.text = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerText);
                textComponent.fontSize = Translation.SelectUsingLanguage(bannerInfo.LocalizedBannerFontSize);
            }
        }

        /// <summary>
        /// Opens the credit-pack section of the shop scene only when the shop switch is on.
        /// Otherwise it does nothing.
        /// </summary>
        public void GotoCreditPacks()
        {
            if (_featureSwitches.Shop.Value)
            {
                _sceneSwitcher.Switch("shop", "creditpacks");
            }
        }

        private void enableStartupMenu()
        {
            MainPanel.SetActive(true);
        }

        private void TrackSelectionView_OnOpenLane(int laneIndex)
        {
            // Uses the course index stored when the track list was opened.
            _trainingController.StartTraining (_currentlySelectedCourse, laneIndex);
        }

        /// <summary>
        /// Redraws name, credits and promo banners from the account model. Many account, login and
        /// push events call it.
        /// </summary>
        private void refreshProfileCard()
        {
            Logger.Current.Info("Refreshing profile card is user logged in ? {0}", _rootModel.Account.IsLoggedIn);
            if (_rootModel.Account.IsLoggedIn)
            {
                if (!String.IsNullOrEmpty(_rootModel.Account.DisplayName))
                {
                    PlayerNameLabel.SetText(_rootModel.Account.DisplayName);
                }
                else
                {
                    PlayerNameLabel.SetText(Translation.Get("COMMON_GUEST"));
                }

                CreditsPanel.SetActive(true);

                CreditsLabel.SetText(_rootModel.Account.Credits.ToString());
                GoldCreditsLabel.SetText(_rootModel.Account.GoldCredits.ToString());

                bool showSoloBanner = false;

                // Free games take precedence over the half-price promotion. Only one sprite can be
                // shown, and the banner is hidden when neither applies. The duel banner below
                // follows the same rule.
                if (_rootModel.Account.FreeSoloGamesLeft > 0)
                {
                    SoloBannerImage.sprite = FreeBannerSprite;
                    showSoloBanner = true;
                }
                else if (_rootModel.OnlineParams.HalfPricePromotionEnabled)
                {
                    SoloBannerImage.sprite = FiftyPercentSprite;
                    showSoloBanner = true;
                }

                SoloBannerImage.gameObject.SetActive(showSoloBanner);

                bool showDuelBanner = false;

                if (_rootModel.Account.FreeLadderGamesLeft > 0)
                {
                    DuelBannerImage.sprite = FreeBannerSprite;
                    showDuelBanner = true;
                }
                else if (_rootModel.OnlineParams.HalfPricePromotionEnabled)
                {
                    DuelBannerImage.sprite = FiftyPercentSprite;
                    showDuelBanner = true;
                }

                DuelBannerImage.gameObject.SetActive(showDuelBanner);
            }
            else
            {
                // A logged-out player shows as guest, with empty credit labels and the credits
                // panel hidden.
                PlayerNameLabel.SetText(Translation.Get("COMMON_GUEST"));
                CreditsLabel.SetText(String.Empty);
                GoldCreditsLabel.SetText(String.Empty);
                CreditsPanel.SetActive(false);
            }
        }
        
        /// <summary>
        /// Leaves MainPanel untouched. Callers restore it directly or from an alert callback.
        /// </summary>
        private void hideAllMatchMakingUI()
        {
            this.TransparentBackground.gameObject.SetActive(false);
            MatchMakingPanel.SetActive(false);
        }

        public void ShopButtonClick()
        {
            if (_featureSwitches.Shop.Value)
            {
                // The shop needs a connection and a login but not a display name.
                executeIfConnectedAndLoggedIn(Translation.Get("ALERT_MESSAGE_MUST_BE_LOGGED_IN_TO_OPEN_SHOP"), () =>
                {
                    _sceneSwitcher.Switch("shop", null);
                }, null, false);
            }
            else
            {
                Alert.Info(Translation.Get("SHOP_CLOSED_TITLE"), Translation.Get("SHOP_CLOSED_MESSAGE"));
            }
        }

        public void TrainingModeClick()
        {
            // Opens the course list in training mode. The back key closes it, and
            // CourseSelectionView.OnClose then restores MainPanel.
            MainPanel.SetActive(false);
            _courseSelectionOpenForSolo = false;
            this.CourseSelectionView.Show (true);
            _backButtonManager.AddNewlyOpenedForegroundWindow(CourseSelectionView.gameObject, () =>
            {
                CourseSelectionView.Close();
                return true;
            });
        }

        public void EighteenHolesButtonClick()
        {
            MainPanel.SetActive(false);
            // Same as training mode but in challenge mode, so a course pick requests an 18-hole
            // game.
            _courseSelectionOpenForSolo = true;
            CourseSelectionView.Show (false);
            _backButtonManager.AddNewlyOpenedForegroundWindow(CourseSelectionView.gameObject, () =>
            {
                CourseSelectionView.Close();
                return true;
            });
        }

        private void OpenFacebookPage()
        {
            // On iOS the coroutine tries the app link first. Other platforms go to the browser
            // directly.
            if (_platform.IsIOS)
            {
                StartCoroutine(OpenFacebookPageOnAppOrUrlCoroutine());
            }
            else
            {
                openFacebookPageOnBrowser();
            }
        }

        public void LeaderBoardsButtonClick()        
        {
            // Leaderboard data is refreshed only once the connection check passes.
            executeIfConnected(() =>
            {
                MainPanel.SetActive(false);
                LeaderboardContainer.SetActive(true);
                LadderScoresView.Refresh();

                _backButtonManager.AddNewlyOpenedForegroundWindow(LeaderboardContainer, () =>
                {
                    BackFromLeaderboards();
                    return true;
                });
            });
        }

        public void StartTutorial()
        {
            _tutorialController.StartTutorial();
        }

        public void BackFromLeaderboards()
        {
            LeaderboardContainer.SetActive(false);
            MainPanel.SetActive(true);
        }

        public void BackFromCourseRecords()
        {
            CourseRecordsContainer.SetActive(false);
            MainPanel.SetActive(true);
        }

        public void CourseRecordsButtonClick()
        {
            // Swaps the leaderboard for course records. The back key returns to MainPanel through
            // BackFromCourseRecords.
            executeIfConnected(() =>
            {
                LeaderboardContainer.SetActive(false);
                CourseRecordsContainer.SetActive(true);
                CourseRecordsView.Refresh();

                _backButtonManager.AddNewlyOpenedForegroundWindow(CourseRecordsContainer, () =>
                {
                    BackFromCourseRecords();
                    return true;
                });
            });
        }
        
        public void DuelButtonFromCourseRecods()
        {
            // Mirror of CourseRecordsButtonClick: course records are swapped back for the
            // leaderboard.
            executeIfConnected(() =>
            {
                LeaderboardContainer.SetActive(true);
                CourseRecordsContainer.SetActive(false);
                LadderScoresView.Refresh();

                _backButtonManager.AddNewlyOpenedForegroundWindow(LeaderboardContainer, () =>
                {
                    BackFromLeaderboards();
                    return true;
                });
            });
        }

        /// <summary>
        /// Starts online matchmaking after the connection, login and display-name checks pass.
        /// </summary>
        public void SuddenDeathButton()
        {
            Action startMatchMaking = () =>
            {
                // Resetting to 0 makes the next matchmaking info with a course id reload the
                // course text and image.
                this._currentDuelCourseId = 0;
                updateMatchMakingTitle();
                DuelCourseText.text = Translation.Get("COMMON_CONNECTING");
                DuelCourseImage.gameObject.SetActive(false);

                DuelBackButton.SetActive(true);
                MatchMakingThreePoints.SetActive(true);
                MainPanel.SetActive(false);
                TransparentBackground.gameObject.SetActive(true);
                MatchMakingPanel.SetActive(true);
                MatchMakingInfoPanel.SetActive(true);
                LetsGoButton.SetActive(false);
                displayConnectingOnMatchMakingInfoLabel();
                MatchMakingSmallTitle.text = Translation.Get("MATCH_MAKING_TITLE");
                PlayerCard.PlayerNameText.text = _rootModel.Account.DisplayName;
                PlayerCard.SetPoints(_rootModel.Account.LadderPoints);
                OpponentPlayerCard.SetUnknown();
                // The UI is put into the searching state before the controller starts, so match
                // events find the panel ready.
                _ladderMatchController.StartMatchMaking();

                // The back key cancels matchmaking. The entry is popped when an opponent is found.
                _backButtonManager.AddNewlyOpenedForegroundWindow(MatchMakingPanel, () =>
                {
                    CancelMatchMaking();
                    return true;
                });
            };

            executeIfConnectedAndLoggedIn(Translation.Get("ALERT_MESSAGE_MUST_BE_LOGGED_IN_TO_PLAY_ONLINE"), () => startMatchMaking(),
                null, true);
        }

        private void displayConnectingOnMatchMakingInfoLabel()
        {
            MatchMakingInfoLabel.color = _matchMakingInfoLabel_initColor;
            MatchMakingInfoLabel.SetText(Translation.Get("COMMON_CONNECTING"));
        }

        /// <summary>
        /// Tells the controller to stop before the panel is hidden and the main menu restored.
        /// </summary>
        public void CancelMatchMaking()
        {
            _ladderMatchController.CancelMatchMaking();
            hideAllMatchMakingUI();
            MainPanel.SetActive(true);
        }

        public void AcceptMatch()
        {
            _ladderMatchController.AcceptMatch();
            LetsGoButton.SetActive(false);
            MatchMakingThreePoints.SetActive(true);
            // The waiting title is set after a 0.001 s delay instead of on this call.
            _delayed.InvokeLater(() => MatchMakingSmallTitle.text = Translation.Get("WAITING_FOR_OPPONENT_TITLE"), 0.001f);
        }

        public void ExitGame()
        {
                // The exit panel is shown before the application controller is asked to exit.
                ExitGamePanel.SetActive(true);
                _appController.ExitGame();
        }

        public void ProfileCardClick()
        {
            showLoginPrompt();
        }

        private void showLoginPrompt()
        {
            // The account prompter is shown only when neither autologin nor token login is in use.
            // Otherwise the player is sent to nickname selection.
            var showAccountPrompter = !(_accountController.IsAutologinEnabled ||
                                        _preferences.Account.TokenLogin.Value);

            if (showAccountPrompter)
            {
                CourseSelectionView.gameObject.SetActive(false);
                MainPanel.SetActive(false);
                ShowAccountPrompt();
            }
            else
            {
                // The null argument gives ChooseNicknameView no action to run afterwards.
                ChooseNicknameView.Show(null);
                _backButtonManager.AddNewlyOpenedForegroundWindow(ChooseNicknameView.gameObject);
            }
        }

        public void AlreadyHaveAccountToggle()
        {
        }

        public void ConnectWithFacebook()
        {
            // Logs in through SoomlaProfile with an empty payload and no reward.
            SoomlaProfile.Login (Provider.FACEBOOK, string.Empty, null);
        }

        public void ConnectWithGoogle()
        {
            SoomlaProfile.Login (Provider.GOOGLE, string.Empty,  null);
        }

        public void LoginWithEmail()
        {
            // The prompter is swapped for the email login screen. CancelLoginScreen swaps back.
            AccountPrompterPanel.SetActive(false);
            LoginScreen.SetActive(true);
        }

        public void RegisterWithEmail()
        {
            // The prompter is swapped for the registration screen. CancelRegisterScreen swaps
            // back.
            AccountPrompterPanel.SetActive(false);
            RegisterScreen.SetActive(true);
        }

        public void CancelAccountPrompter()
        {
            // Leaves the prompter and its dimmed background and returns to the main panel.
            TransparentBackground.gameObject.SetActive(false);
            AccountPrompterPanel.SetActive(false);
            MainPanel.SetActive (true);
        }

        public void ShowAccountPrompt()
        {
            // MainPanel is not touched here. The caller hides it when needed.
            TransparentBackground.gameObject.SetActive(true);
            AccountPrompterPanel.SetActive(true);
        }

        public void CancelLoginScreen()
        {
            LoginScreen.SetActive(false);
            AccountPrompterPanel.SetActive(true);
        }

        public void CancelRegisterScreen()
        {
            RegisterScreen.SetActive(false);
            AccountPrompterPanel.SetActive(true);
        }
        
        public void WatchReplays()
        {
            Everyplay.Show();
        }

        private IEnumerator OpenFacebookPageOnAppOrUrlCoroutine()
        {
            // Cleared first so only a pause that happens after the app link is opened counts.
            _leftAppForFacebook = false;
            var tOpenFacebookApp = Time.unscaledTime;
            Application.OpenURL("fb://profile/000000000000000");
            yield return new WaitForSeconds(1f);
            // If no pause arrived within the 1 s wait, and less than 3 s passed overall, the app
            // link is assumed not to have opened and the browser page is used instead.
            if (!_leftAppForFacebook && (Time.unscaledTime - tOpenFacebookApp) < 3)
            {
                openFacebookPageOnBrowser();
            }
            // Reset so a later pause is not mistaken for this attempt.
            _leftAppForFacebook = false;
        }

        private static void openFacebookPageOnBrowser()
        {
            Application.OpenURL("https://www.facebook.com/ExamplePage");
        }

        void OnApplicationPause(bool isSuspendingApp)
        {
            // Any pause or resume counts as having left the app.
            _leftAppForFacebook = true;

            if (!isSuspendingApp)
            {   
                // Only resumes are timed. executeIfConnected treats the 10 s after a resume as a
                // reconnect window.
                _timeOfLastAppResume = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Zero means no resume has been seen, which disables the recent-resume check.
        /// </summary>
        private float _timeOfLastAppResume = 0;
        /// <summary>
        /// Cleared by the 18-hole insufficient-funds handler.
        /// </summary>
        private bool _startChallengeAlreadyClicked;

        /// <summary>
        /// Runs the action now when connected, parks it behind a reconnect wait when a reconnect
        /// looks likely, or reports the server as unavailable.
        /// </summary>
        private void executeIfConnected(Action action)
        {
            // With token login the socket must also be authenticated. Otherwise an open socket is
            // enough.
            if (!_api.Socket.IsOpen || (_preferences.Account.TokenLogin.Value && !_api.Socket.IsAuthenticated))
            {
                if (_api.IsServerVersionIncompatible)
                {
                    Alert.Info(Translation.Get("ALERT_TITLE_SERVER_UNAVAILABLE"), Translation.Get("ALERT_MESSAGE_UPDATE_REQUIRED_FOR_ONLINE"));
                    return;
                }

                // For example, a resume at 100 s and a call at 105 s give 5 s, which is below 10,
                // so the action waits for reconnection.
                var resumedFromBackgroundLessThanTenSecondsAgo = _timeOfLastAppResume > 0 && Time.unscaledTime - _timeOfLastAppResume < 10;

                // A reconnect in progress, working traffic within the last 10 s, or a recent
                // resume all lead to a wait instead of an immediate failure.
                if (_api.Socket.IsTryingToReconnect || _api.Socket.GetTimeSinceLastEvidenceOfWorkingConnection() < 10 || resumedFromBackgroundLessThanTenSecondsAgo)
                {
                    _actionWaitingForReconnect = action;

                    // A newer call replaces both the alert field and the pending action.
                    // Cancelling the alert clears both, so the action never runs.
                    _currentReconnectWaitAlert = Alert.Wait(Translation.Get("TITLE_CONNECTING_TO_SERVER"),
                        Translation.Get("MESSAGE_RECONNECTING"), true, () =>
                        {
                            _currentReconnectWaitAlert = null;
                            _actionWaitingForReconnect = null;
                        });
                }
                else
                {
                    showServerUnavailableAlert();
                }
            }
            else
            {
                action();
            }
        }

        private void showServerUnavailableAlert()
        {
            Alert.Info(Translation.Get("ALERT_TITLE_SERVER_UNAVAILABLE"), Translation.Get("ALERT_MESSAGE_SERVER_UNAVAILABLE"));
        }

        private void executeIfConnectedAndLoggedIn(string notLoggedInMessage, Action action, Action onLoginButtonClicked = null, bool displayNameRequired = true)
        {
            executeIfConnected(() =>
            {
                // With token login and a display name required, only the name is checked. The
                // nickname view receives the action to continue with.
                if (displayNameRequired && _preferences.Account.TokenLogin.Value)
                {
                    if (String.IsNullOrEmpty(_rootModel.Account.DisplayName))
                    {
                        ChooseNicknameView.Show(action);
                    }
                    else
                    {
                        action();
                    }
                }
                else
                {
                    // Otherwise a login is required, and a logged-out player gets the
                    // not-logged-in message instead.
                    if (!_rootModel.Account.IsLoggedIn)
                    {
                        ShowNotLoggedInMessage(notLoggedInMessage, onLoginButtonClicked);
                    }
                    else
                    {
                        action();
                    }
                }
            });
        }

        public void ShowNotLoggedInMessage(string notLoggedInMessage, Action onLoginButtonClicked = null)
        {
            // iOS gets an info alert with login instructions appended. Other platforms get
            // OK/Cancel, where OK runs the optional callback and then opens the login prompt.
            if (_platform.IsIOS)
            {
                Alert.Info(Translation.Get("ALERT_TITLE_NOT_LOGGED_IN"),
                    notLoggedInMessage + Environment.NewLine +  Translation.Get("ALERTPART_IOS_HOWTO_LOGIN"));
            }
            else
            {
                var cancel = Translation.Get("COMMON_CANCEL");
                Alert.OkCancel(Translation.Get("ALERT_TITLE_NOT_LOGGED_IN"), notLoggedInMessage,
                    () =>
                    {
                        if (onLoginButtonClicked != null)
                        {
                            onLoginButtonClicked();
                        }

                        showLoginPrompt();
                    }, Translation.Get("LOGIN_BUTTON"), null, cancel);
            }
        }
    }
}

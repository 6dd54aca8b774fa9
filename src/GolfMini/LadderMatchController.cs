/*
 * Drives a ladder match from matchmaking to its end over a socket. Public methods send the
 * player's actions, while handlers registered in the constructor turn server messages into scene
 * events and updates to the shared root model. A scene receiver handles matchmaking messages. When
 * "start match" arrives, a persistent receiver is created for the win, lost and draw results and a
 * client timeout, and then the lane scene is loaded. The current match lives in
 * RootModel.CurrentLadderMatch: it is created on "match", cleared on any cancel or accept timeout,
 * and cleared again on finish, which also drops the persistent receiver and returns to the startup
 * scene.
 */
using System;
using ClientServerCommon;
using Talletra;
using Talletra.Extensions;
using Talletra.Logging;
using GolfMini.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace GolfMini
{
    public class LadderMatchController
    {
        APIAccessor _apiAccessor;
        SceneSwitcher _sceneSwitcher;
        RootModel _rootModel;

        /// <summary>
        /// Static so that a receiver left by an earlier controller instance can still be found and
        /// cleared when a new instance is constructed.
        /// </summary>
        static APISocket.APISocketMessageReceiver _persistentReceiverForMatch;
        /// <summary>
        /// Holds the handlers for the matchmaking-phase messages; the match-result handlers are
        /// registered on the persistent receiver instead.
        /// </summary>
        APISocket.APISocketMessageReceiver _sceneReceiverForMatchMaking;

        /// <summary>
        /// The client-side timeout registered on match start uses this value plus 10, which gives
        /// 40 seconds with the default.
        /// </summary>
        int _serverCommunicationTimeout = 30; //In seconds.

        /// <summary>
        /// Only the win and lost handlers set this, and nothing in this class resets it to false
        /// afterwards.
        /// </summary>
        bool _endMatchMessageReceived; //Need this because both client- and server-side timeout
                                       //can trigger the end of match, but we need to trigger destruction
                                       //of the persistent receiver only once.

        public LadderMatchController(APIAccessor apiAccessor, SceneSwitcher sceneSwitcher, RootModel rootModel)
        {
            _apiAccessor = apiAccessor;
            _sceneSwitcher = sceneSwitcher;
            _rootModel = rootModel;
            // Clears any persistent receiver left by a previous controller before new handlers are
            // registered, so stale win, lost or draw handlers no longer receive messages.
            clearPersistentSocketReceiver();
            _sceneReceiverForMatchMaking = _apiAccessor.Socket.SceneReceiver();

            // All events are created before the handlers below are registered, because those
            // handlers invoke them.
            ShowCommunicationTimeoutAlert = new SceneEvent<Action>(auto: false);
            ShowDrawUI = new SceneEvent<LadderDrawResponse, Action>(auto: false);
            ShowLostUI = new SceneEvent<LadderLostResponse, Action>(auto: false);
            ShowWinUI = new SceneEvent<LadderWinResponse, Action>(auto: false);
            OnLaneFinishedByEitherPlayer = new SceneEvent(auto: false);
            OnOpponentFound = new SceneEvent<string>(auto: false);
            OnOpponentAccepted = new SceneEvent(auto: false);
            OnAcceptTimeout = new SceneEvent(auto: false);
            OnStartMatch = new SceneEvent(auto: false);
            OnMatchCanceledBecauseConnectionPb = new SceneEvent(auto: false);
            OnMatchCanceledBecauseOpponentConnectionPb = new SceneEvent(auto: false);
            OnOpponentAcceptTimeout = new SceneEvent(auto: false);
            OnBothAcceptTimeout = new SceneEvent(auto: false);
            OnInsufficientFunds = new SceneEvent(auto: false);
            BumpedOutOfMatchMakingOnRecoRefused = new SceneEvent(auto: false);
            ConnectionBroken = new SceneEvent(auto:false);

            OnMatchMakingInfoUpdate = new SceneEvent<MatchMakingInfo>(false);

            _sceneReceiverForMatchMaking.On("insufficient funds", () =>
            {
                OnInsufficientFunds.Invoke();
            });

            // res.C must match a loaded course id and LaneIndex must be a valid index into that
            // course's Lanes, because updateNextLane indexes them directly.
            _sceneReceiverForMatchMaking.On<LadderMatchResponse>("match", (LadderMatchResponse res) => 
            {
                Logger.Current.Info("A match was made by the server with opponent \"{0}\"", res.OtherPlayerName);
                _rootModel.CurrentLadderMatch = new LadderMatchModel()
                {
                    OpponentDisplayName = res.OtherPlayerName,
                    OpponentLadderPoints = res.OpponentLadderPoints,
                    CurrentMatchControllerInstance = this,
                    Course = _rootModel.AllCourses.Find(x => x.Id == res.C),
                };
                // Must run after CurrentLadderMatch is assigned, since updateNextLane reads and
                // writes that model.
                updateNextLane(res.LaneIndex);
                OnOpponentFound.Invoke(res.OtherPlayerName);
            });

            _sceneReceiverForMatchMaking.On<MatchMakingInfo>("match making info", (res) => 
            {
                OnMatchMakingInfoUpdate.Invoke(res);
            });

            // This and each following cancellation handler fire their event before clearing
            // CurrentLadderMatch, so listeners can still read the match while the event runs.
            _sceneReceiverForMatchMaking.On("accept timeout", () =>
            {
                OnAcceptTimeout.Invoke();
                _rootModel.CurrentLadderMatch = null;
            });

            _sceneReceiverForMatchMaking.On("match canceled on connection problem", () =>
            {
                OnMatchCanceledBecauseConnectionPb.Invoke();
                _rootModel.CurrentLadderMatch = null;
            });

            _sceneReceiverForMatchMaking.On("match canceled on opponent connection problem", () =>
            {
                OnMatchCanceledBecauseOpponentConnectionPb.Invoke();
                _rootModel.CurrentLadderMatch = null;
            });


            _sceneReceiverForMatchMaking.On("opponent accept timeout", () =>
            {
                OnOpponentAcceptTimeout.Invoke();
                _rootModel.CurrentLadderMatch = null;
            });

            _sceneReceiverForMatchMaking.On("both accept timeout", () =>
            {
                OnBothAcceptTimeout.Invoke();
                _rootModel.CurrentLadderMatch = null;
            });

            _sceneReceiverForMatchMaking.On("start match", () =>
            {
                // The result handlers live on this receiver rather than on the scene receiver; a
                // new receiver is assigned on each match start.
                _persistentReceiverForMatch = _apiAccessor.Socket.PersistentReceiver();

                // The win and lost handlers copy the new credits and ladder points into the
                // account, mark the end message as received, then show the result UI with
                // finishLadderMatch as its close action.
                _persistentReceiverForMatch.On<LadderWinResponse>("win", (res) => 
                {
                    OnLaneFinishedByEitherPlayer.Invoke();
                    _rootModel.Account.Credits = res.CreditsDetail.NewCredits;
                    _rootModel.Account.LadderPoints = res.Points;
                    _endMatchMessageReceived = true;
                    ShowWinUI.Invoke(res, finishLadderMatch);
                });

                _persistentReceiverForMatch.On<LadderLostResponse>("lost", (res) =>
                {
                    OnLaneFinishedByEitherPlayer.Invoke();
                    _rootModel.Account.Credits = res.CreditsDetail.NewCredits;
                    _rootModel.Account.LadderPoints = res.Points;
                    _endMatchMessageReceived = true;
                    ShowLostUI.Invoke(res, finishLadderMatch);
                });

                // A draw does not end the match: handleDrawMessage moves on to the next lane
                // instead of finishing.
                _persistentReceiverForMatch.On<LadderDrawResponse>("draw", handleDrawMessage);

                // When the timeout fires, the flag check suppresses the alert if a win or lost
                // message has already been handled; otherwise the alert's action finishes the
                // match.
                _persistentReceiverForMatch.Timeout(_serverCommunicationTimeout + 10, () => 
                {
                    if (!_endMatchMessageReceived)
                    {
                        Logger.Current.Info("Client communication timeout ends the match !!");
                        ShowCommunicationTimeoutAlert.Invoke(()=>
                        {
                            finishLadderMatch();
                        });
                    }
                });

                // The lane switched to is the one set by the "match" handler or by the last draw.
                OnStartMatch.Invoke();
                _sceneSwitcher.SwitchToLane(_rootModel.CurrentLadderMatch.Lane);
            });

            _sceneReceiverForMatchMaking.RecoRefused(() => 
            {
                BumpedOutOfMatchMakingOnRecoRefused.Invoke();
            });

            _sceneReceiverForMatchMaking.ConnectionBroken(() =>
            {
                ConnectionBroken.Invoke();
            });
        }

        public SceneEvent<LadderWinResponse, Action> ShowWinUI { get; set; }
        public SceneEvent<LadderLostResponse, Action> ShowLostUI { get; set; }
        public SceneEvent<LadderDrawResponse, Action> ShowDrawUI { get; set; }
        public SceneEvent OnLaneFinishedByEitherPlayer { get; set; }
        public SceneEvent<Action> ShowCommunicationTimeoutAlert { get; set; }
        public SceneEvent<string> OnOpponentFound { get; set; }
        public SceneEvent OnOpponentAccepted { get; set; }
        public SceneEvent OnAcceptTimeout { get; set; }
        public SceneEvent OnMatchCanceledBecauseConnectionPb { get; set; }
        public SceneEvent OnMatchCanceledBecauseOpponentConnectionPb { get; set; }
        public SceneEvent OnOpponentAcceptTimeout { get; set; }
        public SceneEvent OnStartMatch { get; set; }
        public SceneEvent OnBothAcceptTimeout { get; set; }
        public SceneEvent OnInsufficientFunds { get; set; }
        public SceneEvent BumpedOutOfMatchMakingOnRecoRefused { get; set; }
        public SceneEvent ConnectionBroken { get; set; }

        public SceneEvent<MatchMakingInfo> OnMatchMakingInfoUpdate { get; set; }

        /// <summary>
        /// Deserialized shape of the "match" message; C is looked up in AllCourses and LaneIndex
        /// selects the lane to play from that course.
        /// </summary>
        public class LadderMatchResponse 
        {
            public string OtherPlayerName { get; set; }
            public int OpponentLadderPoints { get; set; }
            public int LaneIndex { get; set; }

            public int C { get; set; } //Course ID
        }

        /// <summary>
        /// Clear is called before the field is nulled so the handlers on that receiver are dropped;
        /// when no receiver exists this does nothing.
        /// </summary>
        private static void clearPersistentSocketReceiver()
        {
            if (_persistentReceiverForMatch != null)
            {
                _persistentReceiverForMatch.Clear();
                _persistentReceiverForMatch = null;
            }
        }

        /// <summary>
        /// The draw UI's callback records the opponent's stroke count and advances to
        /// NextLaneIndex, so the model and scene stay on the current lane until the UI calls back.
        /// </summary>
        private void handleDrawMessage(LadderDrawResponse res)
        {
            OnLaneFinishedByEitherPlayer.Invoke();
            ShowDrawUI.Invoke(res, () =>
            {
                _rootModel.CurrentLadderMatch.PreviousLanesStrokeCounts.Add(res.OtherPlayerStrokeCount);
                updateNextLane(res.NextLaneIndex);
                _sceneSwitcher.SwitchToLane(_rootModel.CurrentLadderMatch.Lane);
            });
        }

        /// <summary>
        /// The persistent receiver is cleared first so no late result message acts on the match,
        /// which is set to null on the next step.
        /// </summary>
        private void finishLadderMatch()
        {
            clearPersistentSocketReceiver();
            _rootModel.CurrentLadderMatch = null;
            _sceneSwitcher.ReturnToStartupScene();
        }

        private string getLaneResultsString(LadderLaneResults res)
        {
            return Translation.Get("LADDER_LANE_RESULTS_MESSAGE",
                _rootModel.CurrentLadderMatch.OpponentDisplayName, 
                getStrokeCountString(res.OtherPlayerStrokeCount), 
                getStrokeCountString(_rootModel.CurrentLadderMatch.CurrentPlayerStrokeCount));
        }

        /// <summary>
        /// Exactly one stroke gives the ace phrase; any other count, including 0, gives the
        /// n-strokes phrase with the number.
        /// </summary>
        private string getStrokeCountString(int strokeCount)
        {
            if (strokeCount == 1)
                return Translation.Get("COMMON_PART_AN_ACE");
            else
                return Translation.Get("COMMON_PART_N_STROKES", strokeCount);
        }

        /// <summary>
        /// Requires CurrentLadderMatch and its Course to be set, and laneIndex to be within
        /// Course.Lanes, or the indexer throws.
        /// </summary>
        private void updateNextLane(int laneIndex)
        {
            _rootModel.CurrentLadderMatch.Lane = _rootModel.CurrentLadderMatch.Course.Lanes[laneIndex];
        }

        public void StartMatchMaking()
        {
            _apiAccessor.Socket.Send("find opponent");
        }

        public void CancelMatchMaking()
        {
            _apiAccessor.Socket.Send("cancel matchmaking");
        }

        /// <summary>
        /// Only raises lane-finished locally; the match itself ends through a later win or lost
        /// message or through the client timeout.
        /// </summary>
        public void Surrender()
        {
            _apiAccessor.Socket.Send("surrender");
            OnLaneFinishedByEitherPlayer.Invoke();
        }

        public void AcceptMatch()
        {
            _apiAccessor.Socket.Send("accept match");
        }

        public void StrokeStarted()
        {
            _apiAccessor.Socket.Send("stroke start");
        }

        public void BallHit()
        {
            _apiAccessor.Socket.Send("ball hit");
        }

        /// <summary>
        /// Ignored when no match is active, for example after a cancel or finish cleared
        /// CurrentLadderMatch; otherwise it stores the count, sends it and raises lane-finished.
        /// </summary>
        public void OnLaneFinished(int strokeCount)
        {
            if (_rootModel.CurrentLadderMatch != null)
            {
                _rootModel.CurrentLadderMatch.CurrentPlayerStrokeCount = strokeCount;
                _apiAccessor.Socket.Send("lane finished", strokeCount);
                OnLaneFinishedByEitherPlayer.Invoke();
            }
        }
    }

    /// <summary>
    /// Deserialized shape of the "match making info" message, forwarded unchanged through
    /// OnMatchMakingInfoUpdate.
    /// </summary>
    public class MatchMakingInfo
    {
        public int ActiveConnections { get; set; }
        public int MatchMakingPoolCount { get; set; }
        public int PlayersInMatch { get; set; }

        //Current course id
        public int C { get; set; }

    }

    public class LadderWinResponse : LadderGameFinishedResponse
    {
    }

    public class LadderLostResponse : LadderGameFinishedResponse
    {
    }

    /// <summary>
    /// Shared payload of the win and lost messages; their handlers apply only
    /// CreditsDetail.NewCredits and Points, and pass the whole response on to the UI.
    /// </summary>
    public class LadderGameFinishedResponse : LadderLaneResults
    {
        public int Rank { get; set; }
        public int RankDiff { get; set; }
        public int Points { get; set; }
        public int PointsDiff { get; set; }
        public string EndMatchReason { get; set; }
        public CreditsDetail CreditsDetail { get; set; }
    }

    /// <summary>
    /// Only NewCredits is written to the account here; the other fields reach the result UI inside
    /// the response.
    /// </summary>
    public class CreditsDetail
    {
        public int MatchCompensation { get; set; }
 
        public int Aces { get; set; }
        public int AcesBonus { get; set; }

        public int FailedLanes { get; set; }
        public int FailedLanesCreditsPenlaty { get; set; }

        public int RegistrationFee { get; set; }
        public int NewCredits { get; set; }
    }

    /// <summary>
    /// NextLaneIndex must be valid for the current course's Lanes, because the draw callback
    /// indexes them with it.
    /// </summary>
    public class LadderDrawResponse : LadderLaneResults
    {
        public int NextLaneIndex { get; set; }
    }

    /// <summary>
    /// Base of all three result messages, carrying the opponent's stroke count for the lane.
    /// </summary>
    public class LadderLaneResults
    {
        public int OtherPlayerStrokeCount { get; set; }
    }
}

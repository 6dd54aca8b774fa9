/*
 * Runs the online 18-hole challenge on top of the local game flow. RequestGame remembers the
 * course and asks the server over the socket, and the server's start message begins a
 * single-player local game for the account's display name. When the lane rules report all players
 * finished on the last lane, the first player's lane scores are sent. The result message updates
 * credits and unlocked courses and is passed on through OnChallengeResultsReceived.
 */
using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
    public class EighteenHolesChallengeController : BaseLocalGameController
    {
        public SceneEvent<ChallengeResult> OnChallengeResultsReceived = new SceneEvent<ChallengeResult>();
        public SceneEvent OnInsufficientFunds = new SceneEvent();

        private APIAccessor _api;
        private CourseRecordsController _courseRecordsController;

        private APISocket.APISocketMessageReceiver _sceneReceiver;
        private Course _courseForRequestedGame;

        public EighteenHolesChallengeController(
            RootModel rootModel,
            SceneSwitcher sceneSwitcher,
            APIAccessor api,
            CourseRecordsController highscoresController,
            LocalLaneRulesController localLaneRulesController) : base(rootModel, sceneSwitcher)
        {
            _log = Talletra.Logging.Logger.Current;
            _api = api;
            _courseRecordsController = highscoresController;

            // Handlers are keyed by the message names the server sends; an insufficient-funds
            // message only raises OnInsufficientFunds.
            _sceneReceiver = _api.Socket.SceneReceiver();

            _sceneReceiver.On<ChallengeResult>("18 holes challenge result", onChallengeResult);
            _sceneReceiver.On("start 18 holes challenge", onStartChallenge);
            _sceneReceiver.On("18 holes insufficient funds", ()=>
            {
                OnInsufficientFunds.Invoke();
            });

            // Without a lane rules controller no score is ever sent.
            if(localLaneRulesController != null)
            {
                localLaneRulesController.AllPlayersAreFinished += allPlayersAreFinished;                
            }
        }

        void onStartChallenge()
        {
            Analytics.CustomEvent("EighteenHolesAction", new Dictionary<string, object> { { "Action", "Start" } });
            var playerName = _rootModel.Account.DisplayName;
            // Uses the course stored by RequestGame, or the first of AllCourses when none was
            // stored.
            startLocalGame(new List<string> { playerName }, _courseForRequestedGame);
        }

        public void RequestGame(Course course)
        {
            _courseForRequestedGame = course;
            _api.Socket.Send("request 18 holes challenge");
        }

        /// <summary>
        /// Only notifies the server; unlike the base version it does not clear the game or leave
        /// the scene here.
        /// </summary>
        public override void AbortGame()
        {
            _api.Socket.Send("18 holes abandonned");
        }

        void onChallengeResult(ChallengeResult result)
        {
            _rootModel.Account.Credits = result.NewCredits;

            if(result.NextCourseWasJustUnlocked)
            {
                // The contains check avoids adding a course twice and raising CoursesUpdated for
                // an unchanged list.
                if(!_rootModel.Account.Courses.Contains(result.UnlockedCourseId))
                {
                    _rootModel.Account.Courses.Add(result.UnlockedCourseId);
                    _rootModel.Account.CoursesUpdated.Invoke();
                }
            }

            OnChallengeResultsReceived.Invoke(result);
        }

        void allPlayersAreFinished()
        { 
            // Scores are sent only when the current lane is the course's last, and only for
            // Players[0].
            if(isGameFinished())
            {
                _api.Socket.Send("18 holes score", _courseRecordsController.GetScoreToSend(
                    _game.Results.GetPlayerLaneScores(_game.Players[0]).ToArray(), _game.Course));
            }
        }
    }

    /// <summary>
    /// onChallengeResult reads NewCredits, NextCourseWasJustUnlocked and UnlockedCourseId; the rest
    /// is passed on to listeners.
    /// </summary>
    public class ChallengeResult
    {
        public ChallengeResult() {}
        public bool IsNewPersonalBest { get; set; }
        public bool IsNewWorldRecord { get; set; }
        public int UserCurrentPB { get; set; }
        public bool IsWorldRecordMatched { get; set; }
        public bool NextCourseWasJustUnlocked { get; set; }
        public int RegistrationFee { get; set; }
        public int UnlockedCourseId { get; set; }
        public int ScoreRewardMaxScore { get; set; }
        public int ScoreReward { get; set; }
        public int WorldRecordReward { get; set; }
        public int NewCredits { get; set; }
    }
}

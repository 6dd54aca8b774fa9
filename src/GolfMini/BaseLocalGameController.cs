/*
 * Runs a local game's lifecycle on the shared RootModel. Starting builds a new Game with a
 * zero-stroke result for every player on every lane and loads its first lane. Advancing moves lane
 * by lane until the last one, and finishing clears the current game and returns to the startup
 * scene. Subclasses call the protected start and finish methods.
 */
using System;
using System.Collections.Generic;
using GolfMini.Model;

namespace GolfMini
{
    public abstract class BaseLocalGameController
    {
        protected Game _game;
        protected SceneSwitcher _sceneSwitcher;
        protected Talletra.Logging.ILogger _log;
        protected RootModel _rootModel;

        public BaseLocalGameController(RootModel rootModel, SceneSwitcher sceneSwitcher)
        {
            _log = Talletra.Logging.Logger.Current;
            _rootModel = rootModel;
            // Captured once here; games made later by startLocalGame replace
            // RootModel.CurrentLocalGame but not this field.
            _game = _rootModel.CurrentLocalGame;
            _sceneSwitcher = sceneSwitcher;
        }

        public virtual void AbortGame()
        {
            finishGame();
        }

        public void RestartGame()
        {
            startLocalGame(_rootModel.CurrentLocalGame.Players, _rootModel.CurrentLocalGame.Course);
        }

        public void GoToNextLevel()
        {
            var lanes = _game.Course.Lanes;
            int currentIndex = lanes.IndexOf(_game.CurrentLane);

            // On the last lane the game ends instead of indexing past the end; e.g. with 18 lanes,
            // index 17 finishes and index 5 loads lane 6.
            if (isGameFinished())
            {
                finishGame();
            }
            else
            {
                _game.CurrentLane = lanes[currentIndex + 1];
                _sceneSwitcher.SwitchToLane(_game.CurrentLane);
            }
        }

        public void GoBackToStartup()
        {
            finishGame();
        }

        protected void startLocalGame(List<string> playerNames, Course course = null)
        {
            startLocalGame(playerNames.ConvertAll(playerName => new Player { Name  = playerName }), course);
        }

        protected void startLocalGame(List<Player> players, Course course = null)
        {
            // Without a course the first of AllCourses is used; the chosen course needs at least
            // one lane, since Lanes[0] is read below.
            if (course == null)
            {
                course = _rootModel.AllCourses[0];
            }

            _rootModel.CurrentLocalGame = new Game
            {
                Course = course,
                Players = players
            };

            var game = _rootModel.CurrentLocalGame;
            game.CurrentLane = game.Course.Lanes[0];

            game.Results = new GameResults
            {
                ResultsPerLane = game.Course.Lanes.ConvertAll(lane => {
                    return new LaneResults
                    {
                        Lane = lane,
                        ResultsPerPlayer = game.Players.ConvertAll(player =>
                        {
                            return new PlayerResultsOnLane { Player = player, Strokes = 0 };
                        })
                    };
                })
            };

            _sceneSwitcher.SwitchToLane(game.CurrentLane);
        }

        protected void finishGame()
        {
            _rootModel.CurrentLocalGame = null;
            _sceneSwitcher.ReturnToStartupScene();
        }

        protected bool isGameFinished()
        {
            var lanes = _game.Course.Lanes;
            int currentIndex = lanes.IndexOf(_game.CurrentLane);
            // A current lane not found in the list gives index -1, which counts as finished only
            // for an empty lane list.
            return currentIndex == lanes.Count-1;
        }
    }
}

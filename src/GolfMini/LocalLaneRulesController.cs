/*
 * Handles turn order for local multiplayer on one lane. It registers with the game lane
 * controller's turn-finished callback and writes the finishing player's stroke count into the
 * current lane results. It then either passes the lane to the next player in the list, resetting
 * the lane and raising CurrentPlayerIsFinishedWithLane, or, after the last player, clears the
 * current player and raises AllPlayersAreFinished. The model's CurrentPlayer is the shared state
 * that marks whose turn it is.
 */
using System;
using Talletra.Flows;
using Talletra.Logging;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
	public class LocalLaneRulesController
	{
		public event Action CurrentPlayerIsFinishedWithLane = delegate {}; // null ref warnings otherwise
		public event Action AllPlayersAreFinished = delegate {}; // null ref warnings otherwise
		
		LocalGameLanePlay _model;
		GameLaneRulesController _gameLaneController;
		ILogger _log;
		
		public LocalLaneRulesController(LocalGameLanePlay model, GameLaneRulesController gameLaneController)
		{
			_model = model;
			_gameLaneController = gameLaneController;
			
			_log = Logger.Current;
			
			// The handler gets the player's final score for the lane as its only argument.
			_gameLaneController.OnPlayerFinishedHisTurn(handlePlayerFinishedHisTurn);
			
			// Starts with the first player only when no turn is in progress, so Game.Players must
			// hold at least one player here.
			if(_model.CurrentPlayer == null)
			{
				_model.CurrentPlayer = _model.Game.Players[0];
			}
		}
		
		void handlePlayerFinishedHisTurn(int playerFinalScoreForLane)
		{
			_log.Info("handlePlayerFinishedHisTurn() started, is _model null ? {0}", _model == null);
			_log.Info("is _model.CurrentPlayer null ? {0}", _model.CurrentPlayer == null);
			
			var game = _model.Game;
			
			_log.Info("game retrieved, is null ? {0}", game == null);
			
			var players = game.Players;
			
			_log.Info("players retrieved, is null ? {0}", players == null);
			
			// A player not found in the list gives -1, which passes the check below and hands the
			// turn to players[0].
			var currentPlayerIndex = players.IndexOf(_model.CurrentPlayer);
			
			// CurrentLaneResults must already have an entry for the current player.
			var currentLaneResults = game.CurrentLaneResults[_model.CurrentPlayer];
			
			_log.Info("currentLaneResults retrieved, is null ? {0}", currentLaneResults == null);
			
			currentLaneResults.Strokes = playerFinalScoreForLane;
				
			// With three players, indexes 0 and 1 move on to the next player, while index 2 fails
			// 2 < 2 and ends the lane.
			if(currentPlayerIndex < players.Count - 1)
			{
				// current player isn't the last in players list
				
				// so, we advance it
				_model.CurrentPlayer = players[currentPlayerIndex + 1];
				
				// and we reset lane for next player
				_gameLaneController.ResetLane();
		
				// Raised after the advance and the reset, so subscribers already see the next
				// player and a fresh lane.
				CurrentPlayerIsFinishedWithLane();
			}
			else
			{
				// last of the players -> advance to next lane
				_model.CurrentPlayer = null;
				
				// With CurrentPlayer null, a controller built later on this model starts again
				// from Players[0].
				AllPlayersAreFinished();
			}
		}
	}
}

/*
 * Log sink that turns Error-level logs into reports: it notifies Bugsnag, then POSTs the message,
 * the in-memory log text, the client version and the player's name to the error-report endpoint.
 * Static time and count fields, shared by all instances, limit how often reports go out. SetApi
 * must be called before the first qualifying error, because the POST goes through _api.
 */
using System;
using Talletra.Logging;
using GolfMini.Model;
using UnityEngine;

namespace GolfMini
{
	public class ErrorRepoterLogRepo : ILogRepository
	{
		private APIAccessor _api;
		private InMemoryTextLogRepo _inMemoryTextLogRepo;
		private RootModel _rootModel;
		private static int _totalReportsSent;
		/// <summary>
		/// Starts at -5 so an error at startup passes the 3-second gap: 0 - (-5) = 5 &gt; 3.
		/// </summary>
		private static float _lastReportSendTime = -5f;

		public ErrorRepoterLogRepo(InMemoryTextLogRepo inMemoryTextLogRepo, RootModel rootModel)
		{
			_inMemoryTextLogRepo = inMemoryTextLogRepo;
			_rootModel = rootModel;
		}

		/// <summary>
		/// Setting this before logging skips the Bugsnag tab and notify calls on the next
		/// qualifying error; AddLog resets it to false after every log, qualifying or not.
		/// </summary>
		public static bool BugsnagActiveForNextReport {get; set;}

		void ILogRepository.AddLog (Log log)
		{
			float currentTime = Time.unscaledTime;

			// Don't send reports too quickly, and only send reports so many times
			if (currentTime - _lastReportSendTime > 3f && _totalReportsSent < 3 && log.Level == LogLevel.Error) {
				if (!BugsnagActiveForNextReport) {
					UnityLogHandler.AddBamlogsBugsnagTab(_inMemoryTextLogRepo);
					Bugsnag.Notify(new Exception(log.Message + "(ERROR LOG)"));
					BugsnagActiveForNextReport = true;
				}

				Logger.Current.Info("Sending error report...");

				string stackTrace = log.Message;

				if (_inMemoryTextLogRepo != null) {
					stackTrace += Environment.NewLine + Environment.NewLine + Environment.NewLine;
					stackTrace += "##################  LOG  ##################";
					stackTrace += Environment.NewLine + Environment.NewLine + _inMemoryTextLogRepo.CurrentLogText;

					// When the log was truncated, its first lines go in front, so the report
					// reads: first lines, marker, message, then the retained log.
					if (_inMemoryTextLogRepo.IsLogCut) {
						stackTrace = "LOG WAS CUT, HERE ARE THE FIRST LINES :" 
							+ Environment.NewLine + Environment.NewLine 
							+ _inMemoryTextLogRepo.FirstLinesOfLog 

							+ Environment.NewLine + Environment.NewLine

							+ "############## AND HERE IS THE LOG AFTER THE CUT ############## " 
							+ Environment.NewLine + Environment.NewLine 
							+ stackTrace;
					}
				}

				string username = string.Empty;

				if (_rootModel != null && _rootModel.Account != null && _rootModel.Account.IsLoggedIn) {
					username = _rootModel.Account.DisplayName;
				} else {
					username = "Guest";
				}

				_totalReportsSent++;

				_lastReportSendTime = currentTime;

				_api.POST<bool>(
					"error-report",
					new {
					    clientVersion = MainConfiguration.CurrentVersionString,
					    bugsnag = BugsnagActiveForNextReport,
					    username = username,
						details = stackTrace
					},
					delegate(bool res) {
						if (res) {
							Logger.Current.Info ("Report was sent successfully");
						} else {
							Logger.Current.Info ("Server error on sending report");
						}
					},
					delegate(int code) {
						Logger.Current.Info ("Client error on sending report");
						return true;
					}
				);
			}

			BugsnagActiveForNextReport = false;
		}

		void ILogRepository.CloseSection (LogSection section)
		{
		}

		void ILogRepository.OpenSection (LogSection section)
		{
		}

		public void SetApi (APIAccessor api)
		{
			_api = api;
		}
	}

}

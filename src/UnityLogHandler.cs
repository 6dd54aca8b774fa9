using System;
using Talletra.Logging;
using GolfMini;
using UnityEngine;

////
//Purpose of this script:
//  * Log Unity's own log message to TalletraLog
//  * Send the errors that we don't handle internally to Bugsnag
////

public class UnityLogHandler : MonoBehaviour
{
	private InMemoryTextLogRepo _inMemoryTextLogRepo;
	
	private void Awake ()
	{
		Application.RegisterLogCallback(HandleLog);
	}

	public void Init(InMemoryTextLogRepo inMemoryTextLogRepo)
	{
		_inMemoryTextLogRepo = inMemoryTextLogRepo;
	}

	/// <summary>
	/// Runs for every engine log message, including ones raised by the logger calls below.
	/// </summary>
	private void HandleLog(String logString, String stackTrace, LogType type)
	{
		Talletra.Logging.ILogger logger = Talletra.Logging.Logger.Current;

		// Only errors and exceptions attach the recent log text, and only after Init has supplied
		// a repository.
		if (type == LogType.Error || type == LogType.Exception)
		{
			if (_inMemoryTextLogRepo != null)
			{
				logger.Info("Error time for bugsnag");
				// Set before the report is sent, so the Bugsnag call below picks it up for this
				// error.
				ErrorRepoterLogRepo.BugsnagActiveForNextReport = true;
				AddBamlogsBugsnagTab(_inMemoryTextLogRepo);
			}
		}

		Bugsnag.HandleLogStatic(logString, stackTrace, type);

		// Asserts are deliberately not forwarded to the logger.
		switch (type) {
			case LogType.Assert:
				break;
			case LogType.Error:
				logger.Error(logString + Environment.NewLine + Environment.NewLine + stackTrace);
				break;
			case LogType.Exception:
				logger.Error(logString + Environment.NewLine + Environment.NewLine + stackTrace);
				break;
			case LogType.Log:
				logger.Info(logString);
				break;
			case LogType.Warning:
				logger.Warning(logString);
				break;
		}
	}

	/// <summary>
	/// Replaces the tab contents with the newest 2 KB of log text. For a 5000-character log,
	/// characters 2952 to 4999 are kept.
	/// </summary>
	public static void AddBamlogsBugsnagTab(InMemoryTextLogRepo inMemoryTextLogRepo)
	{
		string currentLogText = inMemoryTextLogRepo.CurrentLogText;
		int lastXCharacters = 2*1024; //The bugsnag logging metataken will cut away characters after its limit, but if we

		//cut characters here then we can specifiy which characters to keep.
		if (currentLogText.Length > lastXCharacters)
		{
			currentLogText = currentLogText.Substring(Math.Max(0,currentLogText.Length - lastXCharacters));
		}
		
		Bugsnag.ClearTab ("bamlogs");
		Bugsnag.AddToTab ("bamlogs", "latestlogs2kb", currentLogText);
	}
}

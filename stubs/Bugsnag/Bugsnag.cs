// Stand-in for the Bugsnag notifier's global Bugsnag class: sends nothing. Logs passed to
// HandleLogStatic are kept for tests to read; notifications and tabs are dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Bugsnag
{
    public class StandInLog
    {
        public string Message;
        public LogType Type;
    }

    // Stand-in only (tests): what the game gave the notifier.
    public static readonly List<StandInLog> StandInHandledLogs = new List<StandInLog>();

    public static string ReleaseStage { get; set; } = "production";

    public static void Notify(Exception e) { }

    public static void Notify(Exception e, string severity) { }

    public static void AddToTab(string tabName, string attributeName, string attributeValue) { }

    public static void ClearTab(string tabName) { }

    public static void HandleLogStatic(string logString, string stackTrace, LogType type)
    {
        StandInHandledLogs.Add(new StandInLog { Message = logString, Type = type });
    }

    /// <summary>Stand-in only: forgets the handled logs.</summary>
    public static void StandInReset()
    {
        StandInHandledLogs.Clear();
    }
}

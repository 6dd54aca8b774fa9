// Stand-in for the Bugsnag notifier's global Bugsnag class: keeps what it is given instead of sending
// it. Notify and error/exception logs passed to HandleLogStatic become reports (with a copy of the
// tabs at that moment); tabs, handled logs and the release stage are kept for tests to read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Bugsnag
{
    public class StandInReport
    {
        public Exception Exception;      // null for a report made from a log
        public string Message;
        public string StackTrace;
        public string Severity;
        public Dictionary<string, Dictionary<string, string>> Tabs;
    }

    public class StandInLog
    {
        public string Message;
        public string StackTrace;
        public LogType Type;
    }

    // Stand-in only (tests): what the game gave the notifier.
    public static readonly List<StandInReport> StandInReports = new List<StandInReport>();
    public static readonly List<StandInLog> StandInHandledLogs = new List<StandInLog>();
    public static readonly Dictionary<string, Dictionary<string, string>> StandInTabs = new Dictionary<string, Dictionary<string, string>>();

    public static string ReleaseStage { get; set; } = "production";

    public static void Notify(Exception e) { Notify(e, "warning"); }

    public static void Notify(Exception e, string severity)
    {
        if (e == null) return;
        report(e, e.Message, e.StackTrace ?? "", severity);
    }

    public static void AddToTab(string tabName, string attributeName, string attributeValue)
    {
        Dictionary<string, string> tab;
        if (!StandInTabs.TryGetValue(tabName, out tab)) StandInTabs[tabName] = tab = new Dictionary<string, string>();
        tab[attributeName] = attributeValue;
    }

    public static void ClearTab(string tabName) { StandInTabs.Remove(tabName); }

    public static void HandleLogStatic(string logString, string stackTrace, LogType type)
    {
        StandInHandledLogs.Add(new StandInLog { Message = logString, StackTrace = stackTrace, Type = type });
        if (type == LogType.Error || type == LogType.Exception) report(null, logString, stackTrace ?? "", "error");
    }

    /// <summary>Stand-in only: forgets reports, logs and tabs.</summary>
    public static void StandInReset()
    {
        StandInReports.Clear();
        StandInHandledLogs.Clear();
        StandInTabs.Clear();
    }

    private static void report(Exception e, string message, string stackTrace, string severity)
    {
        StandInReports.Add(new StandInReport
        {
            Exception = e,
            Message = message,
            StackTrace = stackTrace,
            Severity = severity,
            Tabs = StandInTabs.ToDictionary(t => t.Key, t => new Dictionary<string, string>(t.Value))
        });
    }
}

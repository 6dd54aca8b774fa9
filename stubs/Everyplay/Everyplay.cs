// Stand-in for the Everyplay SDK's global Everyplay class: supported, records nothing, shows nothing.
// It keeps what tests read (recording flag, replay and Show counts, last metadata), and raises
// ReadyForRecording(true) on the frame after a handler subscribes, as the SDK reports readiness later.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
    public delegate void ReadyForRecordingDelegate(bool enabled);

    private static ReadyForRecordingDelegate _readyForRecording;
    private static readonly List<ReadyForRecordingDelegate> _pendingReady = new List<ReadyForRecordingDelegate>();
    private static GameObject _dispatcher;

    public static event ReadyForRecordingDelegate ReadyForRecording
    {
        add
        {
            _readyForRecording += value;
            _pendingReady.Add(value);
            ensureDispatcher();
        }
        remove
        {
            _readyForRecording -= value;
            _pendingReady.Remove(value);
        }
    }

    // Stand-in only (tests): what the game told the SDK.
    public static int StandInPlayLastRecordingCount { get; private set; }
    public static int StandInShowCount { get; private set; }
    public static Dictionary<string, object> StandInLastMetadata { get; private set; }

    /// <summary>Stand-in only: forgets handlers, pending readiness, the recording flag and the counts.</summary>
    public static void StandInReset()
    {
        _readyForRecording = null;
        _pendingReady.Clear();
        _recording = false;
        StandInPlayLastRecordingCount = StandInShowCount = 0;
        StandInLastMetadata = null;
    }

    private static bool _recording;

    public static void SetDisableSingleCoreDevices(bool disable) { }
    public static bool IsSupported() { return true; }
    public static bool IsRecordingSupported() { return true; }
    public static bool IsRecording() { return _recording; }

    public static void StartRecording() { _recording = true; }
    public static void StopRecording() { _recording = false; }

    public static void SetMetadata(Dictionary<string, object> data)
    {
        StandInLastMetadata = data == null ? null : new Dictionary<string, object>(data);
    }

    public static void PlayLastRecording() { StandInPlayLastRecordingCount++; }
    public static void Show() { StandInShowCount++; }

    private static void ensureDispatcher()
    {
        if (_dispatcher != null) return;
        _dispatcher = new GameObject("Everyplay (stand-in)");
        Object.DontDestroyOnLoad(_dispatcher);
        _dispatcher.AddComponent<EveryplayStandInDispatcher>();
    }

    internal static void DeliverPending()
    {
        if (_pendingReady.Count == 0) return;
        var due = _pendingReady.ToArray();
        _pendingReady.Clear();
        foreach (var handler in due) handler(true);
    }
}

/// <summary>Delivers Everyplay's deferred callbacks once a frame (stand-in plumbing, not SDK API).</summary>
internal class EveryplayStandInDispatcher : MonoBehaviour
{
    private void Update() { Everyplay.DeliverPending(); }
}

// Stand-in for the OneSignal SDK's global OneSignal class: one player id and push token per install,
// made on first use and kept in PlayerPrefs under stand-in keys; GetIdsAvailable answers at once.
// The tags sent are kept for tests to read.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
    public delegate void IdsAvailable(string playerID, string pushToken);

    private const string PlayerIdKey = "StandIn.OneSignal.PlayerId";
    private const string PushTokenKey = "StandIn.OneSignal.PushToken";

    // Stand-in only (tests): what the game gave the SDK.
    public static readonly Dictionary<string, string> StandInTags = new Dictionary<string, string>();

    public static void Init(string appId, string googleProjectNumber) { }

    public static void GetIdsAvailable(IdsAvailable inIdsAvailable)
    {
        if (inIdsAvailable != null) inIdsAvailable(StandInPlayerId, StandInPushToken);
    }

    public static void SendTag(string key, string value) { StandInTags[key] = value; }

    /// <summary>Stand-in only: this install's player id (made and stored on first read).</summary>
    public static string StandInPlayerId { get { return stored(PlayerIdKey, () => Guid.NewGuid().ToString()); } }

    /// <summary>Stand-in only: this install's push token (made and stored on first read).</summary>
    public static string StandInPushToken { get { return stored(PushTokenKey, () => "standin-" + Guid.NewGuid().ToString("N")); } }

    private static string stored(string key, Func<string> make)
    {
        string value = PlayerPrefs.GetString(key, "");
        if (value.Length == 0)
        {
            value = make();
            PlayerPrefs.SetString(key, value);
        }
        return value;
    }
}

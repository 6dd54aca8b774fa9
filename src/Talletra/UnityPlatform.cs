/*
 * Answers the game's platform questions by reading Unity's Application and SystemInfo on every
 * access, so nothing is cached. IsMobile combines the Android, iOS and WP8 checks, and
 * IsTouchDevice reuses IsMobile. The Android API level is parsed only after IsAndroid holds.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Talletra
{
    /// <summary>
    /// IPlatform read from Unity's Application and SystemInfo.
    /// </summary>
    public class UnityPlatform : IPlatform
    {
        public bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        /// <summary>
        /// Parsed from SystemInfo.operatingSystem ("Android OS 4.4.2 / API-19 ..."); 0 when not
        /// on Android or not found.
        /// </summary>
        public int AndroidDeviceAPILevel
        {
            get
            {
                if (!IsAndroid)
                {
                    return 0;
                }
                // Only the first "API-" digits count. The null fallback keeps Regex.Match from
                // throwing, so a missing operatingSystem gives 0.
                var match = Regex.Match(SystemInfo.operatingSystem ?? "", @"API-(\d+)");
                return match.Success ? int.Parse(match.Groups[1].Value) : 0;
            }
        }

        public bool IsEditor
        {
            get { return Application.isEditor; }
        }

        public bool IsIOS
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public bool IsWP8
        {
            get { return Application.platform == RuntimePlatform.WP8Player; }
        }

        public bool IsTouchDevice
        {
            get { return IsMobile; }
        }

        public bool IsMobile
        {
            get { return IsAndroid || IsIOS || IsWP8; }
        }
    }
}

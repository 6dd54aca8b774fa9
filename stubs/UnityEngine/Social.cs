// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser: sign-in is
// refused; Authenticate calls back with false at once and counts the attempt for tests.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        string id { get; }
        string userName { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static readonly RefusingLocalUser _localUser = new RefusingLocalUser();

        public static ILocalUser localUser { get { return _localUser; } }

        /// <summary>Stand-in only: how many times Authenticate was called.</summary>
        public static int StandInAuthenticateCount { get; internal set; }

        private class RefusingLocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                StandInAuthenticateCount++;
                if (callback != null) callback(false);
            }

            public string id { get { return ""; } }
            public string userName { get { return ""; } }
        }
    }
}

// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms.ILocalUser: sign-in is
// refused; Authenticate calls back with false at once.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Every call returns the same single localUser object, whose id and userName are always empty.
    /// </summary>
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

        private class RefusingLocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null) callback(false);
            }

            public string id { get { return ""; } }
            public string userName { get { return ""; } }
        }
    }
}

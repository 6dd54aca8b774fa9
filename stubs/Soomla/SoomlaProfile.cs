// Stand-in for the Soomla Profile SDK (Soomla.Profile) and Soomla core's Reward: sign-in is refused.
// Login only records the attempt; nothing is raised (the game listens to no profile event).
using System.Collections.Generic;

namespace Soomla
{
    public abstract class Reward { }
}

namespace Soomla.Profile
{
    public enum Provider { FACEBOOK, GOOGLE }

    public class SoomlaProfile
    {
        /// <summary>Stand-in only: the providers Login was called with, in order.</summary>
        public static readonly List<Provider> StandInLoginAttempts = new List<Provider>();

        public static void Login(Provider provider, string payload = "", Reward reward = null)
        {
            StandInLoginAttempts.Add(provider);
        }
    }
}

// Stand-in for the Google Play Games plugin's GooglePlayGames.PlayGamesPlatform: Activate hands back
// the platform and changes nothing; sign-in goes through UnityEngine.Social.localUser, which refuses.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        private PlayGamesPlatform() { }

        public static PlayGamesPlatform Activate()
        {
            if (_instance == null) _instance = new PlayGamesPlatform();
            return _instance;
        }
    }
}

// Stand-in for the Google Play Games plugin's PlayGamesPlatform: initialising, activating and signing out are logged; the player is never signed in (UnityEngine.Social.localUser reports it).
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Debug.Log("[Google Play Games stand-in] InitializeInstance");
        }

        public static PlayGamesPlatform Activate()
        {
            Debug.Log("[Google Play Games stand-in] Activate");
            return Instance;
        }

        public void SignOut()
        {
            Debug.Log("[Google Play Games stand-in] SignOut");
        }
    }
}

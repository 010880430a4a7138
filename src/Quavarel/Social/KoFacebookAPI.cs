using System.Collections;
using Facebook.Unity;

namespace Quavarel.Social
{
    /// <summary>
    /// The state of the Facebook SDK: whether it is initialized, whether the player is signed in, and the access token.
    /// </summary>
    public static class KoFacebookAPI
    {
        public const string LOG_CATEGORY = "Facebook";

        private static bool initRequested;

        #region Properties
        /// <summary>
        /// Whether the SDK is initialized; the first ask starts its initialization.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                if (!FB.IsInitialized && !initRequested)
                {
                    initRequested = true;
                    FB.Init();
                }
                return FB.IsInitialized;
            }
        }

        public static bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        /// <summary>The player's access token, null when not signed in.</summary>
        public static AccessToken Token
        {
            get { return AccessToken.CurrentAccessToken; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Asks Facebook for a fresh access token and waits for the answer.
        /// </summary>
        public static IEnumerator RefreshCurrentAccessToken()
        {
            bool isWaiting = true;

            FB.Mobile.RefreshCurrentAccessToken(delegate(IAccessTokenRefreshResult result)
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoFacebookAPI] Could not refresh the access token: {0}", result.Error));
                }
                isWaiting = false;
            });

            while (isWaiting)
            {
                yield return null;
            }
        }
        #endregion
    }
}

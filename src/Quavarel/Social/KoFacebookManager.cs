/*
 * Waits during the game's load step until the Facebook SDK reports itself initialized, then marks
 * the manager as initialized and its load as complete. Reading KoFacebookAPI.IsInitialized is what
 * starts the SDK's initialization, so the load loop both triggers it and polls it. Login requests
 * the permissions in readPermissions and only logs the outcome.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Quavarel.Managers;

namespace Quavarel.Social
{
    /// <summary>
    /// Initializes the Facebook SDK when the game loads, and signs the player in on request.
    /// </summary>
    public class KoFacebookManager : KoLoadableManager<KoFacebookManager>, ILoadable
    {
        #region Fields
        /// <summary>
        /// This list is read at each Login call, so a change made before a call applies to that
        /// call.
        /// </summary>
        protected List<string> readPermissions = new List<string>() { "public_profile", "user_friends" };
        private LoadResponse loadResponse;
        #endregion

        #region Properties
        /// <summary>True once the SDK has been initialized.</summary>
        public bool InitCompleted { get; protected set; }
        #endregion

        #region ILoadable
        public IEnumerator BeginLoad()
        {
            // Polls once per frame with no timeout, so the load step waits as long as the SDK
            // takes.
            while (!KoFacebookAPI.IsInitialized)
            {
                yield return null;
            }

            InitCompleted = true;
            KoLogger.Log(KoFacebookAPI.LOG_CATEGORY, string.Format("[KoFacebookManager] Initialized. Logged in: {0}", FB.IsLoggedIn));

            loadResponse.loadComplete = true;
            loadResponse.success = true;
            loadResponse.message = string.Empty;
        }

        /// <summary>
        /// InitCompleted and the load response are left as they are.
        /// </summary>
        public void ResetData()
        {
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }
        #endregion

        #region Methods
        public bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        /// <summary>
        /// Asks the player to sign in to Facebook.
        /// </summary>
        public void Login()
        {
            FB.LogInWithReadPermissions(readPermissions, delegate(ILoginResult result)
            {
                // Cancelled is checked first, so a cancelled login is logged as cancelled even if
                // an error is also set.
                if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    KoLogger.Log(KoFacebookAPI.LOG_CATEGORY, string.Format("[KoFacebookManager] Login not completed: {0}", result.Cancelled ? "cancelled" : result.Error));
                }
                else
                {
                    // The token may be null here, so the user id falls back to a question mark.
                    KoLogger.Log(KoFacebookAPI.LOG_CATEGORY, string.Format("[KoFacebookManager] Logged in as {0}", KoFacebookAPI.Token != null ? KoFacebookAPI.Token.UserId : "?"));
                }
            });
        }
        #endregion
    }
}

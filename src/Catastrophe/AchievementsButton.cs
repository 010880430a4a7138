using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Opens the player's achievements, which the platform keeps (Google Play Games: the ids are in GPGSIds).
    /// </summary>
    public class AchievementsButton : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Whether an achievement holds a reward to claim in the game. The platform's achievements carry no reward in this game,
        /// so there is never one.
        /// </summary>
        public static bool AreThereUnclaimedAchievments()
        {
            return false;
        }

        /// <summary>Signs the player in to the platform, which then shows their achievements.</summary>
        public void Achievements()
        {
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate(success =>
                {
                    KoLogger.Log(string.Format("[AchievementsButton] Sign-in: {0}", success));
                    if (success)
                    {
                        Social.ShowAchievementsUI();
                    }
                });
            }
            else
            {
                Social.ShowAchievementsUI();
            }
        }
    }
}

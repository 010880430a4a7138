/*
 * Shows daily login progress in a popup: OnInitialize fetches the active login set from
 * DailyLoginManager, then Refresh claims today's reward when the manager reports it unclaimed and
 * fills the header, the two progress texts, the day entries and the background. GiveDailyReward
 * advances loginSetInstance.collectedRewards, which GetDailyLoginReplacements and the entry loop
 * then read.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WelcomePanelDailyLogin : UIPopupBase, IEventListener
{
    [SerializeField][Header("Daily Login")] protected Text daysLeftLabel = null;

    [SerializeField] protected Image dailyLoginImage = null;
    [SerializeField] protected Text dailyLoginLeftText = null;
    [SerializeField] protected Text dailyLoginRightText = null;
    [SerializeField] protected DailyLoginEntry[] dailyLoginEntries = null;
    [SerializeField] protected Image[] dailyLoginStars = null;

    /// <summary>
    /// Set by Initialize; while null, Refresh and GiveDailyReward do nothing.
    /// </summary>
    public LoginSetInstance loginSetInstance = null;

    // Overridden from UIPopupBase
    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        // Initialize must run first, because Refresh and the reward claim both return early while
        // loginSetInstance is null.
        Initialize();
        Refresh();
    }

    // Read in our active login set
    public void Initialize()
    {
        loginSetInstance = KoSingletonManager<DailyLoginManager>.Get.GetActiveLoginSetInstance();
    }

    public void Refresh()
    {
        if (loginSetInstance != null)
        {
            // Give out the reward if we haven't
            if (!KoSingletonManager<DailyLoginManager>.Get.IsTodaysRewardClaimed)
            {
                // Claiming before the texts are built means collectedRewards already includes
                // today when the day counts and completed entries are drawn.
                GiveDailyReward();
            }

            Dictionary<string, string> replacements = GetDailyLoginReplacements();
            // MissingReplacementsThrowErrors is turned off only for this translation and put back
            // to its earlier value right after, so other translations keep their setting.
            bool original = CatLocalizationManager.Get.MissingReplacementsThrowErrors;
            CatLocalizationManager.Get.MissingReplacementsThrowErrors = false;
            // The translated description is split at the first {STAR} only, into at most two
            // pieces: "Day 3 {STAR} of 7" gives "Day 3 " and " of 7", and any later {STAR} stays
            // in the second piece.
            string[] progressTexts = CatLocalizationManager.Get.TranslateWithReplacements(loginSetInstance.Data.descID, replacements).Split(new[] { "{STAR}" }, 2, System.StringSplitOptions.None);
            CatLocalizationManager.Get.MissingReplacementsThrowErrors = original;

            // Update out header based on progress
            if (daysLeftLabel != null)
            {
                daysLeftLabel.text = CatLocalizationManager.Get.TranslateWithReplacements(loginSetInstance.Data.titleID, replacements);
            }

            if (dailyLoginLeftText != null)
            {
                if (progressTexts.Length >= 1)
                {
                    dailyLoginLeftText.text = progressTexts[0];
                }
                else
                {
                    dailyLoginLeftText.text = string.Empty;
                }
            }
            if (dailyLoginRightText != null)
            {
                if (progressTexts.Length >= 2)
                {
                    dailyLoginRightText.text = progressTexts[1];
                }
                else
                {
                    dailyLoginRightText.text = string.Empty;
                }
            }

            // Update our daily login entries
            for (int i = 0; i < dailyLoginEntries.Length; ++i)
            {
                var entry = dailyLoginEntries[i];
                // Entries beyond the number of reward IDs are left unchanged.
                if (i < loginSetInstance.Data.rewardIDs.Count)
                {
                    var loginReward = KoSingletonManager<DailyLoginManager>.Get.GetLoginRewardData(loginSetInstance.Data.rewardIDs[i]);
                    if (loginReward != null)
                    {
                        Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(loginReward.atlasID, loginReward.spriteID);
                        entry.DayLabel = i + 1;
						// Days are shown 1-based, and an entry is complete when its zero-based
						// index is below collectedRewards: with 3 collected, entries 0 to 2 (days
						// 1 to 3) are complete.
						entry.IsComplete = loginSetInstance.collectedRewards > i;
                        entry.SetImage(sprite);
                    }
                    else
                    {
                        Debug.LogErrorFormat("[WelcomeBack] Refresh: Could not find login reward data with id \"{0}\"", loginSetInstance.Data.rewardIDs[i]);
                    }
                }
            }

            // Update our background image
            if (dailyLoginImage != null)
            {
                Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/WelcomeBackScreen/ui_atlas_welcome_back", loginSetInstance.Data.backgroundID);
                if (sprite != null)
                {
                    dailyLoginImage.sprite = sprite;
                }
            }
        }
    }

    // Give out our daily reward
    protected void GiveDailyReward()
    {
        if (loginSetInstance != null)
        {
            // Once every reward in the set is collected this does nothing.
            if (loginSetInstance.collectedRewards < loginSetInstance.Data.rewardIDs.Count)
            {
                // Get our daily reward id
                string rewardLoginID = loginSetInstance.Data.rewardIDs[loginSetInstance.collectedRewards];
                // The next reward is the one at index collectedRewards, so with 2 already
                // collected the third ID is claimed.
                var loginReward = KoSingletonManager<DailyLoginManager>.Get.GetLoginRewardData(rewardLoginID);

                // If its data cannot be found, neither the counter nor the claim time changes.
                if (loginReward != null)
                {
					// Advance our reward progress
					loginSetInstance.collectedRewards++;

					// Update the last time a collect reward was given to prevent the user from cheating
					// by changing the system time
					KoSingletonManager<Catastrophe.PlayerInfo>.Get.lastDailyRewardClaimed = KoTimeManager.CachedNow;

                    // Give out the reward
                    if (!KoSingletonManager<CatRewardManager>.Get.Award(loginReward, 0))
                    {
                        Debug.LogErrorFormat("[WelcomeBack] GiveDailyReward: Unable to award reward \"{0}\"", rewardLoginID);
                    }
                }
                else
                {
                    Debug.LogErrorFormat("[WelcomeBack] GiveDailyReward: Unable to find reward \"{0}\"", rewardLoginID);
                }
            }
        }
    }

    // Get replacement strings for all of our texts
    protected virtual Dictionary<string, string> GetDailyLoginReplacements()
    {
        string daysLeft = string.Empty;
        string daysComplete = string.Empty;
        string totalDays = string.Empty;

        if (loginSetInstance != null)
        {
			// Exactly one day collected picks the singular completed text with the plural
			// days-left text; with 7 rewards this gives days left "6" and completed "1".
			if( loginSetInstance.collectedRewards == 1 )
			{
				daysLeft = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_left_plural", "days", ( loginSetInstance.Data.rewardIDs.Count - loginSetInstance.collectedRewards ).ToString() );
				daysComplete = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_complete_single", "days", loginSetInstance.collectedRewards.ToString() );
			}
			else if( loginSetInstance.collectedRewards == loginSetInstance.Data.rewardIDs.Count - 1 )
			{
				// One day remaining picks the singular days-left text: with 7 rewards and 6
				// collected, days left is "1" and completed is "6".
				daysLeft = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_left_single", "days", ( loginSetInstance.Data.rewardIDs.Count - loginSetInstance.collectedRewards ).ToString() );
				daysComplete = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_complete_plural", "days", loginSetInstance.collectedRewards.ToString() );
			}
			else
			{
				// Every other count uses plural texts for both, including zero collected: with 7
				// rewards that gives days left "7" and completed "0".
				daysLeft = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_left_plural", "days", ( loginSetInstance.Data.rewardIDs.Count - loginSetInstance.collectedRewards ).ToString() );
				daysComplete = CatLocalizationManager.Get.TranslateWithReplacements( "daily_login_days_complete_plural", "days", loginSetInstance.collectedRewards.ToString() );
			}

            totalDays = loginSetInstance.Data.rewardIDs.Count.ToString();
        }

        // These keys are the replacement names used for both the title and the description in
        // Refresh.
        return new Dictionary<string, string>()
        {
            { "daysComplete", daysComplete },
            { "daysLeft", daysLeft },
            { "totalDays", totalDays },
        };
    }
}

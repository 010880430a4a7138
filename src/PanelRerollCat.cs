using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Handles the displaying and operation of the panel that allows the cat in the
/// ad spot to be rerolled.
/// </summary>
public class PanelRerollCat : UIPanelBase, IEventListener
{
	/// <summary>
	/// Event for when cat has successfully been rerolled
	/// </summary>
	public const string REROLL_RESULT = "RerollResult";
	
	
	#region Inspector variables
	/// <summary>
	/// The gameobject that is moved to its active position off screen.
	/// </summary>
	[SerializeField]
	protected GameObject rerollRoot;

	/// <summary>
	/// The component used to display the cost of rerolling.
	/// </summary>
	[SerializeField]
	protected CostComponent rerollCost;
	
	/// <summary>
	/// The black background used when the wait popup is on the screen
	/// </summary>
	[SerializeField]
	[Tooltip("The black background used when the wait popup is on the screen")]
	protected GameObject waitBlackground;
	#endregion Inspector variables
	
	
	#region Local variables
	/// <summary>
	/// The cat that is being rerolled, if any.
	/// </summary>
	protected CatInstance catToReroll = null;
	
	/// <summary>
	/// The args used to reveal the egg after a reroll.
	/// </summary>
	protected object[] boxRevealArgs;
	#endregion Local variables



    /// <summary>
    /// Can reroll if we have the generator working and either for ads with an ad ready or for HC and enough HC.
    /// </summary>
	public bool CanReroll
	{
        get
        {
            bool yes = false;
            // The cat must still be in the inventory, so a cat removed after the panel opened
            // cannot be rerolled.
            if (catToReroll != null && CatInventoryManager.Get.DoesItemExist(catToReroll, null))
            {
                double hardCost = KoSingletonManager<StaticVariables>.Get.GetDouble("RerollDiamondCost");

                // Ads are checked first; diamonds are only considered when the ad path is off or
                // no ad is ready.
                if (KoSingletonManager<StaticVariables>.Get.GetBool("rerollForAds")
                    && KoSingletonManager<CatAds>.Get.IsAdReady)
                {
                    yes = true;
                }
                else if (KoSingletonManager<StaticVariables>.Get.GetBool("rerollForHC")
                    && KoSingletonManager<PlayerInfo>.Get.HardCurrency >= hardCost)
                {
                    yes = true;
                }
            }

            return yes;
        }
	}
	
	
    /// <summary>
    /// Ask for a cat back and try to give it to the player.
    /// </summary>
    public void OnClickReroll()
    {
        // Takes the same order as CanReroll: an allowed and ready ad always wins over paying
        // diamonds.
        if (KoSingletonManager<StaticVariables>.Get.GetBool("rerollForAds")
            && KoSingletonManager<CatAds>.Get.IsAdReady)
        {
            // pause while ad is going on
            string descriptor = this.GetType().Name;
            // The pause is keyed by the type name, and OnAdClosed clears it with that same key.
            KoSingletonManager<PlayerInfo>.Get.SetPause(true, descriptor);

            if (waitBlackground)
            {
                waitBlackground.SetActive(true);
            }

            // show an ad, play the video, then close the ad and reduce the ad count
            KoSingletonManager<CatAds>.Get.ShowAd((successful) =>
                {
                    // No wait handle is passed, so only the black background is cleared when the
                    // ad closes.
                    OnAdClosed(successful, null, descriptor);
                },
                this.GetType().Name);

            // Found right after ShowAd. The own Canvas with overrideSorting draws the popup at
            // order 200 on TutorialLayer, and the GraphicRaycaster lets that canvas take clicks.
            // If no popup is found nothing changes.
            var wait = GameObject.FindObjectOfType<PopupSimpleWait>();
            if (wait)
            {
                var canvas = wait.gameObject.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingLayerName = "TutorialLayer";
                canvas.sortingOrder = 200;
                wait.gameObject.AddComponent<GraphicRaycaster>();
            }
        }
        else
        {
            // cost doesn't scale yet. It's a flat fee.
            double hardCost = KoSingletonManager<StaticVariables>.Get.GetDouble("RerollDiamondCost");
            var name = "reroll_gacha";
            AnalyticsManager.EconomyPurchaseAttempted(name, "PanelRerollCat", CurrencyType.Hard, hardCost);

            // With too few diamonds only the failure is reported; no reroll event is sent.
            if (KoSingletonManager<PlayerInfo>.Get.HardCurrency >= hardCost)
            {
                KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.Hard, -hardCost, name);
                KoEvents.DispatchEvent(REROLL_RESULT);
            }
            else
            {
                AnalyticsManager.EconomyPurchaseFailed(name, "not enough currency", CurrencyType.Hard, hardCost);
            }
        }
    }

    
    /// <summary>
    /// Handles successful completion of watching an ad and triggers a reroll.
    /// </summary>
    /// <param name="successful">Was the ad successfully watched.</param>
    public void OnAdClosed(bool successful, UIHandle waitHandle, string playerInfoPauseObject)
    {
        var rewardData = new AdRewardData();
        rewardData.ID = "reward_reroll";
        rewardData.Category = "reward_reroll";
        // AdEnded is sent whether or not the ad was watched to the end; its success flag tells the
        // two apart.
        KoEvents.DispatchEvent("AdEnded", rewardData, "Rewarded Video", successful);

        if (waitHandle != null)
        {
            Manager.DespawnHandle(waitHandle);
        }

        if (waitBlackground)
        {
            waitBlackground.SetActive(false);
        }

        if (successful)
        {
            KoEvents.DispatchEvent(REROLL_RESULT);
        }

        // Unpausing comes last, after the reroll event has been sent.
        KoSingletonManager<PlayerInfo>.Get.SetPause(false, playerInfoPauseObject);
    }
}

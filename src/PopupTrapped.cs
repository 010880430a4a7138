/*
 * Shows a trapped cat and lets the player free it with hard currency or a rewarded ad.
 * OnInitialize takes the cat's TickerSave from args[0], and Refresh sets the portrait and body
 * text from its ticker data. Update redraws the revive price and the countdown every frame and
 * closes the popup once the time runs out. Both purchase paths call Revive and then save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Catastrophe;

public class PopupTrapped : UIPopupBase {
	
	protected const string BODY_LOC			= "ui_trappedmaindesc";
	protected const string DESC_LOC			= "ui_trapped_desc";

	[SerializeField]
	protected Image catImage;

	[SerializeField]
	protected Text fullPriceLabel;

	[SerializeField]
	protected Text timeLeftLabel;

	[SerializeField]
	protected Text bodyLabel;
	[SerializeField]
	protected Text descLabel;

	protected UIHandle waitHandle;
	protected TickerSave tickerSave;

	protected double fullPrice;


	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);
		tickerSave = args[0] as TickerSave;
		Refresh();
	}

	protected void Refresh()
	{
		// A missing ticker entry only logs an error, leaving the portrait and body text unchanged.
		TickerInit tinit = MainGameBehaviour.Get.mMainGame.FindTickerInit(tickerSave.CatID);

		if(tinit != null)
		{
			Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(tinit.catData.catPortraitAtlas, tinit.catData.portraitSpriteID);
			if (sprite != null)
			{
				catImage.sprite = sprite;
			}
			else
			{
				Debug.LogErrorFormat("[PopupTrapped] Refresh: Could not find the sprite \"{0}\"", tinit.catData.portraitSpriteID);
			}

			string catName = CatLocalizationManager.Get.Translate(tinit.catData.name);

			bodyLabel.text = CatLocalizationManager.Get.Translate(BODY_LOC, new Dictionary<string, string> { { "catname", catName } });
		}
		else
		{
			Debug.LogErrorFormat("[PopupTrapped] Refresh: Could not find the ticker data for the cat \"{0}\"", tickerSave.CatID);
		}
	}

	protected void Update()
	{
		// The price is rounded up after a cast to float: a cost of 12.3 shows as 13.
		// ClickForPurchase compares and charges this same value.
		fullPrice = Mathf.Ceil((float)tickerSave.ReviveCost);
		descLabel.text = CatLocalizationManager.Get.Translate(DESC_LOC, new Dictionary<string, string>{{"amount", fullPrice.ToString()}});
		fullPriceLabel.text = MathTools.CreateFriendlyNumString(fullPrice);

		int hours;
		int minutes;
		int seconds;

		UITools.EncodeTime(tickerSave.DeathTimeRemaining, out hours, out minutes, out seconds);

		// Each part is padded to two digits, so 1 h 5 min 9 s shows as 01:05:09.
		string time = string.Format("{0:D2}:{1:D2}:{2:D2}",hours,minutes,seconds);
		timeLeftLabel.text = time;

		if(tickerSave.DeathTimeRemaining <= 0d)
		{
			AnimateAndClose();
		}

	}
	public void ClickForPurchase()
	{
		// The tag ties the analytics events and the currency change to this cat.
		string purchaseTag = string.Format("untrap_{0}", tickerSave.CatID);

		AnalyticsManager.EconomyPurchaseAttempted(purchaseTag, "ClickForPurchase", CurrencyType.Hard, fullPrice);

		bool canPurchase = PlayerInfo.Get.GetCurrency(CurrencyType.Hard) >= fullPrice;
		if (canPurchase)
		{
			PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard, -fullPrice, purchaseTag);

			tickerSave.Revive();

			CatSerializationManager.Get.Save(0);
		}
		else
		{
			AnalyticsManager.EconomyPurchaseFailed(purchaseTag, "not enough currency", CurrencyType.Hard, fullPrice);

			// The shortfall is passed on: a price of 50 with 30 held reports 20.
			StartCoroutine(GlobalUI.Get.NotEnoughCurrency("Hard", fullPrice - PlayerInfo.Get.GetCurrency(CurrencyType.Hard)));
		}
	}

	public void ClickForAd()
	{
		CatAds.Get.ShowAd(AdFinishedWithResult, GetType().Name);
	}

	/// <summary>
	/// A cancelled wait is handled as a failed ad.
	/// </summary>
	protected void AdCancelled(PopupSimpleWait waitEntity)
	{
		AdFinishedWithResult(false);
	}

	protected void AdFinishedWithResult(bool successful)
	{
		AdRewardData data = new AdRewardData();
		data.ID = "reward_reroll";
		data.Category = "reward_reroll";

		if (successful)
		{
			tickerSave.Revive();
				
			CatSerializationManager.Get.Save(0);
		}
		//Failure
		else
		{
			string title = CatLocalizationManager.Get.Translate("adFail_ttl");
			string body = CatLocalizationManager.Get.Translate("adFail_body");
				
			IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay");
			GlobalUI.Get.FullscreenUI.Spawn(proto, new object[]{title, body});
		}

		// Sent on success and failure alike; PopupVideoAds refreshes when it receives this event.
		KoEvents.DispatchEvent("AdEnded", new object[] { data, "Rewarded Video", successful });
	}
}

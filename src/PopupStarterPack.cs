/*
 * Shop popup for one offer, a starter pack by default. Arguments can replace the item id, the
 * contents text key and the original-price key. Initialization totals the pack's rewards into five
 * buckets to fill the description, and decides whether buying is allowed from ownership and ad
 * state. A purchase click records the interaction, shows an ad first when required, then starts
 * the purchase. The finish callback closes the wait popup, reports the result, updates the
 * purchase context, finishes the store transaction, rebuilds buffs, saves, and closes on success.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

using Quavarel;
using Quavarel.UI;
using Quavarel.Store;
using Quavarel.Extensions;
using Catastrophe;
using Quavarel.Managers;

public class PopupStarterPack : UIPopupBase
{
	[SerializeField] private Text desc;

	[SerializeField]
	[Header("Cost")]
	protected CostComponent cost;

	[SerializeField]
	protected Button purchaseButton;

	[SerializeField]
	protected Text orgCost;

	[SerializeField]
	protected GameObject orgCostGO;

	[SerializeField]
	private string itemId = "shop_starter_pack_merch";

	[SerializeField]
	private string contentsString = "starter_pack_stuff";

	private string originalValue = string.Empty;

	protected ShopItemData data;

	protected UITHandle<UIEntityBase> waitHandle;

	public override void OnInitialize (object[] args)
	{
		// Both animations are cleared before base.OnInitialize runs.
		inAnimation = null;
		outAnimation = null;
		base.OnInitialize (args);

		// With fewer than two arguments, the serialized itemId and contentsString are used; a
		// third argument is optional.
		if (args != null && args.Length >= 2) {
			itemId = (string)args [0];
			contentsString = (string)args [1];
            if(args.Length >= 3)
            {
                originalValue = (string)args[2];
            }
		}

		data = KoSingletonManager<CatPurchaseManager>.Get.GetShopItemData (itemId);
		if (data != null) {

			bool isAlreadyPurchased = false;

			bool isAdReady = KoSingletonManager<CatAds>.Get.IsAdReady;
			ShopItemContext context = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext (data);

			var replacements = new Dictionary<string, string> ();
			var rewards = new Dictionary<string, double> { { "soft", 0 },{ "hard", 0 },{ "prestige", 0 }, {"media", 0}, {"box", 0} };

			if (data.PurchaseItem != null) {

				// Counts as owned only when the item was bought before and its type is
				// "NonConsumable"; consumables stay buyable.
				isAlreadyPurchased = KoSingletonManager<CatPurchaseManager>.Get.GetPurchasedItemIDs ().Contains (data.purchaseItemID) && data.PurchaseItem.PurchaseType == "NonConsumable";



				for (int i = 0; i < data.PurchaseItem.Rewards.Count; i++) {
					KoReward reward = data.PurchaseItem.Rewards [i];
					// Category aliases share a bucket, and unknown categories are ignored. For
					// example, Hard 50, HardCurrency 25 and Gachapon 1 give hard 75, box 1, and 0
					// for the rest.
					switch (reward.Category) {
					case "SoftCurrency":
					case "Soft":
						rewards ["soft"] += reward.Quantity;
						break;
					case "HardCurrency":
					case "Hard":
						rewards ["hard"] += reward.Quantity;
						break;
					case "AdCurrency":
						rewards ["media"] += reward.Quantity;
						break;
					case "PrestigeCurrency":
					case "Prestige":
						rewards ["prestige"] += reward.Quantity;
						break;
					case "Gachapon":
						rewards ["box"] += reward.Quantity;
						break;
					default:
						break;
					}
				}


				if (data.adCooldownMinutes.HasValue) {
					// Ad offers also wait out a cooldown since the last purchase. With a 30-minute
					// cooldown and a purchase 20 minutes ago, isAdReady becomes false.
					isAdReady &= (MainGame.GameNow - context.lastTimePurchased).TotalMinutes > data.adCooldownMinutes.Value;
				}
				rewards.ForEach ((key, value) => {
					replacements [key] = CatLocalizationManager.Get.FormatNumber(value);
				});
				desc.text = CatLocalizationManager.Get.Translate (contentsString, replacements, rewards);
				if (purchaseButton)
					purchaseButton.interactable = !isAlreadyPurchased && (!data.requiresAd || isAdReady);

				if (cost) {
					if (data.PurchaseItem != null) {
						cost.gameObject.SetActive (true);
						if (isAlreadyPurchased) {
							cost.SetAsOwned ();
						} else if (data.requiresAd) {
							cost.SetCostForLiveAd ();
						} else {
							cost.SetCost (data.PurchaseItem, 1);
						}
					} else {
						cost.gameObject.SetActive (false);
					}
				}

				if (orgCost && orgCostGO) {
					// Without an original-price key, the strike-through price object is hidden.
					if (!string.IsNullOrEmpty (originalValue)) {
						orgCost.text = CatLocalizationManager.Get.Translate (originalValue, replacements, rewards);
					} else {
						orgCostGO.SetActive (false);
					}
				}

			}
		}
	}

	public void OnClickPurchase ()
	{
		if (data != null && data.PurchaseItem != null) {
			ShopItemContext context = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext (data);
			// The interaction is counted before the ad is shown, so it is recorded even when the
			// ad fails.
			context.timesInteracted += 1;
			context.lastTimeInteracted = MainGame.GameNow;

			if (data.requiresAd) {
				KoSingletonManager<CatAds>.Get.ShowAd ((successful => {
					if (successful) {
						StartPurchase ();
					}
				}));
			} else {
				StartPurchase ();
			}
		}
	}

	public void StartPurchase ()
	{
		if (data != null && data.PurchaseItem != null) {
			// A non-empty iapID marks a store purchase, which gets a wait popup that
			// OnPurchaseFinished closes.
			if (!string.IsNullOrEmpty (data.PurchaseItem.UnmodifiedCost.iapID)) {
				IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype ("ui_popup_simple_wait");
				waitHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIEntityBase> (prototype, CatLocalizationManager.Get.Translate ("ui_please_wait"));
			}
			KoSingletonManager<CatPurchaseManager>.Get.PurchaseItem (data.PurchaseItem, OnPurchaseFinished);
		}
	}

	private void OnPurchaseFinished (KoPurchaseItem item, KoPurchaseResult result, double scaler)
	{
		if(waitHandle!=null) {
			waitHandle.Entity.Close ();
			waitHandle = null;
		}

		if (item != null) {
			KoLogger.Log ("Store", string.Format ("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, KoPurchaseManager<CatPurchaseManager>.ResultToString (result.result)));
			// The result popup is shown only for store purchases.
			if (!string.IsNullOrEmpty (item.UnmodifiedCost.iapID)) {
				string title = CatLocalizationManager.Get.Translate ("shop_result");
				string purchaseResult = CatLocalizationManager.Get.Translate (result.IsSuccessful ? "shop_successful" : "shop_failed");
				IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype ("ui_popup_purchase_successful");
				KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn (prototype, title, purchaseResult);
			}

			if (result.IsSuccessful) {
				KoEvents.DispatchEvent ("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);
				// The purchase time stored here is what the ad cooldown check in OnInitialize
				// measures from.
				ShopItemContext context = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext (data);
				context.timesPurchased += 1;
				context.lastTimePurchased = MainGame.GameNow;
			} else {
				KoEvents.DispatchEvent ("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
			}
		}

		// A returned transaction id is finished here.
		if (!string.IsNullOrEmpty (result.transactionID)) {
			Ko_StoreManager.Instance.FinishTransaction (result.transactionID);
		}
		// Buffs are rebuilt and progress is saved whether or not the purchase succeeded.
		CatInventoryManager.Get.ReconstructBuffsAndAbilities ();
		CatSerializationManager.Get.SaveLocalAndCloud ();

		// A failed purchase leaves the popup open so the player can retry.
		if (result.IsSuccessful)
			AnimateAndClose ();

	}
}

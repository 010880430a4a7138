/*
 * Shows a showcase shop offer whose item id and localization keys come from args. OnInitialize
 * adds up the item's rewards per category for the texts, works out whether the item is owned and
 * whether an ad is available, and sets the button and cost display. OnClickPurchase records the
 * interaction, optionally plays an ad, and calls StartPurchase. StartPurchase opens a wait popup
 * for store items and hands OnPurchaseFinished to the purchase manager. OnPurchaseFinished closes
 * that wait popup, shows a result, rebuilds buffs and saves.
 */
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupShowcaseItem : UIPopupBase
{
	[SerializeField]
	private Text desc;

	[SerializeField]
	private Text catName;

	[Header("Cost")]
	[SerializeField]
	protected CostComponent cost;

	[SerializeField]
	protected Button purchaseButton;

	[SerializeField]
	protected Text orgCost;

	[SerializeField]
	protected GameObject orgCostGO;

	/// <summary>
	/// Replaced by args[0] when at least two args are given.
	/// </summary>
	[SerializeField]
	private string itemId = string.Empty;

	/// <summary>
	/// Localization key for the description, filled from the reward totals.
	/// </summary>
	[SerializeField]
	private string contentsString = string.Empty;

	/// <summary>
	/// Optional localization key for the crossed-out original price; when empty, orgCostGO is
	/// hidden.
	/// </summary>
	private string originalValue = string.Empty;

	protected ShopItemData data;

	/// <summary>
	/// Set in StartPurchase and cleared in OnPurchaseFinished, so the wait popup is closed exactly
	/// once.
	/// </summary>
	protected UITHandle<UIEntityBase> waitHandle;

	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);
		// With fewer than two args the serialized itemId and contentsString stay in use.
		if (args != null && args.Length >= 2)
		{
			itemId = (string)args[0];
			contentsString = (string)args[1];
			if (args.Length >= 3)
			{
				originalValue = (string)args[2];
			}
		}
		data = CatPurchaseManager.Get.GetShopItemData(itemId);
		// Returns with no shop data or no PurchaseItem, leaving the UI as authored; the TabChange
		// event is still dispatched in the second case.
		if (data == null)
		{
			return;
		}
		bool flag = false;
		bool flag2 = KoSingletonManager<CatAds>.Get.IsAdReady;
		ShopItemContext shopItemContext = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(data);
		string id = data.id;
		string parentPage = "Main";
		string childPage = "LimitedOfferButton";
		KoEvents.DispatchEvent("TabChange", id, parentPage, childPage);
		Dictionary<string, string> replacements = new Dictionary<string, string>();
		// Every category starts at zero, so each key exists for translation even when no reward
		// adds to it.
		Dictionary<string, double> rewardDict = new Dictionary<string, double>
		{
			{
				"soft",
				0.0
			},
			{
				"hard",
				0.0
			},
			{
				"prestige",
				0.0
			},
			{
				"media",
				0.0
			},
			{
				"box",
				0.0
			},
			{
				"eventCurrency",
				0.0
			}
		};
		if (data.PurchaseItem == null)
		{
			return;
		}
		// Owned means a non-consumable whose purchase ID is already in the purchased list.
		flag = CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(data.purchaseItemID) && data.PurchaseItem.PurchaseType == "NonConsumable";
		bool isGachapon = false;
		for (int i = 0; i < data.PurchaseItem.Rewards.Count; i++)
		{
			KoReward koReward = data.PurchaseItem.Rewards[i];
			CatRewardManager.AddRewardToNumbers(rewardDict, koReward.Category, koReward.Quantity, koReward.Item);
		}
		if (catName != null)
		{
			Dictionary<string, string> rewardTableFromRewards = CatRewardManager.GetReplacementTableFromRewards(data.PurchaseItem.Rewards);
			string key = ((!isGachapon) ? "shop_gacha_cat_desc" : "show_case_boxes");
			catName.text = CatLocalizationManager.Get.Translate(key, rewardTableFromRewards, rewardDict);
		}
		if (data.adCooldownMinutes.HasValue)
		{
			// The ad also needs the cooldown to have passed since the last purchase: with a
			// 30-minute cooldown and a purchase 20 minutes ago it is unavailable.
			flag2 = flag2 && (MainGame.GameNow - shopItemContext.lastTimePurchased).TotalMinutes > data.adCooldownMinutes.Value;
		}
		rewardDict.ForEach(delegate(string key, double value)
		{
			// Totals are formatted with N0, so 1500 becomes "1,500" in an English culture.
			replacements[key] = CatLocalizationManager.Get.FormatNumber(value, "N0");
		});
		desc.text = CatLocalizationManager.Get.Translate(contentsString, replacements, rewardDict);
		if ((bool)purchaseButton)
		{
			// Enabled only when not owned and either no ad is required or one is available.
			purchaseButton.interactable = !flag && (!data.requiresAd || flag2);
		}
		if ((bool)cost)
		{
			if (data.PurchaseItem != null)
			{
				cost.gameObject.SetActive(value: true);
				// Owned is checked first, then an ad-only price, then the item's real cost.
				if (flag)
				{
					cost.SetAsOwned();
				}
				else if (data.requiresAd)
				{
					cost.SetCostForLiveAd();
				}
				else
				{
					cost.SetCost(data.PurchaseItem);
				}
			}
			else
			{
				cost.gameObject.SetActive(value: false);
			}
		}
		if ((bool)orgCost && (bool)orgCostGO)
		{
			if (!string.IsNullOrEmpty(originalValue))
			{
				orgCost.text = CatLocalizationManager.Get.Translate(originalValue, replacements, rewardDict);
			}
			else
			{
				orgCostGO.SetActive(value: false);
			}
		}
	}

	public void OnClickPurchase()
	{
		// The interaction count and time are recorded before the ad plays, even if it then fails.
		if (data != null && data.PurchaseItem != null)
		{
			ShopItemContext shopItemContext = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(data);
			shopItemContext.timesInteracted++;
			shopItemContext.lastTimeInteracted = MainGame.GameNow;
			if (data.requiresAd)
			{
				KoSingletonManager<CatAds>.Get.ShowAd(delegate(bool successful)
				{
					if (successful)
					{
						StartPurchase();
					}
					KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
				}, GetType().Name);
			}
			else
			{
				StartPurchase();
			}
		}
	}

	public void StartPurchase()
	{
		if (data != null && data.PurchaseItem != null)
		{
			// Only items with an iapID get a wait popup, which OnPurchaseFinished closes.
			if (!string.IsNullOrEmpty(data.PurchaseItem.UnmodifiedCost.iapID))
			{
				IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
				waitHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(prototype, CatLocalizationManager.Get.Translate("ui_please_wait"));
			}
			CatPurchaseManager.Get.PurchaseItem(data.PurchaseItem, GetType().Name, OnPurchaseFinished);
		}
	}

	private void OnPurchaseFinished(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scaler)
	{
		if (waitHandle != null)
		{
			waitHandle.Entity.Close();
			waitHandle = null;
		}
		// A null item returns before the buff rebuild and save below.
		if (item == null)
		{
			return;
		}
		KoLogger.Log("Store", $"Transaction| Item {item.FirstItem} - {item.ID}, Result {PurchaseResultConstants.GetResultCodeName(result.resultCode)}");
		// Result popups are shown only for items with an iapID.
		if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
		{
			string text = CatLocalizationManager.Get.Translate("shop_result");
			string text2 = CatLocalizationManager.Get.Translate((!result.IsSuccessful) ? "shop_failed" : "shop_successful");
			string str = ((!result.IsSuccessful) ? "ui_popup_simple_okay" : "ui_popup_purchase_result");
			if (result.IsSuccessful)
			{
				// Hard-currency items use the purchase sprite if one is set, and the shop sprite
				// otherwise.
				if (data.category == ShopCategory.Hard)
				{
					Dictionary<string, string> replacements = new Dictionary<string, string>();
					Dictionary<string, double> numberTableFromRewards = CatRewardManager.GetNumberTableFromRewards(item.Rewards);
					text2 = CatLocalizationManager.Get.Translate("shop_purchased_item", replacements, numberTableFromRewards);
					KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", text2.ToUpper(), (!string.IsNullOrEmpty(data.purchaseAtlasID)) ? KoAssetLoader.LoadSpriteFromAtlas(data.purchaseAtlasID, data.purchaseSpriteID) : KoAssetLoader.LoadSpriteFromAtlas(data.atlasID, data.spriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
				}
				else if (item.Rewards.Count > 1)
				{
					bool flag = false;
					IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype(str);
					for (int i = 0; i < item.Rewards.Count; i++)
					{
						if (item.Rewards[i].Category == RewardCategory.Gachapon.ToString())
						{
							break;
						}
					}
					if (!flag)
					{
						KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(prototype, text2, KoAssetLoader.LoadSpriteFromAtlas(data.atlasID, data.spriteID), text);
					}
				}
			}
			else
			{
				Dictionary<string, double> replacementTable = new Dictionary<string, double>
				{
					{
						"resultCode",
						result.resultCode
					}
				};
				// The code is padded to four digits, so code 7 looks up
				// "purchase_failed_code_0007"; missing keys fall back to the unknown-code text.
				string text3 = $"purchase_failed_code_{result.resultCode:D4}";
				if (!CatLocalizationManager.Get.HasKey(text3))
				{
					text3 = "purchase_failed_unknown_code";
				}
				text2 = CatLocalizationManager.Get.Translate(text3, null, replacementTable);
				// Any open summon panel is removed before the failure popup is spawned.
				if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
				{
					KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
				}
				KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(str, text, text2);
			}
		}
		// Runs for any non-null item, success or failure; the popup closes only on success.
		CatInventoryManager.Get.ReconstructBuffsAndAbilities();
		CatSerializationManager.Get.SaveLocalAndCloud();
		if (result.IsSuccessful)
		{
			AnimateAndClose();
		}
	}
}

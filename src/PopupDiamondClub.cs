/*
 * Shows a purchasable shop item, found directly or by ID, with a localized multi-line description
 * built from its rewards. Buying it can first require a rewarded ad, and its result is tracked in
 * the player's shop item context. OnClickPurchase records the interaction and, once any ad
 * succeeds, calls StartPurchase. StartPurchase shows a wait popup for real-money items and hands
 * off to the purchase manager. OnPurchaseFinished closes the wait popup, reports the outcome
 * through events, and closes this popup only on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;

public class PopupDiamondClub : UIPopupBase {

  [SerializeField]
  private Text[] descriptionLines;

  [SerializeField]
  [Header("Cost")]
  protected CostComponent cost;
  [SerializeField]
  protected Button purchaseButton;

  /// <summary>
  /// Null when the first argument is neither a ShopItemData nor a known item ID; the popup then
  /// shows nothing and purchase clicks are ignored.
  /// </summary>
  protected ShopItemData data;
  /// <summary>
  /// Set only for real-money purchases, so OnPurchaseFinished closes it only when it exists.
  /// </summary>
  protected UITHandle<UIEntityBase> waitHandle;

  public PopupDiamondClub() : base() {}

  public override void OnInitialize(object[] args) {
    base.OnInitialize(args);

    // The first argument is either the item data itself or its string ID, which is looked up in
    // the purchase manager.
    if (args[0] is ShopItemData) {
      data = (args[0]) as ShopItemData;
    } else {
      data = CatPurchaseManager.Get.GetShopItemData(args[0] as string);
    }

    if (data != null) {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      // Default zero entries keep the description's placeholders resolvable even when the item
      // grants no reward of that kind.
      Dictionary<string, double> numbers = new Dictionary<string, double>{
        { "soft", 0.0 },
        { "hard", 0.0 },
        { "prestige", 0.0 },
        { "media", 0.0 },
        { "box", 0.0 },
        { "scope", data.PurchaseItem != null ? data.PurchaseItem.Scope : 0.0 }
      };

      if (data.PurchaseItem != null) {
        for (int i = 0; i < data.PurchaseItem.Rewards.Count; ++i) {
          KoReward reward = data.PurchaseItem.Rewards[i];
          // Each reward's raw quantity is exposed by position, e.g. the second reward becomes
          // amount1.
          numbers["amount" + i.ToString()] = reward.Quantity;
          
          // The number table is also passed to the reward manager together with the reward's
          // category, quantity and item.
          CatRewardManager.AddRewardToNumbers(
            numbers,
            reward.Category,
            reward.Quantity,
            reward.Item
            );
        }

        // Every number is also formatted as a whole-number string with group separators, so the
        // text can use either form.
        numbers.ForEach(delegate(string key, double value) {
          replacements[key] = CatLocalizationManager.Get.FormatNumber(value, "N0");
        });

        if (descriptionLines != null) {
          // The translated description is split on newline characters, one line per Text label.
          string[] lines = CatLocalizationManager.Get.Translate("diamondclub_popup_desc", replacements, numbers).Split('\n');
          // Extra lines or extra labels are ignored, and null labels are skipped.
          for (int i = 0; i < descriptionLines.Length && i < lines.Length; ++i) {
            Text thisText = descriptionLines[i];
            if (thisText) {
              thisText.text = lines[i];
            }
          }
        }

        if (cost) {
          if (data.PurchaseItem != null) {
            cost.gameObject.SetActive(true);
            // The cost is shown at a scalar of 1.0.
            cost.SetCost(data.PurchaseItem, 1.0);
          } else {
            cost.gameObject.SetActive(false);
          }
        }
      }
    }
  }

  /// <summary>
  /// The interaction count and time are recorded on each click, before any ad or purchase.
  /// </summary>
  public void OnClickPurchase() {
    if ((data != null) && (data.PurchaseItem != null)) {
      ShopItemContext context = PlayerInfo.Get.GetShopItemContext(data);
      context.timesInteracted++;
      context.lastTimeInteracted = MainGame.GameNow;

      if (data.requiresAd) {
        // With an ad required, the purchase starts only if the ad completed successfully.
        CatAds.Get.ShowAd(delegate(bool successful) {
          if (successful) StartPurchase();
          // AdEnded is dispatched for both successful and failed ads.
          KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
        }, GetType().Name);
      } else {
        StartPurchase();
      }
    }
  }

  public void StartPurchase() {
    if ((data != null) && (data.PurchaseItem != null)) {
      // A non-empty IAP ID marks a real-money purchase, which is the only case that shows a wait
      // popup.
      if (!string.IsNullOrEmpty(data.PurchaseItem.UnmodifiedCost.iapID)) {
        IUIPrototype waitEntityPrototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
        waitHandle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(waitEntityPrototype, CatLocalizationManager.Get.Translate("ui_please_wait"));
      }

      CatPurchaseManager.Get.PurchaseItem(data.PurchaseItem, GetType().Name, OnPurchaseFinished, 1.0);
    }
  }

  /// <summary>
  /// Closes the wait popup first so it never outlives the purchase, then logs the transaction when
  /// an item is reported.
  /// </summary>
  private void OnPurchaseFinished(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scaler) {
    if (waitHandle != null) {
      waitHandle.Entity.Close();
      waitHandle = null;
    }

    if (item != null) {
      KoLogger.Log("Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));
      // The result popup is shown only for failed real-money purchases.
      if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID) && !result.IsSuccessful) {
        string title = CatLocalizationManager.Get.Translate("shop_result");

        IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_purchase_result");
        // Uses the purchase-specific sprite when a purchase atlas is set, otherwise the item's
        // regular shop sprite.
        GlobalUI.Get.FullscreenUI.Spawn(prototype, title, string.IsNullOrEmpty(data.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(data.atlasID, data.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(data.purchaseAtlasID, data.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
      }

      // A success is counted in the shop context and closes the popup; a failure leaves it open so
      // the player can retry.
      if (result.IsSuccessful) {
        KoEvents.DispatchEvent("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);

        ShopItemContext context = PlayerInfo.Get.GetShopItemContext(data);
        context.timesPurchased++;
        context.lastTimePurchased = System.DateTime.Now;

        AnimateAndClose();
      } else {
        KoEvents.DispatchEvent("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
      }
    }
  }
}

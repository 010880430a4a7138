/*
 * Fills a quest reward slot for a gacha box reward. It looks up the box by the reward's item and
 * shows a translated amount-and-box label with the box sprite. When the box is unknown, it logs an
 * error and leaves the label and sprite untouched.
 */
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Catastrophe {
  public class QuestGachaEntry : QuestRewardEntry {
    
    public override void InitializeWithIAwardable(IAwardable reward) {
      switch (StringTools.ParseEnum<RewardCategory>(reward.Category, null)) {
        case RewardCategory.Gachapon:
          GachaBoxData data = GachaponManager.Get.GetGachaBoxData(reward.Item);
          if (data == null) {
            KoLogger.LogError("Could not find GachaBox for item: " + reward.Item);
          } else {
            ShopItemData shopData = CatPurchaseManager.Get.GetSummonShopItemData(data.shopItemID);
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            replacements.Add("amount", CatLocalizationManager.Get.FormatNumber(reward.Quantity, "N0"));
            // The box name comes from the summon shop item's title key when that item exists.
            // Otherwise the box id itself is used as the translation key.
            replacements.Add("box", KoLocalizationManager.Get.Translate(shopData != null ? shopData.titleLoc : data.id));
            labelValue = KoLocalizationManager.Get.Translate("gacha_box_quantity", replacements);
            if (data != null) {
              image.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.spriteAtlas, data.sprite);
            }
          }
          break;
        default:
          break;
      }
      base.InitializeWithIAwardable(reward);
    }
  }
}

/*
 * Fills a quest reward slot for a quest buff. It looks up the buff's permanent data by the
 * reward's item, then sets a translated description, the buff sprite and, if assigned, a rarity
 * background before passing the reward to the base entry.
 */
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Catastrophe {
  public class QuestBuffEntry : QuestRewardEntry {
    public Image buffBG;
    public override void InitializeWithIAwardable(IAwardable reward) {
      Dictionary<string, double> statBonusReplacements = new Dictionary<string, double>();
      statBonusReplacements["quantity"] = reward.Quantity;
      switch (StringTools.ParseEnum<RewardCategory>(reward.Category, null)) {
        case RewardCategory.QuestBuff:
          PermanentBuffData buffData = ModifierManager.Get.GetPermanentBuffData(reward.Item);
          if (buffData != null) {
            // The description's placeholders receive both the reward quantity and the bonus value
            // of a single stack of the buff.
            statBonusReplacements["buffAmount"] = buffData.ToStatBonus(1).value;
            labelValue = CatLocalizationManager.Get.Translate(buffData.descriptionLocalizationID, null, statBonusReplacements);
            image.sprite = KoAssetLoader.LoadSpriteFromAtlas(buffData.spriteAtlas, buffData.spriteID);
            if (buffBG) {
              buffBG.sprite = buffData.RarityBG();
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

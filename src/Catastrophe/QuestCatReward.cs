/*
 * Fills a quest reward slot for a cat reward of tier one to five. It decodes the tier and the cat
 * from the reward, then shows the cat portrait with a rarity border, background and type icon. It
 * lights one star per tier and sets the label to either a count or the cat's name.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;


namespace Catastrophe {
  public class QuestCatReward : QuestRewardEntry {
    [SerializeField] public Image typeIcon;
    [SerializeField] public UnityEngine.UI.Image border;
    [SerializeField] public UnityEngine.UI.Image catBg;
    [SerializeField] public UnityEngine.UI.Image[] starImages;

    public override void InitializeWithIAwardable(IAwardable reward) {
      switch (StringTools.ParseEnum<RewardCategory>(reward.Category, null)) {
        case RewardCategory.CatTier1:
        case RewardCategory.CatTier2:
        case RewardCategory.CatTier3:
        case RewardCategory.CatTier4:
        case RewardCategory.CatTier5:
          // from CatRewardsManager
          int tier;
          ActorID catID;
          // The tier and cat ID come back through out parameters, read from the reward wrapped in
          // a KoReward.
          CatRewardManager.ExtractCatFromReward(new KoReward(reward), out tier, out catID);
          CatData data = CharacterManager.Get.GetCatData(catID);
          if (data != null) {
            image.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.catPortraitAtlas, data.portraitSpriteID);
            CatabasePanel.ChangeBorder(data.defaultRarity, border, true);
            CatabasePanel.ChangeBorder(data.defaultRarity, catBg, false);
            CatabasePanel.ChangeIcon(data.FindTypeTrait(), data.defaultRarity, typeIcon);
          }
          for (int i = 0; i < starImages.Length; i++) {
            var img = starImages[i];
            // Star images at indexes below the tier stay visible. For tier 3 with five star
            // images, the first three show and the last two hide.
            img.gameObject.SetActive(i < tier);
          }
          // A quantity above one shows the formatted count. Otherwise the cat's translated name is
          // used, and if no cat data was found the label is left unchanged.
          if (reward.Quantity > 1 && !double.IsNaN(reward.Quantity)) {
            labelValue = CatLocalizationManager.Get.FormatNumber(reward.Quantity, "N0");
          } else if (data != null) {
            labelValue = CatLocalizationManager.Get.Translate(data.name);
          }

          break;
        default:
          break;
      }
      base.InitializeWithIAwardable(reward);
    }
  }
}

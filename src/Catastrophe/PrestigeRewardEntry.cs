/*
 * Fills one row of a prestige popup from a reward. The label shows the reward's quantity without
 * decimals, and the icon shows a cat portrait if the reward holds a cat, otherwise the sprite of
 * the gacha box named by its item.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A reward shown in the prestige popups: its picture and how many.
    /// </summary>
    public class PrestigeRewardEntry : KoBaseMonoBehaviour
    {
        [SerializeField] protected Image icon;
        [SerializeField] protected Text label;

        public void Initialize(KoReward reward)
        {
            if (label != null)
            {
                // A NaN quantity leaves the label empty.
                label.text = double.IsNaN(reward.Quantity) ? string.Empty : CatLocalizationManager.Get.FormatNumber(reward.Quantity, "N0");
            }

            if (icon == null)
                return;

            int stars;
            ActorID actorID;
            CatRewardManager.ExtractCatFromReward(reward, out stars, out actorID);
            // Only a star count above zero counts as a cat, so only then is actorID looked up.
            CatData cat = stars > 0 ? CharacterManager.Get.GetCatData(actorID) : null;
            GachaBoxData box = GachaponManager.Get.GetGachaBoxData(reward.Item);
            Sprite sprite = null;
            if (cat != null)
                sprite = KoAssetLoader.LoadSpriteFromAtlas(cat.catPortraitAtlas, cat.portraitSpriteID);
            else if (box != null)
                sprite = KoAssetLoader.LoadSpriteFromAtlas(box.spriteAtlas, box.sprite);
            // When neither lookup yields a sprite, the icon keeps whatever sprite it already had.
            if (sprite != null)
                icon.sprite = sprite;
        }
    }
}

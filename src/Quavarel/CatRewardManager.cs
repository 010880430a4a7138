/*
 * Turns a reward's text fields into changes to the player: AwardContent reads the Category string
 * as a RewardCategory and either adds currency, queues free summon boxes, activates buffs, stores
 * abilities or creates cats. Buff and ability rewards are followed by ReconstructBuffsAndAbilities
 * so the inventory picks up the change. The static helpers read the same fields to fill the number
 * and name tables that localized reward texts use; there an unknown category is read as
 * NotAwardable and skipped instead of logged. lastAwardedCat is the one piece of state kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel.Managers;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Gives the game's rewards: currencies, cats of a tier (stars), free summon boxes, buffs and abilities.
    /// A reward's Category names a <see cref="RewardCategory"/>, its Item what is given (a currency, a cat, a box, a buff)
    /// and its Value how many.
    /// </summary>
    [AutoImport(typeof(KoSerializationManager))]
    public class CatRewardManager : KoRewardManager
    {
        /// <summary>
        /// The singleton is registered under the base type; if it is not a CatRewardManager the
        /// cast gives null.
        /// </summary>
        public static new CatRewardManager Get => KoSingletonManager<KoRewardManager>.Get as CatRewardManager;

        /// <summary>The last cat a reward gave.</summary>
        public CatInstance lastAwardedCat;

        #region Awarding

        protected override void AwardContent(IAwardable reward, int flags)
        {
            RewardCategory category;
            // An unknown category gives nothing and only logs. Enum.TryParse is case-sensitive
            // here and also accepts a numeric string, which maps to that number's member.
            if (!Enum.TryParse(reward.Category, out category))
            {
                Debug.LogErrorFormat("[CatRewardManager] Award: Unknown reward category \"{0}\" of \"{1}\"", reward.Category, reward.ID);
                return;
            }
            // A NaN quantity means one. Other values pass through: 0 adds no currency and queues
            // no box, but still gives one cat (see the cat branch).
            double quantity = double.IsNaN(reward.Quantity) ? 1 : reward.Quantity;

            switch (category)
            {
                case RewardCategory.Currency:
                    PlayerInfo.Get.AddCurrency(ParseCurrency(reward.Item), quantity);
                    break;

                case RewardCategory.SoftCurrency:
                    PlayerInfo.Get.AddCurrency(CurrencyType.Soft, quantity);
                    break;

                case RewardCategory.HardCurrency:
                    PlayerInfo.Get.AddCurrency(CurrencyType.Hard, quantity);
                    break;

                case RewardCategory.PrestigeCurrency:
                    PlayerInfo.Get.AddCurrency(CurrencyType.Prestige, quantity);
                    break;

                case RewardCategory.Gachapon:
                    {
                        GachaBoxData box = GachaponManager.Get.GetGachaBoxData(reward.Item);
                        if (box == null)
                        {
                            Debug.LogErrorFormat("[CatRewardManager] Award: Unknown summon box \"{0}\"", reward.Item);
                            break;
                        }
                        // The quantity is truncated, so 2.9 queues two boxes; the box's shopItemID
                        // is what is queued, while the event carries the box id and the same
                        // truncated count, even when that count is 0.
                        for (int i = 0; i < (int)quantity; i++)
                            PlayerInfo.Get.gachaboxes.Add(box.shopItemID);
                        KoEvents.DispatchEvent(PlayerInfo.EARNED_FREE_GACHA, box.id, (int)quantity);
                    }
                    break;

                case RewardCategory.QuestBuff:
                case RewardCategory.PermanentBuff:
                    // Buffs are kept as the hash of their id, and the rebuild right after makes
                    // the newly activated buff count.
                    PlayerInfo.Get.activatedPowerups.Add(HashedString.StringToUInt(reward.Item));
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                    break;

                case RewardCategory.NonrenewingAbility:
                    {
                        AbilityData data = ModifierManager.Get.GetBuffData(reward.Item) as AbilityData;
                        if (data == null)
                        {
                            Debug.LogErrorFormat("[CatRewardManager] Award: Unknown ability \"{0}\"", reward.Item);
                            break;
                        }
                        // The quantity becomes the ability's value, and its trigger time starts at
                        // the current game time.
                        PlayerInfo.Get.nonrenewingAbilities.Add(new PIRAbilityInstance
                        {
                            data = data,
                            value = quantity,
                            lastTriggeredTime = MainGame.GameNow
                        });
                        CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                    }
                    break;

                case RewardCategory.NotAwardable:
                    // Given by the screen that sells it (a summon box is opened by the summon screen).
                    break;

                default:
                    if (IsCatTier(category))
                    {
                        int stars;
                        ActorID actorID;
                        ExtractCatFromReward(new KoReward(reward), out stars, out actorID);
                        CatData data = CharacterManager.Get.GetCatData(actorID);
                        if (data == null)
                        {
                            Debug.LogErrorFormat("[CatRewardManager] Award: Unknown cat \"{0}\"", reward.Item);
                            break;
                        }
                        // At least one cat is made: a quantity of 0 or 0.5 gives one, 3 gives
                        // three, each with the tier's stars.
                        for (int i = 0; i < Math.Max(1, (int)quantity); i++)
                        {
                            CatInstance cat = new CatInstance(data) { NumberOfBoostedStars = stars };
                            cat.LockCat();
                            lastAwardedCat = cat;
                        }
                        // The modifier event describes only the last cat made, which is also left
                        // in lastAwardedCat.
                        CatInventoryManager.Get.ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(lastAwardedCat));
                    }
                    else
                    {
                        Debug.LogErrorFormat("[CatRewardManager] Award: The reward \"{0}\" of category \"{1}\" cannot be awarded", reward.ID, reward.Category);
                    }
                    break;
            }
        }

        #endregion

        #region Reward helpers

        /// <summary>The stars of a cat reward's tier (CatTier1 is one star).</summary>
        public static int CatTierToStars(string category)
        {
            RewardCategory tier = ParseCategory(category);
            if (tier == RewardCategory.Tier1)
                return 1;
            // Stars count by enum value from CatTier1: CatTier1 gives 1 and the member two values
            // after it gives 3; Tier1 is a separate one-star case, and any non-tier category gives
            // 0.
            return IsCatTier(tier) ? (int)tier - (int)RewardCategory.CatTier1 + 1 : 0;
        }

        /// <summary>The cat and its stars that a cat reward gives.</summary>
        public static void ExtractCatFromReward(KoReward? reward, out int stars, out ActorID actorID)
        {
            stars = 0;
            // Both outputs start as "nothing", which is what a null reward returns.
            actorID = ActorID.Null;
            if (reward.HasValue)
            {
                stars = CatTierToStars(reward.Value.Category);
                if (!Enum.TryParse(reward.Value.Item, out actorID))
                    actorID = ActorID.Null;
            }
        }

        /// <summary>
        /// Numbers for localized texts about rewards: "amountN" for the Nth reward, and the totals per kind
        /// ("soft", "hard", "prestige", "media", "event", "box", "cat").
        /// </summary>
        public static Dictionary<string, double> GetNumberTableFromRewards(IList<KoReward> rewards)
        {
            Dictionary<string, double> numbers = new Dictionary<string, double>();
            // A null list gives an empty table.
            for (int i = 0; rewards != null && i < rewards.Count; i++)
            {
                // amountN holds the raw quantity, NaN included, while the per-kind totals skip
                // NaN. Example: 500 SoftCurrency and 2 Gachapon give amount0=500, amount1=2,
                // soft=500, box=2.
                numbers["amount" + i] = rewards[i].Quantity;
                AddRewardToNumbers(numbers, rewards[i].Category, rewards[i].Quantity, rewards[i].Item);
            }
            return numbers;
        }

        /// <summary>Names for localized texts about rewards: "cat" (the cat's name) and "box" (the box's title).</summary>
        public static Dictionary<string, string> GetReplacementTableFromRewards(IList<KoReward> rewards)
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            for (int i = 0; rewards != null && i < rewards.Count; i++)
            {
                RewardCategory category = ParseCategory(rewards[i].Category);
                // With several cat or box rewards, the last one found sets "cat" or "box".
                if (IsCatTier(category))
                {
                    int stars;
                    ActorID actorID;
                    ExtractCatFromReward(rewards[i], out stars, out actorID);
                    CatData data = CharacterManager.Get.GetCatData(actorID);
                    if (data != null)
                        replacements["cat"] = CatLocalizationManager.Get.Translate(data.name);
                }
                else if (category == RewardCategory.Gachapon)
                {
                    GachaBoxData box = GachaponManager.Get.GetGachaBoxData(rewards[i].Item);
                    ShopItemData shopItem = box != null ? CatPurchaseManager.Get.GetSummonShopItemData(box.shopItemID) : null;
                    // Without a shop item for the box, the item id itself is passed to Translate.
                    replacements["box"] = CatLocalizationManager.Get.Translate(shopItem != null ? shopItem.titleLoc : rewards[i].Item);
                }
            }
            return replacements;
        }

        /// <summary>Adds a reward's quantity to the total of its kind (see <see cref="GetNumberTableFromRewards"/>).</summary>
        public static void AddRewardToNumbers(Dictionary<string, double> numbers, string category, double quantity, string item)
        {
            // NaN is skipped so the totals stay numbers.
            if (double.IsNaN(quantity))
                return;

            string key = null;
            RewardCategory rewardCategory = ParseCategory(category);
            switch (rewardCategory)
            {
                case RewardCategory.Currency:
                    // A Currency reward with an unknown item parses to CurrencyType.Null, which
                    // has no key, so it adds to no total.
                    key = CurrencyKey(ParseCurrency(item));
                    break;
                case RewardCategory.SoftCurrency:
                    key = CurrencyKey(CurrencyType.Soft);
                    break;
                case RewardCategory.HardCurrency:
                    key = CurrencyKey(CurrencyType.Hard);
                    break;
                case RewardCategory.PrestigeCurrency:
                    key = CurrencyKey(CurrencyType.Prestige);
                    break;
                case RewardCategory.Gachapon:
                    key = "box";
                    break;
                default:
                    if (IsCatTier(rewardCategory))
                        key = "cat";
                    break;
            }

            if (key != null)
            {
                double total;
                // A missing key leaves total at 0, so the first reward starts the sum. Example:
                // soft rewards of 100 and 250 give soft=350.
                numbers.TryGetValue(key, out total);
                numbers[key] = total + quantity;
            }
        }

        static string CurrencyKey(CurrencyType currency)
        {
            switch (currency)
            {
                case CurrencyType.Soft: return "soft";
                case CurrencyType.Hard: return "hard";
                case CurrencyType.Prestige: return "prestige";
                case CurrencyType.AdCurrency: return "media";
                case CurrencyType.Event: return "event";
                // Enhance also gets a key, "enhance", though it has no RewardCategory of its own.
                case CurrencyType.Enhance: return "enhance";
                default: return null;
            }
        }

        static bool IsCatTier(RewardCategory category)
        {
            // The range test needs CatTier1 to CatTier5 declared in ascending value with no other
            // members between them.
            return category == RewardCategory.Tier1 || (category >= RewardCategory.CatTier1 && category <= RewardCategory.CatTier5);
        }

        static RewardCategory ParseCategory(string category)
        {
            RewardCategory result;
            // Unknown or null text becomes NotAwardable, which the helpers skip.
            return Enum.TryParse(category, out result) ? result : RewardCategory.NotAwardable;
        }

        static CurrencyType ParseCurrency(string currency)
        {
            CurrencyType result;
            // Unknown text becomes CurrencyType.Null.
            return Enum.TryParse(currency, out result) ? result : CurrencyType.Null;
        }

        #endregion
    }
}

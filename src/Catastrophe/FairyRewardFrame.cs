/*
 * Fills a reward frame from a PIRData record: a rarity background and title, a localized text for
 * the doubled reward and one for the consolation reward, and a sprite from the main UI atlas. Init
 * builds one set of string and double replacements, lets GetReplacements override amounts and add
 * a buff duration, and translates reward.desc. It then rewrites the same dictionaries with
 * consolation values and translates again. After Init the consolation text is visible and the
 * doubled text hidden, and StateChange swaps which one is shown. Both texts are filled only in
 * Init, so it must run before StateChange.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;

namespace Catastrophe
{
    public class FairyRewardFrame : MonoBehaviour
    {
        [SerializeField]
        protected Image rewardImage;        // The visual representation of the reward
        [SerializeField]
        protected Image rewardBG;           // Background image for the rarity
        [SerializeField]
        protected Text rewardValue;         // The value of the reward when x2
        [SerializeField]
        protected Text rewardText;          // The rarity title for the frame
        [SerializeField]
        protected Text consolationRewardText;    // The value of the consolation reward

        /// <summary>
        /// Set by Init; GetReplacements works on the PIRData passed to it, whose parameter name
        /// hides this field.
        /// </summary>
        protected PIRData reward;   // The reward we want to initialize with

        /// <summary>
        /// These formatters serve the base amount keys and are reused for both the doubled and the
        /// consolation pass in Init; the mAmount ones below are used only by GetReplacements.
        /// </summary>
        private FriendlyNum mRewardx1 = new FriendlyNum(false);
        private FriendlyNum mRewardx10 = new FriendlyNum(false);
        private FriendlyNum mRewardx100 = new FriendlyNum(false);
        private FriendlyNum mAmountx1 = new FriendlyNum(false);
        private FriendlyNum mAmountx10 = new FriendlyNum(false);
        private FriendlyNum mAmountx100 = new FriendlyNum(false);
        
        /// <summary>
        /// Init this instance.
        /// </summary>
        public void Init(PIRData data)
        {
            reward = data;
            
            // Replacements for localization from the PIRData info
            Dictionary<string, string> replacementStrings = new Dictionary<string, string>();
            // Both value and amount start as the raw rewardValue string; GetReplacements may later
            // replace amount.
            replacementStrings["value"] = reward.rewardValue;
            replacementStrings["amount"] = reward.rewardValue;
            replacementStrings["amountx1"] = mRewardx1.CreateString(reward.RewardIntValue);
            // The x10 and x100 keys scale the float value before formatting, e.g. 1.5 becomes 15
            // and 150.
            replacementStrings["amountx10"] = mRewardx10.CreateString(reward.RewardFloatValue * 10f);
            replacementStrings["amountx100"] = mRewardx100.CreateString(reward.RewardFloatValue * 100f);
            replacementStrings["rewardName"] = reward.rewardName;

            // Replacements for doubles
            Dictionary<string, double> replacementDoubles = new Dictionary<string, double>
            {   { "rewardAmount", reward.RewardDoubleValue } };

            // Get additional replacements based on what the reward is
            GetReplacements(reward, ref replacementStrings, false);

            BackgroundandTitleForRarity(rewardText, rewardBG, reward.rarity);
            // This runs after GetReplacements, so computed amounts and any duration are already in
            // the dictionary.
            rewardValue.text = CatLocalizationManager.Get.Translate(reward.desc, replacementStrings, replacementDoubles);

            // Consolation stuffs
            replacementStrings["value"] = reward.consolationValue;
            // The consolation pass overwrites the same dictionaries; the doubled text was already
            // translated above, so it keeps its values.
            replacementStrings["amount"] = reward.consolationValue;
            replacementStrings["amountx1"] = mRewardx1.CreateString(reward.ConsolationIntValue);
            replacementStrings["amountx10"] = mRewardx10.CreateString(reward.ConsolationFloatValue * 10f);
            replacementStrings["amountx100"] = mRewardx100.CreateString(reward.ConsolationFloatValue * 100f);
            replacementDoubles["rewardAmount"] = reward.ConsolationDoubleValue;

            // With isConsolation true, the buff is looked up by the plain rewardName, not the _x2
            // name.
            GetReplacements(reward, ref replacementStrings, true);

            consolationRewardText.text = CatLocalizationManager.Get.Translate(reward.desc, replacementStrings, replacementDoubles);

            rewardImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", reward.sprite);

            // The frame starts on the consolation text; StateChange(true) switches to the doubled
            // one.
            consolationRewardText.gameObject.SetActive(true);
            rewardValue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Change the state of the reward to either display a doubled reward or a consolation reward
        /// </summary>
        public void StateChange(bool isDouble)
        {
            consolationRewardText.gameObject.SetActive(!isDouble);
            rewardValue.gameObject.SetActive(isDouble);
        }

        protected void GetReplacements(PIRData reward, ref Dictionary<string, string> replacements, bool isConsolation)
        {
            double amount = isConsolation ? reward.ConsolationDoubleValue : reward.RewardDoubleValue;

            double amount2 = 0;
            // Doubled rewards look up a buff named rewardName plus _x2, while consolation rewards
            // use rewardName alone.
            string dataName = isConsolation ? reward.rewardName : reward.rewardName + "_x2";
            // The as-cast gives null when the buff data is missing or is not an AbilityData, and
            // then no duration key is written.
            AbilityData buff = KoSingletonManager<ModifierManager>.Get.GetBuffData(dataName) as AbilityData;
            if (buff != null)
            {
                AbilityInstance buffInstance = new AbilityInstance(buff, 0);
                // N0 rounds the duration to no decimals and adds group separators.
                replacements["duration"] = buffInstance.Duration.ToString("N0");
            }

            // Only these three reward names get game-state amounts, and any other name keeps the
            // strings Init set. Each multiplies the base amount by a current gold figure. For
            // example, EnemySoft with value 2 and enemy gold 500 gives amount and amountx1 1000,
            // amountx10 10000 and amountx100 100000.
            switch (reward.rewardName)
            {
                case "EnemySoft":
                    amount2 = PlayerInfo.Get.currentEnemyGroup.Gold;
                    amount *= amount2;
                    replacements["amount"] = replacements["amountx1"] = mAmountx1.CreateString(amount);
                    replacements["amountx10"] = mAmountx10.CreateString(amount * 10);
                    replacements["amountx100"] = mAmountx100.CreateString(amount * 100);
                    break;
                case "RainGold2":
                    amount2 = MainGame.CalcNonPrestigeRainGold(LocationManager.Get.LocationNumber);
                    amount *= amount2;
                    replacements["amount"] = replacements["amountx1"] = mAmountx1.CreateString(amount);
                    replacements["amountx10"] = mAmountx10.CreateString(amount * 10);
                    replacements["amountx100"] = mAmountx100.CreateString(amount * 100);
                    break;
                case "BlimpCatGold":
                    amount2 = MainGame.CalcBlimpCatGold(LocationManager.Get.LocationNumber);
                    amount *= amount2;
                    replacements["amount"] = replacements["amountx1"] = mAmountx1.CreateString(amount);
                    replacements["amountx10"] = mAmountx10.CreateString(amount * 10);
                    replacements["amountx100"] = mAmountx100.CreateString(amount * 100);
                    break;
            }
        }

        private void BackgroundandTitleForRarity(Text title, Image bg, string rarity)
        {
            // Each known rarity loads its matching background from the popup atlas and sets a
            // localized rarity title.
            switch (rarity)
            {
                case "Common":
                    bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", "common_blimp_bg");
                    title.text = CatLocalizationManager.Get.Translate("rarity_common");
                    break;

                case "Uncommon":
                    bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", "uncommon_blimp_bg");
                    title.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                    break;

                case "Rare":
                    bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", "rare_blimp_bg");
                    title.text = CatLocalizationManager.Get.Translate("rarity_rare");
                    break;

                case "Epic":
                    bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", "epic_blimp_bg");
                    title.text = CatLocalizationManager.Get.Translate("rarity_epic");
                    break;

                case "Legendary":
                    bg.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Media & Blimpcat popup", "legendary_blimp_bg");
                    title.text = CatLocalizationManager.Get.Translate("rarity_legendary");
                    break;

                default:
                    // An unknown rarity only logs an error, so the background and title keep
                    // whatever they had.
                    Debug.LogError("" + rarity + "is not a valid rarity type");
                    break;
            }
        }
    }
}

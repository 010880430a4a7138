/*
 * Fills one ability row of a cat card from a CatBonus. It sets a localized level label, locked or
 * unlocked visuals and colours, and a translated title and description whose placeholders are
 * filled from the bonus value.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.Managers;
using Quavarel;
using System.Collections.Generic;

namespace Catastrophe {
    public class CatCardBuffEntry : KoBaseMonoBehaviour, IEventListener {

        public const string SELECTED_ABILITY = "selected_ability";
        public Image icon;
        public GameObject lockedObject;
        public GameObject unlockedObject;
        public Text level;
        public Text desc;
        public Text title;

        public Color lockedColor;
        public Color unlockedColor;

        protected CatBonus bonus;

        protected override void Start() {
            base.Start();
        }

        public void SetData(CatBonus data, bool isUnlocked, bool isEmpty = false) {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            bonus = data;
            replacements.Add("value", KoSingletonManager<KoLocalizationManager>.Get.FormatNumber(data.level, "N0"));
            level.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ability_level_label", replacements);
            unlockedObject.SetActive(isUnlocked);
            lockedObject.SetActive(!isUnlocked);
            // The level label's parent object is shown only while the ability is locked.
            level.transform.parent.gameObject.SetActive(!isUnlocked);

            // Locked rows tint all three texts with lockedColor; unlocked rows use white for the
            // description and unlockedColor for the title.
            if (!isUnlocked) {
                desc.color = lockedColor;
                level.color = lockedColor;
                title.color = lockedColor;
            } else {
                desc.color = Color.white;
                title.color = unlockedColor;
            }

            if (desc) {
                Dictionary<string, string> replaceTable = new Dictionary<string, string>();
                // The two calls fill the description table from the same bonus value under the
                // amount and value key names, differing only in their final flag, so a description
                // string may use either set of placeholders.
                CatLocalizationManager.AddAmountReplacements(bonus.value, ref replaceTable, "amount", "absAmount", "compound", "absCompound", true);
                CatLocalizationManager.AddAmountReplacements(bonus.value, ref replaceTable, "value", "absValue", "compound", "absCompound", false);
                desc.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.descID, replaceTable);
            }

            if (title) {
                title.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.titleID);
            }
        }
    }

}

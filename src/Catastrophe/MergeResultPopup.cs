using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// The result of merging all of a cat's duplicates: the cat, and how many cats of two to five stars the merges made.
    /// </summary>
    public class MergeResultPopup : UIPopupBase
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Image portrait;
        /// <summary>One row per star count gained, two stars first; hidden when none was made.</summary>
        [SerializeField] protected GameObject[] gainedRows;
        [SerializeField] protected Text[] gainedLabels;

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);

            CatData cat = args.Length > 0 ? args[0] as CatData : null;
            if (cat != null)
            {
                if (titleLabel != null)
                    titleLabel.text = CatLocalizationManager.Get.Translate(cat.name);
                if (portrait != null)
                    portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(cat.catPortraitAtlas, cat.portraitSpriteID) ?? portrait.sprite;
            }

            for (int i = 0; gainedLabels != null && i < gainedLabels.Length; i++)
            {
                int gained = args.Length > i + 1 ? (int)args[i + 1] : 0;
                if (gainedLabels[i] != null)
                {
                    gainedLabels[i].text = CatLocalizationManager.Get.Translate("merge_result_gained", new Dictionary<string, string>
                    {
                        { "amount", gained.ToString() },
                        { "stars", (i + 2).ToString() },
                    });
                }
                if (gainedRows != null && i < gainedRows.Length && gainedRows[i] != null)
                    gainedRows[i].SetActive(gained > 0);
            }
        }
    }
}

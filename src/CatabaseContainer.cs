/*
 * Sets up one catabase section header from its containerType. Star groups show only star icons.
 * Rarity and Unique groups show a translated title tinted with a rarity colour, on the background
 * image if one is assigned and on the text if not. Every other group shows a translated white
 * title over a transparent background. Refresh uses whatever containerType is set when it is
 * called, so call it again after changing the type.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Catastrophe;
using Quavarel;

/// <summary> A group of catabase entries that share a UI element common to the entries; eg, enemy, cats owned, epic rarity</summary>
public class CatabaseContainer : KoBaseMonoBehaviour
{
    /// <summary>
    /// Refresh picks its branch by numeric ranges (Stars1..Stars5 and RarityCommon..Unique), so
    /// adding or reordering members inside those spans changes which branch a type takes.
    /// </summary>
    public enum ContainerType
    {
        InCombat,
        Owned,
        Unowned,
        Stars1,
        Stars2,
        Stars3,
        Stars4,
        Stars5,
        RarityCommon,
        RarityUncommon,
        RarityRare,
        Unique,
        Mergable,
        MergableIfEjected,
        NotMergable,
        /// <summary>
        /// Set to int.MaxValue so it falls outside both ranges and is handled by the general-title
        /// branch.
        /// </summary>
        Favourite = int.MaxValue

    };


    [Header("General")]
    public GameObject content;
    [HideInInspector]
    public ContainerType containerType;

    [Header("Appearance")]
    [SerializeField]
    protected Text titleLabel;
    [SerializeField]
    protected Image backgroundImage;

    [SerializeField]
    protected GameObject[] stars;

    /// <summary>
    /// Refresh tints RarityCommon, RarityUncommon, RarityRare and Unique with commonColor,
    /// uncommonColor, rareColor and legendaryColor, in that order.
    /// </summary>
    public Color commonColor;
    public Color uncommonColor;
    public Color rareColor;
    public Color legendaryColor;
    public Color epicColor;

    [HideInInspector]
    public List<CatabaseEntry> pooledEntries = new List<CatabaseEntry>();

    [HideInInspector]
    public List<EquipCatEntry> pooledEquipEntries = new List<EquipCatEntry>();

    public void Refresh()
    {
        int int_containerType = (int)containerType;

        // Star groups have no title and no background; only the number of star icons tells them
        // apart.
        if (int_containerType >= (int)ContainerType.Stars1 && int_containerType <= (int)ContainerType.Stars5)
        {
            titleLabel.text = string.Empty;
            titleLabel.color = Color.white;
            backgroundImage.gameObject.SetActive(false);

            for (int i = 0; i < stars.Length; ++i)
            {
                // The offset from Stars1 is the highest lit star index. Stars3 gives 2, so
                // stars[0..2] are on and the rest are off. If the array has fewer than five icons,
                // Stars5 simply lights all of them.
                stars[i].SetActive(i <= int_containerType - (int)ContainerType.Stars1);
            }
        }
        else if (int_containerType >= (int)ContainerType.RarityCommon && int_containerType <= (int)ContainerType.Unique)
        {
            // Only this branch checks for a missing backgroundImage. The star and general branches
            // call into it directly, so those container types need it assigned.
            if (backgroundImage != null)
            {
                backgroundImage.gameObject.SetActive(true);

                switch(containerType)
                {
                    case ContainerType.RarityCommon:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_common");
                        backgroundImage.color = commonColor;
                        break;
                    case ContainerType.RarityUncommon:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                        backgroundImage.color = uncommonColor;
                        break;
                    case ContainerType.RarityRare:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_rare");
                        backgroundImage.color = rareColor;
                        break;
                    case ContainerType.Unique:
                        titleLabel.text = CatLocalizationManager.Get.Translate("catabase_unique");
                        backgroundImage.color = legendaryColor;
                        break;
                }

                // The title is black over the coloured background, but white in the star and
                // general branches.
                titleLabel.color = Color.black;

            }
            else
            {
                // With no background, the rarity colour goes onto the title text instead and the
                // text keeps that colour.
                switch(containerType)
                {
                    case ContainerType.RarityCommon:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_common");
                        titleLabel.color = commonColor;
                        break;
                    case ContainerType.RarityUncommon:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_uncommon");
                        titleLabel.color = uncommonColor;
                        break;
                    case ContainerType.RarityRare:
                        titleLabel.text = CatLocalizationManager.Get.Translate("rarity_rare");
                        titleLabel.color = rareColor;
                        break;
                    case ContainerType.Unique:
                        titleLabel.text = CatLocalizationManager.Get.Translate("catabase_unique");
                        titleLabel.color = legendaryColor;
                        break;
                }                
            }
           
            // Rarity headers never show stars, so icons left on from an earlier star type are
            // turned off.
            for (int i = 0; i < stars.Length; ++i)
            {
                stars[i].SetActive(false);
            }
        }
        else
        {
            // The general branch covers InCombat, Owned, Unowned, Favourite and the three merge
            // states.
            switch (containerType)
            {
                case ContainerType.InCombat:
                    titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_in_battle");
                    break;
                case ContainerType.Owned:
                    titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_owned");
                    break;
                case ContainerType.Unowned:
                    titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_not_owned");
                    break;
				case ContainerType.Favourite:
					titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_favorites");
					break;
				case ContainerType.Mergable:
					titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_mergable");
					break;
				case ContainerType.MergableIfEjected:
					titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_mergable_if_ejected");
					break;
				case ContainerType.NotMergable:
					titleLabel.text = CatLocalizationManager.Get.Translate("ui_catabase_not_mergable");
					break;
            }
            
            // The background is turned on but made fully transparent. This undoes the star branch,
            // which hides it, and the rarity branch, which colours it.
            backgroundImage.gameObject.SetActive(true);
            backgroundImage.color = new Color(0f, 0f, 0f, 0f);

            titleLabel.color = Color.white; 

            for (int i = 0; i < stars.Length; ++i)
            {
                stars[i].SetActive(false);
            }
        }
    }
}

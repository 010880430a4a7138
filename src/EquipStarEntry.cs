/*
 * Builds one rarity section of the PanelEquipCat list, or a favorites section when the rarity is
 * Invalid. Initialize sets the localized heading and colour, then walks the cat inventory. For
 * each distinct actor ID that matches the section it instantiates one EquipCatEntry and stores
 * every matching cat instance in that entry's Variations. Repeat instances of an actor are found
 * through the parent panel's GetEntryForCatID, so the panel must be able to locate entries created
 * here.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.Managers;
using Quavarel;
using Catastrophe;
using System.Collections.Generic;



public class EquipStarEntry : KoBaseMonoBehaviour
{
    // Serializables
    [SerializeField]
    protected GameObject[] stars;
    [SerializeField]
    protected GameObject content;
    [SerializeField]
    protected GameObject prefab;
    [SerializeField]
    protected Text rarityText;
    public Color32 commonColor;
    public Color32 uncommonColor;
    public Color32 rareColor;
    public Color32 heroicColor;
    public Color32 legendaryColor;
    public const string RARITY_COMMON = "rarity_common";
    public const string RARITY_UNCOMMON = "rarity_uncommon";
    public const string RARITY_RARE = "rarity_rare";
    public const string RARITY_EPIC = "rarity_epic";
    public const string RARITY_LEGENDARY = "rarity_legendary";
    public const string FAVORITES_ENTRY = "ui_catabase_favorites";
    // Misc other variables
    protected PanelEquipCat controller;
    protected int starCount;
    protected CatRarity rarity;

    /// <summary>
    /// Initializes the CatEntry with the stars/rarities.
    /// </summary>
    /// <param name="parent">Parent (PanelEquipCat)</param>
    /// <param name="Rarity">Rarity (1-5)</param>
    public void Initialize(PanelEquipCat parent, CatRarity Rarity)
    {
        // Local to each call, this records the actor IDs that already have an entry in this
        // section: the first instance of an actor creates the entry and later ones join it.
        List<ActorID> existingCats = new List<ActorID>();
        List<CatInstance> _cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();

        controller = parent;
        this.rarity = Rarity;
        // Epic uses heroicColor, Invalid shows the favorites heading in commonColor, and any other
        // value leaves the text and colour as they were.
        switch (this.rarity)
        {
            case CatRarity.Common:
                rarityText.text = CatLocalizationManager.Get.Translate(RARITY_COMMON);
                rarityText.color = commonColor;
                break;
            case CatRarity.Uncommon:
                rarityText.text = CatLocalizationManager.Get.Translate(RARITY_UNCOMMON);
                rarityText.color = uncommonColor;
                break;
            case CatRarity.Rare:
                rarityText.text = CatLocalizationManager.Get.Translate(RARITY_RARE);
                rarityText.color = rareColor;
                break;
            case CatRarity.Epic:
                rarityText.text = CatLocalizationManager.Get.Translate(RARITY_EPIC);
                rarityText.color = heroicColor;
                break;
            case CatRarity.Legendary:
                rarityText.text = CatLocalizationManager.Get.Translate(RARITY_LEGENDARY);
                rarityText.color = legendaryColor;
                break;

            case CatRarity.Invalid:
                rarityText.text = CatLocalizationManager.Get.Translate(FAVORITES_ENTRY);
                rarityText.color = commonColor;
                break;

            default:
                break;
        }
        // Both branches build entries the same way; only the filter differs, a rarity match here
        // and membership in the player's favorite actor IDs below.
        if (this.rarity != CatRarity.Invalid)
        {
            for (int i = 0; i < _cats.Count; i++)
            {
                CatInstance cat = _cats[i];
                
                if (cat != null)
                {
                    if (cat.Rarity == this.rarity)
                    {
                        // For example, inventory A1, B1, A2 of this rarity creates entries for A
                        // and B, then adds A2 to A's entry as a second variation.
                        if (!existingCats.Contains(cat.data.actorID))
                        {
                            GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                            // worldPositionStays false keeps the prefab's local layout under
                            // content.
                            go.transform.SetParent(this.content.transform, false);
                            EquipCatEntry entry = go.GetComponent<EquipCatEntry>();
                            entry.Variations.Add(cat);
                            existingCats.Add(cat.data.actorID);
                        }
                        else
                        {
                            // The lookup goes through the panel, not existingCats. If it returns
                            // null the cat is not added anywhere, and the Contains check stops one
                            // instance being added twice.
                            EquipCatEntry entry = this.controller.GetEntryForCatID(cat.data.actorID);
                            if (entry != null)
                            {
                                if (!entry.Variations.Contains(cat))
                                {
                                    entry.Variations.Add(cat);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if (this.rarity == CatRarity.Invalid)
        {
            for (int i = 0; i < _cats.Count; i++)
            {
                CatInstance cat = _cats[i];

                if (cat != null)
                {
                    // Favorites match on actor ID, so every owned instance of a favorited actor
                    // lands in this section whatever its rarity.
                    if (PlayerInfo.Get.favoriteCats.Contains(cat.Instance.data.actorID))
                    {
                        if (!existingCats.Contains(cat.data.actorID))
                        {
                            GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                            go.transform.SetParent(this.content.transform, false);
                            EquipCatEntry entry = go.GetComponent<EquipCatEntry>();
                            entry.Variations.Add(cat);
                            existingCats.Add(cat.data.actorID);
                        }
                        else
                        {
                            EquipCatEntry entry = this.controller.GetEntryForCatID(cat.data.actorID);
                            if (entry != null)
                            {
                                if (!entry.Variations.Contains(cat))
                                {
                                    entry.Variations.Add(cat);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

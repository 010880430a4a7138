/*
 * A list row for one cat: Initialize stores the CatData and draws the row, and Refresh can be
 * called again to redraw it after ownership changes. A click is passed to the onClickEntry
 * subscribers with the row itself, and the list marks the chosen row through SetSelected.
 */
using System;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A cat in the Caturday shop's list: its portrait and name, whether the player has it, and the selection.
    /// </summary>
    public class CaturdayEntry : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Each of these references is optional; a null one is skipped when the row is drawn.
        /// </summary>
        [SerializeField] protected Image portrait;
        [SerializeField] protected Text nameLabel;
        [SerializeField] protected GameObject ownedRoot;
        [SerializeField] protected GameObject selectedRoot;

        public CatData catData;

        public event Action<CaturdayEntry> onClickEntry;

        public void Initialize(CatData data)
        {
            catData = data;
            Refresh();
        }

        public void Refresh()
        {
            // Does nothing before Initialize has supplied data.
            if (catData == null)
                return;

            if (portrait != null)
            {
                // If the sprite fails to load, the previous sprite is kept. The portrait is
                // saturated only when the cat can be bought on Caturdays.
                portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(catData.catPortraitAtlas, catData.portraitSpriteID) ?? portrait.sprite;
                portrait.SaturateSprite(catData.IsPurchasableOnCaturdays());
            }
            if (nameLabel != null)
            {
                nameLabel.text = CatLocalizationManager.Get.Translate(catData.name);
            }
            if (ownedRoot != null)
            {
                // The owned marker shows when the player has at least one of this cat.
                ownedRoot.SetActive(PlayerInfo.Get.GetCatCount(catData.actorID) > 0);
            }
        }

        public void SetSelected(bool selected)
        {
            if (selectedRoot != null)
            {
                selectedRoot.SetActive(selected);
            }
        }

        public void ClickEntry()
        {
            // A click with no subscribers does nothing.
            if (onClickEntry != null)
            {
                onClickEntry(this);
            }
        }
    }
}

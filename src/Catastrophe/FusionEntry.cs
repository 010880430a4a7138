/*
 * Displays one kind of cat in the fusion screen and runs its merge. Cats are added through the two
 * Add methods, which both raise the owned count. Stars and PortraitSprite are then set, and Init
 * is called last to draw the portrait, star row, localized count and fusable or darkened look from
 * that state. Merge spends hard currency to raise the stars of the first two unslotted cats, then
 * has the inventory rebuild buffs and abilities. SetBorder swaps the border sprite whenever
 * selection changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Serializable so Unity can show and set a container object and its star objects in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class StarContainers
    {
        public GameObject container;
        public GameObject[] stars;
    }

    public class FusionEntry : KoBaseMonoBehaviour
    {
        protected const string CAT_IMAGE_PATH = "Art/UI Atlas/ui_atlas_portraits";
        protected const string LOCAL_COUNT_KEY = "ui_card_count";
        protected const string LOCAL_DPS_KEY = "ui_card_dps";

        [SerializeField]
        private Image icon;
        public Text counter;

        private int starCount = 0;
        /// <summary>
        /// Counts slotted and unslotted cats together; the Add methods are the only places it
        /// grows.
        /// </summary>
        private int ownedCount = 0;

        private Sprite portraitSprite;

        [HideInInspector]
        public FusionController control;

        [SerializeField]
        protected Sprite nonfusableBorder;
        [SerializeField]
        protected Sprite fusableBorder;
        [SerializeField]
        protected Image fuseBorder;
        [SerializeField]
        protected Image darkenImage;
        [SerializeField]
        protected Image fusableIcon;
        public GameObject[] stars;

        public Color32 fusableColor;
        public Color32 nonFusableColor;
        public Color32 notDarkenColor;
        public Color32 darkenColor;

        [HideInInspector]
        public bool isSlotted;

        [HideInInspector]
        public List<ICatEntry> cats = new List<ICatEntry>();

        [HideInInspector]
        public List<ICatEntry> catsSlotted = new List<ICatEntry>();

        /// <summary>
        /// Total of both lists, e.g. two slotted plus three unslotted gives 5.
        /// </summary>
        public int Count
        {
            get
            {
                return this.ownedCount;
            }
        }

        public void AddSlottedCat(ICatEntry cat)
        {
            this.catsSlotted.Add(cat);
            this.ownedCount++;
        }

        public void AddUnSlottedCat(ICatEntry cat)
        {
            this.cats.Add(cat);
            this.ownedCount++;
        }

        public int Index
        {
            set
            {
            }
        }

        public int Stars
        {
            set
            {
                this.starCount = value;
            }

            get
            {
                return this.starCount;
            }
        }

        public Sprite PortraitSprite
        {
            set
            {
                this.portraitSprite = value;
            }
        }

        public void SelectEntry()
        {
        }

        public void Merge()
        {
            // The threshold is checked against unslotted cats only, so slotted cats never make a
            // merge possible.
            if (this.cats.Count >= KoSingletonManager<StaticVariables>.Get.GetInt("minCatMergeAmount"))
            {
                // Cost comes from the fuse-cost curve at the entry's current star tier, so each
                // higher tier can have its own price.
                double cost = KoSingletonManager<ModifierManager>.Get.GetCurveValue("FuseCostFromTier", this.starCount);

                // Returns before anything is spent or changed when the player cannot pay the full
                // cost.
                if (PlayerInfo.Get.HardCurrency < cost)
                    return;

                PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard, cost);

                // Both merged cats gain a star, and the entry's own starCount is left as it was.
                this.cats[0].IncreaseStars();
                this.cats[1].IncreaseStars();

                KoSingletonManager<KoStatManager>.Get.IncrementStat("CATS_MERGED", 1);

                // Rebuilt after the star changes, so buffs and abilities take the new star levels
                // into account.
                CatInventoryManager.Get.ReconstructBuffsAndAbilities();
            }
        }

        public void Init()
        {
            this.icon.sprite = this.portraitSprite;
            // With five star objects and starCount 3, stars 0 to 2 are shown and 3 to 4 hidden; if
            // starCount were 6, the row would be left as it was.
            if (starCount <= stars.Length)
            {
                for (int i = 0; i < (stars.Length); ++i)
                {
                    if (i < starCount)
                    {
                        stars[i].SetActive(true);
                    }
                    else
                    {
                        stars[i].SetActive(false);
                    }
                }
            }

            // The localized count text gets the owned total put in for its "amount" placeholder.
            Dictionary<string, string> replacements = new Dictionary<string, string>() { { "amount", ownedCount.ToString() } };
            this.counter.text = CatLocalizationManager.Get.Translate(LOCAL_COUNT_KEY, replacements);

            // Every Init resets the border to the non-fusable sprite, and SetBorder changes it
            // later.
            if (this.nonfusableBorder != null)
            {
                this.fuseBorder.sprite = this.nonfusableBorder;
            }

            // Fusable only when enough cats are owned and the tier is below the maximum; owning
            // the minimum at max stars still shows as not fusable.
            if (this.ownedCount >= KoSingletonManager<StaticVariables>.Get.GetInt("minCatMergeAmount") && starCount < KoSingletonManager<StaticVariables>.Get.GetInt("maxStarLevel"))
            {
                this.icon.gameObject.SetActive(true);
                if (this.fusableIcon != null)
                {
                    this.fusableIcon.gameObject.SetActive(true);
                }
                if (this.gameObject.transform.childCount > 0)
                {
                    // The first child is tagged so other code can find fusable buttons by that
                    // tag.
                    this.transform.GetChild(0).transform.tag = "FusableCatButton";
                }
                  
                if (this.counter != null)
                {
                    this.counter.color = this.fusableColor;
                }

                if (this.darkenImage != null)
                {
                    this.darkenImage.color = this.notDarkenColor;
                }
            }
            else
            {
                // With no cats owned the portrait is hidden, and in any other non-fusable case it
                // is darkened instead.
                if (this.ownedCount == 0)
                {
                    this.icon.gameObject.SetActive(false);
                }
                else if (this.darkenImage != null)
                {
                    this.darkenImage.color = this.darkenColor;
                }
                if (this.fusableIcon != null)
                {
                    this.fusableIcon.gameObject.SetActive(false);
                }
                
                if (this.counter != null)
                {
                    this.counter.color = this.nonFusableColor;
                }
            }
        }

        /// <summary>
        /// Selected shows the fusable border and unselected the non-fusable one, and a missing
        /// sprite leaves the current border as it is.
        /// </summary>
        public void SetBorder(bool selected)
        {
            if (selected)
            {
                if (this.fusableBorder != null)
                {
                    this.fuseBorder.sprite = this.fusableBorder;
                }
            }
            else
            {
                if (this.nonfusableBorder != null)
                {
                    this.fuseBorder.sprite = this.nonfusableBorder;
                }
            }
        }
    }
}

/*
 * Shows one cat as a popup card and lets the player favorite, merge, equip, eject or enhance it.
 * OnInitialize reads the cat iterator and options from its arguments, registers event listeners
 * and calls CreateCatCard. CreateCatCard runs CalculateInfo, which rebuilds every label, icon,
 * ability entry and button state from the current cat, the star count being shown and the player's
 * inventory. Most actions change inventory or favorites and then run CalculateInfo again, and the
 * arrow handlers move the iterator to a neighbouring cat and rebuild the card. Update counts down
 * the close guard and the multi-summon timer, and restores the cat image once the fusion animation
 * popup is gone. OnTerminate reports favorite and merge changes for the cat shown last.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Collections;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

namespace Catastrophe
{
    /// <summary>
    /// Popup card for a single cat. Every listener registered in OnInitialize passes this instance
    /// as the listener object.
    /// </summary>
    public class CatCardEntry : UIPopupBase, IEventListener
	{
        /// <summary>
        /// Whole visible card body: RevealCard activates it and HideCard deactivates it.
        /// </summary>
        [SerializeField]
        GameObject rootObject;

        [Header("Text Objects")]
        [SerializeField]
        Text CatTrait;

        [SerializeField]
        Text catRarity;

        [SerializeField]
        Text Level;

        /// <summary>
        /// Event keys. MERGED and FAVORITED are dispatched from OnTerminate with the cat's actor
        /// ID. BONUS_CLICKED is both dispatched by CalculateInfo and heard by this card through
        /// UpdateBonusDesc. CLOSE_CARD is heard and closes the card.
        /// </summary>
        public static string MERGED = "merged";
        public static string BONUS_CLICKED = "bonusClicked";
        public static string FAVORITED = "favorited";
        public static string CLOSE_CARD = "close_card";

        [Header("Prefab Objects")]
        [SerializeField]
        protected Image CatImage;
        [SerializeField]
        protected Image classIcon;

        [Header("Containers")]
        [SerializeField]
        Image Portrait;

        [Header("Buttons")]
        [SerializeField]
        Button LeftArrow;
        [SerializeField]
        Button RightArrow;
        [SerializeField]
        Button FavoriteButton;
        [SerializeField]
        Button mergeButton;
        [SerializeField]
        Button mergeAllButton;
        [SerializeField]
        Button enhanceButton;
        /// <summary>
        /// Each animator gets its "Active" bool set to true at the end of OnInitialize.
        /// </summary>
        public List<Animator> starAnims;
        /// <summary>
        /// CalculateInfo activates the first Stars entries and hides the rest, so a 3-star view
        /// shows entries 0 to 2.
        /// </summary>
        public List<GameObject> starsList;
        /// <summary>
        /// Dark backdrop behind the card. OnInitialize activates it and enables its Button. When a
        /// blurred texture is passed in, it is also scaled to zero, so it stays invisible even
        /// while active.
        /// </summary>
        public GameObject blackground;

        [Header("MiscObjects")]
        [SerializeField]
        Image FavouriteImage;

        [SerializeField]
        Sprite GreyHeart;
        [SerializeField]
        Sprite RedHeart;

        [SerializeField]
        GameObject closeButton;

        [Header("Purchasing")]
        private ICatUI catUI;

        FriendlyNum mUpgradeCostText = new FriendlyNum(false);

        /// <summary>
        /// Star count the card is showing. CalculateInfo copies it from the instance unless
        /// isMerging is set, and raises it to at least 1 before it is used as Stars - 1 to index
        /// per-star tables.
        /// </summary>
        private int Stars = 1;

        /// <summary>
        /// Handle of the fusion animation popup spawned by Merge and MergeAll. Update waits for it
        /// to die, then shows the cat image again and clears the handle.
        /// </summary>
        UIHandle handle;
        /// <summary>
        /// Merge result popup. MergeAll spawns it hidden, and Update shows it only after the fusion
        /// animation handle is no longer alive, so the two never show together.
        /// </summary>
        private UITHandle<MergeResultPopup> resultHandle;

        int StarMod;

        /// <summary>
        /// Seconds left before OnBackgroundClick may close the card. OnInitialize sets it to 0.25
        /// and Update counts it down, which ignores a tap that lands right as the card opens.
        /// </summary>
        private float mAllowEarlyTerminateTimer = 0f;
        /// <summary>
        /// Countdown in seconds, set to 10 in OnInitialize. Update only decrements it when
        /// multiSummon is set, and closes the card when it reaches zero.
        /// </summary>
        private float summonTimer;

        private string trait;
        private string rarity;

        private float initTime;

		/// <summary>
		/// Current position in the list of cats being browsed. NextEntry and PrevEntry replace it
		/// with its neighbour, and almost every method reads the cat through controller.Instance.
		/// </summary>
		protected ICatIterator controller;

        public static bool isFusion = false;

        private bool multiSummon;

        /// <summary>
        /// Both tables are recreated at the start of every CalculateInfo. InitializeReplacement
        /// refills them for each shown buff, CalculateInfo adds Faction and Rarity, and EquipCat
        /// writes "limit" into the scaler table before translating its popup text.
        /// </summary>
        Dictionary<string, string> mReplacementTable;
        Dictionary<string, double> mScalerTable;

        /// <summary>
        /// Eject confirmation dialog. EjectCatConfirm waits on it, OnCatKilled closes it with No,
        /// and CloseCard drops the reference.
        /// </summary>
        private UITHandle<PopupSimpleYesNo> mEjectCatAreYouSureDialogHandle;

        string mLoadedCatSpriteID;
        /// <summary>
        /// Slot passed in as args[3]. While it is CatSlotID.Invalid, EquipCat falls back to the
        /// first cat slot, and EjectCatConfirm ejects by the cat's ticker instead.
        /// </summary>
        private CatSlotID currentSlot;

        [SerializeField]
        protected GameObject equipButton;

        [Header("New Stuff")]
        [SerializeField]
        protected GameObject abilityEntry;
        [SerializeField]
        protected Text catName, bonusDesc;
        [SerializeField]
        Text healthText,
        ASText, CritText,
        DpsText;
        [SerializeField]
        Image catFace;

        [SerializeField]
        Transform bonusContainer;

        [SerializeField]
        protected Text oneStarAmount, twoStarAmount, threeStarAmount, fourStarAmount, fiveStarAmount;

        [SerializeField]
        protected GameObject ejectButton;

        /// <summary>
        /// One highlight per star level. MergeStarBox and CalculateInfo switch all of them off and
        /// turn on only entry Stars - 1.
        /// </summary>
        public GameObject[] selectedBox;
        [SerializeField]
        protected Image blurredBackground;
        public Transform root;
        /// <summary>
        /// Set by MergeStarBox so that CalculateInfo keeps the chosen star count instead of the
        /// instance's own. Nothing in this class clears it, so once set the chosen count sticks for
        /// the rest of the card's life, including after NextEntry or PrevEntry.
        /// </summary>
        private bool isMerging;

        private bool isCombatCat;


        [SerializeField]
        protected Color common, uncommon, rare, epic, legendary;
        Color curColor = new Color();
        [Header("new parts")]
        [SerializeField]
        protected List<Image> tabImages = new List<Image>();

        [SerializeField]
        protected Sprite activeTab, inactviveTab;

        [SerializeField]
        protected List<GameObject> tabPanel = new List<GameObject>();

        [SerializeField]
        protected KoLocalizableText buffTitle;
        [SerializeField]
        protected Image buffImage;
        [SerializeField]
        protected Text buffUnlockLevel;
        [SerializeField]
        protected Image factionImage;
        [SerializeField]
        protected Image cardBack;

        /// <summary>
        /// This is all power valued abilites, which will be in prefabs.
        /// </summary>
        [SerializeField]
        protected GameObject abilityDescPrefab;
        /// <summary>
        /// This is the container that will hold all of the abilities in the above section
        /// </summary>
        [SerializeField]
        protected GameObject abilityDescContain;

        /// <summary>
        /// This is a simple list that contains all of the caAbilites
        /// </summary>
        List<CatCardAbility> abilities = new List<CatCardAbility>();

        /// <summary>
        /// Not touched by the methods below; the shown ability entries live in abilities.
        /// </summary>
        protected List<CatCardAbilityEntry> catBuffEntries = new List<CatCardAbilityEntry>();

        Texture blurredTexture;

        [Header("FusionCompenents")]
        [SerializeField]
        protected List<GameObject> objectsThatCanBeTurnedOff = new List<GameObject>();
        /// <summary>
        /// This is the list of cat icons that will be greyed out if not owned.
        /// </summary>
        public List<Image> imagesToGrey = new List<Image>();

        /// <summary>
        /// Set by Favourite. OnTerminate then dispatches FAVORITED once for the cat shown at close,
        /// not once per toggle.
        /// </summary>
        private bool changedFavorite = false;

        /// <summary>
        /// Set by Merge and MergeAll so that OnTerminate dispatches MERGED.
        /// </summary>
        private bool merged;

        /// <summary>
        /// Refreshed only when a quest is active, from CanCatParticipateInQuest. With no quest it
        /// keeps its last value, which starts as true.
        /// </summary>
        bool canEquipCat = true;

        /// <summary>
        /// Expected args: [0] the ICatIterator, [1] a bool that keeps the in/out animations when
        /// true, optional [2] multiSummon, [3] a CatSlotID and [4] a blurred background Texture.
        /// With args null, no controller is set and CreateCatCard is skipped; only the scale, the
        /// star animators and the first tab are set up.
        /// </summary>
        public override void OnInitialize(object[] args)
		{
			base.OnInitialize(args);
			initTime = Time.timeSinceLevelLoad;

			// Enhancing or upgrading a cat elsewhere changes the stats shown here, so both events
			// rebuild the card through CalculateInfo.
			KoEvents.RegisterEventListener("enhance_cat", this, delegate(EventParamsInfo epi){ CalculateInfo();});

			KoEvents.RegisterEventListener("upgrade_cat", this, delegate(EventParamsInfo epi){ CalculateInfo();});

			KoEvents.RegisterEventListener(BONUS_CLICKED, this, UpdateBonusDesc);

			KoEvents.RegisterEventListener(CLOSE_CARD, this, delegate(EventParamsInfo epi){ CloseCard(); });
				
			// Any screen transition closes the card, the same as CLOSE_CARD.
			KoEvents.RegisterEventListener("SCREEN_START_MOVING", this, delegate(EventParamsInfo epi){ CloseCard(); });

            KoEvents.RegisterEventListener("catKilled", this, OnCatKilled);

		    mAllowEarlyTerminateTimer = 0.25f;

		    if (args != null)
		    {
                controller = args[0] as ICatIterator;
                summonTimer = 10f;
                // A false second argument nulls both animations, so the popup opens and closes
                // without animating.
                if (!(bool)args[1])
                {
                    inAnimation = outAnimation = null;
                }

                if (args.Length >= 3)
                {
                    multiSummon = (bool)args[2];
                }

                // The type test lets callers pass something other than a CatSlotID in this
                // position; currentSlot then stays at its default.
                if (args.Length >= 4 && args[3] is CatSlotID)
                {
                    currentSlot = (CatSlotID)args[3];
                }

                if (args.Length >= 5)
                {
                    blurredTexture = (Texture)args[4];

                    // The blurred background is hidden by zero scale here. Update's SetBlurTexture
                    // assigns the texture and restores scale one on the next frame.
                    if (blurredBackground != null && blurredTexture != null)
                    {
                        blurredBackground.transform.localScale = Vector3.zero;

                        blackground.SetActive(false);
                        blackground.transform.localScale = Vector3.zero;
                    }
                }

                // catUI is the live in-game UI of the cat, used for current stats and to enable
                // ejecting. It comes from the iterator first, and otherwise from the cat's ticker
                // in the main game. If neither exists it stays null and the card shows stats
                // computed from data.
                if (controller.catUI != null)
                {
                    catUI = controller.catUI;
                }
                else if (controller.Instance != null
                    && KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance) != null)
                {
                    catUI = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance).GetUI();
                }

		        blackground.SetActive(true);

                blackground.GetComponent<Button> ().enabled = true;

                // Must come after controller and catUI are set, since CalculateInfo reads both.
                CreateCatCard();

                // Registered only when a cat is shown, because ScalerChanged leads to
                // CalculateInfo, which needs a controller.
                KoEvents.RegisterEventListener(MultiButtonSelect.CHANGESCALER, this, ScalerChanged);
            }

            // Starts the card at 80% scale on x and y.
            root.localScale = new Vector3(.8f, .8f, 1);

            for (int index = 0; index < starAnims.Count; index++)
            {
                starAnims[index].SetBool("Active", true);
            }

            // Always opens on the first tab.
            ChangeTab(0);
        }

        /// <summary>
        /// Uses the cat the controller points to at close time, so after browsing with the arrows
        /// the events name the last cat shown. The reroll panel is despawned by ID whether or not
        /// it exists.
        /// </summary>
        public override void OnTerminate()
        {
            base.OnTerminate();
            if (changedFavorite)
            {
                KoEvents.DispatchEvent(FAVORITED, controller.Instance.data.actorID);
            }
            if (merged)
            {
                KoEvents.DispatchEvent(MERGED, controller.Instance.data.actorID);
            }

            Manager.DespawnID("ui_panel_reroll");
        }

        /// <summary>
        /// Recalculates one frame later through WaitForUpdateCat instead of at once.
        /// </summary>
        void ScalerChanged(EventParamsInfo epi)
        {
            StartCoroutine(WaitForUpdateCat());
        }

        /// <summary>
        /// Triggers the intro dialogue for three specific cats; any other actor ID does nothing.
        /// </summary>
        public static void StartTutorialsForCard(ActorID actorID)
        {
            switch(actorID)
            {
                case ActorID.Cat0019:
                CatDialogueManager.Get.TriggerDialogue("dialogue_economy_cat_001");
                break;
                case ActorID.Cat0005:
                CatDialogueManager.Get.TriggerDialogue("dialogue_assault_cat_001");
                break;
                case ActorID.Cat0054:
                CatDialogueManager.Get.TriggerDialogue("dialogue_support_cat_000");
                break;
            }
        }

        /// <summary>
        /// The checks run in order and the first faction that matches wins. Military and any
        /// unmatched faction return null, and CalculateInfo then shows "regular_icon" instead.
        /// </summary>
        public static Sprite GetFactionIcon(CatData data)
        {
            Sprite toReturn = null;
            if (data.IsFaction(CatFaction.None))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "regular_icon");
            }
            else if (data.IsFaction(CatFaction.Greek))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "event_currency");
            }
            else if(data.IsFaction(CatFaction.Halloween))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "halloween_Icon");
            }
            else if(data.IsFaction(CatFaction.Thanksgiving))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "thanksgiving_Icon");
            }
            else if(data.IsFaction(CatFaction.Holiday))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "christmas_icon");
            }
            else if(data.IsFaction(CatFaction.Medieval))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "event_currency");
            }
            else if(data.IsFaction(CatFaction.Meme))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "event_currency");
            }
            else if(data.IsFaction(CatFaction.Military))
            {
                toReturn = null;
            }
            else if(data.IsFaction(CatFaction.Norse))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "norse_icon");
            }
            else if(data.IsFaction(CatFaction.Scifi))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "event_currency");
            }
            else if(data.IsFaction(CatFaction.Prestige))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "ui_prestige_currency");
            }
            else if (data.IsFaction(CatFaction.Media))
            {
                toReturn = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "ui_ad_currency");
            }

            return toReturn;
        }

        /// <summary>
        /// Entry point used on open and after browsing; it only rebuilds through CalculateInfo.
        /// </summary>
        protected void CreateCatCard()
        {
            CalculateInfo();
        }

	    /// <summary>
	    /// Index 1 to 5 becomes the shown star count, highlights box index - 1 and sets isMerging.
	    /// Index 6 or more only clears the highlights and recalculates with the old Stars. Merge
	    /// and MergeAll call this with the resulting star count, so the card switches to the new
	    /// cat.
	    /// </summary>
	    public void MergeStarBox(int index)
        {
            for (int i = 0; i < selectedBox.Length; i++)
            {
                selectedBox[i].SetActive(false);
            }

            if (index < 6)
            {
                Stars = index;

                selectedBox[index - 1].SetActive(true);

                isMerging = true;
            }
            CalculateInfo();
        }

	    public void Favourite()
        {
            // Toggles membership: an actor ID already in favorites is removed, otherwise it is
            // added, so two calls cancel out. The list is changed in place on PlayerInfo.
            List<ActorID> curFav = KoSingletonManager<PlayerInfo>.Get.favoriteCats;
            bool toAdd = true;
            if (curFav.Contains(this.controller.Instance.data.actorID))
            {
                KoSingletonManager<PlayerInfo>.Get.favoriteCats.Remove(this.controller.Instance.data.actorID);
                toAdd = false;
            }

            if (toAdd)
            {
                KoSingletonManager<PlayerInfo>.Get.favoriteCats.Add(this.controller.Instance.data.actorID);
            }
            changedFavorite = true;
            CalculateInfo();
        }

        /// <summary>
        /// True when the inventory holds at least two copies of this cat at the shown star count,
        /// and that count is below 5. Example: three 2-star copies give true, and two 5-star copies
        /// give false because 5 is the top level.
        /// </summary>
        public bool IsFusable()
	    {
            int fusables = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(this.controller.Instance.data.actorID), new CatStarRestriction(Stars));

	        if (fusables >= 2 && Stars != 5)
	        {
	            return true;
	        }
	        return false;
	    }

        /// <summary>
        /// Parameter order matches the BONUS_CLICKED dispatch in CalculateInfo: description ID,
        /// title ID, value as float, unlock level as int, then the sprite. The same tempDict fills
        /// both the description and the unlock-level text.
        /// </summary>
        protected void UpdateBonusDesc(EventParamsInfo epi)
        {
            string descID = epi.GetParameter<string>(0);
            string titleID = epi.GetParameter<string>(1);
            float amount = epi.GetParameter<float>(2);
            int level = epi.GetParameter<int>(3);
            Sprite sprite = epi.GetParameter<Sprite>(4);
            Dictionary<string, string> tempDict = new Dictionary<string, string>();

            CatLocalizationManager.AddAmountReplacements(amount, ref tempDict, "amount", "absAmount", "compound", "absCompound", true);
            CatLocalizationManager.AddAmountReplacements(amount, ref tempDict, "value", "absValue", "compound", "absCompound");
            CatLocalizationManager.AddAmountReplacements(level, ref tempDict, "amount", "absValue", "compound", "absCompound");
            tempDict["amountd1"] = amount.ToString("0.0");
            tempDict["amountd2"] = amount.ToString("0.00");


            double compound = amount;

            // The amount is multiplied by 100 and formatted without decimals, so 0.25 becomes "25"
            // and 1.5 becomes "150".
            tempDict["absCompoundx100"] = ((amount * 100d)).ToString("N0");
            

            bonusDesc.gameObject.SetActive(true);
            bonusDesc.text = CatLocalizationManager.Get.Translate(descID, tempDict);
            buffTitle.LocalizationID = titleID;
            buffImage.sprite = sprite;
            buffUnlockLevel.text = CatLocalizationManager.Get.Translate("buff_unlock_text", tempDict);
        }

	    /// <summary>
	    /// Rebuilds the whole card for controller.Instance at the current Stars. It is called on
	    /// open, after browsing, favoriting, merging, star selection and enhance or upgrade events,
	    /// so each step first clears what the previous call created.
	    /// </summary>
	    public void CalculateInfo()
        {
            /*
             * This is the clean up. just clears out the abilities list and destroys them.
             * */
            for (int index = 0; index < abilities.Count; index++)
            {
                GameObject go = abilities[index].gameObject;
                Destroy(go);
            }
            abilities.Clear();

            // New tables on each call, so values from the previous cat never leak into this one.
            mReplacementTable = new Dictionary<string, string>();
            mScalerTable = new Dictionary<string, double>();

            CatData data = this.controller.Instance.data;
            QuestInstance currentQuest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;

            // A quest that rejects this cat makes canEquipCat false, which later hides the equip
            // button.
            if (currentQuest)
            {
                canEquipCat = currentQuest.Data.CanCatParticipateInQuest(this.controller.Instance);
            }

            // During a merge view Stars stays as MergeStarBox set it. Otherwise it follows the
            // instance's boosted star count.
            if (!isMerging)
            {
                Stars = this.controller.Instance.NumberOfBoostedStars;
            }

            int currentLevel = 1;
            int maxLevel = 0;

            if (catUI != null)
            {
                currentLevel = catUI.Level;
            }

            if (Stars <= 0)
            {
                Stars = 1;
            }

            // maxLevelForStar is indexed from zero, so a 3-star view reads entry 2. The clamp
            // above keeps a zero or negative star count from producing index -1.
            maxLevel = data.maxLevelForStar[Stars - 1];

            catName.text = CatLocalizationManager.Get.Translate(this.controller.Instance.data.name);

            /*
             * New ability section
             **/
            for (int index = 0; index < this.controller.Instance.data.catBuffs.Count; index++)
            {
                // ShowBuff decides per star count which buffs appear, so the ability list can
                // change when a different star box is picked.
                if (this.controller.Instance.data.catBuffs[index].ShowBuff(Stars))
                {
                    GameObject buff = Instantiate(abilityDescPrefab);
                    buff.transform.SetParent(abilityDescContain.transform, false);
                    CatCardAbility cardAbility = buff.GetComponent<CatCardAbility>();

                    if (!string.IsNullOrEmpty(this.controller.Instance.data.catBuffs[index].titleLoc))
                    {
                        cardAbility.title.text = CatLocalizationManager.Get.Translate(this.controller.Instance.data.catBuffs[index].titleLoc);
                        cardAbility.title.gameObject.SetActive(true);
                    } else
                    {
                        cardAbility.title.text = string.Empty;
                        cardAbility.title.gameObject.SetActive(false);
                    }

                    abilities.Add(cardAbility);

                    // Refills the replacement tables for this buff right before translating, since
                    // each buff's values depend on its own value at the current Stars.
                    InitializeReplacement(this.controller.Instance.data.catBuffs[index]);
                    cardAbility.abilityDesc.text = CatLocalizationManager.Get.Translate(this.controller.Instance.data.catBuffs[index].descriptionLoc,
                        mReplacementTable, mScalerTable);
                }
            }
            
            catFace.sprite = KoAssetLoader.LoadSpriteFromAtlas(this.controller.Instance.data.catPortraitAtlas, this.controller.Instance.data.portraitSpriteID);

            CatImage.sprite = KoAssetLoader.LoadSprite(this.controller.Instance.data.fullSpriteID);

            // A cat with no full sprite falls back to a silhouette from the card-back atlas.
            if (CatImage.sprite == null)
            {
                CatImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/main_card_back", "wiskers_sil");
            }

            if (Portrait != null)
            {
                CatabasePanel.ChangeBorder(this.controller.Instance.Rarity, Portrait, true);
            }

            if (cardBack != null)
            {
                // The sprite name is built from the lowercase rarity, for example
                // "blurred_catcard_epic" for an Epic cat.
                cardBack.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/main_card_back", "blurred_catcard_" + this.controller.Instance.Rarity.ToString().ToLower());
            }

            for (int index = 0; index < starsList.Count; index++)
            {
                if (index < Stars)
                {
                    starsList[index].SetActive(true);
                }
                else
                {
                    starsList[index].SetActive(false);
                }
            }

            Sprite factionIcon = GetFactionIcon(this.controller.Instance.data);

            if (factionIcon != null)
            {
                factionImage.sprite = factionIcon;
            }
            else
            {
                factionImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "regular_icon");
            }

            float ad = this.controller.Instance.data.attackDelay;
            double ca = this.controller.Instance.data.critMultiplier;

            double damage = 0;
            double dps = 0;

            // Stars is at least 1 by this point, so only the else branch runs, and 3 stars
            // highlight box 2.
            if (selectedBox.Length > 0)
            {
                for (int i = 0; i < selectedBox.Length; i++)
                {
                    selectedBox[i].SetActive(false);
                }

                if (Stars - 1 < 0)
                {
                    selectedBox[Stars].SetActive(true);
                }
                else
                {
                    selectedBox[Stars - 1].SetActive(true);
                }
            }

            // A live cat shows its in-game DPS, health and crit ratio, and the extra pieces are
            // hidden. Without catUI the values come from data for the shown star count at level 1
            // (currentLevel stays 1), and the extra pieces are shown.
            if (catUI != null)
            {
                dps = catUI.NormalDPS;

                if(catUI.NormalDamage == 0)
                {
                    Debug.LogError("cat damage is 0 for cat with ID" + catUI.GetActorID());
                }

                // The crit multiplier is crit damage over normal damage: 300 over 100 gives 3. A
                // zero normal damage only logs an error before this division.
                ca = catUI.CritDamage / catUI.NormalDamage;

                healthText.text = catUI.MaxHealth.ToString();

                HideExtraPieces();
            }
            else
            {
                dps = this.controller.Instance.data.InitialNormalDPS(Stars);

                healthText.text = Mathf.Floor((float)controller.Instance.data.GetUnmodifiedHealth(Stars, currentLevel)).ToString();

                ShowExtraPieces();
            }
            
            

            FriendlyNum temp = new FriendlyNum(false);
            temp.CreateString(dps);

            // FriendlyNum turns the raw DPS double into display text.
            DpsText.text = temp.CreateString(dps);

            ASText.text = ad.ToString("f1");

            // The attack delay first appears as a number with one decimal, then a word replaces it
            // by band: 1.5 gives fast, 3.0 medium, 5.0 slow and 8.0 very slow. A value in none of
            // the bands keeps the number.
            if (ad < 2.26f)
            {
                ASText.text = CatLocalizationManager.Get.Translate("ui_card_fast");
            }
            else if (ad > 2.26 && ad < 3.75f)
            {
                ASText.text = CatLocalizationManager.Get.Translate("ui_card_med");
            }
            else if (ad > 3.76f && ad < 6)
            {
                ASText.text = CatLocalizationManager.Get.Translate("ui_card_slow");
            }
            else if (ad > 6)
            {
                ASText.text = CatLocalizationManager.Get.Translate("ui_card_very_slow");
            }


            // Format "#.00" keeps two decimals and drops a zero integer part, so 3 shows "3.00"
            // and 0.5 shows ".50".
            CritText.text = ca.ToString("#.00");

            // A cat with a ticker save shows current and max level, with max taken from the
            // instance's own star count. Other cats show only the max level for the shown Stars.
            if (controller.Instance.tickerSave != null)
            {
                Level.text = CatLocalizationManager.Get.Translate("ui_level_progress_cat_card", new Dictionary<string, string> { 
                    { "current", CatLocalizationManager.Get.FormatNumber(currentLevel, "N0") }, 
                    { "max", CatLocalizationManager.Get.FormatNumber(this.controller.Instance.data.maxLevelForStar[(controller.Instance.NumberOfBoostedStars - 1)], "N0") } });
            }
            else
            {
                Level.text = CatLocalizationManager.Get.Translate("cat_card_max", new Dictionary<string, string> { { "amount", CatLocalizationManager.Get.FormatNumber(maxLevel, "N0") } });

            }

            // Unity defers Destroy until the end of the frame, so childCount stays the same while
            // this loop runs and every old entry is removed.
            for (int i = 0; i < bonusContainer.childCount; i++)
            {
                Destroy(bonusContainer.GetChild(i).gameObject);
            }

            bonusDesc.gameObject.SetActive(false);

            // Makes sure that only the first matching bonus is announced.
            bool toggled = false;

            for (int i = 0; i < controller.Instance.data.bonuses.Count; i++)
            {
                GameObject toAdd = Instantiate(abilityEntry);
                bool curBonusOwned = false;
                bool nextBonusOwned = false;

                bool curBonusMaxed = false;

                if (controller.Instance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
                {
                    curBonusOwned = true;
                }

                // The last bonus has no next one, so nextBonusOwned stays false for it and a
                // non-empty bonus list always selects an entry.
                if (controller.Instance.data.bonuses.Count > (i + 1))
                {
                    if (controller.Instance.GetBonusIndexOwnedState(i + 1) != CatInstance.CatBonusOwnedState.NotOwned)
                    {
                        nextBonusOwned = true;
                    }
                }

                if(Stars >= 0)
                { 
                    curBonusMaxed = controller.Instance.data.bonuses[i].level <= maxLevel;
                }

                toAdd.transform.SetParent(bonusContainer, false);

                //check for when the item is selected
                if (!nextBonusOwned && !toggled)
                {
                    // The first bonus whose next bonus is not owned is selected. With three
                    // bonuses where only 0 and 1 are owned, index 0 is skipped because bonus 1 is
                    // owned, and index 1 is selected. Dispatching BONUS_CLICKED fills the
                    // description through this card's own UpdateBonusDesc listener.
                    toggled = true;
                    KoEvents.DispatchEvent(BONUS_CLICKED, this.controller.Instance.data.bonuses[i].descID, this.controller.Instance.data.bonuses[i].titleID, 
                        this.controller.Instance.data.bonuses[i].value, this.controller.Instance.data.bonuses[i].level, KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", this.controller.Instance.data.bonuses[i].spriteID));
                    bonusDesc.gameObject.SetActive(true);
                }
            }

            // Copies owned at the shown star count. Zero hides favorite, merge and equip.
            int catCopies = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, Stars);

            FavoriteButton.gameObject.SetActive(catCopies > 0);

            bool moreThanOneCopy = false;

            // Checks star values 0 through 4 and stops at the first one with more than one copy;
            // that alone decides whether Merge All is shown.
            for (int i = 0; i < 5; i++)
            {
                if (KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, i) > 1)
                {
                    moreThanOneCopy = true;
                    break;
                }
            }

            bool isCatOwnedInQuest = false;

            if (this.controller.Instance.tickerSave != null)
            {
                isCatOwnedInQuest = true;
            }

            for (int i = 0; i < imagesToGrey.Count; i++)
            {
                // Cat icons keep their color when a copy exists at this star count, or when the
                // lineup cat is shown at its own star count. Otherwise they are drawn desaturated.
                KoImageTools.SaturateSprite(imagesToGrey[i], catCopies > 0 || (isCatOwnedInQuest && Stars == this.controller.Instance.NumberOfBoostedStars), true);
            }
            
            //now going to check if merging is involved
            if (catCopies > 0)
            {
                // Equipping is offered only for a cat that is not already live in the game and
                // that the current quest allows. Being in merge mode hides it again.
                equipButton.SetActive(catUI == null && canEquipCat);
                mergeButton.gameObject.SetActive(IsFusable());

                if (KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge)
                {
                    equipButton.SetActive(false);
                }
            }
            else
            {
                mergeButton.gameObject.SetActive(false);
                equipButton.SetActive(false);
            }

            mergeAllButton.gameObject.SetActive(moreThanOneCopy);

            // These later checks override the choices above: a cat with a ticker save cannot be
            // merged, and a cat opened with a live UI loses merge, Merge All and equip.
            if(this.controller.Instance.tickerSave != null)
            {
                mergeButton.gameObject.SetActive(false);
            }

            if (this.controller.catUI != null)
            {
                TurnOffMerge();
                equipButton.SetActive(false);
            }

            // Class icon for the cat's traits and rarity; see ChangeIcon.
            ChangeIcon(controller.Instance.GetTraits(), controller.Instance.Rarity, classIcon);

            // Copy counts for each of the five star levels, always shown for all levels whatever
            // the current Stars.
            oneStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 1).ToString();
            twoStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 2).ToString();
            threeStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 3).ToString();
            fourStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 4).ToString();
            fiveStarAmount.text = KoSingletonManager<PlayerInfo>.Get.GetCatCount(controller.Instance.data.actorID, false, true, 5).ToString();

            // Only a cat with live game UI can be ejected. The next check hides the button again
            // when that cat's health is zero or lower.
            if (catUI != null)
            {
                if (ejectButton)
                {
                    ejectButton.SetActive(true);
                }
            }
            else if (ejectButton)
            {
                ejectButton.SetActive(false);
            }

            if (catUI != null && catUI.CurrHealth <= 0)
            {
                ejectButton.SetActive(false);
            }

            //color the traits
            switch(this.controller.Instance.Rarity)
            {
                // Common uses plain white instead of the serialized common color. An unmatched
                // rarity or type leaves rarity, trait and curColor as they were from the previous
                // call.
                case CatRarity.Common:
                rarity = CatLocalizationManager.Get.Translate("rarity_common");
                curColor = Color.white;
                break;
                case CatRarity.Uncommon:
                rarity = CatLocalizationManager.Get.Translate("rarity_uncommon");
                curColor = uncommon;
                break;
                case CatRarity.Rare:
                rarity = CatLocalizationManager.Get.Translate("rarity_rare");
                curColor = rare;
                break;
                case CatRarity.Epic:
                rarity = CatLocalizationManager.Get.Translate("rarity_epic");
                curColor = epic;
                break;
                case CatRarity.Legendary:
                rarity = CatLocalizationManager.Get.Translate("rarity_legendary");
                curColor = legendary;
                break;
            }

            switch(this.controller.Instance.data.Type)
            {
                case CatType.Assault:
                trait = CatLocalizationManager.Get.Translate("catabase_assault");
                break;
                case CatType.Economy:
                trait = CatLocalizationManager.Get.Translate("catabase_economy");
                break;
                case CatType.Support:
                trait = CatLocalizationManager.Get.Translate("catabase_support");
                break;
            }

            // The translated names are uppercased before being put into "ui_faction" and
            // "ui_rarity".
            mReplacementTable["Faction"] = trait.ToUpper();
            mReplacementTable["Rarity"] = rarity.ToUpper();
            CatTrait.text = CatLocalizationManager.Get.Translate("ui_faction", mReplacementTable);
            catRarity.text = CatLocalizationManager.Get.Translate("ui_rarity", mReplacementTable);
            CatTrait.color = curColor;

            // Tutorial quests never allow ejecting, even when the checks above showed the button.
            if (currentQuest && currentQuest.Data.eventType == QuestData.QuestType.Tutorial)
            {
                ejectButton.SetActive(false);
            }

            if(enhanceButton)
            {
                bool tempBool = false;
                // Enhance is offered when the "enhanceActive" flag is on and the inventory holds
                // this cat at 1 to 4 stars, stopping at the first level found.
                for (int i = 1; i < 5; i++)
                {
                    var cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(controller.Instance.data.actorID),
                        new CatStarRestriction(i));

                    if (cats.Count > 0)
                    {
                        tempBool = true;
                        break;
                    }
                }

                enhanceButton.gameObject.SetActive(KoSingletonManager<StaticVariables>.Get.GetBool("enhanceActive") && tempBool);
            }

            List<ActorID> curFav = KoSingletonManager<PlayerInfo>.Get.favoriteCats;
            if (FavouriteImage != null)
            {
                // Red heart for a favorite cat, grey otherwise; this refresh is what makes
                // Favourite's toggle visible.
                FavouriteImage.sprite = curFav.Contains(this.controller.Instance.data.actorID) ? RedHeart : GreyHeart;
            }
        }

        /// <summary>
        /// Does nothing without a live cat UI, which matches the eject button being shown only in
        /// that case.
        /// </summary>
        public void EjectCat()
        {
            if (catUI != null)
            {
                StartCoroutine(EjectCatConfirm());
            }
        }

        /// <summary>
        /// Asks for confirmation, then ejects unless the current quest requires this cat and only
        /// one ticker save of it exists. Ejecting by slot is preferred when a valid slot with a
        /// save is known; otherwise the cat's ticker gives the slot.
        /// </summary>
        protected IEnumerator EjectCatConfirm()
        {
            string title = CatLocalizationManager.Get.Translate("ui_eject_title");
            string desc = CatLocalizationManager.Get.Translate("ui_eject_description");
            string buttonText = CatLocalizationManager.Get.Translate("ui_eject");

            IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
            mEjectCatAreYouSureDialogHandle =
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype,
                title, desc, buttonText);

            // Polls once per frame until the dialog is gone, then reads its first return value as
            // the answer.
            while (mEjectCatAreYouSureDialogHandle.isAlive)
            {
                yield return new WaitForEndOfFrame();
            }

            if (mEjectCatAreYouSureDialogHandle.Entity.GetReturnValue<bool>(0))
            {
                bool canEject = true;

                if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance)
                {
                    // Every required entry equal to this cat re-checks the owned amount. Exactly
                    // one copy blocks the eject, so the quest is not left without a required cat.
                    List<ActorID> requiredCats = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.RequiredCats();
                    ActorID actorId = controller.Instance.data.actorID;
                    for (int i = 0; i < requiredCats.Count; i++)
                    {
                        if (actorId == requiredCats[i])
                        {
                            int amountOwned = KoSingletonManager<PlayerInfo>.Get.FindTickerSaveIDAmount(actorId);

                            if (amountOwned == 1)
                            {
                                canEject = false;
                            }
                        }
                    }
                }

                var temp = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(currentSlot);

                // Both eject paths pass the same flags to CatEject and then close the card.
                if (canEject && currentSlot != CatSlotID.Invalid && temp != null)
                {
                    CatInstance removedCat;
                    KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CatEject(currentSlot, true, false, true, out removedCat);
                    CloseCard();
                }
                else if (canEject)
                {
                    CatInstance removedCat;
                    // Fallback when no usable slot is known; the ticker found for this instance
                    // supplies its SlotID.
                    Ticker test = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance);

                    KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CatEject(test.SlotID, true, false, true, out removedCat);
                    CloseCard();
                }
                else
                {
                    // Explains that the cat is required by the quest, and the card stays open.
                    title = CatLocalizationManager.Get.Translate("required_cat_title");
                    desc = CatLocalizationManager.Get.Translate("required_cat_desc");

                    KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc);
                }
            }
        }

        /// <summary>
        /// Builds the sprite name as "Icon", then the rarity, then the first of Assault, Support or
        /// Economy found in traits, in that order. For example, an Epic cat with Type_Assault loads
        /// "Icon_Epic_Assault". A null or empty trait list leaves the type part out, and a missing
        /// sprite hides the icon.
        /// </summary>
        public static void ChangeIcon(List<ActorTrait> traits, CatRarity curRarity, Image icon)
        {
            string toLoad = "Icon";

            icon.gameObject.SetActive(true);

            if (curRarity == CatRarity.Common)
            {
                toLoad += "_Common";
            }
            else if (curRarity == CatRarity.Uncommon)
            {
                toLoad += "_Uncommon";
            }
            else if (curRarity == CatRarity.Rare)
            {
                toLoad += "_Rare";
            }
            else if (curRarity == CatRarity.Epic)
            {
                toLoad += "_Epic";
            }
            else if (curRarity == CatRarity.Legendary)
            {
                toLoad += "_Legendary";
            }

            if (traits != null && traits.Count > 0)
            {
                if (traits.Contains(ActorTrait.Type_Assault))
                {
                    toLoad += "_Assault";
                }
                else if(traits.Contains(ActorTrait.Type_Support))
                {
                    toLoad += "_Support";
                }
                else if(traits.Contains(ActorTrait.Type_Economy))
                {
                    toLoad += "_Economy";
                }
            }

            Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/New UI Atlas", toLoad);
            if (sprite != null)
            {
                icon.sprite = sprite;
                icon.gameObject.SetActive(true);
            }
            else
            {
                icon.gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// Combines two copies at the shown star count into one copy with one more star, so two
        /// 2-star copies become one 3-star. It needs at least two matching copies, which is the
        /// same condition IsFusable uses to show the merge button.
        /// </summary>
        public void Merge()
        {
            List<CatInstance> previousInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
                new CatActorIDRestriction(controller.Instance.data.actorID),
                new CatStarRestriction(Stars));
            CatInstance newData = new CatInstance(controller.Instance.data) { NumberOfBoostedStars = Stars + 1 };

            // The new copy is added before the two old copies are removed.
            CatInventoryManager.Get.AddItem(newData, false);

            CatInventoryManager.Get.RemoveItem(previousInstances[1]);
            CatInventoryManager.Get.RemoveItem(previousInstances[0]);

            KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_MERGED", 1d);

            KoEvents.DispatchEvent("CatsFused", newData, 0d);
            
            // Switches the card to the new star count, which also sets isMerging, then hides the
            // cat image until the fusion animation ends.
            MergeStarBox(Stars + 1);
            ToggleCatState(false);

            // Update watches this handle and shows the cat image again once the popup closes.
            handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", newData, this);
            merged = true;
        }

        /// <summary>
        /// Merges upward from 1 to 4 stars, pairing copies until fewer than two remain at each
        /// level. Copies made at one level are counted at the next, so four 1-star copies become
        /// two 2-star copies and then one 3-star copy. numGained[k] counts the new (k+2)-star
        /// copies still left, and totalCatsGained counts copies left after later merges.
        /// </summary>
        public void MergeAll()
        {
            int highestStarsMerged = 0;
            int totalCatsGained = 0;

            List<int> numGained = new List<int> { 0, 0, 0, 0 }; 

            for (int i = 1; i <= 4; i++)
            {
                var totalCats = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(controller.Instance.data.actorID),
                    new CatStarRestriction(i));

                while (totalCats >= 2)
                {
                    numGained[i - 1]++;
                    totalCatsGained++;

                    //only display the highest number of stars merged.
                    highestStarsMerged = i;

                    CatInstance newData = new CatInstance(controller.Instance.data) { NumberOfBoostedStars = i + 1 };

                    CatInventoryManager.Get.AddItem(newData, false);

                    var cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(controller.Instance.data.actorID),
                        new CatStarRestriction(i));

                    CatInventoryManager.Get.RemoveItem(cats[1]);
                    CatInventoryManager.Get.RemoveItem(cats[0]);

                    totalCats -= 2;

                    // Up to two copies gained at the level below were used in this merge, so they
                    // are taken off the counts. In the four-copy example, level 2 gives numGained
                    // [0, 1, 0, 0] and totalCatsGained 1.
                    if (i > 1)
                    {
                        int usedGained = Math.Min(2, numGained[i - 2]);
                        numGained[i - 2] -= usedGained;
                        totalCatsGained -= usedGained;
                    }

                    KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_MERGED", 1d);
                }
            }
            
            // Shows the highest star count reached. If nothing was merged, highestStarsMerged
            // stays 0 and the card shows 1 star.
            CatInstance newCatData = new CatInstance(controller.Instance.data) { NumberOfBoostedStars = highestStarsMerged + 1 };

            MergeStarBox(newCatData.NumberOfBoostedStars);

            // The result summary appears only when more than one copy is left from the merges. It
            // is spawned hidden so it waits behind the fusion animation.
            if (totalCatsGained > 1)
            {
                resultHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<MergeResultPopup>(
                    "ui_popup_merge_result", newCatData.data, numGained[0],
                numGained[1], numGained[2], numGained[3]);
                resultHandle.Entity.gameObject.SetActive(false);
            }

            handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", newCatData, this);
            ToggleCatState(false);
            merged = true;
        }

        /// <summary>
        /// Hides the whole card and the extra pieces.
        /// </summary>
        public void HideCard()
        {
			rootObject.SetActive(false);
            HideExtraPieces();
        }

        public void HideExtraPieces()
        {
            for(int i = 0; i < objectsThatCanBeTurnedOff.Count; i++)
            {
                objectsThatCanBeTurnedOff[i].SetActive(false);
            }
        }

        public void ShowExtraPieces()
        {
            for (int i = 0; i < objectsThatCanBeTurnedOff.Count; i++)
            {
                objectsThatCanBeTurnedOff[i].SetActive(true);
            }
        }

        public void TurnOffArrows(bool res)
        {
            LeftArrow.gameObject.SetActive(res);
            RightArrow.gameObject.SetActive(res);
        }

		/// <summary>
		/// Shows the card and all extra pieces, but keeps both merge buttons hidden.
		/// </summary>
		public void RevealCard()
        {
			rootObject.SetActive(true);

            for (int i = 0; i < objectsThatCanBeTurnedOff.Count; i++)
            {
                objectsThatCanBeTurnedOff[i].SetActive(true);
            }

            mergeButton.gameObject.SetActive(false);
            mergeAllButton.gameObject.SetActive(false);

        }

        public void TurnOffMerge()
        {
            mergeButton.gameObject.SetActive(false);
            mergeAllButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows or hides only the cat's artwork; the merge methods hide it during the fusion
        /// animation.
        /// </summary>
        public void ToggleCatState(bool state)
        {
            CatImage.gameObject.SetActive(state);
        }

        /// <summary>
        /// Taps are ignored until the 0.25 second guard set on open has run out.
        /// </summary>
        public void OnBackgroundClick()
        {
            if (mAllowEarlyTerminateTimer <= 0f)
            {
                AnimateAndClose();
            }
        }

        /// <summary>
        /// Called every frame, so the blurred background appears as soon as a texture exists and
        /// then stays at full scale.
        /// </summary>
        private void SetBlurTexture()
        {
            if (blurredTexture != null && blurredBackground != null)
            {
                blurredBackground.canvasRenderer.SetTexture (blurredTexture);
                blurredBackground.transform.localScale = Vector3.one;
            }
        }
        
        private void Update()
        {
            SetBlurTexture();

            if (mAllowEarlyTerminateTimer > 0f)
            {
                mAllowEarlyTerminateTimer -= Time.deltaTime;
            }

            // Runs once when the fusion animation closes, because the handle is then cleared.
            if (handle != null && !handle.isAlive)
            {
                ToggleCatState(true);
                handle = null;

                if(resultHandle != null && resultHandle.isAlive)
                {
                    resultHandle.Entity.gameObject.SetActive(true);
                }
            }

            if (CatDialogueManager.Get.GetActiveDialogueData() == null && catUI == null)
            {
                switch (SwipeDetector.GetState())
                {
                    case SwipeState.NoTouch:
                    case SwipeState.Touching:
                    case SwipeState.SwipeUp:
                    case SwipeState.SwipeDown:
                    case SwipeState.TinySwipe:
                        break;
                    case SwipeState.SwipeRight:
                        break;
                    case SwipeState.SwipeLeft:
                        break;
                    default:
                        Debug.LogError("unhandled case " + SwipeDetector.GetState());
                        break;
                }
            }

            // Auto-close for multi-summon: after 10 seconds the card closes itself.
            if (multiSummon)
            {
                summonTimer -= Time.deltaTime;

                if (summonTimer <= 0)
                {
                    AnimateAndClose();
                    return;
                }
            }
        }

        /// <summary>
        /// Moves to the next cat if one exists. catUI is resolved again and set to null when there
        /// is none, so live-only buttons from the previous cat disappear. The close button is then
        /// shown again.
        /// </summary>
        public void NextEntry()
        {
			if(controller.Next != null)
			{
				KoEvents.DispatchEvent("INFO_SLOT_OPENED");
				controller = controller.Next;
                if (controller.catUI != null)
                {
                    catUI = controller.catUI;
                }
                else if (controller.Instance != null
                    && KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance) != null)
                {
                    catUI = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance).GetUI();
                }
                else
                {
                    catUI = null;
                }
				CreateCatCard();
				HideClose(false);
			}
        }

        /// <summary>
        /// Same as NextEntry, but in the other direction.
        /// </summary>
        public void PrevEntry()
        {
			if(controller.Previous != null)
			{
				KoEvents.DispatchEvent("INFO_SLOT_OPENED");
				controller = controller.Previous;
                if (controller.catUI != null)
                {
                    catUI = controller.catUI;
                }
                else if (controller.Instance != null
                    && KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance) != null)
                {
                    catUI = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindTicker(controller.Instance).GetUI();
                }
                else
                {
                    catUI = null;
                }
				CreateCatCard();
				HideClose(false);
			}
        }

        /// <summary>
        /// Waits until the end of the current frame, so other scaler listeners can update first.
        /// </summary>
        IEnumerator WaitForUpdateCat()
        {
            yield return new WaitForEndOfFrame();

            CalculateInfo();
        }

	    /// <summary>
	    /// Opens the enhance popup for this cat's data; the card refreshes through the
	    /// "enhance_cat" and "upgrade_cat" listeners.
	    /// </summary>
	    public void Enhance()
	    {
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_enhance", controller.Instance.data);
	    }

        /// <summary>
        /// Places a copy at the shown star count into a slot, then always closes the card. It uses
        /// the slot passed in on open or the first free cat slot, and shows a full-slots message
        /// when there is no slot.
        /// </summary>
        public void EquipCat()
        {
            if (controller is CatSelectEntry)
            {
                // the free-cat pick (CatSelectEntry.ShowCatCard) takes the cat of the stars shown
                returnValues = new List<object> { true, CatInventoryManager.Get.GetItemsOfType<CatInstance>(
                    new CatStarRestriction(Stars), new CatActorIDRestriction(controller.Instance.data.actorID))[0] };
                // The spawner reads returnValues as true followed by the chosen instance. Taking
                // element 0 needs at least one copy at the shown stars.
                AnimateAndClose();
                return;
            }

            if(currentSlot == CatSlotID.Invalid)
            {
                if(KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot() != null)
                {
                    currentSlot = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot().ID;
                }
            }

            if (currentSlot != CatSlotID.Invalid)
            {
                List<CatInstance> matchingStarMatchingID = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
                    new CatStarRestriction(Stars), new CatActorIDRestriction(controller.Instance.data.actorID));
                
                // When the quest limits slots, the slot's number cast to int must not exceed the
                // limit. With a limit of 3, slot value 2 equips and slot value 4 shows the limit
                // popup.
                if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null
                    && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit.HasValue)
                {
                    int limit = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;

                    int currentAmount = KoSingletonManager<PlayerInfo>.Get.GetTickerCount;
                    var update = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);

                    if (limit >= (int)currentSlot)
                    {
                        CatInstance toAdd = matchingStarMatchingID[0];
                        update.UseCat(new NewCatData(toAdd), false);
                        KoEvents.DispatchEvent("equipped_cat");
                        KoEvents.DispatchEvent("cat_equipped", toAdd, (int)currentSlot);
                    }
                    else
                    {
                        // Puts the limit into the scaler table so that "cat_limit_desc" can
                        // display it.
                        mScalerTable["limit"] = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;
                        var popupTitle = CatLocalizationManager.Get.Translate("cat_limit_title");
                        var popupDesc = CatLocalizationManager.Get.Translate("cat_limit_desc", null, mScalerTable);
                        KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", popupTitle, popupDesc);
                    }
                }
                else if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null)
                {
                    // With no quest there is no limit, and the first matching copy is equipped
                    // directly.
                    var update = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);
                    CatInstance toAdd = matchingStarMatchingID[0];

                    update.UseCat(new NewCatData(toAdd), false);

                    KoEvents.DispatchEvent("equipped_cat");
                    KoEvents.DispatchEvent("cat_equipped", toAdd, (int)currentSlot);
                }
                else
                {
                    // A quest without a slot limit equips only when a matching copy exists;
                    // otherwise nothing happens before the card closes.
                    if (matchingStarMatchingID.Count > 0)
                    {
                        CatInstance toAdd = matchingStarMatchingID[0];

                        var update = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindCatSlotUpdate(currentSlot);

                        update.UseCat(new NewCatData(toAdd), false);

                        KoEvents.DispatchEvent("equipped_cat");
                        KoEvents.DispatchEvent("cat_equipped", toAdd, (int)currentSlot);
                    }
                }
}
else
{
    // No slot passed in and no first cat slot available.
    var popupTitle = CatLocalizationManager.Get.Translate("catabase_full_slots_title");
    var popupDesc = CatLocalizationManager.Get.Translate("catabase_full_slots_desc");

    KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay",
        popupTitle, popupDesc);
}

AnimateAndClose();
        }

        /// <summary>
        /// Highlights the tab at index with the active sprite and shows only its panel. An index
        /// outside the range makes every tab inactive.
        /// </summary>
        public void ChangeTab(int index)
        {
            for (int i = 0; i < tabImages.Count; i++)
            {
                tabImages[i].sprite = i == index ? activeTab : inactviveTab;
                tabPanel[i].SetActive(i == index);
            }
        }

        /// <summary>
        /// Fills the replacement tables with one buff's value at the current Stars in several
        /// formats. For a value of 1.25: "amount" is "1", "amountx100" is "125", "compoundx100" is
        /// "25" and "amountd2" is "1.25". For 0.8, "compoundx100" is "-20" and "absCompoundx100" is
        /// "20".
        /// </summary>
        public void InitializeReplacement(CatBuff newBuff)
        {
            CatBuff curBonus = newBuff;

            if (Stars == 0)
            {
                Stars = 1;
            }

            double multiplierValue = curBonus.GetBuffValueByStars(Stars);
            double absoluteValue = Math.Abs(multiplierValue);

            // The compound value is the change relative to 1, so 1.25 gives 0.25 and 0.8 gives
            // -0.2.
            double compoundValue = multiplierValue - 1;
            double absoluteCompoundValue = Math.Abs(compoundValue);

            //amount stuff
            mReplacementTable["amount"] = multiplierValue.ToString("N0");
            mReplacementTable["amountx1"] = (multiplierValue * 1).ToString("N0");
            mReplacementTable["amountx10"] = (multiplierValue * 10).ToString("N0");
            mReplacementTable["amountx100"] = (multiplierValue * 100).ToString("N0");

            //absolute amount stuff
            mReplacementTable["absAmount"] = absoluteValue.ToString("N0");
            mReplacementTable["absAmountx1"] = (absoluteValue * 1).ToString("N0");
            mReplacementTable["absAmountx10"] = (absoluteValue * 10).ToString("N0");
            mReplacementTable["absAmountx100"] = (absoluteValue * 100).ToString("N0");

            //used to finds the amount bonus the buff "positively" has.
            mReplacementTable["compound"] = (compoundValue).ToString("N0");
            mReplacementTable["compoundx1"] = (compoundValue * 1).ToString("N0");
            mReplacementTable["compoundx10"] = (compoundValue * 10).ToString("N0");
            mReplacementTable["compoundx100"] = (compoundValue * 100).ToString("N0");

            //used to find just the number that the buff impacts.
            mReplacementTable["absCompound"] = (absoluteCompoundValue).ToString("N0");
            mReplacementTable["absCompoundx1"] = (absoluteCompoundValue * 1).ToString("N0");
            mReplacementTable["absCompoundx10"] = (absoluteCompoundValue * 10).ToString("N0");
            mReplacementTable["absCompoundx100"] = (absoluteCompoundValue * 100).ToString("N0");


            mReplacementTable["absAmountd1"] = absoluteValue.ToString("0.0");
            mReplacementTable["absAmountd2"] = absoluteValue.ToString("0.00");

            mReplacementTable["amountd1"] = multiplierValue.ToString("0.0");
            mReplacementTable["amountd2"] = multiplierValue.ToString("0.00");

            // Every scaler key gets the same value, so translation uses the buff value whichever
            // scaler the text names.
            mScalerTable["scalerBird"] = multiplierValue;
            mScalerTable["scalerDog"] = multiplierValue;
            mScalerTable["scalerReptile"] = multiplierValue;
            mScalerTable["scalerVermin"] = multiplierValue;
            mScalerTable["scalerRacoon"] = multiplierValue;
            mScalerTable["ScalerGroupCanine"] = multiplierValue;

            // Without a live cat UI, "current" stays unset or keeps the value from an earlier buff
            // in the same CalculateInfo call.
            if (catUI != null)
            {
                mReplacementTable["current"] = catUI.Level.ToString();
            }
            mReplacementTable["max"] = controller.Instance.data.maxLevelForStar[(Stars - 1)].ToString();

            // Number of cats the buff can affect at this star count.
            mReplacementTable["numCats"] = newBuff.Buff.MaxAffectedCount(Stars).ToString();
        }

        /// <summary>
        /// The ticker save is compared by reference. A match means the shown lineup cat died, so
        /// ejecting is turned off and any open confirmation dialog is closed with No.
        /// </summary>
        public void OnCatKilled(EventParamsInfo epi)
        {
            TickerSave ts = epi.GetParameter<TickerSave>(0, null);

            bool isThisLineup = ts == controller.Instance.tickerSave;

            if (isThisLineup)
            {
                if (ejectButton != null)
                {
                    ejectButton.SetActive(false);
                }

                if (mEjectCatAreYouSureDialogHandle != null)
                {
                    mEjectCatAreYouSureDialogHandle.Entity.CloseNo();
                }
            }
        }

        /// <summary>
        /// Announces the card closing and closes it. A card not spawned through a UI handle is also
        /// destroyed directly. The dialog handle is cleared so OnCatKilled no longer reaches the
        /// old dialog.
        /// </summary>
        public void CloseCard()
        {
            KoEvents.DispatchEvent("opened_cat_card");

            if (Handle == null)
            {
                Destroy(gameObject);
            }

            AnimateAndClose();

            mEjectCatAreYouSureDialogHandle = null;
        }

        public void SetParent(Transform parent)
        {
            transform.SetParent(parent, false);
        }

        /// <summary>
        /// Shows the equip button when the argument is true and the quest allows this cat.
        /// </summary>
        public void HideEquipButton(bool hide)
        {
            equipButton.SetActive(hide && canEquipCat);
        }

        /// <summary>
        /// True hides the close button, and false shows it.
        /// </summary>
        public void HideClose (bool hide)
        {
            closeButton.SetActive (!hide);
        }
	}
}

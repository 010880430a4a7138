/*
 * Runs the summon tab: it lists the gacha boxes that can be bought, describes the selected box,
 * and steps through the cats that a purchase summoned. OnInitialize resets the view, registers
 * event listeners and starts SlowLoadComponents. That coroutine picks a starting box, spawns the
 * box entries over several frames and preselects one of them. SelectBox hands the shared cost,
 * label and container widgets to the chosen entry, then rebuilds the preview panel through
 * ClearInfo and UpdateBoxInfoPanel. After a purchase, SummonCat supplies the rolled cats: NextCat
 * plays one animation per cat, SummonCatAnimFinished shows that cat's card and reroll option, and
 * ClickNext advances until the list runs out. Most methods read the shared gachaBoxData and
 * currentItem fields, so these must be set before refresh, reroll or timer code runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;
using Quavarel.UI;
using Quavarel.Store;
using Quavarel.Managers;
using Quavarel.Extensions;
namespace Catastrophe
{

    /// <summary>
    /// Each spawned box entry is initialized with this popup as its owner (see CreateShopItem), and
    /// purchases report back through OnPurchaseComplete.
    /// </summary>
    public class TabSummon : Quavarel.UI.UIPopupBase, IShopManager, Quavarel.IEventListener
    {
        [SerializeField] private GameObject entryContainer;
        [SerializeField] private GameObject catCardPrefab;
        [SerializeField] private GameObject catCardContainer;
        [SerializeField] GameObject sideCatCard;
        [SerializeField] GameObject sideEntries;
        [SerializeField] GameObject summonContent;
        [SerializeField] GameObject catPost;
        [SerializeField] protected CanvasGroup sidePanel;
        [SerializeField] protected ScrollRect boxSelectionScrollRect;
        [SerializeField] protected Text summonAmountText;
        [Header("Buttons")]
        [SerializeField] protected GameObject rerollButton;
        [SerializeField] protected GameObject nextButton;
        [Header("Currency")]
        [SerializeField] private Text prestigeCurrency;
        [SerializeField] private GameObject prestigeObject;

        /// <summary>
        /// Created on the first finished summon animation, then rebuilt for each later cat rather
        /// than instantiated again.
        /// </summary>
        protected CatCard catCard;
        /// <summary>
        /// Cats from the current summon batch, in reveal order. ReRollNewCat overwrites entries in
        /// place.
        /// </summary>
        private List<CatInstance> summonedCats = new List<CatInstance>();
        protected UITHandle<UIEntityBase> waitHandle;
        /// <summary>
        /// NextCat increments this after starting the animation for summonedCats[mCatIndex], so the
        /// cat on screen is always at mCatIndex - 1. After the first NextCat the index is 1 and cat
        /// 0 is shown.
        /// </summary>
        private int mCatIndex;
        /// <summary>
        /// Switches to true when NextCat runs while the skip window is still open. Nothing in this
        /// class resets it to false, so every later animation also plays quickly.
        /// </summary>
        bool quickAnim = false;
        /// <summary>
        /// Countdown in seconds, started at 0.5 by CheckForSkip. A positive value when NextCat runs
        /// means the player tapped through fast.
        /// </summary>
        private float time;
        /// <summary>
        /// Set to the batch size and decremented by every NextCat, including the first. While the
        /// first of 5 cats is shown it reads 4.
        /// </summary>
        private int summonsLeft;
        /// <summary>
        /// Static, so it is shared by every instance of the tab. ClickNext stamps it, and Update
        /// keeps the buy button disabled until the configured delay has passed.
        /// </summary>
        public static DateTime lastRolledTime {
            get; private set;
        }
        /// <summary>
        /// Set by StartPurchase and invoked by the completion lambda after this popup's own result
        /// handling.
        /// </summary>
        protected KoPurchaseManager.PurchaseCompleteCallback purchaseCallback;
        /// <summary>
        /// Reset to true by SetSummonedCats and NextCat, and cleared by StartReroll, so each
        /// revealed cat can be rerolled once.
        /// </summary>
        private bool canReroll = true;
        /// <summary>
        /// Reused by Refresh and SetUpBoxText. Keys are overwritten but never cleared, so stale
        /// keys stay in it.
        /// </summary>
        Dictionary<string, double> mNumberReplacementTable = new Dictionary<string, double>();
        private bool firstPopup = true;
        public IUIManager UIManager { get { return Manager; } }
        public virtual bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

        /// <summary>
        /// Receives every spawned entry, sold-out ones included.
        /// </summary>
        protected List<ShopItemEntry> items = new List<ShopItemEntry>();
        protected HashSet<string> spawnedItemIDs = new HashSet<string>();
        /// <summary>
        /// Actor IDs of the cats previewed for the selected box. An empty list is the signal for
        /// UpdateBoxInfoPanel to build previews. Question-mark previews are not added here.
        /// </summary>
        [SerializeField] List<ActorID> Cats = new List<ActorID>();
        /// <summary>
        /// Preview components, both named cats and rarity question marks. ClearInfo destroys them.
        /// </summary>
        List<ShopCatPreview> catEntries = new List<ShopCatPreview>();
        /// <summary>
        /// Entries whose box had no pullable reward when spawned. SlowLoadComponents moves them to
        /// the end of the hierarchy.
        /// </summary>
        List<GameObject> soldOutBoxes = new List<GameObject>();
        [Header("boxInfo")]
        [SerializeField] Text header;
        /// <summary>
        /// Box currently described or being summoned from. It is set by SlowLoadComponents,
        /// SelectBox and SummonCat, and read by Refresh, NextCat, the reroll methods, UpdateTimer
        /// and UpdateBoxInfoPanel.
        /// </summary>
        private GachaBoxData gachaBoxData;
        [SerializeField] Text timer;
        [SerializeField] GameObject previewPrefab;
        [SerializeField] GameObject container;
        [SerializeField] GameObject purchaseContainer;
        [SerializeField] GameObject infoPanel;
        [SerializeField] KoLocalizableText buyAmountLabel;
        [SerializeField] GameObject claimAllButton;
        [SerializeField] protected CostComponent cost;

        [SerializeField] protected GameObject summonFxAnchor;
        [SerializeField] protected GameObject summonBonus;
        [SerializeField] protected GameObject starBanner;
        [SerializeField] protected Text summonBonusText;
        protected override void Awake()
        {
            HideCanvasGroup();
            base.Awake();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The asset unload runs only if SummonCat was called during this popup's lifetime;
            // otherwise closing skips it.
            if (didSummon)
            {
                Resources.UnloadUnusedAssets();
            }
            
        }
        [SerializeField] protected Color insufficientFundColor;
        [SerializeField] protected Button buyButton;

        private bool didSummon = false;
        /// <summary>
        /// Entry chosen through SelectBox. While it is null, Refresh hides the bonus banner and
        /// UpdateBoxInfoPanel falls back to its itemData argument.
        /// </summary>
        ShopGachaBoxEntry currentItem;
        /// <summary>
        /// UpdateTimer replaces this with a new dictionary, which drops the guarantee rarity key
        /// until Refresh writes it again.
        /// </summary>
        Dictionary<string, string> mReplacementTable = new Dictionary<string, string>();
        Dictionary<string, double> mScalerTable;

        /// <summary>
        /// args[0], when present, must be a GachaBoxData. Its shopItemID marks the box to open
        /// directly in ChooseActiveShopitem and CreateShopItem.
        /// </summary>
        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            inAnimation = null;
            outAnimation = null;
            if (args.Length > 0)
            {
                overrideBox = (GachaBoxData)args[0];
            }
            // The event's parameters are ignored. Any RerollResult event rerolls the cat currently
            // shown.
            KoEvents.RegisterEventListener("RerollResult", this, et => StartReroll());
            summonContent.SetActive(false);
            infoPanel.SetActive(true);
            sideEntries.SetActive(true);
            sideCatCard.SetActive(false);
            purchaseContainer.SetActive(false);
            // The coroutine runs up to its first yield synchronously and then spreads entry
            // creation over later frames.
            StartCoroutine(SlowLoadComponents());
            // Purchase context for the item whose ID is stored under the starItemLimit static
            // variable. Its purchase count gates the star banner.
            var starItemLimitPurchaseItemContext = CatPurchaseManager.Get.GetPurchaseItemContext(CatPurchaseManager.Get.GetPurchaseItem(StaticVariables.Get.GetString("starItemLimit")));
            // The banner appears only after the core tutorial, while that item has never been
            // bought, and at most once per day. Seen 20 hours ago gives 0.83 days, so it stays
            // hidden; seen 26 hours ago shows it again and resets the timestamp.
            if (CatDialogueManager.Get.IsCoreTutorialComplete && starItemLimitPurchaseItemContext != null && starItemLimitPurchaseItemContext.timesPurchased <= 0)
            {
                if ((DateTime.Now - PlayerInfo.Get.seenStarSummonBanner).TotalDays >= 1)
                {
                    PlayerInfo.Get.seenStarSummonBanner = DateTime.Now;
                    starBanner.SetActive(true);
                }
                else
                {
                    starBanner.SetActive(false);
                }
            }
            else
            {
                starBanner.SetActive(false);
            }
            // The same handler listens for both spawn and termination, so the summon effect is
            // re-evaluated whenever the popup count changes.
            KoEvents.RegisterEventListener("uiEntitySpawned", this, PopupCat);
            KoEvents.RegisterEventListener("uiEntityTerminated", this, PopupCat);
            Refresh();
        }

        void Update()
        {

            // The button only changes when the allowed state flips, so the sprite is not
            // re-saturated every frame. With a 2 second delay, ClickNext at time t keeps it
            // disabled until t + 2 s.
            if (buyButton)
            {
                var allowPurchase = (DateTime.Now - lastRolledTime).TotalSeconds >= StaticVariables.Get.GetDouble("gachaConfirmationDelay");
                if (buyButton.interactable != allowPurchase)
                {
                    buyButton.interactable = allowPurchase;
                    buyButton.targetGraphic.SaturateSprite(allowPurchase);
                }
            }
        }
        public void GoToStarPromotion()
        {
            StartCoroutine(GlobalUI.Get.OpenShopToCategoryCoroutine(ShopCategory.PermanentBuffs, "SummoningScreen", "StarPromation"));
        }
        IEnumerator SlowLoadComponents()
        {
            // The starting item is chosen before any entries exist, so the info panel can fill
            // immediately. gachaBoxData belongs to this item until SelectBox or SummonCat replaces
            // it.
            ShopItemData firstItem = ChooseActiveShopitem();
            if (firstItem != null)
            {
                gachaBoxData = GetGatchaBoxRewards(firstItem);
                StartCoroutine(UpdateBoxInfoPanel(firstItem));
            }
            // There is one frame per created entry, so N available items take N frames.
            // Unavailable items are skipped without yielding.
            foreach (var itemData in CatPurchaseManager.Get.summonItems)
            {
                if (itemData.CalculateAvailability())
                {
                    CreateShopItem(itemData);
                    yield return null;
                }
            }
            if (preSelectedBox)
            {
                preSelectedBox.OpenInfo();
            }
            //Make sold out boxes render last so they don't render above other banners and masks still work without an extra canvas
            for (int i = 0; i < soldOutBoxes.Count; i++)
            {
                soldOutBoxes[i].transform.SetAsLastSibling();
            }
            // One frame passes before centering, so the scroll targets the entries after they were
            // added and reordered.
            yield return null;
            // Centering is skipped while dialogue runs.
            if(!CatDialogueManager.Get.IsDialogueRunning && preSelectedBox)
            {
                boxSelectionScrollRect.VerticalCenterOnObject(preSelectedBox.transform, ScrollRectJustification.TOP);
            }
            yield return null;
        }

        void PopupCat(EventParamsInfo epi)
        {
            // The count minus one is compared with zero, so the effect shows when at most one
            // popup is spawned and hides when there are two or more.
            if (GlobalUI.Get.FullscreenUI.GetSpawnedEntityCount(Quavarel.UI.UIEntityType.Popup) - 1 > 0)
            {
                summonFxAnchor.SetActive(false);
            }
            else
            {
                summonFxAnchor.SetActive(true);
            }
        }

        public void Refresh()
        {
            DisplayCurrency();
            // The cost label turns to the warning color when the selected box's scaled cost cannot
            // be paid.
            if (currentItem != null && !CatPurchaseManager.Get.HasEnoughCurrency(currentItem.BoxScalerCost))
            {
                cost.costLabel.color = insufficientFundColor;

            }
            else
            {
                cost.costLabel.color = Color.white;
            }
            //nothing to display when bulk is lower than guarantee bonus
            if (currentItem != null && gachaBoxData.bulkBonuses.Count > 0)
            {
                // The bonus is looked up for the amount about to be summoned. If summoning 10
                // guarantees 1 cat of some rarity, the banner shows that rarity in its configured
                // color with the guaranteed amount; a zero guarantee hides it.
                if (gachaBoxData.GetBulkBonus(currentItem.GetAmountToSummon()).guaranteedAmount > 0)
                {
                    var gachaBoxBulkBonus = gachaBoxData.GetBulkBonus(currentItem.GetAmountToSummon());

                    var rarData = CharacterManager.Get.GetCatRarityData(gachaBoxBulkBonus.guaranteedRarity);

                    var currentRarity = gachaBoxBulkBonus.guaranteedRarity;
                    var htmlStringRGB = ColorUtility.ToHtmlStringRGB(rarData.rarityColor);
                    var locRarity = CatLocalizationManager.Get.Translate("rarity_" + currentRarity.ToString().ToLower(), null);
                    // The rarity name is wrapped in a rich-text color tag built from the rarity
                    // color as an RGB hex string.
                    mReplacementTable["guranteeRarity"] = string.Format(@"<color=#{0}>{1}</color>", htmlStringRGB, locRarity);

                    var gachaBoxBulkBonusWholeBox = gachaBoxData.GetBulkBonus((int)currentItem.Scaler);
                    var wholeCurrentRarity = gachaBoxBulkBonusWholeBox.guaranteedRarity.ToString();
                    mNumberReplacementTable["guranteeAmount"] = gachaBoxBulkBonus.guaranteedAmount;

                    summonBonusText.text = CatLocalizationManager.Get.Translate("summon_tab_rarity_bonus", mReplacementTable, mNumberReplacementTable);
                    
                    summonBonus.SetActive(true);
                }
                else
                {
                    summonBonus.SetActive(false);
                }
            }
            else
            {
                summonBonus.SetActive(false);
            }
        }

        /// <summary>
        /// The box is identified by the first reward whose category is NotAwardable; that reward's
        /// Item is used as the gacha box ID. Returns null when the item has no purchase item, no
        /// rewards, or no such reward.
        /// </summary>
        GachaBoxData GetGatchaBoxRewards(ShopItemData data)
        {
            if (data.PurchaseItem != null && data.PurchaseItem.Rewards != null)
            {
                for (int iRewards = 0; iRewards < data.PurchaseItem.Rewards.Count; iRewards++)
                {
                    IAwardable reward = data.PurchaseItem.Rewards[iRewards];
                    if (reward.Category == RewardCategory.NotAwardable.ToString())
                    {
                        return GachaponManager.Get.GetGachaBoxData(reward.Item);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The default is the first summon item whose box still has a pullable reward. An item
        /// whose ID matches overrideBox.shopItemID replaces it.
        /// </summary>
        ShopItemData ChooseActiveShopitem()
        {
            //Choose which box to open.
            ShopItemData firstItem = null;
            foreach (var itemData in CatPurchaseManager.Get.summonItems)
            {
                var freeCount = PlayerInfo.Get.TotalFreeGachasAvailable(itemData.id);
                var timeWindow = CatPurchaseManager.Get.GetTimeWindow(itemData.windowID);
                var gachaBoxData = GetGatchaBoxRewards(itemData);
                if (gachaBoxData != null && CanPullFromGachapon(gachaBoxData.id))
                {
                    if (firstItem == null)
                    {
                        firstItem = itemData;
                    }

                    //Check directOpen is set to specfic box via quest or window
                    if (overrideBox != null && itemData.id == overrideBox.shopItemID)
                    {
                        firstItem = itemData;
                    }
                    else if (freeCount <= 0 && timeWindow == null)
                    {
                        if (freeCount > 0 || timeWindow != null)
                        {
                            firstItem = itemData;
                        }
                    }
                    else if (freeCount <= 0 && freeCount > 0)
                    {
                        firstItem = itemData;
                    }
                }
            }
            return firstItem;
        }

        void CreateShopItem(ShopItemData itemData)
        {
            // Prefabs are loaded from Resources by the item's prefabID. A missing prefab only logs
            // an error and spawns nothing.
            var item = Resources.Load<GameObject>(itemData.prefabID);
            if (item)
            {
                spawnedItemIDs.Add(itemData.id);
                var newItem = GameObject.Instantiate(item, Vector3.zero, Quaternion.identity);
                newItem.transform.SetParent(entryContainer.transform, false);
                var gatchaEntry = newItem.GetComponent<ShopGachaBoxEntry>();
                var soldOut = false;
                // The entry is recorded before Initialize, so items also holds entries whose box
                // turns out to be sold out.
                items.Add(gatchaEntry);
                gatchaEntry.Initialize(this, itemData);
                var data = gatchaEntry.GetGachaBoxData();
                // Only boxes with a pullable reward compete for preselection; the rest are
                // collected as sold out.
                if (gatchaEntry && data != null && CanPullFromGachapon(data.id))
                {
                    // The first pullable entry is preselected. A later entry takes over if its ID
                    // matches the override box, if the current choice has no free pulls and no
                    // time window while the new one has either, or if the current choice has no
                    // free pulls while the new one has some. For example, A (no free pulls, no
                    // window) then B (timed) selects B, and C (2 free pulls) then replaces B, so
                    // free pulls win over timed boxes.
                    if (!preSelectedBox)
                    {
                        preSelectedBox = gatchaEntry;
                    }
                    else
                    {
                        //Check directOpen is set to specfic box via quest or window
                        if (overrideBox != null && gatchaEntry.Data.id == overrideBox.shopItemID)
                        {
                            preSelectedBox = gatchaEntry;
                        }
                        if (preSelectedBox.FreeCount <= 0 && preSelectedBox.Data.TimeWindow == null)
                        {
                            if (gatchaEntry.FreeCount > 0 || gatchaEntry.Data.TimeWindow != null)
                            {
                                preSelectedBox = gatchaEntry;

                            }
                        }
                        else if (preSelectedBox.FreeCount <= 0 && gatchaEntry.FreeCount > 0)
                        {
                            preSelectedBox = gatchaEntry;
                        }
                    }
                }
                else
                {
                    soldOutBoxes.Add(newItem);
                }
                // The notifier shows only the first time an item ID is spawned; the ID is then
                // stored in seenShopID. soldOut is false here, so SetNotifier receives true.
                if (newItem.GetComponent<ShopItemEntry>().Data.requiresNotification)
                {
                    soldOut = false;
                    if (!PlayerInfo.Get.seenShopID.Contains(itemData.id))
                    {
                        PlayerInfo.Get.seenShopID.Add(itemData.id);
                        newItem.GetComponent<ShopItemEntry>().SetNotifier(!soldOut);
                    }
                }
            }
            else
            {
                KoLogger.LogError(string.Format("[ShopCategoryEntry] CreateShopItem: Unable to find prefab \"{0}\" for item \"{1}\"", itemData.prefabID, itemData.id));
            }
        }

        /// <summary>
        /// A box counts as pullable when the manager can produce a random reward under the
        /// owned-cat restriction. Null or empty IDs return false without a roll.
        /// </summary>
        public bool CanPullFromGachapon(string id)
        {
            bool canSummon = false;
            if (!string.IsNullOrEmpty(id))
            {
                var valueFound = GachaponManager.Get.GetRandomReward(id, new Gacha.CatOwnedRestriction());
                canSummon = valueFound.HasValue;
            }
            return canSummon;
        }

        protected IEnumerator OpenGachas(GachaBoxData gach, int amount)
        {
            yield return null;
        }

        /// <summary>
        /// gachaBoxData is stored before SetSummonedCats, because NextCat reads its minimum rarity
        /// for the first animation.
        /// </summary>
        public void SummonCat(List<CatInstance> cats, GachaBoxData data)
        {
            didSummon = true;
            Refresh();
            catPost.SetActive(false);
            infoPanel.SetActive(false);
            this.gachaBoxData = data;
            SetSummonedCats(cats);
        }

        /// <summary>
        /// Keeps a reference to the caller's list, so rerolls write into that same list. It resets
        /// the index, reroll flag and remaining count, then starts the first cat at once.
        /// </summary>
        public void SetSummonedCats(List<CatInstance> cats)
        {
            summonedCats.Clear();
            mCatIndex = 0;
            summonedCats = cats;
            canReroll = true;
            summonsLeft = summonedCats.Count;
            NextCat();
        }

        /// <summary>
        /// Animation callback. NextCat has already advanced mCatIndex, so the cat shown is at
        /// mCatIndex - 1.
        /// </summary>
        void SummonCatAnimFinished()
        {
            if(firstPopup)
            {
                firstPopup = false;
            }
            summonContent.SetActive(true);
            infoPanel.SetActive(false);
            catPost.SetActive(false);
            SpawnCard(summonedCats[mCatIndex - 1]);
            // The side area swaps from the box entries to the cat card the first time a card is
            // shown in a batch.
            if (sideEntries.activeSelf)
            {
                sideEntries.SetActive(false);
                sideCatCard.SetActive(true);
            }
            if (catCard != null)
            {
                catCard.RebuildCard(summonedCats[mCatIndex - 1], null);
            }
            else
            {
                GameObject newCard = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, catCardContainer.transform);
                catCard = newCard.GetComponent<CatCard>();
                newCard.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                catCard.Initialize(summonedCats[mCatIndex - 1],null, 0);
            }

            // Reroll is offered outside quests and in non-tutorial quests, and hidden during a
            // tutorial quest.
            if (PlayerInfo.Get.currentQuestInstance == null)
            {
                rerollButton.SetActive(canReroll);
            }
            else if (PlayerInfo.Get.currentQuestInstance != null && PlayerInfo.Get.currentQuestInstance.Data.eventType != QuestData.QuestType.Tutorial)
            {
                rerollButton.SetActive(canReroll);
            }
            else
            {
                rerollButton.SetActive(false);
            }
            SetUpBoxText();
            sidePanel.interactable = true;
        }

        /// <summary>
        /// The timestamp starts the buy-button delay checked in Update. Once every cat has been
        /// shown, the view returns to the box entries and the preview panel is rebuilt; otherwise
        /// the next cat is revealed.
        /// </summary>
        public void ClickNext()
        {
            lastRolledTime = System.DateTime.Now;
            if (mCatIndex >= summonedCats.Count)
            {
                sideEntries.SetActive(true);
                sideCatCard.SetActive(false);
                summonContent.SetActive(false);
                catPost.SetActive(false);
                infoPanel.SetActive(true);
                SummonCatAnim.Shutdown();
                ClearInfo();
                StartCoroutine(UpdateBoxInfoPanel());
            }
            else
            {
                NextCat();
                Refresh();
            }
        }

        /// <summary>
        /// Despawns the previous cat's popup and animation before starting the next one. The start
        /// of the index path is the same for every call, including the first call from
        /// SetSummonedCats.
        /// </summary>
        public void NextCat()
        {
            sidePanel.interactable = false;
            GlobalUI.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");
            summonsLeft--;
            SummonCatAnim.Shutdown();
            // Calling this within the half-second window switches to quick animations from now on.
            if (time > 0 && !quickAnim)
            {
                quickAnim = true;
            }
            if (mCatIndex < summonedCats.Count)
            {
                //Check rarity

                CatRarity shroudRarity = gachaBoxData.minimumRarity;
                SummonCatAnim.Create().StartAnim(summonedCats[mCatIndex].data.actorID, shroudRarity, summonedCats[mCatIndex].data.defaultRarity, quickAnim, SummonCatAnimFinished);
            }
            mCatIndex++;
            // The skip window is started only in normal mode, because once quickAnim is set it is
            // no longer needed.
            if (!quickAnim)
            {
                StartCoroutine(CheckForSkip());
            }
            // SummonCatAnimFinished shows the reroll button again when the reveal ends.
            rerollButton.SetActive(false);
            canReroll = true;
            sidePanel.interactable = true;
        }

        /// <summary>
        /// The cat shown is replaced in its slot, and the reveal plays again. mCatIndex is
        /// unchanged, so the finish callback shows the new cat.
        /// </summary>
        public void ReRollNewCat(CatInstance reRolledCat)
        {
            summonedCats[mCatIndex - 1] = reRolledCat;
            CatRarity shroudRarity = gachaBoxData.minimumRarity;
            SummonCatAnim.Create().StartAnim(reRolledCat.data.actorID, shroudRarity, reRolledCat.data.defaultRarity, quickAnim, SummonCatAnimFinished);

        }

        public void StartReroll()
        {
            GlobalUI.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");
            CatInstance cat = summonedCats[mCatIndex - 1];
            // Other listeners receive the cat being replaced and a zero before the old cat leaves
            // the inventory.
            KoEvents.DispatchEvent("CatReroll", new object[] { cat, 0 });
            GlobalUI.Get.FullscreenUI.DespawnID("ui_popup_box_reveal");
            GlobalUI.Get.FullscreenUI.DespawnID("ui_popup_cat_card_panel_no_blur");
            GachaBoxData.BulkBonus? guaranteeToUse = null;
            // The guarantee is looked up for the whole batch size. Guaranteed cats occupy the
            // first slots, so a reroll keeps the guarantee only for a cat in those slots. In a
            // batch of 10 with 1 guaranteed, the first cat (mCatIndex 1, slot 0) keeps it and the
            // second does not.
            var guarantees = gachaBoxData.GetBulkBonus(summonedCats.Count);
            var numFrontGuaranteedCats = guarantees.guaranteedAmount;
            if ((mCatIndex - 1) < numFrontGuaranteedCats)
            {
                guaranteeToUse = guarantees;
            }
            // The old cat is removed before rolling; one cat is requested, and element 0 is taken
            // as its replacement.
            CatInventoryManager.Get.RemoveItem(cat, null);
            ReRollNewCat(MainGameBehaviour.Get.mMainGame.GachaRoll(gachaBoxData, "reroll", false, 1, cat.data.actorID, guaranteeToUse)[0]);
            canReroll = false;
        }

        IEnumerator CheckForSkip()
        {
            // Opens a 0.5 second window, measured in frame time, during which a further NextCat
            // turns on quick animations.
            time = 0.5f;
            while (time > 0)
            {
                time -= Time.deltaTime;
                yield return null;
            }
        }

        void SetUpBoxText()
        {
            // While the third-to-last of 5 cats is shown, summonsLeft is 2 and the text reads 2 of
            // 5. On the last cat it is 0 and the text is hidden.
            mNumberReplacementTable["current"] = summonsLeft;
            mNumberReplacementTable["total"] = summonedCats.Count;
            if (summonsLeft > 0)
            {
                summonAmountText.text = CatLocalizationManager.Get.Translate("summon_page_summons_left", null, mNumberReplacementTable);
                summonAmountText.gameObject.SetActive(true);
            }
            else
            {
                summonAmountText.gameObject.SetActive(false);
            }
            
        }

        void SpawnCard(CatInstance instance)
        {
        }

        public void ScrollToObject(int indexOfParent, int indexOfSelf)
        {
        }

        /// <summary>
        /// For real-money items, with a non-empty iapID, a wait popup is shown until the completion
        /// lambda closes it. The class name is passed as the purchase location.
        /// </summary>
        public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
        {
            purchaseCallback = callback;
            if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
            {
                IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
                waitHandle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(proto, CatLocalizationManager.Get.Translate("ui_please_wait"));
            }
            CatPurchaseManager.Get.PurchaseItem(item, GetType().Name,OnPurchaseComplete(shopItem),purchaseScaler);
        }

        /// <summary>
        /// Refresh runs when the callback is built, which happens before the purchase starts. The
        /// returned lambda captures shopItem for the result popups.
        /// </summary>
        protected KoPurchaseManager.PurchaseCompleteCallback OnPurchaseComplete(ShopItemData shopItem)
        {
            Refresh();
            return (item, purchaseLocation, result, scalar) =>
            {
                if (waitHandle != null)
                {
                    waitHandle.Entity.Close();
                    waitHandle = null;
                }
                if (item != null)
                {
                    KoLogger.Log("Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));
                    // Result popups in this block are shown only for real-money purchases. Other
                    // items get their messages in the block after the external callback.
                    if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
                    {
                        string header = (CatLocalizationManager.Get.Translate("shop_result"));
                        string message = (CatLocalizationManager.Get.Translate(result.IsSuccessful ? "shop_successful" : "shop_failed"));
                        string prototype = result.IsSuccessful ? "ui_popup_purchase_result" : "ui_popup_simple_okay";
                        if (result.IsSuccessful)
                        {
                            // Hard-category items show a purchased message whose numbers come from
                            // the rewards, with the item's purchase sprite when one is set and its
                            // shop sprite otherwise.
                            if (shopItem.category == ShopCategory.Hard)
                            {
                                var replacementTable = new Dictionary<string, string>();
                                var numCalTable = CatRewardManager.GetNumberTableFromRewards(item.Rewards);
                                message = CatLocalizationManager.Get.Translate("shop_purchased_item", replacementTable, numCalTable);
                                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", message.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
                            }
                            else if (item.Rewards.Count > 1)
                            {
                                bool specialCase = false;
                                //Check rewars if a gachapon
                                var prefab = GlobalUI.Get.MainUI.GetPrototype(prototype);
                                // Only the first gachapon reward is opened because of the break.
                                // Finding one also suppresses the generic result popup.
                                for (int iRewards = 0; iRewards < item.Rewards.Count; iRewards++)
                                {
                                    if (item.Rewards[iRewards].Category == RewardCategory.Gachapon.ToString())
                                    {
                                        var gacha = GachaponManager.Get.GetGachaBoxData(item.Rewards[iRewards].Item);
                                        StartCoroutine(OpenGachas(gacha, (int)item.Rewards[iRewards].Quantity));
                                        specialCase = true;
                                        break;
                                    }

                                }
                                if (!specialCase)
                                {
                                    GlobalUI.Get.FullscreenUI.Spawn(prefab, header, message, KoLocalizationManager.Get.Translate("ui_shop_title"));
                                }
                            }
                        }
                        else
                        {
                            Dictionary<string, double> numberReplacementTable = new Dictionary<string, double>();
                            numberReplacementTable["resultCode"] = result.resultCode;
                            // The code is padded to four digits, so code 42 looks up
                            // purchase_failed_code_0042. When that key does not exist, the generic
                            // unknown-code message is used.
                            string locKey = "purchase_failed_code_" + result.resultCode.ToString("D4");
                            if (!CatLocalizationManager.Get.HasKey(locKey))
                            {
                                locKey = "purchase_failed_unknown_code";
                            }
                            message = CatLocalizationManager.Get.Translate(locKey, null, numberReplacementTable);
                            if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                            {
                                GlobalUI.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                            }
                            GlobalUI.Get.FullscreenUI.Spawn(prototype, header, message);
                        }
                    }
                }
                // The caller's callback runs after the real-money popups but before the purchase
                // events and generic messages below.
                if (purchaseCallback != null)
                {
                    purchaseCallback(item, purchaseLocation, result, scalar);
                }
                if (item != null)
                {
                    if (result.IsSuccessful)
                    {
                        KoEvents.DispatchEvent("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);
                        Dictionary<string, string> replacementTable;
                        Dictionary<string, double> numberTable = null;
                        var itemLang = string.Empty;
                        replacementTable = new Dictionary<string, string>();
                        numberTable = CatRewardManager.GetNumberTableFromRewards(item.Rewards);
                        // Single-reward purchases choose their message by checking, in order, for
                        // an Event item, a RainGold category, a PrestigeBuff analytics context and
                        // a PermanentBuff category. Anything else gets no popup here.
                        if (item.Rewards.Count <= 1)
                        {
                            if (item.Rewards[0].Item.ToString() == "Event")
                            {
                                replacementTable["amount"] = CatLocalizationManager.Get.FormatNumber(item.Rewards[0].Quantity, "N0");
                                itemLang = "shop_purchased_item_event";
                                string translatedItem = CatLocalizationManager.Get.Translate(itemLang, replacementTable, numberTable);
                                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", translatedItem.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
                            }
                            else if (item.Rewards[0].Category.ToString() == "RainGold")
                            {
                                // The displayed gold is the RainGold curve value at the current
                                // location times the reward quantity. A curve value of 1500 and a
                                // quantity of 2 show 3,000.
                                replacementTable["amount"] = CatLocalizationManager.Get.FormatNumber(ModifierManager.Get.GetCurveValue("RainGold", LocationManager.Get.LocationNumber) * item.Rewards[0].Quantity, "N0");
                                itemLang = "shop_purchased_item_soft";
                                string translatedItem = CatLocalizationManager.Get.Translate(itemLang, replacementTable, numberTable);
                                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", translatedItem.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
                            }
                            else if (item.AnalyticsContext == "PrestigeBuff")
                            {
                                string translatedItem = CatLocalizationManager.Get.Translate(shopItem.descriptionLoc, replacementTable, numberTable);
                                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", translatedItem.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
                            }
                            else if (item.Rewards[0].Category.ToString() == "PermanentBuff")
                            {
                                string itemName = item.ID;
                                // The localization key for a permanent buff is the item ID with
                                // the shop_buff_ prefix removed.
                                itemName = itemName.Replace("shop_buff_", string.Empty);
                                string translatedItem = CatLocalizationManager.Get.Translate(itemName, replacementTable);
                                GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_result", translatedItem.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoLocalizationManager.Get.Translate("ui_shop_title"));
                            }
                        }
                    }
                    else
                    {
                        KoEvents.DispatchEvent("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
                        //Fail silently
                        if (result.resultCode == 1001 || PurchaseResultConstants.AreSameResultFamily(result.resultCode, 2000))
                        {

                        }
                        else if (KoAssetLoader.HasInternetConnectionViaSideloader)
                        {
                            string header = (CatLocalizationManager.Get.Translate("shop_result"));
                            string message = (CatLocalizationManager.Get.Translate("shop_failed"));
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_simple_okay", header, message);
                        }
                        if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                        {
                            GlobalUI.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                        }
                    }
                }
                // Buffs and abilities are rebuilt after every completed purchase, successful or
                // not, whenever this flag is set.
                if (ShouldReconstructBuffsAndAbilitiesOnPurchase)
                {
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
                    KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
                }
            };

        }

        public override void AnimateAndClose()
        {
            // The running summon animation is shut down before the popup's close animation starts.
            SummonCatAnim.Shutdown();
            base.AnimateAndClose();
        }

        public void DisplayCurrency()
        {
            string amount;
            string decimals;
            // FriendlyNum splits the prestige currency into an amount string and a scale string,
            // which fill the amount and scale placeholders.
            FriendlyNum num = new FriendlyNum(false);
            num.CreateString(PlayerInfo.Get.PrestigeCurrency,out amount,out decimals);
            prestigeCurrency.text = KoLocalizationManager.Get.Translate("main_panel_soft_currency", new Dictionary<string, string>() { { "amount", amount }, { "scale", decimals } });
        }

        public void GoToStore()
        {
            NavigationMenuManager.Get.ChangeTabs(4);
        }

        ShopGachaBoxEntry preSelectedBox;

        /// <summary>
        /// The previous entry's info state is turned off, and the shared cost, claim-all, amount
        /// label and purchase container are handed to the new entry. ClearInfo must run before
        /// UpdateBoxInfoPanel, because the panel is only rebuilt when Cats is empty.
        /// </summary>
        public void SelectBox(ShopGachaBoxEntry item, GachaBoxData box)
        {
            if (currentItem)
            {
                currentItem.InfoState(false);
            }
            catPost.SetActive(false);
            summonContent.SetActive(false);
            infoPanel.SetActive(true);
            currentItem = item;
            gachaBoxData = box;
            currentItem.PurchaseCost = cost;
            currentItem.claimAllButton = claimAllButton;
            currentItem.buyAmountLabel = buyAmountLabel;
            currentItem.purchaseContainer = purchaseContainer;
            ClearInfo();
            StartCoroutine(UpdateBoxInfoPanel());
            Refresh();
            currentItem.Refresh();
            // The prestige currency display follows whether the entry's cost shows the prestige
            // icon.
            prestigeObject.SetActive(currentItem.PurchaseCost.prestigeCurrencyIcon.activeSelf);
        }
        public void ClearInfo()
        {
            // The loop never advances i. Each pass removes and destroys the entry at index 0 until
            // the list is empty.
            if (Cats.Count > 0 || catEntries.Count > 0)
            {
                for (int i = 0; i < catEntries.Count;)
                {
                    GameObject cat = catEntries[i].gameObject;
                    catEntries.RemoveAt(i);
                    Destroy(cat);
                    continue;
                }
                Cats.Clear();
            }
        }
        public void PurchaseClicked()
        {
            if (currentItem)
            {
                currentItem.OnClickPurchase();
            }
        }

        /// <summary>
        /// Refresh runs after the amount changes so the cost color and bulk-bonus banner match the
        /// new summon amount.
        /// </summary>
        public void IncrementIndex()
        {
            currentItem.IncrementIndex();
            Refresh();
        }
        public void DecrementIndex()
        {
            currentItem.DecrementIndex();
            Refresh();
        }
        GachaBoxData overrideBox;
        public void UpdateTimer(TimeSpan timeLeft, KoTimeWindow timeWindow)
        {
            mReplacementTable = new Dictionary<string, string>();
            mScalerTable = new Dictionary<string, double>();
            // The timer uses days when at least one day remains, otherwise hours. 36 hours shows
            // 1.5 days; 5 hours gives 0.21 days, so it shows 5 hours.
            mScalerTable["timeValue"] = timeLeft.TotalDays >= 1 ? timeLeft.TotalDays : timeLeft.TotalHours;
            mReplacementTable.Add("units", Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(timeLeft.TotalDays >= 1 ? "time_unit_days" : "time_unit_hours"));
            // The time-left text is used when the box has more than one source or the item has a
            // time window; otherwise the timeless text is used.
            timer.text = CatLocalizationManager.Get.Translate(gachaBoxData.sources.Count > 1 || timeWindow != null ? "shop_gacha_time_left" : "shop_gacha_timeless", mReplacementTable, mScalerTable);

        }

        public IEnumerator UpdateBoxInfoPanel(ShopItemData itemData = null)
        {
            if (container != null)
            {
                // Previews are built only when Cats is empty, so callers clear the panel first to
                // switch boxes.
                if (Cats.Count == 0)
                {
                    if (gachaBoxData != null)
                    {
                        GameObject containerToUse = container;
                        List<GachaSourceData> sources = null;
                        List<int> sourceWeights = null;
                        List<GachaBoxData.SourceEntry> sourceEntries = null;
                        // The three output lists are indexed in parallel, so sourceEntries[i]
                        // describes sources[i].
                        gachaBoxData.GetActiveGachaSources(out sources, out sourceWeights, out sourceEntries);

                        var questionMarks = new List<CatRarity>();
                        for (int i = 0; i < sources.Count; i++)
                        {
                            var currentSource = sources[i];
                            var srcEntry = sourceEntries[i];
                            // A source with days of availability lists each of its cats by actor
                            // ID. A source without them contributes one question mark at its
                            // minimum rarity.
                            if (srcEntry.daysAvailable.HasValue)
                            {
                                for (int iEntries = 0; iEntries < currentSource.entries.Count; iEntries++)
                                {

                                    var catReward = (KoReward)currentSource.entries[iEntries];
                                    int quantity;
                                    ActorID actorID;
                                    CatRewardManager.ExtractCatFromReward(catReward, out quantity, out actorID);
                                    Cats.Add(actorID);
                                    GameObject entry = Instantiate(previewPrefab, previewPrefab.transform.position, Quaternion.identity);
                                    entry.transform.SetParent(containerToUse.transform, false);
                                    entry.transform.localPosition = Vector3.zero;
                                    entry.transform.localScale = Vector3.one;
                                    ShopCatPreview sharedEntry = entry.GetComponent<ShopCatPreview>();
                                    sharedEntry.Refresh(actorID);
                                    catEntries.Add(sharedEntry);
                                }
                            }
                            else
                            {
                                questionMarks.Add(sourceEntries[i].minimumRarity);
                            }
                        }
                        for (int i = 0; i < questionMarks.Count; i++)
                        {
                            GameObject entry = Instantiate(previewPrefab, previewPrefab.transform.position, Quaternion.identity);
                            entry.transform.SetParent(containerToUse.transform, false);
                            entry.transform.localPosition = Vector3.zero;
                            entry.transform.localScale = Vector3.one;
                            ShopCatPreview sharedEntry = entry.GetComponent<ShopCatPreview>();
                            sharedEntry.Refresh(questionMarks[i]);
                            catEntries.Add(sharedEntry);
                            // Each question-mark preview waits for the end of the frame, so they
                            // appear one per frame. Named cats are all created in a single frame.
                            yield return new WaitForEndOfFrame();
                        }
                    }
                }
                // The selected entry's data takes precedence; the itemData argument is only used
                // before a box is selected.
                var data = (currentItem != null) ? currentItem.Data : itemData;
                if (timer != null && data != null)
                    UpdateTimer((data.TimeWindow != null) ? data.TimeWindow.TimeRemaining(DateTime.Now) : gachaBoxData.GetTimeLeftInRotation(), data.TimeWindow);
                if (header != null && data != null)
                {
                    header.text = CatLocalizationManager.Get.Translate(data.titleLoc);
                }
            }
        }
    }
}

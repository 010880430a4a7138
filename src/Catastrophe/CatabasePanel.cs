using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Extensions;
using Quavarel.Utils;
using Facebook.Unity;
using Spine;

namespace Catastrophe
{
    /// <summary>
    /// A UIPopupBase that also receives KoEvents. OnInitialize picks the slot and builds the rarity
    /// view, and OnTerminate returns every built entry to the shared pool.
    /// </summary>
    public class CatabasePanel : UIPopupBase, Quavarel.IEventListener
    {
        /// <summary>
        /// Navigation tab indices. The EQUIPPED_CAT handler in Start forces the tab at
        /// cIndexOfCombatTab.
        /// </summary>
        const int cIndexOfCombatTab = 0;
        const int cIndexOfCatabaseTab = 1;

		/// <summary>
		/// These values are stored as ints in PlayerInfo.lastViewedCatSortingIndex and dispatched
		/// by LastSort. They are not the filter-button indices passed to HighlightButton: Rarity
		/// lights button 0, Stars 1, Unowned and Faction 2, inBattle 3 and Merge 4.
		/// </summary>
		public enum ListSortType
		{
			Normal = 0,
			Stars = 1,
			Rarity = 2,
			Type = 3,
			Merge = 4,
			Faction = 6,
            Unowned = 7,
            inBattle = 8,
		}

        private const string ICON_PATH = "Art/CatSprite(NotAnim)/";

        protected const string UI_CARD_ATTACK_TIMER = "ui_card_crit_attack_time_postfix";
        protected const string BUFF_ICON_PATH = "Art/UI Atlas/ui_atlas_main";
        protected const string SET_BUBBLES_TEXT = "set_bubbles_objects_text";
        protected const string SET_BUBBLES_STATE = "set_bubbles_objects_state";

        /// <summary>
        /// Event names exchanged through KoEvents. Start subscribes to CHANGE_TAB, ENHANCE_CAT and
        /// EQUIPPED_CAT; the first two route to RefreshEntry, and the third switches navigation to
        /// the combat tab.
        /// </summary>
        public const string FUSION_CAT_ANIMATION = "FUSION_CAT_ANIMATION";
        public const string FUSION_STARS_ANIMATION = "FUSION_STARS_ANIMATION";
        public const string OPEN_MERGE_SCREEN = "open_merge_screen_on_icon";
        public const string CHANGE_TAB = "change_tab";
        public const string ENHANCE_CAT = "enhance_cat";
        public const string EQUIPPED_CAT = "equipped_cat";

        /// <summary>
        /// Tweak ID passed to both GOTweaker calls in CreateCat, so the spawned model's layer
        /// change and idle animation are registered under one ID.
        /// </summary>
        private const int tweakID_Card = 35;

        [UnityEngine.SerializeField]
        private ScrollRect catabaseScrollRect;

		public int equipSlotIndex = -1;

        /// <summary>
        /// Every CatabaseEntry currently shown, in build order. RebindCatabase links them in this
        /// order, and ClearCatabase and ReleaseCatsToPool return them to the pool and empty the
        /// list.
        /// </summary>
        List<CatabaseEntry> catabaseEntries = new List<CatabaseEntry>();

		/// <summary>
		/// Section headers created by the sort methods, one per section. ClearCatabase destroys
		/// them from the last one back to the first.
		/// </summary>
		List<CatabaseSortEntry> sortEntries = new List<CatabaseSortEntry>();
		[UnityEngine.SerializeField]
		protected GameObject entryPrefab;
		[UnityEngine.SerializeField]
		protected GameObject catabaseContainer;
        [UnityEngine.SerializeField]
        private GameObject sortPrefab;
        [UnityEngine.SerializeField]
        private GameObject catabaseRoot;
        [UnityEngine.SerializeField]
        private GameObject promoteRoot;
        /// <summary>
        /// Set once the first entry of a build opens the card, so that later entries in the same
        /// build do not take the selection. ClearCatabase resets it, so every fresh sort selects
        /// its first entry.
        /// </summary>
        private bool anyCatSelected = false;

        private UIPopulator pop;
        
        [UnityEngine.Header("Loading")]
        [UnityEngine.SerializeField]
        private GameObject[] afterLoadingDisable;
        [UnityEngine.SerializeField]
        private GameObject[] afterLoadingEnable;
        private bool isDoneLoading = false;

        [UnityEngine.Header("Promote")]
        [UnityEngine.SerializeField]
        private GameObject[] stars;
        [UnityEngine.SerializeField]
        protected Text shardWallet;
        [UnityEngine.SerializeField]
        private Image[] catFaces;
        [UnityEngine.SerializeField]
        private Image[] typeIcons;
        [UnityEngine.SerializeField]
        private Image[] catBorders;
        [UnityEngine.SerializeField]
        private Image[] catBgs;
        [UnityEngine.SerializeField]
        private Text[] starCount;
        [UnityEngine.SerializeField]
        private GameObject catAnchor;
        [UnityEngine.SerializeField]
        private Text mergeButtonText;
        [UnityEngine.SerializeField]
        private Text noCatsText;
        [UnityEngine.SerializeField]
        private GameObject noCats;
        [UnityEngine.SerializeField]
        private GameObject shopButton;
        [UnityEngine.SerializeField]
        private GameObject mergeNotification;
        [UnityEngine.SerializeField]
        private GameObject toSummon;
        [UnityEngine.SerializeField]
        private GameObject mergeDesc;

        [UnityEngine.Header("Tabs")]
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image[] filterButtons;
        [UnityEngine.SerializeField]
        private Sprite activeSprite;
        [UnityEngine.SerializeField]
        private Sprite inActiveSprite;
        [UnityEngine.SerializeField]
        private Button mergeButton;
        [UnityEngine.SerializeField]
        private Button inBattleButton;

		/// <summary>
		/// True while an AddEntriesToContainer coroutine is building its entries. Each coroutine
		/// checks it and waits before starting its own build.
		/// </summary>
		private bool isAddingCats = false;
  
        private CatSlotUpdate currentSlot = null;

        [UnityEngine.SerializeField]
        private GameObject sidePanel;
        [UnityEngine.SerializeField]
        private GameObject catCardPrefab;

        [UnityEngine.SerializeField]
        private GameObject caturdayRoot;
        [UnityEngine.SerializeField]
        private Text caturdayDescription;

        /// <summary>
        /// Side card for the selected cat. It is created on the first OpenCard and destroyed by
        /// RefreshTabsState when the chosen tab has nothing to show, so code that reads it must
        /// handle null.
        /// </summary>
        private CatCard catCard;
        /// <summary>
        /// The same header objects as sortEntries, held as GameObjects. After a build, a sort
        /// method scans this list to see whether any section stayed visible.
        /// </summary>
        List<GameObject> sortList = new List<GameObject>();

        /// <summary>
        /// The entry whose selected frame is lit. During a rebuild it is repointed to the new entry
        /// that shows the same CatInstance.
        /// </summary>
        private CatabaseEntry currentEntry;

        /// <summary>
        /// Cleared by WaitForClose after a fusion so that the next OpenCard keeps the card's
        /// current cat. OpenCard sets it back to true.
        /// </summary>
        private bool rebuildCard = true;

        /// <summary>
        /// Cat model spawned under catAnchor for the promote view. Only CreateCat and DestroyCat
        /// create or remove it.
        /// </summary>
        GameObject gObject;
        private float loadTime;
        protected List<ActorID> usedActorIDsForNormal = new List<ActorID>();
        protected List<ActorID> usedActorIDsForMerge = new List<ActorID>();

        /// <summary>
        /// Counts entries created with Instantiate because the pool had no child to reuse. Reusing
        /// a pooled entry does not change it.
        /// </summary>
        public static int CatabaseEntriesInstantiated = 0;
        
        protected override void Awake()
        {
            // The canvas group is hidden before the base class runs its own Awake.
            HideCanvasGroup();
            base.Awake();
        }

        public CatData CurrentData
        {
            get
            {
                // Requires a card. catCard is null until OpenCard creates one, and again after
                // RefreshTabsState destroys it.
                return catCard.Cat.data;
            }
        }

        public int LastViewedSorting
        {
            get
            {
                // While a cat dialogue is running, the stored choice is discarded. The getter then
                // returns, and writes back, the default index from the StaticVariables key
                // "defaultCatabaseSortIndex".
                if (CatDialogueManager.Get.IsDialogueRunning)
                {
                    PlayerInfo.Get.lastViewedCatSortingIndex = null;
                }
                if (!PlayerInfo.Get.lastViewedCatSortingIndex.HasValue)
                {
                    PlayerInfo.Get.lastViewedCatSortingIndex = StaticVariables.Get.GetInt("defaultCatabaseSortIndex");
                }
                return PlayerInfo.Get.lastViewedCatSortingIndex.Value;
            }
            set
            {
                // Persists the choice in PlayerInfo and lets an existing card refresh its button
                // state.
                PlayerInfo.Get.lastViewedCatSortingIndex = value;
                if (catCard)
                {
                    catCard.ChangeButtonState();
                }
            }
        }

        protected bool ShouldSlowLoad
        {
            get
            {
                // Always false.
                return false;
            }
        }

        protected override void Start()
        {
            // All subscriptions are keyed to this listener. "closeTabs" closes the popup,
            // "cat_ejected" reruns the current sort, and the merge, favourite, tab-change and
            // enhance events update the entries that are already built.
            KoEvents.RegisterEventListener("closeTabs", this, new KoEvents.EventWithoutMessage(Close));
            KoEvents.RegisterEventListener(CatCardEntry.MERGED, this, new KoEvents.EventWithMessage(RefreshEntry));
            KoEvents.RegisterEventListener(CatCardEntry.FAVORITED, this, new KoEvents.EventWithMessage(FavoriteRefresh));
            KoEvents.RegisterEventListener(EQUIPPED_CAT, this, new KoEvents.EventWithMessage((epi) => {
                NavigationMenuManager.Get.ForceChangeTabs(cIndexOfCombatTab);
            }));
            KoEvents.RegisterEventListener(CHANGE_TAB, this, new KoEvents.EventWithMessage(RefreshEntry));
            KoEvents.RegisterEventListener(ENHANCE_CAT, this, new KoEvents.EventWithMessage(RefreshEntry));
            KoEvents.RegisterEventListener("cat_ejected", this, (epi) =>
            {
                LastSort();
            });
            KoEvents.RegisterEventListener("catabaseScrollShowCat", this, OnShowcaseCatInScrollRect);
            base.Start();
        }

        protected void OnShowcaseCatInScrollRect(EventParamsInfo epi)
        {
            // The first parameter is an actor ID name given as a string. Nothing happens when it
            // parses to ActorID.Null, or when the scroll rect is missing or inactive.
            ActorID actorIDToSelect = StringTools.ParseEnum<ActorID>(epi.GetParameter<string>(0, null));
            if (actorIDToSelect != ActorID.Null)
            {
                if (catabaseScrollRect && catabaseScrollRect.isActiveAndEnabled)
                {
                    // Scans in display order, skips entries that have no CatEntry, and centers the
                    // first entry with the requested actor, justified to the left.
                    for (int curEntryNdx = 0; curEntryNdx < catabaseEntries.Count; ++curEntryNdx)
                    {
                        CatabaseEntry curEntry = catabaseEntries[curEntryNdx];
                        if ((null != curEntry) && (null != curEntry.CatEntry) && (curEntry.CatEntry.Instance.data.actorID == actorIDToSelect))
                        {
                            catabaseScrollRect.HorizontalCenterOnObject(curEntry.transform, ScrollRectJustification.LEFT);
                            break;
                        }
                    }
                }
            }
        }

		public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            this.inAnimation = null;
            this.outAnimation = null;
            // The panel always opens on the list view, never on the promote view.
            this.catabaseRoot.SetActive(true);
            this.promoteRoot.SetActive(false);
            // A caller may pass the CatSlotUpdate that opened the panel as args[0]; otherwise the
            // main game's first cat slot is used. OpenCard later hands that slot's ID to the card.
            if (args.Length > 0)
            {
                this.currentSlot = (CatSlotUpdate)args[0];
            }
            else
            {
                this.currentSlot = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot();
            }

            // Opening always builds the rarity view, whatever LastViewedSorting held, and
            // SortRarity stores Rarity as the new last sort.
            this.SortRarity();
            KoEvents.DispatchEvent("catabase_open");
		}

		public void LastSort()
		{
            // Rebuilds with the stored mode. A stored value that matches no case, for example 5,
            // which lies between Merge (4) and Faction (6), builds the Normal view and overwrites
            // the stored value with Normal.
            switch (LastViewedSorting)
            {
                case (int)ListSortType.Normal:
                    SortNormal();
                    break;
                case (int)ListSortType.Stars:
                    SortStars();
                    break;
                case (int)ListSortType.Rarity:
                    SortRarity();
                    break;
                case (int)ListSortType.Type:
                    SortType();
                    break;
                case (int)ListSortType.Merge:
                    SortMerge();
                    break;
                case (int)ListSortType.Unowned:
                    SortUnOwned();
                    break;
                case (int)ListSortType.inBattle:
                    SortBattle();
                    break;
                case (int)ListSortType.Faction:
                    SortFaction();
                    break;
                default:
                    SortNormal();
                    LastViewedSorting = (int)ListSortType.Normal;
                    break;
            }
		}

        public CatSlotUpdate Slot
        {
            get
            {
                return this.currentSlot;
            }
        }

        private void RefreshTabsState(int index)
        {
            // index is a filter-button index, not a ListSortType. caturdayRoot shows only on
            // button 2, and only while TabShop.IsCaturday is true.
            if (caturdayRoot)
            {
                caturdayRoot.SetActive(TabShop.IsCaturday && index == 2);
            }
            // Compares the button index with ListSortType.Merge (4), which is also the index of
            // the merge button.
            mergeDesc.SetActive(index == (int)ListSortType.Merge);
            // The card's owned banner is drawn large for buttons 2 and 3 and small for all other
            // buttons.
            bool isCatCardSmall = true;
            if (index == 2 || index == 3)
            {
                isCatCardSmall = false;
            }
            if (catCard)
            {
                catCard.ChangeOwnedBannerState(isCatCardSmall);
            }
            // Each case chooses the empty-state text and the count it depends on. When that count
            // is zero the side card is destroyed, so the next OpenCard builds a fresh one.
            switch (index)
            {
                case 3:
                    // Button 3 bases its empty state on the ticker saves, not on the inventory.
                    noCats.gameObject.SetActive(PlayerInfo.Get.tickerSaves.Count <= 0);
                    noCatsText.text = KoLocalizationManager.Get.Translate("catabase_no_combat");
                    if(PlayerInfo.Get.tickerSaves.Count <= 0 && catCard)
                    {
                        Destroy(catCard.gameObject);
                        catCard = null;
                    }
                    break;
                case 2:
                    // Button 2 never shows the empty state.
                    noCats.gameObject.SetActive(false);
                    break;
                case 4:
                    // Button 4 counts only inventory cats that pass CatMergableRestriction.
                    noCats.gameObject.SetActive(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction()).Count <= 0);
                    noCatsText.text = KoLocalizationManager.Get.Translate("catabase_no_merge");
                    if (CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction()).Count <= 0 && catCard)
                    {
                        Destroy(catCard.gameObject);
                        catCard = null;
                    }
                    break;
                default:
                    noCats.gameObject.SetActive(CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count <= 0);
                    noCatsText.text = KoLocalizationManager.Get.Translate("catabase_no_inventory");
                    if(CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count <= 0 && catCard)
                    {
                        Destroy(catCard.gameObject);
                        catCard = null;
                    }
                    break;
            }
        }

        private void HighlightButton(int index)
        {
            // Tab state is refreshed first, so the empty-state panel and any card removal take
            // effect before the new list is built.
            RefreshTabsState(index);
            // If the promote view is open, SwitchPanels(false) returns to the list and rebuilds it
            // through LastSort. ClearCatabase then discards that rebuild's entries and headers, so
            // the calling sort method can build its own.
            if (promoteRoot.activeSelf)
            {
                SwitchPanels(false);
                ClearCatabase();
            }
            for (int i = 0; i < filterButtons.Length; i++)
            {
                // The selected button gets inActiveSprite and every other button gets
                // activeSprite.
                filterButtons[i].sprite = (i == index)? inActiveSprite:activeSprite;
            }
        }

        public void SortNormal()
        {
            // Clears the merge flag that SwitchPanels(true) sets.
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            shopButton.SetActive(true);
            ClearCatabase();
            sortList.Clear();
            // This sort calls no HighlightButton, so the button sprites and empty-state panel from
            // the previous tab remain.
            LastViewedSorting = (int)ListSortType.Normal;

            List<CatInstance> allActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            //load all cat data
            List<CatData> allData = new List<CatData>();
            List<CatData> alreadyAdded = new List<CatData>();
            alreadyAdded.Clear();
            allData.Clear();
            allData = CharacterManager.Get.GetAllCatData();

            // Ticker cats' data goes into alreadyAdded first, so those cats are left out of the
            // not-owned section even when they are missing from the inventory.
            for(int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++){
                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                if (!alreadyAdded.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data)){
                    alreadyAdded.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                }
            }

            // Favourites are matched by actorID, so every owned copy of a favourite actor counts
            // as a favourite. Each owned actor is also added to PlayerInfo.seenCats.
            for(int i = 0; i < allActors.Count; i++){
                if(PlayerInfo.Get.favoriteCats.Contains(allActors[i].data.actorID))
                {
                    favoriteList.Add(allActors[i]);
                }
                if (!alreadyAdded.Contains(allActors[i].data)){
                    alreadyAdded.Add(allActors[i].data);
                }
                if(!PlayerInfo.Get.seenCats.Contains(allActors[i].Instance.data.actorID)){
                    PlayerInfo.Get.seenCats.Add(allActors[i].Instance.data.actorID);
                }
            }

            string currentTitle = string.Empty;

            List<ICatEntry> tempList = new List<ICatEntry>();
            
            // Two passes build two sections. Pass 0 lists owned cats in full colour; pass 1 lists
            // not-owned cats, and because isUID is false there, they are drawn desaturated.
            for(int catListIndex = 0; catListIndex < 2; catListIndex++){
                List<ICatEntry> sortedList = new List<ICatEntry>();
                bool isUID = true;
                switch (catListIndex){
                    case 0:
                        currentTitle = "ui_sort_owned";

                        tempList.Clear();
                        sortedList.Clear();

                        //get all favorited actors you own
                        for (int i = 0; i < favoriteList.Count; i++)
                        {
                            // Order within the owned section: owned favourites, other owned cats,
                            // favourite ticker cats, then other ticker cats. Each block is sorted
                            // by DPS on its own, so a weak favourite still comes before a strong
                            // non-favourite.
                            if(allActors.Contains(favoriteList[i])){
                                tempList.Add(favoriteList[i]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));

                        //get all other actors you own
                        tempList.Clear();
                        for (int i = 0; i < allActors.Count; i++)
                        {
                            if (!favoriteList.Contains(allActors[i]))
                            {
                                tempList.Add(allActors[i]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));

                        //get content in you ticker that are favs
                        tempList.Clear();
                        for(int i = 0; i < tickerList.Count; i++)
                        {
                            if(favoriteList.Contains(tickerList[i]))
                            {
                                tempList.Add(tickerList[i]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));

                        //get contents of ticker that aren't favs
                        tempList.Clear();
                        for (int i = 0; i < tickerList.Count; i++)
                        {
                            if (!favoriteList.Contains(tickerList[i]))
                            {
                                tempList.Add(tickerList[i]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));
                        break;
                    case 1:
                        isUID = false;
                        currentTitle = "ui_sort_not_owned";

                        tempList.Clear();
                        sortedList.Clear();

                        //Get all cats that weren't added yet
                        for (int i = 0; i < allData.Count; i++)
                        {
                            if (!alreadyAdded.Contains(allData[i]))
                            {
                                // A cat with no VisibilityWindow is always listed. Otherwise it is
                                // listed only while its window is active at KoTimeTools.Now(true).
                                if(allData[i].VisibilityWindow == null || allData[i].VisibilityWindow.IsActive(KoTimeTools.Now(true))){
                                    // A placeholder instance with zero boosted stars is built
                                    // purely for display; SortList scores it as if it had 1 star.
                                    CatInstance tempInstance = new CatInstance(allData[i]);
                                    tempInstance.NumberOfBoostedStars = 0;
                                    tempList.Add(tempInstance);
                                }
                            }
                        }
                        sortedList = SortList(tempList);

                        break;
                }

                // A header is created for each section even when the section is empty, and is then
                // hidden. It is kept in sortList and sortEntries so that ClearCatabase destroys it
                // later.
                GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
                sortList.Add(sortObject);
                sortObject.transform.SetParent(this.catabaseContainer.transform, false);
                CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
                curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle), 0);
                sortEntries.Add(curSortEntry);

                // The saturate parameter receives isUID, so owned cats are drawn in colour and
                // placeholders in grey.
                if(sortedList.Count > 0){
                    StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isUID));
                }else{
                    sortObject.SetActive(false);
                }
            }

            // activePOP stays true only when every section was hidden. In that case the
            // afterLoadingDisable objects are hidden here, because this method started no
            // coroutine that would call FinishLoading.
            bool activePOP = true;
            for(int i = 0; i < sortList.Count; i++){
                if(sortList[i].activeSelf){
                    activePOP = false;
                    break;
                }
            }

			if(activePOP){
                for (int i = 0; i < afterLoadingDisable.Length; i++)
                {
                    afterLoadingDisable[i].SetActive(false);
                }
			}
        }

        public void SortBattle()
        {
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            // The shop button is hidden only in the battle view.
            shopButton.SetActive(false);
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.inBattle;
            HighlightButton(3);

            sortList.Clear();

            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            //load all cat data
            List<CatData> allData = new List<CatData>();
            allData.Clear();

            // mergeNotification lights when any owned cat has at least two copies at some star
            // level from 1 to 4; the scan stops at the first such cat.
            List<CatInstance> ownedInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
            bool mergable = false;
            for (int i = 0; i < ownedInstances.Count; i++)
            {
                if (CanMergeAnyStar(ownedInstances[i].data))
                {
                    mergable = true;
                    break;
                }
            }
            mergeNotification.SetActive(mergable);

            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
            {
                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                if (!allData.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data))
                {
                    allData.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                }
            }

            string currentTitle = string.Empty;

            List<ICatEntry> tempList = new List<ICatEntry>();
            List<ICatEntry> sortedList = new List<ICatEntry>();
    
            const bool isUID = true;

            // Builds a single section, titled with the owned key, that lists only ticker cats.
            currentTitle = "ui_sort_owned";

            tempList.Clear();
            sortedList.Clear();

            //get all favorited cats in the ticker
            for (int i = 0; i < tickerList.Count; i++)
            {
                // Splits the ticker cats by whether they are in favoriteList, and sorts each part
                // by DPS separately.
                if (favoriteList.Contains(tickerList[i]))
                {
                    tempList.Add(tickerList[i]);
                }
            }
            sortedList.AddRange(SortList(tempList));

            //get all other cats in the ticker
            tempList.Clear();
            for (int i = 0; i < tickerList.Count; i++)
            {
                if (!favoriteList.Contains(tickerList[i]))
                {
                    tempList.Add(tickerList[i]);
                }
            }
            sortedList.AddRange(SortList(tempList));

            GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
            sortList.Add(sortObject);
            sortObject.transform.SetParent(this.catabaseContainer.transform, false);
            CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
            curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle), 0);
            sortEntries.Add(curSortEntry);

            if (sortedList.Count > 0)
            {
                StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isUID));
            }
            else
            {
                sortObject.SetActive(false);
            }

            bool activePOP = true;
            for (int i = 0; i < sortList.Count; i++)
            {
                if (sortList[i].activeSelf)
                {
                    activePOP = false;
                    break;
                }
            }

            if (activePOP)
            {
                for (int i = 0; i < afterLoadingDisable.Length; i++)
                {
                    afterLoadingDisable[i].SetActive(false);
                }
            }
        }

        public void SortUnOwned()
        {
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            shopButton.SetActive(true);
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Unowned;
            // Shares filter button 2 with SortFaction.
            HighlightButton(2);

            List<CatInstance> allActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            //load all cat data
            List<CatData> allData = new List<CatData>();
            List<CatData> alreadyAdded = new List<CatData>();
            sortList.Clear();
            alreadyAdded.Clear();
            allData.Clear();
            allData = CharacterManager.Get.GetAllCatData();

            // Ticker data and owned data are both collected, so the one section lists only
            // catalogue cats that are neither owned nor on a ticker.
            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
            {
                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                if (!alreadyAdded.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data))
                {
                    alreadyAdded.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                }
            }

            bool mergable = false;
            for (int i = 0; i < allActors.Count; i++)
            {
                if (CanMergeAnyStar(allActors[i].data))
                {
                    mergable = true;
                }
                if (PlayerInfo.Get.favoriteCats.Contains(allActors[i].data.actorID))
                {
                    favoriteList.Add(allActors[i]);
                }
                if (!alreadyAdded.Contains(allActors[i].data))
                {
                    alreadyAdded.Add(allActors[i].data);
                }
                if (!PlayerInfo.Get.seenCats.Contains(allActors[i].Instance.data.actorID))
                {
                    PlayerInfo.Get.seenCats.Add(allActors[i].Instance.data.actorID);
                }
            }
            mergeNotification.SetActive(mergable);

            string currentTitle = string.Empty;

            List<ICatEntry> tempList = new List<ICatEntry>();
            List<ICatEntry> sortedList = new List<ICatEntry>();

            bool isUID = true;

            // With saturate false, every placeholder in this view is drawn desaturated.
            isUID = false;
            currentTitle = "ui_sort_not_owned";

            tempList.Clear();
            sortedList.Clear();

            //Get all cats that weren't added yet
            for (int i = 0; i < allData.Count; i++)
            {
                if (!alreadyAdded.Contains(allData[i]))
                {
                    // Same visibility rule as in SortNormal: either there is no window, or the
                    // window is active now.
                    if(allData[i].VisibilityWindow == null || allData[i].VisibilityWindow.IsActive(KoTimeTools.Now(true)))
                    {
                        CatInstance tempInstance = new CatInstance(allData[i]);
                        tempInstance.NumberOfBoostedStars = 0;
                        tempList.Add(tempInstance);
                    }
                }
            }
            sortedList = SortList(tempList);

            GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
            sortList.Add(sortObject);
            sortObject.transform.SetParent(this.catabaseContainer.transform, false);
            CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
            curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle), 0);
            sortEntries.Add(curSortEntry);

            if (sortedList.Count > 0)
            {
                StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isUID));
            }
            else
            {
                sortObject.SetActive(false);
            }

            bool activePOP = true;
            for (int i = 0; i < sortList.Count; i++)
            {
                if (sortList[i].activeSelf)
                {
                    activePOP = false;
                    break;
                }
            }

            if (activePOP)
            {
                for (int i = 0; i < afterLoadingDisable.Length; i++)
                {
                    afterLoadingDisable[i].SetActive(false);
                }
            }
        }

        public void SortFaction()
        {
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            shopButton.SetActive(true);
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Faction;
            HighlightButton(2);

            //get all favorites actors that belong to a faction
            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            //load all cat data
            List<CatData> allData = new List<CatData>();

            sortList.Clear();

            // Index 0 (None) takes the whole inventory. The other indices take the inventory
            // restricted by a trait formed by casting the faction to ActorTrait. Both are then
            // filtered by data.Faction, so section 0 holds only cats whose Faction is None.
            List<CatFaction> factionList = new List<CatFaction>() { CatFaction.None, CatFaction.Military, CatFaction.Norse, CatFaction.Holiday, CatFaction.Halloween, CatFaction.Prestige, CatFaction.Media, CatFaction.Thanksgiving };

            // Eight passes, one per factionList entry, each with its own header.
            for (int factionID = 0; factionID <= 7; factionID++)
            {
                //get all catInstances with the faction trait
                List<CatInstance> allActors = new List<CatInstance>();
                if (factionID > 0)
                {
                    allActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatTraitRestriction((ActorTrait)factionList[factionID]));
                }
                else
                {
                    allActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
                }

                GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
                sortList.Add(sortObject);
                sortObject.transform.SetParent(this.catabaseContainer.transform, false);
                CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
                sortEntries.Add(curSortEntry);

                bool isUID = false;

                // Pass 1 ends with continue, so only pass 0 builds the section, and the empty
                // check below runs once per faction.
                for (int catListIndex = 0; catListIndex < 2; catListIndex++)
                {
                    List<ICatEntry> tempList = new List<ICatEntry>();
                    List<ICatEntry> sortedList = new List<ICatEntry>();
                    switch (catListIndex)
                    {
                        case 0:
                            isUID = true;

                            // favoriteList keeps growing across factions; the Faction comparison
                            // below keeps each section to its own faction.
                            for (int i = 0; i < allActors.Count; i++)
                            {
                                if (PlayerInfo.Get.favoriteCats.Contains(allActors[i].data.actorID))
                                {
                                    favoriteList.Add(allActors[i]);
                                }
                                if (!allData.Contains(allActors[i].data))
                                {
                                    allData.Add(allActors[i].data);
                                }
                                if (!PlayerInfo.Get.seenCats.Contains(allActors[i].Instance.data.actorID))
                                {
                                    PlayerInfo.Get.seenCats.Add(allActors[i].Instance.data.actorID);
                                }
                            }

                            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
                            {
                                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                                if (!allData.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data))
                                {
                                    allData.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                                }
                            }

                            tempList.Clear();
                            sortedList.Clear();

                            //favorites
                            for (int i = 0; i < favoriteList.Count; i++)
                            {
                                if (allActors.Contains(favoriteList[i]) && favoriteList[i].data.Faction == factionList[factionID])
                                {
                                    tempList.Add(favoriteList[i]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            //get all other Factions you own
                            tempList.Clear();
                            for (int i = 0; i < allActors.Count; i++)
                            {
                                if (!favoriteList.Contains(allActors[i]) && allActors[i].data.Faction == factionList[factionID])
                                {
                                    tempList.Add(allActors[i]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            break;
                        case 1:
                            continue;
                    }

                    if (sortedList.Count > 0)
                    {
                        // The title key is "faction_" followed by the lowercase enum name; for
                        // example, CatFaction.Norse gives "faction_norse".
                        string currentTitle = "faction_" + factionList[factionID].ToString().ToLower();

                        curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle), 0);

                        StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isUID));
                    }
                    else
                    {
                        sortObject.SetActive(false);
                    }
                }
            }
        }

		List<ICatEntry> SortList(List<ICatEntry> list)
		{
            // Orders by InitialNormalDPS evaluated at max(1, stars), highest first; a 0-star
            // placeholder is therefore scored as a 1-star cat. OrderByDescending is stable, so
            // ties keep their input order, and the input list is left unchanged.
            IOrderedEnumerable<ICatEntry> result = from entry in list orderby entry.Instance.data.InitialNormalDPS(Mathf.Max(1, entry.NumberOfBoostedStars)) descending select entry;
            return result.ToList();
		}

		public void SortStars()
		{
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            shopButton.SetActive(true);
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Stars;
            // Filter button 1.
            HighlightButton(1);

            sortList.Clear();

            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();
            List<CatData> allData = new List<CatData>();

            string currentTitle = string.Empty;

            bool isUID = true;

            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
            {
                CatInstance tempInstance = PlayerInfo.Get.tickerSaves[i].catInstance;
                tickerList.Add(tempInstance);
                if (!allData.Contains(tempInstance.data))
                {
                    allData.Add(tempInstance.data);
                }
            }

            bool mergable = false;
            // Counts down from 5 to 0, so the 5-star section comes first. Level 0 hits continue
            // and creates no header at all.
            for (int i = 5; i >= 0; i--)
            {
                List<CatInstance> tempActors = new List<CatInstance>();
                //get all cat actors that have the current star level
                if (i > 0)
                {
                    // Only owned cats at exactly star level i.
                    tempActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(i));
                }

                List<ICatEntry> tempList = new List<ICatEntry>();
                List<ICatEntry> sortedList = new List<ICatEntry>();

                switch (i)
                {
                    case 0:
                        continue;
                    default:
                        //get all favorites actors that belong to a star
                        for (int j = 0; j < tempActors.Count; j++)
                        {
                            if (CanMergeAnyStar(tempActors[j].data))
                            {
                                mergable = true;
                            }
                            if (PlayerInfo.Get.favoriteCats.Contains(tempActors[j].data.actorID))
                            {
                                favoriteList.Add(tempActors[j]);
                            }
                            // Logs an error if this data, though not found by Contains, has the
                            // same hash code as data already collected.
                            if (!allData.Contains(tempActors[j].data)){
                                int tempHC1 = tempActors[j].data.GetHashCode();
                                for(int q = 0; q < allData.Count; q++){
                                    int tempHC2 = allData[q].GetHashCode();
                                    if(tempHC1 == tempHC2){
                                        Debug.LogError("FARK");
                                    }
                                }
                                allData.Add(tempActors[j].data);
                            }
                            if(!PlayerInfo.Get.seenCats.Contains(tempActors[j].Instance.data.actorID)){
                                PlayerInfo.Get.seenCats.Add(tempActors[j].Instance.data.actorID);
                            }
                        }

                        tempList.Clear();
                        //favorites
                        for (int j = 0; j < favoriteList.Count; j++)
                        {
                            // Both blocks require NumberOfBoostedStars == i. favoriteList spans
                            // every level processed so far, so this filter is what keeps each
                            // section to its own level.
                            if (tempActors.Contains(favoriteList[j]) && favoriteList[j].NumberOfBoostedStars == i)
                            {
                                tempList.Add(favoriteList[j]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));

                        tempList.Clear();
                        for (int j = 0; j < tempActors.Count; j++)
                        {
                            if (!favoriteList.Contains(tempActors[j]) && tempActors[j].NumberOfBoostedStars == i)
                            {
                                tempList.Add(tempActors[j]);
                            }
                        }
                        sortedList.AddRange(SortList(tempList));
                        break;
                }

                // Set on every level with the running result, so after the last level it reflects
                // every level checked.
                mergeNotification.SetActive(mergable);

                GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
                sortList.Add(sortObject);
                sortObject.transform.SetParent(this.catabaseContainer.transform, false);
					CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
                sortEntries.Add(curSortEntry);

                if (sortedList.Count > 0)
					{
	                	// The title is localized with its "number" placeholder replaced by the
	                	// level; for example, level 3 passes "3".
	                	currentTitle = KoLocalizationManager.Get.Translate("ui_sort_stars_title", new Dictionary<string, string> { { "number", i.ToString() } });
                	    curSortEntry.SetSortEntry(currentTitle, 0);
                    // The star level is also handed to the build coroutine.
                    StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isUID, i));
                }
                else
                {
                    sortObject.SetActive(false);
                }
            }

                // NoCatsDelay finishes loading after one second, even when no section had cats and
                // no build coroutine was started.
                StartCoroutine(NoCatsDelay());
		}

        public void SortRarity()
        {
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            shopButton.SetActive(true);
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Rarity;
            // Filter button 0.
            HighlightButton(0);

            List<CatData> masterData = new List<CatData>();
            List<CatData> allActors = new List<CatData>();
            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            allActors.Clear();
            masterData.Clear();
            sortList.Clear();
            sortEntries.Clear();

            string currentTitle = string.Empty;

            // Ticker data is gathered into allActors before the per-rarity passes.
            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
            {
                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                if (!allActors.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data))
                {
                    allActors.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                }
            }

            bool mergable = false;
            // Steps through the rarity values numerically from Epic down to Common, creating one
            // header per value.
            for (int i = (int)CatRarity.Epic; i >= (int)CatRarity.Common; i--)
            {
                List<CatInstance> allInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatRarityRestriction((CatRarity)i));
                masterData = CharacterManager.Get.GetAllCatData().ToArray().FilterInclusively<CatData>(new CatDataRarityRestriction((CatRarity)i)).ToList<CatData>();

                bool isCatSprite = false;

                GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
                sortList.Add(sortObject);
                sortObject.transform.SetParent(this.catabaseContainer.transform, false);
                CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
                sortEntries.Add(curSortEntry);

                // Pass 1 ends with continue, so each rarity builds only its owned section.
                for (int a = 0; a < 2; a++)
                {
                    List<ICatEntry> tempList = new List<ICatEntry>();
                    List<ICatEntry> sortedList = new List<ICatEntry>();
                    switch (a)
                    {
                        case 0:
                            isCatSprite = true;

                            for (int j = 0; j < allInstances.Count; j++)
                            {
                                if (CanMergeAnyStar(allInstances[j].data))
                                {
                                    mergable = true;
                                }
                                if (PlayerInfo.Get.favoriteCats.Contains(allInstances[j].data.actorID))
                                {
                                    favoriteList.Add(allInstances[j]);
                                }
                                if (!allActors.Contains(allInstances[j].data))
                                {
                                    allActors.Add(allInstances[j].data);
                                }
                                if(!PlayerInfo.Get.seenCats.Contains(allInstances[j].Instance.data.actorID)){
                                    PlayerInfo.Get.seenCats.Add(allInstances[j].Instance.data.actorID);
                                }
                            }

                            //favorites
                            tempList.Clear();
                            sortedList.Clear();
                            for (int j = 0; j < favoriteList.Count; j++)
                            {
                                // Favourites first, then the other owned cats, both limited to
                                // this rarity through data.defaultRarity.
                                if (allInstances.Contains(favoriteList[j]) && (int)favoriteList[j].data.defaultRarity == i)
                                {
                                    tempList.Add(favoriteList[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            tempList.Clear();
                            for (int j = 0; j < allInstances.Count; j++)
                            {
                                if (!favoriteList.Contains(allInstances[j]) && (int)allInstances[j].data.defaultRarity == i)
                                {
                                    tempList.Add(allInstances[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            break;
                        case 1:
                            continue;
                    }

                    if (sortedList.Count > 0)
                    {
                        // The key is "sort_" followed by the lowercase rarity name, for example
                        // "sort_rare", and the translated text is shown in upper case.
                        currentTitle = "sort_" + ((CatRarity)i).ToString().ToLower();


                        curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle).ToUpper(), 0);

                        StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isCatSprite));
                    }
                    else
                    {
                        sortObject.SetActive(false);
                    }
                }
            }

            // Set once after all rarities, from the running result.
            mergeNotification.SetActive(mergable);

            StartCoroutine(NoCatsDelay());
        }

        public void SortType()
        {
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = false;
            // This sort leaves the filter buttons, the empty-state panel and the shop button as
            // the previous view set them.
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Type;

            List<CatData> allData = new List<CatData>();
            List<CatData> allActors = new List<CatData>();
            List<CatInstance> favoriteList = new List<CatInstance>();
            List<CatInstance> tickerList = new List<CatInstance>();

            allActors.Clear();
            allData.Clear();
            sortList.Clear();
            sortEntries.Clear();

            // Each of the three types is cast to ActorTrait for the inventory and catalogue
            // restrictions, and is also compared directly with data.Type.
            List<CatType> catTypeList = new List<CatType>() { CatType.Assault, CatType.Economy, CatType.Support };

            for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
            {
                tickerList.Add(PlayerInfo.Get.tickerSaves[i].catInstance);
                if (!allActors.Contains(PlayerInfo.Get.tickerSaves[i].catInstance.data))
                {
                    allActors.Add(PlayerInfo.Get.tickerSaves[i].catInstance.data);
                }
            }

            bool mergable = false;
            for (int i = 0; i < 3; i++)
            {
                List<CatInstance> allInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatTraitRestriction((ActorTrait)catTypeList[i]));
                allData = CharacterManager.Get.GetAllCatData().ToArray().FilterInclusively<CatData>(new CatDataTraitRestriction((ActorTrait)catTypeList[i])).ToList<CatData>();

                bool isCatSprite = false;

                GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
                sortList.Add(sortObject);
                sortObject.transform.SetParent(this.catabaseContainer.transform, false);
                CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
                sortEntries.Add(curSortEntry);
                
                // Pass 0 builds the owned list and pass 1 the not-owned list, both into the same
                // header container through separate coroutines. isCatSprite is passed as saturate,
                // so only the not-owned cats are greyed.
                for (int a = 0; a < 2; a++)
                {
                    List<ICatEntry> tempList = new List<ICatEntry>();
                    List<ICatEntry> sortedList = new List<ICatEntry>();
                    switch (a)
                    {
                        case 0:
                            isCatSprite = true;

                            for (int j = 0; j < allInstances.Count; j++)
                            {
                                if (CanMergeAnyStar(allInstances[j].data))
                                {
                                    mergable = true;
                                }
                                if (PlayerInfo.Get.favoriteCats.Contains(allInstances[j].data.actorID))
                                {
                                    favoriteList.Add(allInstances[j]);
                                }
                                if (!allActors.Contains(allInstances[j].data))
                                {
                                    allActors.Add(allInstances[j].data);
                                }
                                if(!PlayerInfo.Get.seenCats.Contains(allInstances[j].Instance.data.actorID)){
                                    PlayerInfo.Get.seenCats.Add(allInstances[j].Instance.data.actorID);
                                }
                            }

                            tempList.Clear();
                            for (int j = 0; j < favoriteList.Count; j++)
                            {
                                if (allInstances.Contains(favoriteList[j]) && favoriteList[j].data.Type == catTypeList[i])
                                {
                                    tempList.Add(favoriteList[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            tempList.Clear();
                            for (int j = 0; j < allInstances.Count; j++)
                            {
                                if (!favoriteList.Contains(allInstances[j]) && allInstances[j].data.Type == catTypeList[i])
                                {
                                    tempList.Add(allInstances[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            tempList.Clear();
                            // Ticker cats appear in the section matching their type, after all
                            // owned cats, favourites first.
                            for (int j = 0; j < tickerList.Count; j++)
                            {
                                if (favoriteList.Contains(tickerList[j]) && tickerList[j].data.Type == catTypeList[i])
                                {
                                    tempList.Add(tickerList[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            tempList.Clear();
                            for (int j = 0; j < tickerList.Count; j++)
                            {
                                if (!favoriteList.Contains(tickerList[j]) && tickerList[j].data.Type == catTypeList[i])
                                {
                                    tempList.Add(tickerList[j]);
                                }
                            }
                            sortedList.AddRange(SortList(tempList));

                            break;
                        case 1:

							isCatSprite = false;
							tempList.Clear();
							sortedList.Clear();

							//Get all cats that weren't added yet
							for (int j = 0; j < allData.Count; j++)
							{
                                // allActors holds the ticker data plus the owned data of the types
                                // processed so far; together with the Type check, this excludes
                                // owned and ticker cats of this type.
                                if(!allActors.Contains(allData[j]))
                                {
                                    if(allData[j].VisibilityWindow == null || allData[j].VisibilityWindow.IsActive(KoTimeTools.Now(true)))
                                    {
                                        if(allData[j].Type == catTypeList[i])
                                        {
                                            CatInstance tempInstance = new CatInstance(allData[j]);
                                            tempInstance.NumberOfBoostedStars = 0;
                                            tempList.Add(tempInstance);
                                        }
                                    }
                                }
							}
							sortedList = SortList(tempList);
                            break;
                    }

                    if(sortedList.Count > 0)
                    {
                        // The key is "catabase_" followed by the lowercase type name, for example
                        // "catabase_assault".
                        string currentTitle = "catabase_" + catTypeList[i].ToString().ToLower();


                        curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate(currentTitle), 0);

                        StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, isCatSprite));
                    }
                }
            }

            mergeNotification.SetActive(mergable);

            StartCoroutine(NoCatsDelay());
        }

        public void SortMerge()
        {
            // This sort does not touch isPlayerInMerge or the shop button.
            ClearCatabase();
            LastViewedSorting = (int)ListSortType.Merge;
            HighlightButton(4);

            sortList.Clear();

            // Only inventory cats that pass CatMergableRestriction.
            List<CatInstance> allActors = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction());
            

            GameObject sortObject = GameObject.Instantiate(sortPrefab) as GameObject;
            sortList.Add(sortObject);
            sortObject.transform.SetParent(this.catabaseContainer.transform, false);
            CatabaseSortEntry curSortEntry = sortObject.GetComponent<CatabaseSortEntry>();
            sortEntries.Add(curSortEntry);

            List<ICatEntry> tempList = new List<ICatEntry>();

            bool mergable = false;
            for(int i = 0; i < allActors.Count; i++)
            {
                if (CanMergeAnyStar(allActors[i].data))
                {
                    mergable = true;
                }
                // Everything goes into one list, with no favourite split; each cat is also marked
                // as seen.
                tempList.Add((ICatEntry)allActors[i]);
                if (!PlayerInfo.Get.seenCats.Contains(allActors[i].Instance.data.actorID))
                {
                    PlayerInfo.Get.seenCats.Add(allActors[i].Instance.data.actorID);
                }
            }
            mergeNotification.SetActive(mergable);
            

            List<ICatEntry> sortedList = new List<ICatEntry>();
            // Same ordering as SortList: DPS at max(1, stars), highest first.
            IOrderedEnumerable<ICatEntry> result = from entry in tempList orderby entry.Instance.data.InitialNormalDPS(Mathf.Max(1, entry.NumberOfBoostedStars)) descending select entry;
            sortedList = result.ToList();

            if (tempList.Count > 0)
            {
				curSortEntry.SetSortEntry(CatLocalizationManager.Get.Translate("sort_merg"), 0);

                // Merge candidates are always drawn in full colour.
                StartCoroutine(AddEntriesToContainer(curSortEntry.container, sortedList, true));
            }
            else
            {
                sortObject.SetActive(false);
            }

                StartCoroutine(NoCatsDelay());
		}

		public IEnumerator InitializeCoroutine()
		{
			// Calls OnLoading every frame until isDoneLoading becomes true, then calls
			// FinishLoading, which acts only while exactly one build is pending (curAmount == 1).
			while(!isDoneLoading){
				OnLoading();
				yield return null;
			}
			FinishLoading();
			yield return null;
			KoLogger.Debug("Catabase finished loading");
		}

        public void OpenCard(CatInstance instance, ICatUI ui, CatabaseEntry entry)
		{
            // Reopening the cat already on the card skips the rebuild, but the merge-star step
            // below still runs.
            if (null == catCard || catCard.Cat != instance)
            {
		        // After a fusion, rebuildCard is false: the card's current cat replaces the
		        // requested instance and the flag is rearmed, while the entry highlight still
		        // moves to the clicked entry.
		        if (!rebuildCard && catCard)
		        {
			        rebuildCard = true;
			        instance = catCard.Cat;
		        }

		        // Only one entry keeps its selected frame lit at a time.
		        if (currentEntry != null)
		        {
			        currentEntry.SelectedFrameActive = false;
		        }
		        currentEntry = entry;
		        currentEntry.SelectedFrameActive = true;

		        CatSlotID slotID = CatSlotID.Null;
		        if (currentSlot != null)
		        {
			        slotID = currentSlot.ID;
		        }

		        // An existing card is rebuilt in place; otherwise one is instantiated under
		        // sidePanel at anchored position zero, linked back through Catabase and
		        // initialized with the slot ID.
		        if (catCard != null)
		        {
			        catCard.RebuildCard(instance, ui);
		        }
		        else
		        {
			        GameObject card = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, sidePanel.transform) as GameObject;
			        catCard = card.GetComponent<CatCard>();
			        card.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
			        catCard.Catabase = this;
			        catCard.Initialize(instance, ui, 0, slotID);
		        }
            }
            // In the merge sort, the card jumps to the highest star level from 1 to 5 that the cat
            // can be merged up to and that is not the current tab. For example, if the cat can
            // merge to 2 and 3 while StarTab is 3, it moves to 2. Level 1 never qualifies, because
            // CanMergeToLevel returns false for it.
            if (LastViewedSorting == (int)ListSortType.Merge)
            {
		        int startingStarLevelAfterOpenCard = 0;
		        for (int i = 0; i < 5; ++i)
		        {
			        if (CanMergeToLevel(catCard.Cat.data, i + 1)
			            && (i + 1) != catCard.StarTab)
			        {
				        startingStarLevelAfterOpenCard = i + 1;
			        }
		        }
		        // If no level qualifies, the current tab is kept.
		        if (0 < startingStarLevelAfterOpenCard)
		        {
			        catCard.ChangeStars(startingStarLevelAfterOpenCard);
		        }
            }
        }

		/// <summary>
		/// Pairs a UI toggle with an inventory restriction on cat instances.
		/// </summary>
		private struct FilterEntry
		{
			public Toggle toggle;
			public IRestriction<CatInstance> restriction;
		}

		/// <summary>
		/// Shows the afterLoadingDisable objects and hides the afterLoadingEnable objects for the
		/// duration of a build. Null arrays and missing elements are skipped. Called at the start
		/// of every build coroutine and by NoCatsDelay.
		/// </summary>
		private void OnLoading(){
			if (afterLoadingDisable != null)
            {
                for (int i = 0; i < afterLoadingDisable.Length; i++)
                {
                    if(afterLoadingDisable[i])
                    {
                        afterLoadingDisable[i].SetActive(true);
                    }
                }
            }
            if (afterLoadingEnable != null)
            {
                for (int i = 0; i < afterLoadingEnable.Length; i++)
                {
                    if(afterLoadingEnable[i])
                    {
                        afterLoadingEnable[i].SetActive(false);
                    }
                }
            }
		}

		private void FinishLoading(){
            // Acts only when curAmount is exactly 1. For example, with two builds pending
            // (curAmount 2), the first to finish does nothing here and its finally drops the count
            // to 1. The second then swaps the loading objects back, resets the counter and relinks
            // the entries.
            if (curAmount == 1)
            {
                curAmount = 0;
                if (afterLoadingDisable != null)
                {
                    for (int i = 0; i < afterLoadingDisable.Length; i++)
                    {
                        if (afterLoadingDisable[i])
                        {
                            afterLoadingDisable[i].SetActive(false);
                        }
                    }
                }
                if (afterLoadingEnable != null)
                {
                    for (int i = 0; i < afterLoadingEnable.Length; i++)
                    {
                        if (afterLoadingEnable[i])
                        {
                            afterLoadingEnable[i].SetActive(true);
                        }
                    }
                }
                RebindCatabase();
            }
		}

        /// <summary>
        /// Releases a CatabaseEntry and parents it under the global ui root
        /// </summary>
        void ReleaseCatabaseEntryToPool(CatabaseEntry entry)
        {
            // Does nothing when the entry is already destroyed or the GlobalUI cache root is
            // missing; the entry then stays where it was. Callers remove it from catabaseEntries
            // themselves.
            if (entry 
                && KoSingletonManager<GlobalUI>.Exists 
                && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot)
            {
                entry.transform.SetParent(KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.transform);
                entry.gameObject.SetActive(false);                
            }
        }

        /// <summary>
        /// Returns a CatabaseEntry from ther global ui pool or creates a new one.
        /// 
        /// Will also attempt to match the visual state and load assets for a matching released CatabaseEntry to save as much resource loading as possible to
        /// make the UI pop a little less.
        /// </summary>
        CatabaseEntry GetCatabaseEntryFromPool(Transform parent, string preferredCatPortraitAtlas, string preferredPortraitSpriteID, CatRarity preferredDefaultRarity, ActorTrait preferredTypeTrait, ref int matchCount, ref int totalCount)
        {
            GameObject gObject = null;
            CatabaseEntry theEntry = null;
            // The pool is the children of the GlobalUI cache root. Taking one reparents it away,
            // so childCount shrinks with each reuse.
            if (KoSingletonManager<GlobalUI>.Exists 
                && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot
                && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.childCount > 0)
            {
                //First pass, try to find one with a uiState that matches our preferred so that we don't have to load additional assets
                if (KoSingletonManager<StaticVariables>.Get.GetBool("EnableCatabaseEntryMatch"))
                {
                    // A match needs all four values to be equal, so SetCatabaseEntryUI can skip
                    // reloading sprites. The first entry without a uiState is reset and taken. If
                    // the loop runs out with neither, gObject is left on the last child examined,
                    // and that child is reused as it is.
                    for (int entryIndex = 0, ccount = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.childCount; entryIndex < ccount; ++entryIndex)
                    {
                        gObject = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.GetChild(entryIndex).gameObject;
                        theEntry = gObject.GetComponent<CatabaseEntry>();
                        if (theEntry.uiState != null)
                        {
                            if (
                                (preferredDefaultRarity == theEntry.uiState.defaultRarity) &&
                                (preferredTypeTrait == theEntry.uiState.typeTrait) &&
                                (preferredCatPortraitAtlas == theEntry.uiState.catPortraitAtlas) &&
                                (preferredPortraitSpriteID == theEntry.uiState.portraitSpriteID)
                                )
                            {
                                // matchCount counts only exact matches.
                                ++matchCount;
                                //Found a match
                                break;
                            }
                        }
                        else
                        {
                            //No UI state, just go ahead and reset it
                            theEntry.ResetEntry();
                            break;
                        }
                    }
                }
                else
                {
                    // With matching disabled, the first pooled child is taken unchanged.
                    gObject = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.GetChild(0).gameObject;
                    theEntry = gObject.GetComponent<CatabaseEntry>();
                }
                // Parented without keeping its world position, so it lays out inside the section
                // container.
                gObject.transform.SetParent(parent, false);
                gObject.SetActive(true);
            }
            
            //If we didn't find a cached one, create a new one
            if (!gObject)
            {
                // No pooled child was available: a new entry is instantiated and reset.
                gObject = Instantiate(entryPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                gObject.transform.SetParent(parent, false);
                ++CatabaseEntriesInstantiated;
                theEntry = gObject.GetComponent<CatabaseEntry>();
                theEntry.ResetEntry();
            }

            // totalCount counts every entry handed out, whether pooled or new.
            ++totalCount;
            return theEntry;
        }

        /// <summary>
        /// Moves the ScrollRect so that obj is centered on the horizontal axis, it's special because it waits a frame before doing the centering action.
        /// It's needed in some instances when a UI may have been modified and forcing a rebuild yields incorrect data.
        /// </summary>
        IEnumerator CenterScrollRectToObject(ScrollRect rect, Transform obj, ScrollRectJustification justification)
        {
            // The one-frame wait lets the layout rebuild before positions are read.
            yield return null;
            // Centers on the sibling just before obj, with the index clamped at 0. For example,
            // obj at sibling index 4 centers on 3, and obj at 0 centers on 0.
            rect.HorizontalCenterOnObjectAtIndex(Math.Max(obj.GetSiblingIndex() - 1, 0), justification);
            yield break;
        }

        public static void ChangeIcon(ActorTrait typeTrait, CatRarity curRarity, Image icon)
        {
            // The sprite name is "Icon_Common" plus a type suffix, so Type_Support loads
            // "Icon_Common_Support" from catlas03. The rarity only tints the icon through its
            // rarityColor.
            string spriteName = "Icon_Common";

            icon.gameObject.SetActive(true);
            icon.color = CharacterManager.Get.GetCatRarityData(curRarity).rarityColor;
            switch (typeTrait)
            {
                case ActorTrait.Type_Assault:
                    spriteName += "_Assault";
                    break;
                case ActorTrait.Type_Support:
                    spriteName += "_Support";
                    break;
                case ActorTrait.Type_Economy:
                    spriteName += "_Economy";
                    break;
                // None keeps the base name. Any other trait logs an error and also falls back to
                // the base name.
                case ActorTrait.None:
                    break;
                default:
                    Debug.LogError("Unexpected trait " + typeTrait);
                    break;
            }

            Sprite iconSprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", spriteName);
            if (iconSprite != null)
            {
                icon.sprite = iconSprite;
                icon.gameObject.SetActive(true);
            }
            else
            {
                // The icon is hidden when the atlas has no sprite with that name.
                icon.gameObject.SetActive(false);
            }
        }

        private void MergeRefresh()
        {
            // Releases every entry, reruns the stored sort and relinks. Entries that the sort's
            // coroutines build later are relinked when those coroutines finish.
            ReleaseCatsToPool();
            LastSort();
            RebindCatabase();
        }

        private void FavoriteRefresh(EventParamsInfo epi)
        {
            ActorID actor = epi.GetParameter<ActorID>(0);
            // The first event parameter is the ActorID. Only the Normal sort reacts to it.
            if (LastViewedSorting == (int)ListSortType.Normal)
            {
                // The actor is no longer a favourite: the first entry showing it is returned to
                // the pool. The first section's header is hidden once its container has no
                // children left.
                if (!PlayerInfo.Get.favoriteCats.Contains(actor))
                {
                    for (int i = 0; i < catabaseEntries.Count; i++)
                    {
                        if (catabaseEntries[i].CatEntry.Instance.data.actorID == actor)
                        {
                            ReleaseCatabaseEntryToPool(catabaseEntries[i]);
                            catabaseEntries.RemoveAt(i);
                            if (sortEntries[0].container.transform.childCount == 0)
                            {
                                sortEntries[0].gameObject.SetActive(false);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // The actor became a favourite: its best-starred owned copy is appended to the
                    // end of the first section, without resorting that section.
                    List<CatInstance> entries = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(actor));
                    List<ICatEntry> _entries = new List<ICatEntry>();
                    int index = 0;
                    int stars = 0;
                    sortEntries[0].gameObject.SetActive(true);
                    for (int j = 0; j < entries.Count; j++)
                    {
                        // For example, copies with stars [0,2,1] pick index 1. The copy at index 0
                        // is taken while stars is still 0, then replaced by the 2-star copy, and
                        // the 1-star copy is not higher.
                        if (stars == 0 || entries[j].NumberOfBoostedStars > stars)
                        {
                            stars = entries[j].NumberOfBoostedStars;
                            index = j;
                        }
                    }
                    // Expects at least one owned copy of the actor.
                    _entries.Add(entries[index]);

                    StartCoroutine(AddEntriesToContainer(sortEntries[0].container, _entries));
                    RebindCatabase();
                }
            }
        }

        private void RefreshEntry(EventParamsInfo epi)
        {

            ActorID actorID = epi.GetParameter<ActorID>(0);

            List<CatInstance> entries = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(actorID));
            
            for (int i = 0; i < catabaseEntries.Count; i++)
            {
                // Ticker entries are skipped. Only the first non-ticker entry showing the actor is
                // updated, after which the method returns.
                bool isTickerSave = catabaseEntries[i].Instance.tickerSave != null;
                if (!isTickerSave && catabaseEntries[i].Instance.data.actorID == actorID)
                {
                    ICatEntry newEntry = null;
                    for (int j = 0; j < entries.Count; j++)
                    {
                        // By operator precedence, the first copy is taken, and it is replaced by a
                        // copy with more stars only while the current pick has no tickerSave. For
                        // example, copies with 1, 3 and 2 stars and no ticker end on the 3-star
                        // copy.
                        if (newEntry == null || (entries[j].Instance.NumberOfBoostedStars > newEntry.Instance.NumberOfBoostedStars) && newEntry.Instance.tickerSave == null)
                        {
                            newEntry = entries[j];
                        }
                    }

                    if (newEntry != null)
                    {
                        catabaseEntries[i].CatEntry = newEntry;
                        if(catabaseEntries[i].mergeNotifier != null){
                            catabaseEntries[i].mergeNotifier.SetActive(IsCatFuseable(newEntry.Instance.data));
                        }
                        for (int k = 0; k < catabaseEntries[i].starImages.Count; k++)
                        {
                            // Shows exactly the first NumberOfBoostedStars star images.
                            catabaseEntries[i].starImages[k].gameObject.SetActive(k < newEntry.Instance.NumberOfBoostedStars);
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Uses inventory counts for levels 1 to 4. Two or more copies add a recipe, and four or
        /// more add a second one, but only whether any recipe exists is returned. For example, two
        /// 2-star copies give true, while one copy at each level gives false.
        /// </summary>
        public static bool IsCatFuseable(CatData catData)
        {
            int recipes = 0;

            for (int starLevel = 1; starLevel <= 4; ++starLevel)
            {
                if (CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(catData.actorID), new CatStarRestriction(starLevel)) >= 2)
                {
                    ++recipes;
                    if (CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(catData.actorID), new CatStarRestriction(starLevel)) >= 4)
                    {
                        ++recipes;
                    }
                }
            }

            return recipes > 0;
        }

        /// <summary>
        /// When false, sets a rarity-specific box sprite from catlas03, using the common box for
        /// any unlisted rarity. When true, sets the single card_border_common sprite tinted with
        /// the rarity's colour.
        /// </summary>
        public static void ChangeBorder(CatRarity rarity, Image source, bool catCardBorders = false)
        {
            if (!catCardBorders)
            {
                switch (rarity)
                {
                    case CatRarity.Common:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "common_box");
                        break;
                    case CatRarity.Uncommon:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "uncommon_box");
                        break;
                    case CatRarity.Rare:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "rare_box");
                        break;
                    case CatRarity.Epic:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "epic_box");
                        break;
                    case CatRarity.Legendary:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "legendary_box");
                        break;
                    default:
                        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "common_box");
                        break;
                }
            }
            if (catCardBorders)
            {
                source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "card_border_common");
                source.color = CharacterManager.Get.GetCatRarityData(rarity).rarityColor;
            }
        }

        /// <summary>
        /// Shows the loading objects, waits one second, then sets curAmount to 1 so that
        /// FinishLoading acts whatever builds are still pending.
        /// </summary>
        IEnumerator NoCatsDelay(){
            OnLoading();
            yield return new WaitForSeconds(1f);
            curAmount = 1;
            FinishLoading();
            yield break;
        }

        /// <summary>
        /// Number of pending builds. AddEntriesToContainer increments it at its start and
        /// decrements it in its finally, clamping at 0; FinishLoading acts only when it is 1.
        /// </summary>
        int curAmount = 0;

        /// <summary>
        /// Fills one section container. Passing saturate false greys every entry. With
        /// starExclusive false, one entry is made per owned star level of each actor instead.
        /// </summary>
        IEnumerator AddEntriesToContainer(GameObject container, List<ICatEntry> entryList, bool saturate = true, int starLevel = 0, bool starExclusive = true)
        {
            // Counted before anything else, so a FinishLoading called in the meantime waits for
            // this build.
            ++curAmount;
            // The finally block lowers the counter when the iterator completes.
            try
            {
                int matchCount = 0;
                int totalCount = 0;
                OnLoading();

                loadTime = 0f;

                // Waits while another coroutine is building, then yields two end-of-frame waits
                // before starting.
                while(isAddingCats){
                    yield return null;
                }

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                loadTime = 0f;

                isAddingCats = true;

                List<ActorID> usedActorIDs = new List<ActorID>();
                List<ICatEntry> _entries = new List<ICatEntry>();
				CatActorIDRestriction idRestrict = new CatActorIDRestriction(ActorID.Null);
				CatStarRestriction starRestrict = new CatStarRestriction(0);

                // One entry per actor. Ticker instances are always listed, even when their actor
                // is already shown. For example, two owned copies of one actor show only the
                // first, which is the higher-DPS copy in a sorted list.
                for (int i = 0; i < entryList.Count; i++)
                {
                    CatInstance tempInstance = entryList[i].Instance;

                    //if we're in unique only mode test if the cat data has already been added to the entry list
                    if (!usedActorIDs.Contains(tempInstance.data.actorID) || tempInstance.tickerSave != null)
                    {
                        List<CatInstance> entries = new List<CatInstance>();
                        ICatEntry entry = null;
                        // With starExclusive set, the instance itself becomes the entry.
                        if (starExclusive)
                        {
                            if (tempInstance.NumberOfBoostedStars > 0 && tempInstance.tickerSave == null)
                            {
                                entries.Add(tempInstance);

                                //iterate through the number of instances we found to combine
                                for (int j = 0; j < entries.Count; j++)
                                {
                                    if (entry == null || entries[j].Instance.NumberOfBoostedStars > entry.Instance.NumberOfBoostedStars)
                                    {
                                        entry = entries[j];
                                    }
                                }
                            }
                            else
                            {
                                entry = tempInstance;
                            }
                            if (entry != null)
                            {
                                _entries.Add(entry);
                                if (!usedActorIDs.Contains(entry.Instance.data.actorID))
                                {
                                    usedActorIDs.Add(entry.Instance.data.actorID);
                                }
                            }
                        }
                        else
                        {
							// Without starExclusive, the first inventory copy of this actor at
							// each star level from 1 to 5 is added, giving up to five entries per
							// actor. The two restriction objects are re-pointed on each step
							// rather than created again.
							idRestrict.SetActorID(tempInstance.data.actorID);
							for (int starIndex = 1; starIndex <= 5; ++starIndex)
							{
								starRestrict.SetStar(starIndex);
								entries = CatInventoryManager.Get.GetItemsOfType<CatInstance>(idRestrict, starRestrict);
								if (entries.Count > 0)
								{
									entry = entries[0];
									_entries.Add(entry);
									usedActorIDs.Add(entry.Instance.data.actorID);
								}
							}
                        }
                    }
                }

                Transform objectToShowcase = null;

                // Found lazily on first use; the UIPopulator is needed below for the cat UI
                // proxies.
                if (pop == null)
                {
                    pop = FindObjectOfType<UIPopulator>();
                }

                // An alias, so adding to entriesList adds to catabaseEntries.
                List<CatabaseEntry> entriesList = catabaseEntries;

                isDoneLoading = false;

                for (int i = 0; i < _entries.Count; i++)
                {
                    if (container)
                    {
                        ICatEntry entry = _entries[i];

                        CatInstance currentCatInstance = entry.Instance;
                        List<ICatUI> catUIProxies = pop.GetCatUIProxies();
                        ICatUI theCatUI = null;
                        // catUI is set to the proxy whose ticker holds this exact instance, and
                        // stays null for cats that are not on a ticker.
                        for (int catUIProxyIdx = 0, proxyCount = catUIProxies.Count; catUIProxyIdx < proxyCount; ++catUIProxyIdx)
                        {
                            if (catUIProxies[catUIProxyIdx].ButtonHandler.GetTicker().Cat == currentCatInstance)
                            {
                                theCatUI = catUIProxies[catUIProxyIdx];
                                break;
                            }
                        }

                        CatData cachedData = entry.Instance.data;
                        // Requests a pooled entry that already shows this portrait, rarity and
                        // type.
                        CatabaseEntry cEntry = GetCatabaseEntryFromPool(container.transform, cachedData.catPortraitAtlas, cachedData.portraitSpriteID, entry.Instance.data.defaultRarity, entry.Instance.data.FindTypeTrait(), ref matchCount, ref totalCount);
                        entriesList.Add(cEntry);
                        cEntry.catabase = this;
                        cEntry.CatEntry = entry;
                        // proxyIndex is the entry's position within this build.
                        cEntry.proxyIndex = i;

                        cEntry.catUI = theCatUI;

                        TickerSave tickerSaveReferenceCheck = _entries[i].Instance.tickerSave;
                        // Checks by reference that the instance's ticker save is still in
                        // PlayerInfo.tickerSaves; a missing one is only logged.
                        if (tickerSaveReferenceCheck != null)
                        {
                            int tickerIndex = -1;
                            for (int catIdx = 0; catIdx < PlayerInfo.Get.tickerSaves.Count; ++catIdx)
                            {
                                if (System.Object.ReferenceEquals(PlayerInfo.Get.tickerSaves[catIdx], tickerSaveReferenceCheck))
                                {
                                    tickerIndex = catIdx;
                                    break;
                                }
                            }
                            if (tickerIndex < 0)
                            {
                                Debug.LogErrorFormat("catInstance {0} has a reference to a dead tickerSave", _entries[i].Instance.Name);
                            }
                        }

                        // The selection survives a rebuild when an entry shows the same
                        // CatInstance by reference, and currentEntry is repointed to the new
                        // object.
                        bool isCurrentEntry = (null != currentEntry) && System.Object.ReferenceEquals(currentEntry.Instance, cEntry.CatEntry.Instance);
                        if(isCurrentEntry){
                            currentEntry = cEntry;
                        }

						// The last argument drives SelectedFrameActive. It is on for the first
						// entry built while nothing is selected, and for the entry showing the
						// current cat.
						bool saturateEntry = (!this.anyCatSelected || isCurrentEntry);
						SetCatabaseEntryUI(cEntry, cachedData.catPortraitAtlas, cachedData.portraitSpriteID, entry.Instance.data.defaultRarity, entry.Instance.NumberOfBoostedStars, saturate, tickerSaveReferenceCheck, starExclusive, saturateEntry);

                        // Only the first entry built after ClearCatabase opens the card.
                        if (!anyCatSelected)
                        {
                            anyCatSelected = true;
                            cEntry.OpenCard();
                        }

                        KoDialogueData dialogue = CatDialogueManager.Get.GetActiveDialogueData();
                        bool isFuseable = IsCatFuseable(cEntry.Instance.data);

                        // While a dialogue of the "Merge" family is active, the first fuseable
                        // Common cat becomes the entry the scroll rect is centered on.
                        if (null == objectToShowcase && isFuseable && dialogue != null && dialogue.family == "Merge" && cachedData.defaultRarity == CatRarity.Common)
                        {
                            objectToShowcase = cEntry.transform;
                        }
                    }

                    loadTime += Time.deltaTime;
                }
                // The flag is released before the waits below, so the next coroutine can build.
                isAddingCats = false;

                if (catabaseScrollRect && objectToShowcase)
                {
                    StartCoroutine(CenterScrollRectToObject(catabaseScrollRect, objectToShowcase, ScrollRectJustification.LEFT));
                }
                const float catabaseSwitchSortDelay = 1.5f;
                // Waits 1.5 seconds before finishing loading and relinking the entries.
                yield return new WaitForSeconds(catabaseSwitchSortDelay);

				FinishLoading();
				RebindCatabase();
            }
            finally
            {
                --curAmount;
                if (curAmount < 0)
                {
                    curAmount = 0;
                }
            }
        }

        /// <summary>
        /// Brings a pooled or new entry up to date for one cat, using uiState to skip sprite
        /// loading when the wanted sprites are already set.
        /// </summary>
        static void SetCatabaseEntryUI(CatabaseEntry catabaseEntry, 
            string catPortraitAtlas, 
            string portraitSpriteID, 
            CatRarity defaultRarity, 
            int stars, 
            bool saturate, 
            TickerSave instanceTickerSave, 
            bool starExclusive,
            bool catSelected)
        {
            // uiState is created lazily and records which sprites are loaded, so a pooled entry
            // with matching values skips reloading them.
            if (catabaseEntry.uiState == null)
            {
                catabaseEntry.uiState = new CatabaseEntryUIState();
            }
            if ((catabaseEntry.uiState.catPortraitAtlas != catPortraitAtlas) || (catabaseEntry.uiState.portraitSpriteID != portraitSpriteID))
            {
                catabaseEntry.uiState.catPortraitAtlas = catPortraitAtlas;
                catabaseEntry.uiState.portraitSpriteID = portraitSpriteID;
                // Entry portraits use the sprite ID plus "s"; the promote view loads the ID
                // without the suffix.
                Sprite icon = KoAssetLoader.LoadSpriteFromAtlas(catPortraitAtlas, portraitSpriteID + "s");
                catabaseEntry.icon.sprite = icon;
            }

            ActorTrait findTypeTrait = catabaseEntry.CatEntry.Instance.data.FindTypeTrait();
            // Borders and the type icon are redone only when the rarity or the type trait changed.
            if ((catabaseEntry.uiState.defaultRarity != defaultRarity) || (catabaseEntry.uiState.typeTrait != findTypeTrait))
            {
                catabaseEntry.uiState.typeTrait = findTypeTrait;
                catabaseEntry.uiState.defaultRarity = defaultRarity;
                ChangeBorder(defaultRarity, catabaseEntry.iconBorder);
                ChangeBorder(defaultRarity, catabaseEntry.border, true);
                ChangeIcon(findTypeTrait, catabaseEntry.CatEntry.Instance.data.defaultRarity, catabaseEntry.catRarityIcon);
                ChangeBorder(catabaseEntry.CatEntry.Instance.data.defaultRarity, catabaseEntry.iconBorder);
                ChangeBorder(defaultRarity, catabaseEntry.border, true);
            }

            // Star image i is shown when i < stars, so a 3-star cat shows the first three images.
            for (int i = 0; i < catabaseEntry.starImages.Count; i++)
            {
                bool isActive = i < stars;
                catabaseEntry.starImages[i].gameObject.SetActive(isActive);
            }

            // When saturate is false, the icon and both borders are desaturated.
            catabaseEntry.isSaturated = saturate;
            
            catabaseEntry.icon.SaturateSprite(saturate);
            catabaseEntry.iconBorder.SaturateSprite(saturate);
            catabaseEntry.border.SaturateSprite(saturate);
            
            catabaseEntry.isSaturated = saturate;

            // isBattle marks cats that hold a ticker save.
            catabaseEntry.isBattle = (null != instanceTickerSave);

            // IsCatUI mirrors starExclusive.
            catabaseEntry.IsCatUI = starExclusive;

            // The merge notifier follows the inventory counts checked by IsCatFuseable.
            bool isFuseable = IsCatFuseable(catabaseEntry.Instance.data);
            if (catabaseEntry.mergeNotifier != null)
            {
                catabaseEntry.mergeNotifier.SetActive(isFuseable);
            }

            // Lights or clears the selected frame as the caller decided.
            catabaseEntry.SelectedFrameActive = catSelected;
        }

        /// <summary>
        /// Pools every shown entry and empties the list. The section headers are left in place.
        /// </summary>
        public void ReleaseCatsToPool()
        {
            for (int i = 0; i < catabaseEntries.Count; i++)
            {
                ReleaseCatabaseEntryToPool(catabaseEntries[i]);                
            }
            catabaseEntries.Clear();
        }

        /// <summary>
        /// Entries go back to the shared pool before the base class tears the popup down.
        /// </summary>
        public override void OnTerminate()
        {
            ReleaseCatsToPool();
            base.OnTerminate();
        }

        /// <summary>
        /// Scrolls the first ScrollRect found under this panel back to extent 0.
        /// </summary>
        public IEnumerator SetScrollToTop()
        {
            yield return new WaitForEndOfFrame();

            // Searches the children, including inactive ones, on each call instead of using the
            // serialized field.
            ScrollRect catabaseScrollRect = this.transform.GetComponentInChildren<ScrollRect>(true);
            catabaseScrollRect.SetScrollViewExtent(0f);
            yield return null;
        }


        /// <summary>
        /// Equips a copy of the cat, wrapped in NewCatData, through the first slot proxy that is
        /// owned, or through any non-null slot when useUnownedSlots is set; isFree is passed
        /// through to UseCat.
        /// </summary>
        public static bool EquipCatToFirstSlot(CatInstance catInstance, bool useUnownedSlots, bool isFree = false)
        {
            bool catEquipped = false;
            UIPopulator popul = UnityEngine.Object.FindObjectOfType<UIPopulator>();
            if (popul && null != catInstance)
            {
                List<ICatSlotUI> checkList = popul.GetCatSlotUIProxies();
                foreach (ICatSlotUI slot in checkList)
                {

                    if (null != slot && (slot.Owned || useUnownedSlots))
                    {
                        slot.ButtonHandler.UseCat(new NewCatData(catInstance), isFree);
                        catEquipped = true;
                        break;
                    }
                }
            }

            // False when there is no UIPopulator, when the cat is null, or when no slot qualifies.
            return catEquipped;
        }

        /// <summary>
        /// Links the entries into a circular list. For example, with A, B and C: A.Previous is C,
        /// A.Next is B, B sits between A and C, and C.Next is A. A single entry gets null links,
        /// and an empty list is left alone.
        /// </summary>
        void RebindCatabase()
        {
            if (catabaseEntries.Count == 1)
            {                
                catabaseEntries[0].Previous = null;
                catabaseEntries[0].Next = null;
            }
            else if (catabaseEntries.Count > 1)
            {
                catabaseEntries[0].Previous = catabaseEntries[catabaseEntries.Count - 1];
                catabaseEntries[0].Next = catabaseEntries[1];

                catabaseEntries[catabaseEntries.Count - 1].Previous = catabaseEntries[catabaseEntries.Count - 2];
                catabaseEntries[catabaseEntries.Count - 1].Next = catabaseEntries[0];

                for (int i = 1, ccount = catabaseEntries.Count - 1; i < ccount; ++i)
                {
                    CatabaseEntry curEntry = catabaseEntries[i];
                    curEntry.Previous = catabaseEntries[i - 1];
                    curEntry.Next = catabaseEntries[i + 1];
                }
            }
        }

        /// <summary>
        /// Resets the selection and loading flags, pools every entry and destroys the section
        /// headers. sortList is not cleared here; each sort method clears it itself.
        /// </summary>
        void ClearCatabase()
        {
            anyCatSelected = false;
            isDoneLoading = false;
            if (catabaseEntries.Count != 0)
            {
                for (int ceIdx = 0; ceIdx < catabaseEntries.Count; ++ceIdx)
                {
                    ReleaseCatabaseEntryToPool(catabaseEntries[ceIdx]);
                }
                catabaseEntries.Clear();
            }
            while (sortEntries.Count != 0)
            {
	            GameObject sortEntry = sortEntries[sortEntries.Count - 1].gameObject;
	            Destroy(sortEntry);
	            sortEntries.RemoveAt(sortEntries.Count - 1);
            }
            sortEntries.Clear();
        }

        /// <summary>
        /// Rebuilds the list with the stored sort mode.
        /// </summary>
        void RebuildCatabase()
        {
            LastSort();
        }

        /// <summary>
        /// Switches between the list and the promote view. isPlayerInMerge mirrors toPromote, and
        /// the merge button reads "back" while the promote view is shown.
        /// </summary>
        public void SwitchPanels(bool toPromote)
        {
            promoteRoot.SetActive(toPromote);
            catabaseRoot.SetActive(!toPromote);
            MainGameBehaviour.Get.mMainGame.isPlayerInMerge = toPromote;
            mergeButtonText.text = KoLocalizationManager.Get.Translate(toPromote ? "back_text" : "ui_sort_merge");
            if (catCard)
            {
                catCard.InPromote = toPromote;
            }

            // Entering the promote view needs catCard, because RebuildPromote and CreateCat both
            // read its cat.
            if (toPromote)
            {
                RebuildPromote();
                CreateCat();

            }
            else
            {
                // Leaving rebuilds the list with the last sort and refreshes the card.
                RebuildCatabase();
                if (catCard) catCard.RebuildCard();
            }
        }

        /// <summary>
        /// Requires catCard.
        /// </summary>
        public void RebuildPromote(bool incrementStars = false)
        {
            int totalCats = 0;
            // With incrementStars, StarTab steps up by one unless it is already 5.
            if (incrementStars
                && catCard.StarTab != 5)
            {
                catCard.ChangeStars(catCard.StarTab + 1);
            }
            List<int> mergeList = null;
            Dictionary<string, double> replacements = new Dictionary<string, double>();
            // One slot per star icon. mergeList has five elements and starCount runs in parallel,
            // so stars holds at most five slots.
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].SetActive(i < catCard.StarTab);
                totalCats = PlayerInfo.Get.GetCatCount(catCard.Cat.data.actorID, false, true, i + 1);

                if (!CanMergeToLevel(catCard.Cat.data, catCard.StarTab))
                {
                    starCount[i].text = totalCats.ToString();
                }
                else
                {
                    if (mergeList == null)
                    {
                        // Computed once, then the target tier's slot is set to 1 for the cat being
                        // made. For example, counts [3,1,0,0,0] with StarTab 3 give [2,1,0,0,0]
                        // from CalcMerge, which becomes [2,1,1,0,0]. Tier 1 then shows
                        // merge_decrease with 3 and 2, tier 3 shows merge_increase with 1, and
                        // tiers 4 and 5 show plain counts.
                        mergeList = CalcMerge();
                        mergeList[catCard.StarTab - 1] = 1; // required 1 star
                    }

                    if (mergeList == null)
                    {
                        KoLogger.LogError("Failed to calculate the amount cats needed for merge");
                    }

                    replacements["currentValue"] = totalCats;
                    replacements["modifyingValue"] = mergeList[i];
                    if (mergeList[i] > 0)
                    {
                        // The target tier uses merge_increase and the other tiers use
                        // merge_decrease, with currentValue and modifyingValue filled in.
                        starCount[i].text = KoLocalizationManager.Get.Translate(((i + 1) == catCard.StarTab) ? "merge_increase" : "merge_decrease", null, replacements);
                    }
                    else
                    {
                        starCount[i].text = totalCats.ToString();
                    }
                }
            }

            totalCats = PlayerInfo.Get.GetCatCount(catCard.Cat.data.actorID, false, true, catCard.StarTab);
            bool canMerge = CanMergeToLevel(catCard.Cat.data, catCard.StarTab);

            // Every face gets the same full portrait, without the "s" suffix used by the entries.
            for (int i = 0; i < catFaces.Length; i++)
            {
                Sprite curSprite = KoAssetLoader.LoadSpriteFromAtlas(catCard.Cat.data.catPortraitAtlas, catCard.Cat.data.portraitSpriteID);
                catFaces[i].sprite = curSprite;
                ChangeBorder(catCard.Cat.data.defaultRarity, catBgs[i]);
                ChangeBorder(catCard.Cat.data.defaultRarity, catBorders[i], true);

                ChangeIcon(catCard.Cat.data.FindTypeTrait(), catCard.Cat.data.defaultRarity, typeIcons[i]);

                // The first face is always in colour; the others are in colour only when the merge
                // is possible.
                catFaces[i].SaturateSprite(canMerge || i == 0);
                catBgs[i].SaturateSprite(canMerge || i == 0);
                catBorders[i].SaturateSprite(canMerge || i == 0);
                typeIcons[i].SaturateSprite(canMerge || i == 0);
            }
            // The model anchor shows when the merge is possible or the tab is 1 star; otherwise
            // the summon prompt shows.
            catAnchor.SetActive(canMerge || catCard.StarTab == 1);
            toSummon.SetActive(!canMerge && catCard.StarTab != 1);

            string friendlyNum = string.Empty;
            string text = string.Empty;
            // The shard balance is split by CreateFriendlyNumString into an amount and a scale for
            // the localized text.
            MathTools.CreateFriendlyNumString(PlayerInfo.Get.EnhanceCurrency, out text, out friendlyNum);
            shardWallet.text = CatLocalizationManager.Get.Translate("shards_currency", new Dictionary<string, string>
            {
                { "amount", text },
                { "scale", friendlyNum }
            });

            // In merge mode, when the card's cat cannot merge at any level, the first entry's card
            // is opened instead.
            if (MainGameBehaviour.Get.mMainGame.isPlayerInMerge
                && !CanMergeAnyStar(catCard.Cat.data)
                && 0 < catabaseEntries.Count)
            {
                catabaseEntries[0].OpenCard();
            }
        }

        /// <summary>
        /// Opens the promote popup with the cat, the star tab, this panel and the cost flag.
        /// HideCatWhilePopup keeps the card's cat hidden until the popup's handle dies.
        /// </summary>
        public void Promote(bool cost)
        {
            StartCoroutine(HideCatWhilePopup(GlobalUI.Get.FullscreenUI.Spawn("ui_popup_promote", catCard.Cat.data, catCard.StarTab, this, cost)));
        }

        /// <summary>
        /// Spawns the promote model; DestroyCat runs first, so at most one model exists.
        /// </summary>
        void CreateCat()
		{
			DestroyCat();
            // The prefab is looked up by the actorID name and spawned at the anchor's world
            // position.
            gObject = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catCard.Cat.data.actorID.ToString()), catAnchor.transform.position, Quaternion.identity) as GameObject;
            // The two-argument Vector3 sets z to 0.
            gObject.transform.localScale = new Vector3(catCard.Cat.data.catCardScale, catCard.Cat.data.catCardScale);
            gObject.transform.SetParent(catAnchor.transform, true);
            // Moves the model to the "Popups" layer and loops its Idle animation at once, both
            // under tweakID_Card.
            GOTweaker tweaker = GOTweaker.ChangeLayerInSeconds(gObject, 0.0f, "Popups", 1, tweakID_Card);
			tweaker.TriggerAnimInSeconds(0.0f, "Idle", true, null, null, 0.0f, false, tweakID_Card);
        }

        /// <summary>
        /// Removes the promote model if there is one.
        /// </summary>
        void DestroyCat()
		{
            if (!gObject)
			{
				return;
			}


            GOTweaker.ForgetAbout(gObject, false);
            Destroy(gObject);
            gObject = null;
			// Unused assets are unloaded after the model is gone, once GOTweaker has dropped it.
			Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Hides the card's cat while the popup is alive, checking at each end of frame, then shows
        /// it again.
        /// </summary>
        protected IEnumerator HideCatWhilePopup(Quavarel.UI.UIHandle handle)
		{
			catCard.CatState(false);
			while (handle.isAlive)
			{
				yield return new WaitForEndOfFrame();
			}
			catCard.CatState(true);

            yield break;
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile.
        /// </summary>
        [System.Obsolete("Deprecated", true)]
        public void Retire()
        {
        }

		/// <summary>
		/// Forces navigation to tab index 3.
		/// </summary>
		public void GoToSummon()
		{
			NavigationMenuManager.Get.ForceChangeTabs(3);
		}

        /// <summary>
        /// Removes the promote model before the base class's own OnDestroy.
        /// </summary>
        protected override void OnDestroy()
        {
            DestroyCat();
            base.OnDestroy();
        }

        /// <summary>
        /// Counts the card cat's copies at each star level from 1 to 5 and plans a merge up to
        /// catCard.StarTab.
        /// </summary>
        public List<int> CalcMerge()
        {
            List<int> starList = new List<int>() { 0, 0, 0, 0, 0 };
            for (int i = 1; i <= 5; i++)
            {
                starList[i - 1] = PlayerInfo.Get.GetCatCount(catCard.Cat.data.actorID, false, true, i);
            }

            List<int> mergeList = CalcMerge(starList, catCard.StarTab);

            return mergeList;
        }

        /// <summary>
        /// mergeList[k] is how many (k+1)-star copies are consumed. The plan works in 1-star units,
        /// where a (k+1)-star copy is worth 2^k. catCount is mutated. If no exact plan is found the
        /// result is all zeros, and a starsNeeded outside 2 to 5 is logged and also gives zeros.
        /// </summary>
        public static List<int> CalcMerge(List<int> catCount, int starsNeeded)
        {
            List<int> mergeList = new List<int>() { 0, 0, 0, 0, 0 };

            if (starsNeeded > 1 && starsNeeded <= 5)
            {
                // A target of s stars is worth 2^(s-1) units; for example, 3 stars need 4 units.
                int remainingStarsNeeded = (1 << (starsNeeded - 1));
                // Greedy from the lowest tier up; only the first four tiers are looked at.
                for (int idx = 0; (idx < 4 && remainingStarsNeeded > 0); ++idx)
                {
                    // divisor is the remaining need divided by 2^idx, rounded up. For example, 6
                    // remaining at idx 2 gives 1, rounded up to 2.
                    int divisor = (remainingStarsNeeded >> idx);
                    if (remainingStarsNeeded > (divisor << idx)) { ++divisor; }
                    int mergingWithinOperation = Math.Min(catCount[idx], divisor);
                    // 1-star copies are only taken in even numbers.
                    if (idx == 0) { mergingWithinOperation &= ~1; }

                    mergeList[idx] += mergingWithinOperation;
                    remainingStarsNeeded -= (mergingWithinOperation << idx);
                    catCount[idx] -= mergingWithinOperation;

                    // On overshoot, lower-tier copies are handed back. For example, with 4 stars
                    // needed and counts [2,0,3]: idx 0 takes 2 (6 left), idx 1 takes none, idx 2
                    // takes 2 (-2 left), and two 1-star copies are returned, giving [0,0,2,0,0].
                    if (remainingStarsNeeded < 0)
                    {
                        for (int idx2 = idx - 1; idx2 >= 0; --idx2)
                        {
                            int diff = -remainingStarsNeeded;
                            int need = (diff >> idx2);

                            if (mergeList[idx2] >= need)
                            {
                                mergeList[idx2] -= need;
                                catCount[idx2] += need;
                                remainingStarsNeeded += need << idx2;
                            }
                        }
                    }
                }

                //remainingStarsNeeded can not equal 0 if there are enough cats to make a merge at this star level
                if (remainingStarsNeeded != 0)
                {
                    // An inexact plan is cleared entirely.
                    for (int mergeIndex = 0; mergeIndex < mergeList.Count; ++mergeIndex)
                    {
                        mergeList[mergeIndex] = 0;
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogError("unexpected star value " + starsNeeded);
            }

            return mergeList;
        }

        /// <summary>
        /// Builds a cat at the card's star tab from lower-star copies and removes those copies from
        /// the inventory.
        /// </summary>
        public void MergeClicked()
        {
            if (!CanMergeToLevel(catCard.Cat.data, catCard.StarTab))
            {
                return;
            }
            CatInstance newCat = new CatInstance(catCard.Cat.data);
            // The plan is computed before the new cat is added, so the new cat is not counted in
            // it.
            List<int> mergeList = CalcMerge();

            newCat.NumberOfBoostedStars = catCard.StarTab;

            CatInventoryManager.Get.AddItem(newCat);
            // For each level from 1 up to min(StarTab, 4), removes the first mergeList[k] copies
            // at that level, in inventory order.
            for (int starIndex = 1; starIndex <= catCard.StarTab && starIndex < 5; ++starIndex)
            {
                List<CatInstance> catInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(catCard.Cat.data.actorID), new CatStarRestriction(starIndex));
                for (int rmvLoop = 0; rmvLoop < mergeList[starIndex - 1]; ++rmvLoop)
                {
                    CatInventoryManager.Get.RemoveItem(catInstances[rmvLoop]);
                }
            }
            // Records the merge in the stats and announces the new cat through "CatsFused".
            KoEvents.DispatchEvent("INCREMENT_STAT", new object[] { "CATS_MERGED", 1d });
            KoEvents.DispatchEvent("CatsFused", new object[] { newCat, 0.0 });

            StartCoroutine(WaitForClose(newCat));
        }

        /// <summary>
        /// Plays the fusion animation popup, waits for it to close, rebuilds the list and the card,
        /// then announces the new cat half a second later.
        /// </summary>
        System.Collections.IEnumerator WaitForClose(CatInstance newInstance)
        {
            UIHandle handle = GlobalUI.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", (object)newInstance);
            while (handle.isAlive)
            {
                yield return new WaitForEndOfFrame();
            }
            // Makes the next OpenCard, such as the automatic one during the rebuild, keep the new
            // cat on the card.
            rebuildCard = false;
            RebuildCatabase();
            if (catCard)
            {
                catCard.RebuildCard(newInstance, null);
            }
            yield return new WaitForSeconds(0.5f);
            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_new_cat_in_inventory", newInstance);
            yield break;
        }

        /// <summary>
        /// Opens the merge popup for the card's current star tab.
        /// </summary>
        public void OpenMergePopup()
		{
			GlobalUI.Get.FullscreenUI.Spawn("ui_merge", this, catCard.StarTab);
        }

        /// <summary>
        /// True when copies below the target level can be combined into at least one cat at that
        /// level.
        /// </summary>
        public static  bool CanMergeToLevel(CatData data, int level)
		{
			// Level 0 is never mergeable.
			if (level == 0)
			{
				return false;
			}

			bool merge = false;
			int[] allCatCounts = new int[5];
			// Carries pairs upward, so that two copies at level i count as one at i+1. For
			// example, 1-star 4, 2-star 0 and 3-star 1 give [4,2,2] for level 3.
			for (int i = 1; i <= level; i++)
			{
				allCatCounts[i - 1] += PlayerInfo.Get.GetCatCount(data.actorID, false, true, i);
				if (i < 5)
				{
					allCatCounts[i] += allCatCounts[i - 1] / 2;
				}
			}
			// Copies already owned at the target level are subtracted, leaving only what can be
			// built; the example leaves 2 - 1 = 1, so the result is true.
			allCatCounts[level - 1] -= PlayerInfo.Get.GetCatCount(data.actorID, false, true, level);
			// Level 1 has no lower tier and is never mergeable.
			if (allCatCounts[level - 1] > 0 && level != 1)//Because of the way this is written the first check is false
			{
				merge = true;
			}
			return merge;
		}

		/// <summary>
		/// Uses PlayerInfo counts: true at the first level from 1 to 4 that holds at least two
		/// copies. Level 5 is not checked.
		/// </summary>
		public static bool CanMergeAnyStar(CatData data)
		{
			for(int i = 1; i < 5; i++){
				if(PlayerInfo.Get.GetCatCount(data.actorID, false, true, i) >= 2){
					return true;
				}
			}
			return false;
		}
    }
}

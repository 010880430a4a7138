/*
 * Lists the player's cats in sections, filled according to the chosen sort mode, and lets one cat
 * be picked through a callback. SortEquipScreen records the mode, marks its sort button, and
 * clears the shared entries list and haveCats flag. It then has ForEachPooledObject prepare a
 * fixed number of pooled CatabaseContainer sections, each filled by the mode's initializer. Each
 * initializer gathers cats, orders them through StartSorting, sets haveCats when it found any, and
 * passes them to AddEntriesToContainer, which drops repeated actor IDs and fills pooled
 * EquipCatEntry rows. The rows are appended to entries in display order, and the previous, next
 * and index lookups walk that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	/// <summary>
	/// -- DEPRECATED --
	/// Allows players to view and equip cats using the 'EquipCatEntry' prefab
	/// </summary>
	public class PanelEquipCat : UIPanelBase
	{
		#region Editor Member Variables
		[SerializeField]
		protected Transform content;
		/// <summary>
		/// Prefab for one section (a CatabaseContainer); entryPrefab below is the per-cat row (an
		/// EquipCatEntry).
		/// </summary>
		[SerializeField]
		protected GameObject prefab;
		[SerializeField]
		protected GameObject entryPrefab;

		[Header("No Cats Items")]
		[SerializeField]
		protected GameObject noCatsRoot;
		[SerializeField]
		protected Text noCatsText;
		[SerializeField]
		protected Button noCatsButton;

		[Header("Sort Buttons")]
		[SerializeField]
		protected Button[] sortButtons;
		[SerializeField]
		protected Text[] sortButtonTexts;
		[SerializeField]
		protected Color32 sortActiveColor;
		[SerializeField]
		protected Color32 sortInactiveColor;
		#endregion Editor Member Variables
		
		#region Member Variables
		private DialogAcceptCallbackFunc catSelectCallback;

        /// <summary>
        /// All rows across all sections in display order; cleared on every sort and refilled as the
        /// sections are built.
        /// </summary>
        private List<EquipCatEntry> entries = new List<EquipCatEntry>();

        /// <summary>
        /// Set by any section that received at least one cat; while false, the no-cats message is
        /// shown.
        /// </summary>
        private bool haveCats;
        #endregion

        #region Protected Variables
        /// <summary>
        /// Pooled sections reused across sorts; sections beyond the current mode's count are
        /// hidden.
        /// </summary>
        private List<CatabaseContainer> containerCache = new List<CatabaseContainer>();
		/// <summary>
		/// Actor IDs of owned cats, added while the Owned section of the damage sort is built.
		/// </summary>
		protected List<ActorID> usedActorIDsForNormal = new List<ActorID>();
		#endregion Protected Variables

        #region Properties
        /// <summary>
        /// Kept on PlayerInfo, so the last sort survives reopening the panel. While a dialogue is
        /// running, the stored value is discarded and the default index from StaticVariables is
        /// stored and returned instead.
        /// </summary>
        protected int LastViewedSorting
        {
            get
            {
                if(CatDialogueManager.Get.IsDialogueRunning)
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
                PlayerInfo.Get.lastViewedCatSortingIndex = value;
            }
        }

        #endregion

		#region Public Variables
		public string TAB_TITLE_LOC = "ui_equip_screen_title";
		#endregion Public Variables

		#region Overrides
		public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);

            // Rebuilds the lists with the remembered sort before the no-cats message is set.
            SortEquipScreen(LastViewedSorting);
            SetNoCatsRoot();
        }

        #endregion

        #region Public Methods

        public void SetCatSelectCallback(DialogAcceptCallbackFunc callback)
        {
            catSelectCallback = callback;
        }

        /// <summary>
        /// Passes the chosen cat to the callback as a one-item list, then closes the panel whether
        /// or not a callback was set.
        /// </summary>
        public void SelectCat(CatInstance catInstance)
        {
            NewCatData data = new NewCatData(catInstance, ActorID.Null, -1, true);

            if (catSelectCallback != null)
                catSelectCallback(new List<NewCatData> { data });

            AnimateAndClose();
        }

        public void SortEquipScreen(int index)
        {
            // An index past the last sort button falls back to the default sort index.
            if(index >= sortButtons.Length)
            {
                index = StaticVariables.Get.GetInt("defaultCatabaseSortIndex");
            }

            LastViewedSorting = index;

            // Every sort button is enabled in the inactive colour; then the chosen one is disabled
            // and coloured active, so it cannot be pressed again.
            for (int i = 0; i < sortButtons.Length; ++i)
            {
                (sortButtons[i]).interactable = true;
                sortButtonTexts[i].color = sortInactiveColor;
            }

            (sortButtons[index]).interactable = false;
            sortButtonTexts[index].color = sortActiveColor;

            // Reset before the sections rebuild; any initializer that finds cats sets haveCats
            // back to true.
            entries.Clear();
            haveCats = false;

            // Sections per mode: rarity builds 4, stars 5, damage 4 and merge 2.
            switch (index)
            {
                case 0:
                    SortRarity ();
                    break;
                case 1:
                    SortStars ();
                    break;
                case 2:
                    SortDamage ();
                    break;
                case 3:
                    SortMerge();
					break;
            }

            SetNoCatsRoot();
            StartCoroutine(SetScrollToTop());
        }

        public void GoToSummonScreen()
        {
			KoEvents.DispatchEvent("dialogueOpenPanel", "3");
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Orders by rarity, highest first, then puts cats that pass CalculateIsCatUniqueOrUsable
        /// before the rest, since false sorts before true; callers add a final ThenBy. For example,
        /// two cats of equal rarity where only the second is usable come out with the second first.
        /// </summary>
        IOrderedEnumerable<ICatEntry> StartSorting(List<ICatEntry> entries)
        {
			List<ActorID> uniqueCatIds = PlayerInfo.Get.CalculateUniqueCatsInCombat();

			return entries.OrderByDescending(EquipCatEntry => EquipCatEntry.Instance.Rarity).ThenBy(EquipCatEntry => !EquipCatEntry.CalculateIsCatUniqueOrUsable(uniqueCatIds));
        }

        void SortStars()
        {
            ForEachPooledObject (5, prefab, content, containerCache, OnInitializeStars);
        }

        void SortRarity()
        {
            ForEachPooledObject (4, prefab, content, containerCache, OnInitializeRarity);
        }

        void SortMerge()
        {
            ForEachPooledObject (2, prefab, content, containerCache, OnInitializeMerge);
        }

        void SortDamage()
        {
            // The damage sort passes false, so remaining ties are broken by initial damage rather
            // than by name.
            ForEachPooledObject (4, prefab, content, containerCache, OnInitializeNormal (false));
        }

        void SetNoCatsRoot()
        {
            noCatsRoot.SetActive (!haveCats);
            if (!haveCats) {
				// The merge sort has its own message and hides the button that opens the summon
				// screen.
				if (LastViewedSorting == 3) {
					noCatsButton.gameObject.SetActive (false);
					noCatsText.text = CatLocalizationManager.Get.Translate ("ui_no_mergable");
				} else {
					noCatsButton.gameObject.SetActive (true);
					noCatsText.text = CatLocalizationManager.Get.Translate ("ui_no_cats");
				}
            }
        }

        /// <summary>
        /// Returns null for the first row or for a row not in the list, since the search starts at
        /// index 1.
        /// </summary>
        public EquipCatEntry GetPreviousCatEntry(EquipCatEntry entry)
        {
            EquipCatEntry previousItem = null;

            for (int i = 1; i < entries.Count; i++)
            {
                if (entries[i].Equals(entry))
                {
                    previousItem = entries[i - 1];
                    break;
                }
            }

            return previousItem;
        }

        /// <summary>
        /// Returns null for the last row or for a row not in the list, since the search stops one
        /// short of the end.
        /// </summary>
        public EquipCatEntry GetNextCatEntry(EquipCatEntry entry)
        {
            EquipCatEntry nextItem = null;

            for (int i = 0; i < entries.Count - 1; i++)
            {
                if (entries[i].Equals(entry))
                {
                    nextItem = entries[i + 1];
                    break;
                }
            }

            return nextItem;
        }

        /// <summary>
        /// Returns -1 when the row is not in entries.
        /// </summary>
        public int GetCatIndex(EquipCatEntry entry)
        {
            for(int i = 0; i < entries.Count;++i)
            {
                if(entries[i].Equals(entry))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first row whose cat has this actor ID, or null. Repeats are removed only
        /// within a section, so when a cat appears in several sections the earliest section's row
        /// is returned.
        /// </summary>
        public EquipCatEntry GetEntryForCatID(ActorID actorID)
        {
            EquipCatEntry foundEntry = null;

            for(int i = 0; i < entries.Count; ++i)
            {
                EquipCatEntry entry = entries[i];
                if(entry.Instance.data.actorID == actorID)
                {
                    foundEntry = entry;
                    break;
                }
            }

            return foundEntry;
        }

        /// <summary>
        /// Waits until the end of the frame, so the rebuilt rows are in place before the scroll
        /// view extent is set to 0.
        /// </summary>
        public IEnumerator SetScrollToTop()
        {
            yield return new WaitForEndOfFrame();

            ScrollRect catabaseScrollRect = transform.GetComponentInChildren<ScrollRect>();
            UITools.SetScrollViewExtent(catabaseScrollRect, 0.0f);

            yield return null;
        }
        #endregion Private Methods

        #region Protected Methods
        /// <summary>
        /// Makes the first numberOfObjects items of list active children of container in index
        /// order, instantiating prefab when the list runs short, and runs action on each with its
        /// index. For example, with 5 pooled items and numberOfObjects 2, items 0 and 1 are reused,
        /// while items 2 to 4 are deactivated but kept for later calls.
        /// </summary>
        protected static void ForEachPooledObject<T>(int numberOfObjects, GameObject prefab, Transform container, List<T> list, Action<T, int> action) where T : Component
        {
            for (int i = 0; i < numberOfObjects; i++) {
                if (i >= list.Count) {
                    GameObject GO = Instantiate (prefab, Vector3.zero, Quaternion.identity) as GameObject;
                    GO.transform.SetParent (container, false);
                    T component = GO.GetComponent<T> ();
                    list.Add (component);

                    action(component, i);
                } else {
                    list[i].gameObject.SetActive (true);
                    list[i].transform.SetParent (container, false);
                    // Moving each reused item to the end keeps sibling order equal to index order.
                    list[i].transform.SetAsLastSibling ();

                    action(list[i], i);
                }
            }

            for (int i = numberOfObjects; i < list.Count; i++) {
                list [i].gameObject.SetActive (false);
            }
        }
        #endregion Protected Methods

        #region Private Methods
        /// <summary>
        /// Returns an initializer that captures sortAlphabetically. Index 1 builds the Favourite
        /// section from cats listed in PlayerInfo.favoriteCats, and index 2 builds the Owned
        /// section from every cat; other indices receive no cats, so their section is hidden.
        /// </summary>
        Action<CatabaseContainer, int> OnInitializeNormal(bool sortAlphabetically)
        {
			return (container, index) =>
            {
                switch(index)
                {
                    case 1: 
                    {
                        container.containerType = CatabaseContainer.ContainerType.Favourite;
                        break;
                    }
                    case 2:
                    {    
                        container.containerType = CatabaseContainer.ContainerType.Owned;
                        break;
                    }
                }

                container.Refresh();

                List<ICatEntry> entries = new List<ICatEntry>();
                switch (index)
                {
					case 1:
						{
							container.containerType = CatabaseContainer.ContainerType.Favourite;

							List<CatInstance> allCatInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
							foreach (CatInstance instance in allCatInstances)
							{
								if (PlayerInfo.Get.favoriteCats.Contains(instance.data.actorID))
								{
									entries.Add(instance);
								}
							}
							break;
						}
					case 2:
						{
							container.containerType = CatabaseContainer.ContainerType.Owned;

							List<CatInstance> allCatInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
							foreach (CatInstance instance in allCatInstances)
							{                              
								entries.Add(instance);

								usedActorIDsForNormal.Add(instance.data.actorID);
							}
							break;
						}
                }

                if(sortAlphabetically)
                {
                    entries = StartSorting(entries).ThenBy(EquipCatEntry => CatLocalizationManager.Get.Translate(EquipCatEntry.Instance.data.name)).ToList();
                }
                else
                {
                    // Remaining ties are broken by initial damage in ascending order, computed at
                    // the cat's boosted stars but never below 1 star.
                    entries = StartSorting(entries).ThenBy(EquipCatEntry => EquipCatEntry.Instance.data.CachedInitialNormalDamage(Math.Max(1, EquipCatEntry.NumberOfBoostedStars))).ToList();
                }

                if (entries.Count > 0)
                {
                    haveCats = true;
                }

                AddEntriesToContainer(container, entries, index != 3, index == 0, index == 3);
			};
        }

        void OnInitializeStars(CatabaseContainer container, int index)
        {
            // Type is 7 - index and the star count is 5 - index, so index 0 holds 5-star cats and
            // index 4 holds 1-star cats.
            container.containerType = (CatabaseContainer.ContainerType)(7 - index);
            container.Refresh();

            int stars = 5 - index;

            List<CatInstance> items = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(stars));

            List<ICatEntry> entries = new List<ICatEntry>();
            for (int i = 0; i < items.Count; ++i)
            {
                entries.Add(items[i]);
            }

            entries = StartSorting(entries).ThenBy(EquipCatEntry => CatLocalizationManager.Get.Translate(EquipCatEntry.Instance.data.name)).ToList();

            if (entries.Count > 0)
            {
                haveCats = true;
            }

            AddEntriesToContainer(container, entries);
        }

        void OnInitializeRarity(CatabaseContainer container, int index)
        {
            // Type is 11 - index; the section whose type is Unique lists unique cats of any
            // rarity.
            container.containerType = (CatabaseContainer.ContainerType)(11 - index);
            container.Refresh();

            List<ICatEntry> entries = new List<ICatEntry>();
            if (container.containerType == CatabaseContainer.ContainerType.Unique)
            {
                List<CatInstance> instances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatInventoryManager.CatUniqueRestriction(true));
                for (int i = 0; i < instances.Count; ++i)
                {
                    entries.Add(instances[i]);
                }
            }
            else
            {
                // Other sections list cats of rarity 3 - index; for example, index 1 gives rarity
                // 2 and index 3 gives rarity 0.
                CatRarity rarity = (CatRarity)(2 - (index - 1));
                List<CatInstance> instances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatRarityRestriction(rarity));
                for (int i = 0; i < instances.Count; ++i)
                {
                    // Unique cats are skipped here because the Unique section lists them.
                    if (!instances[i].data.isUnique)
                    {
                        entries.Add(instances[i]);
                    }
                }

            }

            entries = StartSorting(entries).ThenBy(EquipCatEntry => CatLocalizationManager.Get.Translate(EquipCatEntry.Instance.data.name)).ToList();

            if (entries.Count > 0)
            {
                haveCats = true;
            }

            AddEntriesToContainer(container, entries);
        }

        void OnInitializeMerge(CatabaseContainer container, int index)
        {
            // Index 0 builds the Mergable section from inventory counts alone; index 1 builds
            // MergableIfEjected, which also counts cats held in ticker saves.
            switch(index)
            {
			case 0: 
				{
					container.containerType = CatabaseContainer.ContainerType.Mergable;
					break;
				}
			case 1:
				{    
					container.containerType = CatabaseContainer.ContainerType.MergableIfEjected;
					break;
				}
            }

			container.Refresh();

			List<CatInstance> itemsSorted = CatInventoryManager.Get.GetItemsOfType<CatInstance>();

            List<CatInstance> itemsTicker = new List<CatInstance>();
            foreach(TickerSave saveData in PlayerInfo.Get.tickerSaves)
            {
                itemsTicker.Add(saveData.catInstance);
            }

            List<ICatEntry> entries = new List<ICatEntry>();
            // Copies of one actor at one boosted star count that are needed for a merge.
            int minMerge = StaticVariables.Get.GetInt("minCatMergeAmount");
            for (int i = 0; i < itemsSorted.Count; ++i)
            {
                CatInstance item = itemsSorted[i];
                // Number of inventory cats that share this cat's actor ID and boosted star count.
                int count = CatInventoryManager.Get.GetItemCount(new CatInventoryManager.CatStarRestriction(item.NumberOfBoostedStars), new CatInventoryManager.CatIDRestriction(item.data.actorID));
                // Mergable keeps every inventory cat that has at least minMerge matching copies;
                // the repeats collapse later in AddEntriesToContainer.
                if (count >= minMerge && index == 0)
                {
                    entries.Add(item);
                }
                else if (index == 1)
                {
                    // The whole ticker list is scanned once per inventory cat, so the same ticker
                    // cat can be added several times; AddEntriesToContainer removes the repeats.
                    for (int j = 0; j < itemsTicker.Count; ++j)
                    {
                        // Starts at 1 to count the ticker cat itself, then adds each other ticker
                        // cat with the same stars and actor ID.
                        int tickerCount = 1;
                        CatInstance tickerInstance = itemsTicker[j];
                        for (int k = 0; k < itemsTicker.Count; ++k)
                        {
                            CatInstance innerInstance = itemsTicker[k];
                            if (j == k)
                            {
                                continue;
                            }

                            if (tickerInstance.NumberOfBoostedStars == innerInstance.NumberOfBoostedStars && tickerInstance.data.actorID == innerInstance.data.actorID)
                            {
                                tickerCount++;
                            }
							else if (tickerInstance.NumberOfBoostedStars == item.NumberOfBoostedStars && tickerInstance.data.actorID == item.data.actorID)
                            {
                                //This statement is to discount the stepped-over item already in itemsTicker
                            }
                        }

                        // Enough matching ticker cats on their own qualify.
                        if (tickerCount >= minMerge)
                        {
                            entries.Add(tickerInstance);
                        }
                        else if (tickerInstance.NumberOfBoostedStars == item.NumberOfBoostedStars && tickerInstance.data.actorID == item.data.actorID && (tickerCount + count) >= minMerge)
                        {
                            entries.Add(tickerInstance);
                        }
                    }
                }
            }
            entries = StartSorting(entries).ThenBy(EquipCatEntry => CatLocalizationManager.Get.Translate(EquipCatEntry.Instance.data.name)).ToList();

            if (entries.Count > 0)
            {
                haveCats = true;
            }

            AddEntriesToContainer(container, entries);
        }

        /// <summary>
        /// Hides the section when it has no cats; with 0 entries, ForEachPooledObject still hides
        /// every pooled row. Repeated actor IDs are removed in place, keeping the first, which is
        /// the one sorted highest.
        /// </summary>
        void AddEntriesToContainer(CatabaseContainer container, List<ICatEntry> _entries, bool saturate = true, bool battle = true, bool empty = false)
        {
            if (_entries.Count == 0)
            {
                container.gameObject.SetActive(false);
            }
            List<ActorID> entryIDs = new List<ActorID>();
            for (int i = 0; i < _entries.Count; ++i)
            {
                ICatEntry item = _entries[i];
                bool exists = entryIDs.Contains(item.Instance.data.actorID);

                if (exists)
                {
                    // Stepping i back after RemoveAt stops the element that moves into this slot
                    // from being skipped.
                    _entries.RemoveAt(i);
                    --i;
                    continue;
                }

                entryIDs.Add(item.Instance.data.actorID);
            }

            // Rows are created or reused in section order, and each one is appended to the
            // panel-wide entries list after Initialize.
            ForEachPooledObject(_entries.Count, entryPrefab, container.content.transform, container.pooledEquipEntries, 
                (EquipCatEntry entry, int index) =>
            {
                ICatEntry instance = _entries[index];
                CatInstance catInstance = instance.Instance;

                entry.Initialize(catInstance, this);

                entries.Add(entry);

            });
        }
        #endregion Private Methods
    }
}

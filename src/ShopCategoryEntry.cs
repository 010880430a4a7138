/*
 * Builds one shop category section. Initialize stores the popup, looks up this category's data and
 * loads the carousel prefab, then Refresh fills contentRoot with entries for available,
 * not-yet-spawned ShopItems. Refresh hides the section when nothing counts as visible. Items with
 * billboardIndex 0 become standalone ShopItemEntry objects. Other items go into ShopScrollEntry
 * carousels keyed by billboardIndex, which lay themselves out two frames after Refresh.
 * spawnedItemIDs is shared with the carousels through AddSpawnID, so each item ID is placed at
 * most once.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class ShopCategoryEntry : KoBaseMonoBehaviour
{
    /// <summary>
    /// IDs placed either as standalone entries or inside a carousel. SpawnMissingItems checks it
    /// before spawning, and HasEntries reads its count.
    /// </summary>
    protected HashSet<string> spawnedItemIDs = new HashSet<string>();
    protected List<ShopItemEntry> items = new List<ShopItemEntry>();
    /// <summary>
    /// Cat entries in spawn order; LinkCats joins them into a ring for previous and next
    /// navigation.
    /// </summary>
    protected List<ShopCatEntry> catEntries = new List<ShopCatEntry>();

    [SerializeField]
    protected ShopCategory category;

    [SerializeField]
    protected Text titleLabel;

    [SerializeField]
    protected Transform contentRoot;

    protected PopupShop manager;
    protected ShopCategoryData data;

    private GameObject scrollerPrefab;
    /// <summary>
    /// One carousel per billboardIndex. Refresh counts each carousel as a single visible item.
    /// </summary>
    private Dictionary<int, ShopScrollEntry> scrolls = new Dictionary<int, ShopScrollEntry>();

    public ShopCategory Category
    {
        get { return category; }
    }

    /// <summary>
    /// Reports true as soon as anything has been spawned. Otherwise it scans ShopItems for an
    /// available item of this category, so it can answer before Refresh. It needs data, which
    /// Initialize sets.
    /// </summary>
    public bool HasEntries
    {
        get
        {
            if (spawnedItemIDs.Count > 0)
            {
                return true;
            }

            using (IEnumerator<ShopItemData> enumerator = CatPurchaseManager.Get.ShopItems)
            {
                while (enumerator.MoveNext())
                {
                    var itemData = enumerator.Current;
                    if (itemData != null && itemData.category == data.category && itemData.CalculateAvailability())
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Must run before Refresh or HasEntries, which both read data.
    /// </summary>
    public void Initialize(PopupShop manager)
    {
        this.manager = manager;
        data = CatPurchaseManager.Get.GetShopCategoryData(category);

        if (scrollerPrefab == null)
        {
            scrollerPrefab = Resources.Load<GameObject>("Prefabs/ShopScrollingEntry");
        }

        Refresh();
    }

    /// <summary>
    /// Spawning and counting only happen while the parent is active in the hierarchy. Carousel
    /// building runs whenever this component is active and enabled.
    /// </summary>
    public void Refresh()
    {
        int itemCount = 0;

        if (transform.parent.gameObject.activeInHierarchy)
        {
            SpawnMissingItems();

            for (int i = 0; i < items.Count; ++i)
            {
                // Example: maximumVisibleItems is 3 and there are five entries. Entries 0 to 2 are
                // refreshed and counted; 3 and 4 are deactivated. If an entry's own Refresh hides
                // it, it is not counted, so a later entry takes its slot.
                if (!data.maximumVisibleItems.HasValue || itemCount < data.maximumVisibleItems.Value)
                {
                    items[i].Refresh();

                    if (items[i].gameObject.activeSelf)
                    {
                        ++itemCount;
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }

            itemCount += scrolls.Count;

            if (transform.parent.Find("StarterPackCategory"))
            {
                if (!transform.parent.FindChild("StarterPackCategory").gameObject.activeInHierarchy && category == ShopCategory.CatBoxes)
                {
                }
            }
            else if (category == ShopCategory.PrestigeBuffs)
            {
            }

            // The section is shown only if at least one entry or carousel was counted.
            gameObject.SetActive(itemCount > 0);

            // Starter packs stay hidden while the active dialogue belongs to the "BlimpSummon"
            // family, whatever the count.
            if (category == ShopCategory.StarterPacks)
            {
                KoDialogueData dialogueData = CatDialogueManager.Get.GetActiveDialogueData();

                if (dialogueData != null && dialogueData.family == "BlimpSummon")
                {
                    gameObject.SetActive(false);
                }
            }


            if (itemCount > 0 && titleLabel)
            {
                titleLabel.text = CatLocalizationManager.Get.Translate(data.titleLoc);
            }

            // Second pass: entries hidden by their Refresh no longer count as active, which can
            // free slots under maximumVisibleItems for more items.
            SpawnMissingItems();
        }

        // New carousels are built through a coroutine, and Unity only starts coroutines on an
        // active, enabled behaviour. Carousels already built only drop unavailable items.
        if (isActiveAndEnabled)
        {
            scrolls.ForEachValue((scroll) =>
            {
                if (!scroll.Inited)
                {
                    StartCoroutine(Build(scroll));
                }
                else
                {
                    scroll.RebuildLayout();
                }
            });
        }
    }

    /// <summary>
    /// Waits two frames before building the carousel layout.
    /// </summary>
    private IEnumerator Build(ShopScrollEntry entry)
    {
        yield return null;
        yield return null;

        entry.BuildLayout();
    }

    /// <summary>
    /// Creates no carousel during a Tutorial quest. The index must not already be in scrolls, since
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void SpawnScroll(int index)
    {
        if (scrollerPrefab != null)
        {
            var playerInfo = KoSingletonManager<PlayerInfo>.Get;
            if (playerInfo.currentQuestInstance == null || playerInfo.currentQuestInstance.Data.eventType != QuestData.QuestType.Tutorial)
            {
                GameObject obj = Instantiate(scrollerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                obj.transform.SetParent(contentRoot, false);

                ShopScrollEntry scroll = obj.GetComponent<ShopScrollEntry>();
                scroll.Index = index;
                scroll.Initialize(manager, this);

                scrolls.Add(index, scroll);
            }
        }
        else
        {
            KoLogger.LogError(string.Format("[ShopCategoryEntry] SpawnScroll: Unable to find scroller prefab"));
        }
    }

    /// <summary>
    /// Counts the active entries, then walks ShopItems and creates each available item of this
    /// category not yet in spawnedItemIDs until the limit is reached. Items sent to a carousel also
    /// use up a slot.
    /// </summary>
    private void SpawnMissingItems()
    {
        int itemCount = 0;

        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i].gameObject.activeSelf)
            {
                ++itemCount;
            }
        }

        using (IEnumerator<ShopItemData> enumerator = CatPurchaseManager.Get.ShopItems)
        {
            while (enumerator.MoveNext() && (!data.maximumVisibleItems.HasValue || itemCount < data.maximumVisibleItems.Value))
            {
                var itemData = enumerator.Current;

                if (itemData != null &&
                    itemData.category == data.category &&
                    !spawnedItemIDs.Contains(itemData.id) &&
                    itemData.CalculateAvailability())
                {
                    ++itemCount;
                    CreateShopItem(itemData);

                    if (itemData.category == ShopCategory.MediaCats || itemData.category == ShopCategory.PrestigeCats)
                    {
                        // Reads the last element of items, which is the entry CreateShopItem just
                        // appended.
                        catEntries.Add(items[items.Count - 1].gameObject.GetComponent<ShopCatEntry>());
                    }
                }
            }
        }

        // Sorts with ShopItemEntry's own ordering, then moves each entry to the end of contentRoot
        // in that order so the on-screen order matches.
        items.Sort();
        LinkCats();

        for (int i = 0; i < items.Count; ++i)
        {
            items[i].transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Standalone items are recorded in spawnedItemIDs here. Carousel items are recorded by
    /// ShopScrollEntry.AddEntry through AddSpawnID. During a Tutorial quest a carousel item is not
    /// recorded, so later passes consider it again.
    /// </summary>
    private void CreateShopItem(ShopItemData itemData)
    {
        GameObject prefab = Resources.Load<GameObject>(itemData.prefabID);
        if (prefab)
        {
            if (itemData.billboardIndex == 0)
            {
                spawnedItemIDs.Add(itemData.id);

                GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                obj.transform.SetParent(contentRoot, false);

                ShopItemEntry entry = obj.GetComponent<ShopItemEntry>();

                bool addNotification = false;

                items.Add(entry);
                entry.Initialize(manager, itemData);
               
                // The first time a notification-flagged item is spawned and its ID is not in
                // seenShopID, the ID is stored and the notifier is turned on (!false is true).
                // Later spawns leave the notifier off.
                if (obj.GetComponent<ShopItemEntry>().Data.requiresNotification)
                {
                    addNotification = false;

                    var playerInfo = KoSingletonManager<PlayerInfo>.Get;
                    if (!playerInfo.seenShopID.Contains(itemData.id))
                    {
                        playerInfo.seenShopID.Add(itemData.id);
                        obj.GetComponent<ShopItemEntry>().SetNotifier(!addNotification);
                    }
                }

            }
            else
            {
                var playerInfo = KoSingletonManager<PlayerInfo>.Get;
                if (playerInfo.currentQuestInstance == null || playerInfo.currentQuestInstance.Data.eventType != QuestData.QuestType.Tutorial)
                {
                    if (!scrolls.ContainsKey(itemData.billboardIndex))
                    {
                        SpawnScroll(itemData.billboardIndex);
                    }

                    scrolls[itemData.billboardIndex].AddEntry(itemData);
                }
            }
        }
        else
        {
            KoLogger.LogError(string.Format("[ShopCategoryEntry] CreateShopItem: Unable to find prefab \"{0}\" for item \"{1}\"", itemData.prefabID, itemData.id));
        }
    }

    /// <summary>
    /// Records the ID and returns true if it was new; returns false and changes nothing on a
    /// duplicate.
    /// </summary>
    public bool AddSpawnID(string id)
    {
        if (!spawnedItemIDs.Contains(id))
        {
            spawnedItemIDs.Add(id);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Forms a circular list. Example with A, B, C: A.Previous = C and A.Next = B, B links to A and
    /// C, and C.Next = A. A single entry gets null on both sides. With none, nothing happens.
    /// </summary>
    private void LinkCats()
    {
        for (int i = 0; i < catEntries.Count; ++i)
        {
            if (catEntries.Count == 1)
            {
                catEntries[i].Previous = null;
                catEntries[i].Next = null;
                break;
            }
            else
            {
                if (i == 0)
                {
                    catEntries[i].Previous = catEntries[catEntries.Count - 1];
                }
                else
                {
                    catEntries[i].Previous = catEntries[i - 1];
                }

                if (i == catEntries.Count - 1)
                {
                    catEntries[i].Next = catEntries[0];
                }
                else
                {
                    catEntries[i].Next = catEntries[i + 1];
                }
            }
        }
    }
}

/*
 * Instantiates UI and actor prefabs into an indexed set of widget containers and keeps, per
 * container, an ordered list of the GameObjects it created so they can later be laid out,
 * scrolled, culled or removed. Container 0 is the scrolling cat ticker/slot list, 1 and 2 hold
 * manager and other upgrades, 3 holds accomplishments and 4 holds spawned cats, platforms and
 * dogs. Cats come back at once as a CatList whose placeholder records calls until the cat prefab
 * finishes loading on a coroutine, when the real actor UI takes over. Dogs flagged as common are
 * kept in a small cache and deactivated rather than destroyed on removal, so later spawns can
 * revive them. Start must run before any add or remove call, since it builds the per-container
 * lists and redirects that every other method indexes into.
 */
using Quavarel;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// Widgets receive a WidgetContainerRedirect carrying this populator and a container index
    /// rather than the populator itself.
    /// </summary>
    public class UIPopulator : MonoBehaviour, IUIPopulator
    {
        public GameObject tickerPrefab;
        public GameObject upgradePrefab;
        public GameObject accomplishmentPrefab;
        public GameObject catSlotPrefab;
        public GameObject HPBarPrefab;
        public GameObject HPTimerBarPrefab;
        /// <summary>
        /// Vertical step used by Reformat to stack items and by ClearContainer to pull later items
        /// up after a removal; also passed to AddButtonBlock for upgrades and accomplishments.
        /// </summary>
        public float buttonSpacing = 154;
        /// <summary>
        /// Passed to AddButtonBlock for cat tickers and cat slots in container 0.
        /// </summary>
        public float catSlotSpacing = 166;

        /// <summary>
        /// Indices 0 to 4 are used by fixed number in this class; the parents of containers 0 and 3
        /// must carry a ScrollRect, because the scroll helpers read it from there.
        /// </summary>
        public GameObject[] widgetContainers;
        public TapPanel tapper;

        /// <summary>
        /// Number of ticker rows that fit on screen; DeactivateOffscreenItems uses it to size the
        /// visible window.
        /// </summary>
        public int numVisibleSlots = 6;
        public bool deactivateOffscreenItems = true;

        /// <summary>
        /// Static and shared by every populator; any value of 0 or more makes HackForceEnemyID
        /// substitute an enemy, and -1 leaves ids unchanged.
        /// </summary>
        public static int mEnemyIDOverride = (-1);

        /// <summary>
        /// One list per entry of widgetContainers, at the same index, in the order items were added
        /// or inserted.
        /// </summary>
        private List<GameObject>[] mItemLists;
        /// <summary>
        /// One shared redirect per container index, handed to widgets created by AddButtonBlock and
        /// AddAtPosition.
        /// </summary>
        List<IWidgetContainerUI> mContainers;
        /// <summary>
        /// Kept sorted by SlotIndex1 by AddCatUIProxy; GetCatUIProxies returns this same list, not
        /// a copy.
        /// </summary>
        List<ICatUI> mCatUIProxies;
        List<ICatSlotUI> mCatSlotUIProxies;
        /// <summary>
        /// Both proxy redirects point at container 0, the same list the ticker and slot buttons
        /// live in.
        /// </summary>
        WidgetContainerRedirect mCatUIProxyContainer;
        WidgetContainerRedirect mCatSlotUIProxyContainer;

        /// <summary>
        /// Counts every UseDogCache call; mDogSpawnedFromCache counts only the calls that reused a
        /// cached dog.
        /// </summary>
        int mDogSpawnedTotal;
        int mDogSpawnedFromCache;
        /// <summary>
        /// Maximum number of cached common dogs before an entry is evicted or reused; set in Start
        /// from the device type.
        /// </summary>
        int mDogCacheSize;
        /// <summary>
        /// Maps an actor id to one instantiated dog; Remove checks this map so cached dogs are only
        /// deactivated.
        /// </summary>
        Dictionary<ActorID, GameObject> mCommonEnemyCache;

        void Start()
        {
            mCatUIProxies = new List<ICatUI>();
            mCatSlotUIProxies = new List<ICatSlotUI>();
            mCatUIProxyContainer = new WidgetContainerRedirect(this, 0);
            mCatSlotUIProxyContainer = new WidgetContainerRedirect(this, 0);

            mCommonEnemyCache = new Dictionary<ActorID, GameObject>();

            // Sized from the inspector array, so the lists and redirects line up one-to-one with
            // widgetContainers.
            mItemLists = new List<GameObject>[widgetContainers.Length];
            mContainers = new List<IWidgetContainerUI>();

            for (int i = 0; i < mItemLists.Length; i++)
            {
                mItemLists[i] = new List<GameObject>();
                mContainers.Add(new WidgetContainerRedirect(this, i));
            }

            // Handheld devices keep 10 cached dogs, every other listed type keeps 3; a device type
            // not listed throws, which stops Start before the rest of setup.
            mDogCacheSize = 3;
            Debug.Log("System is <b>" + SystemInfo.deviceType + "</b>");
            switch (SystemInfo.deviceType)
            {
                case DeviceType.Console:
                case DeviceType.Desktop:
                    mDogCacheSize = 3;
                    break;
                case DeviceType.Handheld:
                    mDogCacheSize = 10;
                    break;
                case DeviceType.Unknown:
                    mDogCacheSize = 3;
                    break;
                default:
                    throw new NotImplementedException("unknown case " + SystemInfo.deviceType);
            }
        }

        /// <summary>
        /// Nulling the lists makes Remove and ClearAccomplishmentBlocks do nothing if widgets call
        /// back while the scene is torn down.
        /// </summary>
        void OnDestroy()
        {
            mContainers = null;
            mItemLists = null;
        }

        /// <summary>
        /// Runs every frame while the flag is set, so the culling cost grows with the number of
        /// tickers.
        /// </summary>
        private void Update()
        {
            if (deactivateOffscreenItems)
            {
                ProfilerRef.Begin("Deactivating Off Screen Items");
                DeactivateOffscreenItems();
                ProfilerRef.End();
            }
        }

        /// <summary>
        /// Shows only the children of ticker rows near the scroll window and hides the rest; the
        /// row roots stay active, so Reformat still counts them as visible.
        /// </summary>
        private void DeactivateOffscreenItems()
        {
            ScrollRect scrollRect = widgetContainers[0].transform.parent.GetComponent<ScrollRect>();

            // Unity reports 1 when scrolled to the top and 0 at the bottom.
            float pos = scrollRect.verticalNormalizedPosition;

            List<GameObject> list = mItemLists[0];

            int totalTickers = list.Count;

            float tickerNormSize = 1f / totalTickers;
            float visibleSlotSize = numVisibleSlots / (float)totalTickers;

            // Remaps the scroll position from [0,1] onto [V/N,1]; with N=10 rows and V=6 visible,
            // the bottom (0) becomes 1 - 0.4 = 0.6 and the top stays 1.
            pos = 1f + (pos - 1f) * ((totalTickers - numVisibleSlots) / (float)totalTickers);

            for (int i = 0; i < totalTickers; i++)
            {
                for (int j = 0; j < list[i].transform.childCount; j++)
                {
                    // Row i sits at 1 - i/(N+1); with N=10, row 0 is at 1 and row 8 at about 0.27.
                    float slotPos = 1f - i / (float)(totalTickers + 1);
                    // The window runs one row beyond each edge; at the top with N=10, V=6 it is
                    // (0.3, 1.1), so rows 0 to 7 are shown and row 8 onward is hidden.
                    bool shouldBeActive = (slotPos > pos - visibleSlotSize - tickerNormSize) && (slotPos < pos + tickerNormSize);
                    // SetActive is only called on a state change, avoiding repeated activation
                    // work each frame.
                    if (list[i].transform.GetChild(j).gameObject.activeSelf != shouldBeActive)
                    {
                        list[i].transform.GetChild(j).gameObject.SetActive(shouldBeActive);
                    }
                }
            }
        }

        #region Upgrades
        public IUpgradeUI AddUpgradeBlock(bool isManager)
        {
            // Manager upgrades go to container 1, all others to container 2; both are appended at
            // the end.
            int containerIndex = isManager ? 1 : 2;
            return AddButtonBlock<IUpgradeUI>(upgradePrefab, containerIndex, -1, buttonSpacing);
        }
        #endregion

        #region Research
        public IResearchUI AddResearch(ActorID resourceID)
        {
            return null;
        }
        #endregion

        #region Cats

        public void SetCatListViewPos(int catListIndex)
        {
        }


        /// <summary>
        /// Returns 0 when the list is scrolled to the top and 1 at the bottom, the reverse of
        /// ScrollRect's own value.
        /// </summary>
        public float GetCatListViewPos()
        {
            ProfilerRef.Begin("Getting CatList View Position");
            var listParent = widgetContainers[0].transform.parent;
            var scrollComponent = listParent.GetComponent<ScrollRect>();
            ProfilerRef.End();

            // slider is at bottom
            return (1 - (scrollComponent.verticalNormalizedPosition));
        }

        /// <summary>
        /// Restores the view after rows were added so the previously visible rows stay in place,
        /// and stops scroll inertia so the new position is not immediately overwritten.
        /// </summary>
        public void FixCatListScrollPosAfterNewEntries(int newVisibleSlotCount, float previousExtent)
        {
            ProfilerRef.Begin("Setting CatList Scroll Position After New Entries");
            var listParent = widgetContainers[0].transform.parent;
            var scrollComponent = listParent.GetComponent<ScrollRect>();
            float itemCount = mItemLists[0].Count;
            float numNewSlots = itemCount - newVisibleSlotCount;
            // With 12 items, 8 visible and a previous extent of 0.5, this is 0.5 * 4/12 ≈ 0.167,
            // so the normalized position becomes about 0.833.
            float distanceToScroll = previousExtent * (numNewSlots / itemCount);
            distanceToScroll = 1 - distanceToScroll;
            if (scrollComponent.verticalNormalizedPosition != distanceToScroll)
            {
                scrollComponent.verticalNormalizedPosition = distanceToScroll;
            }
            if (scrollComponent.velocity != Vector2.zero)
            {
                scrollComponent.velocity = Vector2.zero;
            }

            ProfilerRef.End();
        }


        #endregion

        #region Accomplishments
        /// <summary>
        /// Scrolls the accomplishment list so entry index is at the top: 5 of 20 gives 1 - 0.25 =
        /// 0.75, and index 0 gives the very top.
        /// </summary>
        public void SetAccomplishmentViewPos(int index)
        {
            ProfilerRef.Begin("Setting Accomplishments View Position");
            var listParent = widgetContainers[3].transform.parent;
            var scrollComponent = listParent.GetComponent<ScrollRect>();

            float distanceToScroll = index / (float)mItemLists[3].Count;
            distanceToScroll = 1 - distanceToScroll;
            if (scrollComponent.verticalNormalizedPosition != distanceToScroll)
            {
                scrollComponent.verticalNormalizedPosition = distanceToScroll;
            }
            if (scrollComponent.velocity != Vector2.zero)
            {
                scrollComponent.velocity = Vector2.zero;
            }

            ProfilerRef.End();
        }

        #endregion

        /// <summary>
        /// Destroys every ticker/slot and every actor; cached dogs are destroyed too while their
        /// cache entries remain, and UseDogCache drops such dead entries when it next meets them.
        /// </summary>
        public void ClearActors()
        {
            RemoveAll(0);
            RemoveAll(4);
        }

        #region AddCat
        /// <summary>
        /// Replays onto the CatList the state a caller set while only the placeholder existed:
        /// damage trigger, button handler, ticker init, dead state, cat type and finally the actor
        /// position.
        /// </summary>
        private void ForwardDataSentToPlaceholder(PlaceholdCatUI placeholder, CatList result, bool startDead)
        {
            if (placeholder._damageTrigger != null)
            {
                result.SetUpDamageTrigger(placeholder._damageTrigger);
            }
            result.ButtonHandler = placeholder.ButtonHandler;
            if (placeholder._tickerInit != null)
            {
                result.SetTickerInit(placeholder._tickerInit);
            }
            result.StartDead(startDead);
            result.CatType = placeholder.CatType;
            result.SetActorPos(placeholder.ActorPos, placeholder._actorPosX, placeholder._actorPosY, true);
        }

        /// <summary>
        /// Returns before the cat prefab has loaded; callers may use the CatList immediately
        /// because the placeholder records what they set until the load callback forwards it.
        /// </summary>
        public ICatUI AddCat(ActorID actorID, int listIndex, bool needsFlyingPlatform, bool startDead)
        {
            KoEvents.DispatchEvent("CLEAR_REWARDS_OFF_SCREEN");

            ProfilerRef.Begin("Add Cat");
            CatList result = new CatList();

            PlaceholdCatUI placeholder = new PlaceholdCatUI();
            // The placeholder is added first so that calls made before loading finishes are
            // captured.
            result.AddUI(placeholder);

            ICatUI button = AddButtonBlock<ICatUI>(tickerPrefab, 0, listIndex, catSlotSpacing);
            WidgetContainerRedirect cont = new WidgetContainerRedirect(this, 0);
            // This redirect is replaced again inside AddCatUIProxy, which sets the shared proxy
            // container last.
            button.SetWidgetContainer(cont);
            result.AddUI(button);

            // The proxy is the ticker button itself, registered in the sorted proxy list under
            // listIndex.
            ICatUI catUIProxy = AddCatUIProxy(listIndex, button);

            // Called by the prefab loader once loading finishes, possibly several frames later; on
            // a null prefab it only logs, so the placeholder stays in the CatList.
            Action<GameObject> LoadPrefabOverACoupleFrames = prefab =>
            {
                // Instantiate the Game Object for the new cat
                if (prefab == null)
                {
                    Debug.LogError("no prefab for resource " + actorID);
                    return;
                }

                // Actors go into container 4 and its item list, so ClearActors and Remove can find
                // them later.
                Transform parentContainerTransform = widgetContainers[4].transform;
                GameObject go = CatController.CreateGOWrapper(prefab.name,
                                                    prefab,
                                                    parentContainerTransform,
                                                    actorID);
                List<GameObject> goList = mItemLists[4];

                goList.Add(go);

                ICatUI catUI = go.GetComponent<ICatUI>();

                WidgetContainerRedirect actorContainer = new WidgetContainerRedirect(this, 4);
                catUI.SetWidgetContainer(actorContainer);
                result.AddUI(catUI);

                // The placeholder and ticker are taken out before the replay so the forwarded
                // calls run while the CatList holds the new actor UI instead of them; the ticker
                // is re-added at the end, after the actor and platform.
                result.RemoveUI(placeholder);
                result.RemoveUI(catUIProxy);
                ForwardDataSentToPlaceholder(placeholder, result, startDead);

                if (needsFlyingPlatform)
                {
                    // The flying platform is a separate tracked object in container 4, linked to
                    // the cat's controller and sharing its redirect.
                    GameObject platformGo = PlatformController.CreateGOWrapper($"platform{prefab.name}", parentContainerTransform);
                    goList.Add(platformGo);
                    ICatUI platformUI = platformGo.GetComponent<ICatUI>();
                    result.AddUI(platformUI);
                    CatController catController = go.GetComponent<CatController>();
                    catController.SetPlatformGO(platformGo);
                    platformUI.SetWidgetContainer(actorContainer);
                }

                result.AddUI(catUIProxy);
            };

            CatPrefabLoader.Get.StartCoroutine(CatPrefabLoader.Get.LoadPrefab(actorID.ToString(), LoadPrefabOverACoupleFrames));
            ProfilerRef.End();
            return result;
        }

        /// <summary>
        /// Inserts before the first proxy whose SlotIndex1 is at least catIndex: slots [0,2,5] plus
        /// 3 gives [0,2,3,5] with ListIndex 2, and a negative index is appended. ListIndex records
        /// the position at insertion only; entries shifted by later inserts keep their old value.
        /// </summary>
        private ICatUI AddCatUIProxy(int catIndex, ICatUI catUIProxy)
        {
            catUIProxy.SlotIndex1 = catIndex;
            catUIProxy.ListIndex = catIndex;
            catUIProxy.SetWidgetContainer(mCatUIProxyContainer);

            if (catIndex < 0)
            {
                catUIProxy.ListIndex = mCatUIProxies.Count;
                mCatUIProxies.Add(catUIProxy);
            }
            else
            {
                bool foundLoc = false;
                for (int i = 0; i < mCatUIProxies.Count; i++)
                {
                    ICatUI ui = mCatUIProxies[i];
                    if (ui.SlotIndex1 >= catIndex)
                    {
                        foundLoc = true;
                        mCatUIProxies.Insert(i, catUIProxy);
                        catUIProxy.ListIndex = i;
                        break;
                    }
                }

                if (!foundLoc)
                {
                    catUIProxy.ListIndex = mCatUIProxies.Count;
                    mCatUIProxies.Add(catUIProxy);
                }
            }

            return catUIProxy;
        }
        #endregion

        #region AddCatSlot

        /// <summary>
        /// The slot button is always appended to container 0, while its proxy is placed by
        /// slotIndex in the sorted slot proxy list.
        /// </summary>
        public ICatSlotUI AddCatSlot(int slotIndex)
        {
            ProfilerRef.Begin("Add Cat Slot");
            ICatSlotUI button = AddButtonBlock<ICatSlotUI>(catSlotPrefab, 0, -1, catSlotSpacing);
            WidgetContainerRedirect cont = new WidgetContainerRedirect(this, 0);
            button.SetWidgetContainer(cont);
            ProfilerRef.End();

            return AddCatSlotUIProxy(slotIndex, button);
        }
        /// <summary>
        /// Same ordering rule as AddCatUIProxy; the initial ListIndex of -1 is replaced on every
        /// path below.
        /// </summary>
        private ICatSlotUI AddCatSlotUIProxy(int catSlotIndex, ICatSlotUI catSlotUIProxy)
        {
            catSlotUIProxy.SlotIndex1 = catSlotIndex;
            catSlotUIProxy.ListIndex = -1;
            catSlotUIProxy.SetWidgetContainer(mCatSlotUIProxyContainer);

            if (catSlotIndex < 0)
            {
                catSlotUIProxy.ListIndex = mCatSlotUIProxies.Count;
                mCatSlotUIProxies.Add(catSlotUIProxy);
            }
            else
            {
                bool foundLoc = false;
                for (int i = 0; i < mCatSlotUIProxies.Count; i++)
                {
                    ICatSlotUI ui = mCatSlotUIProxies[i];
                    if (ui.SlotIndex1 >= catSlotIndex)
                    {
                        foundLoc = true;
                        mCatSlotUIProxies.Insert(i, catSlotUIProxy);
                        catSlotUIProxy.ListIndex = i;
                        break;
                    }
                }

                if (!foundLoc)
                {
                    catSlotUIProxy.ListIndex = mCatSlotUIProxies.Count;
                    mCatSlotUIProxies.Add(catSlotUIProxy);
                }
            }

            return catSlotUIProxy;
        }

        /// <summary>
        /// Unlike AddCatSlot, index places the button in container 0 and in the proxy list, so
        /// index must not exceed the current item count.
        /// </summary>
        public ICatSlotUI InsertCatSlot(int index)
        {
            ProfilerRef.Begin("Insert Cat Slot");
            ICatSlotUI button = AddButtonBlock<ICatSlotUI>(catSlotPrefab, 0, index, catSlotSpacing);
            WidgetContainerRedirect cont = new WidgetContainerRedirect(this, 0);
            button.SetWidgetContainer(cont);
            ProfilerRef.End();

            return AddCatSlotUIProxy(index, button);
        }

        #endregion

        #region Fire And Forget prefabs

        /// <summary>
        /// Instance entry point for the static overload, with no offset and no returned object.
        /// </summary>
        public void CreateAndForgetRedirect(PrefabID prefabID, ActorPosition actorPos, float destroyInSeconds, bool spawnInActorsFolder, string sortLayerName, int sortingWithinLayer)
        {
            CreateAndForget(prefabID, actorPos, Vector3.zero, destroyInSeconds, spawnInActorsFolder, sortLayerName, sortingWithinLayer);
        }


        public static void CreateAndForget(PrefabID prefabID, ActorPosition actorPos, float destroyInSeconds, bool spawnInActorsFolder, string sortLayerName, int sortingWithinLayer = 0)
        {
            CreateAndForget(prefabID, actorPos, Vector3.zero, destroyInSeconds, spawnInActorsFolder, sortLayerName, sortingWithinLayer);
        }

        /// <summary>
        /// Spawns an effect at the anchor for actorPos; the sort layer falls back to the one for
        /// that position, and a destroyInSeconds of 0 or less leaves the object alive.
        /// </summary>
        public static GameObject CreateAndForget(PrefabID prefabID, ActorPosition actorPos, Vector3 offsetPos, float destroyInSeconds, bool spawnInActorsFolder, string sortLayerName, int sortingWithinLayer = 0)
        {
            ProfilerRef.Begin("Create And Forget");

            if (string.IsNullOrEmpty(sortLayerName))
            {
                sortLayerName = CatPosLookup.GetString(actorPos);
            }

            var objLocation = CatPosLookup.GetObj(actorPos);

            GameObject result = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(prefabID), objLocation.position, Quaternion.identity);

            // Reparenting with worldPositionStays false and then setting the local position puts
            // the object at the anchor plus offsetPos in the actor folder; offsetPos has no effect
            // when this branch is skipped.
            if (spawnInActorsFolder)
            {
                result.transform.SetParent(objLocation.parent, false);
                result.transform.localScale = new Vector3(1, 1, 1);
                result.transform.localPosition = objLocation.localPosition + offsetPos;
            }

            // These scales are applied after the reset above, so they win for the listed effect
            // types.
            switch (prefabID)
            {
                case PrefabID.SpawnFX:
                    result.transform.localScale = Vector3.one * 2;
                    break;
                case PrefabID.HitFX:
                    result.transform.localScale = Vector3.one * 2;
                    break;
                case PrefabID.CatSpawnFX:
                    result.transform.localScale = Vector3.one * 30;
                    break;
            }

            if (!string.IsNullOrEmpty(sortLayerName))
            {
                UITools.SetSpriteLayer(result, sortLayerName, sortingWithinLayer);
            }

            if (destroyInSeconds > 0)
            {
                GOTweaker.DestroyInSeconds(result, destroyInSeconds);
            }

            ProfilerRef.End();
            return result;
        }

        /// <summary>
        /// Differs from the other overload by argument order: spawnPos is written as the world
        /// position after any reparenting, so actorPos only picks the parent and the sort layer.
        /// </summary>
        public static GameObject CreateAndForget(PrefabID prefabID, Vector3 spawnPos, ActorPosition actorPos, float destroyInSeconds, bool spawnInActorsFolder, string sortLayerName, int sortingWithinLayer = 0)
        {
            ProfilerRef.Begin("Create And Forget");

            if (string.IsNullOrEmpty(sortLayerName))
            {
                sortLayerName = CatPosLookup.GetString(actorPos);
            }

            var objLocation = CatPosLookup.GetObj(actorPos);

            GameObject result = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(prefabID), objLocation.position, Quaternion.identity);

            if (spawnInActorsFolder)
            {
                result.transform.SetParent(objLocation.parent, false);
                result.transform.localScale = new Vector3(1, 1, 1);
            }

            result.transform.position = spawnPos;

            switch (prefabID)
            {
                case PrefabID.SpawnFX:
                    result.transform.localScale = Vector3.one * 2;
                    break;
                case PrefabID.HitFX:
                    result.transform.localScale = Vector3.one * 2;
                    break;
                case PrefabID.CatSpawnFX:
                    result.transform.localScale = Vector3.one * 30;
                    break;
            }

            if (!string.IsNullOrEmpty(sortLayerName))
            {
                UITools.SetSpriteLayer(result, sortLayerName, sortingWithinLayer);
            }

            if (destroyInSeconds > 0)
            {
                GOTweaker.DestroyInSeconds(result, destroyInSeconds);
            }

            ProfilerRef.End();
            return result;
        }

        /// <summary>
        /// Coin, diamond and pumpkin prefabs get the amount and lifetime only when the amount is
        /// positive; other prefab ids get neither, and the object is not scheduled for destruction
        /// here.
        /// </summary>
        public void CreateCurrencyObjectAndForget(PrefabID prefabID, double currencyAmount, ActorPosition actorPos, float destroyInSeconds, bool spawnOnActor, string sortLayerName)
        {
            ProfilerRef.Begin("Create Currency Object And Forget");

            if (string.IsNullOrEmpty(sortLayerName))
            {
                sortLayerName = CatPosLookup.GetString(actorPos);
            }

            var objLocation = CatPosLookup.GetObj(actorPos);

            GameObject currencyResult = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(prefabID), objLocation.position, Quaternion.identity);

            if (currencyAmount > 0)
            {
                switch (prefabID)
                {
                    case PrefabID.CollectableCoin:
                        currencyResult.GetComponent<CollectableCoin>().SetCurrencyAmount(currencyAmount);
                        currencyResult.GetComponent<CollectableCoin>().SetDestroyTime(destroyInSeconds);
                        break;
                    case PrefabID.CollectableDiamond:
                        currencyResult.GetComponent<CollectableDiamond>().SetCurrencyAmount(currencyAmount);
                        currencyResult.GetComponent<CollectableDiamond>().SetDestroyTime(destroyInSeconds);
                        break;
                    case PrefabID.CollectablePumpkin:
                        currencyResult.GetComponent<CollectablePumpkin>().SetCurrencyAmount(currencyAmount);
                        currencyResult.GetComponent<CollectablePumpkin>().SetDestroyTime(destroyInSeconds);
                        break;
                }
            }

            if (spawnOnActor)
            {
                currencyResult.transform.SetParent(objLocation.parent, false);
                currencyResult.transform.localScale = new Vector3(1, 1, 1);
            }

            ProfilerRef.End();
        }

        /// <summary>
        /// The prefab must carry a RewardBoxDrop, since the loot string is passed to it
        /// unconditionally.
        /// </summary>
        public void CreateRewardAndForget(PrefabID prefabID, ActorPosition actorPos, bool spawnOnActor, string sortLayerName, string gachaLoot)
        {
            ProfilerRef.Begin("Create Reward and Forget");

            if (string.IsNullOrEmpty(sortLayerName))
            {
                sortLayerName = CatPosLookup.GetString(actorPos);
            }

            var objLocation = CatPosLookup.GetObj(actorPos);

            GameObject rewardResult = GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(prefabID), objLocation.position, Quaternion.identity);

            rewardResult.GetComponent<RewardBoxDrop>().SetGachaLoot(gachaLoot);

            if (spawnOnActor)
            {
                rewardResult.transform.SetParent(objLocation.parent, false);
                rewardResult.transform.localScale = new Vector3(1, 1, 1);
            }

            ProfilerRef.End();
        }

        #endregion

        #region AddDog
        /// <summary>
        /// Removes the entry and destroys the dog if it still exists; an entry Unity has already
        /// destroyed compares equal to null and is only logged.
        /// </summary>
        private void RemoveFromCache(ActorID actorID)
        {
            GameObject oldCachedActor;
            if (mCommonEnemyCache.TryGetValue(actorID, out oldCachedActor))
            {
                mCommonEnemyCache.Remove(actorID);
                if (oldCachedActor != null)
                {
                    GOTweaker.DestroyGO(ref oldCachedActor);
                }
                else
                {
                    Debug.LogWarning(actorID + " already removed from the cache");
                }
            }
        }
        /// <summary>
        /// A non-common spawn may evict one unreserved cache entry and returns null; a cached
        /// common dog is revived and returned; a full cache either reuses a random dog, changing
        /// actorID, or evicts one. Otherwise null is returned and the caller instantiates.
        /// </summary>
        private GameObject UseDogCache(ref ActorID actorID, bool isCommon, bool isHighFrequency, List<ActorID> reservedActors)
        {
            GameObject result = null;
            mDogSpawnedTotal++;
            if (!isCommon) // purge common actors eventually
            {
                if (mCommonEnemyCache.Count >= mDogCacheSize)
                {
                    Dictionary<ActorID, GameObject>.KeyCollection commonActors = mCommonEnemyCache.Keys;
                    // The loop breaks right after removing an entry because changing a Dictionary
                    // while enumerating it makes the next MoveNext throw.
                    foreach (ActorID curID in commonActors)
                    {
                        if (!reservedActors.Contains(curID))
                        {
                            RemoveFromCache(curID);
                            break;
                        }
                    }
                }
            }
            else if (mCommonEnemyCache.TryGetValue(actorID, out result))
            {
                if (result != null)
                {
                    mDogSpawnedFromCache++;
                    result.SetActive(true);
                    result.GetComponent<DogController>().ReviveFromCache();
                }
                else
                {
                    RemoveFromCache(actorID);
                    Debug.LogWarning("DOG CACHE has null object");
                }
            }
            else if (mCommonEnemyCache.Count >= mDogCacheSize)
            {
                if (isHighFrequency)
                {
                    // Range with integers excludes the maximum, so choice is 0 to Count-2; the
                    // loop below stops on key choice+1, so with 3 entries choice 0 selects the
                    // second key and choice 1 the third.
                    int choice = UnityEngine.Random.Range(0, mCommonEnemyCache.Count - 1);
                    Dictionary<ActorID, GameObject>.KeyCollection.Enumerator commonActors = mCommonEnemyCache.Keys.GetEnumerator();
                    while (commonActors.MoveNext())
                    {
                        if (choice-- < 0)
                        {
                            break;
                        }
                    }
                    mDogSpawnedFromCache++;
                    // The caller's actorID is replaced with the reused dog's id through the ref
                    // parameter.
                    actorID = commonActors.Current;
                    if (mCommonEnemyCache.TryGetValue(actorID, out result))
                    {
                        if (result != null)
                        {
                            result.SetActive(true);
                            result.GetComponent<DogController>().ReviveFromCache();
                        }
                    }
                }
                else
                {
                    Dictionary<ActorID, GameObject>.KeyCollection commonActors = mCommonEnemyCache.Keys;
                    foreach (ActorID curID in commonActors)
                    {
                        if (!reservedActors.Contains(curID))
                        {
                            RemoveFromCache(curID);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps the override by the enemy count, so an override of 7 with 5 enemies picks index 2.
        /// </summary>
        public ActorID HackForceEnemyID(ActorID normalID)
        {
            if (mEnemyIDOverride >= 0)
            {
                var allEnemies = ActorIDConst.ConstructEnemyList();
                normalID = allEnemies[mEnemyIDOverride % allEnemies.Count];
                Debug.Log("FORCE ENEMY: using enemy " + normalID);
            }

            return normalID;
        }

        public IDogUI AddDog(ActorID actorID, bool isCommon, bool isHighFrequency, float sizeScale, List<ActorID> reservedActors)
        {
            GameObject result = null;
            GameObject prefab = null;
            GameObject go = null;

            // Runs before the Null check and the prefab load, so the spawn counters include failed
            // spawns.
            result = UseDogCache(ref actorID, isCommon, isHighFrequency, reservedActors); // typically changes the actorID, but only for High Frequency cache

            ProfilerRef.Begin("Add Dog");
            Transform parentContainerTransform = widgetContainers[4].transform;
            List<GameObject> goList = mItemLists[4];

            if (actorID == ActorID.Null)
            {
                Debug.LogError("Trying to spawn ActorID.Null. This can happen if your static data has newer actors than your code. Get a coder to check in ActorID.cs");
                return null;
            }

            // The prefab is loaded only when no cached dog was revived.
            if (result == null)
            {
                prefab = CatPrefabLoader.Get.LoadPrefabDirect(actorID);
                if (prefab == null)
                {
                    Debug.LogError("no prefab for resource " + actorID);
                    return null;
                }
            }


            IDogUI result2 = null;


            if (result == null)
            {
                go = DogController.CreateGOWrapper(prefab.name,
                                                     prefab,
                                                     parentContainerTransform,
                                                     actorID,
                                                     sizeScale,
                                                     4,
                                                     this);
                if (isCommon)
                {
                    // A common dog is cached under its id, replacing any dead entry the cache held
                    // for it.
                    mCommonEnemyCache[actorID] = go;
                }
                goList.Add(go);
                result2 = go.GetComponent<IDogUI>();
            }
            else
            {
                // A revived dog is added to the list again because Remove took it out of the list
                // when it deactivated it.
                goList.Add(result);
                result2 = result.GetComponent<IDogUI>();
            }

            WidgetContainerRedirect cont = new WidgetContainerRedirect(this, 4);
            result2.SetWidgetContainer(cont);

            ProfilerRef.End();
            return result2;
        }
        #endregion

        #region AddAccomplishment
        /// <summary>
        /// Accomplishments are always appended to container 3.
        /// </summary>
        public IAccomplishmentUI AddAccomplishmentBlock()
        {
            return AddButtonBlock<IAccomplishmentUI>(accomplishmentPrefab, 3, -1, buttonSpacing);
        }

        public void ClearAccomplishmentBlocks()
        {
            // Also guards the period after OnDestroy, when mContainers is null.
            if (mContainers != null && mContainers[3] != null)
            {
                mContainers[3].RemoveAll();
            }
        }
        #endregion

        #region AddButtonBlock
        /// <summary>
        /// The same index sets the list position and the sibling position, keeping the item list
        /// and the child order aligned on inserts; an index of 0 or more must not exceed the list
        /// count.
        /// </summary>
        public UIType AddButtonBlock<UIType>(GameObject blockPrefab, int containerIndex, int index, float spacing) where UIType : IWidgetUI
        {
            ProfilerRef.Begin("Add Button Block");
            if (blockPrefab == null)
            {
                Debug.LogError("ButtonPopulator." + typeof(UIType) + " is NULL on " + gameObject.name);
                return default(UIType);
            }
            UIType result = default(UIType);
            GameObject go = GameObject.Instantiate(blockPrefab) as GameObject;

            if (go != null && null != widgetContainers[containerIndex])
            {
                List<GameObject> goList = mItemLists[containerIndex];

                if (index < 0)
                {
                    goList.Add(go);
                }
                else
                {
                    goList.Insert(index, go);
                }

                bool addToLocalTransform = false;
                // worldPositionStays false keeps the prefab's own local layout values under the
                // container.
                go.transform.SetParent(widgetContainers[containerIndex].transform, addToLocalTransform);
                go.transform.SetSiblingIndex(index);

                // The first matching component in the hierarchy becomes the returned widget and
                // gets the container's shared redirect.
                result = go.GetComponentInChildren<UIType>();
                result.SetWidgetContainer(mContainers[containerIndex]);
            }
            ProfilerRef.End();
            return result;
        }
        #endregion

        public double GetTapDamage()
        {
            return tapper.GetDamage();
        }

        #region public virtual UIBlockData<UIType> AddAtPosition
        /// <summary>
        /// Adds the instance to the container's item list and redirect; the static overload below
        /// does the instantiation and placement.
        /// </summary>
        public GameObject AddAtPosition<UIType, UIRequiredComponent>(GameObject blockPrefab, Vector3 newPosition, int containerIndex, bool addRequiredComponent, out UIType uiAccess) where UIType : class, IWidgetUI where UIRequiredComponent : Component
        {
            GameObject result = null;
            uiAccess = null;
            if (blockPrefab == null)
            {
                Debug.LogError("ButtonPopulator." + typeof(UIType) + " is NULL on " + gameObject.name);
            }
            else
            {
                result = AddAtPosition<UIType, UIRequiredComponent>(blockPrefab, widgetContainers[containerIndex].transform, newPosition, addRequiredComponent, out uiAccess);

                List<GameObject> goList = mItemLists[containerIndex];
                goList.Add(result);

                if (containerIndex < mContainers.Count)
                {
                    if (uiAccess != null)
                    {
                        uiAccess.SetWidgetContainer(mContainers[containerIndex]);
                    }
                }
                else
                {
                    Debug.LogError($"{containerIndex} index is larger than mContainers array of {mContainers.Count}");
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike AddButtonBlock, this sets the world position after parenting, and its component
        /// search includes inactive children.
        /// </summary>
        public static GameObject AddAtPosition<UIType, UIRequiredComponent>(GameObject blockPrefab, Transform parent, Vector3 newPosition, bool addRequiredComponent, out UIType uiAccess) where UIType : class, IWidgetUI where UIRequiredComponent : Component
        {
            GameObject result = GameObject.Instantiate(blockPrefab) as GameObject;

            uiAccess = null;

            if (result != null)
            {
                bool addToLocalTransform = false;
                result.transform.SetParent(parent, addToLocalTransform);
                result.transform.position = newPosition;


                UIType[] uis = result.GetComponentsInChildren<UIType>(true);
                if (uis.Length > 0)
                {
                    uiAccess = uis[0];
                }
                if (uiAccess == null && addRequiredComponent)
                {
                    // The added component is cast with as, so uiAccess stays null if the required
                    // component type does not implement UIType.
                    uiAccess = result.AddComponent<UIRequiredComponent>() as UIType;
                }
            }

            return result;
        }
        #endregion

        #region ClearContainer
        /// <summary>
        /// Walks backward, destroys each item whose root component is the same object as ui, and
        /// moves every later item up by buttonSpacing to close the gap; scanning continues, so
        /// duplicates are removed too.
        /// </summary>
        public void ClearContainer<T>(int containerIndex, T ui) where T : class
        {
            List<GameObject> goList = mItemLists[containerIndex];
            for (int i = goList.Count - 1; i >= 0; i--)
            {
                GameObject go = goList[i];
                if (go != null)
                {
                    T uiToCheck = go.GetComponent<T>();
                    if (uiToCheck != null)
                    {
                        if (uiToCheck == ui)
                        {
                            Destroy(go);
                            goList.RemoveAt(i);

                            for (int j = i; j < goList.Count; j++)
                            {
                                GameObject go2 = goList[j];
                                if (go2 != null)
                                {
                                    RectTransform rt = (RectTransform)go2.transform;
                                    rt.anchoredPosition += new Vector2(0, buttonSpacing);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops trailing entries whose root has a T component, stopping at the first non-null
        /// entry without one: [A, B(T), C(T)] loses C and B. The objects are only removed from the
        /// list, not destroyed.
        /// </summary>
        public void ClearContainer<T>(int containerIndex) where T : class
        {
            List<GameObject> goList = mItemLists[containerIndex];
            for (int i = goList.Count - 1; i >= 0; i--)
            {
                GameObject go = goList[i];
                if (go != null)
                {
                    T uiToCheck = go.GetComponent<T>();
                    if (uiToCheck != null)
                    {
                        goList.RemoveAt(i);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
        #endregion

        #region GetButtonTransforms
        /// <summary>
        /// Counts every tracked item, including inactive ones.
        /// </summary>
        public int GetNumButtons(int containerIndex)
        {
            return mItemLists[containerIndex].Count;
        }
        #endregion

        #region Reformat
        /// <summary>
        /// Stacks items downward by buttonSpacing; inactive items share the slot of the next
        /// visible one. With three items and the middle inactive, the offsets are 0, -154 and -154,
        /// and the container height becomes 154 + 154 = 308.
        /// </summary>
        public void Reformat(int containerIndex)
        {
            List<GameObject> goList = mItemLists[containerIndex];

            int visibleIndex = 0;
            float spacing = 0;
            for (int i = 0; i < goList.Count; i++)
            {
                GameObject go = goList[i];

                float localSpacing = buttonSpacing * visibleIndex;
                spacing = Mathf.Max(spacing, localSpacing);

                // Every item must have a RectTransform, or this cast throws.
                RectTransform rt = (RectTransform)go.transform;
                rt.anchoredPosition = new Vector2(0, -localSpacing);

                if (go.activeSelf)
                {
                    ++visibleIndex;
                }
            }

            if (null == widgetContainers[containerIndex])
            {
                Debug.LogError("Calling Reformat on a NULL container, index " + containerIndex);
            }
            else
            {
                RectTransform rt = (RectTransform)widgetContainers[containerIndex].transform;
                // An empty list still sizes the container to one buttonSpacing.
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, spacing + buttonSpacing);
            }
        }

        #endregion

        #region Remove/RemoveAll
        /// <summary>
        /// Destroys every item, including any cached dogs, and empties the list.
        /// </summary>
        public void RemoveAll(int containerIndex)
        {
            List<GameObject> list = mItemLists[containerIndex];
            for (int i = list.Count - 1; i >= 0; i--)
            {
                GameObject current = list[i];
                list.RemoveAt(i);
                UnityEngine.Object.Destroy(current);
            }
        }

        public void Remove(int containerIndex, IWidgetUI widgetToRemove)
        {
            if (mItemLists != null)
            {
                List<GameObject> goList = mItemLists[containerIndex];
                for (int i = goList.Count - 1; i >= 0; i--)
                {
                    GameObject current = goList[i];
                    if (current == null)
                    {
                        Debug.LogError("NULL entry in UIPopulator goList");
                    }
                    else
                    {
                        bool canRemove = false;
                        // Inactive children are searched too, so a widget inside a hidden row can
                        // still be removed.
                        IWidgetUI[] widgets = current.GetComponentsInChildren<IWidgetUI>(true);
                        for (int j = 0; j < widgets.Length; j++)
                        {
                            if (widgets[j] == widgetToRemove)
                            {
                                canRemove = true;
                                break;
                            }
                        }

                        if (canRemove)
                        {
                            goList.RemoveAt(i);

                            // Cached dogs are only deactivated so UseDogCache can revive them; any
                            // other match is destroyed. The loop stops after the first match.
                            if (mCommonEnemyCache.ContainsValue(current))
                            {
                                current.SetActive(false);
                            }
                            else
                            {
                                UnityEngine.Object.Destroy(current);
                            }
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the live sorted list; changes made by callers affect later proxy inserts.
        /// </summary>
        internal List<ICatUI> GetCatUIProxies()
        {
            return mCatUIProxies;
        }

        /// <summary>
        /// Returns the live slot proxy list, with the same sharing as GetCatUIProxies.
        /// </summary>
        internal List<ICatSlotUI> GetCatSlotUIProxies()
        {
            return mCatSlotUIProxies;
        }
    }
}

/*
 * Runs the game's store on top of the base purchase manager. Initialize loads purchase items,
 * cooldown items, time windows, discounts, shop, category, showcase and landing data from JSON
 * assets, and reads per-IAP purchase counts from PlayFab user data. PurchaseItem refuses
 * real-money items while PlayFab is logged out, then hands the purchase to the base class with
 * PurchaseCompleteIntercept chained ahead of the caller's callback. The intercept records owned
 * IDs, bumps and pushes IAP counts, dispatches events and reports analytics. GetCostAfterModifiers
 * layers any discount whose time window is active onto the base price. Owned IDs go through
 * Save/Load, and IAP counts go through PlayFab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Catastrophe;
using Quavarel;
using Quavarel.Debugging;
using Quavarel.Extensions;
using Quavarel.Managers;
using Newtonsoft.Json;
using Quavarel.Store;
using UnityEngine;

public class CatPurchaseManager : KoPurchaseManager, ILoadable, ISavableSystem
{
    // Declarations
    public const string NOT_ENOUGH_CURRENCY_EVENT = "notEnoughCurrency";
    /// <summary>
    /// Resource paths read by the Load* methods during Initialize, each parsed as a JSON list.
    /// </summary>
    public const string PURCHASE_ITEM_ASSET_PATH = "StaticData/PurchaseItems";
    public const string CD_PURCHASE_ITEM_ASSET_PATH = "StaticData/CooldownPurchaseItems";
    public const string STORE_ITEM_ADDED_TO_INVENTORY = "storeItemAddedToInventory";
    public const string PURCHASE_WINDOW_ASSET_PATH = "StaticData/PurchaseWindow";
    public const string DISCOUNT_ASSET_PATH = "StaticData/Discounts";
    public const string SHOP_DATA_ASSET_PATH = "StaticData/ShopItems";
    public const string SHOP_CATEGORY_DATA_ASSET_PATH = "StaticData/ShopCategories";
    public const string WELCOME_SHOP_ASSET_PATH = "StaticData/WelcomeShop";
    public const string SHOWCASE_DATA_ASSET_PATH = "StaticData/ShopShowcases";
    public const string IAP_ASSET_PATH = "StaticData/IAPs";
    public const string LANDING_SHOWCASE_ASSET_PATH = "StaticData/LandingShowcases";
    public const string LANDING_ASSET_PATH = "StaticData/Landing";

    /// <summary>
    /// Values matched against KoPurchaseDiscount.op in GetCostAfterModifiers; any other value is
    /// logged and leaves that discount's currency amounts as they were.
    /// </summary>
    public const string DISCOUNT_OP_PERCENT_COMPOUND = "PercentCompound";
    public const string DISCOUNT_OP_PERCENT_INCREMENTAL = "PercentIncremental";
    public const string DISCOUNT_OP_FLAT = "Flat";

    /// <summary>
    /// Set once Load has restored purchasedItemIDs from the save context.
    /// </summary>
    protected bool saveLoaded = false;
    protected bool hasRefreshIAPs = false;

    /// <summary>
    /// Shop entries left after LoadShopData has moved every CatBoxes entry into summonItems.
    /// </summary>
    public List<ShopItemData> shopItems = new List<ShopItemData>();
    public List<ShopItemData> summonItems = new List<ShopItemData>();
    public List<ShopCategoryData> shopCategories = new List<ShopCategoryData>();
    public List<LandingScreenShowcaseData> landingShowcaseData = new List<LandingScreenShowcaseData>();
    public List<LandingData> landingData = new List<LandingData>();
    /// <summary>
    /// Count of successful purchases per IAP id, mirrored to the PlayFab "PurchasedIAPs" entry;
    /// HasPurchasedIAP and HasMadeIAP treat a count above zero as bought.
    /// </summary>
    public Dictionary<string, int> purchasedIAPs = new Dictionary<string, int>();
    /// <summary>
    /// Keyed by the window id passed through StringToUInt; discounts look their windows up here at
    /// pricing time.
    /// </summary>
    public Dictionary<uint, KoTimeWindow> timeWindows = new Dictionary<uint, KoTimeWindow>();
    public MultiLock refreshIAPLock = new MultiLock();

    /// <summary>
    /// Hides the base field, so the lookups and loaders in this class work on this dictionary, not
    /// the one in KoPurchaseManager.
    /// </summary>
    protected new Dictionary<uint, KoPurchaseItem> purchaseItems = new Dictionary<uint, KoPurchaseItem>();
    /// <summary>
    /// Items that can be bought again only after a cooldown in hours; GetPurchaseItem falls back to
    /// this dictionary.
    /// </summary>
    protected Dictionary<uint, CoolDownPurchaseItem> cdPurchaseItems = new Dictionary<uint, CoolDownPurchaseItem>();
    /// <summary>
    /// IDs of items bought or granted, saved under PURCHASED_ITEM_IDS; MarkPurchaseItemAsOwned and
    /// the intercept add each ID at most once.
    /// </summary>
    protected List<string> purchasedItemIDs = new List<string>();
    protected List<KoPurchaseDiscount> purchaseDiscounts = new List<KoPurchaseDiscount>();
    public List<ShopShowcaseData> showcaseItems = new List<ShopShowcaseData>();
    protected const string PURCHASED_ITEM_IDS = "purchasedItemIDs";

    public ActorID caturdayCatToPurchase
    {
        get
        {
            // Kept in PlayerPrefs, not in the save context, so it is stored apart from Save/Load;
            // text that does not parse yields ActorID.Null.
            string raw = PlayerPrefs.GetString("CaturdayCatToPurchase", ActorID.Null.ToString());
            return Quavarel.KoTextTools.ParseEnum<ActorID>(raw, ActorID.Null);
        }
        set
        {
            PlayerPrefs.SetString("CaturdayCatToPurchase", value.ToString());
            // Flushes PlayerPrefs to disk right away, so the choice is kept even if the app closes
            // before Unity's own save.
            PlayerPrefs.Save();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Adds the Unity IAP component only if it is missing, and registers the IAP manager with
        // the loader one priority step after LoadPrority.
        if (!gameObject.GetComponent<UnityIAPManager>())
        {
            gameObject.AddComponent<UnityIAPManager>();
            KoLoader.Get.Register(KoIAPManager.Get, LoadPrority + 1);
        }
        KoDebugger.AddGeneralButton("Show Caturdays", () =>
        {
            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_caturdays");
        });
    }

    /// <summary>
    /// Get the purchase manager as a <see cref="CatPurchaseManager"/>.
    /// If an instance doesn't exist, one is created.
    /// </summary>
    public new static CatPurchaseManager Get
    {
        // The "as" cast yields null if the singleton is a KoPurchaseManager of another type.
        get { return KoSingletonManager<KoPurchaseManager>.Get as CatPurchaseManager; }
    }

    /// <summary>
    /// Attempt to get the purchase manager as a <see cref="CatPurchaseManager"/>.
    /// If an instance doesn't exist, <c>null</c> is returned.
    /// </summary>
    public new static CatPurchaseManager GetAsIs
    {
        get { return KoSingletonManager<KoPurchaseManager>.GetAsIs as CatPurchaseManager; }
    }

    /// <summary>
    /// The loaders fill the collections that the getters and purchase flow read; LoadPurchasedIAPs
    /// reads CatPlayFabManager user data at this point.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        LoadTimeWindows();
        LoadPurchaseItems();
        LoadDiscounts();
        LoadShopData();
        LoadPurchasedIAPs();
        LoadShowcaseData();
    }

    /// <summary>
    /// Replaces the listed collections with empty ones; the next Load* calls then repopulate them.
    /// </summary>
    public override void ResetData()
    {
        shopItems = new List<ShopItemData>();
        purchaseItems = new Dictionary<uint, KoPurchaseItem>();
        cdPurchaseItems = new Dictionary<uint, CoolDownPurchaseItem>();
        timeWindows = new Dictionary<uint, KoTimeWindow>();
        purchasedItemIDs = new List<string>();
        purchaseDiscounts = new List<KoPurchaseDiscount>();
        shopCategories = new List<ShopCategoryData>();
    }

    public override void Save(KoSavingContext context)
    {
        base.Save(context);
        // Only the owned-item list is written here; IAP counts are stored in PlayFab by
        // IncrementIAPCount.
        context.SaveObject(PURCHASED_ITEM_IDS, purchasedItemIDs);
    }

    public override void Load(KoLoadingContext context)
    {
        base.Load(context);
        // A save with no entry restores an empty list.
        purchasedItemIDs = context.LoadObject(PURCHASED_ITEM_IDS, new List<string>());
        saveLoaded = true;
    }

    /// <summary>
    /// Load the shop data from the <see cref="SHOP_DATA_ASSET_PATH"/>.
    /// </summary>
    protected void LoadShopData()
    {
        shopItems = KoAssetLoader.LoadJSONList<ShopItemData>(SHOP_DATA_ASSET_PATH,
            allowOverlay: true);

        // Moves CatBoxes entries out of shopItems; the --i after RemoveAt re-checks the index the
        // next entry slid into. For example, with [CatBoxes A, CatBoxes B, Other C], A moves at
        // i=0, then i returns to 0, B moves, and C stays.
        for (int i = 0; i < shopItems.Count; ++i)
        {
            if (shopItems[i].category == ShopCategory.CatBoxes)
            {
                // Appends without clearing first, so calling this twice on the same instance adds
                // the same boxes again.
                summonItems.Add(shopItems[i]);
                shopItems.RemoveAt(i);
                --i;
            }
        }

        shopCategories = KoAssetLoader.LoadJSONList<ShopCategoryData>(SHOP_CATEGORY_DATA_ASSET_PATH,
            allowOverlay: true);
    }

    /// <summary>
    /// Load the discounts from the <see cref="DISCOUNT_ASSET_PATH"/>.
    /// </summary>
    protected void LoadDiscounts()
    {
        purchaseDiscounts = KoAssetLoader.LoadJSONList<KoPurchaseDiscount>(DISCOUNT_ASSET_PATH,
            allowOverlay: true);
    }

    /// <summary>
    /// Load the purchase items from the <see cref="PURCHASE_ITEM_ASSET_PATH"/>.
    /// </summary>
    protected void LoadPurchaseItems()
    {
        // A null list means the asset could not be loaded; it is logged and the dictionary stays
        // as it was.
        List<KoPurchaseItem> loadedPurchaseItems = KoAssetLoader.LoadJSONList<KoPurchaseItem>(PURCHASE_ITEM_ASSET_PATH,
            allowOverlay: true);

        if (loadedPurchaseItems != null)
        {
            for (int i = 0; i < loadedPurchaseItems.Count; i++)
            {
                KoPurchaseItem purchaseItem = loadedPurchaseItems[i];
                // Dictionary.Add throws on a repeated key, so two items whose IDs give the same
                // StringToUInt value stop this loop.
                purchaseItems.Add(purchaseItem.ID.StringToUInt(), purchaseItem);
            }
        }
        else
        {
            Debug.LogError("[CatPurchaseManager] LoadPurchaseItems: Unable to load assets");
        }

        List<CoolDownPurchaseItem> loadedCDPurchaseItems = KoAssetLoader.LoadJSONList<CoolDownPurchaseItem>(CD_PURCHASE_ITEM_ASSET_PATH,
            allowOverlay: true);

        if (loadedCDPurchaseItems != null)
        {
            for (int i = 0; i < loadedCDPurchaseItems.Count; i++)
            {
                CoolDownPurchaseItem purchaseItem = loadedCDPurchaseItems[i];
                // Same keying as purchaseItems, and the same throw on a repeated key.
                cdPurchaseItems.Add(purchaseItem.ID.StringToUInt(), purchaseItem);
            }
        }
        else
        {
            Debug.LogError("[CatPurchaseManager] LoadCDPurchaseItems: Unable to load assets");
        }

    }

    /// <summary>
    /// Load the time windows from the <see cref="PURCHASE_WINDOW_ASSET_PATH"/>.
    /// </summary>
    protected void LoadTimeWindows()
    {
        var loadedPruchaseWindows = KoAssetLoader.LoadJSONList<KoTimeWindow>(PURCHASE_WINDOW_ASSET_PATH,
            allowOverlay: true);

        if (loadedPruchaseWindows != null)
        {
            for (int i = 0; i < loadedPruchaseWindows.Count; ++i)
            {
                KoTimeWindow window = loadedPruchaseWindows[i];
                // Unlike the purchase item loaders, a repeated window id is logged and skipped, so
                // the first window with that id is kept.
                if (!timeWindows.ContainsKey(window.id.StringToUInt()))
                {
                    timeWindows.Add(window.id.StringToUInt(), window);
                }
                else
                {
                    Debug.LogError(string.Format("[CatPurchaseManager] LoadTimeWindows: The time window `{0}` has already been loaded", window.id));
                }
            }
        }
        else
        {
            Debug.LogError("[CatPurchaseManager] LoadTimeWindows: Unable to load assets");
        }
    }

    protected void LoadPurchasedIAPs()
    {
        // Any failure, such as a missing "PurchasedIAPs" key or bad JSON, falls back to an empty
        // count table.
        try
        {
            string loadedString = CatPlayFabManager.Get.userData["PurchasedIAPs"];
            purchasedIAPs = JsonConvert.DeserializeObject<Dictionary<string, int>>(loadedString);
        }
        catch
        {
            purchasedIAPs = new Dictionary<string, int>();
        }
    }

    protected void LoadShowcaseData()
    {
        showcaseItems = KoAssetLoader.LoadJSONList<ShopShowcaseData>(SHOWCASE_DATA_ASSET_PATH,
            allowOverlay: true);

        landingShowcaseData = KoAssetLoader.LoadJSONList<LandingScreenShowcaseData>(LANDING_SHOWCASE_ASSET_PATH,
            allowOverlay: true);

        // Loaded without allowOverlay, unlike the other assets.
        landingData = KoAssetLoader.LoadJSONList<LandingData>(LANDING_ASSET_PATH);

    }
    #region Getters

    /// <summary>
    /// Gets the IAPStore as a <see cref="KoIAPManager"/>.
    /// </summary>
    public override IIAPStore IAPStore { get { return KoIAPManager.Get; } }

    /// <summary>
    /// Gets the shop items.
    /// </summary>
    public IEnumerator<ShopItemData> ShopItems
    {
        get
        {
            // If we are in the tutorial, only yield Cat Box sales
            if (!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial)
            {
                for (int i = 0; i < summonItems.Count; ++i)
                {
                    if (summonItems[i].category == ShopCategory.CatBoxes)
                    {
                        yield return summonItems[i];
                    }
                }
            }
            else
            {
                foreach (ShopItemData item in shopItems)
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// Iterates summonItems directly, with no quest check.
    /// </summary>
    public IEnumerator<ShopItemData> SummonItems
    {
        get
        {
            foreach (ShopItemData item in summonItems)
            {
                yield return item;
            }
        }
    }

    public IEnumerable<LandingScreenShowcaseData> GetVisibleLandingShowcases()
    {
        for (int i = 0; i < landingShowcaseData.Count; ++i)
        {
            var landingData = landingShowcaseData[i];
            var shopItemData = landingData.shopItem;
            // A showcase needs a shop item whose CalculateAvailability is true.
            if (shopItemData != null && shopItemData.CalculateAvailability())
            {
                KoPurchaseItemContext context = GetPurchaseItemContext(shopItemData.PurchaseItem);
                KoIAPDefinition iapCost = shopItemData.PurchaseItem != null ? Get.IAPStore.GetIAPDefinition(shopItemData.PurchaseItem.UnmodifiedCost.iapID) : null;
                // It is shown if there is no purchase context, the item has never been bought, or
                // its IAP is consumable. A bought non-consumable is hidden.
                if (context == null || context.timesPurchased <= 0 || (iapCost != null && iapCost.productType == KoIAPDefinition.ProductType.Consumable))
                {
                    yield return landingData;
                }
            }
        }
    }

    public List<ShopItemData> GetSummonItems()
    {
        List<ShopItemData> newList = new List<ShopItemData>();
        return newList;
    }

    public override IEnumWallet SecureWallet
    {
        // Null when no PlayerInfo singleton exists, so callers must handle a missing wallet.
        get { return KoSingletonManager<PlayerInfo>.Exists ? KoSingletonManager<PlayerInfo>.Get.SecureWallet : null; }
    }

    /// <summary>
    /// Makes an item purchasable again: removes its owned ID and IAP count, then resets its
    /// context. The default DateTime in the context puts any cooldown far in the past.
    /// </summary>
    public void RemoveItemFromPurchasedList(KoPurchaseItem item)
    {
        purchasedItemIDs.Remove(item.ID);

        if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
        {
            // Removes the whole count for the IAP locally; nothing is pushed to PlayFab here.
            purchasedIAPs.Remove(item.UnmodifiedCost.iapID);
        }

        KoPurchaseItemContext context = GetPurchaseItemContext(item);
        if (context != null)
        {
            context.lastTimeInteracted = context.lastTimePurchased = new DateTime();
            context.timesPurchased = context.timesInteracted = 0;
        }
    }

    /// <summary>
    /// Searches regular shop items first, then summon items; the first entry with a matching id
    /// wins, and null is returned if none matches.
    /// </summary>
    public ShopItemData GetShopItemData(string shopItemID)
    {
        ShopItemData data = null;
        for (int i = 0; i < shopItems.Count; ++i)
        {
            ShopItemData potential = shopItems[i];
            if (potential != null && potential.id == shopItemID)
            {
                data = potential;
                break;
            }
        }

        if (data == null)
        {
            for (int i = 0; i < summonItems.Count; ++i)
            {
                ShopItemData potential = summonItems[i];
                if (potential != null && potential.id == shopItemID)
                {
                    data = potential;
                    break;
                }
            }
        }
        return data;
    }

    public ShopItemData GetSummonShopItemData(string shopItemID)
    {
        ShopItemData data = null;
        for (int i = 0; i < summonItems.Count; ++i)
        {
            ShopItemData potential = summonItems[i];
            if (potential != null && potential.id == shopItemID)
            {
                data = potential;
                break;
            }
        }
        return data;
    }

    /// <summary>
    /// Returns the first category entry matching the enum, or null.
    /// </summary>
    public ShopCategoryData GetShopCategoryData(ShopCategory category)
    {
        ShopCategoryData data = null;
        for (int i = 0; i < shopCategories.Count; ++i)
        {
            ShopCategoryData potential = shopCategories[i];
            if (potential != null && potential.category == category)
            {
                data = potential;
                break;
            }
        }

        return data;
    }

    /// <summary>
    /// Builds a new list on each access, so changes to it do not reach the dictionary.
    /// </summary>
    public List<KoPurchaseItem> GetPurchaseItems { get { return new List<KoPurchaseItem>(purchaseItems.Values); } }

    /// <summary>
    /// Gets the time window with the specified id. If it doesn't exist, then `null` is returned.
    /// </summary>
    public KoTimeWindow GetTimeWindow(string itemWindowID)
    {
        KoTimeWindow window = null;

        if (itemWindowID != null)
        {
            // A null id skips the lookup and returns null.
            timeWindows.TryGetValue(itemWindowID.StringToUInt(), out window);
        }

        return window;
    }

    /// <summary>
    /// Gets the purchase item with the specified id, if it does not exist then `null` is returned.
    /// </summary>        
    public KoPurchaseItem GetPurchaseItem(string purchaseItemID)
    {
        KoPurchaseItem item = null;
        // Regular items take precedence; the cooldown dictionary is checked only when no regular
        // item has that key.
        purchaseItems.TryGetValue(purchaseItemID.StringToUInt(), out item);
        if (item == null)
        {
            CoolDownPurchaseItem cdItem = null;
            cdPurchaseItems.TryGetValue(purchaseItemID.StringToUInt(), out cdItem);
            item = cdItem;
        }
        return item;
    }

    public CoolDownPurchaseItem GetCoolDownItem(string purchaseItemID)
    {
        CoolDownPurchaseItem item = null;
        cdPurchaseItems.TryGetValue(purchaseItemID.StringToUInt(), out item);
        return item;
    }

    /// <summary>
    /// Picks a weighted random cooldown item among those whose cooldown has run out. Items with a
    /// null cooldown are never eligible.
    /// </summary>
    public CoolDownPurchaseItem GetAnAvailableCoolDownItem()
    {
        CoolDownPurchaseItem item = null;
        List<int> weights = new List<int>();
        List<CoolDownPurchaseItem> validOptions = new List<CoolDownPurchaseItem>();
        cdPurchaseItems.ForEachValue((value) =>
        {
            bool timeOut = false;
            if (value.cooldown != null)
            {
                KoPurchaseItemContext context = Get.GetPurchaseItemContext(value);
                // The cooldown counts in hours from the last purchase. For example, bought at
                // 10:00 with cooldown 6, the item is eligible from 16:00 local time.
                DateTime nextTime = context.lastTimePurchased.AddHours((double)value.cooldown);
                timeOut = nextTime <= DateTime.Now;
            }
            if (timeOut)
            {
                weights.Add(value.weight);
                validOptions.Add(value);
            }
        });

        // The weights list runs in step with validOptions, because both are filled in the same
        // branch.
        item = MathTools.GetRandom(validOptions, weights);
        return item;
    }

    #endregion

    public override Cost GetCostAfterModifiers(KoPurchaseItem purchaseItem, double scalar = 1)
    {
        // The base price is fetched without the scalar; the scalar is applied once, after all
        // discounts.
        Cost modifiedCost = new Cost(base.GetCostAfterModifiers(purchaseItem));

        for (int i = 0; i < purchaseDiscounts.Count; ++i)
        {
            KoPurchaseDiscount discount = purchaseDiscounts[i];
            KoTimeWindow window = GetTimeWindow(discount.timeWindowID);

            // A discount with no window, or an unknown window id, always applies; one whose window
            // requires internet also needs the sideloader connection.
            bool validTime = (window == null || window.IsActive(MainGame.GameNow));
            bool validSideLoadRequirement = (window == null || !window.requiresInternet || KoAssetLoader.HasInternetConnectionViaSideloader);

            // Discounts chain in list order: each one that matches reprices the output of the one
            // before it.
            if (validTime && validSideLoadRequirement && discount.purchaseItemIDs.Contains(purchaseItem.ID))
            {
                Cost newCost = new Cost();
                modifiedCost.Currencies.ForEach((string key, double value) =>
                {
                    Modifier modifier = Modifier.Identity();
                    // Each currency amount starts as the Flat part with a compounding factor of 1.
                    // The discount then adds to Flat, multiplies the compound factor, or adds to
                    // the incremental percent.
                    modifier.PercentCompounding = 1;
                    modifier.Flat += value;

                    switch (discount.op)
                    {
                        case DISCOUNT_OP_FLAT:
                            modifier.Flat += discount.value;
                            break;

                        case DISCOUNT_OP_PERCENT_COMPOUND:
                            modifier.PercentCompounding *= discount.value;
                            break;

                        case DISCOUNT_OP_PERCENT_INCREMENTAL:
                            modifier.PercentIncrementing += discount.value;
                            break;

                        default:
                            Debug.LogErrorFormat("[CatPurchaseManager] Unknown discount operator \"{0}\"", discount.op);
                            break;
                    }

                    // Whatever Modifier.Result produces is clamped at zero, so no discount can
                    // give a negative price.
                    newCost[key] = Math.Max(modifier.Result, 0);
                });
                modifiedCost = newCost;
            }
        }
        return modifiedCost * scalar;
    }

    public double GetCurrencyAmount(string currency)
    {
        // Enum.Parse throws if the name is not a CurrencyType member; negative balances are
        // reported as 0.
        CurrencyType type = (CurrencyType)Enum.Parse(typeof(CurrencyType), currency);
        double amount = KoSingletonManager<PlayerInfo>.Get.GetCurrency(type);
        return Math.Max(amount, 0);
    }

    /// <summary>
    /// Regular items award each reward through CatRewardManager and return false; other reward
    /// behaviours defer to the base class. Either way, the item is then marked owned and
    /// STORE_ITEM_ADDED_TO_INVENTORY is dispatched.
    /// </summary>
    public override bool GiveItem(KoPurchaseItem item)
    {
        bool dataChanged = false;
        if (item.RewardBehaviour == KoPurchaseRewardBehaviour.Regular)
        {
            for (int i = 0; i < item.Rewards.Count; ++i)
            {
                KoReward reward = item.Rewards[i];

                // Gacha Star Effect
                RewardCategory type = ((string)reward.Category).ParseEnum((RewardCategory?)RewardCategory.NotAwardable);
                if (type == RewardCategory.Tier1 || type == RewardCategory.CatTier2 || type == RewardCategory.CatTier3 ||
                    type == RewardCategory.CatTier4 || type == RewardCategory.CatTier5)
                {
                    // The GachaStar boost applies only to items paid with an IAP. The modifier
                    // result is truncated to int, added to the tier, and capped at CatTier5. For
                    // example, CatTier4 with a result of 2.0 becomes CatTier5.
                    if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
                    {
                        Modifier modifier = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("GachaStar");
                        int starAdd = (int)modifier.Result;
                        type += starAdd;
                        if (type > RewardCategory.CatTier5)
                        {
                            type = RewardCategory.CatTier5;
                        }
                        reward.Category = type.ToString();
                    }
                }

                // A failed award is logged, and the loop goes on with the remaining rewards.
                if (!CatRewardManager.Get.Award(reward))
                {
                    Debug.LogErrorFormat("[CatPurchaseManager] GiveItem: Could not give the reward \"{0}\"", reward.ID ?? "[???]");
                }
            }
        }
        else
        {
            dataChanged = base.GiveItem(item);
        }

        MarkPurchaseItemAsOwned(item.ID);
        KoEvents.DispatchEvent(STORE_ITEM_ADDED_TO_INVENTORY, item);
        return dataChanged;
    }

    /// <summary>
    /// Purchases a given <see cref="KoPurchaseItem"/>. Use this method to begin the transaction
    /// process for buying a purchase item.
    /// </summary>
    /// <param name="item">The item that is being purchased. If this value is null then <paramref name="callback"/> is forced invoked immediately with a result code of 1003.</param>
    /// <param name="purchaseLocation">Where the purchase item is being purchased. This is useful for analytics (e.g. "ShopPanel", "PotionShopPanel", "GachaPurchasePanel", etc.).</param>
    /// <param name="callback">An optional callback. The callback will be invoked at the conclusion of the transaction, regardless of its outcome (success or failure).</param>
    public override void PurchaseItem(KoPurchaseItem item, string purchaseLocation, PurchaseCompleteCallback callback, double scalar = 1)
    {
        if (item != null)
        {
            // Items with no iapID go through even when PlayFab is logged out; IAP items need a
            // login so the transaction can be validated.
            if (string.IsNullOrEmpty(item.UnmodifiedCost.iapID) || CatPlayFabManager.Get.IsLoggedIn)
            {
                KoEvents.DispatchEvent("Purchase_Attempted", item, purchaseLocation);
                // Combining the delegates runs PurchaseCompleteIntercept before the caller's
                // callback; a null callback leaves only the intercept.
                base.PurchaseItem(item, purchaseLocation, new PurchaseCompleteCallback(PurchaseCompleteIntercept) + callback, scalar);
            }
            else
            {
                KoLogger.LogError("Shop", "[CatPurchaseManager] PurchaseItem: PlayFab is not connected and can not validate transactions");
                if (callback != null)
                {
                    // Result code 1102 reports that no PlayFab login was present; the base
                    // purchase is never started.
                    callback(item, purchaseLocation, new KoPurchaseResult() { resultCode = 1102 }, scalar);
                }
            }
        }
        else
        {
            if (callback != null)
            {
                // Result code 1003 reports a null item.
                callback(item, purchaseLocation, new KoPurchaseResult() { resultCode = 1003 }, scalar);
            }
        }
    }

    public List<string> GetPurchasedItemIDs()
    {
        // Returns a copy, so callers cannot change the saved list.
        return new List<string>(purchasedItemIDs);
    }

    public void MarkPurchaseItemAsOwned(string purchaseItemID)
    {
        if (!purchasedItemIDs.Contains(purchaseItemID))
        {
            purchasedItemIDs.Add(purchaseItemID);
        }
    }

    public bool HasPurchasedIAP(string iapID)
    {
        int amount = 0;
        if (iapID != null)
        {
            purchasedIAPs.TryGetValue(iapID, out amount);
        }
        // A null id or an unknown IAP gives false.
        return amount > 0;
    }

    public override KoPurchaseItem GetItemForIAPID(string iapMasterID)
    {
        KoPurchaseItem itemWithIAP = null;
        // Only regular purchase items are searched; the first item whose base cost carries the
        // iapID is returned, else null.
        foreach (KoPurchaseItem item in purchaseItems.Values)
        {
            if (item.UnmodifiedCost != null && item.UnmodifiedCost.iapID == iapMasterID)
            {
                itemWithIAP = item;
                break;
            }
        }
        return itemWithIAP;
    }

    /// <summary>
    /// This callback is automatically invoked after every purchase attempt (<see cref="KoPurchaseManager.PurchaseItem(KoPurchaseItem, string, PurchaseCompleteCallback, double)"/>).
    /// </summary>
    ///  <param name="purchaseLocation">The location being where the purchase occured.</param>
    protected void PurchaseCompleteIntercept(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar = 1)
    {
        // Runs after every attempt made through PurchaseItem. When the cost has more than one
        // currency, the last one enumerated supplies currencyType and cost, and Enum.Parse throws
        // on a key that is not a CurrencyType name.
        bool isIAP = !string.IsNullOrEmpty(item.UnmodifiedCost.iapID);

        CurrencyType currencyType = CurrencyType.Null;
        double cost = 0;
        item.UnmodifiedCost.Currencies.ForEach((key, amount) =>
        {
            currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), key);
            cost = amount * scalar;
        });

        // Analytics track only currency purchases; IAP attempts are reported through the
        // Purchase_* events.
        if (!isIAP)
        {
            AnalyticsManager.EconomyPurchaseAttempted(item.ID,
                                                      item.AnalyticsContext,
                                                      currencyType,
                                                      cost);
        }
        if (result.IsSuccessful)
        {
            if (!purchasedItemIDs.Contains(item.ID))
            {
                purchasedItemIDs.Add(item.ID);
            }

            if (isIAP)
            {
                // Read before IncrementIAPCount, so firstIAP is true only when no IAP had a count
                // above zero before this purchase.
                bool firstIAP = !Get.HasMadeIAP();
                IncrementIAPCount(item.UnmodifiedCost.iapID);
                KoEvents.DispatchEvent("Purchase_Made", item, result, firstIAP, purchaseLocation);
            }
            else
            {
                AnalyticsManager.EconomyPurchaseSuccessful(item.ID,
                       currencyType,
                       cost);
            }
        }
        else
        {
            if (isIAP)
            {
                KoEvents.DispatchEvent("Purchase_Failed", item, result.resultCode, purchaseLocation);
            }
            else
            {
                string resultCodeName = PurchaseResultConstants.GetResultCodeName(result.resultCode);
                AnalyticsManager.EconomyPurchaseFailed(item.ID,
                       resultCodeName,
                       currencyType,
                       cost);

                // Result code 1001 additionally raises NOT_ENOUGH_CURRENCY_EVENT with the item,
                // result and scalar.
                if (result.resultCode == 1001)
                {
                    KoEvents.DispatchEvent(NOT_ENOUGH_CURRENCY_EVENT, item, result, scalar);
                }
            }
        }
    }

    public bool HasMadeIAP()
    {
        if (purchasedIAPs != null && purchasedIAPs.Count > 0)
        {
            foreach (KeyValuePair<string, int> iap in purchasedIAPs)
            {
                if (iap.Value > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    protected void IncrementIAPCount(string iap)
    {
        int amount = 0;
        if (purchasedIAPs.TryGetValue(iap, out amount))
        {
            // Pre-increments, so a stored count of 2 becomes 3.
            purchasedIAPs[iap] = ++amount;
        }
        else
        {
            purchasedIAPs[iap] = 1;
        }
        // Pushes the whole table as indented JSON under the same "PurchasedIAPs" key that
        // LoadPurchasedIAPs reads.
        CatPlayFabManager.Get.PushSaveAtPath("PurchasedIAPs", JsonConvert.SerializeObject(purchasedIAPs, Formatting.Indented));
    }

    /// <summary>
    /// Gets the replacement values so that when a string is localized, the text shown reflects real-world value.
    /// </summary>
    /// <param name="cost">The cost of the purchase item.</param>
    /// <param name="replacements">The string replacements that should be made.</param>
    /// <param name="macros">The cost's macros. These macros can be used when localizing a text string.</param>
    public static void GetReplacementsForCost(Cost cost, out Dictionary<string, string> replacements,
        out Dictionary<string, double> numbers, out HashSet<string> macros)
    {
        Dictionary<string, double> defaultNumbers = new Dictionary<string, double>();
        replacements = new Dictionary<string, string>();
        macros = new HashSet<string>();
        numbers = null;

        // Start every currency type's amount at its default
        KoMathTools.EnumForEach<CurrencyType>((currencyType) =>
        {
            // Every CurrencyType gets an "amount_<name>" entry of 0, so a localized string that
            // names any currency still resolves.
            defaultNumbers["amount_" + currencyType.ToString()] = 0;
        });

        numbers = defaultNumbers;

        #region Cost replacements
        if (cost != null)
        {
            // Special macro for Cost with no currency cost	
            if (cost.IsFree())
            {
                numbers["amount"] = 0;
                macros.Add("FREE");
            }
            else
            {
                foreach (KeyValuePair<string, double> pair in cost.Currencies)
                {
                    // Only the five listed keys set the translated "currency" replacement, and
                    // with several currencies the last one wins. For example, {Hard: 50} gives
                    // currency = Translate("hard_currency"), amount_Hard = 50, amount = 50 and the
                    // macro "Hard".
                    switch (pair.Key)
                    {
                        case "Soft":
                            replacements["currency"] = CatLocalizationManager.Get.Translate("soft_currency");
                            break;
                        case "Hard":
                            replacements["currency"] = CatLocalizationManager.Get.Translate("hard_currency");
                            break;
                        case "Prestige":
                            replacements["currency"] = CatLocalizationManager.Get.Translate("prestige_currency");
                            break;
                        case "AdCurrency":
                            replacements["currency"] = CatLocalizationManager.Get.Translate("media_currency");
                            break;
                        case "Event":
                            replacements["currency"] = CatLocalizationManager.Get.Translate("event_currency");
                            break;
                    }
                    numbers["amount_" + pair.Key] = pair.Value;
                    numbers["amount"] = pair.Value;
                    macros.Add(pair.Key);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Converts string price into a double amount and returns a string formatted price. This method can be used to scale a currency (by default it multiplies by 100).
    /// </summary>
    /// <param name="price">Original price in the form of a string.</param>
    /// <param name="priceDouble">The price after multiplying by <paramref name="scalar"/> as a <see cref="double"/>.</param>
    /// <param name="newPriceString">The price after multiplying by <paramref name="scalar"/> as a string.</param>
    /// <param name="scalar">The amount to multiply the price by, e.g. *100.</param>
    /// <param name="precision">The precision of the price string.</param>
    /// <returns>`bool` - If the conversion was successful.</returns>
    public static bool ConvertPriceToDouble(string price, out double priceDouble, out string newPriceString, double scalar = 1, int precision = 2)
    {
        bool converted = false;
        double priceAsDouble = 0;
        string numberString = string.Empty;
        string prefix = string.Empty;
        string postfix = string.Empty;
        bool digitDidNotAppear = false;
        bool didFoundDecimal = false;

        // Scans right to left. The first comma or period met becomes the decimal point, and any
        // later ones are dropped. Non-digits seen after a digit go to prefix, and those seen
        // before any digit go to postfix.
        for (int i = price.Length - 1; i >= 0; --i)
        {
            if (char.IsDigit(price[i]))
            {
                numberString = price[i] + numberString;
                digitDidNotAppear = true;
            }
            else if (price[i] == ',' || price[i] == '.')
            {
                if (!didFoundDecimal)
                {
                    // For example, "$1,234.56" gives numberString "1234.56" and prefix "$". The
                    // period is taken as the decimal point, and the comma is skipped.
                    numberString = '.' + numberString;
                    didFoundDecimal = true;
                }
            }
            else if (digitDidNotAppear)
            {
                prefix += price[i];
            }
            else
            {
                postfix += price[i];
            }

        }

        if (!string.IsNullOrEmpty(numberString))
        {
            // Parsed with the invariant culture to match the '.' inserted above. With no digits,
            // converted stays false and priceDouble becomes 0.
            converted = double.TryParse(numberString, NumberStyles.Float, CultureInfo.InvariantCulture, out priceAsDouble);
        }

        priceDouble = priceAsDouble * scalar;
        // The "N" format uses the current culture, so with comma grouping and scalar 1 the example
        // comes back as "$1,234.56".
        newPriceString = prefix + (priceDouble).ToString("N" + precision) + postfix;

        return converted;
    }
}

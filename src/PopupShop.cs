/*
 * Drives a shop popup whose tabs group category lists of purchasable items, and reacts to purchase
 * results. OnInitialize reads an optional starting tab and a flag from its arguments, collects the
 * child tab and category components, and registers event listeners. It then hides tabs that the
 * tutorial quest or empty categories rule out, starts a coroutine that marks tabs holding unseen
 * items, and binds a wallet animator. StartPurchase stores the caller's callback and hands the
 * store a delegate from OnPurchaseComplete, which closes the wait popup, shows result popups,
 * forwards the result, dispatches events and refreshes the categories. Update feeds the wallet
 * animator the currency that belongs to the active tab.
 */
using Catastrophe;
using Gacha;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupShop : UIPopupBase, ITabController, IEventListener, IShopManager {
    /// <summary>
    /// Event names sent through KoEvents; the two purchase events are dispatched by the completion
    /// delegate, and SHOP_OPEN_TAB is listened for to switch tabs.
    /// </summary>
    public const string ITEM_PURCHASED = "shopEntryItemPurchased";
    public const string ITEM_FAILED_TO_PURCHASE = "shopEntryItemFailedToPurchase";
    public const string SHOP_OPEN_TAB = "shopOpenTab";
    public const string TAB_MEDIA_OPEN = "tabMediaOpen";
    public const string DONT_TRIGGER_COUNT_ANIM = "DONT_TRIGGER_COUNT_ANIM";
    public const string SHOP_OPEN = "SHOP_OPEN";

    /// <summary>
    /// Tab constants are positions in tabEntries and in the category-present array; each shared
    /// value (0 and 1) can appear only once as a case label in a switch.
    /// </summary>
    public const int TAB_SHOP = 0;
    public const int TAB_SUMMONING = 0; // Backcompat, summoning is merged under shop now
    public const int TAB_SPECIAL = 1;
    public const int TAB_CURRENCY = 1; // Backcompat, currency is merged under special now
    public const int TAB_MEDIA = 2;
    public const int TAB_PRESTIGE = 3;
    public const int TAB_EVENT = 4;

    public const string SHOP_RESULT_LOC = "shop_result";
    public const string SHOP_SUCCESSFUL_LOC = "shop_successful";
    public const string SHOP_FAILED_LOC = "shop_failed";

    /// <summary>
    /// When true, every purchase result, successful or not, triggers a rebuild of buffs and
    /// abilities and an UPDATE_GLOBAL_DAMAGE_INFO event.
    /// </summary>
    public virtual bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

    public IUIManager UIManager { get { return Manager; } }

    [SerializeField]
    protected ScrollRect scrollRect;
    [SerializeField]
    protected CostComponent wallet;

    /// <summary>
    /// -1 means no tab chosen yet; SetActiveTab checks the range before reading the previous tab's
    /// name, and Update maps out-of-range values to CurrencyType.Null.
    /// </summary>
    protected int activeTab = -1;
    protected List<ShopCategoryEntry> categories = new List<ShopCategoryEntry>();
    protected List<TabEntry> tabEntries = new List<TabEntry>();

    /// <summary>
    /// Non-null only while a wait popup is up for a purchase with an IAP id;
    /// OnStoreProductsRefreshed skips its refresh during that time.
    /// </summary>
    protected UITHandle<UIEntityBase> waitHandle;
    /// <summary>
    /// Set on each StartPurchase call and invoked by the completion delegate, so a later purchase
    /// replaces the callback of an earlier one.
    /// </summary>
    protected KoPurchaseManager.PurchaseCompleteCallback purchaseCallback;

    /// <summary>
    /// Comes from the second initialization argument; AnimateAndClose reads it together with
    /// catBought, which a successful purchase sets.
    /// </summary>
    private bool fromCatabase = false;
    private bool catBought = false;

    private WalletCountAnimator walletAnim;

    /// <summary>
    /// Despawned and cleared whenever a tab is opened through the SHOP_OPEN_TAB event.
    /// </summary>
    public UIHandle InfoPopup = null;

    /// <summary>
    /// args[0] must be a boxed int and args[1] a boxed bool when present, since the unboxing casts
    /// throw otherwise; with no arguments the shop opens on tab 0.
    /// </summary>
    public override void OnInitialize(params object[] args) {
        base.OnInitialize(args);

        int tab = 0;
        if (args.Length >= 1) {
            tab = (int)args[0];
        }

        if (args.Length >= 2) {
            fromCatabase = (bool)args[1];
        }

        // Passing true also collects inactive children, so tabs and categories disabled in the
        // hierarchy are still found.
        tabEntries = new List<TabEntry>(GetComponentsInChildren<TabEntry>(true));

        categories = new List<ShopCategoryEntry>(GetComponentsInChildren<ShopCategoryEntry>(true));

        KoEvents.RegisterEventListener(SHOP_OPEN_TAB, this, OpenTab);
        KoEvents.RegisterEventListener("storeItemAddedToInventory", this, Refresh);

        // SHOP_OPEN is dispatched here on opening and again by AnimateAndClose on closing.
        KoEvents.DispatchEvent(SHOP_OPEN);

        // During the tutorial quest only the first tab survives; RemoveAt with i-- keeps the loop
        // on the entry that slides into the freed slot. Every surviving tab sets activeTab to the
        // requested tab, so if that index lies past the list, no entry is selected.
        for (int i = 0; i < tabEntries.Count; i++) {
            TabEntry tabEntry = tabEntries[i];
            bool shown = true;
            if (CatDialogueManager.IsInTutorialQuest) {
                if (i != TAB_SHOP) {
                    shown = false;
                }
            }

            if (shown == false) {
                tabEntry.gameObject.SetActive(false);
                tabEntries.RemoveAt(i--);
                continue;
            }

            tabEntry.Initialize(this);
            tabEntry.IsSelected = i == tab;
            activeTab = tab;
        }

        // Sized to at least TAB_EVENT + 1 (5) so each category case can set its flag even when the
        // tutorial left fewer tabs; the hiding loop reads only indices below tabEntries.Count.
        bool[] shopCategoryPresent = new bool[Math.Max(tabEntries.Count, TAB_EVENT + 1)];
        for (int i = 0; i < categories.Count; i++) {
            ShopCategoryEntry category = categories[i];
            category.Initialize(this);

            // Each category marks its tab only when it has entries; Offer counts toward the shop
            // tab here.
            switch (category.Category) {
            case ShopCategory.Merchant:
            case ShopCategory.StarterPacks:
            case ShopCategory.CatBoxes:
            case ShopCategory.LTO:
            case ShopCategory.Offer:
                if (category.HasEntries) shopCategoryPresent[TAB_SHOP] = true;
                break;
            case ShopCategory.Hard:
            case ShopCategory.Soft:
            case ShopCategory.PermanentBuffs:
            case ShopCategory.Rainbow:
            case ShopCategory.ShopNoCategory:
                if (category.HasEntries) shopCategoryPresent[TAB_SPECIAL] = true;
                break;
            case ShopCategory.PrestigeBuffs:
            case ShopCategory.PrestigeCats:
                if (category.HasEntries) shopCategoryPresent[TAB_PRESTIGE] = true;
                break;
            case ShopCategory.MediaCats:
                if (category.HasEntries) shopCategoryPresent[TAB_MEDIA] = true;
                break;
            case ShopCategory.EventGeneral:
                if (category.HasEntries) shopCategoryPresent[TAB_EVENT] = true;
                break;
            // NotSet and unlisted categories are logged and mark no tab.
            case ShopCategory.NotSet:
            default:
                {
                    Debug.LogError("Unexpected category " + category.Category);
                    break;
                }
            }
        }

        // Tabs with no filled category are deactivated but stay in tabEntries, so list positions
        // keep matching the tab constants.
        for (int i = 0; i < tabEntries.Count; i++) {
            if (shopCategoryPresent[i] == false) {
                tabEntries[i].gameObject.SetActive(false);
            }
        }

        StartCoroutine(SlowLoadComponents());

        
        Refresh();

        // startup wallet anim
        if (walletAnim != null)
        {
            walletAnim.ShutDown();
            walletAnim = null;
        }

        walletAnim = new WalletCountAnimator();
        walletAnim.Init(wallet);
    }
		
	/// <summary>
	/// Walks the store's items one per frame, using the enumerator inside a using block so it is
	/// disposed when the walk ends. An item raises a tab notification only when the player has not
	/// seen its id, it requires notification, and it is currently available. Tabs past index 0 are
	/// bounds-checked because the tutorial can leave only one tab; a tab hidden for lacking entries
	/// is still in the list and can still be notified.
	/// </summary>
	private IEnumerator SlowLoadComponents()
	{
		using(var it = CatPurchaseManager.Get.ShopItems)
		{
			while(it.MoveNext())
			{
				var itemData = it.Current;
				if (!PlayerInfo.Get.seenShopID.Contains(itemData.id))
				{
					if (itemData.requiresNotification)
					{
						if (itemData.CalculateAvailability())
						{
							if (itemData.category == ShopCategory.CatBoxes ||
								itemData.category == ShopCategory.LTO ||
								itemData.category == ShopCategory.Merchant ||
								itemData.category == ShopCategory.StarterPacks)
							{
								tabEntries[TAB_SHOP].Notify();
							}
							else if (itemData.category == ShopCategory.Hard ||
								itemData.category == ShopCategory.Soft ||
								itemData.category == ShopCategory.PermanentBuffs ||
								itemData.category == ShopCategory.Rainbow ||
								itemData.category == ShopCategory.ShopNoCategory)
							{
								if (TAB_SPECIAL < tabEntries.Count) tabEntries[TAB_SPECIAL].Notify();
							}
							else if (itemData.category == ShopCategory.PrestigeCats ||
									 itemData.category == ShopCategory.PrestigeBuffs)
							{
								if (TAB_PRESTIGE < tabEntries.Count) tabEntries[TAB_PRESTIGE].Notify();
							}
							else if (itemData.category == ShopCategory.MediaCats)
							{
								if (TAB_MEDIA < tabEntries.Count) tabEntries[TAB_MEDIA].Notify();
							}
							else if (itemData.category == ShopCategory.EventGeneral)
							{
								if (TAB_EVENT < tabEntries.Count) tabEntries[TAB_EVENT].Notify();
							}
						}
					}
				}
				// Yields after every item, notifying or not, so a list of 40 items takes 40 frames
				// to finish.
				yield return new WaitForEndOfFrame();
			}
		}
	}

    /// <summary>
    /// Shuts the wallet animator down before base teardown so it holds no work past the popup's
    /// life.
    /// </summary>
    protected override void OnDestroy() {
        if (walletAnim != null)
        {
            walletAnim.ShutDown();
            walletAnim = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Every frame with a wallet bound, the animator receives the frame time and the currency
    /// matching the active tab. Shop and special map to Hard, and any other value, such as -1,
    /// leaves CurrencyType.Null.
    /// </summary>
    public void Update() {
        if (wallet) {
            CurrencyType eselected = CurrencyType.Null;
            switch (activeTab) {
            case TAB_SUMMONING:
            case TAB_SPECIAL:
                eselected = CurrencyType.Hard;
                break;
            case TAB_PRESTIGE:
                eselected = CurrencyType.Prestige;
                break;
            case TAB_MEDIA:
                eselected = CurrencyType.AdCurrency;
                break;
            case TAB_EVENT:
                eselected = CurrencyType.Event;
                break;
            }

            if (walletAnim != null)
            {
                walletAnim.Update(Time.deltaTime, eselected);
            }

        }
    }

    /// <summary>
    /// Refreshes every collected category, including those under hidden tabs.
    /// </summary>
    public void Refresh() {
        foreach (ShopCategoryEntry category in categories) {
            category.Refresh();
        }
    }

    /// <summary>
    /// Dispatches TabChange with the new and previous tab names, then selects only the given entry.
    /// If that entry is not in tabEntries, activeTab keeps its old value. Opening the media tab
    /// while the media notifier flag is set also dispatches TAB_MEDIA_OPEN.
    /// </summary>
    public void SetActiveTab(TabEntry tabEntry) {
        string previousTabName = (activeTab >= 0 && activeTab < tabEntries.Count) ? tabEntries[activeTab].name : string.Empty;
        KoEvents.DispatchEvent("TabChange", new object[]{tabEntry.name, previousTabName});

        for (int i = 0; i < tabEntries.Count; i++) {
            TabEntry currentTab = tabEntries[i];

            currentTab.IsSelected = currentTab == tabEntry;
            if (currentTab == tabEntry) {
                activeTab = i;
            }
        }

        if ((activeTab == TAB_MEDIA) && PlayerInfo.Get.showMediaNotifier) {
            KoEvents.DispatchEvent(TAB_MEDIA_OPEN);
        }

        Refresh();

        // A zero normalized position scrolls the list back to its left and bottom edges on every
        // tab change.
        if (scrollRect) {
            scrollRect.normalizedPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Centers item indexOfSelf of section indexOfParent in the popup's own scroll rect.
    /// </summary>
    public void ScrollToObject(int indexOfParent, int indexOfSelf) {
        HorizontalCenterOnObjectsActiveChildAtIndex(scrollRect, indexOfParent, indexOfSelf);
    }

    /// <summary>
    /// Computes a horizontal offset for a target item, in content pixels, inside the first active
    /// child of the content. That child's layout gives the left padding and the gap between
    /// sections, and each section keeps its items under its second child. Example: padding 10,
    /// spacing 5, item widths 100, target (0, 1) gives posValue 10 + 105 = 115 and obValue 100, and
    /// CENTER makes it 165.
    /// </summary>
    public void HorizontalCenterOnObjectsActiveChildAtIndex(ScrollRect scrollRect, int indexOfParent, int indexOfSelf, ScrollRectJustification justification = ScrollRectJustification.CENTER) {
        RectTransform trt = (RectTransform)scrollRect.transform;
        RectTransform rt = scrollRect.content;
        for (int i = 0; i < rt.transform.childCount; i++) {
            if (rt.transform.GetChild(i).gameObject.activeSelf) {
                rt = rt.transform.GetChild(i).GetComponent<RectTransform>();
                break;
            }
        }
        HorizontalOrVerticalLayoutGroup parentLayout = rt.GetComponent<HorizontalOrVerticalLayoutGroup>();

        float posValue = 0f;
        float obValue = 0f;

        posValue += parentLayout.padding.left;

        // The section index i counts inactive children too, so indexOfParent refers to hierarchy
        // order, not visible order.
        for (int i = 0; i < rt.childCount; i++) {
            Transform child = rt.GetChild(i);
            if (!child.gameObject.activeSelf) {
                continue;
            }

            Transform container = child.GetChild(1);
            HorizontalOrVerticalLayoutGroup containerLayout = container.GetComponent<HorizontalOrVerticalLayoutGroup>();
            for (int j = 0; j < container.childCount; j++) {
                RectTransform srt = (RectTransform)container.GetChild(j);
                if (!srt.gameObject.activeSelf) {
                    continue;
                }

                float srtWidth = srt.rect.width;
                if (parentLayout != null) {
                    srtWidth += parentLayout.spacing;
                }

                // In every section up to indexOfParent, items before indexOfSelf add their width
                // and spacing; the item at indexOfSelf sets obValue and ends the section, and the
                // last section reached decides obValue.
                if (i <= indexOfParent) {
                    if (j < indexOfSelf) {
                        posValue += srtWidth;
                    } else if (j == indexOfSelf) {
                        // Item width is measured without the section's own spacing, e.g. 105 - 5 =
                        // 100 when both spacings are 5.
                        obValue = srtWidth - containerLayout.spacing;
                    } else {
                        break;
                    }
                } else {
                    break;
                }
            }

            if (i >= indexOfParent) {
                break;
            }
            posValue += parentLayout.spacing;
        }

        // CENTER adds half the item width. LEFT adds half the viewport width, and RIGHT subtracts
        // it and then adds the full item width.
        switch (justification) {
        case ScrollRectJustification.LEFT:
            posValue += trt.rect.width / 2;
            break;
        case ScrollRectJustification.CENTER:
            posValue += obValue / 2;
            break;
        case ScrollRectJustification.RIGHT:
            posValue -= trt.rect.width / 2;
            posValue += obValue;
            break;
        default:
            Debug.LogError("Unused justification in HorizontalCenter. Defaulting to Center.");
            posValue += obValue / 2;
            break;
        }
        
        // Inside the scrollable range the offset becomes a normalized value: with viewport 300,
        // content 1000 and posValue 165, (165 - 150) / 700 ≈ 0.021. Offsets below half the
        // viewport clamp to 0 and offsets past the far bound clamp to 1; a value exactly on either
        // bound leaves the position as it was.
        if (posValue > trt.rect.width / 2 && posValue < rt.rect.width - (trt.rect.width / 2)) {
            float center = posValue - trt.rect.width / 2;
            float normalizedPosition = center / (rt.rect.width - trt.rect.width);
            scrollRect.horizontalNormalizedPosition = normalizedPosition;
        } else {
            if (posValue < trt.rect.width / 2) {
                scrollRect.horizontalNormalizedPosition = 0;
            } else if (posValue > rt.rect.width - (trt.rect.width / 2)) {
                scrollRect.horizontalNormalizedPosition = 1;
            }
        }
    }

    /// <summary>
    /// A wait popup appears only for items with an IAP id, and that popup's handle is what later
    /// delays store refreshes. The callback is stored before the purchase starts so the completion
    /// delegate can reach it even if the store answers at once.
    /// </summary>
    public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1.0f, KoPurchaseManager.PurchaseCompleteCallback callback = null) {
        purchaseCallback = callback;
        if (!String.IsNullOrEmpty(item.UnmodifiedCost.iapID)) {
            IUIPrototype waitPopup = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
            waitHandle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(waitPopup, new object[]{ CatLocalizationManager.Get.Translate("ui_please_wait") });
        }

        CatPurchaseManager.Get.PurchaseItem(item, OnPurchaseComplete(shopItem), purchaseScaler);
    }

    /// <summary>
    /// Parameter 0 is the tab index, 0 when missing; an index past the list switches nothing, but
    /// InfoPopup is still despawned.
    /// </summary>
    protected void OpenTab(EventParamsInfo epi) {
        int tab = epi.GetParameter<int>(0, 0);
        if (tab < tabEntries.Count) {
            SetActiveTab(tabEntries[tab]);
        }

        if (InfoPopup != null)
        {
            GlobalUI.Get.FullscreenUI.DespawnHandle(InfoPopup);
            InfoPopup = null;
        }
    }

    /// <summary>
    /// Asks the player first, and only while the box can still give a reward under
    /// CatOwnedRestriction; otherwise nothing is shown. It waits one frame at a time until the
    /// yes/no popup closes, and on yes starts the gacha and hands this shop to the summon page.
    /// </summary>
    protected IEnumerator OpenGachas(GachaBoxData gach, int amount)
    {
        // check for duplicates
        string title = CatLocalizationManager.Get.Translate("roll_free_cats_title");
        string desc = CatLocalizationManager.Get.Translate("roll_free_cats_desc");
        string buttonText = CatLocalizationManager.Get.Translate("roll_free_cats_button");

        if (GachaponManager.Get.GetRandomReward(gach.id, new CatOwnedRestriction()).HasValue)
        {
            IUIPrototype protoYesNo = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
            UITHandle<PopupSimpleYesNo> handleYesNo = GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(protoYesNo, new object[] { title, desc, buttonText });

            while (handleYesNo.isAlive)
            {
                yield return new WaitForEndOfFrame();
            }

            if (handleYesNo.Entity.GetReturnValue<bool>(0))
            {
                UIHandle uiHandle = MainGameBehaviour.Get.mMainGame.StartGacha(gach);



                SummonPagePopup iHandle = uiHandle.entity as SummonPagePopup;
                iHandle.SetupShopManager(this);

                // Check amount
                if (GachaponManager.Get.GetRandomReward(gach.id, new CatOwnedRestriction()).HasValue)
                {
                    // Caps the roll at what the box still holds: a request for 10 with 3 left
                    // rolls 3, and a null amount leaves the request as it is.
                    int? vbleft = GachaponManager.Get.GetAmountAvailable(gach.id);
                    if (vbleft.HasValue && vbleft < amount)
                    {
                        amount = GachaponManager.Get.GetAmountAvailable(gach.id).Value;
                    }

                }
                iHandle.SetSummonedCats(MainGameBehaviour.Get.mMainGame.GachaRoll(gach, amount));
            }

        }
    }

    /// <summary>
    /// Returns a closure that captures shopItem, so each purchase completes against the shop entry
    /// it started from. The order is: close the wait popup, show popups for IAP items, call the
    /// stored callback, dispatch events and show single-reward popups, rebuild buffs if configured,
    /// and refresh.
    /// </summary>
    protected KoPurchaseManager.PurchaseCompleteCallback OnPurchaseComplete(ShopItemData shopItem) {
        return delegate(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar) {

            if (waitHandle != null) {
                waitHandle.Entity.Close();
                waitHandle = null;
            }



            if (item != null) {

                KoLogger.Log("Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));

                // Popups in this branch cover only items with an IAP id; other items are handled
                // after the stored callback.
                if (!String.IsNullOrEmpty(item.UnmodifiedCost.iapID)) {
                    string title = CatLocalizationManager.Get.Translate(SHOP_RESULT_LOC);
                    string desc = CatLocalizationManager.Get.Translate(result.IsSuccessful ? SHOP_SUCCESSFUL_LOC : SHOP_FAILED_LOC);
                    string button = result.IsSuccessful ? "ui_popup_purchase_successful" : "ui_popup_simple_okay";
                    if (result.IsSuccessful) {
                        // Hard-currency purchases show a purchase-complete popup whose text takes
                        // numbers from the rewards.
                        if(shopItem.category == ShopCategory.Hard)
                        {
                            var strings = new Dictionary<string, string>();
                            
                            var numbers = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

                            desc = CatLocalizationManager.Get.Translate("shop_purchased_item", strings, numbers);
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_complete", desc.ToUpper(), shopItem.spriteID, shopItem.atlasID);
                        }
                        else
                        {

                            // With several rewards, the first gachapon reward opens its box
                            // through OpenGachas in place of the confirmation popup; any later
                            // gachapon rewards are not opened here.
                            if (item.Rewards.Count > 1) {
                                bool hasGachaponReward = false;
                                IUIPrototype protoConfirm = GlobalUI.Get.MainUI.GetPrototype(button);

                                for (int i = 0; i < item.Rewards.Count; i++) {
                                    if (item.Rewards[i].Category == RewardCategory.Gachapon.ToString()) {
                                        GachaBoxData box = GachaponManager.Get.GetGachaBoxData(item.Rewards[i].Item);
                                        StartCoroutine(OpenGachas(box, (int)item.Rewards[i].Quantity));
                                        hasGachaponReward = true;
                                        break;
                                    }
                                }
                                if (!hasGachaponReward) {
                                    GlobalUI.Get.FullscreenUI.Spawn(protoConfirm, title, desc);
                                }
                            }

                        }

                    } else {
                        Dictionary<string, double> numbers = new Dictionary<string, double>();
                        numbers["resultCode"] = (double)result.resultCode;
                        // The result code is padded to four digits, so code 42 looks up
                        // "purchase_failed_code_0042", falling back to the unknown-code text when
                        // that key is absent.
                        string key = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
                        if (!CatLocalizationManager.Get.HasKey(key)) {
                            key = "purchase_failed_unknown_code";
                        }
                        desc = CatLocalizationManager.Get.Translate(key, null, numbers);

                        // A failed purchase closes any open summon page panel before the failure
                        // popup appears.
                        if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                        {
                            GlobalUI.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                        }

                        GlobalUI.Get.FullscreenUI.Spawn(button, title, desc);
                    }
                }
            }

            // The caller's callback runs after the IAP popups and before the purchase events, for
            // both outcomes and for a null item.
            if (purchaseCallback != null) {
                purchaseCallback(item, purchaseLocation, result, scalar);
            }

            if (item != null) {
                if (result.IsSuccessful) {
                    // Sends the first item, the item id, the IAP id and the currency spent.
                    KoEvents.DispatchEvent(ITEM_PURCHASED, item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);

                    Dictionary<string, string> strings;
                    Dictionary<string, double> numbers = null;
                    string descTranslationLoc = string.Empty;
                    strings = new Dictionary<string, string>();

                    numbers = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

                    // Single-reward purchases get a purchase-complete popup chosen by the reward:
                    // event currency, rain gold, prestige buff or permanent buff.
                    if (item.Rewards.Count <= 1) {
                        if (item.Rewards[0].Item.ToString() == "Event")
                        {
                            strings["amount"] = CatLocalizationManager.Get.FormatNumber(item.Rewards[0].Quantity, "N0");

                            descTranslationLoc = "shop_purchased_item_event";
                            string desc = CatLocalizationManager.Get.Translate(descTranslationLoc, strings, numbers);
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_complete", desc.ToUpper(), shopItem.spriteID, shopItem.atlasID);
                        }
                        else if (item.Rewards[0].Category.ToString() == "RainGold")
                        {
                            // The shown amount is the location's RainGold curve value times the
                            // quantity, e.g. 2500 × 4 = 10000.
                            strings["amount"] = CatLocalizationManager.Get.FormatNumber(ModifierManager.Get.GetCurveValue("RainGold", LocationManager.Get.LocationNumber) * item.Rewards[0].Quantity, "N0");

                            descTranslationLoc = "shop_purchased_item_soft";
                            string desc = CatLocalizationManager.Get.Translate(descTranslationLoc, strings, numbers);
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_complete", desc.ToUpper(), shopItem.spriteID, shopItem.atlasID);
                        }
                        else if (item.AnalyticsContext == "PrestigeBuff")
                        {
                            // desc
                            string desc = CatLocalizationManager.Get.Translate(shopItem.descriptionLoc, strings, numbers);
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_complete", desc.ToUpper(), shopItem.spriteID, shopItem.atlasID);
                        }
                        else if (item.Rewards[0].Category.ToString() == "PermanentBuff") {                            
                            // The localization key is the item id without "shop_buff_", e.g.
                            // "shop_buff_speed" becomes "speed".
                            string id = item.ID;
                            id = id.Replace("shop_buff_", string.Empty);
                            string desc = CatLocalizationManager.Get.Translate(id, strings);
                            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_purchase_complete", desc.ToUpper(), shopItem.spriteID, shopItem.atlasID);
                        }
                    }

                    // Set on any successful purchase, whatever the item, and read when the popup
                    // closes.
                    catBought = true;
                } else {
                    KoEvents.DispatchEvent(ITEM_FAILED_TO_PURCHASE, item.FirstItem, item.ID);

                    // Code 1001 and results in the 2000 family get no popup here; other failures
                    // show the generic failure popup only while an internet connection is
                    // reported.
                    if ((result.resultCode == 1001) || PurchaseResultConstants.AreSameResultFamily(result.resultCode, 2000)) {
                    } else if (KoAssetLoader.HasInternetConnectionViaSideloader) {
                        string title = CatLocalizationManager.Get.Translate(SHOP_RESULT_LOC);
                        string desc = CatLocalizationManager.Get.Translate(SHOP_FAILED_LOC);

                        GlobalUI.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc);
                    }

                    if (GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel")) {
                        GlobalUI.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                    }
                }
            }

            if (ShouldReconstructBuffsAndAbilitiesOnPurchase)
            {
                CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
            }

            // Categories are refreshed after every result so ownership and prices shown match the
            // new state.
            Refresh();
        };
    }

    public override void AnimateAndClose() {
        if (fromCatabase && catBought) {
        }

        // Dispatches SHOP_OPEN again on closing before the base close animation runs.
        KoEvents.DispatchEvent(SHOP_OPEN);

        base.AnimateAndClose();
    }

    /// <summary>
    /// Refreshes the categories only when no purchase wait popup is showing; otherwise it just logs
    /// a warning.
    /// </summary>
    protected void OnStoreProductsRefreshed(EventParamsInfo epi) {
        if (waitHandle == null) {
            KoLogger.Log("Store products refreshed, refreshing shop");
            Refresh();
        } else {
            KoLogger.LogWarning("Store products refreshed but a purchase was in progress, refresh is delayed");
        }
    }
}

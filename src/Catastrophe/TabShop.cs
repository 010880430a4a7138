/*
 * Shop tab popup that builds one section per configured shop category, scrolls to a requested
 * category and runs purchases through the purchase manager. OnInitialize must run first: it
 * registers refresh and scroll listeners, creates the entries and reports a tab-change event.
 * StartPurchase stores the caller's callback, shows a wait popup for items with an IAP id and
 * hands the purchase manager a completion delegate built by OnPurchaseComplete. That delegate
 * closes the wait popup, shows result popups, forwards to the stored callback, raises purchase
 * events for items without an IAP id and can rebuild buffs and abilities.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe.DataTables;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine.UI;
using Quavarel.Store;
using Quavarel.Extensions;
using UnityEngine;

#endregion

namespace Catastrophe
{
    public class TabShop : UIPopupBase, IShopManager, IEventListener
    {
        /// <summary>
        /// Event name that scrolls the shop; its first parameter is the target category, defaulting
        /// to Merchant when absent.
        /// </summary>
        public const string SCROLL_SHOP = "scroll_shop";

        /// <summary>
        /// Raised only for purchases without an IAP id: purchased carries first item, ID, IAP id
        /// and currency spent; failed carries first item and ID.
        /// </summary>
        public const string ITEM_PURCHASED = "shopEntryItemPurchased";
        public const string ITEM_FAILED_TO_PURCHASE = "shopEntryItemFailedToPurchase";

        public const string DONT_TRIGGER_COUNT_ANIM = "DONT_TRIGGER_COUNT_ANIM";

        /// <summary>
        /// Localization keys for the title and the success or failure text of result popups.
        /// </summary>
        public const string SHOP_RESULT_LOC = "shop_result";
        public const string SHOP_SUCCESSFUL_LOC = "shop_successful";
        public const string SHOP_FAILED_LOC = "shop_failed";

        public const string SHOP_OPEN = "SHOP_OPEN";
        public const string SHOP_OPEN_TAB = "shopOpenTab";

        [Header("General"), SerializeField]
        protected Transform headerContainer;
        [SerializeField]
        protected ScrollRect scrollRect;

        /// <summary>
        /// Category sections in the order of the purchase manager's category list, minus skipped
        /// ones; filled by InitializeEntries.
        /// </summary>
        protected List<ShopCategoryEntry> entries = new List<ShopCategoryEntry>();

        /// <summary>
        /// Wait popup shown while a purchase with an IAP id is pending; reset to null once the
        /// completion delegate closes it.
        /// </summary>
        protected UITHandle<global::Quavarel.UI.UIEntityBase> waitHandle;

        /// <summary>
        /// Caller's completion callback; only one is held, so each StartPurchase replaces the
        /// previous one.
        /// </summary>
        protected KoPurchaseManager.PurchaseCompleteCallback purchaseCallback;

        /// <summary>
        /// True only when the time window named by the caturday_time_window static variable exists
        /// and is active at local current time; a missing window gives false.
        /// </summary>
        public static bool IsCaturday
        {
            get
            {
                KoTimeWindow window = CatPurchaseManager.Get.GetTimeWindow(KoSingletonManager<StaticVariables>.Get.GetString("caturday_time_window"));

                return window != null && window.IsActive(DateTime.Now);
            }
        }

        protected override void Awake()
        {
            // The canvas group is hidden before the base Awake runs.
            HideCanvasGroup();
            base.Awake();
        }

        /// <summary>
        /// Optional args: [0] a ShopCategory to scroll to, [1] the previous screen name, [2] where
        /// the visit came from; the last two feed the TabChange event.
        /// </summary>
        public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);

            // Drops the in and out animations held by the base popup.
            inAnimation = null;
            outAnimation = null;

            // Any completed purchase elsewhere refreshes every entry.
            KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);

            KoEvents.RegisterEventListener(SCROLL_SHOP, this, epi => { CentreCategory(epi.GetParameter(0, ShopCategory.Merchant)); });

            InitializeEntries();

            // Centring is repeated after a fixed-update wait in addition to the immediate call
            // below, so it runs again once the newly created entries have had time to settle.
            if (args.Length > 0)
            {
                StartCoroutine(CentreCategoryNextFrame((ShopCategory)args[0]));
            }

            Refresh();

            // Defaults used when args are missing; with a category the screen becomes e.g.
            // "tabShop_Merchant".
            string analyticsScreen = "tabShop";
            string previousScreen = "tabMenu";
            string analyticsLogFrom = "organic";

            ShopCategory category;

            if (args.Length > 0)
            {
                category = (ShopCategory)args[0];
                CentreCategory(category);

                analyticsScreen = "tabShop_" + category;
            }
            else
            {
                // Without arguments the first entry's category is taken, so at least one entry
                // must exist here.
                category = entries[0].categoryData.category;
            }

            if (args.Length > 1)
            {
                previousScreen = (string)args[1];
            }
            if (args.Length > 2)
            {
                analyticsLogFrom = (string)args[2];
            }

            KoEvents.DispatchEvent("TabChange", analyticsScreen, previousScreen, analyticsLogFrom);
        }

        /// <summary>
        /// Waits for the next fixed-update step, then centres on the category.
        /// </summary>
        private IEnumerator CentreCategoryNextFrame(ShopCategory category)
        {
            yield return new WaitForFixedUpdate();

            CentreCategory(category);
        }

        /// <summary>
        /// Instantiates one section per category from the Resources prefab named by its prefabID
        /// and parents it under the header container; entries are appended, so calling this twice
        /// would duplicate sections.
        /// </summary>
        private void InitializeEntries()
        {
            IList<ShopCategoryData> categories = CatPurchaseManager.Get.shopCategories;

            for (int i = 0; i < categories.Count; i++)
            {
                ShopCategoryData category = categories[i];

                // Null categories and the CatBoxes category never get a section.
                if (category != null && category.category == ShopCategory.CatBoxes) continue;
                
                if (category != null)
                {
                    GameObject tempContainerPrefab = Resources.Load<GameObject>(category.prefabID);

                    // A missing prefab is skipped without error.
                    if (tempContainerPrefab)
                    {
                        GameObject prefab = Instantiate(tempContainerPrefab);
                        // Passing false keeps the prefab's local layout instead of its world
                        // position.
                        prefab.transform.SetParent(this.headerContainer, false);

                        ShopCategoryEntry entry = prefab.GetComponent<ShopCategoryEntry>();
                        entry.SetData(this, category);

                        entries.Add(entry);
                    }
                }
            }
        }

        public void Refresh()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Refresh();
            }
        }

        /// <summary>
        /// Scrolls so the first active entry of the given category sits at the top; NotSet, an
        /// unknown category or an inactive entry leave the scroll untouched.
        /// </summary>
        public void CentreCategory(ShopCategory category)
        {
            if (category == ShopCategory.NotSet)
            {
                return;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                ShopCategoryEntry entry = entries[i];

                if (entry && entry.isActiveAndEnabled && entry.categoryData.category == category)
                {
                    this.scrollRect.VerticalCenterOnObject(entry.transform, ScrollRectJustification.TOP);
                    break;
                }
            }
        }

        public override void AnimateAndClose()
        {
            base.AnimateAndClose();
        }

        /// <summary>
        /// Exposes the base popup's Manager.
        /// </summary>
        public IUIManager UIManager
        {
            get
            {
                return this.Manager;
            }
        }

        /// <summary>
        /// When true, every completed purchase, successful or not, rebuilds buffs and abilities and
        /// dispatches UPDATE_GLOBAL_DAMAGE_INFO.
        /// </summary>
        public virtual bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

        public void ScrollToObject(int indexOfParent, int indexOfSelf)
        {
        }

        public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
        {
            this.purchaseCallback = callback;

            // Only items with an IAP id get a wait popup; it stays up until the completion
            // delegate closes it.
            if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
            {
                IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
                this.waitHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(prototype, CatLocalizationManager.Get.Translate("ui_please_wait"));
            }

            // OnPurchaseComplete runs while the arguments are evaluated, so entries refresh before
            // the purchase request is made; the class name is passed as the purchase location.
            CatPurchaseManager.Get.PurchaseItem(item, this.GetType().Name, OnPurchaseComplete(shopItem), purchaseScaler);
        }

        /// <summary>
        /// Refreshes entries, then returns the delegate that handles one purchase result for
        /// shopItem.
        /// </summary>
        protected KoPurchaseManager.PurchaseCompleteCallback OnPurchaseComplete(ShopItemData shopItem)
        {
            this.Refresh();

            return delegate (KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar)
            {
                // Closing the wait popup first keeps it from lingering behind any result popup.
                if (this.waitHandle != null)
                {
                    this.waitHandle.Entity.Close();
                    this.waitHandle = null;
                }

				// IAP items get result popups here; items without an IAP id are handled further
				// down.
				if (item != null) {
					KoLogger.Log ("Store", string.Format ("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName (result.resultCode)));

					if (!string.IsNullOrEmpty (item.UnmodifiedCost.iapID)) {
						string title = CatLocalizationManager.Get.Translate (SHOP_RESULT_LOC);
						string message = CatLocalizationManager.Get.Translate (result.IsSuccessful ? SHOP_SUCCESSFUL_LOC : SHOP_FAILED_LOC);
                        string prototype = result.IsSuccessful ? "ui_popup_purchase_result" : "ui_popup_simple_okay";

						// A successful IAP shows a popup only when the shop item asks for one.
						if (result.IsSuccessful) {
							if (shopItem.hasPurchaseResultPopup) {
                                // Hard-category items show "shop_purchased_item" filled from the
                                // rewards' number table, upper-cased; the sprite is the purchase
                                // atlas sprite when purchaseAtlasID is set, otherwise the normal
                                // one.
                                if (shopItem.category == ShopCategory.Hard)
                                {
                                    Dictionary<string, string> descReplacements = new Dictionary<string, string>();
                                    Dictionary<string, double> descReplacementsNumeric = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

                                    message = CatLocalizationManager.Get.Translate("shop_purchased_item", descReplacements, descReplacementsNumeric);

                                    KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", message.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                                }
                                else
                                {
                                    // Other categories show a popup only with more than one reward
                                    // and none of them a Gachapon reward; a single-reward item
                                    // gets no popup here.
                                    if (item.Rewards.Count > 1)
                                    {
                                        bool foundGachapon = false;
                                        IUIPrototype proto = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype(prototype);
                                        for (int i = 0; i < item.Rewards.Count; i++)
                                        {
                                            if (item.Rewards[i].Category == RewardCategory.Gachapon.ToString())
                                            {
                                                foundGachapon = true;
                                                break;
                                            }
                                        }
                                        if (!foundGachapon)
                                        {
                                            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(proto, message, string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), title);
                                        }
                                    }
                                }
							}
						} else {
                            // The failure text key is built from the result code padded to four
                            // digits, e.g. code 42 gives "purchase_failed_code_0042", falling back
                            // to the unknown-code key when that key is missing.
                            Dictionary<string, double> replacements = new Dictionary<string, double>();
                            replacements["resultCode"] = result.resultCode;

                            string bannedPrefix = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));

                            if (!CatLocalizationManager.Get.HasKey(bannedPrefix))
                            {
                                bannedPrefix = "purchase_failed_unknown_code";
                            }

                            // The numeric replacement lets the text show the raw result code.
                            message = CatLocalizationManager.Get.Translate(bannedPrefix, null, replacements);

                            // An open summon page panel is removed before the failure popup
                            // appears.
                            if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                            {
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                            }

                            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(prototype, title, message);
						}
					}
				}

				// The caller's callback runs after IAP popups but before the events and reward
				// popups below.
				if (this.purchaseCallback != null) {
					this.purchaseCallback (item, purchaseLocation, result, scalar);
				}

				// Items without an IAP id are paid with currency; success raises ITEM_PURCHASED
				// and shows a reward popup, failure raises ITEM_FAILED_TO_PURCHASE.
				if (item != null && string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
				{
					/* GENERIC REWARD POPUP AFTER SPENDING CURRENCY */

					if (result.IsSuccessful) {
						KoEvents.DispatchEvent (ITEM_PURCHASED, item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);

						Dictionary<string, string> descReplacements = new Dictionary<string, string>();
						Dictionary<string, double> descReplacementsNumeric = null;
						string descLoc = string.Empty;

						descReplacements = new Dictionary<string, string>();

						descReplacementsNumeric = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

						// Only single-reward items get a reward popup; the checks run in order and
						// the first match wins.
						if (item.Rewards.Count <= 1) {
							// Event rewards show the quantity formatted with no decimals.
							if (item.Rewards [0].Item.ToString () == RewardItem.Event.ToString ()) {
								descReplacements ["amount"] = CatLocalizationManager.Get.FormatNumber (item.Rewards [0].Quantity, "N0");

								descLoc = "shop_purchased_item_event";

								string msg7 = CatLocalizationManager.Get.Translate (descLoc, descReplacements, descReplacementsNumeric);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", msg7.ToUpper (), string.IsNullOrEmpty (shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas (shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas (shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.Rewards [0].Category.ToString () == "Currency") {
                                UnityEngine.Sprite currencySprite = null;
                                // A currency name matching no case leaves the sprite null.
                                switch (item.Rewards[0].Item.ToString()) {
                                    case "Soft":
                                        currencySprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "gold_comp_1");
                                        break;
                                    case "Hard":
                                        currencySprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "diamonds_2");
                                        break;
                                    case "Event":
                                        currencySprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/Event_Box", "event_stack");
                                        break;
                                    case "Media":
                                        currencySprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "ad_currency");
                                        break;
                                    case "Prestige":
                                        currencySprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/store_atlas", "prestige_01");
                                        break;
                                }
								
								string amount;
								string unit;
								// FriendlyNum splits the quantity into a number and a unit, which
								// fill the amount and scale slots.
								FriendlyNum num = new FriendlyNum (false);

								num.CreateString (item.Rewards[0].Quantity, out amount, out unit);
								// The currency name key is the item lower-cased plus a suffix,
								// e.g. "Soft" gives "soft_currency"; the combined currency text
								// then becomes the item slot of "round_reward".
								descReplacements.Add ("currency", KoSingletonManager<KoLocalizationManager>.Get.Translate (item.Rewards [0].Item.ToLower () + "_currency"));
								descReplacements.Add ("amount", amount);
								descReplacements.Add ("scale", unit);
								descReplacements ["item"] = KoSingletonManager<KoLocalizationManager>.Get.Translate ("currency_text", descReplacements);

								descLoc = "round_reward";

								string msg15 = CatLocalizationManager.Get.Translate (descLoc, descReplacements, descReplacementsNumeric);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", msg15.ToUpper (), currencySprite, KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.Rewards[0].Category.ToString() == RewardCategory.Gachapon.ToString()) {

								// Gachapon rewards look up the box data by reward item to get its
								// sprite and localized name.
								GachaBoxData data = KoSingletonManager<GachaponManager>.Get.GetGachaBoxData (item.Rewards [0].Item);

								UnityEngine.Sprite boxSprite = KoAssetLoader.LoadSpriteFromAtlas (data.spriteAtlas, data.sprite);

								descReplacements.Add ("amount", CatLocalizationManager.Get.FormatNumber (item.Rewards [0].Quantity, "N0"));
								descReplacements.Add ("box", KoSingletonManager<KoLocalizationManager>.Get.Translate (data.id));
								descReplacements ["item"] = KoSingletonManager<KoLocalizationManager>.Get.Translate ("gacha_box_quantity", descReplacements);

								string msg19 = KoSingletonManager<KoLocalizationManager>.Get.Translate ("round_reward", descReplacements);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", msg19.ToUpper (), boxSprite, KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.Rewards [0].Category.ToString () == "RainGold") {
								// RainGold amount is the RainGold curve value at the current
								// location number times the quantity, e.g. 250 × 2 shows "500".
								descReplacements ["amount"] = CatLocalizationManager.Get.FormatNumber (KoSingletonManager<ModifierManager>.Get.GetCurveValue("RainGold", KoSingletonManager<LocationManager>.Get.LocationNumber) * item.Rewards [0].Quantity, "N0");

								descLoc = "shop_purchased_item_soft";

								string message4 = CatLocalizationManager.Get.Translate (descLoc, descReplacements, descReplacementsNumeric);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", message4.ToUpper (), string.IsNullOrEmpty (shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas (shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas (shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.AnalyticsContext == "PrestigeBuff") {
								string message44 = CatLocalizationManager.Get.Translate (shopItem.descriptionLoc, descReplacements, descReplacementsNumeric);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", message44.ToUpper (), string.IsNullOrEmpty (shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas (shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas (shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.Rewards [0].Category.ToString () == "PermanentBuff") {
								// The localization key is the item ID with "shop_buff_" removed,
								// e.g. "shop_buff_damage" becomes "damage".
								string message5 = item.ID;

								message5 = message5.Replace ("shop_buff_", string.Empty);

								string msg5 = CatLocalizationManager.Get.Translate (message5, descReplacements);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", msg5.ToUpper (), string.IsNullOrEmpty (shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas (shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas (shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							} else if (item.Rewards [0].Category.ToString() == RewardCategory.CatTier1.ToString() 
								|| item.Rewards [0].Category.ToString() == RewardCategory.CatTier2.ToString()
								|| item.Rewards [0].Category.ToString() == RewardCategory.CatTier3.ToString()
								|| item.Rewards [0].Category.ToString() == RewardCategory.CatTier4.ToString()
								|| item.Rewards [0].Category.ToString() == RewardCategory.CatTier5.ToString()) {
								// Cat tier rewards resolve the cat from the reward to show its
								// portrait; with no cat data the sprite is null.
								int intRarity;
								ActorID actorID;

								CatRewardManager.ExtractCatFromReward (new KoReward (item.Rewards [0]), out intRarity, out actorID);

								CatData data = KoSingletonManager<CharacterManager>.Get.GetCatData (actorID);

								UnityEngine.Sprite portraitSprite = data != null ? KoAssetLoader.LoadSpriteFromAtlas (data.catPortraitAtlas, data.portraitSpriteID) : null;


								// A quantity above one shows the count; otherwise the cat's
								// localized name is used, and with no cat data the item slot stays
								// empty.
								if (item.Rewards [0].Quantity > 1 && !double.IsNaN (item.Rewards [0].Quantity)) {
									descReplacements ["item"] = CatLocalizationManager.Get.FormatNumber (item.Rewards [0].Quantity, "N0");
								} else if (data != null) {
									descReplacements ["item"] = CatLocalizationManager.Get.Translate (data.name);
								}

								string msg2 = KoSingletonManager<KoLocalizationManager>.Get.Translate ("round_reward", descReplacements);

								KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_purchase_result", msg2.ToUpper (), portraitSprite, KoSingletonManager<KoLocalizationManager>.Get.Translate ("ui_shop_title"));
							}
						}
					} else {
						// Result code 1001 and codes in the 2000 family show no popup; other
						// failures show one only when the sideloader reports an internet
						// connection.
						KoEvents.DispatchEvent (ITEM_FAILED_TO_PURCHASE, item.FirstItem, item.ID);

						if (result.resultCode == 1001 || PurchaseResultConstants.AreSameResultFamily(result.resultCode, 2000))
						{
						} else if ( KoAssetLoader.HasInternetConnectionViaSideloader ) {
							string message = CatLocalizationManager.Get.Translate (SHOP_RESULT_LOC);
							string messageBox = CatLocalizationManager.Get.Translate (SHOP_FAILED_LOC);

							KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn ("ui_popup_simple_okay", message, messageBox);
						}

						if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
						{
							KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
						}
					}
				}

                // Runs after everything above, even when item is null.
                if (this.ShouldReconstructBuffsAndAbilitiesOnPurchase)
                {
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities();
                    KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
                }
            };
        }

        public void SummonCat(List<CatInstance> cats, GachaBoxData data)
        {
        }
    }
}

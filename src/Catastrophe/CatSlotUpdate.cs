/*
 * Controls one cat slot on screen. It wraps a CatSlotInit, works out the slot's price through the
 * global HiringPrice modifiers, keeps ownership in step with the slot level in PlayerInfo, and
 * pushes name, price and bonus text to an optional ICatSlotUI. A purchase enters through
 * ClickForPurchase, which pays and switches to the Heroes tab, or through UseCat, which pays if
 * needed and hands a cat to IGame.NewSlotPurchased; FillWithReward and the equip panel reach
 * UseCat through CatSelectDialogCallback. An active dialogue makes either path free. Prices are
 * recomputed on construction, on the buffsReconstructed and checkCatCosts events, and in
 * UpdateSlotUI.
 */
using UnityEngine.UI;
using UnityEngine.Assertions;
using Quavarel.UI;
using CatGame.Modules;
using Quavarel.Managers;
using Quavarel;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;


namespace Catastrophe
{
    /// <summary>
    /// Describes the cat to place in a slot: either an existing instance, or an actor ID, star
    /// count and lock state from which UseCat builds a new instance when catInstance is null.
    /// </summary>
    public class NewCatData
    {
        public CatInstance catInstance;
        public ActorID actorID;
        public int catStars;
        public bool lockedIn;

        /// <summary>
        /// Copies the actor, boosted stars and lock state from the instance, so catInstance must
        /// not be null here.
        /// </summary>
        public NewCatData(CatInstance catInstance)
        {
            this.catInstance = catInstance;
            this.actorID = catInstance.data.actorID;
            this.catStars = catInstance.NumberOfBoostedStars;
            this.lockedIn = catInstance.IsLocked;
        }

        /// <summary>
        /// Takes the values directly and allows a null instance, as FillWithReward does.
        /// </summary>
        public NewCatData(CatInstance catInstance, ActorID actorID, int catStars, bool lockedIn)
        {
            this.catInstance = catInstance;
            this.actorID = actorID;
            this.catStars = catStars;
            this.lockedIn = lockedIn;
        }
    }

    public class CatSlotUpdate : ICatSlotButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Dispatched by AnalyticsSlotPurchased with the slot ID, the price paid (0 when no payment
        /// was taken) and the quest stage.
        /// </summary>
        public const string SLOT_PURCHASED = "SLOT_PURCHASED";
        ICatSlotUI mSlotUI;
        IGame mGame;
        CatSlotInit mCatSlotInit;

        /// <summary>
        /// Price that is charged and checked against funds. NewPurchaseCost and UpdateSlotUI set
        /// it, and both also write it back into CatSlotInit.PurchaseCost.
        /// </summary>
        public double AdjustedPurchaseCost
        {
            get;
            private set;
        }

        Modifier purchaseCostModifier;
        /// <summary>
        /// Base price that NewPurchaseCost adds to the modifier's Flat. It is captured from
        /// CatSlotInit.PurchaseCost in the constructor and in SlotOverridden, so it is 0 when the
        /// slot is listed as free at that moment.
        /// </summary>
        double mOriginalPurchaseCost;

        IGlobalUI mGlobalUI;

        /// <summary>
        /// Starts false and changes only through AllowPurchase. It only decides whether the buy
        /// button is enabled in UpdateSlotUI; neither ClickForPurchase nor UseCat checks it.
        /// </summary>
        bool mPurchaseAllowed;
        /// <summary>
        /// Set once in the constructor from whether PlayerInfo holds a ticker save for this slot.
        /// </summary>
        bool mOccupied;
        bool mOwned;

        bool mVisible;

        Dictionary<string, string> mReplacementTable;
      
        public CatSlotUpdate(ICatSlotUI slotUI, IGame game, CatSlotInit slotInit, IGlobalUI globalUI)
        {
            mCatSlotInit = slotInit;
            mGame = game;
            mVisible = true;
            // Captured before NewPurchaseCost overwrites CatSlotInit.PurchaseCost, so the base is
            // the unadjusted price.
            mOriginalPurchaseCost = mCatSlotInit.PurchaseCost;
            // Runs before mSlotUI is assigned, so it only sets AdjustedPurchaseCost and the stored
            // price; the block below hands the cost to the UI.
            NewPurchaseCost( );
      
            mPurchaseAllowed = false;
            mGlobalUI = globalUI;

            mOccupied = (KoSingletonManager<PlayerInfo>.Get.FindTickerSave(slotInit.thisCatSlotID) != null);
            RefreshReplacementTable( );
            // A slot counts as owned when its saved level is above 0; SetOwned stores 1 or 0.
            mOwned = KoSingletonManager<PlayerInfo>.Get.GetCatSlotLevel(mCatSlotInit.thisCatSlotID) > 0;

            mSlotUI = slotUI;
         
            if (mSlotUI != null)
            {
                // The UI reports clicks back to this object through the handler.
                mSlotUI.ButtonHandler = this;
                mSlotUI.Name = mCatSlotInit.name;
                mSlotUI.Owned = mOwned;
                mSlotUI.DiscountLocation = mCatSlotInit.DiscountLocation;
                mSlotUI.FirstPurchaseCost = AdjustedPurchaseCost;
            }

            // Both events re-run the price calculation and ignore their payload. The registrations
            // are tied to this object, which Dispose uses to remove them.
            KoEvents.RegisterEventListener("buffsReconstructed", this, (epi) =>
            {
                NewPurchaseCost( );
            });

            KoEvents.RegisterEventListener("checkCatCosts", this, (epi) =>
            {
                NewPurchaseCost( );
            });
        }

        public void Dispose()
        {
            // Listeners are removed first so that a later event cannot reach NewPurchaseCost after
            // mCatSlotInit is cleared.
            KoEvents.RemoveListener(this);
            mSlotUI = null;
            mGame = null;
            mCatSlotInit = null;
            mGlobalUI = null;
            mReplacementTable = null;
        }

        /// <summary>
        /// Updates the flag, the UI and the saved slot level together. mSlotUI is used without a
        /// null check, so a UI must be attached. Analytics are sent only when the slot becomes
        /// owned.
        /// </summary>
        public void SetOwned(bool owned, bool mustPay)
        {
            mOwned = owned;
            mSlotUI.Owned = owned;
            KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(mCatSlotInit.thisCatSlotID, owned ? 1 : 0);
            if (owned)
            {
                AnalyticsSlotPurchased(mustPay);
            }
        }

        public bool IsOwned()
        {
            return mOwned;
        }

        /// <summary>
        /// An unowned slot is bought when affordable or during a dialogue, and then the Heroes tab
        /// opens to fill it. An owned slot opens the tab only if no cat was recorded in it at
        /// construction. An unaffordable slot does nothing.
        /// </summary>
        public void ClickForPurchase()
        {
            bool fillSlots = false;

            if (!mOwned)
            {
                if (CalcIsSlotUnlockable())
                {
                    KoDialogueData dialogue = CatDialogueManager.Get.GetActiveDialogueData();
                    bool haveDialogue = dialogue != null;
                    // During an active dialogue the slot is granted without payment.
                    bool mustPay = !haveDialogue;

                    if (mustPay)
                    {
                        // Slot IDs are zero-based, so the log ID adds one: a slot whose enum value
                        // is 0 logs as unlock_slot_1.
                        string logid = "unlock_slot_" + ((int)ID + 1).ToString();
                        AnalyticsManager.EconomyPurchaseAttempted(logid, "slot purchase", mCatSlotInit.purchaseCurrency, AdjustedPurchaseCost);
                        // The cost is passed negated to SubtractCurrency, and UseCat passes it the
                        // same way.
                        mGame.SubtractCurrency(mCatSlotInit.purchaseCurrency, -AdjustedPurchaseCost, logid);
                    }

                    fillSlots = true;
                    SetOwned(true, mustPay);
                }
            }
            else if (!mOccupied)
            {
                fillSlots = true;
            }

            if (fillSlots)
            {
                KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs((int) TabType.Heroes, this);
            }
        }

        /// <summary>
        /// Reports the slot's discount location as the stage, or 0 when there is no current quest
        /// or the location lies past the quest's end location. For example, discount location 12
        /// with end location 10 reports 0.
        /// </summary>
        void AnalyticsSlotPurchased(bool mustPay)
        {
            int currentStage = mCatSlotInit.DiscountLocation;
            if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest == null || currentStage > KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.endLocation)
            {
                currentStage = 0;
            }

            //For analytics, we are logging the purchase price as zero when it's discounted
            KoEvents.DispatchEvent(SLOT_PURCHASED, new object[] { mCatSlotInit.thisCatSlotID, mustPay ? AdjustedPurchaseCost : 0, currentStage });
        }

        /// <summary>
        /// True from the discount location onward: with DiscountLocation 5, a LocationNumber of 5
        /// or above returns true. UpdateSlotUI compares against PlayerInfo.location instead.
        /// </summary>
        public bool IsAtDiscountLocation()
        {
            if (KoSingletonManager<LocationManager>.Get.LocationNumber >= mCatSlotInit.DiscountLocation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks affordability in the soft currency regardless of the slot's purchaseCurrency, and
        /// treats an active dialogue as affordable.
        /// </summary>
        public bool CalcIsSlotUnlockable()
        {
            KoDialogueData dialogue = CatDialogueManager.Get.GetActiveDialogueData();
            bool haveDialogue = dialogue != null;

            if (KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Soft, AdjustedPurchaseCost) || haveDialogue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only when the UI is not disabled or time-stopped, or while the dialogue manager is
        /// active. It closes every Inventory panel on both UI layers, calling DespawnCategory until
        /// it returns false, and opens the equip-cat panel unless one is already spawned.
        /// </summary>
        void ShowFillSlotCatabase()
        {
            if ((mGlobalUI.IsUIDisabledOrTimeStopped == false) || CatDialogueManager.Get.isActiveAndEnabled)
            {
                if (mGlobalUI.CombatUI.IsIDSpawned("ui_panel_equip_cat"))
                {
                    while (mGlobalUI.MainUI.DespawnCategory("Inventory")) { }

                    while (mGlobalUI.CombatUI.DespawnCategory("Inventory")) { }
                }
                else
                {
                    while (mGlobalUI.MainUI.DespawnCategory("Inventory")) { }

                    while (mGlobalUI.CombatUI.DespawnCategory("Inventory")) { }

                    KoEvents.DispatchEvent("dialogueOpenPanel", new object[] { "0" });
                    
                    IUIPrototype proto = mGlobalUI.CombatUI.GetPrototype("ui_panel_equip_cat");
                    UIHandle modalInventory = mGlobalUI.CombatUI.Spawn(proto);
                    // The spawned entity must be a PanelEquipCat; otherwise the cast yields null
                    // and the next line throws.
                    PanelEquipCat panelInventoryScript = modalInventory.entity as PanelEquipCat;
                    panelInventoryScript.SetCatSelectCallback(new DialogAcceptCallbackFunc(CatSelectDialogCallback));
                }
            }
        }

        /// <summary>
        /// Builds a locked cat from the reward's actor and star count with no existing instance, so
        /// UseCat creates a new one.
        /// </summary>
        public void FillWithReward(KoReward? reward)
        {
            ActorID actorID;
            int stars;
            CatRewardManager.ExtractCatFromReward(reward, out stars, out actorID);
            bool lockedIn = true;
            CatSelectDialogCallback(new List<NewCatData>() { new NewCatData(null, actorID, stars, lockedIn) });
        }
      
        /// <summary>
        /// Exactly one cat is accepted; any other count logs an error and places nothing.
        /// </summary>
        public void CatSelectDialogCallback(List<NewCatData> newCats)
        {
            if (newCats.Count != 1)
            {
                Logger.Error(string.Format("CatSlotUpdate.DialogAcceptCallback was called with {0} cats instead of 1 cat", newCats.Count));
                return;
            }
            UseCat(newCats[0]);
        }

        /// <summary>
        /// Places a cat when it is free, a dialogue is active, funds exceed the price, or the slot
        /// is already owned. The funds test is strict: with 100 coins and a price of 100 the cat is
        /// refused.
        /// </summary>
        public void UseCat(NewCatData newCat, bool isFree = false)
        {
            CatInstance instanceToLockAndSave = newCat.catInstance;
            ActorID actorID = newCat.actorID;
            int catStars = newCat.catStars;
            bool lockIn = newCat.lockedIn;

            KoDialogueData dialogue = CatDialogueManager.Get.GetActiveDialogueData();
            bool haveDialogue = dialogue != null;

            if (isFree || (haveDialogue) || KoSingletonManager<PlayerInfo>.Get.GetCurrency(mCatSlotInit.purchaseCurrency) > AdjustedPurchaseCost || mOwned)
            {
                KoEvents.DispatchEvent("SCROLL_NO_TICKERS", null);

                if (!mOwned)
                {
                    // Payment is skipped for free placements and during a dialogue, and SetOwned
                    // then logs a zero price.
                    bool mustPay = !haveDialogue && !isFree;
                    if (mustPay)
                    {
                        string logid = "unlock_slot_" + ((int)ID + 1).ToString();
                        AnalyticsManager.EconomyPurchaseAttempted(logid, "equip cat", mCatSlotInit.purchaseCurrency, AdjustedPurchaseCost);
                        mGame.SubtractCurrency(mCatSlotInit.purchaseCurrency, -AdjustedPurchaseCost, logid);
                    }

                    SetOwned(true, mustPay);
                }

                // Runs even for a slot that is already owned, so the saved level is 1 after every
                // placement.
                KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(mCatSlotInit.thisCatSlotID, 1);

                if (mSlotUI != null)
                {
                    mSlotUI.RemoveFromContainer();
                }


                // With no instance given, a new one is built from the actor's CatData with the
                // requested stars and lock. An existing instance is taken out of the inventory
                // before it is handed to the game.
                if (instanceToLockAndSave == null)
                {
                    CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
                    instanceToLockAndSave = new CatInstance(catData);
                    instanceToLockAndSave.NumberOfBoostedStars = catStars;
                    instanceToLockAndSave.IsLocked = lockIn;
                }
                else
                {
                    instanceToLockAndSave.RemoveFromInventory();
                }

                mGame.NewSlotPurchased(mCatSlotInit, instanceToLockAndSave);

                //is it a free slot?
                if (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(mCatSlotInit.thisCatSlotID) == true)
                {
                    KoSingletonManager<PlayerInfo>.Get.freeSlots.Remove(mCatSlotInit.thisCatSlotID);
                }
            }
            else
            {
                // A refusal shows a simple popup; the tutorial call below still runs for the
                // actor.
                string title = CatLocalizationManager.Get.Translate("ui_slot_purchase_fail_title");
                string desc = CatLocalizationManager.Get.Translate("ui_slot_purchase_fail_desc");
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc);
            }

            CatCardEntry.StartTutorialsForCard(actorID);
        }

        public void CheckoutHandle()
        {
            mGlobalUI.CreateNotificationLens();
        }

        public void DestroyHandle()
        {
            mGlobalUI.DestroyNotificationLens();
        }

        /// <summary>
        /// Once the discount location is reached, grants an unowned slot without payment if the
        /// core tutorial is not yet complete or the cheap price reads 0, which includes a slot
        /// listed as free. The UI is then refreshed with the given funds.
        /// </summary>
        public void Update(double funds)
        {
            if (!mOwned && IsAtDiscountLocation()) // Free Cheap Slots!
            {
                if (!CatDialogueManager.Get.IsCoreTutorialComplete || CatSlotInit.CheapPurchaseCost == 0)
                {
                    // Force Slot Owned
                    SetOwned(true, false);
                }
            }

            UpdateSlotUI(funds);
        }

        public void UpdateSlotUI(double funds)
        {
            // Recomputes the price from the modifiers on each call. The base is the cheap price
            // when DiscountLocation is at or below PlayerInfo.location, otherwise the normal
            // price: with DiscountLocation 4, location 4 gives the cheap price and location 3 the
            // normal one.
            purchaseCostModifier = KoSingletonManager<ModifierManager>.Get.GetModifiers("HiringPrice", "Global");
            purchaseCostModifier.Flat += CatSlotInit.DiscountLocation <= KoSingletonManager<PlayerInfo>.Get.location ? CatSlotInit.CheapPurchaseCost : CatSlotInit.NoralPurchaseCost;
            // A quest world override can cap the slot count. A slot whose ID value is above the
            // limit gets its Flat replaced by a fixed constant instead of the base price.
            if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null && KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.worldOverride.slotLimit != null)
            {
                int slotLimit = (int) KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.worldOverride.slotLimit.Value;
                if ((int) CatSlotInit.thisCatSlotID > slotLimit)
                {
                    purchaseCostModifier.Flat = 6969696969d;

                }


            }
            // The result is also stored in CatSlotInit, where a later SlotOverridden would capture
            // it as the base.
            CatSlotInit.PurchaseCost = purchaseCostModifier.Result;
            AdjustedPurchaseCost = CatSlotInit.PurchaseCost;

            // Without a UI only the price is updated.
            if (mSlotUI == null)
                return;

            mSlotUI.FirstPurchaseCost = AdjustedPurchaseCost;

            if (mOwned)
            {
                mSlotUI.FirstPurchaseButtonEnabled = true;
            }
            else
            {
                // An unowned slot's button needs both AllowPurchase(true) and
                // CalcIsSlotUnlockable.
                mSlotUI.FirstPurchaseButtonEnabled = mPurchaseAllowed && (CalcIsSlotUnlockable());

                /*******************************Tutorial Box********************************/
                // Core tutorial
                if (KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "TIMES_PRESTIGED", 0) < 1)
                {
                    if (mCatSlotInit.thisCatSlotID >= CatSlotID.CatSlot2 && mCatSlotInit.thisCatSlotID <= CatSlotID.CatSlot6)
                    {
                        if (CatDialogueManager.Get.IsCoreTutorialComplete == false)
                        {
                            mSlotUI.TutorialBoxActive = true;
                        }
                        else
                        {
                            mSlotUI.TutorialBoxActive = false;
                        }
                    }
                }
            }
        }

        public CatSlotInit CatSlotInit
        {
            get { return mCatSlotInit; }
        }
      
        public void AllowPurchase(bool allow)
        {
            mPurchaseAllowed = allow;
        }

        /// <summary>
        /// Re-captures the base price from whatever CatSlotInit.PurchaseCost holds now and
        /// recomputes, so a caller that changes the slot's price must write it there first.
        /// </summary>
        public void SlotOverridden()
        {
            mOriginalPurchaseCost = mCatSlotInit.PurchaseCost;
            NewPurchaseCost();
        }

        /// <summary>
        /// Adds the captured base to the global HiringPrice Flat, takes the modifier's Result as
        /// the price, and writes it into CatSlotInit and the UI. Unlike UpdateSlotUI, it ignores
        /// the discount location and the quest slot limit.
        /// </summary>
        public void NewPurchaseCost()
        {
            purchaseCostModifier = KoSingletonManager<ModifierManager>.Get.GetModifiers("HiringPrice", "Global");
            purchaseCostModifier.Flat += mOriginalPurchaseCost;
            AdjustedPurchaseCost = purchaseCostModifier.Result;

            mCatSlotInit.PurchaseCost = AdjustedPurchaseCost;

            if (mSlotUI != null)
            {
                mSlotUI.FirstPurchaseCost = AdjustedPurchaseCost;
                // The corner ID is set only here.
                mSlotUI.CornerSlotID = mCatSlotInit.thisCatSlotID;
            }
        }

        public bool Visible
        {
            get
            {
                return mVisible;
            }

            set
            {
            }
        }

        public void RemoveSlotUI()
        {
            if (mSlotUI != null)
            {
                mSlotUI.RemoveFromContainer();
            }
        }

        public CatSlotID ID
        {
            get { return mCatSlotInit.thisCatSlotID; }
        }

        /// <summary>
        /// Rebuilds the text placeholders for the slot's bonuses. Each bonus i gets
        /// slotBonusTitle{i} and slotBonusDesc{i}, translated when the localization key exists and
        /// left as the raw ID otherwise. It requires a CatSlotInit built from SlotData, since
        /// Bonuses reads that record.
        /// </summary>
        public void RefreshReplacementTable()
        {
            mReplacementTable = new Dictionary<string, string>();
            CatSlotInit catSlotInit = mCatSlotInit;
            if (catSlotInit != null)
            {
                for (int i = 0; i < catSlotInit.Bonuses.Count; i++)
                {
                    SlotBonus slotBonus = catSlotInit.Bonuses[i];
                    string titleValue = slotBonus.titleID;
                    string descValue = slotBonus.descID;

                    // A bonus that activates a powerup already in PlayerInfo.activatedPowerups,
                    // matched by the hash of its target, gets an empty title and description.
                    if (slotBonus.boostID != null && slotBonus.boostID == "activate_powerup" &&
                        KoSingletonManager<PlayerInfo>.Get.activatedPowerups.Contains(
                            Quavarel.HashedString.StringToUInt(slotBonus.target)))
                    {
                        titleValue = string.Empty;
                        descValue = string.Empty;
                    }
                    else
                    {
                        if (KoSingletonManager<KoLocalizationManager>.Exists && CatLocalizationManager.Get.HasKey(slotBonus.titleID))
                            titleValue = CatLocalizationManager.Get.Translate(slotBonus.titleID);
                        if (KoSingletonManager<KoLocalizationManager>.Exists && CatLocalizationManager.Get.HasKey(slotBonus.descID))
                            descValue = CatLocalizationManager.Get.Translate(slotBonus.descID);
                    }

                    mReplacementTable[string.Format("slotBonusTitle{0}", i)] = titleValue;
                    mReplacementTable[string.Format("slotBonusDesc{0}", i)] = descValue;

                    // The amount keys are shared rather than indexed, so each bonus overwrites
                    // them and the last bonus's value wins.
                    mReplacementTable["duration"] = "SLOTS DON'T HAVE DURATION";

                    if (slotBonus != null)
                    {
                        // For value 1.25, amount is 1 under N0 rounding, amountd2 is 1.25,
                        // compound is 0.25 and compoundx100 is 25; for value -0.5, absAmountd1 is
                        // 0.5. N0 also adds group separators, so 1500 becomes 1,500 under a
                        // culture that uses commas.
                        double amountValue = slotBonus.value;
                        double absAmountValue = Math.Abs(amountValue);
                        double compoundValue = slotBonus.value - 1;
                        double absCompoundValue = Math.Abs(compoundValue);

                        mReplacementTable["amount"] = (amountValue).ToString("N0");
                        mReplacementTable["amountx1"] = (amountValue * 1).ToString("N0");
                        mReplacementTable["amountx10"] = (amountValue * 10).ToString("N0");
                        mReplacementTable["amountx100"] = (amountValue * 100).ToString("N0");

                        mReplacementTable["absAmount"] = (absAmountValue).ToString("N0");
                        mReplacementTable["absAmountx1"] = (absAmountValue * 1).ToString("N0");
                        mReplacementTable["absAmountx10"] = (absAmountValue * 10).ToString("N0");
                        mReplacementTable["absAmountx100"] = (absAmountValue * 100).ToString("N0");

                        mReplacementTable["compound"] = (compoundValue).ToString("N0");
                        mReplacementTable["compoundx1"] = (compoundValue * 1).ToString("N0");
                        mReplacementTable["compoundx10"] = (compoundValue * 10).ToString("N0");
                        mReplacementTable["compoundx100"] = (compoundValue * 100).ToString("N0");

                        mReplacementTable["absCompound"] = (absCompoundValue).ToString("N0");
                        mReplacementTable["absCompoundx1"] = (absCompoundValue * 1).ToString("N0");
                        mReplacementTable["absCompoundx10"] = (absCompoundValue * 10).ToString("N0");
                        mReplacementTable["absCompoundx100"] = (absCompoundValue * 100).ToString("N0");

                        mReplacementTable["absAmountd1"] = absAmountValue.ToString("0.0");
                        mReplacementTable["absAmountd2"] = absAmountValue.ToString("0.00");

                        mReplacementTable["amountd1"] = amountValue.ToString("0.0");
                        mReplacementTable["amountd2"] = amountValue.ToString("0.00");

                        mReplacementTable["numCats"] = "number of cats is 2 or two";
                    }
                }
            }

            // The table reaches the UI only when one is attached at call time.
            if (mSlotUI != null)
            {
                mSlotUI.Replacements = mReplacementTable;
            }
        }

        /// <summary>
        /// Detaches the UI without removing it. Guarded calls then skip UI work, but SetOwned still
        /// needs a UI.
        /// </summary>
        public void ForgetUI()
        {
            mSlotUI = null;
        }
    }
}

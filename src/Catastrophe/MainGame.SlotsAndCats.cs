/*
 * Places cats into numbered slots, removes them again, and keeps the slot list, the ticker list
 * and the saved slot data consistent with each other. NewSlotPurchased and CatEject are the two
 * central paths. Both change mTickers, mCatSlotUpdaters and the PlayerInfo ticker saves together,
 * then rebuild buffs and abilities and dispatch UPDATE_GLOBAL_DAMAGE_INFO. The quest helpers drive
 * CatEject in loops over slots 1 to 24. The free-hire offers open a cat-select popup whose
 * callback hands the chosen cat to the first remaining slot updater. The 1v1 helpers pick a
 * weighted random cat and move actor UI on and off screen, and the debug region rebuilds every
 * slot from a chosen array of actor IDs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, Quavarel.IEventListener, System.IDisposable
    {
        /// <summary>
        /// Builds the boss timer by folding the global BossTimer modifiers into the boss-specific
        /// ones and then adding the static bossTime as a flat amount. The freeze toggle is re-read
        /// on every call alongside the timer.
        /// </summary>
        private void ChangeBossTimer(EventParamsInfo epi)
        {
            Modifier mBossTimerModifierValue = KoSingletonManager<ModifierManager>.Get.GetModifiers("BossTimer", "Boss");
            // Global modifiers are combined into the boss-scoped ones before the flat base is
            // added, so the base value goes through the combined modifier's Result.
            mBossTimerModifierValue *= KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("BossTimer");
            mBossTimerModifierValue.Flat += KoSingletonManager<StaticVariables>.Get.GetFloat("bossTime");

            mBossTime = (float)mBossTimerModifierValue.Result;

            mIsBossFrozen = KoSingletonManager<ModifierManager>.Get.GetToggle("FreezeBoss", "Global");
        }

        /// <summary>
        /// Called when a slot is purchased.  It can either be a free (0 SC) slot, or a normally purchased slot.
        /// </summary>
        public void NewSlotPurchased(CatSlotInit catSlotInit, CatInstance catInstance)
        {
            // Both locals are filled further down: tickerInit is looked up from the cat's actor,
            // and tickerSave is built once a position and a minimum level are known.
            TickerSave tickerSave = null;
            TickerInit tickerInit = null;

            // The cat's actor must have a TickerInit, because tickerInit.flying is read right
            // after this lookup and FindTickerInit returns null when nothing matches.
            tickerInit = FindTickerInit(catInstance.data.actorID);

            // Listeners get only the cat and the slot ID here; no save, UI or ticker exists for
            // the slot yet.
            KoEvents.DispatchEvent("catAddedToSlot", catInstance, catSlotInit.thisCatSlotID);

            // Setup TickerSave
            bool findFlyer = false;
            // The position is chosen from the cat's flying flag. The findFlyer value written by
            // this call is replaced further down before AddCat reads it.
            ActorPosition actorPos = FindBestActorPos(tickerInit.flying, out findFlyer);

            float xOffset = 0;
            float yOffset = 0;
            // Shifts the cat within its chosen position so that it does not overlap actors already
            // placed there.
            ActorPositions.FindNonCollidingOffset(actorPos, out xOffset, out yOffset);

            // Both timestamps given to TickerSave are set 24 hours before GameNow.
            DateTime yesterday = GameNow.Subtract(new TimeSpan(24, 0, 0));

            // The minimum level comes from the current quest. When there is no quest, or the quest
            // value is 0, the QuickTuner "minCatLevel" entry is used, defaulting to 0. For
            // example, a quest value of 5 gives 5, while no quest and no tuner entry gives 0.
            int minCatLevel = 0;
            if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null)
                minCatLevel = KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.minCatLevel;
            if (minCatLevel == 0)
                minCatLevel = QuickTuner.Get<int>("minCatLevel", 0);

            tickerSave = new TickerSave(catInstance, yesterday, yesterday, catSlotInit.thisCatSlotID, actorPos, xOffset, yOffset, minCatLevel);
            // Reserves the position so later placements pick another one; CatEject releases it
            // again.
            SetActorPosAvailable(actorPos, false);
            KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotInit.thisCatSlotID, tickerSave);
            // The cat is revived only when currentQuestInstance evaluates to false.
            if (!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance)
            {
                catInstance.Revive();
            }

            ICatUI catUI = null;

            tickerSave.catSlot = catSlotInit.thisCatSlotID;
            // Linear search for the slot's position in mCatSlotInits. If catSlotInit is not in the
            // list, the index stays -1 and that value reaches AddCat and the insertion search
            // below.
            int catSlotIndex = -1;
            for (int i = 0; i < mCatSlotInits.Count; i++)
            {
                if (mCatSlotInits[i] == catSlotInit)
                {
                    catSlotIndex = i;
                    break;
                }
            }

            // AddCat receives the inverse of the cat's flying flag.
            findFlyer = !tickerInit.flying;
            bool doRecursion = false;

            catUI = mUIPopulator.AddCat(catInstance.data.actorID, catSlotIndex, findFlyer, doRecursion);
            catUI.SetTickerInit(tickerInit);
            catUI.StartDead(false);
            catUI.SetActorPos(tickerSave.actorPos, 0, 0);

            bool dontUseCatSavePosition = true;
            // The ticker is told not to use a saved position, since SetActorPos above already
            // placed the UI at the freshly chosen position.
            Ticker ticker = new Ticker(catUI, this, tickerInit, catSlotInit, mGlobalUI, mStaticVars, dontUseCatSavePosition);
            List<CatBonus> bonuses = tickerSave.catInstance.data.bonuses;
            // Applies every bonus the cat already owns whose level is at or below minCatLevel,
            // with one slot_upgraded event per bonus. For example, with minCatLevel 10 and owned
            // bonuses at levels 5, 10 and 15, the first two are purchased.
            for (int j = 0; j < bonuses.Count; j++)
            {
                if (tickerSave.catInstance.GetBonusIndexOwnedState(bonuses[j].index) == CatInstance.CatBonusOwnedState.Owned && bonuses[j].level <= minCatLevel)
                {
                    ticker.PurchaseUpgrade(bonuses[j], false);
                    KoEvents.DispatchEvent("slot_upgraded");
                }
            }

            // Finds where the new ticker goes so that mTickers stays ordered by slot, with each
            // slot's index taken as SlotID - 1. For example, with tickers in slots 1, 2 and 5
            // (indices 0, 1 and 4) and a new index of 3, the check at j=1 matches 1 < 3 < 4, so
            // the ticker is inserted at 2.
            int insertionIndex = -1;
            if (mTickers.Count > 0)
            {
                int firstTickerCatSlot = (int)mTickers[0].SlotID - 1;
                if (catSlotIndex < firstTickerCatSlot)
                {
                    insertionIndex = 0;
                }
                else
                {
                    // Find where the cat should go by walking through the list of cats.
                    for (int j = 0; j < mTickers.Count - 1; j++)
                    {
                        int thisTickerCatSlot = (int)mTickers[j].SlotID - 1;
                        int nextTickerCatSlot = (int)mTickers[j + 1].SlotID - 1;
                        if (catSlotIndex > thisTickerCatSlot && catSlotIndex < nextTickerCatSlot)
                        {
                            insertionIndex = j + 1;
                            break;
                        }
                    }
                }
            }
            // When no gap matched, insertionIndex is still -1 and the ticker is appended. This
            // happens when the new index is past the last ticker, equals an existing index, or
            // when the list was empty.
            if (insertionIndex >= 0)
                InsertTicker(insertionIndex, ticker);
            else
                AddTicker(ticker);
            catUI.SetTickerInit(tickerInit);

            // Remove the current catSlotUpdater for this catSlot
            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                if (mCatSlotUpdaters[i].CatSlotInit == catSlotInit)
                {
                    RemoveCatSlotUpdaterAtIndex(i);
                    break;
                }
            }

            // Update the rest of the catSlotUpdaters for unlocks
            bool nextSlot = true;   // Start at true so that the "next" slot shows up on the header (when visible)
            // For each updater, visibility depends on the previous one: after the first, an
            // updater is shown only when the one before it is unlockable, or whenever there are 4
            // or more ticker saves. Purchase is allowed only on index 0. For example, with 3 saves
            // and updaters A (unlockable), B (not) and C, A and B are shown and C is hidden.
            int slotsPurchasable = 0;
            bool showSlotInHeader = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count >= 4;
            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                mCatSlotUpdaters[i].Visible = (nextSlot || showSlotInHeader);
                nextSlot = false;
                bool isYourSlot = mCatSlotUpdaters[i].CalcIsSlotUnlockable();
                mCatSlotUpdaters[i].AllowPurchase(i == 0);

                if (isYourSlot)
                {
                    slotsPurchasable++;
                    nextSlot = true;
                }
            }
            // The count of unlockable updaters found in the loop is what the global UI shows as
            // purchasable slots.
            mGlobalUI.PurchasableSlots = slotsPurchasable;

            // Analytics
            KoEvents.DispatchEvent("INCREMENT_STAT", "SLOTS_PURCHASED", 1.0d);
            KoEvents.DispatchEvent("SlotUnlocked", catSlotIndex, catInstance);

            // Buffs and abilities are rebuilt only after the ticker is in mTickers and the save is
            // stored.
            CatInventoryManager.Get.ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(catInstance));

            ticker.RunDeploymentBuffs();

            // Hire-type buffs open a free-hire popup. Each popup needs an empty slot, because
            // EquipFreeCat fills mCatSlotUpdaters[0], so they are offered only while any updater
            // remains.
            List<CatBuff> catBuffs = tickerSave.catInstance.GetActiveBuffsAfterModifications();
            for (int i = 0; i < catBuffs.Count; i++)
            {
                CatBuff catBuff = catBuffs[i];
                if (mCatSlotUpdaters.Count > 0)
                {
                    if (catBuff.Buff != null)
                    {
                        // The effect comes from each buff's boostData, while the target string is
                        // read from the cat's ActiveBuff. Effects not listed here are ignored.
                        switch (catBuff.Buff.boostData.effect)
                        {
                            case "HireRarityCat":
                                try
                                {
                                    // Rarity names are parsed case-insensitively. A parse failure
                                    // is logged and no popup is offered.
                                    CatRarity myRarity = (CatRarity)Enum.Parse(typeof(CatRarity), tickerSave.catInstance.ActiveBuff.target, true);
                                    OfferHireFreeRarityCat(myRarity);
                                }
                                catch
                                {
                                    Logger.Error(String.Format("[MainGame] NewSlotPurchased: unable to parse \"{0}\" as a CatRarity", tickerSave.catInstance.ActiveBuff.target));
                                }
                                break;
                            case "HireStarCat":
                                try
                                {
                                    // The target must be a plain integer star count; otherwise the
                                    // error is logged and nothing is offered.
                                    int stars = int.Parse(tickerSave.catInstance.ActiveBuff.target);
                                    OfferHireFreeStarCat(stars);
                                }
                                catch
                                {
                                    Logger.Error(String.Format("[MainGame] NewSlotPurchased: unable to parse \"{0}\" as an integer", tickerSave.catInstance.ActiveBuff.target));
                                }
                                break;
                            case "HireIDCat":
                                try
                                {
                                    // Actor IDs are parsed case-insensitively like rarities, and a
                                    // failure is logged instead of offered.
                                    ActorID myActorID = (ActorID)Enum.Parse(typeof(ActorID), tickerSave.catInstance.ActiveBuff.target, true);
                                    OfferHireFreeIDCat(myActorID);
                                }
                                catch
                                {
                                    Logger.Error(String.Format("[MainGame] NewSlotPurchased: unable to parse \"{0}\" as a ActorID", tickerSave.catInstance.ActiveBuff.target));
                                }
                                break;
                            case "HireAnyCat":
                                OfferHireFreeCat();
                                break;
                        }
                    }
                }
            }

            // A DamageValueOnCard of 0 or above switches on the damage check for this ticker.
            if (DebugManager.DamageValueOnCard >= 0)
            {
                ticker.DebugCheckDamage = true;
            }
            // The newly placed cat becomes the selected ticker.
            SelectTickerAsActive(ticker);

            KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
        }   // NewSlotPurchased

        /// <summary>
        /// Offers a free cat limited to one rarity. The label key is "rarity_" plus the lower-cased
        /// enum name, so a member named Epic would look up "rarity_epic".
        /// </summary>
        public void OfferHireFreeRarityCat(CatRarity rarity)
        {
            CatRarityRestriction restriction = new CatRarityRestriction(rarity);
            string strRarity = CatLocalizationManager.Get.Translate("rarity_" + rarity.ToString().ToLower());

            PopupCatSelect.Settings settings = new PopupCatSelect.Settings();
            settings.description = CatLocalizationManager.Get.Translate("hire_free_rarity_cat", new Dictionary<string, string>() { { "rarity", strRarity } });
            settings.restrictions = new List<IRestriction<CatInstance>>();
            settings.restrictions.Add(restriction);

            OfferHireFreeCat(settings);
        }
        /// <summary>
        /// Offers a free cat limited to a star count. The number is passed as text under the
        /// "stars" placeholder of the description.
        /// </summary>
        public void OfferHireFreeStarCat(int stars)
        {
            CatStarRestriction restriction = new CatStarRestriction(stars);

            PopupCatSelect.Settings settings = new PopupCatSelect.Settings();
            settings.description = CatLocalizationManager.Get.Translate("hire_free_star_cat", new Dictionary<string, string>() { { "stars", stars.ToString() } });
            settings.restrictions = new List<IRestriction<CatInstance>>();
            settings.restrictions.Add(restriction);

            OfferHireFreeCat(settings);
        }
        /// <summary>
        /// Offers a free cat of one specific actor. If the actor has no CatData, only an error is
        /// logged and no popup opens.
        /// </summary>
        public void OfferHireFreeIDCat(ActorID actorID)
        {
            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);

            if (catData != null)
            {
                CatActorIDRestriction restriction = new CatActorIDRestriction(actorID);
                string catName = CatLocalizationManager.Get.Translate(catData.name);

                PopupCatSelect.Settings settings = new PopupCatSelect.Settings();
                settings.description = CatLocalizationManager.Get.Translate("hire_free_id_cat", new Dictionary<string, string>() { { "cat", catName } });
                settings.restrictions = new List<IRestriction<CatInstance>>();
                settings.restrictions.Add(restriction);

                OfferHireFreeCat(settings);
            }
            else
            {
                Logger.Error(String.Format("[MainGame] OfferHireFreeIDCat: unable to find CatData for \"{0}\"", actorID.ToString()));
            }
        }
        /// <summary>
        /// Offers any cat: with restrictions set to null, the popup is given no filter.
        /// </summary>
        public void OfferHireFreeCat()
        {
            PopupCatSelect.Settings settings = new PopupCatSelect.Settings();
            settings.description = CatLocalizationManager.Get.Translate("hire_free_cat");
            settings.restrictions = null;

            OfferHireFreeCat(settings);
        }
        /// <summary>
        /// Shared last step of all offers. It overwrites cancelable, source and callback on the
        /// caller's settings, then spawns the "ui_popup_cat_select" prototype full screen. The
        /// chosen cat arrives in EquipFreeCat.
        /// </summary>
        protected void OfferHireFreeCat(PopupCatSelect.Settings settings)
        {
            settings.cancelable = true;
            settings.source = PopupCatSelect.Source.Inventory;
            settings.callback = EquipFreeCat;

            IUIPrototype uiPopup = mGlobalUI.FullscreenUI.GetPrototype("ui_popup_cat_select");
            mGlobalUI.FullscreenUI.Spawn(uiPopup, settings);
        }
        /// <summary>
        /// Popup callback. A non-null cat is wrapped in NewCatData and given to the first remaining
        /// updater, and nothing happens if there are no updaters. A null cat is only logged as a
        /// warning.
        /// </summary>
        public void EquipFreeCat(CatInstance catInstance)
        {
            if (catInstance != null)
            {
                if (mCatSlotUpdaters.Count > 0)
                {
                    NewCatData data = new NewCatData(catInstance);
                    mCatSlotUpdaters[0].UseCat(data, true);
                }
            }
            else
            {
                Logger.Warning("[MainGame] EquipFreeCat: No cat provided, this is harmless");
            }
        }

        /// <summary>
        /// Moves the cat in catSlotID back to the inventory and turns the slot into a purchasable
        /// slot again. The ownSlotAfterEject flag decides whether the slot stays in freeSlots. Hard
        /// currency ("ejectCostHC") is deducted first, when spendHCToEject is set.
        /// </summary>
        public void CatEject(CatSlotID catSlotID, bool ownSlotAfterEject, bool endOfQuestEject, bool spendHCToEject, out CatInstance ejectedCatInstance)
        {
            if (spendHCToEject)
            {
                KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetDouble("ejectCostHC"), "eject");
            }

            Ticker ejectTicker = null;
            ejectedCatInstance = null;
            for (int i = 0; i < mTickers.Count; i++)
            {
                if (mTickers[i].SlotID == catSlotID)
                {
                    ejectTicker = mTickers[i];

                    // Clears the selection before the ticker is removed, so the active ticker
                    // never points at a removed one.
                    if (ejectTicker == mActiveTicker)
                    {
                        SelectTickerAsActive(null);
                    }

                    // Remove from save data
                    TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(ejectTicker.SlotID);
                    // Extra levels and extra stars are reset to zero before the cat is sent to the
                    // inventory.
                    tickerSave.extraLevels = 0;
                    tickerSave.catInstance.ExtraStars = 0;

                    // Frees the actor position that NewSlotPurchased reserved.
                    SetActorPosAvailable(tickerSave.actorPos, true);

                    // Move the cat to the inventory
                    ejectedCatInstance = tickerSave.catInstance;
                    // Breaks the cat's link to its save before it goes into the inventory; the
                    // save itself is cleared for the slot a few lines below.
                    ejectedCatInstance.tickerSave = null;
                    CatInventoryManager.Get.AddItem(tickerSave.catInstance);
                    // Removing at index i is fine inside this loop, because the break at the end
                    // of this block stops the iteration right after.
                    RemoveTickerAtIndex(i);
                    KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotID, null);

                    // An owned slot is added to freeSlots only once, so repeated ejects leave no
                    // duplicates. Otherwise the slot is taken out of freeSlots.
                    if (ownSlotAfterEject)
                    {
                        if (!KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(catSlotID))
                        {
                            KoSingletonManager<PlayerInfo>.Get.freeSlots.Add(catSlotID);
                        }
                    }
                    else
                    {
                        KoSingletonManager<PlayerInfo>.Get.freeSlots.Remove(catSlotID);
                    }

                    // Spawn UI
                    CatSlotInit catSlotData = FindCatSlot(catSlotID);
                    // Uses the same SlotID - 1 mapping as NewSlotPurchased to put the slot UI back
                    // at its place in the list.
                    int catSlotIndex = (int)catSlotID - 1;
                    ICatSlotUI ui = mUIPopulator.InsertCatSlot(catSlotIndex);

                    CatSlotUpdate slotUpdate = new CatSlotUpdate(ui, this, catSlotData, mGlobalUI);
                    AddCatSlotUpdater(slotUpdate);
                    slotUpdate.AllowPurchase(true);

                    KoEvents.DispatchEvent(CAT_EJECTED_DPS, CurrencyType.Null);
                    // Listeners receive the ejected cat, the slot number as an int, and whether
                    // the eject was caused by a quest ending.
                    KoEvents.DispatchEvent(MainGame.CAT_EJECTED, tickerSave.catInstance, (int)catSlotID, endOfQuestEject);

                    break;
                }
			}


            // The ticker detaches from its slot only after the bookkeeping above. If no ticker
            // held this slot, an error is logged.
            if (ejectTicker != null)
            {
                ejectTicker.RemoveFromSlot();
            }
            else
            {
                Logger.Error("Could not eject cat from " + catSlotID);
            }

            CatInventoryManager.Get.ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(ejectedCatInstance));

            KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
        }

        /// <summary>
        /// Returns the owned updater with the lowest slot ID, or null if none is owned. For
        /// example, with owned updaters in slots 5 and 3, the one in slot 3 is returned, whatever
        /// their list order.
        /// </summary>
        public CatSlotUpdate FindFirstCatSlot()
        {
            CatSlotUpdate ret = null;
            int firstCatSlotNumber = int.MaxValue;
            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                CatSlotUpdate slotUpdate = mCatSlotUpdaters[i];
                if (slotUpdate.IsOwned())
                {
                    int catSlotNumber = (int)slotUpdate.ID;
                    if (catSlotNumber < firstCatSlotNumber)
                    {
                        firstCatSlotNumber = catSlotNumber;
                        ret = slotUpdate;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first updater whose ID matches, or null.
        /// </summary>
        public CatSlotUpdate FindCatSlotUpdate(CatSlotID catSlotID)
        {
            CatSlotUpdate ret = null;
            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                if (mCatSlotUpdaters[i].ID == catSlotID)
                {
                    ret = mCatSlotUpdaters[i];
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs two passes when the quest sets a slot limit. The first ejects every cat above the
        /// limit, going down from slot 24: a limit of 6 checks slots 24 to 7. The second ejects any
        /// remaining cat the quest does not allow. Every eject here releases the slot, is flagged
        /// as end-of-quest, and costs no currency.
        /// </summary>
        public void QuestLimitEject(QuestData data)
        {
            if (data != null && data.worldOverride.slotLimit.HasValue)
            {
                int slotLimit = data.worldOverride.slotLimit.Value;
                int maxCatSlot = 24;
                for (int i = maxCatSlot; i > slotLimit; i--)
                {
                    CatSlotID catSlotID = (CatSlotID)i;
                    TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(catSlotID);
                    if (tickerSave != null)
                    {
                        CatInstance ejectedCatInstance;
                        CatEject(catSlotID, false, true, false, out ejectedCatInstance);
                    }
                }

                for (CatSlotID i = CatSlotID.CatSlot01; i <= CatSlotID.CatSlot24; ++i)
                {
                    TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(i);
                    if (tickerSave != null && !data.CanCatParticipateInQuest(tickerSave.catInstance))
                    {
                        CatInstance ejectedCatInstance = null;
                        CatEject(i, false, true, false, out ejectedCatInstance);
                    }
                }
            }
        }   // QuestLimitEject

        /// <summary>
        /// Ejects every occupied slot from 1 to 24 without charging currency, then sets every
        /// remaining updater to not owned, except the one for CatSlot01.
        /// </summary>
        public void EjectAllCats(bool ownSlotAfterEject)
        {
            for (CatSlotID c = CatSlotID.CatSlot01; c <= CatSlotID.CatSlot24; c++)
            {
                TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(c);
                if (tickerSave != null)
                {
                    CatInstance catInstance;
                    CatEject(c, ownSlotAfterEject, true, false, out catInstance);
                }
            }

            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                CatSlotUpdate update = mCatSlotUpdaters[i];
                bool firstSlot = update.CatSlotInit.thisCatSlotID == CatSlotID.CatSlot01;
                update.SetOwned(firstSlot, false);
            }
        }   // EjectAllCats

        /// <summary>
        /// Every active ticker has its level clamped to the given range.
        /// </summary>
        public void ClampCatLevels(int minCatLevel, int maxCatLevel)
        {
            for (int t = 0; t < mTickers.Count; t++)
            {
                mTickers[t].ClampLevel(minCatLevel, maxCatLevel);
            }
        }

        /// <summary>
        /// Returns false as soon as any saved cat sits in a slot numbered above the quest's slot
        /// limit. For example, with a limit of 4 and cats in slots 1, 2 and 6, the result is false.
        /// It returns true when there is no quest data or no limit.
        /// </summary>
        public bool CanAddMoreCats(QuestData data)
        {
            bool ret = true;
            if (data != null && data.worldOverride.slotLimit.HasValue)
            {
                int slotLimit = data.worldOverride.slotLimit.Value;
                int count = KoSingletonManager<PlayerInfo>.Get.GetTickerCount;
                for (int i = 0; i < count; ++i)
                {
                    if ((int)KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catSlot > slotLimit)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }  // CanAddMoreCats

        /// <summary>
        /// Resets slot ownership in the save: freeSlots is emptied and every real slot gets level
        /// 0, except CatSlot01, which gets level 1. The Null member is skipped.
        /// </summary>
        public void UnpurchaseAllSlots()
        {
            KoSingletonManager<PlayerInfo>.Get.freeSlots.Clear();
            Array enumValues = Enum.GetValues(typeof(CatSlotID));
            for (int i = 0; i < enumValues.Length; i++)
            {
                CatSlotID catSlotID = (CatSlotID)enumValues.GetValue(i);
                if (catSlotID != CatSlotID.Null)
                {
                    bool firstSlot = catSlotID == CatSlotID.CatSlot01;
                    KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(catSlotID, firstSlot ? 1 : 0);
                }
            }
        }   // UnpurchaseAllSlots

        /// <summary>
        /// Returns the slot definition with this ID, or null if none matches.
        /// </summary>
        public CatSlotInit FindCatSlot(CatSlotID catSlotID)
        {
            for(int i = 0; i < mCatSlotInits.Count; i++)
            {
                if(mCatSlotInits[i].thisCatSlotID == catSlotID)
                {
                    return mCatSlotInits[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-null ticker whose Cat compares equal with ==, or null if none
        /// does.
        /// </summary>
        public Ticker FindTicker (CatInstance catInstance)
        {
            Ticker ret = null;
            for(int i = 0; i < mTickers.Count; ++i)
            {
                Ticker ticker = mTickers[i];
                if(ticker != null && ticker.Cat == catInstance)
                {
                    ret = ticker;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the ticker definition for the actor, or null. The local ret is reused for each
        /// candidate, so the explicit null return is what signals no match.
        /// </summary>
        public TickerInit FindTickerInit(ActorID actorID)
        {
            TickerInit ret = null;
            for(int ti = 0; ti < mTickerInits.Count; ti++)
            {
                ret = mTickerInits[ti];
                if(ret.thisActorID == actorID)
                {
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// The game is saved on quit only when the serialization manager's saveOnDestroy flag is
        /// set.
        /// </summary>
        public void OnApplicationQuit(DateTime now)
        {
            if (CatSerializationManager.Get.saveOnDestroy)
            {
                SaveGame(now);
            }
        }

        /// <summary>
        /// Prestige clears the selected ticker.
        /// </summary>
        void OnPrestige(EventParamsInfo epi)
        {
            SelectTickerAsActive(null);
        }

        /// <summary>
        /// Total damage per second over all tickers, using each ticker's death-aware value.
        /// </summary>
        protected double CalculateTickerDPS()
        {
            double totalDPS = 0;
            for (int t = 0; t < mTickers.Count; t++)
            {
                double dps = mTickers[t].DPSDamageConsiderDeath;
                totalDPS += dps;
            }

            return totalDPS;
        }
        /// <summary>
        /// Same sum as CalculateTickerDPS, over the crit values.
        /// </summary>
        protected double CalculateTickerCritDPS()
        {
            double totalDPS = 0;
            for (int t = 0; t < mTickers.Count; t++)
            {
                double dps = mTickers[t].CritDPSDamageConsiderDeath;
                totalDPS += dps;
            }

            return totalDPS;
        }

        /// <summary>
        /// The event listener is removed before ShutDown runs, so no event arrives during teardown.
        /// </summary>
        public void OnDestroy()
        {
            KoEvents.RemoveListener(this);
            ShutDown();
        }

        /// <summary>
        /// Estimates seconds until the first unowned slot the player cannot yet afford, in
        /// mCatSlotInits order, becomes affordable. Returns -1 if there is no such slot. For
        /// example, with a cost of 1000, 400 coins held, 50 coins per enemy, 100 dog HP and 50 DPS:
        /// 12 enemies × (2 + 0.75) s gives 33 s.
        /// </summary>
        public double CalcSecondsUntilNextSlotAvailable()
        {
            CatSlotInit slotToConsider = null;
            for (int csi = 0; csi < mCatSlotInits.Count; csi++)
            {
                CatSlotInit slot = mCatSlotInits[csi];
                TickerSave existingSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(slot.thisCatSlotID);
                bool slotOwned = existingSave != null;
                // Unowned slots the player can already afford are skipped, so the search continues
                // to a later slot.
                if (!slotOwned)
                {
                    if (!KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Soft, slot.PurchaseCost))
                    {
                        slotToConsider = slot;
                        break;
                    }
                }
            }

            double slotSeconds = -1;
            if (slotToConsider != null)
            {
                double cost = slotToConsider.PurchaseCost;
                double coinsToFarm = cost - KoSingletonManager<PlayerInfo>.Get.SoftCurrency;

                // CalcGrindValues is called before the two mGrind fields are read. With a total
                // DPS of 0, the double division gives infinity instead of throwing.
                CalcGrindValues();
                double enemiesToKill = Math.Ceiling(coinsToFarm / mGrindCoinsPerEnemy);
                double secondsPerEnemy = (mGrindDogHP / CalculateTickerDPS()) + 0.75d;
                slotSeconds = enemiesToKill * secondsPerEnemy;
            }
            return slotSeconds;
        }

        /// <summary>
        /// Returns the first ticker whose definition has this actor, or null.
        /// </summary>
        private Ticker GetTicker(ActorID actorID)
        {
            Ticker ret = null;
            for (int t = 0; t < mTickers.Count; t++)
            {
                if (mTickers[t].GetTickerInit().thisActorID == actorID)
                {
                    ret = mTickers[t];
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds weighted tickets from the ticker saves in order, with weight = 10n - 10n(i/n)².
        /// For n = 4, i = 0, 1 and 2 give 40, 37 (37.5 truncated) and 30. The last save and dead
        /// cats get no ticket. Every save's cat must have a ticker, since IsDead is read from it.
        /// Returns true when a cat was picked; otherwise only m1v1CatSave is cleared.
        /// </summary>
        protected bool PickRandomCatFor1v1()
        {
            List<int> ticketWeights = new List<int>();
            List<Ticker> tickets = new List<Ticker>();

            for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; i++)
            {
                double cmp = (double)KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count;
                int weight = (int)(cmp * 10 - cmp * 10 * Math.Pow((i / cmp), 2));
                Ticker ticker = GetTicker(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].CatID);
                if (weight > 0 && !ticker.IsDead && i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count - 1)
                {
                    ticketWeights.Add(weight);
                    tickets.Add(ticker);
                }
            }

            if (ticketWeights.Count > 0)
            {
                m1v1Cat = MathTools.GetRandom(tickets, ticketWeights);
                m1v1CatSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(m1v1Cat.SlotID);
            }
            else
            {
                m1v1CatSave = null;
            }

            return null != m1v1CatSave;
        }

        /// <summary>
        /// Creates the duel timeline on first use and recalculates difficulty on later calls.
        /// Elapsed time is reset to 0 in both cases.
        /// </summary>
        protected void CalculateDuelDifficulty()
        {
            if (KoSingletonManager<PlayerInfo>.Get.duelTimeline == null)
            {
                KoSingletonManager<PlayerInfo>.Get.duelTimeline = new DuelTimeline();
            }
            else
            {
                KoSingletonManager<PlayerInfo>.Get.duelTimeline.RecalculateDifficulty();
            }
            KoSingletonManager<PlayerInfo>.Get.duelTimeline.elapsedTime = 0;
        }

        /// <summary>
        /// Only the ticker that owns the current 1v1 save plays its crit visuals.
        /// </summary>
        protected void DuelCatAttack()
        {
            for (int t = 0; t < mTickers.Count; t++)
            {
                Ticker ticker = mTickers[t];
                if (ticker.IsThisYourSave(m1v1CatSave))
                {
                    ticker.PerformCritVisuals();
                }
            }
        }

        protected void DuelDogAttack()
        {
        }

        /// <summary>
        /// The cat owning catSave is moved to the 1v1 spot and every other cat goes off screen.
        /// MoveCatsAfter1v1 brings them all back.
        /// </summary>
        protected void Show1v1CatAndMoveActors(TickerSave catSave)
        {
            for(int t = 0; t < mTickers.Count; t++)
            {
                Ticker ticker = mTickers[t];
                if(ticker.IsThisYourSave(catSave))
                {
                    ticker.MoveUITo1v1();
                }
                else
                {
                    ticker.MoveUIOffScreen();
                }
            }
        }

        /// <summary>
        /// Returns every ticker's UI to the screen, including the cat that fought the 1v1.
        /// </summary>
        protected void MoveCatsAfter1v1()
        {
            for (int t = 0; t < mTickers.Count; t++)
            {
                Ticker ticker = mTickers[t];
                ticker.MoveUIOnScreen();
            }
        }
        /// <summary>
        /// Every enemy UI goes to DogPos1_1. With includeHPBar set, the HP bar is switched back to
        /// Normal, which is repeated per enemy with the same value.
        /// </summary>
        protected void MoveDogsAfter1v1(bool includeHPBar = false)
        {
            if(HasEnemyUI)
            {
                for(int i = 0; i < CurrentEnemyGroup.ui.Count; i++)
                {
                    CurrentEnemyGroup.ui[i].ActorPos = ActorPosition.DogPos1_1;

                    if(includeHPBar)
                    {
                        mGlobalUI.HPMode = HPBarMode.Normal;
                    }
                }
            }
        }

        // Debug functions
        #region Fill Slots For Free
        private string GetHalloweenCats()
        {
            // Fills the slots with cats starting from actor number 200.
            return GetCats(200);
        }
        /// <summary>
        /// Collects one non-excluded actor ID per slot, counting up from startIndex. It stops when
        /// every slot has one or after NUM_CATS. Entries left unfilled keep the default ActorID
        /// value.
        /// </summary>
        private string GetCats(int startIndex)
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            int catIndex = 0;
            int maxCat = ActorIDConst.NUM_CATS;
            for (int i = startIndex; i <= maxCat; i++)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[catIndex++] = (ActorID)i;
                    if (catIndex >= catIDs.Length)
                        break;
                }
            }
            return GetCats(catIDs);
        }    // GetCats
        /// <summary>
        /// Picks the next non-excluded actor after the cat in the first slot, wrapping around to 1.
        /// Only entry 0 of the array is filled. The first slot must hold a saved cat.
        /// </summary>
        private string IterateFirstCat()
        {
            ActorID firstCatID = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(mCatSlotInits[0].thisCatSlotID).CatID;

            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            bool catFound = false;
            int catIndex = 0;
            int maxCat = ActorIDConst.NUM_CATS;
            for (int i = (int)firstCatID + 1; i <= maxCat; i++)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[catIndex++] = (ActorID)i;
                    catFound = true;
                    if (catIndex >= 1)
                        break;
                }
            }

            if (!catFound)
            {
                for (int i = 1; i <= maxCat; i++)
                {
                    if (!ActorIDConst.IsCatExcluded(i))
                    {
                        catIDs[catIndex++] = (ActorID)i;
                        if (catIndex >= 1)
                            break;
                    }
                }
            }
            return GetCats(catIDs);
        }    // IterateFirstCat
        /// <summary>
        /// Mirror of IterateFirstCat: it steps to the previous non-excluded actor and wraps around
        /// from NUM_CATS.
        /// </summary>
        private string ReverseFirstCat()
        {
            ActorID firstCatID = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(mCatSlotInits[0].thisCatSlotID).CatID;

            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            bool catFound = false;
            int catIndex = 0;
            int minCat = 1;
            for (int i = (int)firstCatID - 1; i >= minCat; i--)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[catIndex++] = (ActorID)i;
                    catFound = true;
                    if (catIndex >= 1)
                        break;
                }
            }

            if (!catFound)
            {
                for (int i = ActorIDConst.NUM_CATS; i >= minCat; i--)
                {
                    if (!ActorIDConst.IsCatExcluded(i))
                    {
                        catIDs[catIndex++] = (ActorID)i;
                        if (catIndex >= 1)
                            break;
                    }
                }
            }
            return GetCats(catIDs);
        }    // ReverseFirstCat
        /// <summary>
        /// Gives each slot an independent random non-excluded cat.
        /// </summary>
        private string GetAnyCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = ChooseRandomCat();
            }
            return GetCats(catIDs);
        }
        /// <summary>
        /// Gives each slot a random cat whose definition is not flying.
        /// </summary>
        private string GetLandCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = ChooseRandomLandCat();
            }
            return GetCats(catIDs);
        }
        /// <summary>
        /// Puts one cat in every slot: the debug override when it is non-zero, otherwise a single
        /// random pick.
        /// </summary>
        private string GetSameCats()
        {
            ActorID catID = (int)mDebugOverrideGachaCatID != 0 ? mDebugOverrideGachaCatID : ChooseRandomCat();
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = catID;
            }
            return GetCats(catIDs);
        }
        /// <summary>
        /// Picks random cats from the range the helper yields: with minimum 1 and maximum 199, the
        /// modulo 198 gives IDs 1 to 198.
        /// </summary>
        private string GetCheapCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = ChooseRandomCatInRange(1, 199);
            }
            return GetCats(catIDs);
        }
        /// <summary>
        /// Clears cat-dependent data, all tickers, actor UI, slot updaters and enemies, then
        /// rebuilds each slot from catIDs[i]. A slot gets a ticker when both a TickerInit and
        /// CatData exist, and a purchasable slot updater otherwise. Boosted stars cycle 1 to 5 by
        /// slot index.
        /// </summary>
        private string GetCats(ActorID[] catIDs)
        {
            KoSingletonManager<PlayerInfo>.Get.DebugClearDataThatDependsOnCats();

            RemoveAllTickers();
            mUIPopulator.ClearActors();
            RemoveAllCatSlotUpdaters();

            DespawnAllEnemies();

            for (int i = 0; i < mCatSlotInits.Count; i++)
            {
                CatSlotInit catSlotInit = mCatSlotInits[i];
                ActorID catID = catIDs[i];
                TickerInit tickerInit = FindTickerInit(catID);
                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
                if (tickerInit != null && catData != null)
                {
                    CatInstance catInstance = new CatInstance(catData);
                    catInstance.NumberOfBoostedStars = 1 + i % 5;
                    bool findFlyer = !tickerInit.flying;
                    // The findFlyer value set just above is replaced by FindBestActorPos's out
                    // value, which is what AddCat receives.
                    TickerSave tickerSave = new TickerSave(catInstance, GameNow, GameNow, catSlotInit.thisCatSlotID, FindBestActorPos(catData.IsFlying, out findFlyer), 0, 0, 0);
                    KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotInit.thisCatSlotID, tickerSave);

                    bool doRecursion = false;
                    ICatUI catUI = mUIPopulator.AddCat(tickerSave.CatID, -1, findFlyer, doRecursion);

                    bool dontUseCatSavePosition = true;
                    Ticker ticker = new Ticker(catUI, this, tickerInit, catSlotInit, mGlobalUI, mStaticVars, dontUseCatSavePosition);
                    AddTicker(ticker);

                    catUI.SetTickerInit(tickerInit);
                }
                else
                {
                    ICatSlotUI slotUI = mUIPopulator.AddCatSlot(i);

                    CatSlotUpdate slotUpdate = new CatSlotUpdate(slotUI, this, catSlotInit, mGlobalUI);
                    AddCatSlotUpdater(slotUpdate);
                    slotUpdate.AllowPurchase(true);
                }
            }

            // Steps the wave counter back, then deals the current group's total health three times
            // in a row.
            KoSingletonManager<PlayerInfo>.Get.waveNumber--;
            DespawnAllEnemies();

            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false, null, null);
            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false, null, null);
            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false, null, null);

            return null;
        }    // GetCats
        /// <summary>
        /// Draws 1 + Next() % NUM_CATS and redraws until the ID is not excluded.
        /// </summary>
        private ActorID ChooseRandomCat()
        {
            ActorID catID = (ActorID)(1 + mDebugCatRandomizer.Next() % ActorIDConst.NUM_CATS);
            while (ActorIDConst.IsCatExcluded((int)catID))
            {
                catID = (ActorID)(1 + mDebugCatRandomizer.Next() % ActorIDConst.NUM_CATS);
            }
            return catID;
        }
        /// <summary>
        /// Draws minCatID + Next() % (maxCatID - minCatID) and redraws until the result is not
        /// excluded, so maxCatID itself is never drawn.
        /// </summary>
        private ActorID ChooseRandomCatInRange(int minCatID, int maxCatID)
        {
            ActorID catID = (ActorID)(minCatID + mDebugCatRandomizer.Next() % (maxCatID - minCatID));
            while (ActorIDConst.IsCatExcluded((int)catID))
            {
                catID = (ActorID)(minCatID + mDebugCatRandomizer.Next() % (maxCatID - minCatID));
            }
            return catID;
        }
        /// <summary>
        /// Keeps drawing random cats until one is not flying. Each drawn ID must have a TickerInit,
        /// since its flying flag is read.
        /// </summary>
        private ActorID ChooseRandomLandCat()
        {
            ActorID catID = ChooseRandomCat();
            TickerInit tickerInit = FindTickerInit(catID);
            while (tickerInit.flying)
            {
                catID = ChooseRandomCat();
                tickerInit = FindTickerInit(catID);
            }
            return catID;
        }
        /// <summary>
        /// Marks the first updater's slot at level 1, removes its UI, and places a locked one-star
        /// cat of the given actor through NewSlotPurchased. That call then removes the updater that
        /// matches the slot.
        /// </summary>
        public void AddCatToNextSlot(ActorID catID)
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                CatSlotInit slotInit = mCatSlotUpdaters[0].CatSlotInit;
                KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(slotInit.thisCatSlotID, 1);
                mCatSlotUpdaters[0].RemoveSlotUI();

                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
                CatInstance catInstance = new CatInstance(catData)
                {
                    NumberOfBoostedStars = 1,
                    IsLocked = true
                };

                NewSlotPurchased(slotInit, catInstance);
            }
        }   // AddCatToNextSlot
        /// <summary>
        /// Marks the first updater owned and removes its UI. It then gives a locked five-star
        /// Cat0013 to the lowest-numbered owned updater found through the MainGameBehaviour
        /// singleton, which may not be the same updater as mCatSlotUpdaters[0].
        /// </summary>
        public string DebugAddCat()
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                CatSlotInit slotInit = mCatSlotUpdaters[0].CatSlotInit;
                mCatSlotUpdaters[0].SetOwned(true, false);
                mCatSlotUpdaters[0].RemoveSlotUI();

                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(ActorID.Cat0013);
                CatInstance catInstance = new CatInstance(catData)
                {
                    NumberOfBoostedStars = 5,
                    IsLocked = true
                };

                NewCatData data = new NewCatData(catInstance);

                CatSlotID catSlotId = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot().ID;
                CatSlotUpdate catSlotUpdate = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot();
                catSlotUpdate.UseCat(data, true);
            }

            return null;
        }
        /// <summary>
        /// Fills the next slot with the debug override cat and star count when they are non-zero.
        /// Otherwise it uses a random cat with 1 star.
        /// </summary>
        private string GetNextCat()
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                ActorID catID = (int)mDebugOverrideGachaCatID != 0 ? mDebugOverrideGachaCatID : ChooseRandomCat();
                int stars = (mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : 1);
                FillNextSlotForFree(catID, stars);
            }
            return null;
        }   // GetNextCat
        #endregion
    }
}

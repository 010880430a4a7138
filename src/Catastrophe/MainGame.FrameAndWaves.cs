/*
 * Update is the per-frame entry and keeps a fixed order: first the timers, which yield the game
 * delta; then UI upkeep, saving and delayed enemy despawns; then a wave spawn when one is due, the
 * away-time check and the cats. Only while the game is not paused do abilities, the boss and duel
 * timers, the enemies and the end-of-wave check run. The slot updaters always come last. Waves
 * turn on TimeUntilSpawn and CurrentEnemyGroup: UpdateLocation ends a cleared wave, RequestNewWave
 * sets the wait, and SpawnWave builds the next group once the wait is over. mTickers,
 * mCatSlotUpdaters and the cached free cat positions are kept in step through the add and remove
 * helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

namespace Catastrophe
{
    // The running part of the game: the frame loop that drives the timers, the cats and the enemy waves, the lists of
    // cats (tickers) and empty slots, the boss battle and the duel timers, the away time, the gacha rolls and the
    // handlers of the events and debug buttons that Start registers.
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        public enum GameMode
        {
            DataPipeline,
            LoadFromCSV,
        }

        /// <summary>
        /// ClickFightBoss spawns this prototype in the fullscreen UI when a quest reaches its end
        /// location.
        /// </summary>
        public const string BOSS_BATTLE_PROTOTYPE = "ui_popup_boss_battle";
        /// <summary>
        /// StartGacha spawns this prototype as a SummonPagePopup.
        /// </summary>
        public const string SUMMON_PAGE_PROTOTYPE = "ui_summon_page_panel";
        /// <summary>
        /// The three stat names are sent as INCREMENT_STAT events: kills and boss kills from
        /// DespawnEnemy, completed waves from UpdateLocation.
        /// </summary>
        public const string ENEMIES_KILLED_STAT = "ENEMIES_KILLED";
        public const string BOSSES_KILLED_STAT = "BOSSES_KILLED";
        public const string WAVES_COMPLETED_STAT = "WAVES_COMPLETED";
        /// <summary>
        /// The source key passed to SetPause in ClickFightBoss. Pausing and unpausing must use the
        /// same key.
        /// </summary>
        const string cBossBattlePauseSource = "bossBattle";
        /// <summary>
        /// IsUpperFloor counts every cat position whose int value is at or above this one as upper
        /// floor. FindBestActorPos falls back to it for flying cats.
        /// </summary>
        const int cFirstUpperFloorCatPos = (int)ActorPosition.CatPos17;

        /// <summary>
        /// An enemy view waiting to leave. timer counts down by the frame's deltaTime, and
        /// DespawnDeath runs once it reaches zero or below.
        /// </summary>
        class PendingDespawn
        {
            public IDogUI ui;
            public float timer;
        }

        /// <summary>
        /// DespawnEnemy fills this list when given a delay. UpdatePendingDespawns drains it frame
        /// by frame, and FlushPendingDespawns empties it all at once before a new wave.
        /// </summary>
        List<PendingDespawn> mPendingDespawns = new List<PendingDespawn>();
        /// <summary>
        /// When the player left. Set from the save's lastTimePlayed on the first frame and from
        /// GameNow when focus is lost. The default value means unknown, and CheckTimeAway then does
        /// nothing.
        /// </summary>
        DateTime mAwaySince;
        /// <summary>
        /// Set on the first frame when mIsFirstSpawn holds, or when focus returns. Update clears it
        /// only once an enemy group exists.
        /// </summary>
        bool mCheckAwayTimeNextFrame;
        bool mShowGraphs;

        /// <summary>
        /// The game's shared notion of now. It is used for away time, saves, spawn stamps and the
        /// time shift of AdvanceSeconds.
        /// </summary>
        public static DateTime GameNow { get; private set; }

        #region Frame
        /// <summary>
        /// critInput below zero means no input this frame; otherwise HandleCritInput decodes it.
        /// now itself is only passed on to UpdateTimers and UpdateSave.
        /// </summary>
        public void Update(float deltaTime, DateTime now, int critInput)
        {
            // Until both lists exist the frame does nothing at all, so no timer advances and no
            // wave spawns.
            if (mTickers == null || mCatSlotUpdaters == null)
            {
                return;
            }

            // On the first frame the away start comes from the save, but the check is queued only
            // when mIsFirstSpawn is set.
            if (mFrames == 0)
            {
                mAwaySince = KoSingletonManager<PlayerInfo>.Get.lastTimePlayed;
                mCheckAwayTimeNextFrame = mIsFirstSpawn;
            }

            bool spawnDog;
            // UpdateTimers may ask for a spawn through spawnDog. Its return value drives the cats
            // and the enemies, while the raw deltaTime drives UI upkeep, saving, despawn delays
            // and the debug timer.
            float gameDeltaTime = UpdateTimers(deltaTime, now, out spawnDog);

            UpdatePopulateUIWithUpgrades();
            UpdateSave(deltaTime, now);
            UpdatePendingDespawns(deltaTime);
            UpdateNoInternetDebug(deltaTime);
            CoinDropper2.Update(deltaTime);

            if (critInput >= 0)
            {
                HandleCritInput(critInput);
            }

            // A wave spawns when UpdateTimers asks for one, or when the spawn wait has run out,
            // mNoDogSpawnTimer is negative and there is no group.
            if (spawnDog || (TimeUntilSpawn <= 0f && mNoDogSpawnTimer < 0f && CurrentEnemyGroup == null))
            {
                SpawnWave();
            }

            // The check waits for a group because CheckTimeAway returns early without one. The
            // flag stays set until a group appears.
            if (mCheckAwayTimeNextFrame && CurrentEnemyGroup != null)
            {
                mCheckAwayTimeNextFrame = false;
                CheckTimeAway(mAwaySince);
            }

            // The cats update paused too: a paused ticker deals no damage and holds its tap (crit) timer (Ticker.Update).
            UpdateTickers(gameDeltaTime);

            // While paused, abilities, the boss timer, the duel and the enemies all hold. The
            // tickers above and the slot updaters below keep updating.
            if (!KoSingletonManager<PlayerInfo>.Get.IsGamePaused)
            {
                UpdateAbilityInstances(gameDeltaTime);
                UpdateBossBattle(gameDeltaTime);
                UpdateDuel(gameDeltaTime);
                UpdateEnemies(gameDeltaTime);

                EnemyGroup group = CurrentEnemyGroup;
                // A wave ends only after the spawn wait has run out, once per group
                // (hasGivenRewards), and when no enemy is alive. UpdateLocation sets
                // hasGivenRewards and a new wait, so this branch does not run again for the same
                // group.
                if (TimeUntilSpawn <= 0f && group != null && !group.hasGivenRewards && group.FirstAliveEnemy == null)
                {
                    UpdateLocation(false);
                }
            }

            // Slot updaters get the current soft currency every frame, paused or not, so their
            // purchase state follows the wallet.
            UpdateCatSlotUpdaters();
        }

        /// <summary>
        /// Losing focus stamps the leaving time and saves, but only if the cats exist. Regaining
        /// focus queues the away check for a frame that has an enemy group. If no leaving time was
        /// ever recorded, regaining focus does nothing.
        /// </summary>
        public void OnFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                mAwaySince = GameNow;
                if (mTickers != null)
                {
                    SaveGame(GameNow);
                }
            }
            else if (mAwaySince != default(DateTime))
            {
                mCheckAwayTimeNextFrame = true;
            }
        }

        /// <summary>
        /// The last digit picks the cat and the tens pick the action. For example, 3 taps cat index
        /// 3, 13 upgrades it and 23 selects it. Any value of 20 or more selects. The warning prints
        /// the position one-based, so index 3 shows as 4.
        /// </summary>
        void HandleCritInput(int critInput)
        {
            int index = critInput % 10;
            Ticker ticker = GetTicker(index);
            if (ticker == null)
            {
                Logger.Warning(string.Format("There is no cat at position {0} to tap", index + 1));
                return;
            }

            if (critInput >= 20)
            {
                ticker.ClickToSelect();
            }
            else if (critInput >= 10)
            {
                ticker.ClickForUpgrade(mCurrentScaleMode, false);
            }
            else
            {
                ticker.ClickForTapAction();
            }
        }

        /// <summary>
        /// Enemies act only once the spawn wait is over. Each gets the cat list so it can act on
        /// the cats.
        /// </summary>
        void UpdateEnemies(float deltaTime)
        {
            EnemyGroup group = CurrentEnemyGroup;
            if (group == null || group.enemies == null || TimeUntilSpawn > 0f)
            {
                return;
            }

            for (int i = 0; i < group.enemies.Count; ++i)
            {
                group.enemies[i].Update(deltaTime, mTickers);
            }
        }

        void UpdateCatSlotUpdaters()
        {
            // Read once so every slot updater sees the same amount this frame.
            double funds = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
            for (int i = 0; i < mCatSlotUpdaters.Count; ++i)
            {
                mCatSlotUpdaters[i].Update(funds);
            }
        }

        void UpdatePendingDespawns(float deltaTime)
        {
            // Walked backwards so RemoveAt does not skip the entry after a removed one. The entry
            // leaves the list before its view despawns.
            for (int i = mPendingDespawns.Count - 1; i >= 0; --i)
            {
                PendingDespawn pending = mPendingDespawns[i];
                pending.timer -= deltaTime;
                if (pending.timer <= 0f)
                {
                    mPendingDespawns.RemoveAt(i);
                    pending.ui.DespawnDeath();
                }
            }
        }

        void FlushPendingDespawns()
        {
            // The list is swapped for a fresh one before the despawns run. Any entry added while
            // this runs lands in the new list instead of the one being walked.
            List<PendingDespawn> pendings = mPendingDespawns;
            mPendingDespawns = new List<PendingDespawn>();
            for (int i = 0; i < pendings.Count; ++i)
            {
                pendings[i].ui.DespawnDeath();
            }
        }

        void UpdateNoInternetDebug(float deltaTime)
        {
            // While the debug timer is positive it counts down and keeps the no-internet banner
            // on. The frame it reaches zero hides the banner. At zero or below nothing here is
            // touched.
            if (mDebugFakeInternetFailTimer > 0f)
            {
                mDebugFakeInternetFailTimer -= deltaTime;
                mGlobalUI.ShowNoInternet = mDebugFakeInternetFailTimer > 0f;
            }
        }
        #endregion

        #region Away Time
        /// <summary>
        /// Works out the time the player was away since the given moment. Past the welcome back delay, the next frame
        /// earns what the cats would have earned meanwhile (UpdateTickers) and opens the welcome back screen.
        /// </summary>
        void CheckTimeAway(DateTime awaySince)
        {
            // Nothing happens when away checks are off or blocked by debug, when the leaving time
            // is unknown, or when there is no enemy group.
            if (!mAllowAwayTimeCheck || mDebugBlockOfflineEarnings || awaySince == default(DateTime) || CurrentEnemyGroup == null)
            {
                return;
            }

            double seconds = (GameNow - awaySince).TotalSeconds;
            // The time away must exceed the welcome-back delay. For example, with a 60 second
            // delay, 45 seconds away counts for nothing.
            if (seconds <= mAdditionalDelayToTriggerWelcomeBack)
            {
                return;
            }

            // A positive maxOfflineSeconds caps the counted time; zero or below leaves it
            // uncapped. For example, 10000 seconds away with a cap of 7200 counts as 7200.
            double clampedSeconds = seconds;
            double maxOfflineSeconds = mStaticVars.GetDouble("maxOfflineSeconds");
            if (maxOfflineSeconds > 0d)
            {
                clampedSeconds = Math.Min(seconds, maxOfflineSeconds);
            }

            // The full time away goes to the UI as SecondsAway, and the capped time is kept for
            // the earnings.
            mUnclampedWelcomeBackSeconds = seconds;
            mClampedWelcomeBackSeconds = clampedSeconds;
            mLastClampedOfflineSeconds = clampedSeconds;
            KoSingletonManager<GlobalUI>.Get.SecondsAway = seconds;
            // This flag is what makes the earnings step run on the next frame.
            mPerformAwayGoldCalculationsThisFrame = true;

            Logger.Info(string.Format("Away for {0:0} seconds ({1:0} counted)", seconds, clampedSeconds));
        }

        /// <summary>
        /// A debug time jump: each cat gets the seconds added, listeners hear ADVANCE_SECONDS, and
        /// a positive jump then acts as if the player had left that long ago. The checks in
        /// CheckTimeAway still apply, so a jump within the welcome-back delay opens no screen.
        /// </summary>
        private void AdvanceSeconds(float seconds)
        {
            for (int i = 0; i < mTickers.Count; ++i)
            {
                mTickers[i].CheatAddSeconds(seconds);
            }

            KoEvents.DispatchEvent(ADVANCE_SECONDS, seconds);

            if (seconds > 0f)
            {
                CheckTimeAway(GameNow.AddSeconds(-seconds));
            }
        }
        #endregion

        #region Tickers
        /// <summary>
        /// Zero while the list does not exist yet.
        /// </summary>
        public int TickerCount { get { return mTickers != null ? mTickers.Count : 0; } }

        /// <summary>
        /// Out-of-range indexes give null instead of throwing. HandleCritInput and the debug
        /// buttons rely on that.
        /// </summary>
        public Ticker GetTicker(int index)
        {
            return (mTickers != null && index >= 0 && index < mTickers.Count) ? mTickers[index] : null;
        }

        /// <summary>
        /// Returns the game's own list, so any change a caller makes changes the game's cats.
        /// </summary>
        public List<Ticker> GetAllCats()
        {
            return mTickers;
        }

        /// <summary>
        /// Adding and inserting both go through OnTickersChanged with the new cat, so its saved
        /// position leaves the free list.
        /// </summary>
        private void AddTicker(Ticker ticker)
        {
            mTickers.Add(ticker);
            OnTickersChanged(ticker);
        }

        private void InsertTicker(int index, Ticker ticker)
        {
            mTickers.Insert(index, ticker);
            OnTickersChanged(ticker);
        }

        /// <summary>
        /// A removed active cat is deselected first. Passing null skips the position bookkeeping,
        /// so only the neighbours and damage info are refreshed.
        /// </summary>
        private void RemoveTickerAtIndex(int index)
        {
            Ticker ticker = mTickers[index];
            mTickers.RemoveAt(index);
            if (ticker == mActiveTicker)
            {
                SelectTickerAsActive(null);
            }
            OnTickersChanged(null);
        }

        /// <summary>
        /// Deselects, shuts every cat down and clears the list. Resetting the position cache makes
        /// the next GetAvailableCatPositions rebuild it from the saves.
        /// </summary>
        private void RemoveAllTickers()
        {
            if (mTickers == null)
            {
                return;
            }

            SelectTickerAsActive(null);
            for (int i = 0; i < mTickers.Count; ++i)
            {
                mTickers[i].ShutDown();
            }
            mTickers.Clear();
            mAvailableCatPositions = null;
        }

        /// <summary>
        /// A cat without a save keeps no position here. Neighbours and the global damage info are
        /// refreshed on every change, additions and removals alike.
        /// </summary>
        void OnTickersChanged(Ticker addedTicker)
        {
            if (addedTicker != null)
            {
                TickerSave save = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(addedTicker.SlotID);
                if (save != null)
                {
                    SetActorPosAvailable(save.actorPos, false);
                }
            }

            Ticker.CalculateCloseCats();
            KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
        }

        public void SelectTickerAsActive(Ticker ticker)
        {
            // Deselecting with null is always allowed, and selecting a cat only when
            // mTickerSelectIsAllowed is set. The event carries both the previous and the new cat,
            // even when they are the same.
            if (!mTickerSelectIsAllowed && ticker != null)
            {
                return;
            }

            Ticker previous = mActiveTicker;
            mActiveTicker = ticker;
            KoEvents.DispatchEvent(ACTIVE_TICKER_CHANGED, previous, mActiveTicker);
        }

        /// <summary>
        /// A linear search through IsThisYourSave. Null means the saved cat has no live cat, and
        /// the callers then act on the save itself.
        /// </summary>
        Ticker FindTickerForSave(TickerSave save)
        {
            for (int i = 0; i < mTickers.Count; ++i)
            {
                if (mTickers[i].IsThisYourSave(save))
                {
                    return mTickers[i];
                }
            }
            return null;
        }
        #endregion

        #region Cat Slots
        /// <summary>
        /// Keeps the list sorted by ascending ID, and a new updater goes after any with an equal
        /// ID. For example, with IDs 2, 5 and 9, an updater with ID 6 goes in at index 2.
        /// RefreshSlotUI and FillNextSlotForFree treat index 0 as the next slot.
        /// </summary>
        private void AddCatSlotUpdater(CatSlotUpdate slotUpdate)
        {
            int index = 0;
            while (index < mCatSlotUpdaters.Count && mCatSlotUpdaters[index].ID < slotUpdate.ID)
            {
                ++index;
            }
            mCatSlotUpdaters.Insert(index, slotUpdate);
        }

        /// <summary>The slot got its cat: its updater leaves the list and stops listening (the slot's UseCat still runs).</summary>
        private void RemoveCatSlotUpdaterAtIndex(int index)
        {
            // The updater is taken out of the list before it stops listening.
            CatSlotUpdate slotUpdate = mCatSlotUpdaters[index];
            mCatSlotUpdaters.RemoveAt(index);
            KoEvents.RemoveListener(slotUpdate);
        }

        /// <summary>
        /// Each updater removes its view and is disposed before the list is cleared.
        /// </summary>
        private void RemoveAllCatSlotUpdaters()
        {
            for (int i = 0; i < mCatSlotUpdaters.Count; ++i)
            {
                mCatSlotUpdaters[i].RemoveSlotUI();
                mCatSlotUpdaters[i].Dispose();
            }
            mCatSlotUpdaters.Clear();
        }

        /// <summary>Creates a cat (ticker) for each saved cat in a slot, and a slot updater for each slot without one.</summary>
        private void CreateUpdatersAndPopulateUI()
        {
            // Without the init data nothing is built, and the lists stay as they are.
            if (mCatSlotInits == null || mTickerInits == null)
            {
                Logger.Error("The cat and slot data were not loaded");
                return;
            }

            for (int i = 0; i < mCatSlotInits.Count; ++i)
            {
                CatSlotInit slotInit = mCatSlotInits[i];
                TickerSave save = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(slotInit.thisCatSlotID);
                // A saved slot becomes a cat only when its save holds a cat instance and that
                // cat's init data is found. Every other slot becomes an empty slot.
                TickerInit tickerInit = (save != null && save.catInstance != null) ? FindTickerInit(save.CatID) : null;

                if (tickerInit != null)
                {
                    // A ground cat saved on the upper floor gets a flying platform.
                    bool needsFlyingPlatform = !tickerInit.flying && IsUpperFloor(save.actorPos);
                    // The view's list index is the slot's index in mCatSlotInits.
                    ICatUI catUI = mUIPopulator.AddCat(tickerInit.thisActorID, i, needsFlyingPlatform, false);
                    catUI.SetTickerInit(tickerInit);

                    Ticker ticker = new Ticker(catUI, this, tickerInit, slotInit, mGlobalUI, mStaticVars, false);
                    AddTicker(ticker);
                }
                else
                {
                    // A save whose cat has no data is logged, and its slot is shown as empty.
                    if (save != null)
                    {
                        Logger.Error(string.Format("No cat data for the cat saved in {0}", slotInit.thisCatSlotID));
                    }

                    ICatSlotUI slotUI = mUIPopulator.AddCatSlot(i);
                    CatSlotUpdate slotUpdate = new CatSlotUpdate(slotUI, this, slotInit, mGlobalUI);
                    AddCatSlotUpdater(slotUpdate);
                }
            }

            // With both lists built, the slot views, the wallets and the damage per second are
            // brought up to date, each called with empty event data.
            RefreshSlotUI();
            UpdateCurrencies(default(EventParamsInfo));
            UpdateDPS(default(EventParamsInfo));
        }

        /// <summary>Shows the next slot to buy, lets only the first be bought, and counts the slots the player can afford.</summary>
        private void RefreshSlotUI()
        {
            // The first slot is always visible. A later slot shows if the slot before it was
            // unlockable, or for everyone once four or more cats are saved. For example, with
            // three slots and only the first affordable, the visibility is true, true, false and
            // the count is 1.
            bool nextSlot = true;
            int slotsPurchasable = 0;
            bool showSlotInHeader = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count >= 4;
            for (int i = 0; i < mCatSlotUpdaters.Count; i++)
            {
                mCatSlotUpdaters[i].Visible = (nextSlot || showSlotInHeader);
                nextSlot = false;
                // Only the slot at index 0, the lowest ID, may be bought.
                mCatSlotUpdaters[i].AllowPurchase(i == 0);

                if (mCatSlotUpdaters[i].CalcIsSlotUnlockable())
                {
                    slotsPurchasable++;
                    nextSlot = true;
                }
            }
            mGlobalUI.PurchasableSlots = slotsPurchasable;
        }

        private void LatchNextCatToFillCatSlot(CatSlotUpdate slotUpdate)
        {
            // Keeps the slot that the next new cat should fill.
            mCatSlotReadyToBeFilled = slotUpdate;
        }

        /// <summary>Puts a new cat with the given stars in the first empty slot, without charging for the slot.</summary>
        private void FillNextSlotForFree(ActorID catID, int stars)
        {
            // With no empty slot the cat is not given, and only a warning is logged.
            if (mCatSlotUpdaters.Count == 0)
            {
                Logger.Warning("There is no empty slot to fill");
                return;
            }

            bool lockedIn = true;
            // The slot with the lowest ID takes the cat locked in, and the true flag marks it as
            // free.
            mCatSlotUpdaters[0].UseCat(new NewCatData(null, catID, stars, lockedIn), true);
        }
        #endregion

        #region Cat Positions
        public List<ActorPosition> GetAvailableCatPositions()
        {
            // Built lazily: every position from CatPos01 to CatPos24, minus the positions the
            // saves hold. SetActorPosAvailable keeps it in step afterwards, and setting it to null
            // forces a rebuild. The cache itself is returned, not a copy.
            if (mAvailableCatPositions == null)
            {
                mAvailableCatPositions = new List<ActorPosition>();
                for (int pos = (int)ActorPosition.CatPos01; pos <= (int)ActorPosition.CatPos24; ++pos)
                {
                    mAvailableCatPositions.Add((ActorPosition)pos);
                }

                List<TickerSave> saves = KoSingletonManager<PlayerInfo>.Get.tickerSaves;
                for (int i = 0; i < saves.Count; ++i)
                {
                    // Remove takes out one occurrence. A saved position that is not a cat position
                    // is simply not found.
                    mAvailableCatPositions.Remove(saves[i].actorPos);
                }
            }
            return mAvailableCatPositions;
        }

        private void SetActorPosAvailable(ActorPosition actorPos, bool available)
        {
            // Positions outside CatPos01..CatPos24 are ignored in both directions, including the
            // NotSet that OnCatMoved may pass.
            if (!IsCatPosition(actorPos))
            {
                return;
            }

            List<ActorPosition> positions = GetAvailableCatPositions();
            if (available)
            {
                // No duplicates are added, and sorting restores enum order so the lowest free
                // position is picked first.
                if (!positions.Contains(actorPos))
                {
                    positions.Add(actorPos);
                    positions.Sort();
                }
            }
            else
            {
                positions.Remove(actorPos);
            }
        }

        /// <summary>
        /// The free position a new cat should take: flying cats go to the upper (penthouse) floor, the others to the
        /// ground, and either takes the other floor when its own is full.
        /// </summary>
        public static ActorPosition FindBestActorPos(bool flying, out bool isPenthouseFloor)
        {
            // Static, so it reaches the running game through MainGameBehaviour. With no game the
            // position list stays null and the fallback below is used.
            List<ActorPosition> positions = null;
            if (KoSingletonManager<MainGameBehaviour>.Exists && KoSingletonManager<MainGameBehaviour>.Get.mMainGame != null)
            {
                positions = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GetAvailableCatPositions();
            }

            ActorPosition best = ActorPosition.NotSet;
            if (positions != null)
            {
                // The first free position on the cat's own floor wins, and otherwise the first
                // free position anywhere. For example, a flying cat with CatPos03 and CatPos18
                // free gets CatPos18. With only CatPos03 free it gets CatPos03, and
                // isPenthouseFloor is false.
                for (int i = 0; i < positions.Count && best == ActorPosition.NotSet; ++i)
                {
                    if (IsUpperFloor(positions[i]) == flying)
                    {
                        best = positions[i];
                    }
                }
                if (best == ActorPosition.NotSet && positions.Count > 0)
                {
                    best = positions[0];
                }
            }

            // With no free position at all, the first position of the preferred floor is returned
            // even if a cat already holds it.
            if (best == ActorPosition.NotSet)
            {
                Logger.Warning("No free position for a cat");
                best = flying ? (ActorPosition)cFirstUpperFloorCatPos : ActorPosition.CatPos01;
            }

            isPenthouseFloor = IsUpperFloor(best);
            return best;
        }

        static bool IsCatPosition(ActorPosition actorPos)
        {
            return actorPos >= ActorPosition.CatPos01 && actorPos <= ActorPosition.CatPos24;
        }

        static bool IsUpperFloor(ActorPosition actorPos)
        {
            return IsCatPosition(actorPos) && (int)actorPos >= cFirstUpperFloorCatPos;
        }
        #endregion

        #region Waves
        /// <summary>
        /// Ends the current wave: the next one spawns after a short pause (a longer one after a lost boss fight). Until
        /// then the finished group stays the current one.
        /// </summary>
        private void RequestNewWave(bool afterFailedBossFight)
        {
            // Update spawns once TimeUntilSpawn has run down. UpdateEnemies and the end-of-wave
            // check in Update also wait for it.
            TimeUntilSpawn = afterFailedBossFight ? cTimeUntilSpawnAfterFailedBossFight : cTimeBetweenDeathAndSpawn;
        }

        /// <summary>Spawns the wave of the current location and wave number: its enemies share the wave's health and gold.</summary>
        void SpawnWave()
        {
            // Cleared at once so the spawn does not repeat. On failure it is set to 1 so Update
            // retries after the timer runs down again.
            TimeUntilSpawn = 0f;

            int waveNumber = KoSingletonManager<PlayerInfo>.Get.waveNumber;
            LocationData location = KoSingletonManager<LocationManager>.Get.Location;
            EnemyWaveData waveData = FindWaveData(location, waveNumber);
            WaveInstance wave = CurrentWave;
            if (waveData == null || waveData.enemyEntries == null || waveData.enemyEntries.Count == 0 || wave == null)
            {
                Logger.Error(string.Format("No enemy wave for location {0}, wave {1}", KoSingletonManager<LocationManager>.Get.LocationNumber, waveNumber));
                TimeUntilSpawn = 1f;
                return;
            }

            List<EnemyData> datas = new List<EnemyData>();
            List<EnemyWaveData.EnemyEntry> entries = new List<EnemyWaveData.EnemyEntry>();
            double healthWeights = 0d, goldWeights = 0d, damageWeights = 0d;
            // At most MAX_ENEMIES enemies with known data are taken. Unknown enemy IDs are skipped
            // and do not count toward the cap.
            for (int i = 0; i < waveData.enemyEntries.Count && datas.Count < MAX_ENEMIES; ++i)
            {
                EnemyData data = KoSingletonManager<CharacterManager>.Get.GetEnemyData(waveData.enemyEntries[i].enemyID);
                if (data != null)
                {
                    datas.Add(data);
                    entries.Add(waveData.enemyEntries[i]);
                    // Weights below 1 count as 1, so no enemy gets a zero share and the sums never
                    // reach zero.
                    healthWeights += Math.Max(1, data.healthWeight);
                    goldWeights += Math.Max(1, data.goldWeight);
                    damageWeights += Math.Max(1, data.damageWeight);
                }
            }

            EnemyGroup group = new EnemyGroup();
            List<ActorID> reservedActors = new List<ActorID>();
            for (int i = 0; i < datas.Count; ++i)
            {
                EnemyData data = datas[i];
                EnemyInstance enemy = new EnemyInstance(data);
                // Each enemy gets its weight's share of the wave total. For example, weights 1 and
                // 3 with a wave health of 400 give 100 and 300, and gold splits the same way by
                // its own weights. Damage is taken from the wave's health times enemyDamageScale,
                // split by damage weight.
                enemy.healthModifier.Flat = wave.totalHealth * Math.Max(1, data.healthWeight) / healthWeights;
                enemy.goldModifier.Flat = wave.totalGold * Math.Max(1, data.goldWeight) / goldWeights;
                enemy.damageModifier.Flat = wave.totalHealth * mStaticVars.GetDouble("enemyDamageScale") * Math.Max(1, data.damageWeight) / damageWeights;
                enemy.Override = entries[i];
                // An entry without a position stands at DogPos1_1.
                enemy.actorPosition = entries[i].position != ActorPosition.NotSet ? entries[i].position : ActorPosition.DogPos1_1;
                group.enemies.Add(enemy);
                // Every enemy of the wave is listed, and the list is passed to each AddDog call.
                reservedActors.Add(data.resourceID);
            }

            // The views of the enemies are shared with the previous groups through the populator's cache: the previous
            // groups let go of theirs before the new views are made.
            FlushPendingDespawns();
            SetCurrentEnemyGroup(group);

            // Each view stands beside its enemy (ui[i] is the view of enemies[i]): the enemies without a view go last.
            List<EnemyInstance> withView = new List<EnemyInstance>();
            List<EnemyInstance> withoutView = new List<EnemyInstance>();
            HashSet<ActorID> actorsShown = new HashSet<ActorID>();
            for (int i = 0; i < group.enemies.Count; ++i)
            {
                EnemyInstance enemy = group.enemies[i];
                // A view counts as common only for the first regular enemy of each resource.
                // HashSet.Add returns false for repeats, and bosses never reach the Add because of
                // the short-circuit.
                bool isCommon = enemy.enemyType == EnemyType.Regular && actorsShown.Add(enemy.resourceID);
                IDogUI dogUI = mUIPopulator.AddDog(enemy.resourceID, isCommon, false, enemy.sizeScale, reservedActors);
                if (dogUI != null)
                {
                    enemy.DogUI = dogUI;
                    dogUI.ActorPos = enemy.actorPosition;
                    group.ui.Add(dogUI);
                    withView.Add(enemy);
                }
                else
                {
                    withoutView.Add(enemy);
                }
            }
            // After the reorder, enemies[i] and ui[i] belong together for every i below ui.Count.
            // UpdateIndividualHPBars, DespawnAllEnemies and ReviveDeadEnemyMinions rely on that
            // pairing.
            withView.AddRange(withoutView);
            group.enemies = withView;

            mDogSpawnTime = GameNow;
            mLastTimeEnemySpawned = GameNow;
            // The health bar's maximum is the whole group's health, not one enemy's.
            mEnemyHPMax = group.TotalHealth;

            // A boss battle starts on the boss wave number, or whenever the group holds any boss
            // health.
            if (waveNumber == BossDogSequenceNumber || group.TotalBossHealth > 0d)
            {
                StartBossBattle();
            }

            // mInBossBattle has just been set by StartBossBattle when a boss is present, so the
            // bar switches to its timed mode.
            mGlobalUI.HPMode = mInBossBattle ? HPBarMode.Battle : HPBarMode.Normal;
            mGlobalUI.SetGroupHP(group.HealthRemaining, group.TotalHealth, HPAnimStyle.Normal);

            // The events fire only after the group, its views and the health bar are all set.
            KoEvents.DispatchEvent(ENEMY_SPAWNED, group);
            KoEvents.DispatchEvent(LocationManager.WAVE_CHANGED);
            DogNumberHasChanged();
        }

        /// <summary>The wave that replaces this wave number at the location, or else one of the location's regular waves.</summary>
        EnemyWaveData FindWaveData(LocationData location, int waveNumber)
        {
            // With no location or no overrides, SpawnWave logs the problem and retries.
            if (location == null || location.waveOverrides == null)
            {
                return null;
            }

            List<LocationData.WaveOverride> regularWaves = new List<LocationData.WaveOverride>();
            for (int i = 0; i < location.waveOverrides.Count; ++i)
            {
                LocationData.WaveOverride waveOverride = location.waveOverrides[i];
                // An entry for this exact wave number wins, and the first such entry in list order
                // is used. Entries with a negative wave form the pool of regular waves. For
                // example, with the entries (-1, A), (3, B) and (-1, C), wave 3 gets B and wave 2
                // gets A or C at random.
                if (waveOverride.wave == waveNumber)
                {
                    return KoSingletonManager<CharacterManager>.Get.GetEnemyWaveData(waveOverride.waveID);
                }
                if (waveOverride.wave < 0)
                {
                    regularWaves.Add(waveOverride);
                }
            }

            if (regularWaves.Count == 0)
            {
                return null;
            }
            // The integer Random.Range excludes its upper bound, so every pool entry can be
            // picked.
            return KoSingletonManager<CharacterManager>.Get.GetEnemyWaveData(regularWaves[UnityEngine.Random.Range(0, regularWaves.Count)].waveID);
        }

        /// <summary>The enemies changed: the cats avoid the new enemy positions and the group's health bar shows the group.</summary>
        private void DogNumberHasChanged()
        {
            // The cached actor positions are cleared so they are worked out again for the new
            // enemies.
            ActorPositions.ClearActorPosList();

            EnemyGroup group = CurrentEnemyGroup;
            // With no group, or a group without health, the bar is left alone.
            if (group != null && group.TotalHealth > 0d)
            {
                mGlobalUI.SetGroupHP(group.HealthRemaining, group.TotalHealth, HPAnimStyle.Normal);
            }
        }

        /// <summary>
        /// A wave is over when all its enemies are dead: the wave counts as completed, the location advances when its goal
        /// is met, and the next wave is requested.
        /// </summary>
        private void UpdateLocation(bool forceNextWave)
        {
            EnemyGroup group = CurrentEnemyGroup;
            // With forceNextWave the location check and the wave request run even if the wave is
            // not cleared, but rewards and the wave count only come with a cleared wave.
            bool waveCleared = group != null && group.FirstAliveEnemy == null;
            if (!waveCleared && !forceNextWave)
            {
                return;
            }

            // Asking registers the location's goal (and the stat session it counts in) the first time, so this wave counts.
            LocationManager locationManager = KoSingletonManager<LocationManager>.Get;
            bool goalMetBefore = locationManager.HasLocationsGoalBeenMet;

            // Rewards, the boss win and the wave count happen once per group, guarded by
            // hasGivenRewards.
            if (waveCleared && !group.hasGivenRewards)
            {
                group.hasGivenRewards = true;
                DropWaveRewards(group);

                // Clearing the wave during a battle wins it, before the wave number moves on.
                if (mInBossBattle)
                {
                    EndBossBattle(true);
                }

                KoSingletonManager<PlayerInfo>.Get.waveNumber++;
                KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, WAVES_COMPLETED_STAT, 1d);
                KoEvents.DispatchEvent(ALL_ENEMIES_DIED);
            }

            // AdvanceLocation may leave the location unchanged, so a move is detected by comparing
            // the numbers. Only an actual move resets the wave number and sends LOCATION_MOVED
            // with the new location first and the old one second.
            int oldLocation = locationManager.LocationNumber;
            if (goalMetBefore || locationManager.HasLocationsGoalBeenMet)
            {
                // outside a quest the HUD has no fight button (PanelLocationHUD.Refresh): the goal moves the player on after a lost boss too
                locationManager.AdvanceLocation(KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null);
            }

            if (locationManager.LocationNumber != oldLocation)
            {
                KoSingletonManager<PlayerInfo>.Get.waveNumber = 0;
                KoEvents.DispatchEvent(LocationManager.LOCATION_MOVED, locationManager.LocationNumber, oldLocation);
            }

            // The next wave is always requested here, with the short wait.
            RequestNewWave(false);
        }

        /// <summary>The diamonds and event currency the wave's enemies carry drop as pickups.</summary>
        void DropWaveRewards(EnemyGroup group)
        {
            int diamonds = group.Diamonds;
            if (diamonds > 0)
            {
                // Diamonds drop at DogPos1_1, and the pickup's destroy time argument is 2.
                mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectableDiamond, diamonds, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            }

            int eventCurrency = 0;
            for (int i = 0; i < group.enemies.Count; ++i)
            {
                eventCurrency += group.enemies[i].eventCurrency;
            }
            // The event currency of all the enemies is added up, but it drops only while the
            // player is in a quest.
            if (eventCurrency > 0 && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null)
            {
                mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectablePumpkin, eventCurrency, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            }
        }

        /// <summary>
        /// Takes an enemy off the field: a killed enemy counts as a kill and plays its death; its view leaves after the delay.
        /// </summary>
        private void DespawnEnemy(EnemyInstance enemy, IDogUI dogUI, bool killed, bool countKill, bool killedByCrit, float despawnDelay)
        {
            // Counting a kill does not depend on killed. Any enemy that is not Regular also counts
            // as a boss kill.
            if (enemy != null && countKill)
            {
                KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, ENEMIES_KILLED_STAT, 1d);
                if (enemy.enemyType != EnemyType.Regular)
                {
                    KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, BOSSES_KILLED_STAT, 1d);
                }
                KoEvents.DispatchEvent(ENEMY_DIED, enemy, killedByCrit);
            }

            if (dogUI != null)
            {
                // Only a killed enemy recoils: a crit kill gets the crit recoil with background
                // effects, and any other kill the half-crit recoil without them.
                if (killed)
                {
                    dogUI.Recoil(killedByCrit ? DogController.RecoilType.Crit : DogController.RecoilType.HalfCrit, killedByCrit);
                }

                // A positive delay queues the view for UpdatePendingDespawns, and otherwise it
                // leaves at once.
                if (despawnDelay > 0f)
                {
                    mPendingDespawns.Add(new PendingDespawn { ui = dogUI, timer = despawnDelay });
                }
                else
                {
                    dogUI.DespawnDeath();
                }
            }
        }

        private void DespawnAllEnemies(bool killed = false, bool countKills = false, bool killedByCrit = false, float despawnDelay = 0f)
        {
            EnemyGroup group = CurrentEnemyGroup;
            if (group == null || group.enemies == null)
            {
                return;
            }

            for (int i = 0; i < group.enemies.Count; ++i)
            {
                EnemyInstance enemy = group.enemies[i];
                // Enemies already handled are skipped, so calling this twice neither despawns nor
                // counts an enemy twice. The flag is set before DespawnEnemy runs.
                if (enemy == null || enemy.hasPerformedDeathActions)
                {
                    continue;
                }

                if (killed)
                {
                    // A kill sets the damage received to the full health so the enemy reads as
                    // dead.
                    enemy.damageReceived = enemy.TotalHealth;
                }
                enemy.hasPerformedDeathActions = true;
                // The view is found by index, and enemies past the end of ui have none.
                DespawnEnemy(enemy, i < group.ui.Count ? group.ui[i] : null, killed, countKills, killedByCrit, despawnDelay);
            }
        }

        /// <summary>The dead minions beside a living boss come back.</summary>
        private void ReviveDeadEnemyMinions()
        {
            EnemyGroup group = CurrentEnemyGroup;
            // Minions come back only while the boss still has health.
            if (group == null || group.BossHealthRemaining <= 0d)
            {
                return;
            }

            for (int i = 0; i < group.enemies.Count; ++i)
            {
                EnemyInstance enemy = group.enemies[i];
                // Only regular enemies that are dead and were fully despawned come back, at zero
                // damage.
                if (enemy.enemyType == EnemyType.Regular && !enemy.IsAlive && enemy.hasPerformedDeathActions)
                {
                    enemy.damageReceived = 0d;
                    enemy.hasPerformedDeathActions = false;

                    // Only enemies that had a view slot get a new view, which takes their old slot
                    // so the index pairing holds. The reserved list holds only the enemy's own
                    // resource.
                    if (i < group.ui.Count)
                    {
                        IDogUI dogUI = mUIPopulator.AddDog(enemy.resourceID, true, false, enemy.sizeScale, new List<ActorID>() { enemy.resourceID });
                        if (dogUI != null)
                        {
                            group.ui[i] = dogUI;
                            enemy.DogUI = dogUI;
                            dogUI.ActorPos = enemy.actorPosition;
                        }
                    }
                }
            }
        }

        private void UpdateIndividualHPBars(HPAnimStyle animStyle)
        {
            EnemyGroup group = CurrentEnemyGroup;
            // Bounded by both counts, so enemies without a view get no bar update.
            for (int i = 0; i < group.ui.Count && i < group.enemies.Count; ++i)
            {
                group.ui[i].SetHP(group.enemies[i].HealthRemaining, group.enemies[i].TotalHealth);
            }
        }

        public double CalcEnemyHitPoints()
        {
            return CurrentEnemyGroup != null ? CurrentEnemyGroup.HealthRemaining : 0d;
        }
        #endregion

        #region Boss Battle
        /// <summary>The fight button of the location HUD: the player goes on to the location the boss was lost at.</summary>
        public void ClickFightBoss()
        {
            LocationManager locationManager = KoSingletonManager<LocationManager>.Get;
            // Ignored during a boss battle or when the location needs no manual advance.
            if (mInBossBattle || !locationManager.RequiresUserManualLocationAdvance)
            {
                return;
            }

            int oldLocation = locationManager.LocationNumber;
            locationManager.AdvanceLocation(true);
            KoSingletonManager<PlayerInfo>.Get.waveNumber = 0;
            KoEvents.DispatchEvent(LocationManager.LOCATION_MOVED, locationManager.LocationNumber, oldLocation);

            QuestInstance quest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            // Reaching the quest's end location pauses the game for the boss battle popup. If the
            // popup fails to spawn, the pause is lifted again so the game does not stay paused.
            if (quest != null && locationManager.LocationNumber == quest.Data.endLocation)
            {
                KoSingletonManager<PlayerInfo>.Get.SetPause(true, cBossBattlePauseSource);
                if (mGlobalUI.FullscreenUI.Spawn(BOSS_BATTLE_PROTOTYPE) == null)
                {
                    KoSingletonManager<PlayerInfo>.Get.SetPause(false, cBossBattlePauseSource);
                }
            }
        }

        void StartBossBattle()
        {
            // Runs first, before mBossTime is copied into the timer.
            ChangeBossTimer(default(EventParamsInfo));
            mInBossBattle = true;
            BossTimeRemaining = mBossTime;
            mGlobalUI.BossTimeRemaining = BossTimeRemaining;
            mBossTimerFrozenTimeRemaining = 0f;
            // The logged health share starts at full, 1.
            mLoggedBossHealthPercent = 1d;
            // Counts every attempt at this level, whether won or lost.
            KoSingletonManager<PlayerInfo>.Get.bossFightAttemptsAtThisLevel++;
            KoEvents.DispatchEvent(BOSS_FIGHT_STARTED);
        }

        void EndBossBattle(bool won)
        {
            mInBossBattle = false;
            mGlobalUI.HPMode = HPBarMode.Normal;
            // The event carries the result, the reason, and the boss health share left, which is 0
            // on a win. For example, losing with 250 of 1000 boss health left logs 0.25.
            KoEvents.DispatchEvent("EndBossFight", won, won ? "Victory" : "Timeout", won ? 0d : mLoggedBossHealthPercent);
        }

        /// <summary>The boss timer runs down (unless frozen); at zero with the boss alive, the player falls back a location.</summary>
        void UpdateBossBattle(float deltaTime)
        {
            if (!mInBossBattle || CurrentEnemyGroup == null || mIsBossFrozen)
            {
                return;
            }

            // A freeze budget is spent first, and the timer holds until it is used up. For
            // example, a 2 second freeze at 0.5 second frames holds the timer for four frames.
            // While mIsBossFrozen is set, nothing here runs at all.
            if (mBossTimerFrozenTimeRemaining > 0f)
            {
                mBossTimerFrozenTimeRemaining -= deltaTime;
            }
            else
            {
                // Never drops below zero.
                BossTimeRemaining = Math.Max(0f, BossTimeRemaining - deltaTime);
            }

            EnemyGroup group = CurrentEnemyGroup;
            for (int i = 0; i < group.ui.Count; ++i)
            {
                group.ui[i].BossTimeRemaining = BossTimeRemaining;
            }
            mGlobalUI.BossTimeRemaining = BossTimeRemaining;

            // The HUD is searched for on every frame. It is given the share of time used, so with
            // mBossTime 30 and 12 seconds left it shows 0.6. A boss time of zero gives it nothing.
            PanelLocationHUD hud = UnityEngine.Object.FindObjectOfType<PanelLocationHUD>();
            if (hud != null && mBossTime > 0f)
            {
                hud.SetTimer(1f - BossTimeRemaining / mBossTime);
            }

            // The time ran out with the boss alive. The battle is logged as lost, the enemies
            // leave after 0.5 seconds without counting kills, and the player moves back a location
            // at wave 0 with the longer wait before the next spawn.
            if (BossTimeRemaining <= 0f && group.BossHealthRemaining > 0d)
            {
                if (group.TotalBossHealth > 0d)
                {
                    mLoggedBossHealthPercent = group.BossHealthRemaining / group.TotalBossHealth;
                }
                EndBossBattle(false);
                DespawnAllEnemies(false, false, false, 0.5f);

                LocationManager locationManager = KoSingletonManager<LocationManager>.Get;
                int oldLocation = locationManager.LocationNumber;
                locationManager.ReverseLocation();
                KoSingletonManager<PlayerInfo>.Get.waveNumber = 0;
                KoEvents.DispatchEvent(LocationManager.LOCATION_MOVED, locationManager.LocationNumber, oldLocation);

                RequestNewWave(true);
            }
        }
        #endregion

        #region Duel
        /// <summary>In a duel, the enemy pushes the bar back over time and the duel ends when its time is up or the bar is full or empty.</summary>
        void UpdateDuel(float deltaTime)
        {
            if (mDuelState != DuelState.InDuel)
            {
                return;
            }

            DuelTimeline timeline = KoSingletonManager<PlayerInfo>.Get.duelTimeline;
            // Without a timeline the difficulty is 1 and no elapsed time is recorded.
            float difficulty = timeline != null ? timeline.difficulty : 1f;
            if (timeline != null)
            {
                timeline.elapsedTime += deltaTime;
            }

            mDuelTimeRemaining -= deltaTime;
            // The bar drops by the rate times difficulty times delta, clamped to 0..1. For
            // example, a rate of 0.1, difficulty 2 and a 0.5 second frame take off 0.1.
            mQTProgressBar = Mathf.Clamp01(mQTProgressBar - mStaticVars.GetFloat("duelDecreasePerSecond") * difficulty * deltaTime);

            float duelDuration = mStaticVars.GetFloat("duelDuration");
            // The share of duel time left, never negative. A duration of zero shows 0.
            mGlobalUI.DuelTimePercentage = duelDuration > 0f ? Mathf.Max(0f, mDuelTimeRemaining) / duelDuration : 0f;

            // Any one of the three endings calls Flip1v1. The remaining time and the bar are not
            // reset here.
            if (mDuelTimeRemaining <= 0f || mQTProgressBar <= 0f || mQTProgressBar >= 1f)
            {
                Flip1v1();
            }
        }
        #endregion

        #region Gacha
        /// <summary>Opens the summon page of a gacha box.</summary>
        public UIHandle StartGacha(GachaBoxData gachaBoxData)
        {
            // The handle is kept in mSummonPageHandle as well as returned.
            mSummonPageHandle = mGlobalUI.FullscreenUI.SpawnEntityType<SummonPagePopup>(SUMMON_PAGE_PROTOTYPE, gachaBoxData);
            return mSummonPageHandle;
        }

        public List<CatInstance> GachaRoll(GachaBoxData gachaBoxData, int amount)
        {
            // A plain purchase: the bulk bonus applies, and no cat is excluded.
            return GachaRoll(gachaBoxData, GATCHA_ITEM_PURCHASED, true, amount, ActorID.Null);
        }

        /// <summary>
        /// Rolls cats out of a gacha box into the inventory: the first ones of a bulk roll are of the guaranteed rarity or
        /// better, and a re-roll never gives back the cat it replaces. The tutorial and debug overrides come first.
        /// </summary>
        public List<CatInstance> GachaRoll(GachaBoxData gachaBoxData, string context, bool applyBulkBonus, int amount, ActorID excludedCat, GachaBoxData.BulkBonus? guarantee = null)
        {
            List<CatInstance> cats = new List<CatInstance>();
            if (gachaBoxData == null)
            {
                Logger.Error("GachaRoll without a gacha box");
                return cats;
            }

            // An explicit guarantee wins. Otherwise the box's bulk bonus for this amount applies,
            // or a plain BulkBonus when bulk bonuses are off.
            GachaBoxData.BulkBonus bulkBonus = guarantee ?? (applyBulkBonus ? gachaBoxData.GetBulkBonus(amount) : new GachaBoxData.BulkBonus());
            for (int i = 0; i < amount; ++i)
            {
                // The first guaranteedAmount rolls use the guaranteed rarity and the rest use the
                // box's minimum. For example, a guarantee of 1 on a roll of 10 affects only the
                // first cat.
                CatRarity minRarity = i < bulkBonus.guaranteedAmount ? bulkBonus.guaranteedRarity : gachaBoxData.minimumRarity;
                CatInstance cat = RollCat(gachaBoxData, minRarity, excludedCat);
                // A roll that gives nothing is skipped, so the list can hold fewer cats than asked
                // for. The log shows both counts.
                if (cat != null)
                {
                    CatInventoryManager.Get.AddItem(cat);
                    cats.Add(cat);
                }
            }

            Logger.Info(string.Format("Gacha {0} ({1}): rolled {2} of {3} cats", gachaBoxData.id, context, cats.Count, amount));
            return cats;
        }

        /// <summary>
        /// One cat out of the box, drawn by the box's odds among the entries that fit: of the rarity (or better) and
        /// not the excluded cat, and not a one-of-a-kind cat already owned; if none fits, any entry the box can still give.
        /// </summary>
        CatInstance RollCat(GachaBoxData gachaBoxData, CatRarity minRarity, ActorID excludedCat)
        {
            int stars;
            // The tutorial override wins over the debug one. It is cleared as soon as it is read,
            // so it rigs one roll only, while the debug override stays until changed.
            ActorID actorID = TutorialOverrideGachaCatID != ActorID.Null ? TutorialOverrideGachaCatID : mDebugOverrideGachaCatID;
            TutorialOverrideGachaCatID = ActorID.Null;
            if (actorID != ActorID.Null)
            {
                // An overridden cat comes with the debug star count if set, and otherwise one
                // star.
                return MakeRolledCat(actorID, mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : 1);
            }

            // The first draw honours every restriction. If nothing fits, the second draw keeps
            // only the owned-cat rule, and if that fails too the roll gives nothing.
            KoReward? reward = GachaponManager.Get.GetRandomReward(gachaBoxData.id, new GachaRollRestriction(minRarity, excludedCat, DebugOverrideGachaRarity, DebugOverrideGachaMinRarity));
            if (!reward.HasValue)
            {
                reward = GachaponManager.Get.GetRandomReward(gachaBoxData.id, new Gacha.CatOwnedRestriction());
            }
            if (!reward.HasValue)
            {
                return null;
            }

            CatRewardManager.ExtractCatFromReward(reward, out stars, out actorID);
            // A debug star override replaces the stars the reward carries.
            return MakeRolledCat(actorID, mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : stars);
        }

        /// <summary>The entries a roll may give: see <see cref="RollCat"/>; the debug overrides narrow the rarity.</summary>
        class GachaRollRestriction : IRestriction<GachaEntryData>
        {
            readonly CatRarity mMinRarity;
            readonly ActorID mExcludedCat;
            readonly CatRarity mOnlyRarity;
            readonly CatRarity mDebugMinRarity;
            readonly Gacha.CatOwnedRestriction mOwned = new Gacha.CatOwnedRestriction();

            public GachaRollRestriction(CatRarity minRarity, ActorID excludedCat, CatRarity onlyRarity, CatRarity debugMinRarity)
            {
                mMinRarity = minRarity;
                mExcludedCat = excludedCat;
                mOnlyRarity = onlyRarity;
                mDebugMinRarity = debugMinRarity;
            }

            /// <summary>
            /// The entry's value is parsed as a cat ID, so an unknown value becomes Null, finds no
            /// data and is rejected. Each rarity filter is off while it is CatRarity.Invalid. The
            /// only-rarity filter needs an exact match, and the two minimums need at least that
            /// rarity.
            /// </summary>
            public bool CanUseItem(GachaEntryData entry)
            {
                ActorID actorID = entry.value.ParseEnum<ActorID>(ActorID.Null);
                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
                return catData != null && actorID != mExcludedCat && mOwned.CanUseItem(entry)
                    && (mMinRarity == CatRarity.Invalid || catData.defaultRarity >= mMinRarity)
                    && (mOnlyRarity == CatRarity.Invalid || catData.defaultRarity == mOnlyRarity)
                    && (mDebugMinRarity == CatRarity.Invalid || catData.defaultRarity >= mDebugMinRarity);
            }
        }

        CatInstance MakeRolledCat(ActorID actorID, int stars)
        {
            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
            if (catData == null)
            {
                Logger.Error(string.Format("No CatData found for cat {0}", actorID));
                return null;
            }
            // Stars are raised to at least 1, and the cat is marked new.
            return new CatInstance(catData) { NumberOfBoostedStars = Math.Max(1, stars), isNew = true };
        }
        #endregion

        #region IGame
        public bool CanSupportCatsHeal()
        {
            return mSupportCatsCanHeal;
        }

        public void ShowUpgradeIcons()
        {
            KoEvents.DispatchEvent(CatController.SHOW_UPGRADE_ICON, true);
        }

        /// <summary>The side bar of cats follows swipes only while the arena is in view and the game is not in a duel.</summary>
        public static bool CanChangeSideBarState()
        {
            // False unless both singletons exist and a game is running. Swiping is also blocked
            // while the UI is disabled or the arena is covered.
            if (!KoSingletonManager<MainGameBehaviour>.Exists || !KoSingletonManager<GlobalUI>.Exists)
            {
                return false;
            }

            MainGame game = KoSingletonManager<MainGameBehaviour>.Get.mMainGame;
            GlobalUI globalUI = KoSingletonManager<GlobalUI>.Get;
            return game != null && !game.IsInOneVOne && !globalUI.IsUIDisabled && !globalUI.CalcIsArenaObstructed();
        }
        #endregion

        #region Event Handlers
        /// <summary>The quest the player is in decides whether support cats heal (the enemies attack only in quests).</summary>
        private void UpdateEventData()
        {
            LocationData location = KoSingletonManager<LocationManager>.Get.Location;
            // Healing needs both a quest and a location whose enemies or bosses can attack.
            mSupportCatsCanHeal = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null
                && location != null && (location.canEnemiesAttack || location.canBossesAttack);
        }

        void OnEventHasChanged(EventParamsInfo epi)
        {
            mGrindValuesNeedToBeUpdated = true;
            UpdateEventData();
            // The grind values are flagged for an update, and the next wave comes with the short
            // wait.
            RequestNewWave(false);
        }

        void OnLocationHasChanged(EventParamsInfo epi)
        {
            mGrindValuesNeedToBeUpdated = true;
            UpdateEventData();
            // A location change during a boss battle ends it as lost before the next wave is
            // requested.
            if (mInBossBattle)
            {
                EndBossBattle(false);
            }
            RequestNewWave(false);
        }

        void OnUpdateRosterStats(EventParamsInfo epi)
        {
            // AverageDPS is set here and then set again by UpdateDPS from the same calculation.
            KoSingletonManager<PlayerInfo>.Get.AverageDPS = CalculateTickerDPS();
            UpdateDPS(epi);
        }

        void OnBuffReconstructed(EventParamsInfo epi)
        {
            mGrindValuesNeedToBeUpdated = true;
            UpdateDPS(epi);
        }

        void OnAspectRatioChanged(EventParamsInfo epi)
        {
            ActorPositions.DestroyLists();
        }

        void OnCatMoved(EventParamsInfo epi)
        {
            // Parameter 0 is the position the cat left, which becomes free, and parameter 1 is the
            // one it took. A missing parameter becomes NotSet, which SetActorPosAvailable ignores.
            SetActorPosAvailable(epi.GetParameter(0, ActorPosition.NotSet), true);
            SetActorPosAvailable(epi.GetParameter(1, ActorPosition.NotSet), false);
        }

        /// <summary>A cat was put down: the cats near each other change, and the cats reckon their bonuses again.</summary>
        void OnCatDragFinished(EventParamsInfo epi)
        {
            Ticker.CalculateCloseCats();
            KoEvents.DispatchEvent("stoppedDraggingCat");
            KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
        }

        void OnTutorialSelectActiveCat(EventParamsInfo epi)
        {
            SelectTickerAsActive(GetTicker(0));
        }

        void OnScreenScrolledFullTickers(EventParamsInfo epi)
        {
            mScreenScrollPos = SCREEN_FULL_TICKER_POS;
        }

        void OnScreenScrolledPartTickers(EventParamsInfo epi)
        {
            mScreenScrollPos = SCREEN_PARTIAL_TICKER_POS;
        }

        void OnScreenScrolledNoTickers(EventParamsInfo epi)
        {
            mScreenScrollPos = SCREEN_NO_TICKER_POS;
        }

        void ToggleCatAnimations(EventParamsInfo epi)
        {
            // A missing parameter turns animations on, and the same holds for damage numbers
            // below.
            ShowCatAnimations = epi.GetParameter(0, true);
        }

        void ToggleCatCrits(EventParamsInfo epi)
        {
            ShowDamageNumbers = epi.GetParameter(0, true);
        }

        /// <summary>The wallets of the UI and the gold shown on the location HUD follow the player's currencies.</summary>
        void UpdateCurrencies(EventParamsInfo epi)
        {
            PlayerInfo playerInfo = KoSingletonManager<PlayerInfo>.Get;
            mGlobalUI.SoftFunds = playerInfo.SoftCurrency;
            mGlobalUI.HardFunds = playerInfo.HardCurrency;
            mGlobalUI.PrestigeFunds = playerInfo.PrestigeCurrency;

            // The HUD is searched for on each call, and without a HUD only the wallets update.
            PanelLocationHUD hud = UnityEngine.Object.FindObjectOfType<PanelLocationHUD>();
            if (hud != null)
            {
                hud.UpdateGold(mGoldText.CreateString(playerInfo.SoftCurrency));
            }
        }

        /// <summary>The damage per second of all the cats, shown on the location HUD.</summary>
        void UpdateDPS(EventParamsInfo epi)
        {
            // Does nothing before the cats exist.
            if (mTickers == null)
            {
                return;
            }

            double dps = CalculateTickerDPS();
            KoSingletonManager<PlayerInfo>.Get.AverageDPS = dps;
            PanelLocationHUD hud = UnityEngine.Object.FindObjectOfType<PanelLocationHUD>();
            if (hud != null)
            {
                hud.UpdateDPS(mDPSText.CreateString(dps));
            }
        }

        /// <summary>
        /// Four tutorial events feed two currency types. Each event's name also serves as the
        /// StaticVariables key for the default amount.
        /// </summary>
        void FTUEGiveCommonCurrency(EventParamsInfo epi)
        {
            GiveDialogueCurrency(epi, CurrencyType.Soft, DIALOGUE_GIVE_COMMON_CURRENCY);
        }

        void FTUEGivePremiumCurrency(EventParamsInfo epi)
        {
            GiveDialogueCurrency(epi, CurrencyType.Hard, DIALOGUE_GIVE_PREMIUM_CURRENCY);
        }

        void FTUEGiveSoftCurrency(EventParamsInfo epi)
        {
            GiveDialogueCurrency(epi, CurrencyType.Soft, DIALOGUE_GIVE_SOFT_CURRENCY);
        }

        void FTUEGiveHardCurrency(EventParamsInfo epi)
        {
            GiveDialogueCurrency(epi, CurrencyType.Hard, DIALOGUE_GIVE_HARD_CURRENCY);
        }

        /// <summary>The tutorial gives the player's first cat, the one it names, with one star: it goes to the inventory.</summary>
        void FTUEGiveFirstCat(EventParamsInfo epi)
        {
            // The first parameter is parsed as a cat name. An empty or unknown name becomes Null,
            // and no cat is given.
            ActorID catID = epi.GetParameter<string>(0, string.Empty).ParseEnum<ActorID>(ActorID.Null);
            if (catID == ActorID.Null)
            {
                Logger.Error("The tutorial names no cat to give");
                return;
            }
            AddCatToInventory(catID, 1);
        }

        /// <summary>A tutorial dialogue gives currency: the amount it names, or else the tuning value named after its event.</summary>
        void GiveDialogueCurrency(EventParamsInfo epi, CurrencyType currencyType, string eventName)
        {
            // The dialogue's own amount wins over the tuning value. Amounts of zero or below give
            // nothing.
            double amount = epi.GetParameter(0, mStaticVars.GetDouble(eventName));
            if (amount > 0d)
            {
                AddCurrency(currencyType, amount);
            }
        }

        /// <summary>A dialogue rigs the next gacha roll to a cat: the one it names, or else the tuning value "rigGachaCatID".</summary>
        void RigGacha(EventParamsInfo epi)
        {
            string catName = epi.GetParameter<string>(0, null);
            if (string.IsNullOrEmpty(catName))
            {
                catName = KoSingletonManager<StaticVariables>.Get.GetString("rigGachaCatID");
            }
            // RollCat reads and clears this on the very next roll.
            TutorialOverrideGachaCatID = string.IsNullOrEmpty(catName) ? ActorID.Null : catName.ParseEnum<ActorID>(ActorID.Null);
        }

        void KillCat(EventParamsInfo epi)
        {
            KillCat(epi.GetParameter<TickerSave>(0, null));
        }

        /// <summary>
        /// A live cat is killed through its ticker, and a cat without one directly through its
        /// save. Reviving works the same way.
        /// </summary>
        void KillCat(TickerSave save)
        {
            if (save == null)
            {
                return;
            }

            Ticker ticker = FindTickerForSave(save);
            if (ticker != null)
            {
                ticker.Kill();
            }
            else
            {
                save.Kill();
            }
        }

        void ReviveCat(EventParamsInfo epi)
        {
            TickerSave save = epi.GetParameter<TickerSave>(0, null);
            if (save == null)
            {
                return;
            }

            Ticker ticker = FindTickerForSave(save);
            if (ticker != null)
            {
                ticker.Revive();
            }
            else
            {
                save.Revive();
            }
        }

        void ReviveAllCats(EventParamsInfo epi)
        {
            // The queue is always emptied. Saves that have a live cat are skipped here, because
            // the loop below revives those through their tickers.
            while (mCachedDeadCats.Count > 0)
            {
                TickerSave save = mCachedDeadCats.Dequeue();
                if (save != null && FindTickerForSave(save) == null)
                {
                    save.Revive();
                }
            }

            for (int i = 0; i < mTickers.Count; ++i)
            {
                if (mTickers[i].IsDead)
                {
                    mTickers[i].Revive();
                }
            }
        }
        #endregion

        #region Debug Menu
        private string LogDPSHint()
        {
            double dps = CalculateTickerDPS();
            double hp = CalcEnemyHitPoints();
            // The time to kill is the enemy health over the damage per second, or infinity when
            // nothing deals damage. For example, 500 health at 50 DPS takes 10 seconds. Like the
            // other debug buttons, it returns null to keep the button's label.
            Logger.Info(string.Format("DPS {0:0.##}, crit DPS {1:0.##}, enemy HP {2:0.##}: {3:0.#} seconds to kill", dps, CalculateTickerCritDPS(), hp, dps > 0d ? hp / dps : double.PositiveInfinity));
            return null;
        }

        private string ClearFundsButton()
        {
            SetCurrency(CurrencyType.Soft, 0d);
            SetCurrency(CurrencyType.Hard, 0d);
            SetCurrency(CurrencyType.Prestige, 0d);
            return null;
        }

        private string SetGold(double amount)
        {
            SetCurrency(CurrencyType.Soft, amount);
            return null;
        }

        private string SetCatToLvl(int level)
        {
            // The active cat, or else the first one. The level is clamped with equal bounds, which
            // sets it exactly.
            Ticker ticker = mActiveTicker ?? GetTicker(0);
            if (ticker != null)
            {
                ticker.ClampLevel(level, level);
            }
            return null;
        }

        private string AddPercentSoft()
        {
            // Adds ten times the current gold, so the wallet grows elevenfold: 100 becomes 1100.
            AddCurrency(CurrencyType.Soft, KoSingletonManager<PlayerInfo>.Get.SoftCurrency * 10d);
            return null;
        }

        private string DebugResetGameState()
        {
            KoSingletonManager<MainGameBehaviour>.Get.RestartGame(true);
            return null;
        }

        private string Advance10Mins()
        {
            // The jumps are given in seconds: 600 for ten minutes, 604800 for seven days.
            AdvanceSeconds(10f * 60f);
            return null;
        }

        private string AdvanceAnHour()
        {
            AdvanceSeconds(60f * 60f);
            return null;
        }

        private string Advance4Hours()
        {
            AdvanceSeconds(4f * 60f * 60f);
            return null;
        }

        private string Advance24Hours()
        {
            AdvanceSeconds(24f * 60f * 60f);
            return null;
        }

        private string Advance48Hours()
        {
            AdvanceSeconds(48f * 60f * 60f);
            return null;
        }

        private string Advance7Days()
        {
            AdvanceSeconds(7f * 24f * 60f * 60f);
            return null;
        }

        private string DebugSpawnBlimpCat()
        {
            KoEvents.DispatchEvent(PanelPIR.DEBUG_SPAWN_BLIMP_CAT);
            return null;
        }

        private string ResetAbilityCooldowns()
        {
            List<TickerSave> saves = KoSingletonManager<PlayerInfo>.Get.tickerSaves;
            for (int i = 0; i < saves.Count; ++i)
            {
                // Setting the last power click to the default time makes every cooldown read as
                // long past.
                saves[i].lastTimePowerClicked = new DateTime();
            }
            return null;
        }

        private string KillNextCat()
        {
            // Only the first living cat in list order dies.
            for (int i = 0; i < mTickers.Count; ++i)
            {
                if (!mTickers[i].IsDead)
                {
                    mTickers[i].Kill();
                    break;
                }
            }
            return null;
        }

        private string ReviveCats()
        {
            ReviveAllCats(default(EventParamsInfo));
            return null;
        }

        private string GiveUniqueCat()
        {
            return GiveRandomCat(true);
        }

        private string GiveNonUniqueCat()
        {
            return GiveRandomCat(false);
        }

        string GiveRandomCat(bool unique)
        {
            // Picks at random among the cats whose uniqueness matches. The returned text names the
            // case where none exists.
            List<CatData> candidates = KoSingletonManager<CharacterManager>.Get.GetAllCatData().FindAll(data => data.isUnique == unique);
            if (candidates.Count == 0)
            {
                return unique ? "No unique cat" : "No non-unique cat";
            }

            CatData catData = candidates[mDebugCatRandomizer.Next(candidates.Count)];
            CatInventoryManager.Get.AddItem(new CatInstance(catData) { NumberOfBoostedStars = 1, isNew = true });
            return null;
        }

        private string AddAllCritIcons()
        {
            KoEvents.DispatchEvent(Ticker.DIALOGUE_SHOW_CRIT_ICON);
            return null;
        }

        private string ToggleGraphs()
        {
            // Both graphs are made once, on the first press, with 600 samples each, and later
            // presses only toggle them.
            if (mDPSGrapher == null)
            {
                mDPSGrapherSampleSize = 600;
                mGoldGrapherSampleSize = 600;
                mDPSGrapher = new DebugGrapher(0f, 0f, 0.5f, 0.25f, mDPSGrapherSampleSize, (value, index) => "DPS " + mDPSText.CreateString(value));
                mGoldGrapher = new DebugGrapher(0.5f, 0f, 1f, 0.25f, mGoldGrapherSampleSize, (value, index) => "Gold " + mGoldText.CreateString(value));
            }

            mShowGraphs = !mShowGraphs;
            mDPSGrapher.Show(mShowGraphs);
            mGoldGrapher.Show(mShowGraphs);
            // The returned text becomes the button's new label.
            return mShowGraphs ? "Hide Graphs" : "Toggle Graphs";
        }

        // Swrve is not part of this build: there are no Swrve resources to show or load.
        private string DisplaySwrveResource()
        {
            return "No Swrve resources";
        }

        private string LoadSwrveResource()
        {
            return "No Swrve resources";
        }

        private string Add1SecondToNoInternetTime()
        {
            // Each press adds one second, and UpdateNoInternetDebug counts it down.
            mDebugFakeInternetFailTimer += 1f;
            mGlobalUI.ShowNoInternet = true;
            return string.Format("No InternetTime: {0:0}s", mDebugFakeInternetFailTimer);
        }

        private string KillCurrentEnemy()
        {
            if (CurrentEnemyGroup != null && CurrentEnemyGroup.FirstAliveEnemy != null)
            {
                HashSet<EnemyInstance> target = new HashSet<EnemyInstance>() { CurrentEnemyGroup.FirstAliveEnemy };
                // Deals exactly the first living enemy's remaining health, aimed only at that
                // enemy.
                KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.FirstAliveEnemy.HealthRemaining, PreferredTarget.FirstAliveEnemy, false, null, target);
            }
            return null;
        }

        private string ToggleOfflineEarnings()
        {
            mDebugBlockOfflineEarnings = !mDebugBlockOfflineEarnings;
            return mDebugBlockOfflineEarnings ? "Allow offline earnings" : "Block offline earnings";
        }

        private string ClearOfflineEarnings()
        {
            SetCurrency(CurrencyType.OfflineSoft, 0d);
            SetCurrency(CurrencyType.OfflineHard, 0d);
            return null;
        }

        private string ToggleDamageNumbers()
        {
            ShowDamageNumbers = !ShowDamageNumbers;
            return ShowDamageNumbers ? "Toggle Damage Numbers (on)" : "Toggle Damage Numbers (off)";
        }

        private string ToggleCatAnims()
        {
            ShowCatAnimations = !ShowCatAnimations;
            return ShowCatAnimations ? "Toggle Cat Anims (on)" : "Toggle Cat Anims (off)";
        }

        private string SaveNow()
        {
            SaveGame(GameNow);
            return null;
        }

        private string DebugDropCurrency()
        {
            mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectablePumpkin, 1d, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            return null;
        }

        private string ToggleCatabaseBlur()
        {
            CatabaseEntry.debugBlurCatabase = !CatabaseEntry.debugBlurCatabase;
            return CatabaseEntry.debugBlurCatabase ? "Catabase Blur (on)" : "Catabase Blur (off)";
        }

        private string FixGachaStarResult()
        {
            // Cycles 0 to 5: 0 means random stars and 1 to 5 fix the count, so after 5 it returns
            // to random.
            mDebugOverrideGachaStar = (mDebugOverrideGachaStar + 1) % 6;
            return mDebugOverrideGachaStar == 0 ? "GACHA: Random Star" : string.Format("GACHA: {0} Star", mDebugOverrideGachaStar);
        }

        private string FixGachaRarityResult()
        {
            DebugOverrideGachaRarity = NextDebugRarity(DebugOverrideGachaRarity);
            return DebugOverrideGachaRarity == CatRarity.Invalid ? "GACHA: Random Rarity" : "GACHA: " + DebugOverrideGachaRarity;
        }

        private string FixGachaMinRarity()
        {
            mDebugOverrideGachaMinRarity = NextDebugRarity(mDebugOverrideGachaMinRarity);
            return mDebugOverrideGachaMinRarity == CatRarity.Invalid ? "GACHA: Default Min Rarity" : "GACHA: Min " + mDebugOverrideGachaMinRarity;
        }

        /// <summary>
        /// Steps from Invalid to Common, through the values in enum order, and from Legendary back
        /// to Invalid, which switches the filter off.
        /// </summary>
        static CatRarity NextDebugRarity(CatRarity rarity)
        {
            switch (rarity)
            {
                case CatRarity.Invalid: return CatRarity.Common;
                case CatRarity.Legendary: return CatRarity.Invalid;
                default: return rarity + 1;
            }
        }

        /// <summary>Adds the debug button that fixes the cat of the next gacha rolls, going through the cats in turn.</summary>
        private void FixGachaResult2()
        {
            DebugMenu.AddButton("GACHA: Random Cat", () =>
            {
                ActorID next = ActorIDConst.GetNextCat(mDebugOverrideGachaCatID);
                // Steps through the cats in turn. When the next cat is not past the current one,
                // the list has wrapped, and the override returns to random (Null).
                mDebugOverrideGachaCatID = (mDebugOverrideGachaCatID != ActorID.Null && next <= mDebugOverrideGachaCatID) ? ActorID.Null : next;
                mDebugCatOverrideState = mDebugOverrideGachaCatID == ActorID.Null ? 0 : 1;
                return mDebugOverrideGachaCatID == ActorID.Null ? "GACHA: Random Cat" : "GACHA: " + mDebugOverrideGachaCatID;
            });
        }
        #endregion
    }
}

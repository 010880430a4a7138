/*
 * Covers the MainGame side of currency, saving, time sync, offline earnings, debug location jumps
 * and the per-frame combat update. UpdateTimers runs first each frame: it keeps GameNow in step
 * with internet time, returns the deltaTime to use (zero when tickers are frozen) and reports
 * whether a dog should spawn. UpdateTickers then runs every ticker, combines ticker and tap
 * damage, deals it, and handles dead enemies. On an away-gold frame it instead estimates kills
 * from time away, pays offline gold, and moves the gold into offline currencies for the
 * welcome-back screen. UpdateSave counts down to periodic saves, and the grind values are cached
 * until flagged dirty.
 */
using Quavarel;
using Quavarel.Analytics;
using Quavarel.Managers;
using Quavarel.Store;
using System;
using System.Collections.Generic;

namespace Catastrophe {
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Parameter 0 is read as a bool that defaults to false, so a missing value counts as a
        /// defeat. A defeat reports mLoggedBossHealthPercent, which UpdateTickers sets from the
        /// latest frame's damage; a victory reports 0.0.
        /// </summary>
        public void Finished1v1(EventParamsInfo epi)
        {
            if (epi.GetParameter<bool>(0, false).Equals(false))
            {
                KoEvents.DispatchEvent("EndBossFight", new object[] { false, "1v1 Defeat", mLoggedBossHealthPercent});
            }
            else
            {
                KoEvents.DispatchEvent("EndBossFight", new object[] { true, "1v1 Victory", 0.0});
            }
        }

        /// <summary>
        /// Adds item.FirstQuantity of Prestige currency, then logs the readable name of the result
        /// code.
        /// </summary>
        private void PurchaseCallback(KoPurchaseItem item, KoPurchaseResult result)
        {
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Prestige, item.FirstQuantity);
            Logger.Info("Result: " + PurchaseResultConstants.GetResultCodeName(result.resultCode));
        }

        private void ItemFailedToPurchase(EventParamsInfo epi)
        {
        }

        private void ItemPurchased(EventParamsInfo epi)
        {
        }

        /// <summary>
        /// newCats is used only for the count check; the slot is filled from mRewards[0], and the
        /// inventory path also reads mRewards. Whether a slot is latched decides which path runs.
        /// </summary>
        private void CatDialogAccept(List<NewCatData> newCats)
        {
            if (mCatSlotReadyToBeFilled != null)
            {
                if (newCats.Count != 1)
                {
                    // Returning here leaves mCatSlotReadyToBeFilled latched, so the next
                    // acceptance again takes the slot path.
                    Logger.Error(string.Format("CatSlotUpdate.DialogAcceptCallback was called with {0} cats instead of 1 cat", (object)newCats.Count));
                    return;
                }

                mCatSlotReadyToBeFilled.FillWithReward(mRewards[0]);
                // Passing null clears the latch, so later acceptances go through the inventory
                // path until another slot is latched.
                LatchNextCatToFillCatSlot(null);
            }
            else
            {
                AddCatToInventory(mRewards);
            }
        }

        /// <summary>
        /// Each reward's Item string must exactly match an ActorID name, because Enum.Parse throws
        /// on an unknown name. Reading .Value throws InvalidOperationException when an entry is
        /// null. The category tier is turned into a star count by CatRewardManager.
        /// </summary>
        private void AddCatToInventory(KoReward?[] rewards)
        {
            for (int index = 0; index < rewards.Length; ++index)
            {
                ActorID actorID = (ActorID)Enum.Parse(typeof(ActorID), rewards[index].Value.Item);
                int num = CatRewardManager.CatTierToStars(rewards[index].Value.Category);
                AddCatToInventory(actorID, num);
            }
        }

        /// <summary>
        /// Logs and returns when CharacterManager has no CatData for the ID. Otherwise it builds a
        /// CatInstance with the boosted stars, locks it, and zeroes the instance's ExtraStars.
        /// </summary>
        public void AddCatToInventory(ActorID actorID, int stars)
        {
            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
            if (catData == null)
            {
                Logger.Error(string.Format("No CatData found for cat {0}", (object)actorID));
                return;
            }

            List<CatInstance> startingList = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new IRestriction<IItem>[] { new CatActorIDRestriction(catData.actorID) });
            // The new instance takes its isNew flag from the first owned instance with the same
            // actor ID. With no owned copy it is true; with an owned copy whose flag is false, it
            // is false.
            bool isNew = startingList.Count > 0 ? startingList[0].isNew : true;

            CatInstance catInstance = new CatInstance(catData) { NumberOfBoostedStars = stars, isNew = isNew };

            catInstance.LockCat();
            catInstance.Instance.ExtraStars = 0;
        }

        /// <summary>
        /// Sets the music state to the opposite of the current isMusicOn; the string result is
        /// always null.
        /// </summary>
        private string ToggleMusic()
        {
            KoSingletonManager<CatBaseAudioManager>.Get.setMusicState(!KoSingletonManager<CatBaseAudioManager>.Get.isMusicOn);
            return null;
        }

        /// <summary>
        /// Flips the SFX state the same way as ToggleMusic; it also returns null.
        /// </summary>
        private string ToggleSFX()
        {
            KoSingletonManager<CatBaseAudioManager>.Get.setSFXState(!KoSingletonManager<CatBaseAudioManager>.Get.isSFXOn);
            return null;
        }

        /// <summary>
        /// Adds 10 to PlayerInfo.location and clears the wave cache, so no cached wave data from
        /// the old location is kept. The event sends LocationManager's LocationNumber, read after
        /// the move.
        /// </summary>
        private string Jump10Levels()
        {
            KoSingletonManager<PlayerInfo>.Get.location += 10;
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", 10.0);
            KoEvents.DispatchEvent("LocationMoved", new object[] { KoSingletonManager<LocationManager>.Get.LocationNumber });
            return null;
        }

        private string JumpBack10Levels()
        {
            // Moves back from LocationManager's number and clamps at 1. For example,
            // LocationNumber 7 gives Math.Max(1, -3) = 1. The stat is still lowered by 10.
            KoSingletonManager<PlayerInfo>.Get.location = Math.Max(1, KoSingletonManager<LocationManager>.Get.LocationNumber - 10);
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", -10.0);
            KoEvents.DispatchEvent("LocationMoved", new object[] { KoSingletonManager<LocationManager>.Get.LocationNumber });
            return null;
        }

        private string JumpToBeforeMultipleOf10thLevel()
        {
            // Finds the step to the next multiple of 10. For example, LocationNumber 23 gives
            // remainder 3 and a step of 7; LocationNumber 30 gives remainder 0 and a full step of
            // 10. The remainder comes from LocationManager while the step is added to
            // PlayerInfo.location, so the two must agree for the target to be right.
            int num = KoSingletonManager<LocationManager>.Get.LocationNumber % 10;
            int num2 = 10 - num;
            KoSingletonManager<PlayerInfo>.Get.location += num2;
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", 10.0);
            KoEvents.DispatchEvent("LocationMoved", new object[] { KoSingletonManager<LocationManager>.Get.LocationNumber });
            return null;
        }

        /// <summary>
        /// Builds one TickerInit per cat record and one CatSlotInit per slot record, each slot
        /// getting its list index. It also resets both global multipliers to 1.0, so gold and
        /// damage are unscaled until something changes them.
        /// </summary>
        private void InitFromDataPipeline()
        {
            List<CatData> list1 = KoAssetLoader.LoadJSONList<CatData>("StaticData/Cats", true, true);
            mTickerInits = new List<TickerInit>();
            for (int index = 0; index < list1.Count; ++index)
                mTickerInits.Add(new TickerInit(list1[index]));

            List<SlotData> list2 = KoAssetLoader.LoadJSONList<SlotData>("StaticData/Slots", true, true);
            mCatSlotInits = new List<CatSlotInit>();
            for (int index = 0; index < list2.Count; ++index)
                mCatSlotInits.Add(new CatSlotInit(list2[index], index));
            GlobalGoldMult = 1.0;
            GlobalDamageMult = 1.0;
        }

        /// <summary>
        /// This and the next two methods hand the call straight to the PlayerInfo singleton;
        /// MainGame keeps no currency state of its own.
        /// </summary>
        public void AddCurrency(CurrencyType currencyType, double amount)
        {
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(currencyType, amount);
        }

        public void SubtractCurrency(CurrencyType currencyType, double amount, string analyticItemID)
        {
            KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(currencyType, amount, analyticItemID);
        }

        public void SetCurrency(CurrencyType currencyType, double amount)
        {
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(currencyType, amount);
        }

        /// <summary>
        /// Counted down in UpdateTimers. A value at or below zero both signals a spawn there and
        /// triggers the kill check in UpdateTickers.
        /// </summary>
        public float TimeUntilSpawn { get; set; }

        /// <summary>
        /// Replaces both init lists with empty ones, discarding anything InitFromDataPipeline
        /// built.
        /// </summary>
        private void InitHardCodedValuesAdvCap(bool managed)
        {
            mTickerInits = new List<TickerInit>();
            mCatSlotInits = new List<CatSlotInit>();
        }

        private void InitHardCodedValuesTapTitans(bool managed)
        {
            mTickerInits = new List<TickerInit>();
            mCatSlotInits = new List<CatSlotInit>();
        }

        private void InitHardCodedCatSlots(bool managed)
        {
        }

        /// <summary>
        /// Returns true on failure: it logs the type name and leaves setThis unchanged. Otherwise
        /// it assigns and returns false. The cast to object boxes value types, so a non-nullable
        /// struct is never null and is always assigned, while an empty Nullable boxes to null and
        /// fails.
        /// </summary>
        private bool FailIfNull<T>(ref T setThis, T toThis)
        {
            if ((object)toThis == null)
            {
                Logger.Error(typeof(T).ToString() + " is null");
                return true;
            }
            setThis = toThis;
            return false;
        }

        private void ShutDown()
        {
            RemoveAllTickers();
        }

        /// <summary>
        /// Removes all tickers, clears the boss-battle flag, and then lets DogNumberHasChanged
        /// react to the reset state.
        /// </summary>
        private void ResetGameState(bool resetUI, bool resetPermanents, DateTime now)
        {
            RemoveAllTickers();
            mInBossBattle = false;
            DogNumberHasChanged();
        }

        /// <summary>
        /// The timer resets to the full interval rather than carrying over the overshoot. Play time
        /// grows only when a save fires, in fixed chunks of mTimeBetweenSaves / 60 minutes; for
        /// example, a 30-second interval adds 0.5 minutes per save.
        /// </summary>
        public void UpdateSave(float deltaTime, DateTime now)
        {
            mSaveTimer -= deltaTime;
            if (mSaveTimer >= 0f)
                return;
            mSaveTimer = mTimeBetweenSaves;
            SaveGame(now);
            float num = mTimeBetweenSaves / 60f;
            KoSingletonManager<PlayerInfo>.Get.totalMinutesPlayed += num;
            KoSingletonManager<PlayerInfo>.Get.roundMinutesPlayed += num;
            SetUserLoyaltyIfTheyHavePlayedLongEnough();
        }

        private void SetUserLoyaltyIfTheyHavePlayedLongEnough()
        {
            // Skips the trigger if the event was already sent, if total minutes are below
            // appsFlyerMinutesPlayedForLoyalty, or if fewer than
            // appsFlyerStartedHoursAgoForLoyalty hours have passed since firstTimePlayed, measured
            // on GameNow. This method only reads hasSentLoyaltyEvent.
            if (KoSingletonManager<PlayerInfo>.Get.hasSentLoyaltyEvent || KoSingletonManager<PlayerInfo>.Get.totalMinutesPlayed < KoSingletonManager<StaticVariables>.Get.GetInt("appsFlyerMinutesPlayedForLoyalty") || (GameNow - KoSingletonManager<PlayerInfo>.Get.firstTimePlayed).TotalHours < KoSingletonManager<StaticVariables>.Get.GetInt("appsFlyerStartedHoursAgoForLoyalty"))
                return;
            KoSingletonManager<AnalyticsManager>.Get.TriggerLoyalUser();
        }

        /// <summary>
        /// Calls Save with 0 before anything else. It then refreshes mLastIdleDPSSaved as the sum
        /// of every ticker's idle DPS, and pushes the three currencies and two lifetime stats to
        /// the analytics profile.
        /// </summary>
        private void SaveGame(DateTime now)
        {
            KoSingletonManager<KoSerializationManager>.Get.Save(0);
            mLastIdleDPSSaved = 0.0;
            for (int index = 0; index < mTickers.Count; ++index)
                mLastIdleDPSSaved += mTickers[index].CalcIdleDPS(true);
            KoAnalytics.SetCustomProfileAttribute("Soft", KoSingletonManager<PlayerInfo>.Get.SoftCurrency);
            KoAnalytics.SetCustomProfileAttribute("Hard", KoSingletonManager<PlayerInfo>.Get.HardCurrency);
            KoAnalytics.SetCustomProfileAttribute("Event", KoSingletonManager<PlayerInfo>.Get.EventCurrency);
            KoAnalytics.SetCustomProfileAttribute("HighestLocation", KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "MAX_LOCATION_VISITED", 0.0));
            KoAnalytics.SetCustomProfileAttribute("TimesPrestiged", KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "TIMES_PRESTIGED", 0.0));
        }

        private void UpdatePopulateUIWithUpgrades()
        {
            // This is a one-shot guard. The flag is set before CreateUpdatersAndPopulateUI runs,
            // so even a throwing call is never retried.
            if (mUIPopulated)
                return;
            mUIPopulated = true;
            CreateUpdatersAndPopulateUI();
        }

        /// <summary>
        /// Returns the deltaTime the rest of the frame should use. When mAdvanceTickers is false
        /// the value is zeroed, which also freezes the spawn timers below.
        /// </summary>
        private float UpdateTimers(float deltaTime, DateTime now, out bool spawnDog)
        {
            ++mFrames;
            mSecondsSinceStarted += deltaTime;
            if (mAdvanceTickers)
            {
                // A gap of more than 30 seconds between local now and GameNow, in either
                // direction, asks for internet time and disables the away-time check. For example,
                // GameNow lagging now by 45 seconds triggers this.
                if (Math.Abs((now - GameNow).TotalSeconds) > 30.0)
                {
                    Logger.Info(string.Format("<b>big difference</b> in time update GameNow={0} now={1}. Requesting internet time", (object)GameNow, (object)now));
                    KoEvents.DispatchEvent("REQUEST_INTERNET_TIME", new object[0]);
                    mAllowAwayTimeCheck = false;
                }
                if (KoSingletonManager<KoTimeManager>.Get.HasInternetTime || HACK_FALL_BACK_TO_LOCAL_TIME)
                {
                    // Once internet time has been seen, mInternetTimeHasExisted stays true, which
                    // closes the first-5-seconds grace path below.
                    mInternetTimeHasExisted = true;
                    GameNow = now;
                    mGlobalUI.ShowNoInternet = false;
                }
                else if (mAllowOfflinePlay || !mInternetTimeHasExisted && mSecondsSinceStarted < 5f)
                {
                    // The condition reads as mAllowOfflinePlay || (no internet time yet && under 5
                    // seconds since start). This lets the game run on local time briefly at
                    // startup, or indefinitely when offline play is allowed.
                    GameNow = now;
                }
                else
                {
                    // GameNow stays frozen here. The request is repeated at most once per second
                    // of deltaTime.
                    mInternetDownRetryTimer -= deltaTime;
                    if (mInternetDownRetryTimer <= 0f)
                    {
                        mInternetDownRetryTimer = 1f;
                        Logger.Warning("waiting for internet time");
                        KoEvents.DispatchEvent("REQUEST_INTERNET_TIME", new object[0]);
                    }
                    mGlobalUI.ShowNoInternet = mStaticVars.GetBool("requireInternetForOfflineProgress");
                    // When the config does not require internet, this turns offline play on, so
                    // from the next frame the branch above adopts local time.
                    mAllowOfflinePlay = !mStaticVars.GetBool("requireInternetForOfflineProgress");
                }
            }
            else
                deltaTime = 0.0f;
            // spawnDog is reset on every call. TimeUntilSpawn counts down only after
            // mNoDogSpawnTimer has expired and only while it is positive. When it crosses zero it
            // is pinned to 0, so the spawn fires once: for example, 0.05 minus a delta of 0.1
            // gives -0.05, so spawnDog is true and the timer becomes 0.
            spawnDog = false;
            mNoDogSpawnTimer -= deltaTime;
            if (mNoDogSpawnTimer < 0f && TimeUntilSpawn > 0f)
            {
                TimeUntilSpawn -= deltaTime;
                if (TimeUntilSpawn <= 0f)
                {
                    spawnDog = true;
                    TimeUntilSpawn = 0.0f;
                }
            }
            // Uses the local now, not GameNow, and runs even when deltaTime was zeroed.
            KoSingletonManager<PlayerInfo>.Get.UpdateTimerExtents(now);
            return deltaTime;
        }

        [Obsolete]
        public static int CountNumPrestigeBossesBeforeLocation(int location)
        {
            return 0;
        }

        [Obsolete]
        public static double CalcRainGold(int location)
        {
            int num = 0;
            return location * (1 + num) * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
        }

        /// <summary>
        /// The result is location times makeItRainGoldPerLocation; for example, 40 × 5 = 200.
        /// </summary>
        public static double CalcNonPrestigeRainGold(int location)
        {
            return location * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
        }

        /// <summary>
        /// Reads the tickers from the MainGame held by the MainGameBehaviour singleton rather than
        /// from an instance. It returns the larger of the summed upgrade costs and the rain gold;
        /// for example, location 10 at 5 per location gives 50, so a cost sum of 120 wins.
        /// </summary>
        public static double CalcBlimpCatGold(int location)
        {
            List<Ticker> tickers = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.mTickers;
            double num1 = 0.0;
            for (int index = 0; index < tickers.Count; ++index)
            {
                double num2 = tickers[index].CalcUpgradeCostForNext10LevelsOrFirst50Levels();
                num1 += num2;
            }
            double num3 = location * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
            return Math.Max(num3, num1);
        }

        /// <summary>
        /// Also overwrites mLastIdleDPSSaved. For example, 1 hour is 3600 s; at 10 DPS that is
        /// 36000 damage, which FixAwayDamage scales by 0.9 to 32400 when grind HP is 90. That gives
        /// 360 whole kills times mGrindCoinsPerEnemy.
        /// </summary>
        public double CalcGoldEarnedOverHours(double hours)
        {
            double num1 = hours * 60.0 * 60.0;
            mLastIdleDPSSaved = 0.0;
            for (int index = 0; index < mTickers.Count; ++index)
                mLastIdleDPSSaved += mTickers[index].CalcIdleDPS(true);
            double damage = mLastIdleDPSSaved * num1;
            double awayDamage = FixAwayDamage(damage, num1);
            CalcGrindValues();
            double num2 = Math.Floor(awayDamage / mGrindDogHP);
            return mGrindCoinsPerEnemy * num2;
        }

        private void CalcGrindValues()
        {
            // The values are computed lazily for CurrentWave. They stay unchanged until
            // mGrindValuesNeedToBeUpdated is set true again, and only this method clears that
            // flag.
            if (!mGrindValuesNeedToBeUpdated)
                return;
            mGrindValuesNeedToBeUpdated = false;
            KoSingletonManager<CharacterManager>.Get.GetAverageHPAndGoldForEnemy(CurrentWave, out mGrindCoinsPerEnemy, out mGrindDogHP);
        }

        /// <summary>
        /// Uses t = seconds to kill one grind enemy and scales the damage by t/(t+1), which is the
        /// share of time spent attacking if each kill is followed by one idle second. For example,
        /// HP 90 at 10 DPS gives t = 9 and a factor of 0.9, while HP 10 at 100 DPS gives t = 0.1
        /// and a factor of about 0.09. Zero or negative DPS yields zero damage.
        /// </summary>
        private double FixAwayDamage(double awayDamage, double awayTime)
        {
            double num1 = awayDamage / awayTime;
            if (num1 <= 0.0)
            {
                awayDamage = 0.0;
                Logger.Warning(string.Format("awayDPS is {0}, this was causing the NaN bug each frame.", (object)num1));
            }
            else
            {
                CalcGrindValues();
                double num2 = mGrindDogHP / num1;
                double num3 = num2 + 1.0;
                awayDamage *= num2 / num3;
            }
            return awayDamage;
        }

        /// <summary>
        /// Adds 1 before dividing by mEnemyHPMax, so damage just short of a multiple still counts.
        /// For example, 99 damage against 100 HP gives floor(100/100) = 1 kill.
        /// </summary>
        private int CalcNumEnemiesKilledUsingDPS(double lastOfflineSeconds)
        {
            int num = 0;
            double damage = lastOfflineSeconds;
            double num2 = KoSingletonManager<PlayerInfo>.Get.AverageDPS * KoSingletonManager<StaticVariables>.Get.GetFloat("DPSFudgeMultiplier");
            double awayDamage = num2 * damage;
            double num3 = FixAwayDamage(awayDamage, damage);
            double num4 = 1.0;
            num = (int)Math.Floor((num3 + num4) / mEnemyHPMax);
            KoLogger.Log("GOLD", (object)string.Format("Away damage {0}, fixed away damage {1}, Enemy HPMAX {2}, Elapsed Time {3}, Average DPS {4}, Fixed DPS {5}", awayDamage, num3, mEnemyHPMax, damage, num2, num3 / damage));
            return num;
        }

        /// <summary>
        /// Stores a fresh ticker DPS into PlayerInfo.AverageDPS as a side effect. Kills are counted
        /// only with at least one ticker and positive DPS, using the field
        /// mLastClampedOfflineSeconds, which is also what the caller here passes.
        /// </summary>
        private int CalcNumEnemiesKilled(double lastOfflineSeconds)
        {
            int num = 0;
            KoSingletonManager<PlayerInfo>.Get.AverageDPS = CalculateTickerDPS();
            if (mTickers.Count > 0 && KoSingletonManager<PlayerInfo>.Get.AverageDPS > 0.0)
                num = CalcNumEnemiesKilledUsingOnlyTime(mLastClampedOfflineSeconds);
            return num;
        }

        /// <summary>
        /// Refreshes the grind values, so mGrindCoinsPerEnemy is current when the offline-gold path
        /// reads it next. The kill count is truncated; for example, 3600 s at 4 s per enemy gives
        /// 900.
        /// </summary>
        private int CalcNumEnemiesKilledUsingOnlyTime(double lastOfflineSeconds)
        {
            CalcGrindValues();
            return (int)(lastOfflineSeconds / KoSingletonManager<StaticVariables>.Get.GetFloat("OfflineSecondsToKillEnemy"));
        }

        private void UpdateAbilityInstances(float deltaTime)
        {
            for (int index = 0; index < KoSingletonManager<PlayerInfo>.Get.adAbilities.Count; ++index)
                KoSingletonManager<PlayerInfo>.Get.adAbilities[index].Update(deltaTime);
        }

        /// <summary>
        /// Runs one frame of combat: every ticker acts, ticker and tap damage are combined and
        /// dealt, trample damage is applied, and deaths are resolved. On an away-gold frame it
        /// settles offline earnings instead of resolving individual deaths, and it finishes by
        /// updating the HP bars.
        /// </summary>
        private void UpdateTickers(float deltaTime)
        {
            ProfilerRef.Begin("Updating Tickers");
            // Reset here so the graph at the end sums only damage dealt this frame.
            KoSingletonManager<PlayerInfo>.Get.damageDealtThisFrame = 0.0;
            // A NaN or infinite damage currency is cleared by dealing the group's total health to
            // all living enemies.
            if (double.IsNaN(KoSingletonManager<PlayerInfo>.Get.DamageCurrency) || double.IsInfinity(KoSingletonManager<PlayerInfo>.Get.DamageCurrency))
            {
                Logger.Warning(string.Format("The damage currency was NaN or Infinity ({0}.) Killing the dog!", (object)KoSingletonManager<PlayerInfo>.Get.DamageCurrency));
                KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.AllAlive, false, null, null);
            }
            if (mTickers != null)
            {
                if (mPerformLateInit)
                    mPerformLateInit = false;
                // Normally equals deltaTime. A pending welcome-back span is used once and both
                // pending values are zeroed, so only the first frame after a return sees the long
                // span.
                double welcomeBackSeconds = deltaTime;
                if (mUnclampedWelcomeBackSeconds > 0.0)
                {
                    welcomeBackSeconds = mUnclampedWelcomeBackSeconds;
                    mUnclampedWelcomeBackSeconds = 0.0;
                    mClampedWelcomeBackSeconds = 0.0;
                }
                // This snapshot is taken before any gold is earned this frame; the away-gold
                // settlement measures gains against it.
                double softCurrency = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
                float num1 = 0.0f;
                bool cAttackIsAllowed = false;
                if (HasEnemyUI)
                {
                    // Duration() makes the elapsed time absolute, so a clock that moved backward
                    // still counts toward cDontAttackDuration.
                    num1 = (float)(GameNow - mDogSpawnTime).Duration().TotalSeconds;
                    cAttackIsAllowed = num1 > cDontAttackDuration;
                }
                ProfilerRef.Begin("The Tickers");
                bool flag2 = false;
                // Moves by one ticker per frame, so each ticker gets its per-action work once
                // every mTickers.Count frames; with 4 tickers the index cycles 1, 2, 3, 0. An
                // empty list gives 0.
                mRoundRobinIndex = mTickers.Count > 0 ? (mRoundRobinIndex + 1) % mTickers.Count : 0;
                for (int index = 0; index < mTickers.Count; ++index)
                {
                    Ticker inPrevious = null;
                    Ticker inNext = null;
                    Ticker ticker1 = mTickers[index];
                    // Neighbours are passed only when their slots are adjacent. With slots 2, 3
                    // and 5, the ticker in slot 3 gets slot 2 as previous but no next, since 5 is
                    // not 4.
                    if (index > 0)
                    {
                        inPrevious = mTickers[index - 1];
                        if (inPrevious.SlotID != ticker1.SlotID - 1)
                            inPrevious = null;
                    }
                    if (index < mTickers.Count - 1)
                    {
                        inNext = mTickers[index + 1];
                        if (inNext.SlotID != ticker1.SlotID + 1)
                            inNext = null;
                    }
                    bool performPerActionFunctionality = index == mRoundRobinIndex;
                    ticker1.Update(GameNow, mCurrentScaleMode, mPerformAwayGoldCalculationsThisFrame, cAttackIsAllowed, welcomeBackSeconds, performPerActionFunctionality, inPrevious, inNext);
                    // Any crit kind sets flag2, which drives the crit HP animation and crit
                    // despawns. An ActionID not listed here throws, so new action IDs need a case.
                    switch (ticker1.GetLastActionTriggered())
                    {
                        case ActionID.Crit:
                        case ActionID.AutoCrit:
                        case ActionID.SuperCrit:
                        case ActionID.AutoSuperCrit:
                            flag2 = true;
                            break;
                        case ActionID.NormalAttack:
                        case ActionID.FirstStrike:
                        case ActionID.None:
                        case ActionID.MissTimedAttackInput:
                        case ActionID.HoldReadyForCrit:
                        case ActionID.ZeroDamageAttack:
                            break;
                        default:
                            throw new NotImplementedException("unknown case " + ticker1.GetLastActionTriggered());
                    }
                }
                ProfilerRef.End();
                double val2 = KoSingletonManager<PlayerInfo>.Get.DamageCurrency;
                ProfilerRef.Begin("Getting Tap Damage");
                double tapDamage = mUIPopulator.GetTapDamage();
                ProfilerRef.End();
                // During the no-attack window tap damage is dropped, but the ticker damage
                // currency is still added.
                if (!cAttackIsAllowed)
                    tapDamage = 0.0;
                double damage = val2 + tapDamage;
                ProfilerRef.Begin("Last Part 1");
                // Relies on DuelState ordering. While the state is at or above Preparing, the
                // first frame's damage is latched; after the duel, that latched value replaces one
                // frame's damage and is then cleared.
                if (mDuelState >= DuelState.Preparing)
                {
                    if (mLoggedDamage == 0.0)
                        mLoggedDamage = damage;
                }
                else if (mLoggedDamage > 0.0)
                {
                    damage = mLoggedDamage;
                    mLoggedDamage = 0.0;
                }
                // On the boss wave the damage becomes a flat term in the Boss BaseDamage modifier,
                // and its Result replaces the raw damage.
                if (KoSingletonManager<PlayerInfo>.Get.waveNumber == BossDogSequenceNumber)
                {
                    ProfilerRef.Begin("Modifying Damage Amount");
                    Modifier modifier = KoSingletonManager<ModifierManager>.Get.GetModifiers("BaseDamage", "Boss", new ModifierSource?());
                    modifier.Flat += (float)damage;
                    damage = modifier.Result;
                    ProfilerRef.End();
                }
                // This DealDamage call only happens when tap damage is positive and the game is
                // not paused.
                if (tapDamage > 0.0 && !KoSingletonManager<PlayerInfo>.Get.IsGamePaused)
                    KoSingletonManager<PlayerInfo>.Get.DealDamage(damage, PreferredTarget.NoPreference, false, null, null);
                // Gold gains are floored at zero so spending is not graphed, and -1 marks the
                // first frame as having no previous gold. Each sample covers 1/60 s: a positive
                // timer pushes the accumulated totals, with DPS scaled by 60, then pushes zeros
                // for the rest. For example, a 0.05 s frame yields about three samples.
                if (mDPSGrapher != null)
                {
                    mGraphSamplesTimer += deltaTime;
                    mGraphDPSTotal += KoSingletonManager<PlayerInfo>.Get.damageDealtThisFrame;
                    if (mPreviousGold != -1.0)
                    {
                        double num2 = Math.Max(KoSingletonManager<PlayerInfo>.Get.SoftCurrency - mPreviousGold, 0.0);
                        mGraphGoldTotal += num2;
                    }
                    mPreviousGold = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
                    if (mGraphSamplesTimer > 0f)
                    {
                        double num2 = 60.0;
                        mDPSGrapher.AddValue(num2 * mGraphDPSTotal);
                        mGraphDPSTotal = 0.0;
                        mGoldGrapher.AddValue(mGraphGoldTotal);
                        mGraphGoldTotal = 0.0;
                        mGraphSamplesTimer -= 1f / (float)num2;
                        while (mGraphSamplesTimer > 0f)
                        {
                            mDPSGrapher.AddValue(0.0);
                            mGoldGrapher.AddValue(0.0);
                            mGraphSamplesTimer -= 1f / (float)num2;
                        }
                    }
                }
                ProfilerRef.End();
                ProfilerRef.Begin("Last Part 2");
                ProfilerRef.End();
                ProfilerRef.Begin("Last Part 2a");
                // num3 counts enemy deaths. It is reset to 0 before the live death loop and
                // replaced by the estimate on the away-gold path.
                double num3 = 1.0;
                if (!KoSingletonManager<PlayerInfo>.Get.IsGamePaused && CurrentEnemyGroup != null)
                {
                    double val1 = KoSingletonManager<PlayerInfo>.Get.TrampleDamageCurrency;
                    // Trample damage is capped at the group's remaining health, so no more than is
                    // needed is spent.
                    double damage1 = Math.Min(CurrentEnemyGroup.HealthRemaining, val1);
                    if (damage1 > 0.0)
                    {
                        KoSingletonManager<PlayerInfo>.Get.DealDamage(damage1, PreferredTarget.NoPreference, false, null, null);
                        KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.TrampleDamage, -damage1, null);
                    }
                }
                ProfilerRef.End();
                if (!KoSingletonManager<PlayerInfo>.Get.IsGamePaused)
                {
                    QuestInstance currentQuestInstance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                    if (currentQuestInstance != null)
                    {
                        // Debug gold logging runs Load and AgeLocation here, Add for each kill,
                        // and Save in Last Part 3, all keyed by quest id and location.
                        DebugGoldLogger.Get.Load(currentQuestInstance.Data.id, KoSingletonManager<PlayerInfo>.Get.location);
                        DebugGoldLogger.Get.AgeLocation(currentQuestInstance.Data.id, KoSingletonManager<PlayerInfo>.Get.location, deltaTime);
                    }
                }
                // Death handling runs when the spawn timer has finished, on an away-gold frame, or
                // when a kill-on-crit is pending.
                bool flag3 = TimeUntilSpawn <= 0.0f || mPerformAwayGoldCalculationsThisFrame;
                if (flag3 || mKillEnemyOnCrit)
                {
                    if (!mPerformAwayGoldCalculationsThisFrame)
                    {
                        num3 = 0.0;
                        for (int index = 0; index < CurrentEnemyGroup.enemies.Count; ++index)
                        {
                            EnemyInstance enemy = CurrentEnemyGroup.enemies[index];
                            // When minions respawn and a boss that had health is now dead, every
                            // minion is forced dead so the whole group resolves.
                            if (enemy != null && CurrentWave.doMinionsRespawn && CurrentEnemyGroup.BossHealthRemaining <= 0.0 && CurrentEnemyGroup.TotalBossHealth > 0.0)
                                enemy.damageReceived = enemy.TotalHealth;
                            if (enemy != null && !enemy.hasPerformedDeathActions && !enemy.IsAlive)
                            {
                                ++num3;
                                enemy.hasPerformedDeathActions = true;
                                Modifier modifier = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", new ModifierSource?());
                                modifier.Flat += enemy.Gold;
                                modifier.PercentCompounding *= GlobalGoldMult;
                                int groupTypeNumCoins = 1;
                                // Coin count is 2 on the boss wave, 5 for a ChanceJackpot enemy,
                                // and 1 otherwise. The boss check wins when both apply.
                                if (KoSingletonManager<PlayerInfo>.Get.waveNumber == BossDogSequenceNumber)
                                    groupTypeNumCoins = 2;
                                else if (enemy.globalMod == "ChanceJackpot")
                                    groupTypeNumCoins = 5;
                                CoinDropper2.Spawn(groupTypeNumCoins, modifier.Result, mGlobalUI);
                                QuestInstance currentQuestInstance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                                if (currentQuestInstance != null)
                                    DebugGoldLogger.Get.Add(currentQuestInstance.Data.id, KoSingletonManager<PlayerInfo>.Get.location, modifier.Result, KoSingletonManager<PlayerInfo>.Get.AverageDPS, KoSingletonManager<PlayerInfo>.Get.roundMinutesPlayed);
                                IDogUI uI = index < CurrentEnemyGroup.ui.Count ? CurrentEnemyGroup.ui[index] : null;
                                DespawnEnemy(enemy, uI, true, true, mKillEnemyOnCrit || flag2, 0.5f);
                            }
                        }
                        // Revival comes after the loop, so minions killed this frame are paid and
                        // despawned first.
                        if (CurrentWave.doMinionsRespawn)
                            ReviveDeadEnemyMinions();
                        // The pending crit kill is cleared, and the location advanced, only when
                        // at least one enemy died this frame.
                        if (num3 > 0.0)
                        {
                            mKillEnemyOnCrit = false;
                            UpdateLocation(false);
                        }
                    }
                    else if (CurrentEnemyGroup != null && CurrentEnemyGroup.TotalBossHealth <= 0.0 && mEnemyHPMax > 0.0)
                    {
                        // This path runs only when no boss health remains and mEnemyHPMax is
                        // positive. Global gold modifiers are multiplied by the Offline gold
                        // modifiers, and grind coins are added as the flat term. For example, 900
                        // kills with a modifier result of 20 and an OfflineGoldScaler of 0.5 add
                        // 9000 soft currency.
                        num3 = CalcNumEnemiesKilled(mLastClampedOfflineSeconds);
                        DespawnAllEnemies(true, true, mKillEnemyOnCrit || flag2, 0.5f);
                        mKillEnemyOnCrit = false;
                        UpdateLocation(false);
                        Modifier modifier1 = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold", new ModifierSource?());
                        Modifier modifier2 = KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Offline", new ModifierSource?());
                        modifier1 *= modifier2;
                        modifier1.Flat += mGrindCoinsPerEnemy;
                        modifier1.PercentCompounding *= GlobalGoldMult;
                        double b = num3;
                        double softCurrency1 = Math.Max(b, 0.0) * modifier1.Result * KoSingletonManager<StaticVariables>.Get.GetFloat("OfflineGoldScaler");
                        AddCurrency(CurrencyType.Soft, softCurrency1);
                        KoSingletonManager<PlayerInfo>.Get.offlineEnemiesKilled += b;
                        Logger.Info(string.Format("Offline gold added: {0}, Enemies killed: {1}, Gold per enemy: {2}, Seconds Away: {3}, Offline gold scale: {4}, Gold Buff Inc: {5}, Gold Buff Comp: {6}", (object)softCurrency1, (object)b, (object)mGrindCoinsPerEnemy, (object)mLastClampedOfflineSeconds, (object)KoSingletonManager<StaticVariables>.Get.GetFloat("OfflineGoldScaler"), (object)modifier1.PercentIncrementing, (object)modifier1.PercentCompounding));
                    }
                }
                ProfilerRef.Begin("Last Part 3");
                if (!KoSingletonManager<PlayerInfo>.Get.IsGamePaused)
                {
                    QuestInstance currentQuestInstance = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                    if (currentQuestInstance != null)
                        DebugGoldLogger.Get.Save(currentQuestInstance.Data.id, KoSingletonManager<PlayerInfo>.Get.location);
                }
                // If a boss still has health, the flag stays set and settlement is retried on a
                // later frame.
                if (mPerformAwayGoldCalculationsThisFrame)
                {
                    bool flag4 = CurrentEnemyGroup.TotalBossHealth <= 0.0;
                    if (flag4)
                    {
                        // All gold gained since the snapshot, including the offline gold added
                        // above, is taken back out of soft currency and placed in OfflineSoft, to
                        // be claimed from the welcome-back screen.
                        double num4 = Math.Max(KoSingletonManager<PlayerInfo>.Get.SoftCurrency - softCurrency, 0.0);
                        KoLogger.Log(string.Format("Currency earned while away: {0}", (object)num4));
                        KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Soft, softCurrency);
                        KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.OfflineSoft, num4);
                        double num5 = 1.0 / 3600.0;
                        // Hard currency accrues per hour away and is floored. For example, 2 per
                        // hour over 5400 s gives 3.0, which floors to 3.
                        double num6 = mStaticVars.GetDouble("hardCurrencyPerHourOffline") * welcomeBackSeconds * num5;
                        double num7 = Math.Floor(num6);
                        KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.OfflineHard, num7);
                        // The earnings button appears only when the player was away more than 180
                        // seconds and has either more than 1 offline soft currency or any offline
                        // hard currency.
                        bool flag5 = KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineSoft) > 1.0 && KoSingletonManager<GlobalUI>.Get.SecondsAway > 180.0
                            || KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineHard) > 0.0 && KoSingletonManager<GlobalUI>.Get.SecondsAway > 180.0;
                        mGlobalUI.ShowOfflineEarningsButton = flag5;
                        mPerformAwayGoldCalculationsThisFrame = false;
                        mGlobalUI.OpenWelcomeBackScreen();
                    }
                }
                HPAnimStyle animStyle = flag2 ? HPAnimStyle.ToCrit : HPAnimStyle.Normal;
                if (HasEnemyUI)
                {
                    double num4 = mEnemyHPMax - damage;
                    // Uses this frame's combined damage; for example, an HP max of 1000 and 250
                    // damage give 0.75, which Finished1v1 reports on defeat.
                    mLoggedBossHealthPercent = num4 / mEnemyHPMax;
                    // A living boss whose minions respawn gets the boss-only group bar; otherwise
                    // individual bars are updated and the group bar shows total health.
                    if (CurrentEnemyGroup.TotalBossHealth > 0.0 && CurrentWave.doMinionsRespawn)
                    {
                        mGlobalUI.SetGroupHP(CurrentEnemyGroup.BossHealthRemaining, CurrentEnemyGroup.TotalBossHealth, animStyle);
                    }
                    else
                    {
                        UpdateIndividualHPBars(animStyle);
                        mGlobalUI.SetGroupHP(CurrentEnemyGroup.HealthRemaining, CurrentEnemyGroup.TotalHealth, animStyle);
                    }
                }
                ProfilerRef.End();
            }
            ProfilerRef.End();
        }
    }
}

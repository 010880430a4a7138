/*
 * Sets up and runs the main game session once loading has finished. Start clears per-session
 * fields, checks the UI dependencies, registers the debug-menu buttons and reads tuning values. It
 * then initializes game state, either from the data pipeline or with a fresh reset when no save
 * exists, requests the first wave and subscribes handlers to many named events. The other methods
 * are those event handlers plus the 1v1 duel flow, which moves mDuelState from NotInDuel through
 * AnimatingIn, SetupComplete and InDuel to AnimatingOut, and back to NotInDuel in FinishOutro1v1.
 * HitQTButton raises mQTProgressBar during a duel, and a bar of at least 0.5 when the duel ends
 * counts as a win.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Extensions;
using Quavarel.Extensions.RichString;
using UnityEngine;

namespace Catastrophe
{
    // This class is responsible for managing the actual game the user plays once the
    // initial load has completed. It takes care of enemy waves, loot management, cat revival, etc. - most everything
    // that makes the actual game work.
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Every field set here belongs to the partial class, so Start resets them for the new
        /// session. If FailIfNull reports a missing dependency, the method returns before any debug
        /// button, tuning value or event listener is set up.
        /// </summary>
        public void Start( IGlobalUI globalUI, IUIPopulator buttonPopulator, DateTime now, GameMode gameMode, IStaticVariables staticVars, IGacha gacha )
        {
            // This value is read from the StaticVariables singleton rather than the staticVars
            // parameter, which is only stored later.
            mAdditionalDelayToTriggerWelcomeBack = KoSingletonManager<StaticVariables>.Get.GetFloat("additionalDelayToTriggerWelcomeBack");

            mActiveTicker = null;

            ShowDamageNumbers = true;
            ShowCatAnimations = true;
            
            // A failed SharpZipLib self-test is only logged, and startup carries on.
            if ( !KoTextTools.TestSharpZipLib() )
            {
                Logger.Error("ZIP FAIL");
            }

            mFrames = 0;
            mPerformLateInit = true;
            mScreenScrollPos = 0;

            mRoundRobinIndex = 0;

            mDebugBlockOfflineEarnings = false;

            globalUI.SetGame( this );

            // The debug gacha and cat override fields are cleared on every Start, so overrides
            // from an earlier session do not carry over.
            mDebugOverrideGachaCatID = ActorID.Null;
            mDebugCatOverrideState = 0;
            mDebugOverrideGachaStar = 0;
            DebugOverrideGachaRarity = CatRarity.Invalid;
            DebugOverrideGachaMinRarity = CatRarity.Invalid;

            mDebugCatRandomizer = new System.Random();

            mTickerSelectIsAllowed = true;

            UnityLogger.Install();
            UnityProfiler.Install();

            mStaticVars = staticVars;
            // The |= operator does not short-circuit, so the second FailIfNull call still runs
            // when the first one has already failed.
            bool fail = false;
            fail = FailIfNull(ref mGlobalUI, globalUI);
            fail |= FailIfNull(ref mUIPopulator, buttonPopulator);
            if( fail )
            {
                return;
            }

            // Debug buttons are registered only after the dependency check has passed.
            DebugMenu.AddButton("Log DPS hint", LogDPSHint);
            DebugMenu.AddButton("Clear Funds", ClearFundsButton);
            DebugMenu.AddButton("Set Gold to 1.57M", () =>
            {
                return SetGold( 1570000 );
            });
            DebugMenu.AddButton("Set Cat to level 90", () =>
            {
                return SetCatToLvl( 90 );
            });
            DebugMenu.AddButton("Add 1000% soft currency", AddPercentSoft);
            DebugMenu.AddButton("Reset Game State", DebugResetGameState);
            DebugMenu.AddButton("Toggle Music", ToggleMusic);
            DebugMenu.AddButton("Toggle SFX", ToggleSFX);
            DebugMenu.AddButton("Jump 10 levels", Jump10Levels);
            DebugMenu.AddButton("Jump back 10 levels", JumpBack10Levels);
            DebugMenu.AddButton("Jump to before multiple of 10th level", JumpToBeforeMultipleOf10thLevel);
            DebugMenu.AddButton("Enter 1v1", ()=>
            {
                PickRandomCatFor1v1();
                Flip1v1();
                return null;
            } );
            DebugMenu.AddButton("Popup Rate", () =>
            {
                PlayerInfo.ShowRateUsDialogue(true);
                return null;
            });
            DebugMenu.AddButton("PIR Entries", () =>
            {
                IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_blimp_test");
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(prototype);
                return null;
            });
            // This callback flips the flag and returns the button's new label text, while the
            // other callbacks here return null.
            DebugMenu.AddButton("Quests: Locked", () =>
            {
                KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked = !KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked;
                return (KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked == true) ? "Quests: Unlocked" : "Quests: Locked";
            });

            // Builds one "Get Cats" button per block of non-excluded cat IDs. Each block holds the
            // first ID plus up to 23 more counted IDs, and stops early when lastInRange reaches
            // NUM_CATS.
            for( int i = 1; i <= ActorIDConst.NUM_CATS; ++i )
            {
                if ( !ActorIDConst.IsCatExcluded(i) )
                {
                    // The start ID is copied into a local on each iteration, so the lambda
                    // captures that value rather than i, which the loop keeps changing.
                    int firstInRange = i;
                    int lastInRange = i + 1;

                    int numCats = 23;

                    // The loop's ++lastInRange runs after the decrement. With no exclusions and i
                    // = 1, IDs 2 through 24 are counted, lastInRange ends at 25 and the label
                    // reads "Get Cats 1-25".
                    for ( ; numCats > 0 && lastInRange < ActorIDConst.NUM_CATS; ++lastInRange )
                    {
                        if ( !ActorIDConst.IsCatExcluded(lastInRange) )
                        {
                            --numCats;
                        }
                    }

                    DebugMenu.AddButton(string.Format("Get Cats {0}-{1}", i, lastInRange), () =>
                    {
                        // GetCats receives only the block's first ID.
                        return GetCats( firstInRange );
                    });

                    // Jumping i to lastInRange skips the IDs this block already scanned, and the
                    // outer ++i then moves on one more, to 26 in the example above.
                    i = lastInRange;
                }
            }

            DebugMenu.AddButton("Get Halloween Cats", GetHalloweenCats);
            DebugMenu.AddButton("Get any 24 Cats", GetAnyCats);
            DebugMenu.AddButton("Get 24 land Cats", GetLandCats);
            DebugMenu.AddButton("EASY ADD", DebugAddCat);
            DebugMenu.AddButton("Get 24 same Cats", GetSameCats);
            DebugMenu.AddButton("Get 24 cheap Cats", GetCheapCats);
            DebugMenu.AddButton("Get Next Cat", GetNextCat);
            DebugMenu.AddButton("Iterate First Cat", IterateFirstCat);
            DebugMenu.AddButton("Reverse First Cat", ReverseFirstCat);

            DebugMenu.AddButton("GACHA: Random Star", FixGachaStarResult);
            DebugMenu.AddButton("GACHA: Random Rarity", FixGachaRarityResult);
            DebugMenu.AddButton("GACHA: Default Min Rarity", FixGachaMinRarity);

            DebugMenu.AddButton("Cheat Away Time 10 mins", Advance10Mins);
            DebugMenu.AddButton("Cheat Away Time 1 hour", AdvanceAnHour);
            DebugMenu.AddButton("Cheat Away Time 4 hours", Advance4Hours);
            DebugMenu.AddButton("Cheat Away Time 24 hours", Advance24Hours);
            DebugMenu.AddButton("Cheat Away Time 48 hours", Advance48Hours);
            DebugMenu.AddButton("Cheat Away Time 7 days", Advance7Days);

            DebugMenu.AddButton("Spawn Blimp Cat", DebugSpawnBlimpCat);
            DebugMenu.AddButton("Reset Ability Cooldowns", ResetAbilityCooldowns);
            
            DebugMenu.AddButton("Kill A Cat", KillNextCat);
            DebugMenu.AddButton("Revive Cats", ReviveCats); 
            DebugMenu.AddButton("Give Unique Cat", GiveUniqueCat);
            DebugMenu.AddButton("Give Non-Unique Cat", GiveNonUniqueCat);
            DebugMenu.AddButton("Add all crit icons", AddAllCritIcons);
            
            DebugMenu.AddButton("Toggle Graphs", ToggleGraphs);
            DebugMenu.AddButton("Display Swrve Resources", DisplaySwrveResource);
            DebugMenu.AddButton("Load Swrve Resources", LoadSwrveResource);
            DebugMenu.AddButton("Add 1 second of no InternetTime", Add1SecondToNoInternetTime);
            DebugMenu.AddButton("Kill current enemy", KillCurrentEnemy);
            DebugMenu.AddButton("Block offline earnings", ToggleOfflineEarnings);
            DebugMenu.AddButton("Clear offline earnings", ClearOfflineEarnings );
            DebugMenu.AddButton("Toggle Damage Numbers", ToggleDamageNumbers );
            DebugMenu.AddButton("Toggle Cat Anims", ToggleCatAnims );
            DebugMenu.AddButton("Save Now", SaveNow );
            DebugMenu.AddButton("Drop Event Currency", DebugDropCurrency);
            DebugMenu.AddButton("Toggle Catabase Blur", ToggleCatabaseBlur);

            FixGachaResult2();

            // GameNow must be set before ResetGameState below, because that call receives it as an
            // argument.
            GameNow = now;

            mGlobalUI = globalUI;
            mGlobalUI.ButtonHandler = this;

            // The save interval comes from static variables, and the save timer starts at zero
            // each session.
            mTimeBetweenSaves = mStaticVars.GetFloat("timeBetweenSaves");
            mSaveTimer = 0;
            mBossTime = mStaticVars.GetFloat("bossTime");

            mNoDogSpawnTimer = 0f;

            Logger.Info("MainGame.Start Num Usable Cats = " + ("" + ActorIDConst.NumUsableCats).bold());

            AnalyticsManager.LogDevName();

            // IsFirstRun is true when there is no save file, and that decides between the two
            // branches below and the later reset.
            bool noSaveFile = KoSingletonManager<KoSerializationManager>.Get.IsFirstRun;

            mPerformAwayGoldCalculationsThisFrame = false;

            mInBossBattle = false;
            // mIsFirstSpawn is set only when a save exists. For a new player the welcome-back
            // durations are zeroed instead.
            if ( !noSaveFile )
            {
                mIsFirstSpawn = true;
            }
            else
            {

                mUnclampedWelcomeBackSeconds = 0d;
                mClampedWelcomeBackSeconds = 0d;
            }
            
            mAdvanceTickers = true;

            mUIPopulated = false;

            TimeUntilSpawn = 0.5f;

            // Only the LoadFromCSV and DataPipeline modes run the data-pipeline initialization.
            // Every other mode skips it.
            switch( gameMode )
            {
                case GameMode.LoadFromCSV:
                case GameMode.DataPipeline:
                    InitFromDataPipeline();
                    break;
            }

            // The reset for a new player runs after the mode-specific initialization and before
            // the ticker lists are created.
            if ( noSaveFile )
            {
                ResetGameState( false, false, GameNow );
            }

            // Both lists are recreated empty here. The FTUE scroll handlers index into them, so
            // they must exist before those events are registered below.
            mTickers = new List<Ticker>();
            mCatSlotUpdaters = new List<CatSlotUpdate>();

            mGlobalUI.PurchaseScale = mCurrentScaleMode;

            mGlobalUI.ShowOfflineEarningsButton = false;            
            // The currency shown in the UI starts as a copy of the PlayerInfo values. The
            // "earnedCurrency", "upgrade_cat" and CAT_EJECTED_DPS events later refresh it through
            // UpdateCurrencies.
            mGlobalUI.SoftFunds = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
            mGlobalUI.HardFunds = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
            mGlobalUI.PrestigeFunds = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;

            // Buffs and abilities are rebuilt before the first wave is requested.
            CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);

            RequestNewWave( false );

            DogNumberHasChanged();

            // A duel bar of 0.5 is the midpoint and matches the win threshold used in Flip1v1 and
            // FinishOutro1v1.
            mDuelState = DuelState.NotInDuel;
            mLoggedDamage = 0;
            mLoggedBossTime = 0;
            mQTProgressBar = 0.5f;
            mCheckedBossQT = false;
            mLoggedBossHealthPercent = 0;
            

            // The same event name can have several handlers on this listener. "questStarted" gets
            // a despawn lambda, a RefreshSlotUI lambda and OnEventHasChanged, and "questEnded"
            // gets ReviveAllCats, a despawn lambda and OnEventHasChanged.
            KoEvents.RegisterEventListener(AspectRatioMover.ASPECT_RATIO_CHANGED, this, OnAspectRatioChanged);

            KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestige);
            KoEvents.RegisterEventListener(FREEZE_BOSS_TIMER, this, FreezeBossTimer);
            // FINISHED_1V1 is dispatched by FinishOutro1v1 in this class, so this instance also
            // receives its own duel result.
            KoEvents.RegisterEventListener(FINISHED_1V1, this, Finished1v1);

            // FTUE
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_COMMON_CURRENCY, this, FTUEGiveCommonCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_PREMIUM_CURRENCY, this, FTUEGivePremiumCurrency);

            KoEvents.RegisterEventListener(DIALOGUE_GIVE_SOFT_CURRENCY, this, FTUEGiveSoftCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_HARD_CURRENCY, this, FTUEGiveHardCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_FIRST_CAT, this, FTUEGiveFirstCat);

            // Testing/debug resources
            KoEvents.RegisterEventListener(RIG_GACHA, this, RigGacha);
            KoEvents.RegisterEventListener(REVIVE_ALL_CATS, this, ReviveAllCats);
            KoEvents.RegisterEventListener(CAT_MOVED, this, OnCatMoved);

            KoEvents.RegisterEventListener("questEnded", this, ReviveAllCats);
            KoEvents.RegisterEventListener(REVIVE_CAT, this, ReviveCat);
            KoEvents.RegisterEventListener(KILL_CAT, this, KillCat);
            KoEvents.RegisterEventListener("abilityGrantEnemyGold", this, AbilityEventGrantEnemyGold);
            KoEvents.RegisterEventListener(SET_NO_DOG_SPAWNTIMER, this, OnSetNoDogSpawnTimer );
            KoEvents.RegisterEventListener(DROP_CURRENCY, this, OnDropCurrency );
            
            //ability is done via events :( ugh
            KoEvents.RegisterEventListener(ABILITY_CRIT_KILL, this, AbilityEventKillOnCrit);
            
            KoEvents.RegisterEventListener("buffsReconstructed", this, OnBuffReconstructed);
            
            KoEvents.RegisterEventListener(UPGRADE_GLOBAL_GOLD_MULT, this, UpgradeGlobalGoldMult);
            KoEvents.RegisterEventListener(UPGRADE_GLOBAL_DAMAGE_MULT, this, UpgradeGlobalDamageMult);
            

            KoEvents.RegisterEventListener("internetTimeCallback", this, OnTimeUpdated);

            KoEvents.RegisterEventListener(SHOW_FIRST_UPGRADABLE_SLOT, this, FTUEShowFirstUpgradableSlot );
            KoEvents.RegisterEventListener(SHOW_FIRST_PURCHASABLE_SLOT, this, FTUEShowFirstPurchasableSlot );

            // Three different events share UpdateCurrencies as their handler.
            KoEvents.RegisterEventListener("earnedCurrency", this, UpdateCurrencies);
            KoEvents.RegisterEventListener("upgrade_cat", this, UpdateCurrencies);
            KoEvents.RegisterEventListener(CAT_EJECTED_DPS, this, UpdateCurrencies);

            KoEvents.RegisterEventListener(TOGGLE_ANIMS, this, ToggleCatAnimations);
            KoEvents.RegisterEventListener(TOGGLE_CRITS, this, ToggleCatCrits);
            KoEvents.RegisterEventListener(CAT_DRAG_FINISHED, this, OnCatDragFinished);
            KoEvents.RegisterEventListener("selectActiveCat", this, OnTutorialSelectActiveCat);

            // Four events all recompute DPS through UpdateDPS.
            KoEvents.RegisterEventListener("ABILITY_EVENT_UPDATE_DPS", this, UpdateDPS);
            KoEvents.RegisterEventListener(INITIALIZE_DPS_INFO, this, UpdateDPS);
            KoEvents.RegisterEventListener("blimp_buff", this, UpdateDPS);
            KoEvents.RegisterEventListener(UPDATE_GLOBAL_DAMAGE_INFO, this, UpdateDPS);

            KoEvents.RegisterEventListener("questStarted", this, (e)=>
                {
                    DespawnAllEnemies(false, false, false, 1f);                    
                });

            KoEvents.RegisterEventListener("questEnded", this, (e)=>
                {
                    DespawnAllEnemies(false, false, false, 1f);
                });
            KoEvents.RegisterEventListener(SCROLL_FULL_TICKERS, this, OnScreenScrolledFullTickers);
            KoEvents.RegisterEventListener(SCROLL_PART_TICKERS, this, OnScreenScrolledPartTickers);
            KoEvents.RegisterEventListener(SCROLL_NO_TICKERS, this, OnScreenScrolledNoTickers);
            
            KoEvents.RegisterEventListener("questStarted", this, (e)=>
                {
                    RefreshSlotUI();
                });

            KoEvents.RegisterEventListener("questStarted", this, OnEventHasChanged);
            KoEvents.RegisterEventListener("questEnded", this, OnEventHasChanged);
            
            KoEvents.RegisterEventListener("LocationMoved", this, OnLocationHasChanged );
            KoEvents.RegisterEventListener(UPDATE_ROSTER_STATS, this, OnUpdateRosterStats);

            // These events are dispatched only after the handlers are registered, so this
            // instance's ToggleCatAnimations and ToggleCatCrits run with the stored setting value.
            KoEvents.DispatchEvent(TOGGLE_ANIMS, KoSingletonManager<PlayerInfo>.Get.settings.critToggle);
            KoEvents.DispatchEvent(TOGGLE_CRITS, KoSingletonManager<PlayerInfo>.Get.settings.critToggle);
            
            mAllowAwayTimeCheck = true;

            // Adds 1 to the SESSIONS stat each time Start completes.
            KoEvents.DispatchEvent("INCREMENT_STAT", "SESSIONS", 1d);

            KoEvents.DispatchEvent("SessionStarted");
            // The event label depends on WatchedIntro. Unity's realtimeSinceStartup gives the
            // seconds elapsed since the app launched.
            string gamePlayEvent = "GamePlayStarted";
            if (KoSingletonManager<PlayerInfo>.Get.WatchedIntro)
            {
                gamePlayEvent = "GamePlayStartedWithAnimation";
            }
            KoEvents.DispatchEvent("TimeSinceStart", gamePlayEvent, Time.realtimeSinceStartup);
            // The quest state is refreshed only when the quest manager singleton exists.
            if ( KoSingletonManager<CatQuestManager>.Exists )
            {
                KoSingletonManager<CatQuestManager>.Get.RefreshQuestState();
            }

            UpdateEventData();

            // logging resolution for client playthrough data
            string clientInfo = string.Format("ScreenXY {0}x{1} ({2:0.00})", Screen.width, Screen.height, (float)Screen.width / (float)Screen.height);
            KoLogger.Log(clientInfo);
        }


        /// <summary>
        /// Returns 0 when there is no enemy group or its TotalHealth is 0, which also avoids
        /// dividing by zero. When the group has boss health and the wave's minions respawn, the bar
        /// follows the boss alone. For example, 250 remaining of 1000 boss health gives 0.25.
        /// Otherwise the bar uses the whole group's health, and the quotient is cast to float.
        /// </summary>
        public static float CalculateHPFillAmount()
        {
            float bossBar = 0;
            if( CurrentEnemyGroup != null && CurrentEnemyGroup.TotalHealth > 0)
            {
                if (CurrentEnemyGroup.TotalBossHealth > 0 && CurrentWave.doMinionsRespawn)
                {
                    bossBar = (float)(CurrentEnemyGroup.BossHealthRemaining / CurrentEnemyGroup.TotalBossHealth);
                }                
                else
                { 
                    bossBar = (float)(CurrentEnemyGroup.HealthRemaining / CurrentEnemyGroup.TotalHealth);
                }
            }

            return bossBar;
        }

        /// <summary>
        /// Scrolls the cat list to the first slot updater's slot ID minus 2, so slot ID 7 gives
        /// position 5. An ID below 2 gives a negative position, which is passed on unchanged.
        /// Nothing happens when there are no slot updaters.
        /// </summary>
        public void FTUEShowFirstPurchasableSlot(EventParamsInfo epi)
        {
            if ( mCatSlotUpdaters.Count > 0 )
            {
                mUIPopulator.SetCatListViewPos((int)mCatSlotUpdaters[0].CatSlotInit.thisCatSlotID - 2);
            }
        }

        /// <summary>
        /// Checks tickers in list order and each ticker's bonuses in order. The first purchasable
        /// bonus scrolls the list to that ticker's index. foundUpgradable is in both loop
        /// conditions, so both loops stop at the first match. If nothing is purchasable, the list
        /// goes back to position 0.
        /// </summary>
        public void FTUEShowFirstUpgradableSlot( EventParamsInfo epi )
        {
            bool foundUpgradable = false;
            for( int i = 0; i < mTickers.Count && !foundUpgradable; ++i )
            {
                Ticker t = mTickers[i];
                for( int j = 0; j < t.GetTickerInit().catData.bonuses.Count && !foundUpgradable; ++j )
                {
                    if( t.IsBonusPurchasable( j ) )
                    {
                        mUIPopulator.SetCatListViewPos( i );
                        foundUpgradable = true;
                    }
                }
            }

            if ( !foundUpgradable )
            {
                mUIPopulator.SetCatListViewPos(0);
            }
        }

        /// <summary>
        /// Parameter 0 says whether the callback carries external time and defaults to false.
        /// Without it, the method does nothing unless HACK_FALL_BACK_TO_LOCAL_TIME is set.
        /// </summary>
        public void OnTimeUpdated( EventParamsInfo epi )
        {
            bool isExternalTimeCallback = epi.GetParameter(0, false);

            if( isExternalTimeCallback || HACK_FALL_BACK_TO_LOCAL_TIME)
            {
                //For whatever reason, core master 423436abc0 makes it so that OnTimeUpdated is called more than once sometimes
                //If the initial internet time is returned in under a second, we get two time updates and thus
                //our time does not get updated correctly. We can solve this for the time being without affecting it
                //pre-core master by simply having creative accounting on the time delta and only applying this difference
                //if the delta is extremeley small
                double seconds = (KoTimeManager.Now - GameNow).TotalSeconds;
                // Only a drift under 120 seconds in either direction is applied. For example, if
                // GameNow is 30 seconds behind, GameNow jumps to the cached time and
                // AdvanceSeconds(-30) is called. Larger gaps leave GameNow unchanged here.
                if ( System.Math.Abs( seconds ) < 120 )
                {
                    GameNow = KoTimeManager.CachedNow;

                    AdvanceSeconds( -(float)seconds );
                }

                // The away-time check is re-enabled whether or not the drift was applied.
                mAllowAwayTimeCheck = true;

                // The first internet time ever seen becomes lastTimePlayed. The flag stops later
                // callbacks from overwriting it.
                if ( !KoSingletonManager<PlayerInfo>.Get.hasSeenInternetTime )
                {
                    KoSingletonManager<PlayerInfo>.Get.lastTimePlayed = KoTimeManager.CachedNow;
                    KoSingletonManager<PlayerInfo>.Get.hasSeenInternetTime = true;
                }
            }
        }

        /// <summary>
        /// Parameter 0 is the gold Modifier and parameter 1 is the coin count, with 0 spawning
        /// nothing. The global gold multiplier is folded into the compounding percent. Each coin is
        /// spawned with the full Result, so 3 coins drop three times that value.
        /// </summary>
        public void OnDropCurrency(EventParamsInfo epi)
        {
            Modifier goldDrop = epi.GetParameter(0, default(Modifier));
            int numCoins = epi.GetParameter(1, 0);

            goldDrop.PercentCompounding *= GlobalGoldMult;

            for( int i = 0; i < numCoins; ++i )
            {
                CoinDropper2.Spawn(1, goldDrop.Result, mGlobalUI);
            }
        }

        /// <summary>
        /// Gives the first alive enemy's health ratio. It returns 0 when there is no enemy group or
        /// no enemy is alive.
        /// </summary>
        public float EnemyHealthPercentage
        {
            get 
            {
                float hpPercent = 0.0f;

                if ( CurrentEnemyGroup != null )
                {
                    if ( CurrentEnemyGroup.FirstAliveEnemy != null )
                    {
                        hpPercent = ( float )( CurrentEnemyGroup.FirstAliveEnemy.HealthRemaining / CurrentEnemyGroup.FirstAliveEnemy.TotalHealth );
                    }
                }

                return hpPercent;
            }
        }


        /// <summary>
        /// Parameter 0 sets the timer and defaults to 0.
        /// </summary>
        public void OnSetNoDogSpawnTimer( EventParamsInfo epi )
        {
            mNoDogSpawnTimer = epi.GetParameter( 0, 0.0f );
        }

        /// <summary>
        /// The kill-on-crit flag is set only outside boss battles, so the ability has no effect on
        /// bosses.
        /// </summary>
        public void AbilityEventKillOnCrit( EventParamsInfo epi )
        {
            //ability is done via events :( ugh
            if ( !mInBossBattle )
            {
                mKillEnemyOnCrit = true;
            }
        }

        /// <summary>
        /// These handlers only log an error and leave both multipliers unchanged.
        /// </summary>
        public void UpgradeGlobalGoldMult( EventParamsInfo epi )
        {
            Logger.Error("Upgrading global gold multiplier which is no longer used");
        }

        public void UpgradeGlobalDamageMult( EventParamsInfo epi )
        {
            Logger.Error("Upgrading global damage multiplier which is no longer used");
        }

        //global modifier
        public double GlobalDamageMult
        {
            get { return mGlobalDamageMult; }
            // The setter is private, so only this class can change the multiplier.
            private set
            {
                if( mGlobalDamageMult != value )
                {
                    mGlobalDamageMult = value;
                }
            }
        }

        //global modifier
        public double GlobalGoldMult
        {
            get { return mGlobalGoldMult; }
            private set
            {
                if( mGlobalGoldMult != value )
                {
                    mGlobalGoldMult = value;
                }
            }
        }

        /// <summary>
        /// Adds the current group's gold as a flat bonus to the "CurrentEnemyGold" global modifier.
        /// It spawns 5 coins, each worth a fifth of the result, so a result of 1000 gives five
        /// coins of 200. Nothing happens when there is no enemy group.
        /// </summary>
        public void AbilityEventGrantEnemyGold( EventParamsInfo epi )
        {
            if ( CurrentEnemyGroup != null )
            {
                Modifier modifier = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("CurrentEnemyGold");
                modifier.Flat += CurrentEnemyGroup.Gold;

                for ( int i = 0; i < 5; ++i )
                {
                    mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectableCoin, modifier.Result / 5, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
                }
            }
        }

        /// <summary>
        /// Parameter 0 is the frozen time remaining and defaults to 0.
        /// </summary>
        protected void FreezeBossTimer( EventParamsInfo epi )
        {
            mBossTimerFrozenTimeRemaining = epi.GetParameter( 0, 0.0f );
        }

        /// <summary>
        /// Has an effect only in the InDuel state, so presses during the intro or outro animations
        /// are ignored. Each press adds the DuelEffectiveness modifier, with duelCorrectIncrease
        /// added as flat, to the bar. The bar is capped at 1. For example, 0.95 plus 0.1 becomes
        /// 1.0.
        /// </summary>
        public void HitQTButton()
        {
            if ( mDuelState == DuelState.InDuel )
            {
                Modifier duelEffect = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("DuelEffectiveness");
                duelEffect.Flat += KoSingletonManager<StaticVariables>.Get.GetFloat("duelCorrectIncrease"); ;
                mQTProgressBar += (float)duelEffect.Result;

                if ( mQTProgressBar >= 1.0f )
                {
                    if ( mDuelState == DuelState.InDuel )
                    {
                        mQTProgressBar = 1.0f;
                    }
                }
            }
        }

        /// <summary>
        /// One of the two callbacks Flip1v1 passes to PresentDuel. It resets the bar to 0.5 and the
        /// duel timer to the full duelDuration, then runs the saved duel cat through KillCat before
        /// Show1v1CatAndMoveActors.
        /// </summary>
        protected void StartSetup1v1()
        {
            mDuelState = DuelState.SetupComplete;
            mQTProgressBar = 0.5f;
            
            mDuelTimeRemaining = mStaticVars.GetFloat("duelDuration");
            mGlobalUI.DuelTimePercentage = 1.0f;

            KillCat( m1v1CatSave );
            Show1v1CatAndMoveActors( m1v1CatSave );
        }

        /// <summary>
        /// The difficulty is calculated before the state becomes InDuel, and HitQTButton only
        /// responds once that state is reached.
        /// </summary>
        protected void FinishSetup1v1()
        {
            CalculateDuelDifficulty();

            mDuelState = DuelState.InDuel;

            KoEvents.DispatchEvent(STARTED_1V1);
        }

        /// <summary>
        /// Runs as the FinishDuel callback and applies the result with the same 0.5 threshold as
        /// Flip1v1. A win revives the cat, zeroes mEnemyHPMax and clears the saved duel timeline. A
        /// loss kills the cat and queues it in mCachedDeadCats. When no duel cat is saved, nothing
        /// here runs, including the state reset.
        /// </summary>
        protected void FinishOutro1v1()
        {
            if ( m1v1CatSave != null )
            {
                if ( mQTProgressBar >= 0.5f )
                {
                    m1v1CatSave.Revive();
                    mEnemyHPMax = 0;

                    KoSingletonManager<PlayerInfo>.Get.duelTimeline = null;
                    
                    KoEvents.DispatchEvent(FINISHED_1V1, true);
                }
                else
                {
                    m1v1CatSave.Kill();

                    mCachedDeadCats.Enqueue( m1v1CatSave );

                    KoEvents.DispatchEvent(FINISHED_1V1, false);
                }

                mDuelState = DuelState.NotInDuel;
                m1v1CatSave = null;
                MoveCatsAfter1v1();
                MoveDogsAfter1v1(true);
            }
        }

        /// <summary>
        /// Has a side effect: when idle with no saved cat, it picks a random duel cat first. Entry
        /// also needs duelsEnabled, both duel cat fields set and no popup open in either the
        /// fullscreen or the main UI.
        /// </summary>
        public bool CanEnter1v1()
        {
            if ( mDuelState == DuelState.NotInDuel && m1v1CatSave == null )
            {
                PickRandomCatFor1v1();
            }

            bool validPopupState = mGlobalUI.FullscreenUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0 && mGlobalUI.MainUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0;

            return mStaticVars.GetBool("duelsEnabled") && m1v1CatSave != null && m1v1Cat != null && validPopupState;
        }

        /// <summary>
        /// Acts as a toggle. From NotInDuel it starts the intro, and from any other state,
        /// including the intro states, it starts the outro. The intro reads
        /// CurrentEnemyGroup.FirstAliveEnemy, so an alive enemy is required.
        /// </summary>
        public void Flip1v1()
        {
            if ( mDuelState == DuelState.NotInDuel )
            {
                if ( m1v1CatSave != null )
                {
                    mGlobalUI.DuelTimePercentage = 1.0f;

                    mQTProgressBar = 0.5f;                

                    mDuelState = DuelState.AnimatingIn;

                    // The HP bar switches to duel mode only when enemy UI is showing.
                    if ( HasEnemyUI )
                    {
                        mGlobalUI.HPMode = HPBarMode.ManoAMano;
                    }
                    
                    mGlobalUI.PresentDuel(StartSetup1v1, FinishSetup1v1, m1v1Cat.GetTickerInit().catData.fullSpriteID, CurrentEnemyGroup.FirstAliveEnemy.fullSpriteID);
                }
                else
                {
                    Logger.Warning("Could not pick a cat for 1v1");
                }
            }
            else
            {
                bool wonGame = false;
                
                mDuelState = DuelState.AnimatingOut;

                // Because the bar starts at 0.5, the duel counts as a win unless the bar has
                // dropped below 0.5 by this point.
                if ( mQTProgressBar >= 0.5f )
                {
                    wonGame = true;
                    MoveDogsAfter1v1(false);
                    DuelCatAttack();
                }
                else
                {
                    MoveCatsAfter1v1();
                    DuelDogAttack();
                }

                CatInventoryManager.Get.ReconstructBuffsAndAbilities((ModifierChangedEvent)null);

                // FinishOutro1v1 is handed to the UI as the callback that completes the duel.
                mGlobalUI.FinishDuel(wonGame, FinishOutro1v1);
            }
        }
    }
}

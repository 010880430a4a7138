/*
 * Holds the main game object's shared constants (event names, sorting layer names, container
 * indices, scroll positions and timings), its per-session fields, a few derived read-only
 * properties and its teardown. The enemy group state is not stored here but in the PlayerInfo
 * singleton; SetCurrentEnemyGroup rotates the current group into the "last" slot and despawns its
 * enemies before installing the new one. Dispose first stops event delivery, then passes each
 * owned field through SafeDisposeObject, which disposes collection elements before the object
 * itself and nulls the caller's field.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Public const strings are copied into each caller as literals when compiled, so changing
        /// a value here only reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string SHOW_FIRST_UPGRADABLE_SLOT = "showFirstUpgradableSlot";
        public const string SHOW_FIRST_PURCHASABLE_SLOT = "showFirstPurchasableSlot";
        public const string BOSS_FIGHT_STARTED = "bossFightStarted";

        /// <summary>
        /// These three values are what mScreenScrollPos is compared against by AreTickersFull,
        /// AreTickersPartial and AreTickersHidden; when it holds 0, 1 or 2 exactly one of those is
        /// true, and any other value makes all three false.
        /// </summary>
        public const int SCREEN_FULL_TICKER_POS = 2;
        public const int SCREEN_PARTIAL_TICKER_POS = 1;
        public const int SCREEN_NO_TICKER_POS = 0;

		//Duel events
		public const string STARTED_1V1 = "started1v1";
		public const string FINISHED_1V1 = "finished1v1";
        public const string FREEZE_BOSS_TIMER = "freezeBossTimer";

        //used to kill boss enemy if a crit happens
        public const string ABILITY_CRIT_KILL = "abilityAutoKillOnCrit";

        public const string EFFECTS_SORT_LAYER = "Effects";
        public const string DOG_FX_LAYER = "Layer04";
		public const string DIALOG_LAYER_3 = "DialogLayer3";

        public const string DIALOGUE_GIVE_FIRST_CAT = "dialogueGiveFirstCat";
        public const string DIALOGUE_GIVE_COMMON_CURRENCY = "dialogueGiveCommonCurrency";
        public const string DIALOGUE_GIVE_PREMIUM_CURRENCY = "dialogueGivePremiumCurrency";
        public const string DIALOGUE_GIVE_SOFT_CURRENCY = "dialogueGiveSoftCurrency";
        public const string DIALOGUE_GIVE_HARD_CURRENCY = "dialogueGiveHardCurrency";
        public const string RIG_GACHA = "rigGacha";
        public const string ENEMY_SPAWNED = "enemySpawned";
        public const string SET_NO_DOG_SPAWNTIMER = "setDogSpawnState";
        public const string DROP_CURRENCY = "dropCurrency";
        public const string UPGRADE_GLOBAL_GOLD_MULT = "UPGRADE_GLOBAL_GOLD_MULT";
        public const string UPGRADE_GLOBAL_DAMAGE_MULT = "UPGRADE_GLOBAL_DAMAGE_MULT";
        public const string UPDATE_GLOBAL_GOLD_PRICE = "UPDATE_GLOBAL_GOLD_PRICE";
        public const string UPDATE_GLOBAL_DAMAGE_PRICE = "UPDATE_GLOBAL_DAMAGE_PRICE";
        public const string UPDATE_GLOBAL_GOLD_INFO = "UPDATE_GLOBAL_GOLD_INFO";
        public const string UPDATE_GLOBAL_DAMAGE_INFO = "UPDATE_GLOBAL_DAMAGE_INFO";
        public const string INITIALIZE_DPS_INFO = "INITIALIZE_DPS_INFO";
        public const string ENEMY_DIED = "ENEMY_DIED";
        public const string ALL_ENEMIES_DIED = "ALL_ENEMIES_DIED";
        public const string ADVANCE_SECONDS = "ADVANCE_SECONDS";
        public const string TOGGLE_ANIMS = "toggle_anims";
        public const string TOGGLE_CRITS = "toggle_crits";
        public const string CAT_EJECTED = "cat_ejected";
        public const string CAT_EJECTED_DPS = "cat_ejected_dps";
        public const string CAT_DRAG_FINISHED = "CAT_DRAG_FINISHED";
        public const string ACTIVE_TICKER_CHANGED = "ACTIVE_TICKER_CHANGED";
        public const string REVIVE_ALL_CATS = "reviveAllCats";
        public const string REVIVE_CAT = "REVIVE_CAT";
        public const string KILL_CAT = "KILL_CAT";
        public const string SCROLL_NO_TICKERS = "SCROLL_NO_TICKERS";
        public const string SCROLL_PART_TICKERS = "SCROLL_PART_TICKERS";
        public const string SCROLL_FULL_TICKERS = "SCROLL_FULL_TICKERS";
        public const string CAT_MOVED = "CAT_MOVED";
        public const string UNLOCK_NUMBERS_UPDATED = "UNLOCK_NUMBERS_UPDATED";

        /// <summary>
        /// Indices 0 to 5 plus cNumContainers = 6 describe the containers; cMinimumSlotsShown sits
        /// among them but is not a container index.
        /// </summary>
        public const int cTickerContainerIndex = 0;
        public const int cManagersContainerIndex = 1;
        public const int cUpgradesContainerIndex = 2;
        public const int cMinimumSlotsShown = 5;
        public const int cAccomplishmentsContainerIndex = 3;
        public const int cCombatAreaContainerIndex = 4;
        public const int cResearchContainerIndex = 5;
        public const int cNumContainers = 6;
        public const float cDontAttackDuration = 0.25f;
        public const float cBossBattleDuration = 30f;
        /// <summary>
        /// Same values as the SCREEN_*_TICKER_POS constants above (0, 1, 2), so the two sets must
        /// be changed together.
        /// </summary>
        public const int cScreenScrollPositionClosed = 0;
        public const int cScreenScrollPositionPartialTickers = 1;
        public const int cScreenScrollPositionFullTickers = 2;

        /// <summary>
        /// Field initializers further down run before this empty body, so the defaults they set are
        /// already in place when construction ends.
        /// </summary>
        public MainGame()
        {
        }

        public bool isPlayerInMerge;

        protected UITHandle<SummonPagePopup> mSummonPageHandle;

        //Temp Tutorial HACK
        public static ActorID TutorialOverrideGachaCatID { get; set; }
        /// <summary>
        /// Static, so the value behind this getter is shared by every MainGame instance rather than
        /// reset with each one.
        /// </summary>
        public static ActorID DebugOverrideGachaCatID { get { return mDebugOverrideGachaCatID; } }

        public bool ShowDamageNumbers { get; set; }

        public bool ShowCatAnimations { get; set; }

		public bool AreTickersFull { get { return mScreenScrollPos == SCREEN_FULL_TICKER_POS; } }
		public bool AreTickersPartial { get { return mScreenScrollPos == SCREEN_PARTIAL_TICKER_POS; } }
		public bool AreTickersHidden { get { return mScreenScrollPos == SCREEN_NO_TICKER_POS; } }

        public CatRarity DebugOverrideGachaRarity { get; set; }
        /// <summary>
        /// The setter stores the raw value, and the getter clamps it on each read so it never
        /// exceeds DebugOverrideGachaRarity; the enum values are compared by their underlying
        /// numbers.
        /// </summary>
        public CatRarity DebugOverrideGachaMinRarity 
        { 
            get
            {
                // Example: if the stored minimum ranks above DebugOverrideGachaRarity, the getter
                // returns DebugOverrideGachaRarity; lowering that rarity later also lowers what
                // this property returns, because nothing is clamped at store time.
                if (mDebugOverrideGachaMinRarity > DebugOverrideGachaRarity)
                    return DebugOverrideGachaRarity;
                return mDebugOverrideGachaMinRarity;
            }
            set
            {
                mDebugOverrideGachaMinRarity = value;
            }
        }
        public int ScreenScrollPosition { get { return mScreenScrollPos; } }

        public float BossTimeRemaining { get; protected set; }

        public int Frame { get { return mFrames; } }

        //------------------------------------------------------------
        //
        public bool IsInOneVOne { get { return mDuelState >= DuelState._1v1_Preparing; } }

        /// <summary>
        /// Static and read straight from the PlayerInfo singleton, so it reflects whatever group
        /// that singleton holds, not state kept on this instance.
        /// </summary>
        private static EnemyGroup CurrentEnemyGroup { get { return KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup; } }

        /// <summary>
        /// Order matters: the group already in the "last" slot is disposed, the outgoing current
        /// group moves into that slot undisposed, its enemies are despawned while currentEnemyGroup
        /// still points at it, and only then is the new value stored. Passing null leaves no
        /// current group.
        /// </summary>
        private void SetCurrentEnemyGroup(EnemyGroup value)
        {
            if (KoSingletonManager<PlayerInfo>.Get.lastEnemyGroup != null)
            {
                KoSingletonManager<PlayerInfo>.Get.lastEnemyGroup.Dispose();
            }

            KoSingletonManager<PlayerInfo>.Get.lastEnemyGroup = KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup;

            if (KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null)
            {
                DespawnAllEnemies(false);
            }

            KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup = value;
        }

		private static WaveInstance CurrentWave { get { return KoSingletonManager<PlayerInfo>.Get.CurrentWave; } }

        public PurchaseScaleMode ScaleMode { get { return mCurrentScaleMode; } }

        private int BossDogSequenceNumber
        {
            get
            {
                int? bossWave = KoSingletonManager<LocationManager>.Get.BossWave;
                // With no boss wave configured the result is int.MaxValue, so every real wave
                // number compares below it.
                return bossWave.HasValue ? bossWave.Value : int.MaxValue;
            }
        }

        public TickerSave CatFor1v1 { get { return m1v1CatSave; } }

        public int CatSlotUpdaterCount { get { return mCatSlotUpdaters.Count; } }

        public bool HasEnemyUI
        {
            get
            {
                // The checks short-circuit left to right, so ui is never read on a null group and
                // Count is never read on a null list; an empty list also yields false.
                return CurrentEnemyGroup != null && CurrentEnemyGroup.ui != null && CurrentEnemyGroup.ui.Count > 0;
            }
        }

        /// <summary>
        /// Both arrays have MAX_ENEMIES (6) entries, so valid indices are 0 to 5; the constant can
        /// be used here before its declaration because consts are resolved at compile time.
        /// </summary>
        int[] mEnemyIndexToHPBarIndex = new int[MAX_ENEMIES];
        int[] mHPBarIndextoEnemyIndex = new int[MAX_ENEMIES];

        public const string GATCHA_ITEM_PURCHASED = "Item Purchased";
        /// <summary>
        /// Unlike the other GATCHA_* values, this one ends with a trailing space.
        /// </summary>
        public const string GATCHA_MULTI = "Multiple ";
        public const string GATCHA_DAILY_REWARD = "Daily Reward";
        public const string GATCHA_LOOT_DROP = "Loot Drop";
        public const string GATCHA_TUTORIAL = "Tutorial";
        public const string GATCHA_DEBUG = "Debug";
        public const string GATCHA_GIFT = "Gift";

        /// <summary>
        /// These injected interfaces are released through SafeDisposeObject in Dispose, except
        /// mStaticVars, which is only set to null.
        /// </summary>
        IUIPopulator mUIPopulator;
        IGlobalUI mGlobalUI;
        ISaveData mSaveData;
        IStaticVariables mStaticVars;
        List<TickerInit> mTickerInits;
        List<CatSlotInit> mCatSlotInits;
        
        List<Ticker> mTickers;
        List<CatSlotUpdate> mCatSlotUpdaters;
        bool mTickerSelectIsAllowed;
        Ticker mActiveTicker;
        int mFrames;
        bool mUIPopulated;
        float mSaveTimer;
        int mScreenScrollPos;
        double mUnclampedWelcomeBackSeconds;
        double mClampedWelcomeBackSeconds;
        double mLastClampedOfflineSeconds;
        bool mAdvanceTickers;
        bool mPerformLateInit;
        int mRoundRobinIndex;
        DateTime mDogSpawnTime;
        bool mPerformAwayGoldCalculationsThisFrame;
        bool mAllowAwayTimeCheck;
        bool mInBossBattle;
        /// <summary>
        /// The other timing constants here are in seconds by the same convention.
        /// </summary>
        public const float cTimeUntilSpawnAfterFailedBossFight = 1.0f; // seconds before AFH fight starts after failing fight
        public const float cTimeBetweenDeathAndSpawn = .5f;

		//******************** Begin Dog Battle ******************** 
        public const int MAX_ENEMIES = 6;
        bool mKillEnemyOnCrit;
        double mEnemyHPMax; 
 
        bool mIsFirstSpawn;
        double mLastIdleDPSSaved; // Used to store dps during time away

        DuelState mDuelState; 

        /// <summary>
        /// Public, unlike the boss and class names below, which are private to this class.
        /// </summary>
        public const string cTickerName1 = "Bandit Cat";
        public const string cTickerName2 = "Warrior Cat";
        public const string cTickerName3 = "Car Wash Cat";
        public const string cTickerName4 = "Pizza Cat";
        public const string cTickerName5 = "Donut Cat";
        public const string cTickerName6 = "Shrimp Cat";
        public const string cTickerName7 = "Hockey Cat";
        public const string cTickerName8 = "Movie Cat";
        public const string cTickerName9 = "Bank Cat";
        public const string cTickerName10 = "Oil Cat";

        const string cResearchName1 = "2nd Cat Slot";

        const string cTickerBossName1 = "Lemonade Boss Cat";
        const string cTickerBossName2 = "Newspaper Boss Cat";
        const string cTickerBossName3 = "Car Wash Boss Cat";
        const string cTickerBossName4 = "Pizza Boss Cat";
        const string cTickerBossName5 = "Donut Boss Cat";
        const string cTickerBossName6 = "Shrimp Boss Cat";
        const string cTickerBossName7 = "Hockey Boss Cat";
        const string cTickerBossName8 = "Movie Boss Cat";
        const string cTickerBossName9 = "Bank Boss Cat";
        const string cTickerBossName10 = "Oil Boss Cat";

        const string cWarriorClassName1  = "Warrior";
        const string cWarriorClassName2  = "Gang";
        const string cWarriorClassName3  = "Magic";
        const string cWarriorClassName4  = "Necromancer";
        const string cWarriorClassName5  = "Mutants";
        const string cWarriorClassName6  = "Merged";
        const string cWarriorClassName7  = "Army";
        const string cWarriorClassName8  = "Scifi Astronauts";
        const string cWarriorClassName9  = "Aliens";
        const string cWarriorClassName10 = "Pop Culture";
        const string cWarriorClassName11 = "Nautical";
        const string cWarriorClassName12 = "Demons";
        const string cWarriorClassName13 = "Western";
        const string cWarriorClassName14 = "Voodoo";
        const string cWarriorClassName15 = "Cyborg";

		//1v1
		double mLoggedDamage;
		float mLoggedBossTime;
		float mDuelTimeRemaining;
		Ticker m1v1Cat;
		TickerSave m1v1CatSave;
        float mQTProgressBar;
        bool mCheckedBossQT;
        double mLoggedBossHealthPercent;

        //Boss Timer Freeze
        bool mIsBossFrozen;
        float mBossTimerFrozenTimeRemaining;

        public const string cResourcesKey = "Resources";
        private float mBossTime;
        private DateTime mLastTimeEnemySpawned;
        public const string UPDATE_ROSTER_STATS = "UPDATE_ROSTER_STATS";
        System.Random mDebugCatRandomizer;
        int mDebugCatOverrideState;
        static ActorID mDebugOverrideGachaCatID;
        int mDebugOverrideGachaStar;
        CatRarity mDebugOverrideGachaMinRarity;

        float mDebugFakeInternetFailTimer;

        List<ActorPosition> mAvailableCatPositions;

        bool mDebugBlockOfflineEarnings;
        CatSlotUpdate mCatSlotReadyToBeFilled;
        /// <summary>
        /// Being an array it counts as an ICollection in SafeDisposeObject; each nullable element
        /// is boxed on enumeration, so empty entries box to null and are skipped, while set entries
        /// are disposed only if KoReward implements IDisposable.
        /// </summary>
        KoReward?[] mRewards;
        float mNoDogSpawnTimer;
        double mGlobalGoldMult;
        double mGlobalDamageMult;
        float mTimeBetweenSaves;
        double mGraphDPSTotal;
        double mGraphGoldTotal;
        int mDPSGrapherSampleSize;
        DebugGrapher mDPSGrapher;
        int mGoldGrapherSampleSize;
        DebugGrapher mGoldGrapher;
        float mGraphSamplesTimer;
        bool mInternetTimeHasExisted;
        bool mAllowOfflinePlay;
        float mInternetDownRetryTimer;
        float mSecondsSinceStarted;
        bool HACK_FALL_BACK_TO_LOCAL_TIME;
        bool hasSentWaveCompletedEvent;
        bool mSupportCatsCanHeal;

        /// <summary>
        /// The -1 values with the update flag set to true mark the grind figures as not yet
        /// computed.
        /// </summary>
        PurchaseScaleMode mCurrentScaleMode = PurchaseScaleMode.x1;
        bool mGrindValuesNeedToBeUpdated = true;
        double mGrindDogHP = -1d;
        double mGrindCoinsPerEnemy = -1d;
        float mAdditionalDelayToTriggerWelcomeBack = 150f;
        FriendlyNum mDPSText = new FriendlyNum(false);
        FriendlyNum mGoldText = new FriendlyNum(true);
        double mPreviousGold = -1d;
        /// <summary>
        /// Dispose runs this queue through SafeDisposeObject, so any queued saves that implement
        /// IDisposable are disposed with it.
        /// </summary>
        Queue<TickerSave> mCachedDeadCats = new Queue<TickerSave>();

        /// <summary>
        /// Removing the listener first keeps events from reaching this object while its fields are
        /// being torn down and nulled.
        /// </summary>
        public void Dispose()
        {
            KoEvents.RemoveListener(this);

            SafeDisposeObject(ref mTickers);
            SafeDisposeObject(ref mUIPopulator);
            SafeDisposeObject(ref mGlobalUI);
            SafeDisposeObject(ref mSaveData);
            SafeDisposeObject(ref mTickerInits);
            SafeDisposeObject(ref mCatSlotInits);
            SafeDisposeObject(ref mCatSlotUpdaters);
            SafeDisposeObject(ref m1v1Cat);
            SafeDisposeObject(ref m1v1CatSave);
            SafeDisposeObject(ref mCatSlotReadyToBeFilled);
            SafeDisposeObject(ref mRewards);
            SafeDisposeObject(ref mDPSGrapher);
            SafeDisposeObject(ref mDPSText);
            SafeDisposeObject(ref mGoldGrapher);
            SafeDisposeObject(ref mGoldText);
            SafeDisposeObject(ref mCachedDeadCats);

            // The enemy group itself stays in PlayerInfo and is not disposed here; only its UI
            // entries are detached from their containers, then the list is disposed and the
            // group's ui field is set to null through the ref.
            if (CurrentEnemyGroup != null)
            {
                for (int i = 0; i < CurrentEnemyGroup.ui.Count; ++i)
                {
                    CurrentEnemyGroup.ui[i].RemoveFromContainer();
                }

                SafeDisposeObject(ref CurrentEnemyGroup.ui);
            }

            // Nulled without disposing, so whatever owns the static variables keeps them alive.
            mStaticVars = null;
        }

        /// <summary>
        /// Handles null input: both casts fail and the variable is simply set to null. Only one
        /// level deep: elements that are collections but not IDisposable are not walked into.
        /// Example: for a List&lt;Ticker&gt;, each Ticker is disposed, then the list is disposed
        /// only if it implements IDisposable, then the caller's field becomes null.
        /// </summary>
        protected void SafeDisposeObject<T>(ref T obj) where T : class
        {
            ICollection collection = obj as ICollection;
            if (collection != null)
            {
                IEnumerator enumerator = collection.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    IDisposable disp = enumerator.Current as IDisposable;
                    if(disp != null)
                        disp.Dispose();
                }
            }

            // Runs after the element loop, so a container that implements IDisposable is disposed
            // only once its contents have been.
            IDisposable subObj = obj as IDisposable;
            if (subObj != null)
                subObj.Dispose();

            // Because obj is passed by ref, this clears the caller's field itself, not just a
            // local copy.
            obj = null;
        }
    }
}

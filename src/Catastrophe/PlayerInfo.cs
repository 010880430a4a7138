/*
 * Keeps the player's whole progress in one singleton: currency totals, quests by id, location and
 * wave state, the cats placed in slots, shop, summon and PIR bookkeeping, prestige items and
 * session flags. Save flattens these into a SaveData snapshot and stores the slot cats separately
 * as text pairs. Load rebuilds both, replaces any missing collection with an empty one and sets
 * IsLoaded last. Wallet changes and damage dealt raise events through KoEvents. Quest instances,
 * shop contexts, cat abilities and boost rows are created or loaded on first request and then
 * kept.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.UI;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The player's state: wallet, slots and the cats in them, quests, location and waves, shop and summon bookkeeping,
    /// prestige, powerups, session times and flags. Saved and loaded by the serialization manager.
    /// </summary>
    [AutoImport(typeof(KoSerializationManager))]
    public class PlayerInfo : KoSingletonManager<PlayerInfo>, ISavableSystem, IEnumWallet, IEventListener
    {
        /// <summary>
        /// Event raised on every wallet change. AddCurrency sends the type and the change;
        /// SetCurrency sends the type and the new total.
        /// </summary>
        public const string EARNED_CURRENCY = "earnedCurrency";
        public const string EARNED_FREE_GACHA = "EARNED_FREE_GACHA";
        const string UUID_KEY = "playerUUID";
        const string SAVE_KEY = "playerInfo";
        /// <summary>
        /// Key under which the slot cats are stored apart from the main snapshot, as a list of text
        /// pairs.
        /// </summary>
        const string TICKER_SAVES_KEY = "playerInfoTickerSaves";

        /// <summary>
        /// Display toggles saved with the player. Both start on, and a load without settings gets a
        /// fresh instance.
        /// </summary>
        public class GameSettings
        {
            public bool animToggle = true;
            public bool critToggle = true;
        }

        // What a save holds of the player; the fields below are copied in and out of it.
        class SaveData
        {
            public Dictionary<CurrencyType, double> wallet;
            public string currentQuestID;
            public string lastQuestID;
            /// <summary>
            /// Kept as a list here. FromSaveData keys it back by questID, so of two entries with
            /// one id the later wins.
            /// </summary>
            public List<QuestInstance> questInstances;
            public int location;
            public Dictionary<string, int> highestLocationReachedByEventID;
            public List<string> claimedLocationRewards;
            public bool debugAllQuestsUnlocked;
            public int waveNumber;
            public int bossFightAttemptsAtThisLevel;
            public int requireUserAdvanceAtLevel;
            public double averageDPS;
            public bool globalAutoCritClicker;
            public double offlineEnemiesKilled;
            public List<CatSlotID> freeSlots;
            public Dictionary<CatSlotID, int> catSlotLevels;
            public List<ActorID> favoriteCats;
            public List<ActorID> seenCats;
            public int? lastViewedCatSortingIndex;
            public Dictionary<string, ShopItemContext> shopItemContexts;
            public List<string> seenShopID;
            public Dictionary<string, DateTime> storeItemLastSeenTime;
            public List<string> gachaboxes;
            public DateTime seenStarSummonBanner;
            public List<PrestigeItem> prestigeItems;
            public DateTime lastTimePrestiged;
            /// <summary>
            /// The set of activated powerups, copied into a list for the save and back into a set
            /// on load.
            /// </summary>
            public List<uint> activatedPowerups;
            public List<AbilityInstance> adAbilities;
            /// <summary>
            /// Today's PIR award counts are stored with the day they belong to. A load on a later
            /// day then starts from zero at the first read.
            /// </summary>
            public Dictionary<string, int> timesPIRAwarded;
            public DateTime timesPIRAwardedDay;
            public DateTime firstTimePlayed;
            public DateTime lastTimePlayed;
            public float totalMinutesPlayed;
            public float roundMinutesPlayed;
            public DateTime lastDailyRewardClaimed;
            public bool watchedIntro;
            public GameSettings settings;
            public int remindersShown;
            public bool showReminder;
            public bool showMediaNotifier;
            public bool hasSeenFacebookReminder;
            public bool hasSeenInternetTime;
            public bool hasSentLoyaltyEvent;
            public Dictionary<PopupStats.RosterStats, double> bestRosterStats;
        }

        /// <summary>
        /// One slot cat in the save: the cat as its own SaveToString text and the slot record as
        /// JSON. Load needs both for the entry to come back.
        /// </summary>
        class TickerSaveEntry
        {
            public string catInstance;
            public string tickerSave;
        }

        /// <summary>
        /// Loop references are skipped, which matters because Load links each cat back to its
        /// ticker save. Any other serialisation error is marked handled, so the failing member is
        /// left out instead of throwing.
        /// </summary>
        static readonly JsonSerializerSettings sTickerJsonSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Error = (sender, args) => { args.ErrorContext.Handled = true; }
        };

        /// <summary>
        /// Currency totals by type; a type with no entry counts as zero.
        /// </summary>
        Dictionary<CurrencyType, double> mWallet = new Dictionary<CurrencyType, double>();
        Dictionary<string, QuestInstance> mQuestInstances = new Dictionary<string, QuestInstance>();
        Dictionary<CatSlotID, int> mCatSlotLevels = new Dictionary<CatSlotID, int>();
        Dictionary<string, ShopItemContext> mShopItemContexts = new Dictionary<string, ShopItemContext>();
        /// <summary>
        /// PIR awards counted per reward id, for the date in mTimesPIRAwardedDay only; the counts
        /// are cleared when the local date changes.
        /// </summary>
        Dictionary<string, int> mTimesPIRAwarded = new Dictionary<string, int>();
        DateTime mTimesPIRAwardedDay;
        /// <summary>
        /// Boost rows by id; null until the first GetBoostData call loads the table.
        /// </summary>
        Dictionary<string, BoostData> mBoostData;
        /// <summary>
        /// Names of whatever currently holds the game paused. It is a set, so a source that pauses
        /// twice still needs only one resume.
        /// </summary>
        HashSet<string> mPauseSources = new HashSet<string>();
        /// <summary>
        /// Ability instances by cat guid, kept so that a cat gets the same instance on each request
        /// while its buff is unchanged.
        /// </summary>
        Dictionary<uint, AbilityInstance> mCatAbilities = new Dictionary<uint, AbilityInstance>();
        /// <summary>
        /// Highest value seen for each roster stat; RosterStats raises these, and they are saved
        /// with the player.
        /// </summary>
        Dictionary<PopupStats.RosterStats, double> mBestRosterStats = new Dictionary<PopupStats.RosterStats, double>();

        #region Access

        /// <summary>
        /// Becomes true only at the very end of Load.
        /// </summary>
        public bool IsLoaded { get; protected set; }

        /// <summary>The player's id on this device (the PlayFab custom id), made once and kept in the player prefs.</summary>
        public static string UUID
        {
            get
            {
                // An empty string means there is no id yet. A new id is 32 hex digits without
                // hyphens (Guid format N) and is written to the prefs at once, so it survives even
                // if no later save happens.
                string uuid = PlayerPrefs.GetString(UUID_KEY, string.Empty);
                if (string.IsNullOrEmpty(uuid))
                {
                    uuid = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(UUID_KEY, uuid);
                    PlayerPrefs.Save();
                }
                return uuid;
            }
        }

        /// <summary>Logs the player's state as it would be saved.</summary>
        public static void Dump()
        {
            if (Exists)
            {
                // Serialises the same snapshot that Save writes, without the slot cats.
                Debug.Log("[PlayerInfo] " + JsonConvert.SerializeObject(Get.ToSaveData(), Formatting.Indented));
            }
        }

        /// <summary>
        /// Moves a date by a number of seconds, forward or back, clamped so the result stays
        /// between DateTime.MinValue and MaxValue instead of AddSeconds throwing. Example: a date
        /// one hour before MaxValue asked to move 7200 seconds forward moves only by that last
        /// hour.
        /// </summary>
        public static void AdjustDateTime(ref DateTime dateTime, double seconds)
        {
            double maxForward = (DateTime.MaxValue - dateTime).TotalSeconds;
            double maxBack = -(dateTime - DateTime.MinValue).TotalSeconds;
            dateTime = dateTime.AddSeconds(Math.Max(maxBack, Math.Min(maxForward, seconds)));
        }

        /// <summary>Opens the rate-us popup when forced, or while the player has not rated and has reminders left.</summary>
        public static void ShowRateUsDialogue(bool force)
        {
            if (!Exists || !GlobalUI.Exists)
                return;

            PlayerInfo info = Get;
            // Unless forced, the popup shows only while the player still allows reminders, this
            // session has not turned them off, and fewer than the reminderLimit value have been
            // shown.
            bool allowed = info.showReminder && info.showReminderThisTime && info.remindersShown < StaticVariables.Get.GetInt("reminderLimit");
            if (force || allowed)
            {
                // The count goes up even for a forced popup, so forcing uses up one of the allowed
                // reminders.
                info.remindersShown++;
                IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_rate_reminder");
                GlobalUI.Get.FullscreenUI.Spawn(prototype);
            }
        }

        #endregion

        #region Currencies

        /// <summary>
        /// Each of these reads the wallet and gives 0 for a currency never set.
        /// </summary>
        public double SoftCurrency { get { return GetCurrency(CurrencyType.Soft); } }
        public double HardCurrency { get { return GetCurrency(CurrencyType.Hard); } }
        public double PrestigeCurrency { get { return GetCurrency(CurrencyType.Prestige); } }
        public double EventCurrency { get { return GetCurrency(CurrencyType.Event); } }
        public double EnhanceCurrency { get { return GetCurrency(CurrencyType.Enhance); } }
        public double AdCurrency { get { return GetCurrency(CurrencyType.AdCurrency); } }
        public double TrampleDamageCurrency { get { return GetCurrency(CurrencyType.TrampleDamage); } }

        /// <summary>Damage banked for the current enemy group and not dealt yet.</summary>
        public double DamageCurrency { get; set; }

        public double GetCurrency(CurrencyType type)
        {
            double amount;
            return mWallet.TryGetValue(type, out amount) ? amount : 0.0;
        }

        public void SetCurrency(CurrencyType type, double amount)
        {
            // Overwrites the total. Unlike AddCurrency, it accepts NaN and the Null type and
            // raises no earned stats.
            mWallet[type] = amount;
            KoEvents.DispatchEvent(EARNED_CURRENCY, type, amount);
        }

        public void AddCurrency(CurrencyType type, double amount)
        {
            // A NaN would stay in the total forever, since NaN plus anything is NaN, and Null is
            // no real currency. Both are dropped without raising an event.
            if (double.IsNaN(amount) || type == CurrencyType.Null)
                return;

            // A first change to a currency starts from zero. Example: Soft at 100 with an amount
            // of -30 leaves 70.
            mWallet[type] = GetCurrency(type) + amount;

            // Only income counts toward the earned stats, and only for Soft and Prestige; spending
            // still raises the wallet event below.
            if (amount > 0)
            {
                switch (type)
                {
                    case CurrencyType.Soft:
                        KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, "SC_EARNED", amount);
                        break;
                    case CurrencyType.Prestige:
                        KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, "PC_EARNED", amount);
                        break;
                }
            }
            KoEvents.DispatchEvent(EARNED_CURRENCY, type, amount);
        }

        /// <summary>Takes an amount away from the wallet. Callers pass the spend as a negative delta or as a positive cost: either way it is spent.</summary>
        public void SubtractCurrency(CurrencyType type, double amount, string analyticItemID = null)
        {
            // Example: a cost of 50 and a delta of -50 both remove 50.
            double spent = Math.Abs(amount);
            AddCurrency(type, -spent);
            if (!string.IsNullOrEmpty(analyticItemID))
            {
                KoLogger.Log(string.Format("[PlayerInfo] Spent {0} {1} on {2}", spent, type, analyticItemID));
            }
        }

        public bool CanAfford(CurrencyType type, double cost)
        {
            // An exact match is affordable: 50 against a cost of 50 passes.
            return GetCurrency(type) >= cost;
        }

        /// <summary>The wallet as the purchase manager reads and spends it.</summary>
        public IEnumWallet SecureWallet
        {
            // Returns the same object, so purchases read and spend through GetAmount and Subtract
            // below.
            get { return this; }
        }

        public double GetAmount(string currency)
        {
            CurrencyType type;
            // The currency name must parse as a CurrencyType; otherwise the amount is 0.
            return Enum.TryParse(currency, out type) ? GetCurrency(type) : 0.0;
        }

        public bool Subtract(string currency, double amount)
        {
            CurrencyType type;
            // Fails without spending when the name is not a currency or the wallet holds too
            // little.
            if (!Enum.TryParse(currency, out type) || !CanAfford(type, amount))
                return false;

            SubtractCurrency(type, amount);
            return true;
        }

        #endregion

        #region Quests and locations

        public QuestInstance currentQuestInstance;
        public QuestInstance lastQuestInstance;
        /// <summary>
        /// Starts at 1, and FromSaveData keeps it at 1 or above.
        /// </summary>
        public int location = 1;
        public Dictionary<string, int> highestLocationReachedByEventID = new Dictionary<string, int>();
        /// <summary>The location rewards claimed outside a quest (a quest keeps its own in its QuestInstance).</summary>
        public List<string> claimedLocationRewards = new List<string>();
        public bool debugAllQuestsUnlocked;

        /// <summary>
        /// Returns the one stored instance for a quest, creating and keeping it on first request so
        /// it is saved from then on. Null data gives null.
        /// </summary>
        public QuestInstance GetQuestInstance(QuestData data)
        {
            if (data == null)
                return null;

            QuestInstance instance;
            if (!mQuestInstances.TryGetValue(data.id, out instance))
            {
                instance = new QuestInstance(data);
                mQuestInstances[data.id] = instance;
            }
            return instance;
        }

        #endregion

        #region Waves and combat

        public EnemyGroup currentEnemyGroup;
        public EnemyGroup lastEnemyGroup;
        public int waveNumber;
        public WaveInstance lastCompletedWave;
        /// <summary>The waves of this location and the next, first the current one.</summary>
        public LinkedList<WaveInstance> waveCache = new LinkedList<WaveInstance>();
        public int bossFightAttemptsAtThisLevel;
        public int requireUserAdvanceAtLevel;
        /// <summary>
        /// DealDamage adds every point it deals to this total.
        /// </summary>
        public double damageDealtThisFrame;
        public double offlineEnemiesKilled;
        public DuelTimeline duelTimeline;

        public double AverageDPS { get; set; }
        public bool GlobalAutoCritClicker { get; set; }

        /// <summary>
        /// When the cache is empty, it is refilled from the location manager, if one exists, with
        /// the wave at offset 0. Without a manager it stays empty and this returns null.
        /// </summary>
        public WaveInstance CurrentWave
        {
            get
            {
                if (waveCache.Count == 0 && LocationManager.Exists)
                {
                    waveCache.AddFirst(LocationManager.Get.GetLocationsWaveData(0));
                }
                return waveCache.Count > 0 ? waveCache.First.Value : null;
            }
        }

        /// <summary>
        /// Deals damage to the current enemy group: to the given targets, or else to the enemies the preference picks.
        /// Each target takes the amount (or its share when split), scaled by the attacker's faction scaler.
        /// </summary>
        /// <returns>The enemies that took damage.</returns>
        public HashSet<EnemyInstance> DealDamage(double amount, PreferredTarget target, bool splitDamage, Dictionary<EnemyFaction, double> factionScaler, ICollection<EnemyInstance> targets)
        {
            HashSet<EnemyInstance> damaged = new HashSet<EnemyInstance>();
            // Nothing happens when there is no enemy group or the amount is zero, negative or NaN;
            // the returned set is then empty.
            if (currentEnemyGroup == null || amount <= 0 || double.IsNaN(amount))
                return damaged;

            // Explicit targets take precedence over the preference whenever any are given. They
            // are copied, so the removal below leaves the caller's collection unchanged.
            List<EnemyInstance> enemies = (targets != null && targets.Count > 0) ? new List<EnemyInstance>(targets) : currentEnemyGroup.GetEnemiesForTarget(target);
            enemies.RemoveAll(enemy => enemy == null || !enemy.IsAlive);
            if (enemies.Count == 0)
                return damaged;

            // Splitting divides by the living targets only. Example: 90 split over three living
            // enemies is 30 each, and a faction scaler of 2 for one of them raises its share to
            // 60.
            double share = splitDamage ? amount / enemies.Count : amount;
            for (int i = 0; i < enemies.Count; i++)
            {
                EnemyInstance enemy = enemies[i];
                double scaled = share;
                if (factionScaler != null)
                {
                    // Every faction the enemy belongs to multiplies in, so the scalers stack.
                    foreach (KeyValuePair<EnemyFaction, double> pair in factionScaler)
                    {
                        if (enemy.IsInFaction(pair.Key))
                            scaled *= pair.Value;
                    }
                }

                // Damage is capped at the health left, so overkill is not added to the enemy, the
                // frame total or the stat. Example: 60 against an enemy with 40 left deals 40.
                double dealt = Math.Min(scaled, enemy.HealthRemaining);
                enemy.damageReceived += dealt;
                damageDealtThisFrame += dealt;
                damaged.Add(enemy);
                KoEvents.DispatchEvent(KoStatManager.INCREMENT_STAT, "DAMAGE_DEALT", dealt);
            }
            return damaged;
        }

        #endregion

        #region Cats and slots

        /// <summary>
        /// Slot cats, which SetTickerSave keeps sorted by slot with at most one save per slot.
        /// </summary>
        public List<TickerSave> tickerSaves = new List<TickerSave>();
        public List<CatSlotID> freeSlots = new List<CatSlotID>();
        public List<ActorID> favoriteCats = new List<ActorID>();
        public List<ActorID> seenCats = new List<ActorID>();
        public int? lastViewedCatSortingIndex;

        public int GetTickerCount { get { return tickerSaves.Count; } }

        /// <summary>
        /// Returns the first save in that slot, or null for an empty slot.
        /// </summary>
        public TickerSave FindTickerSave(CatSlotID catSlot)
        {
            for (int i = 0; i < tickerSaves.Count; i++)
            {
                if (tickerSaves[i].catSlot == catSlot)
                    return tickerSaves[i];
            }
            return null;
        }

        /// <summary>
        /// Counts how many slots hold a cat of this kind.
        /// </summary>
        public int FindTickerSaveIDAmount(ActorID actorID)
        {
            int amount = 0;
            for (int i = 0; i < tickerSaves.Count; i++)
            {
                if (tickerSaves[i].CatID == actorID)
                    amount++;
            }
            return amount;
        }

        /// <summary>Puts a cat's save in a slot, replacing what was there; null empties the slot.</summary>
        public void SetTickerSave(CatSlotID catSlot, TickerSave tickerSave)
        {
            // Clears the slot first, so a slot never holds two saves.
            tickerSaves.RemoveAll(save => save.catSlot == catSlot);
            if (tickerSave != null)
            {
                tickerSave.catSlot = catSlot;
                // Inserts before the first higher slot to keep the order. Example: with slots 1
                // and 3 filled, a save for slot 2 goes between them; when no higher slot exists,
                // it goes last.
                int index = tickerSaves.FindIndex(save => save.catSlot > catSlot);
                tickerSaves.Insert(index < 0 ? tickerSaves.Count : index, tickerSave);
            }
        }

        /// <summary>
        /// Slot level; 0 for a slot never levelled.
        /// </summary>
        public int GetCatSlotLevel(CatSlotID catSlot)
        {
            int level;
            return mCatSlotLevels.TryGetValue(catSlot, out level) ? level : 0;
        }

        public void SetCatSlotLevel(CatSlotID catSlot, int level)
        {
            mCatSlotLevels[catSlot] = level;
        }

        /// <summary>A slot runs by itself once it is owned and holds a cat.</summary>
        public bool IsManaged(CatSlotID catSlot)
        {
            return GetCatSlotLevel(catSlot) > 0 && FindTickerSave(catSlot) != null;
        }

        /// <summary>Counts the cats of one kind, in the slots and/or in the inventory, of one star count (0: any).</summary>
        public int GetCatCount(ActorID actorID, bool includeCombat = true, bool includeInventory = true, int stars = 0)
        {
            int count = 0;
            foreach (CatInstance cat in OwnedCats(includeCombat, includeInventory))
            {
                // A stars value of 0 or below matches any star count.
                if (cat.data.actorID == actorID && (stars <= 0 || cat.NumberOfBoostedStars == stars))
                    count++;
            }
            return count;
        }

        /// <summary>The cat units of one kind (a cat of N stars is worth 2^(N-1) units).</summary>
        public int GetTotalCatUnits(ActorID actorID, bool includeCombat, bool includeInventory)
        {
            int units = 0;
            foreach (CatInstance cat in OwnedCats(includeCombat, includeInventory))
            {
                if (cat.data.actorID == actorID)
                    units += cat.CatUnits;
            }
            return units;
        }

        /// <summary>
        /// Yields the slot cats first, then the inventory cats, skipping entries without data. As
        /// an iterator it reads the lists as they are at enumeration time, not at call time.
        /// </summary>
        IEnumerable<CatInstance> OwnedCats(bool includeCombat, bool includeInventory)
        {
            if (includeCombat)
            {
                for (int i = 0; i < tickerSaves.Count; i++)
                {
                    if (tickerSaves[i].catInstance != null && tickerSaves[i].catInstance.data != null)
                        yield return tickerSaves[i].catInstance;
                }
            }
            if (includeInventory && KoSingletonManager<KoInventoryManager>.Exists)
            {
                List<CatInstance> inventory = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
                for (int i = 0; i < inventory.Count; i++)
                {
                    if (inventory[i].data != null)
                        yield return inventory[i];
                }
            }
        }

        /// <summary>The unique cats in the slots (a unique cat may fight only once).</summary>
        public List<ActorID> CalculateUniqueCatsInCombat()
        {
            List<ActorID> unique = new List<ActorID>();
            for (int i = 0; i < tickerSaves.Count; i++)
            {
                CatInstance cat = tickerSaves[i].catInstance;
                // Each kind is listed once, even when several slots hold it.
                if (cat != null && cat.data != null && cat.data.isUnique && !unique.Contains(cat.data.actorID))
                    unique.Add(cat.data.actorID);
            }
            return unique;
        }

        /// <summary>The ability that a cat's active buff runs (one per cat, made when first asked); null for a cat without one.</summary>
        public AbilityInstance GetAbilityInstanceForCat(CatInstance cat)
        {
            // Only an active buff that is an AbilityData gets an instance; any other cat gets
            // null.
            AbilityData ability = cat != null && cat.data != null ? cat.ActiveBuff as AbilityData : null;
            if (ability == null)
                return null;

            AbilityInstance instance;
            // A stored instance is replaced when the cat's buff is now a different ability object,
            // so the returned instance always matches the current buff.
            if (!mCatAbilities.TryGetValue(cat.guid, out instance) || instance.data != ability)
            {
                instance = new AbilityInstance(ability, cat.guid);
                mCatAbilities[cat.guid] = instance;
            }
            return instance;
        }

        /// <summary>The boost row (StaticData/Boosts) that a cat or slot bonus names.</summary>
        public BoostData GetBoostData(string boostID)
        {
            if (mBoostData == null)
            {
                mBoostData = new Dictionary<string, BoostData>();
                // The table is loaded once; of rows that share an id, the last one stays.
                List<BoostData> rows = KoAssetLoader.LoadJSONList<BoostData>("StaticData/Boosts", true, true);
                for (int i = 0; rows != null && i < rows.Count; i++)
                    mBoostData[rows[i].id] = rows[i];
            }

            BoostData data;
            // A null or unknown id gives null.
            return (boostID != null && mBoostData.TryGetValue(boostID, out data)) ? data : null;
        }

        /// <summary>Enhance currency it costs to give a cat of this rarity and star count one more star.</summary>
        public double GetEnhancmentValue(CatRarity rarity, int stars)
        {
            // The curve name is the prefix followed by the rarity's enum name, read at the given
            // star count; the two methods below name their curves the same way.
            return ModifierManager.Get.GetCurveValue("EnhanceCost" + rarity, stars);
        }

        /// <summary>Enhance currency that retiring a cat of this rarity and star count gives.</summary>
        public double GetRetireValue(CatRarity rarity, int stars)
        {
            return ModifierManager.Get.GetCurveValue("RetireValue" + rarity, stars);
        }

        /// <summary>Soft currency per point of damage that a level up of a cat of this rarity costs.</summary>
        public double GetDamageCostPerPoint(CatRarity rarity, int level)
        {
            return ModifierManager.Get.GetCurveValue("DamageCostPerPoint" + rarity, level);
        }

        /// <summary>The roster's numbers now, or the best ever seen.</summary>
        public Dictionary<PopupStats.RosterStats, double> RosterStats(PopupStats.Rosters roster)
        {
            Dictionary<PopupStats.RosterStats, double> current = new Dictionary<PopupStats.RosterStats, double>();
            // Only living slot cats count, each at its base DPS for its star count, before any
            // buffs.
            double unbuffedDPS = 0;
            for (int i = 0; i < tickerSaves.Count; i++)
            {
                CatInstance cat = tickerSaves[i].catInstance;
                if (cat != null && cat.data != null && cat.IsAlive)
                    unbuffedDPS += cat.data.InitialNormalDPS(cat.NumberOfBoostedStars);
            }
            current[PopupStats.RosterStats.UnbuffedDPS] = unbuffedDPS;
            // Buffed DPS is the tracked average; both healing stats are set to 0.
            current[PopupStats.RosterStats.BuffedDPS] = AverageDPS;
            current[PopupStats.RosterStats.UnbuffedHealing] = 0;
            current[PopupStats.RosterStats.BuffedHealing] = 0;
            double secondsPerKill = StaticVariables.Get.GetFloat("OfflineSecondsToKillEnemy");
            double goldPerEnemy = currentEnemyGroup != null ? currentEnemyGroup.Gold : 0;
            // Kills per hour times gold per enemy times the offline scaler; a kill time of zero or
            // less gives 0. Example: 10 seconds per kill, 5 gold and a scaler of 0.5 give 360 × 5
            // × 0.5 = 900.
            current[PopupStats.RosterStats.OfflineGoldPerHour] = secondsPerKill > 0 ? 3600.0 / secondsPerKill * goldPerEnemy * StaticVariables.Get.GetFloat("OfflineGoldScaler") : 0;

            // Every call raises the best values, whichever roster is asked for; a stat with no
            // best yet takes the current value.
            foreach (KeyValuePair<PopupStats.RosterStats, double> pair in current)
            {
                double best;
                if (!mBestRosterStats.TryGetValue(pair.Key, out best) || pair.Value > best)
                    mBestRosterStats[pair.Key] = pair.Value;
            }

            // The best values come back as a copy, so callers cannot change the stored record.
            return roster == PopupStats.Rosters.Best ? new Dictionary<PopupStats.RosterStats, double>(mBestRosterStats) : current;
        }

        /// <summary>Debug: forgets what refers to cats (slots, favourites, seen cats, enemies) so the cat tables can change.</summary>
        public void DebugClearDataThatDependsOnCats()
        {
            // Slot levels, the wallet and the cat inventory are kept.
            tickerSaves.Clear();
            favoriteCats.Clear();
            seenCats.Clear();
            freeSlots.Clear();
            currentEnemyGroup = null;
            lastEnemyGroup = null;
            // CurrentWave refills the emptied cache on its next read.
            waveCache.Clear();
        }

        #endregion

        #region Shop and gacha

        public List<string> seenShopID = new List<string>();
        public Dictionary<string, DateTime> storeItemLastSeenTime = new Dictionary<string, DateTime>();
        /// <summary>Free summons earned: one shop item id per box that can be opened for free.</summary>
        public List<string> gachaboxes = new List<string>();
        public DateTime seenStarSummonBanner;

        /// <summary>
        /// One context per shop item id, created empty on first request and saved from then on.
        /// </summary>
        public ShopItemContext GetShopItemContext(ShopItemData data)
        {
            ShopItemContext context;
            if (!mShopItemContexts.TryGetValue(data.id, out context))
            {
                context = new ShopItemContext();
                mShopItemContexts[data.id] = context;
            }
            return context;
        }

        /// <summary>Free summons available for one shop item, or for all of them.</summary>
        public int TotalFreeGachasAvailable(string shopItemID = null)
        {
            // With no id, every earned box counts; with an id, only the entries equal to it count,
            // each duplicate once.
            if (shopItemID == null)
                return gachaboxes.Count;

            int count = 0;
            for (int i = 0; i < gachaboxes.Count; i++)
            {
                if (gachaboxes[i] == shopItemID)
                    count++;
            }
            return count;
        }

        #endregion

        #region Prestige and powerups

        public List<PrestigeItem> prestigeItems = new List<PrestigeItem>();
        public DateTime lastTimePrestiged;
        public HashSet<uint> activatedPowerups = new HashSet<uint>();
        public List<AbilityInstance> adAbilities = new List<AbilityInstance>();
        public List<PIRAbilityInstance> nonrenewingAbilities = new List<PIRAbilityInstance>();

        /// <summary>How many prestige items were broken down (the next one costs more).</summary>
        public int PrestigeItemsBrokenDown
        {
            // Read from the lifetime stat and truncated to an int.
            get { return (int)KoStatManager.Get.GetStat(KoStatManager.SESSION_LIFETIME, "PRESTIGE_ITEMS_BROKEN_DOWN"); }
        }

        /// <summary>Times a blimp reward was given today.</summary>
        public int GetTimesPIRAwarded(string pirID)
        {
            // Clears earlier days' counts before reading, so the value always belongs to the
            // current local date.
            ResetPIRCountsOnNewDay();
            int times;
            return mTimesPIRAwarded.TryGetValue(pirID, out times) ? times : 0;
        }

        public void IncrementTimesPIRAwarded(string pirID, int amount)
        {
            ResetPIRCountsOnNewDay();
            // Adds to today's count; a negative amount lowers it.
            mTimesPIRAwarded[pirID] = GetTimesPIRAwarded(pirID) + amount;
        }

        void ResetPIRCountsOnNewDay()
        {
            // Uses the local calendar date, so counts reset at local midnight rather than 24 hours
            // after the first award.
            DateTime today = DateTime.Now.Date;
            if (mTimesPIRAwardedDay != today)
            {
                mTimesPIRAwarded.Clear();
                mTimesPIRAwardedDay = today;
            }
        }

        #endregion

        #region Session and flags

        public DateTime firstTimePlayed;
        public DateTime lastTimePlayed;
        public float totalMinutesPlayed;
        public float roundMinutesPlayed;
        public DateTime lastDailyRewardClaimed;
        public bool WatchedIntro;
        public GameSettings settings = new GameSettings();
        public int remindersShown;
        public bool showReminder = true;
        public bool showReminderThisTime = true;
        public bool showMediaNotifier = true;
        public bool hasSeenFacebookReminder;
        public bool hasSeenInternetTime;
        public bool hasSentLoyaltyEvent;

        /// <summary>
        /// The game counts as paused while any source is registered.
        /// </summary>
        public bool IsGamePaused { get { return mPauseSources.Count > 0; } }

        /// <summary>Pauses or resumes the game for one source; the game stays paused while any source holds it.</summary>
        public void SetPause(bool paused, string source)
        {
            // A null source is stored as the empty string, so a pause and a resume both passed
            // null still pair up.
            source = source ?? string.Empty;
            if (paused)
                mPauseSources.Add(source);
            else
                mPauseSources.Remove(source);
        }

        /// <summary>Keeps the first and last times the game was played.</summary>
        public void UpdateTimerExtents(DateTime now)
        {
            // The first time is set when it is unset or when an earlier date arrives; the last
            // time only moves forward.
            if (firstTimePlayed == default(DateTime) || firstTimePlayed > now)
                firstTimePlayed = now;
            if (now > lastTimePlayed)
                lastTimePlayed = now;
        }

        #endregion

        #region Save and load

        public void Save(KoSavingContext context)
        {
            // The main snapshot goes under one key. The lines below add plain values and the slot
            // cats under their own keys.
            context.SaveObject(SAVE_KEY, ToSaveData());

            // what the cloud conflict shows of a save, under the keys it reads (PopupCloudConflict, MainGameBehaviour)
            context.SaveDouble("soft currency", SoftCurrency);
            context.SaveDouble("hard currency", HardCurrency);
            context.SaveDouble("prestige currency", PrestigeCurrency);
            context.SaveInt("location", location);
            context.SaveDateTime("lastTimePlayed", lastTimePlayed);

            // Each slot cat is written as two texts, the cat's own SaveToString form and the slot
            // record as JSON, which Load pairs again.
            List<TickerSaveEntry> entries = new List<TickerSaveEntry>();
            for (int i = 0; i < tickerSaves.Count; i++)
            {
                TickerSave save = tickerSaves[i];
                entries.Add(new TickerSaveEntry
                {
                    catInstance = save.catInstance != null ? save.catInstance.SaveToString() : null,
                    tickerSave = JsonConvert.SerializeObject(save, sTickerJsonSettings)
                });
            }
            context.SaveObject(TICKER_SAVES_KEY, entries);
        }

        public void Load(KoLoadingContext context)
        {
            // With no snapshot the fields keep their current values; the slot cats are still
            // reloaded below.
            SaveData data = context.LoadObject<SaveData>(SAVE_KEY, null);
            if (data != null)
                FromSaveData(data);

            // The slot list is rebuilt from scratch. An entry is dropped when its record fails to
            // parse, it has no cat text, or LoadFromString fails.
            tickerSaves.Clear();
            List<TickerSaveEntry> entries = context.LoadObject(TICKER_SAVES_KEY, new List<TickerSaveEntry>());
            for (int i = 0; i < entries.Count; i++)
            {
                TickerSave save = JsonConvert.DeserializeObject<TickerSave>(entries[i].tickerSave, sTickerJsonSettings);
                CatInstance cat = new CatInstance();
                if (save != null && entries[i].catInstance != null && cat.LoadFromString(entries[i].catInstance))
                {
                    // Links both ways, cat to record and record to cat, because the save stored
                    // them apart.
                    save.catInstance = cat;
                    cat.tickerSave = save;
                    // Entries are appended in saved order, and Save wrote them in slot order.
                    tickerSaves.Add(save);
                }
            }

            // When there is no first-play time, whether from an old save or no save at all, the
            // count starts now.
            if (firstTimePlayed == default(DateTime))
                firstTimePlayed = DateTime.Now;

            IsLoaded = true;
        }

        /// <summary>
        /// Most collections go into the snapshot by reference, not as copies; only the quest
        /// instances and powerups are copied into new lists.
        /// </summary>
        SaveData ToSaveData()
        {
            SaveData data = new SaveData();
            data.wallet = mWallet;
            data.currentQuestID = currentQuestInstance != null ? currentQuestInstance.questID : null;
            data.lastQuestID = lastQuestInstance != null ? lastQuestInstance.questID : null;
            data.questInstances = new List<QuestInstance>(mQuestInstances.Values);
            data.location = location;
            data.highestLocationReachedByEventID = highestLocationReachedByEventID;
            data.claimedLocationRewards = claimedLocationRewards;
            data.debugAllQuestsUnlocked = debugAllQuestsUnlocked;
            data.waveNumber = waveNumber;
            data.bossFightAttemptsAtThisLevel = bossFightAttemptsAtThisLevel;
            data.requireUserAdvanceAtLevel = requireUserAdvanceAtLevel;
            data.averageDPS = AverageDPS;
            data.globalAutoCritClicker = GlobalAutoCritClicker;
            data.offlineEnemiesKilled = offlineEnemiesKilled;
            data.freeSlots = freeSlots;
            data.catSlotLevels = mCatSlotLevels;
            data.favoriteCats = favoriteCats;
            data.seenCats = seenCats;
            data.lastViewedCatSortingIndex = lastViewedCatSortingIndex;
            data.shopItemContexts = mShopItemContexts;
            data.seenShopID = seenShopID;
            data.storeItemLastSeenTime = storeItemLastSeenTime;
            data.gachaboxes = gachaboxes;
            data.seenStarSummonBanner = seenStarSummonBanner;
            data.prestigeItems = prestigeItems;
            data.lastTimePrestiged = lastTimePrestiged;
            data.activatedPowerups = new List<uint>(activatedPowerups);
            data.adAbilities = adAbilities;
            data.timesPIRAwarded = mTimesPIRAwarded;
            data.timesPIRAwardedDay = mTimesPIRAwardedDay;
            data.firstTimePlayed = firstTimePlayed;
            data.lastTimePlayed = lastTimePlayed;
            data.totalMinutesPlayed = totalMinutesPlayed;
            data.roundMinutesPlayed = roundMinutesPlayed;
            data.lastDailyRewardClaimed = lastDailyRewardClaimed;
            data.watchedIntro = WatchedIntro;
            data.settings = settings;
            data.remindersShown = remindersShown;
            data.showReminder = showReminder;
            data.showMediaNotifier = showMediaNotifier;
            data.hasSeenFacebookReminder = hasSeenFacebookReminder;
            data.hasSeenInternetTime = hasSeenInternetTime;
            data.hasSentLoyaltyEvent = hasSentLoyaltyEvent;
            data.bestRosterStats = mBestRosterStats;
            return data;
        }

        void FromSaveData(SaveData data)
        {
            // Every missing collection becomes an empty one, so later code needs no null checks.
            mWallet = data.wallet ?? new Dictionary<CurrencyType, double>();
            mQuestInstances = new Dictionary<string, QuestInstance>();
            if (data.questInstances != null)
            {
                for (int i = 0; i < data.questInstances.Count; i++)
                    mQuestInstances[data.questInstances[i].questID] = data.questInstances[i];
            }
            // The current and last quests are looked up by id among the loaded instances; an
            // unknown id gives null.
            currentQuestInstance = FindQuestInstance(data.currentQuestID);
            lastQuestInstance = FindQuestInstance(data.lastQuestID);
            // A missing or zero location becomes 1.
            location = Math.Max(1, data.location);
            highestLocationReachedByEventID = data.highestLocationReachedByEventID ?? new Dictionary<string, int>();
            claimedLocationRewards = data.claimedLocationRewards ?? new List<string>();
            debugAllQuestsUnlocked = data.debugAllQuestsUnlocked;
            waveNumber = data.waveNumber;
            bossFightAttemptsAtThisLevel = data.bossFightAttemptsAtThisLevel;
            requireUserAdvanceAtLevel = data.requireUserAdvanceAtLevel;
            AverageDPS = data.averageDPS;
            GlobalAutoCritClicker = data.globalAutoCritClicker;
            offlineEnemiesKilled = data.offlineEnemiesKilled;
            freeSlots = data.freeSlots ?? new List<CatSlotID>();
            mCatSlotLevels = data.catSlotLevels ?? new Dictionary<CatSlotID, int>();
            favoriteCats = data.favoriteCats ?? new List<ActorID>();
            seenCats = data.seenCats ?? new List<ActorID>();
            lastViewedCatSortingIndex = data.lastViewedCatSortingIndex;
            mShopItemContexts = data.shopItemContexts ?? new Dictionary<string, ShopItemContext>();
            seenShopID = data.seenShopID ?? new List<string>();
            storeItemLastSeenTime = data.storeItemLastSeenTime ?? new Dictionary<string, DateTime>();
            gachaboxes = data.gachaboxes ?? new List<string>();
            seenStarSummonBanner = data.seenStarSummonBanner;
            prestigeItems = data.prestigeItems ?? new List<PrestigeItem>();
            lastTimePrestiged = data.lastTimePrestiged;
            activatedPowerups = data.activatedPowerups != null ? new HashSet<uint>(data.activatedPowerups) : new HashSet<uint>();
            adAbilities = data.adAbilities ?? new List<AbilityInstance>();
            mTimesPIRAwarded = data.timesPIRAwarded ?? new Dictionary<string, int>();
            mTimesPIRAwardedDay = data.timesPIRAwardedDay;
            firstTimePlayed = data.firstTimePlayed;
            lastTimePlayed = data.lastTimePlayed;
            totalMinutesPlayed = data.totalMinutesPlayed;
            roundMinutesPlayed = data.roundMinutesPlayed;
            lastDailyRewardClaimed = data.lastDailyRewardClaimed;
            WatchedIntro = data.watchedIntro;
            settings = data.settings ?? new GameSettings();
            remindersShown = data.remindersShown;
            // A save without settings turns both flags on; otherwise the saved values apply.
            showReminder = data.settings == null || data.showReminder;
            // This flag is not saved, so each load allows reminders again for the session.
            showReminderThisTime = true;
            showMediaNotifier = data.settings == null || data.showMediaNotifier;
            hasSeenFacebookReminder = data.hasSeenFacebookReminder;
            hasSeenInternetTime = data.hasSeenInternetTime;
            hasSentLoyaltyEvent = data.hasSentLoyaltyEvent;
            mBestRosterStats = data.bestRosterStats ?? new Dictionary<PopupStats.RosterStats, double>();
        }

        QuestInstance FindQuestInstance(string questID)
        {
            QuestInstance instance;
            // A null or unknown id gives null.
            return (questID != null && mQuestInstances.TryGetValue(questID, out instance)) ? instance : null;
        }

        #endregion
    }
}

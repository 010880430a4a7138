/*
 * Tracks the player's progress through the daily login sets. Set and reward definitions are loaded
 * from JSON on first use, and the active set is the first one whose time window is active or
 * cannot be found. One in-memory instance per set id holds the count of collected rewards, seeded
 * from the counts that Load restored. Save writes the live instances over those restored counts,
 * so sets not touched this session keep their saved values. Load clears the instances, so the next
 * GetActiveLoginSetInstance rebuilds them from the restored counts.
 */
using System;
using System.Collections.Generic;
using Catastrophe;

namespace Quavarel.Managers
{
    /// <summary>
    /// The daily login rewards: the login set that runs now (StaticData/LoginSets), its rewards (StaticData/LoginRewards),
    /// how many of them the player collected, and whether today's was given.
    /// </summary>
    [AutoImport(typeof(KoSerializationManager))]
    public class DailyLoginManager : KoSingletonManager<DailyLoginManager>, ISavableSystem
    {
        #region Constants
        public const string LOGIN_SETS_RESOURCE_PATH = "StaticData/LoginSets";
        public const string LOGIN_REWARDS_RESOURCE_PATH = "StaticData/LoginRewards";
        /// <summary>
        /// Save key under which the per-set collected counts are stored, as a map from set id to
        /// count.
        /// </summary>
        protected const string COLLECTED_REWARDS = "dailyLoginCollectedRewards";
        #endregion

        #region Fields
        protected List<LoginSetData> loginSets;
        protected Dictionary<string, LoginRewardData> loginRewards;
        /// <summary>
        /// Cache keyed by set id. The same instance object is returned on every call, so a caller's
        /// changes to collectedRewards are what Save writes.
        /// </summary>
        protected Dictionary<string, LoginSetInstance> instances = new Dictionary<string, LoginSetInstance>();
        /// <summary>
        /// Counts restored by Load. They are read only when an instance is first created, and Save
        /// uses them as the base for sets without a live instance.
        /// </summary>
        protected Dictionary<string, int> savedCollectedRewards = new Dictionary<string, int>();
        #endregion

        #region Properties
        /// <summary>Whether today's reward was given (a claim dated later than now counts as today's).</summary>
        public bool IsTodaysRewardClaimed
        {
            // Compares calendar dates only. A claim yesterday at 23:59, checked today at 00:01,
            // counts as not claimed.
            get { return PlayerInfo.Get.lastDailyRewardClaimed.Date >= KoTimeManager.CachedNow.Date; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The login set that runs now, with the player's progress in it. A set that was completed starts over on a new day.
        /// </summary>
        public LoginSetInstance GetActiveLoginSetInstance()
        {
            LoadData();

            LoginSetData active = null;
            // File order decides: the loop stops at the first matching set, so later sets whose
            // windows overlap are never picked.
            for (int i = 0; i < loginSets.Count && active == null; i++)
            {
                KoTimeWindow window = CatPurchaseManager.Get.GetTimeWindow(loginSets[i].windowID);
                // A window id that GetTimeWindow cannot resolve (null) makes the set count as
                // always active.
                if (window == null || window.IsActive(KoTimeManager.CachedNow))
                    active = loginSets[i];
            }
            if (active == null)
                return null;

            LoginSetInstance instance;
            if (!instances.TryGetValue(active.id, out instance))
            {
                int collected;
                // With no saved entry, TryGetValue leaves collected at 0, so a new set starts
                // empty.
                savedCollectedRewards.TryGetValue(active.id, out collected);
                instance = new LoginSetInstance { Data = active, collectedRewards = collected };
                instances[active.id] = instance;
            }

            // A set with 7 rewards and 7 collected resets to 0 once a new day starts with no
            // claim. If today's reward was already claimed, it stays at 7 and shows as finished
            // until the next day.
            if (instance.collectedRewards >= active.rewardIDs.Count && !IsTodaysRewardClaimed)
            {
                instance.collectedRewards = 0;
            }
            return instance;
        }

        public LoginRewardData GetLoginRewardData(string rewardID)
        {
            LoadData();
            LoginRewardData data;
            // A null id or an id with no row gives null rather than throwing.
            return (rewardID != null && loginRewards.TryGetValue(rewardID, out data)) ? data : null;
        }

        protected void LoadData()
        {
            if (loginSets == null)
            {
                // A null result becomes an empty list, so the loop in GetActiveLoginSetInstance
                // can run and simply finds no set.
                loginSets = KoAssetLoader.LoadJSONList<LoginSetData>(LOGIN_SETS_RESOURCE_PATH, true, true) ?? new List<LoginSetData>();
            }
            if (loginRewards == null)
            {
                loginRewards = new Dictionary<string, LoginRewardData>();
                List<LoginRewardData> rows = KoAssetLoader.LoadJSONList<LoginRewardData>(LOGIN_REWARDS_RESOURCE_PATH, true, true);
                for (int i = 0; rows != null && i < rows.Count; i++)
                    loginRewards[rows[i].id] = rows[i];
            }
        }
        #endregion

        #region ISavableSystem
        public void Save(KoSavingContext context)
        {
            // Copies the restored counts so they are not changed, then lets each live instance
            // override its set's entry.
            Dictionary<string, int> collected = new Dictionary<string, int>(savedCollectedRewards);
            foreach (KeyValuePair<string, LoginSetInstance> pair in instances)
                collected[pair.Key] = pair.Value.collectedRewards;
            context.SaveObject(COLLECTED_REWARDS, collected);
        }

        public void Load(KoLoadingContext context)
        {
            savedCollectedRewards = context.LoadObject(COLLECTED_REWARDS, new Dictionary<string, int>());
            // Clearing the cache forces instances to be rebuilt from the newly loaded counts
            // instead of keeping the values from before the load.
            instances.Clear();
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Prestige: starting over from the first location for prestige currency and rewards. What a prestige gives depends on
    /// the highest location reached since the last one; the rewards are the rows of StaticData/PrestigeRewards reached.
    /// A prestige is done when its count (the stat TIMES_PRESTIGED) goes up, after the purchase that pays for it.
    /// </summary>
    public class PrestigeManager : KoSingletonManager<PrestigeManager>, IEventListener
    {
        public const string PRESTIGE_REWARDS_RESOURCE_PATH = "StaticData/PrestigeRewards";
        public const string PRESTIGE_COMPLETED = "PrestigeCompleted";
        public const string TIMES_PRESTIGED = "TIMES_PRESTIGED";
        public const string SESSION_PRESTIGE = "Prestige";

        /// <summary>A row of the rewards table: the reward for reaching a location before prestiging.</summary>
        [Serializable]
        public class PrestigeRewardData
        {
            public int location;
            public KoReward reward;
        }

        protected List<PrestigeRewardData> mRewards;

        protected List<PrestigeRewardData> Rewards
        {
            get
            {
                if (mRewards == null)
                {
                    mRewards = KoAssetLoader.LoadJSONList<PrestigeRewardData>(PRESTIGE_REWARDS_RESOURCE_PATH, true, true) ?? new List<PrestigeRewardData>();
                }
                return mRewards;
            }
        }

        /// <summary>The prestige currency a prestige would give now.</summary>
        public double CurrentPrestigeCurrencyGain
        {
            get { return Math.Floor(ModifierManager.Get.GetCurveValue(CurveConstants.PrestigeCurrency, LocationManager.Get.HighestLocationReachedThisPrestige)); }
        }

        protected override void Start()
        {
            base.Start();
            KoEvents.RegisterEventListener(KoStatManager.INCREMENT_STAT, this, OnStatIncremented);
        }

        protected override void OnDestroy()
        {
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }

        /// <summary>
        /// The rewards a prestige gives now; when the prestige is done, the count of locations reached starts again.
        /// </summary>
        public List<KoReward> GetPrestigeRewardsAndIncrementStats(bool incrementStats)
        {
            int highestLocation = LocationManager.Get.HighestLocationReachedThisPrestige;
            List<KoReward> rewards = new List<KoReward>();
            for (int i = 0; i < Rewards.Count; i++)
            {
                if (Rewards[i].location <= highestLocation)
                    rewards.Add(Rewards[i].reward);
            }

            if (incrementStats)
            {
                KoStatManager.Get.EndSession(SESSION_PRESTIGE);
                KoStatManager.Get.BeginSession(SESSION_PRESTIGE, true);
            }
            return rewards;
        }

        protected void OnStatIncremented(EventParamsInfo epi)
        {
            if (epi.GetParameter(0, (string)null) == TIMES_PRESTIGED)
            {
                CompletePrestige();
            }
        }

        protected void CompletePrestige()
        {
            double gain = CurrentPrestigeCurrencyGain;
            List<KoReward> rewards = GetPrestigeRewardsAndIncrementStats(true);
            for (int i = 0; i < rewards.Count; i++)
            {
                CatRewardManager.Get.Award(rewards[i]);
            }

            PlayerInfo.Get.AddCurrency(CurrencyType.Prestige, gain);
            PlayerInfo.Get.lastTimePrestiged = MainGame.GameNow;
            PlayerInfo.Get.roundMinutesPlayed = 0;

            KoEvents.DispatchEvent(PRESTIGE_COMPLETED, gain, rewards);
            CatSerializationManager.Get.Save();
        }
    }
}

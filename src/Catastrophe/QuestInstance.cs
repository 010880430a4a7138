using System.Collections.Generic;
using Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// The player's record of one quest: how many times it was won and the location rewards already claimed
    /// (ever, and in the current run). Saved with <see cref="PlayerInfo"/>.
    /// </summary>
    public class QuestInstance
    {
        public string questID;
        public int timesCompleted;
        public List<string> claimedLocationRewards = new List<string>();
        public List<string> claimedLocationRewardsThisPlaythrough = new List<string>();

        QuestData mData;

        public QuestInstance()
        {
        }

        public QuestInstance(QuestData data)
        {
            questID = data.id;
            mData = data;
        }

        [JsonIgnore]
        public QuestData Data
        {
            get { return mData ?? (mData = CatQuestManager.Get.GetQuestData(questID)); }
        }

        /// <summary>The rewards of the next win.</summary>
        public List<QuestData.QuestRewardInfo> GetRewards()
        {
            return GetRewards(timesCompleted);
        }

        /// <summary>The rewards of a win, counted from 0: those of every win and those of that round.</summary>
        public List<QuestData.QuestRewardInfo> GetRewards(int completionIndex)
        {
            List<QuestData.QuestRewardInfo> rewards = new List<QuestData.QuestRewardInfo>();
            if (Data == null)
                return rewards;

            for (int i = 0; i < Data.questRewards.Count; i++)
            {
                QuestData.QuestRewardInfo info = Data.questRewards[i];
                if (info.round == 0 || info.round == completionIndex + 1)
                    rewards.Add(info);
            }
            return rewards;
        }

        public static implicit operator bool(QuestInstance instance)
        {
            return !ReferenceEquals(instance, null);
        }
    }
}

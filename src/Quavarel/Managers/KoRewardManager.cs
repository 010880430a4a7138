/*
 * Abstract singleton that awards rewards and records which were given, as saved hashes of reward
 * IDs. Award reads flag bits to decide whether to refuse a repeat, give the content through the
 * subclass's AwardContent, and record the reward.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavarel.Managers
{
    public abstract class KoRewardManager : KoSingletonManager<KoRewardManager>, IAwarder, ISavableSystem
    {
        [System.Flags]
        public enum RewardFlags
        {
            NotAwarded = 1 << 0,
            Invisible = 1 << 1,
            /// <summary>
            /// Mock sets bit 2 together with the Invisible bit, so a Mock reward is also invisible.
            /// </summary>
            Mock = (1 << 1) | (1 << 2),
        }

        /// <summary>
        /// No flags: the content is given, the reward is recorded, and repeats are allowed.
        /// </summary>
        protected const int DEFAULT_FLAGS = 0;

        protected const string COMPLETED_REWARD_HASHES = "completedRewardHashes";
        protected List<uint> completedRewardHashes = new List<uint>();

        protected KoRewardManager() : base() { }

        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject(COMPLETED_REWARD_HASHES, completedRewardHashes);
        }

        public virtual void Load(KoLoadingContext context)
        {
            completedRewardHashes = context.LoadObject(COMPLETED_REWARD_HASHES, new List<uint>());
        }

        public virtual bool HasAwarded(IAwardable reward)
        {
            bool retValue = false;
            // A null reward or empty ID is never reported as awarded.
            if (reward != null && !string.IsNullOrEmpty(reward.ID))
            {
                retValue = completedRewardHashes.Contains(HashedString.StringToUInt(reward.ID));
            }
            return retValue;
        }

        public virtual bool Award(IAwardable reward, int flags = DEFAULT_FLAGS)
        {
            bool retValue = false;

            if (reward != null)
            {
                // A null or empty ID hashes as the empty string, so all such rewards share one
                // recorded hash.
                uint hashedRewardID = HashedString.StringToUInt(string.IsNullOrEmpty(reward.ID) ? string.Empty : reward.ID);
                retValue = true;
                // NotAwarded refuses a reward whose ID is already recorded: flags 1 with a
                // recorded ID returns false and changes nothing.
                if ((flags & (int)RewardFlags.NotAwarded) != 0 && completedRewardHashes.Contains(hashedRewardID))
                {
                    retValue = false;
                }
                // Content is skipped only when both Mock bits are set; Invisible alone still gives
                // it. Flags 6 give no content and no record, yet return true.
                if (retValue && (flags & (int)RewardFlags.Mock) != (int)RewardFlags.Mock)
                {
                    AwardContent(reward, flags);
                }
                // Invisible rewards are not recorded; the Contains check keeps each hash once.
                if (retValue && (flags & (int)RewardFlags.Invisible) == 0 && !completedRewardHashes.Contains(hashedRewardID))
                {
                    completedRewardHashes.Add(hashedRewardID);
                }
            }

            return retValue;
        }

        protected abstract void AwardContent(IAwardable reward, int flags);

        /// <summary>
        /// Keeps the order of first appearance; a mergeable reward is merged into every earlier
        /// entry that accepts it, and added as its own entry only when none does. With KoReward,
        /// gold 3, gem 1, gold 2 gives gold 5, gem 1.
        /// </summary>
        public static List<TAwardable> MergeRewards<TAwardable>(IList<TAwardable> rewards)
            where TAwardable : IAwardable
        {
            List<TAwardable> mergedRewards = new List<TAwardable>();
            for (int i = 0; i < rewards.Count; ++i)
            {
                bool wasMerged = false;
                var mergableReward = rewards[i] as IMergableAwardable;
                if (mergableReward != null)
                {
                    for (int j = 0; j < mergedRewards.Count; ++j)
                    {
                        var mergedReward = mergedRewards[j] as IMergableAwardable;
                        if (mergedReward != null && mergedReward.CanMergeWith(mergableReward))
                        {
                            mergedRewards[j] = (TAwardable)mergedReward.MergeWith(mergableReward);
                            wasMerged = true;
                        }
                    }
                }

                if (!wasMerged)
                {
                    mergedRewards.Add(rewards[i]);
                }
            }

            return mergedRewards;
        }
    }
}

/*
 * Base reward manager that grants IAwardable rewards through a subclass's AwardContent and records
 * each granted reward as a hash of its ID, persisted under COMPLETED_REWARD_HASHES. Award flags
 * decide whether a repeat is refused, whether content is granted and whether the grant is
 * recorded. HasAwarded checks that record.
 */
namespace Quavarel.Managers
{
    using System;
    using System.Collections.Generic;
    
    public abstract class KoRewardManager<DerivedType> : KoSingletonManager<DerivedType>, IAwarder, ISavableSystem where DerivedType : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Mock is 6, so it also sets the Invisible bit, and a mock award is never recorded.
        /// </summary>
        [Flags]
        public enum RewardFlags
        {
            NotAwarded = 1,
            Invisible = 2,
            Mock = 6
        }

        protected const int DEFAULT_FLAGS = 0;
        protected const string COMPLETED_REWARD_HASHES = "completedRewardHashes";

        protected KoRewardManager()
        {
        }

        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject(COMPLETED_REWARD_HASHES, this.completedRewardHashes);
        }

        public virtual void Load(KoLoadingContext context)
        {
            this.completedRewardHashes = context.LoadObject(COMPLETED_REWARD_HASHES, new List<uint>());
        }

        protected List<uint> completedRewardHashes = new List<uint>();

        #region IAwarder Interface
        public virtual bool HasAwarded(IAwardable reward)
        {
            bool result = false;
            // A reward with an empty ID counts as never awarded, even though Award records such
            // rewards under the hash of the empty string.
            if (reward != null && string.IsNullOrEmpty(reward.ID) == false)
            {
                result = (this.completedRewardHashes.Contains(Hash.StringToUInt(reward.ID)));
            }

            return (result);
        }

        public virtual bool Award(IAwardable reward, int flags = DEFAULT_FLAGS)
        {
            bool result = false;

            if (reward != null)
            {
                // Every reward without an ID shares the empty-string hash, 5381.
                uint hash = Hash.StringToUInt((string.IsNullOrEmpty(reward.ID) == false) ? reward.ID : string.Empty);

                result = true;
                // A repeat is refused only when the NotAwarded bit is set; with the default flags
                // of 0, a reward is granted again on each call.
                if ((flags & (int)RewardFlags.NotAwarded) != 0 && this.completedRewardHashes.Contains(hash))
                {
                    result = false;
                }

                // Content is skipped only when both Mock bits are set: flags 6 or 7 skip it, while
                // 4 alone gives 4 & 6 = 4 and is still granted and recorded.
                if (result && (flags & (int)RewardFlags.Mock) != (int)RewardFlags.Mock)
                {
                    this.AwardContent(reward, flags);
                }

                // Only add the reward to the complete list if it is not in there already, and the flag is set to allow adding to the list
                if (result && (flags & (int)RewardFlags.Invisible) == 0 && !this.completedRewardHashes.Contains(hash))
                {
                    this.completedRewardHashes.Add(hash);
                }
            }

            return (result);
        }
        #endregion

        protected abstract void AwardContent(IAwardable reward, int flags);
    }
}

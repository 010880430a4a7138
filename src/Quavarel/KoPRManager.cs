/*
 * Base for a manager of compensations and redeem codes that grants rewards through an IAwarder and
 * records claims as hashes of code text or compensation ids. Subclasses supply the data through
 * Initialize, which BeginLoad and the editor hook call, and supply time windows through
 * GetTimeWindow, where null means no time limit. ClaimRewardCode normalises a code, looks it up by
 * hash, and checks claim state and window before awarding. GiveCompensations walks the filtered
 * GetCompensations sequence, presenting, awarding, marking claimed and saving each entry. Only the
 * two claimed lists are saved and loaded; the code and compensation data are not.
 */
namespace Quavarel
{
    using System.Collections;
    using System.Collections.Generic;
    
    using UnityEngine;
    using Quavarel.Managers;

    public abstract class KoPRManager : KoLoadableManager<KoPRManager>, ILoadable, ISavableSystem
    {
        protected const string CLAIMED_COMPENSATIONS = "claimedCompensations";
        protected const string CLAIMED_REDEEM_CODES = "claimedRedeemCodes";

        protected abstract void Initialize();
        protected abstract KoTimeWindow GetTimeWindow(string windowID);

        protected List<KoCompensationData> compensations = new List<KoCompensationData>();
        /// <summary>
        /// Keyed by Hash.StringToUInt of the formatted code, so every lookup must format the code
        /// the same way.
        /// </summary>
        protected Dictionary<uint, KoRedeemCodeData> redeemCodes = new Dictionary<uint, KoRedeemCodeData>();
        /// <summary>
        /// Hashes of compensation ids already given, persisted under CLAIMED_COMPENSATIONS.
        /// </summary>
        protected List<uint> claimedCompensations = new List<uint>();
        /// <summary>
        /// Hashes of formatted redeem codes that have been used up.
        /// </summary>
        protected List<uint> claimedRedeemCodes = new List<uint>();

        public abstract string UUID { get; }
        public abstract IAwarder Awarder { get; }

        #region Editor Functions
        protected virtual void OnEditorAwake()
        {
            this.Initialize();
        }
        #endregion

        #region ILoadable Interface
        public virtual IEnumerator BeginLoad()
        {
            this.Initialize();

            // Loading is reported complete and successful straight after Initialize returns.
            this.SetLoadResponse(true, true);

            yield break;
        }

        /// <summary>
        /// Clears the claim history as well as the code and compensation data.
        /// </summary>
        public virtual void ResetData()
        {
            this.compensations = new List<KoCompensationData>();
            this.claimedCompensations = new List<uint>();
            this.redeemCodes = new Dictionary<uint, KoRedeemCodeData>();
            this.claimedRedeemCodes = new List<uint>();
        }

        private LoadResponse loadResponse;

        public LoadResponse GetLoadResponse()
        {
            return (this.loadResponse);
        }

        bool ILoadable.IsLoaded
        {
            get { return this.IsLoaded; }
            set { this.IsLoaded = value; }
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            this.loadResponse.loadComplete = loadComplete;
            this.loadResponse.success = success;
            this.loadResponse.message = message;
        }
        #endregion

        #region ISavableSystem Interface
        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject(CLAIMED_COMPENSATIONS, this.claimedCompensations);
            context.SaveObject(CLAIMED_REDEEM_CODES, this.claimedRedeemCodes);
        }

        public virtual void Load(KoLoadingContext context)
        {
            // Replaces each list wholesale with what the context returns, passing an empty list as
            // the default argument.
            this.claimedCompensations = context.LoadObject(CLAIMED_COMPENSATIONS, new List<uint>());
            this.claimedRedeemCodes = context.LoadObject(CLAIMED_REDEEM_CODES, new List<uint>());
        }
        #endregion

        public string FormatCode(string originalCode)
        {
            // Uppercases the code and strips spaces, tabs and newlines, so " ab c\n" becomes
            // "ABC"; other whitespace such as carriage returns stays, and a null code throws.
            return (originalCode.ToUpper().Replace(" ", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty));
        }

        public virtual KoRedeemCodeData GetRedeemCodeData(string code)
        {
            KoRedeemCodeData result = null;
            // Formatting an already formatted code changes nothing, so ClaimRewardCode can pass
            // its normalised text; returns null when the hash is unknown.
            this.redeemCodes.TryGetValue(Hash.StringToUInt(this.FormatCode(code)), out result);
            return (result);
        }

        public virtual KoRedeemCodeResult ClaimRewardCode(string code)
        {
            KoRedeemCodeResult result = KoRedeemCodeResult.Unknown;
            code = FormatCode(code);
            // The hash of the formatted text is what gets recorded as claimed, so a claim also
            // covers variants that differ only in case or spacing.
            uint hash = Hash.StringToUInt(code);
            KoRedeemCodeData data = this.GetRedeemCodeData(code);
            if (data != null)
            {
                if (!this.claimedRedeemCodes.Contains(hash))
                {
                    KoTimeWindow timeWindow = this.GetTimeWindow(data.windowID);
                    // A claim is allowed when the code has no window or the window is open at the
                    // cached current time.
                    if (timeWindow == null || timeWindow.IsActive(Quavarel.Managers.KoTimeManager.CachedNow))
                    {
                        bool result2 = true;
                        // With no Awarder, the result stays Unknown and the code is not marked
                        // claimed, so it can be tried again.
                        if (this.Awarder != null)
                        {
                            int i;
                            // Stops at the first reward that fails; i ends one past the failing
                            // index.
                            for (i = 0; i < data.rewards.Count && result2 != false; ++i)
                            {
                                result2 = this.Awarder.Award(data.rewards[i]);
                            }

                            if (result2)
                            {
                                result = KoRedeemCodeResult.Successful;
                            }

                            // Any reward already granted uses up the code
                            if (result2 || i > 1)
                            {
                                // With three rewards where the second fails, i ends at 2, so the
                                // code is used up even though the result stays Unknown; if the
                                // first fails, i is 1 and the code stays unclaimed.
                                this.claimedRedeemCodes.Add(hash);
                            }
                        }
                    }
                    else
                    {
                        // Check if the time window was out of reach due to not having internet
                        if (timeWindow.requiresInternet && timeWindow.TimeRemaining(Quavarel.Managers.KoTimeManager.CachedNow).Ticks > 0)
                        {
                            // An inactive window that requires internet and still has time
                            // remaining yields RequiresInternet; any other inactive window yields
                            // Expired.
                            result = KoRedeemCodeResult.RequiresInternet;
                        }
                        else
                        {
                            result = KoRedeemCodeResult.Expired;
                        }
                    }
                }
                else
                {
                    result = KoRedeemCodeResult.AlreadyClaimed;
                }
            }
            else
            {
                result = KoRedeemCodeResult.CouldNotFind;
            }

            return (result);
        }

        public bool FinishedDownloadingCompensations { get { return this.IsLoaded; } }

        /// <summary>
        /// A lazy sequence: each entry is tested only when reached, so a claim added by
        /// GiveCompensations mid-enumeration hides a later entry with the same id. An entry passes
        /// when its window is absent or open, its uuid is empty or matches UUID, and its id hash is
        /// not yet claimed.
        /// </summary>
        public virtual IEnumerable<KoCompensationData> GetCompensations()
        {
            if (this.compensations != null)
            {
                for (int i = 0; i < this.compensations.Count; ++i)
                {
                    KoCompensationData data = this.compensations[i];
                    KoTimeWindow timeWindow = this.GetTimeWindow(data.windowID);
                    if ((timeWindow == null || timeWindow.IsActive(Quavarel.Managers.KoTimeManager.CachedNow)) &&
                        (string.IsNullOrEmpty(data.uuid) || data.uuid == this.UUID) &&
                        (!this.claimedCompensations.Contains(Hash.StringToUInt(data.id))))
                    {
                        yield return data;
                    }
                }
            }
        }

        /// <summary>
        /// Hook for showing a compensation before its rewards are granted; the base version
        /// finishes at once.
        /// </summary>
        protected virtual IEnumerator PresentCompensation(KoCompensationData compensationData)
        {
            yield break;
        }

        public virtual IEnumerator GiveCompensations()
        {
            IEnumerator<KoCompensationData> it = this.GetCompensations().GetEnumerator();
            while (it.MoveNext())
            {
                KoCompensationData compensationData = it.Current;

                // Waits for the presentation to finish before any reward is granted.
                yield return StartCoroutine(this.PresentCompensation(compensationData));

                // Give the user the rewards
                for (int i = 0; i < compensationData.rewards.Count; ++i)
                {
                    KoReward reward = compensationData.rewards[i];
                    // A failed award is only logged; the compensation is still marked claimed
                    // below, so it is not offered again.
                    if (!this.Awarder.Award(reward))
                    {
                        KoLogger.LogWarning(string.Format("Unable to award item [{0}, {1}, {2}]", reward.Category, reward.Item, reward.Value));
                    }
                }

                this.claimedCompensations.Add(Hash.StringToUInt(compensationData.id));

                // Saving runs per compensation, so each claim is written before the next one is
                // presented.
                KoSingletonManager<KoSerializationManager>.Get.Save();

                // One fixed update passes between compensations.
                yield return new WaitForFixedUpdate();
            }
        }
    }
}

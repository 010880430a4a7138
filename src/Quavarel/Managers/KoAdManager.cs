/*
 * Tracks which ad zones are ready and counts finished ads per AdTypes name, reporting results
 * through public delegates. BeginLoad optionally initialises from the Android settings and seeds
 * both counters with zero for every AdTypes name. OnVideoAdFinished relies on that seeding when it
 * increments the counter for the type in playingType. OnAdAvailabiltyChange maintains the
 * ready-zone list behind IsAdReady, while OfferAd and ShowAd report false to adCompleted straight
 * away.
 */
namespace Quavarel.Managers
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class KoAdManager : KoLoadableManager<KoAdManager>, ILoadable
    {
        public delegate void AdAvailabilityChange(bool result, string zone);

        public delegate void AdCompleted(bool result);

        public delegate bool OfferAdResult(string zone, AdTypes type);

        protected bool isInitialized;
        /// <summary>
        /// Set while an ad plays; IsAdPlaying tests it, and OnVideoAdFinished reads and clears it.
        /// </summary>
        protected AdTypes? playingType;

        [Header("iOS")]
        public string iOSAppId;

        public string iOSAppVersion;
        public string[] iOSZones;

        [Header("Android")]
        public string AndroidAppId;

        public string AndroidAppVersion;
        public string[] AndroidZones;

        [Header("Settings")]
        public bool popupResults;

        public AdAvailabilityChange adAvailabiltyChange;
        public AdCompleted adCompleted;
        public OfferAdResult offerAdResult;

        /// <summary>
        /// Zones currently reported ready, with no duplicates.
        /// </summary>
        protected List<string> readyAds = new List<string>();
        protected List<string> zones = new List<string>();

        protected Dictionary<string, int> successfulAdCount = new Dictionary<string, int>();
        protected Dictionary<string, int> failureAdCount = new Dictionary<string, int>();

        public bool IsInitialized { get { return isInitialized; } }
        public bool IsAdPlaying { get { return this.playingType != null; } }
        /// <summary>
        /// Returns a new array on each call, so callers cannot change the internal list.
        /// </summary>
        public string[] Zones { get { return this.zones.ToArray(); } }

        public bool autoInitialize = true;

        public void Initialize()
        {
            // Passes the Android id, version and zones whatever the platform.
            this.Initialize(AndroidAppId, AndroidAppVersion, AndroidZones);
        }

        #region ILoadable Interface
        bool ILoadable.IsLoaded
        {
            get { return this.IsLoaded; }
            set { this.IsLoaded = value; }
        }

        private LoadResponse response = new LoadResponse();

        public IEnumerator BeginLoad()
        {
            if (this.autoInitialize)
            {
                this.Initialize();
            }

            System.Type type = typeof(AdTypes);
            string[] typeNames = System.Enum.GetNames(type);
            for (int i = 0; i < typeNames.Length; ++i)
            {
                // Every enum name starts at zero, so the ++ in OnVideoAdFinished never hits a
                // missing key, which would throw; calling BeginLoad again resets the counts.
                this.successfulAdCount[typeNames[i]] = 0;
                this.failureAdCount[typeNames[i]] = 0;
            }

            this.SetLoadResponse(true, true);

            yield break;
        }

        public void ResetData()
        {
            // Resetting is not supported and throws for any caller.
            throw new System.NotSupportedException();
        }

        public LoadResponse GetLoadResponse()
        {
            return (this.response);
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            this.response.loadComplete = loadComplete;
            this.response.success = success;
            this.response.message = message;
        }
        #endregion

        public void Initialize(string appId, string appVersion, string[] zones)
        {
            // A second call only logs an error and leaves zones unchanged.
            if (!this.isInitialized)
            {
                // Keeps the manager alive across scene loads.
                DontDestroyOnLoad(this);

                // Copies the array, so later edits to the passed array do not change zones; a null
                // array throws.
                this.zones = new List<string>(zones);
                this.isInitialized = true;

                Debug.Log("[AdManager] Initialize: Successful");
            }
            else
            {
                Debug.LogError("[AdColonyManager] Already initialized. Do not call Initialize more than once");
            }
        }

        public bool IsAdReady(string zone)
        {
            return (readyAds.Contains(zone));
        }

        public void OfferAd(string zone, AdTypes type)
        {
            // No ad is shown; adCompleted hears false at once, and the zone and type are ignored.
            bool result = false;
            if (this.adCompleted != null)
            {
                this.adCompleted(result);
            }
        }

        public void ShowAd(string zone, AdTypes type)
        {
            Debug.LogError("SHOWING AD");
            if (this.adCompleted != null)
            {
                this.adCompleted(false);
            }
        }

        public int GetSuccessfulAdCount(AdTypes type)
        {
            int count = 0;
            // A missing key reads as 0; keys are the enum's ToString text, matching the names
            // BeginLoad seeds.
            this.successfulAdCount.TryGetValue(type.ToString(), out count);
            return count;
        }

        public int GetFailureAdCount(AdTypes type)
        {
            int count = 0;
            this.failureAdCount.TryGetValue(type.ToString(), out count);
            return count;
        }

        protected void OnVideoAdFinished(bool result)
        {
            // Listeners are told before the counters change and before playingType is cleared, so
            // they still see IsAdPlaying as true.
            if (this.adCompleted != null)
            {
                this.adCompleted(result);
            }

            // Increment ad count
            if (result)
            {
                // playingType must be set here, since reading Value on null throws
                // InvalidOperationException.
                successfulAdCount[this.playingType.Value.ToString()]++;
            }
            else
            {
                failureAdCount[this.playingType.Value.ToString()]++;
            }

            this.playingType = null;
        }

        protected void OnV4VCFinished(bool result, string name, int amount)
        {
        }

        protected void OnAdAvailabiltyChange(bool result, string zone)
        {
            // Adds a zone only when absent and removes it only when present, keeping one entry per
            // zone.
            if (result && this.readyAds.Contains(zone) == false)
            {
                this.readyAds.Add(zone);
            }
            else if (!result && this.readyAds.Contains(zone))
            {
                this.readyAds.Remove(zone);
            }
            // Listeners are notified on every report, even when the ready list did not change.
            if (this.adAvailabiltyChange != null)
            {
                this.adAvailabiltyChange(result, zone);
            }
        }
    }
}

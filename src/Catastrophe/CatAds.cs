using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Quavarel;
using Quavarel.Managers;
using Tapjoy;

namespace Catastrophe
{
	/// <summary>
	/// Rewarded video ads and the offerwall, through the Tapjoy SDK: shows an ad, reports whether it was watched to
	/// the end, and gives the ad rewards of StaticData/AdRewards, each of which can be had again once its cooldown
	/// has passed since it was last given.
	/// </summary>
	[AutoImport(typeof(KoSerializationManager))]
	public class CatAds : KoLoadableManager<CatAds>, ILoadable, ISavableSystem
	{
		public const string LOG_CATEGORY = "Ads";
		public const string AD_REWARD_ASSET_PATH = "StaticData/AdRewards";
		protected const string ACTIVATION_TIMES = "adActivationTimes";
		protected const string AUTO_HEAL_REWARD_ID = "ad_auto_heal";

		#region Inspector Variables
		[SerializeField]
		protected string videoPlacementName = "rewarded_video";

		[SerializeField]
		protected string offerwallPlacementName = "offerwall";
		#endregion

		#region Fields
		/// <summary>The rewards the player can watch ads for.</summary>
		public List<AdRewardData> adRewards = new List<AdRewardData>();

		protected Dictionary<string, DateTime> mActivationTimes = new Dictionary<string, DateTime>();
		protected TJPlacement mVideoPlacement;
		protected TJPlacement mOfferwallPlacement;
		protected Action<bool> mAdCallback;
		protected bool mVideoCompleted;
		bool mStarted;
		LoadResponse mLoadResponse;
		#endregion

		#region Properties
		public bool IsAdReady
		{
			get { return mVideoPlacement != null && mVideoPlacement.IsContentReady() && mAdCallback == null; }
		}

		public bool IsOfferwallReady
		{
			get { return mOfferwallPlacement != null && mOfferwallPlacement.IsContentReady(); }
		}

		/// <summary>True if any ad reward is off its cooldown.</summary>
		public bool AreRewardsReady
		{
			get { return IsAnyRewardReady(false); }
		}

		/// <summary>True if any ad reward but the auto heal is off its cooldown.</summary>
		public bool AreRewardsReadyExcludingHeal
		{
			get { return IsAnyRewardReady(true); }
		}
		#endregion

		#region ILoadable
		public IEnumerator BeginLoad()
		{
			StartAds();

			mLoadResponse.loadComplete = true;
			mLoadResponse.success = true;
			mLoadResponse.message = string.Empty;
			yield break;
		}

		public void ResetData()
		{
			mActivationTimes = new Dictionary<string, DateTime>();
		}

		public LoadResponse GetLoadResponse()
		{
			return mLoadResponse;
		}
		#endregion

		#region ISavableSystem
		public void Save(KoSavingContext context)
		{
			context.SaveObject(ACTIVATION_TIMES, mActivationTimes);
		}

		public void Load(KoLoadingContext context)
		{
			mActivationTimes = context.LoadObject(ACTIVATION_TIMES, new Dictionary<string, DateTime>());
		}
		#endregion

		#region Ads
		/// <summary>
		/// Shows a rewarded video; the callback hears whether it was watched to the end.
		/// </summary>
		public void ShowAd(Action<bool> callback, string location = null)
		{
			if (!IsAdReady)
			{
				KoLogger.LogWarning(LOG_CATEGORY, string.Format("[CatAds] ShowAd ({0}): no ad is ready", location));
				if (callback != null)
					callback(false);
				return;
			}

			KoLogger.Log(LOG_CATEGORY, string.Format("[CatAds] Showing an ad ({0})", location));
			mAdCallback = callback ?? delegate(bool watched) { };
			mVideoCompleted = false;
			mVideoPlacement.ShowContent();
		}

		/// <summary>
		/// Opens the offerwall.
		/// </summary>
		public void ShowOfferwall(string location)
		{
			if (IsOfferwallReady)
			{
				KoLogger.Log(LOG_CATEGORY, string.Format("[CatAds] Showing the offerwall ({0})", location));
				mOfferwallPlacement.ShowContent();
			}
		}

		/// <summary>
		/// Gives the ad's reward and starts its duration and cooldown: an ability reward starts the ability for
		/// everyone (<see cref="PlayerInfo.adAbilities"/>), any other reward goes to the reward manager.
		/// </summary>
		public void AwardAd(AdRewardData data)
		{
			mActivationTimes[data.ID] = KoTimeManager.CachedNow;

			AbilityData ability = ModifierManager.Get.GetBuffData(data.Item) as AbilityData;
			if (ability != null)
			{
				AbilityInstance instance = GetAbilityInstance(data);
				if (!PlayerInfo.Get.adAbilities.Contains(instance))
					PlayerInfo.Get.adAbilities.Add(instance);

				instance.lastTriggeredTime = MainGame.GameNow;
				CatInventoryManager.Get.ReconstructBuffsAndAbilities();
			}
			else if (!CatRewardManager.Get.Award(data))
			{
				KoLogger.LogError(LOG_CATEGORY, string.Format("[CatAds] AwardAd: could not give the reward \"{0}\"", data.ID));
			}
		}

		public AdRewardData GetAdRewardData(string id)
		{
			return adRewards.Find(delegate(AdRewardData data) { return data.ID == id; });
		}

		/// <summary>
		/// The ability the ad reward gives (the running one if the ad was watched), or null if it gives none.
		/// </summary>
		public AbilityInstance GetAbilityInstance(AdRewardData data)
		{
			AbilityData ability = ModifierManager.Get.GetBuffData(data.Item) as AbilityData;
			if (ability == null)
				return null;

			AbilityInstance running = PlayerInfo.Get.adAbilities.Find(delegate(AbilityInstance instance) { return instance.data.id == ability.id && instance.guid == 0; });
			return running ?? new AbilityInstance(ability, 0);
		}

		/// <summary>
		/// The time since the ad reward was last given (the largest span if it never was).
		/// </summary>
		public static TimeSpan CalcTimeSinceActivation(string adRewardID)
		{
			DateTime activation;
			if (adRewardID != null && Get.mActivationTimes.TryGetValue(adRewardID, out activation))
			{
				return KoTimeManager.CachedNow - activation;
			}
			return TimeSpan.MaxValue;
		}

		protected bool IsAnyRewardReady(bool excludeHeal)
		{
			for (int i = 0; i < adRewards.Count; ++i)
			{
				AdRewardData data = adRewards[i];
				if ((!excludeHeal || data.ID != AUTO_HEAL_REWARD_ID) && CalcTimeSinceActivation(data.ID) >= TimeSpan.FromSeconds(data.cooldown))
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Startup
		/// <summary>
		/// Loads the ad rewards and connects to the ad network, once (at load, or on the first frame if the
		/// manager was made later).
		/// </summary>
		void StartAds()
		{
			if (mStarted)
				return;
			mStarted = true;

			adRewards = KoAssetLoader.LoadJSONList<AdRewardData>(AD_REWARD_ASSET_PATH) ?? new List<AdRewardData>();

			TJPlacement.OnVideoComplete += OnVideoComplete;
			TJPlacement.OnContentDismiss += OnContentDismiss;
			TapjoyConnect.OnConnectSuccess += OnConnectSuccess;
			TapjoyConnect.Connect();
		}

		protected override void Start()
		{
			base.Start();
			StartAds();
		}
		#endregion

		#region Event Listeners
		void OnConnectSuccess()
		{
			KoLogger.Log(LOG_CATEGORY, "[CatAds] Connected to the ad network");

			mVideoPlacement = TJPlacement.CreatePlacement(videoPlacementName);
			mVideoPlacement.RequestContent();

			mOfferwallPlacement = TJPlacement.CreatePlacement(offerwallPlacementName);
			mOfferwallPlacement.RequestContent();
		}

		void OnVideoComplete(TJPlacement placement)
		{
			if (placement == mVideoPlacement)
			{
				mVideoCompleted = true;
			}
		}

		void OnContentDismiss(TJPlacement placement)
		{
			if (placement == mVideoPlacement && mAdCallback != null)
			{
				Action<bool> callback = mAdCallback;
				mAdCallback = null;
				KoLogger.Log(LOG_CATEGORY, string.Format("[CatAds] Ad closed. Watched to the end: {0}", mVideoCompleted));
				callback(mVideoCompleted);
			}

			// Get the next ad or offerwall ready.
			placement.RequestContent();
		}

		protected override void OnDestroy()
		{
			TJPlacement.OnVideoComplete -= OnVideoComplete;
			TJPlacement.OnContentDismiss -= OnContentDismiss;
			TapjoyConnect.OnConnectSuccess -= OnConnectSuccess;
			base.OnDestroy();
		}
		#endregion
	}
}

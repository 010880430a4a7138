using System.Collections.Generic;

using UnityEngine;

using Quavarel;
using Quavarel.Analytics;
using Quavarel.Managers;
using Quavarel.Social;

namespace Catastrophe
{
	/// <summary>
	/// The game's analytics events (economy, loyalty, cloud-save choices), sent through <see cref="KoAnalytics"/>.
	/// </summary>
	public class AnalyticsManager : KoSingletonManager<AnalyticsManager>
	{
		public const string LOG_CATEGORY = "Analytics";

		#region Economy
		/// <summary>The player tries to buy something with a game currency.</summary>
		public static void EconomyPurchaseAttempted(string item, string context, CurrencyType currency, double amount)
		{
			KoAnalytics.CustomEvent("economy_purchase_attempted", new Dictionary<string, object>()
			{
				{ "item", item },
				{ "context", context },
				{ "currency", currency.ToString() },
				{ "amount", amount },
			});
		}

		/// <summary>A purchase with a game currency failed.</summary>
		public static void EconomyPurchaseFailed(string item, string reason, CurrencyType currency, double amount)
		{
			KoAnalytics.CustomEvent("economy_purchase_failed", new Dictionary<string, object>()
			{
				{ "item", item },
				{ "reason", reason },
				{ "currency", currency.ToString() },
				{ "amount", amount },
			});
		}

		/// <summary>A purchase with a game currency succeeded.</summary>
		public static void EconomyPurchaseSuccessful(string item, CurrencyType currency, double amount)
		{
			KoAnalytics.CustomEvent("economy_purchase_successful", new Dictionary<string, object>()
			{
				{ "item", item },
				{ "currency", currency.ToString() },
				{ "amount", amount },
			});
		}

		/// <summary>The player received a reward from <paramref name="source"/>; only what was given is reported.</summary>
		public static void EconomyReward(string source, double softCurrency, double hardCurrency, double eventCurrency,
			double prestigeCurrency, double adCurrency, double enhanceCurrency, string catID, string buffID, float buffDuration,
			bool adAttempted, bool adWatched, string boxID)
		{
			Dictionary<string, object> data = new Dictionary<string, object>() { { "source", source } };

			AddIfGiven(data, "soft_currency", softCurrency);
			AddIfGiven(data, "hard_currency", hardCurrency);
			AddIfGiven(data, "event_currency", eventCurrency);
			AddIfGiven(data, "prestige_currency", prestigeCurrency);
			AddIfGiven(data, "ad_currency", adCurrency);
			AddIfGiven(data, "enhance_currency", enhanceCurrency);

			if (!string.IsNullOrEmpty(catID))
				data["cat"] = catID;
			if (!string.IsNullOrEmpty(buffID))
			{
				data["buff"] = buffID;
				data["buff_duration"] = buffDuration;
			}
			if (!string.IsNullOrEmpty(boxID))
				data["box"] = boxID;

			data["ad_attempted"] = adAttempted;
			data["ad_watched"] = adWatched;

			KoAnalytics.CustomEvent("economy_reward", data);
		}

		static void AddIfGiven(Dictionary<string, object> data, string key, double amount)
		{
			if (amount != 0)
				data[key] = amount;
		}
		#endregion

		#region Player
		/// <summary>Logs which device the game runs on and reports it as an event (the profile's custom attributes are
		/// numbers: the PlayFab destination posts them as statistics).</summary>
		public static void LogDevName()
		{
			KoLogger.Log(LOG_CATEGORY, string.Format("[AnalyticsManager] Device {0} ({1})", SystemInfo.deviceUniqueIdentifier, SystemInfo.operatingSystem));
			KoAnalytics.CustomEvent("device", new Dictionary<string, object>() { { "os", SystemInfo.operatingSystem } });
		}

		/// <summary>The player has played long enough to count as loyal; reported once.</summary>
		public void TriggerLoyalUser()
		{
			if (PlayerInfo.Get.hasSentLoyaltyEvent)
				return;

			PlayerInfo.Get.hasSentLoyaltyEvent = true;
			KoAnalytics.CustomEvent("loyal_user", new Dictionary<string, object>()
			{
				{ "minutes_played", PlayerInfo.Get.totalMinutesPlayed },
			});
		}

		/// <summary>Reports a choice about the save (e.g. local or cloud after a conflict).</summary>
		public void FacebookSaveContext(string context, string saveNumber = null)
		{
			Dictionary<string, object> data = new Dictionary<string, object>()
			{
				{ "context", context },
				{ "facebook_logged_in", KoFacebookAPI.IsLoggedIn },
			};

			if (saveNumber != null)
				data["save_number"] = saveNumber;

			KoAnalytics.CustomEvent("save_context", data);
		}
		#endregion
	}
}

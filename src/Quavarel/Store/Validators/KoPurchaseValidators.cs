/*
 * Two purchase checkers share one callback contract, each reporting a success flag and a reason
 * string through PurchaseValidationCallback. The cloud-script checker runs a coroutine hosted by
 * the KoPlayFabManager singleton, waits for loading to finish and a login to exist, sends the
 * store product ID to a cloud script named ValidateTransaction, and maps each outcome to one
 * callback call. The receipt checker runs synchronously: it builds a shared CrossPlatformValidator
 * from byte data found by reflection. It reports success when a receipt with the matching product
 * ID comes back.
 */
using Quavarel.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quavarel.Utils;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Quavarel.Store.Validators
{
	/// <summary>
	/// Purchase validator that talks to a Play Fab cloud script.
	/// </summary>
	public class KoPlayFabCloudScriptValidator : IPurchaseValidator
	{		
		#region Types
		private struct Request 
		{ 
			public string itemID;
		}

		/// <summary>
		/// Deserialized from the script's FunctionResult; if the JSON has no successful key, the
		/// field keeps its default of false and the purchase is reported as failed.
		/// </summary>
		private struct Result
		{ 
			public bool successful;
		}

		#endregion

		#region Special
		public KoPlayFabCloudScriptValidator() {}
		#endregion

		#region IPurchaseValidator
		public void ValidateTransaction(KoPurchaseEvent purchaseEvent, PurchaseValidationCallback callback)
		{
			// The manager is needed to host the coroutine, so when it is absent the failure is
			// reported at once.
			if(KoSingletonManager<KoPlayFabManager>.Exists)
				KoSingletonManager<KoPlayFabManager>.Get.StartCoroutine(this.ValidateTransactionCoroutine(purchaseEvent, callback));
			else if(callback != null)
				callback.Invoke(false,  "KoPlayFabManager does not exist in the scene");
		}
		#endregion

		#region Private Methods
		private IEnumerator ValidateTransactionCoroutine(KoPurchaseEvent purchaseEvent, PurchaseValidationCallback callback)
		{
			Request request;
			request.itemID = purchaseEvent.productStoreID;

			// WaitWhile re-checks every frame, so the script call starts only once KoLoader has
			// stopped loading and PlayFab reports a login.
			yield return new WaitWhile(() =>
			{
				return KoSingletonManager<KoLoader>.Get.IsLoading || !KoSingletonManager<KoPlayFabManager>.Get.IsLoggedIn;
			});

			KoSingletonManager<KoPlayFabManager>.Get.RunCloudScript("ValidateTransaction", request,
				(ExecuteCloudScriptResult result) => 
				{
					// Inspect the result to extract the value.
					if(result != null)
					{
						if(result.Error == null)
						{
							try
							{								
								// A throw here, such as from a null FunctionResult or unparsable
								// JSON, lands in the catch and is reported as "Unknown".
								Result transactionResult = JsonConvert.DeserializeObject<Result>(result.FunctionResult.ToString());
								if(transactionResult.successful)
								{
									if(callback != null)
										callback.Invoke(true, null);
								}
								else
								{
									// On a false result the script's log lines are gathered and
									// logged before failure is reported.
									StringBuilder scriptLog = new StringBuilder();
									scriptLog.AppendLine("Script Log");
									result.Logs.ForEach((global::PlayFab.ClientModels.LogStatement log) => 
									{
										scriptLog.AppendLine(string.Format("    [{0}]: {1}", log.Level, log.Message));
									});
									KoLogger.Log(scriptLog);

									if(callback != null)
										callback.Invoke(false, "Unknown");
								}
							}
							catch
							{
								if(callback != null)
									callback.Invoke(false, "Unknown");
							}
						}
						else
						{
							if(callback != null)
								callback.Invoke(false, result.Error.Error);
						}
					}
					else
					{
						if(callback != null)
							callback.Invoke(false, "No result from script");
					}
				},
				(PlayFabError error) =>
				{
					// Request-level errors join the code and message, giving text such as "Code:
					// message".
					if(callback != null)
						callback.Invoke(false, string.Concat(error.Error, ": ", error.ErrorMessage));
				}, true);
		}
		#endregion
	}

	public class KoUnityReceiptValidator : IPurchaseValidator
	{
		#region Static
		/// <summary>
		/// Shared by all instances; created on the first receipt lookup and reused afterwards.
		/// </summary>
		private static CrossPlatformValidator validator = null;
		#endregion

		#region Special
		public KoUnityReceiptValidator(){ }
		#endregion

		#region IPurchaseValidator
		public void ValidateTransaction(KoPurchaseEvent purchaseEvent, PurchaseValidationCallback callback)
		{
			bool successful = false;
			string reason = null;

			KoLogger.Debug(string.Format("[KoUnityReceiptValidator] Validating receipt: {0}", purchaseEvent.unityReceiptSource));
			// Success means only that a receipt for this exact product ID was returned; reason
			// stays null in both cases.
			successful = (GetUnityPurchaseReceipt(purchaseEvent.productStoreID, purchaseEvent.unityReceiptSource) != null);

			if(callback != null)
				callback.Invoke(successful, reason);
		}
		#endregion

		#region Helpers
		public static IPurchaseReceipt GetUnityPurchaseReceipt(string productStoreID, string receiptJson)
		{
			IPurchaseReceipt unityReceipt = null;
			if(validator == null)
				validator = new CrossPlatformValidator(GetGoogleTangleData(), GetAppleTangleData(), Application.identifier);

			try
			{
				var result = validator.Validate(receiptJson);
				// Validate may return several receipts; the first with an equal productID wins,
				// and if none match the method returns null.
				foreach(IPurchaseReceipt receipt in result)
				{
					if(receipt.productID == productStoreID)
					{
						unityReceipt = receipt;
						KoLogger.Log(string.Format("[KoUnityReceiptValidator] Receipt validated successfully.\nProduct ID: {0}\nPurchase Data: {1}\nTransaction ID: {2}", receipt.productID, receipt.purchaseDate, receipt.transactionID));
						break;
					}
				}					
			}
			catch
			{
				// Any exception from Validate is logged and also yields null, which the caller
				// treats as failure.
				KoLogger.LogError("[KoUnityReceiptValidator] Invalid receipt, unable to unlock content");									
			}

			return unityReceipt;
		}

		public static byte[] GetGoogleTangleData()
		{	
			// Looked up by name with reflection so this compiles without the generated class; a
			// missing type or missing static Data method leaves data null and logs a warning.
			Type googlePlayTangleType = KoReflectionTools.GetTypeByName("UnityEngine.Purchasing.Security.GooglePlayTangle", false);
			byte[] data = null;

			if(googlePlayTangleType != null)
			{
				MethodInfo googlePlayTangleTypeMethod = googlePlayTangleType.GetMethod("Data", BindingFlags.Static | BindingFlags.Public);
				if(googlePlayTangleTypeMethod != null)
				{
					data = (byte[])googlePlayTangleTypeMethod.Invoke(null, new object[]{});
				}
			} 

			if(data == null)
			{
				KoLogger.LogWarning("[KoUnityReceiptValidator] Unable to find Google Tangle Data. Use \"IAP Obfuscator\" menu item to generate tangle data");
			}

			return data;
		}

		public static byte[] GetAppleTangleData() 
		{
			// Same lookup as the Google data, for the Apple class.
			Type appleTangleType = KoReflectionTools.GetTypeByName("UnityEngine.Purchasing.Security.AppleTangle", false);
			byte[] data = null;

			if(appleTangleType != null)
			{
				MethodInfo appleTangleTypeMethod = appleTangleType.GetMethod("Data", BindingFlags.Static | BindingFlags.Public);
				if(appleTangleTypeMethod != null)
				{
					data = (byte[])appleTangleTypeMethod.Invoke(null, new object[]{});
				}
			} 

			if(data == null)
			{
				KoLogger.LogWarning("[KoUnityReceiptValidator] Unable to find Apple Tangle Data. Use \"IAP Obfuscator\" menu item to generate tangle data");
			}

			return data;
		}
		#endregion
	}
}

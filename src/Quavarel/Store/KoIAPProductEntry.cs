/*
 * Builds one row of an IAP test screen for a single Unity product. Initialize stores the
 * definition and product, creates a test purchase item and finds the matching PlayFab catalogue
 * entry by store-specific ID, then calls Refresh. Refresh fills the labels with IDs, types and
 * costs taken from the store and from PlayFab. It logs each mismatch or missing value as a red
 * entry through ReportError, which also counts them. Purchase sends the test item through
 * KoPurchaseManager and shows the outcome in purchaseResultLabel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using PlayFab.ClientModels;

using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Utils;

namespace Quavarel.Store
{
	public class KoIAPProductEntry : KoBaseMonoBehaviour
	{
		public Text masterProductIDLabel;
		public Text storeProductIDLabel;

		[Space]
		public Text expectedTypeLabel;
		public Text storeTypeLabel;
		public Text playFabTypeLabel;

		[Space]
		public Text     storeCostLabel;
		public Text     playFabCostLabel;

		[Space]
		public Transform logContainer;
		public GameObject logPrefab;
		public Color    infoColor;
		public Color    warningColor;
		public Color    errorColor;

		[Space]
		public Text     purchaseResultLabel;

		/// <summary>
		/// Incremented by each ReportError call and never reset here, so repeated Refresh calls add
		/// up; the "No warnings or errors" line appears only while it is still zero.
		/// </summary>
		public int errorsOccured { get; private set; }
		
		public KoIAPDefinition iapDefinition { get; private set; }
		public KoPurchaseItem purchaseItem { get; private set; }
		public CatalogItem catalogItem { get; private set; }
		public Product product { get; private set; }

		/// <summary>
		/// When product is null, purchaseItem and catalogItem are not set, so Refresh shows "?" for
		/// the product fields and Purchase does nothing.
		/// </summary>
		public void Initialize(KoIAPDefinition iapDefinition, Product product)
		{
			this.iapDefinition = iapDefinition;
			this.product = product;

			if(product != null)
			{
				purchaseItem = new KoPurchaseItem()
				{
					// NOTE: This needs to be different otherwise store listeners won't update correctly			
					ID = "purchase_" + product.definition.id,

					UnmodifiedCost = new Cost()
					{
						iapID = product.definition.id
					},

					Rewards = new List<KoReward>(),
					AnalyticsContext = "Test Purchase"
				};
				
				// The lookup is skipped until PlayFab's catalogue has been downloaded, which
				// leaves catalogItem null; Refresh then reports a missing catalogue item.
				if(KoPlayFabManager.Exists && KoPlayFabManager.Get.catalogueItems != null)
				{
					catalogItem = KoPlayFabManager.Get.FindCatalogueItem(product.definition.storeSpecificId);
				}
			}

			Refresh();
		}

		public void Refresh()
		{
			decimal? storeCost = null;
			decimal? playFabCost = null;

			ProductType? inferredProductType = null;

			if(product != null && product.metadata != null)
			{
				storeCost = product.metadata.localizedPrice;
			}

			if(catalogItem != null && catalogItem.VirtualCurrencyPrices != null && catalogItem.VirtualCurrencyPrices.ContainsKey("RM"))
			{
				// The "RM" price is stored as an integer count of hundredths, so 199 becomes 1.99.
				playFabCost = (decimal)catalogItem.VirtualCurrencyPrices["RM"] / 100.0m;
			}

			if(catalogItem != null)
			{
				// Only a usage count or usage period makes the PlayFab item Consumable, and
				// everything else is taken as NonConsumable. Subscription is therefore never
				// inferred, so a subscription product always fails the PlayFab type check below.
				if( (catalogItem.Consumable != null && (catalogItem.Consumable.UsageCount.HasValue || catalogItem.Consumable.UsagePeriod.HasValue)) )
				{
					inferredProductType = ProductType.Consumable;
				}
				else
				{
					inferredProductType = ProductType.NonConsumable;
				}
			}
			
			masterProductIDLabel.text = string.Format("{0}", (product != null) ? product.definition.id : "?");
			storeProductIDLabel.text =  string.Format("{0}", (product != null) ? product.definition.storeSpecificId : "?");
			// The label shows iapDefinition.productType, while the type check further down
			// compares iapDefinition.unityProductType.
			expectedTypeLabel.text =    string.Format("Expected type: {0}", (product != null) ? iapDefinition.productType.ToString() : "?");
			storeTypeLabel.text =       string.Format("Store type: {0}", (product != null) ? product.definition.type.ToString() : "?");
			playFabTypeLabel.text =     string.Format("PlayFab type: {0}", (inferredProductType != null) ? inferredProductType.ToString() : "?");
			storeCostLabel.text =       string.Format("Store cost: {0}", (storeCost != null) ? storeCost.ToString() : "?");
			playFabCostLabel.text =     string.Format("PlayFab cost: {0}", (playFabCost != null) ? playFabCost.ToString() : "?");
		
			if(catalogItem == null)
			{
				ReportError("Unable to find PlayFab catalog item");
			}
			else
			{
				// catalogItem is only set when product was non-null, so product.definition can be
				// read in this branch.
				if(inferredProductType == null || inferredProductType.Value != product.definition.type)
				{
					ReportError("PlayFab type does not match the product's actual type");
				}

				if(iapDefinition.unityProductType != product.definition.type)
				{
					ReportError("The product's expected type does not match the actual type");
				}
			}

			if(playFabCost == null)
			{
				ReportError("Unable to find PlayFab Real-Money cost");
			}

			if(storeCost == null)
			{
				ReportError("Store did not provide a cost for the item");
			}

			if(errorsOccured == 0)
			{
				GameObject newEntryObj = Instantiate(logPrefab);
				newEntryObj.transform.SetParent(logContainer, false);
				newEntryObj.SetActive(true);

				Text newEntry = newEntryObj.GetComponent<Text>();
				newEntry.text = "No warnings or errors";
				newEntry.color = infoColor;
			}
		}

		public void Purchase()
		{
			if(purchaseItem != null)
			{
				purchaseResultLabel.text = "Purchase started";
				purchaseResultLabel.color = Color.white;

				// The callback runs when the purchase manager reports a result, and it colours the
				// label by result.IsSuccessful. A failure shows its result code and that code's
				// name.
				KoPurchaseManager.Get.PurchaseItem(purchaseItem, "Test", (item, location, result, scale) =>
				{
					if(result.IsSuccessful)
					{
						purchaseResultLabel.color = infoColor;
						purchaseResultLabel.text = string.Format("Purchase successful");
					}
					else
					{
						purchaseResultLabel.color = errorColor;
						purchaseResultLabel.text = string.Format("Purchase failed. Error {0} ({1})", result.resultCode, PurchaseResultConstants.GetResultCodeName(result.resultCode));
					}
				}, 1.0);
			}
		}

		/// <summary>
		/// Adds a red log line built from logPrefab under logContainer; a null message shows as
		/// empty text.
		/// </summary>
		private void ReportError(string error)
		{
			GameObject newEntryObj = Instantiate(logPrefab);
			newEntryObj.transform.SetParent(logContainer, false);
			newEntryObj.SetActive(true);

			Text newEntry = newEntryObj.GetComponent<Text>();
			newEntry.text = error ?? string.Empty;
			newEntry.color = errorColor;
			
			errorsOccured += 1;
		}
	}
}

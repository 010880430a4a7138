using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Quavarel.Store
{
	/// <summary>
	/// Implementation of the <see cref="KoIAPManager"/> using the Purchasing
	/// system of Unity 5. Currently, <see cref="KoIAPManager"/> is just a clone of this class.
	/// 
	/// This class remains in case of any changes in the future where we decide to deviate from the Unity purchasing
	/// system, and KoIAPManager remains for other behaviour that may not be an immediate fit for Unity.
	/// </summary>
	[AutoImport(typeof(KoLoader))]
	public class UnityIAPManager : KoIAPManager, ILoadable
	{
		#region Protected Properties and Fields

		[SerializeField]
		protected string iapAssetPath = "StaticData/IAP";

		[SerializeField]
		protected string discountGroupPath = "StaticData/IAPDiscountGroups";

		/// <summary>
		/// List of all possible <see cref="KoIAPDefinition"/>s loaded from JSON at this.iapAssetPath.
		/// </summary>
		protected List<KoIAPDefinition> iapDefinitions;

		protected List<KoIAPDiscountGroup> discountGroups;

		#endregion

		#region Protected Methods
		protected override void Initialize()
		{
			// Definitions must load first because ConstructConfigurationBuilder reads
			// iapDefinitions.
			this.iapDefinitions = KoAssetLoader.LoadJSONList<KoIAPDefinition>(iapAssetPath, true, true);
			this.discountGroups = KoAssetLoader.LoadJSONList<KoIAPDiscountGroup>(discountGroupPath, true, true);

			ConfigurationBuilder builder = this.ConstructConfigurationBuilder();
			// Unity purchasing is only initialized when a builder exists, but the base
			// initialization runs either way.
			if(builder != null) {
				KoLogger.Log(LOG_CATEGORY, string.Format("[KoIAPManager] Initializing with {0} products", builder.products.Count));
				UnityPurchasing.Initialize(this, builder);
			}

			// Inserted at index 0 so the receipt check runs before any validators already in the
			// list.
			this.purchaseValidators.Insert(0, new Quavarel.Store.Validators.KoUnityReceiptValidator());

			base.Initialize();
			
		}

		protected override ConfigurationBuilder ConstructConfigurationBuilder()
		{
			return KoIAPManager.ConfigurationFromIAPDefinitions(this.iapDefinitions.ToArray());
		}

		protected override KoIAPDiscountGroup GetDiscountGroup(Product unityProduct)
		{
			KoIAPDiscountGroup discountGroup = null;
			// The first group listing the product's currency code wins, and the result is null if
			// none does.
			string productCurrency = unityProduct.metadata.isoCurrencyCode;

			for(int i = 0; i < discountGroups.Count; ++i)
			{
				KoIAPDiscountGroup group = discountGroups[i];
				if(group != null && group.currencyCodes.Contains((HashedString)productCurrency))
				{
					discountGroup = group;
					break;
				}
			}

			return discountGroup;
		}

		public override KoIAPDefinition GetIAPDefinition(string masterIAPID)
		{
			KoIAPDefinition iapDefinition = null;
			if(this.iapDefinitions != null)
			{
				for(int i = 0; i < this.iapDefinitions.Count; ++i)
				{
					KoIAPDefinition potentialMatch = this.iapDefinitions[i];
					if(potentialMatch != null && potentialMatch.masterID == masterIAPID)
					{
						iapDefinition = potentialMatch;
						break;
					}
				}
			}

			return iapDefinition;
		}

		public override IList<KoIAPDefinition> GetAllIAPDefinitions()
		{
			// A read-only view, or null before Initialize has loaded the definitions.
			return (this.iapDefinitions != null ? this.iapDefinitions.AsReadOnly() : null);
		}
		#endregion
	}
}

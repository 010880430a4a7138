using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Quavarel.Store
{
    /// <summary>
    /// A real-money product (a row of the IAP table): its master ID, its kind, and its ID in each store,
    /// one per discount group (a group sells the product under another ID, e.g. at a regional price).
    /// </summary>
    public class KoIAPDefinition
    {
        public enum ProductType
        {
            Consumable,
            NonConsumable,
        }

        /// <summary>The product's ID in a store, for a discount group (none for the regular product).</summary>
        public struct IAPStoreID
        {
            public string iapID;
            public string store;
            public string discountGroupID;
        }

        /// <summary>The IDs Unity IAP is configured with for one (possibly modified) master ID.</summary>
        public struct UnityStoreIDs
        {
            public string masterID;
            public IDs ids;
        }

        #region Fields
        public string masterID;
        public ProductType productType;
        public UnityEngine.Purchasing.ProductType unityProductType;
        public List<IAPStoreID> storeSpecificIDs = new List<IAPStoreID>();
        #endregion

        #region Methods
        /// <summary>The master ID under which the product is sold to a discount group.</summary>
        public string GetModifiedMasterID(string discountGroupID)
        {
            return string.IsNullOrEmpty(discountGroupID) ? masterID : string.Concat(masterID, "_", discountGroupID);
        }

        /// <summary>True if the ID is this product's master ID for one of its discount groups.</summary>
        public bool ContainsModifiedMasterID(string modifiedMasterID)
        {
            for (int i = 0; i < storeSpecificIDs.Count; ++i)
            {
                if (GetModifiedMasterID(storeSpecificIDs[i].discountGroupID) == modifiedMasterID)
                    return true;
            }
            return false;
        }

        /// <summary>The store ID for a discount group, or the default value if there is none.</summary>
        public IAPStoreID GetStoreID(string discountGroupID)
        {
            for (int i = 0; i < storeSpecificIDs.Count; ++i)
            {
                if (storeSpecificIDs[i].discountGroupID == discountGroupID)
                    return storeSpecificIDs[i];
            }
            return default(IAPStoreID);
        }

        public IEnumerable<IAPStoreID> GetStoreIDs()
        {
            return storeSpecificIDs.AsReadOnly();
        }

        /// <summary>The store IDs grouped by the master ID of their discount group.</summary>
        public IList<UnityStoreIDs> GetUnityIDs()
        {
            List<UnityStoreIDs> result = new List<UnityStoreIDs>();

            for (int i = 0; i < storeSpecificIDs.Count; ++i)
            {
                IAPStoreID storeID = storeSpecificIDs[i];
                string modifiedMasterID = GetModifiedMasterID(storeID.discountGroupID);

                int index = result.FindIndex(delegate(UnityStoreIDs ids) { return ids.masterID == modifiedMasterID; });
                if (index < 0)
                {
                    result.Add(new UnityStoreIDs() { masterID = modifiedMasterID, ids = new IDs() });
                    index = result.Count - 1;
                }

                result[index].ids.Add(storeID.iapID, storeID.store);
            }

            return result;
        }
        #endregion
    }
}

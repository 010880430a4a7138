/*
 * Runtime record of one purchasable product, built either from store SKU details or from local
 * data. Its ID property decides which identifier lookups and merges in the store manager use,
 * while defaultID is what callers use to name a product.
 */
using System.Collections;
using Newtonsoft.Json;

namespace Quavarel.Store
{
    public class StoreProduct
    {
        #region string keys

        public string price = string.Empty;
        public string description = string.Empty;
        public string name = string.Empty;

        /// <summary>
        /// This ID should be a google defined ID, with platform defined parameters
        /// </summary>
        public string defaultID = string.Empty;
        /// <summary>
        /// Defaults to true, so any product not given an explicit value, including every one built
        /// from SKU details, is consumed after purchase.
        /// </summary>
        public bool consumable = true;

        public string iOSID;
        /// <summary>
        /// JSON reads and writes androidID under the member name "id".
        /// </summary>
        [JsonProperty("id")]
        public string androidID;
        public string webID;

        /// <summary>
        /// Falls back to defaultID only when androidID is null; an empty androidID is returned as
        /// it is. The SKU constructor sets both to the same store ID.
        /// </summary>
        public string ID
        {
            get
            {
                return androidID ?? defaultID;
            }
        }

        public Hashtable items;

        #endregion

        #region methods

        public StoreProduct()
        {
        }

        public StoreProduct(string price, string desc, string name, string id)
        {
            this.price = price;
            this.description = desc;
            this.name = name;
            this.defaultID = id;
        }

        /// <summary>
        /// Sets defaultID and androidID both to the store's product ID until a merge replaces
        /// defaultID.
        /// </summary>
        public StoreProduct(GoogleSkuInfo skuInfo)
        {
            this.price = skuInfo.price;
            this.description = skuInfo.description;
            this.name = skuInfo.title;
            this.defaultID = skuInfo.productId;
            this.androidID = skuInfo.productId;
        }

        /// <summary>
        /// Multi-line dump for logs and the test GUI. It shows defaultID, not the store-facing ID,
        /// and lists items only when the table exists.
        /// </summary>
        public override string ToString()
        {
            string value = string.Empty;
            value += "Name: " + name + "\n";
            value += "Description: " + description + "\n";
            value += "ID: " + defaultID + "\n";
            value += "Price: " + price + "\n";
            value += "Consumable: " + consumable + "\n";
            value += "Items: \n";

            // iterate through the dictionary using the Keys property
            if (items != null)
            {
                ICollection keyCollection = items.Keys;
                foreach (var key in keyCollection)
                {
                    value += "\t" + key.ToString() + " : " + items[key].ToString() + "\n";
                }
            }
            return value;
        }

        #endregion
    } // StoreProduct
} // Quavarel.Store

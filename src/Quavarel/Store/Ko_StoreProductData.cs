/*
 * Plain data record for a locally authored product, loaded from a JSON list, that converts itself
 * into a StoreProduct.
 */
using System.Collections.Generic;

namespace Quavarel.Store
{
    public class Ko_StoreProductData
    {
        public string defaultID;
        public string iOSID;
        public string androidID;
        public string webID;

        public string name;
        public string description;
        public bool consumable;

        public string priceDefault;
        public string priceMobile;
        public string priceWeb;
        public string priceStandalone;

        public List<string> itemNames = new List<string>();
        public List<string> itemValues = new List<string>();

        /// <summary>
        /// Copies the IDs, text and consumable flag, and uses priceMobile as the price. Items pair
        /// itemNames with itemValues by index, so itemValues must be at least as long as itemNames,
        /// and a repeated name makes Hashtable.Add throw.
        /// </summary>
        public virtual StoreProduct AsStoreProduct()
        {
            StoreProduct product = new StoreProduct();
            product.defaultID = defaultID;
            product.androidID = androidID;
            product.iOSID = iOSID;
            product.name = name;
            product.description = description;
            product.consumable = consumable;

            product.items = new System.Collections.Hashtable();
            product.price = priceMobile;
            for(int i = 0; i < itemNames.Count; i++)
            {
                product.items.Add(itemNames[i], itemValues[i]);
            }
            return product;
        }
    }
}

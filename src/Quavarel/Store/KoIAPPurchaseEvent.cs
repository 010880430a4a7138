/*
 * Turns a completed Unity IAP purchase into flat fields: the product IDs come from its definition,
 * and the price, currency and localized text come from its metadata. The constructor copies only
 * the parts that are present. When the event, the product, the definition or the metadata is null,
 * the matching fields keep their defaults.
 */
using UnityEngine.Purchasing;

namespace Quavarel.Store
{
    /// <summary>
    /// Data object containing localized properties needed for purchasing in game items using real money.
    /// </summary>
    public class KoIAPPurchaseEvent
    {
        public string masterIAPID;
        public string storeIAPID;
        /// <summary>
        /// Stays 0 when metadata is missing, so zero alone does not show whether price data
        /// arrived.
        /// </summary>
        public decimal revenue;
        public string currencyCode;
        public string localizedTitleID;
        public string localizedDescriptionID;
        public string localizedRevenue;

        /// <summary>
        /// Internal, so only code in this assembly can create instances.
        /// </summary>
        internal KoIAPPurchaseEvent() { }

        internal KoIAPPurchaseEvent(PurchaseEventArgs purchaseEvent) : this()
        {
            if (purchaseEvent != null && purchaseEvent.purchasedProduct != null)
            {
                if (purchaseEvent.purchasedProduct.definition != null)
                {
                    masterIAPID = purchaseEvent.purchasedProduct.definition.id;
                    storeIAPID = purchaseEvent.purchasedProduct.definition.storeSpecificId;
                }

                if (purchaseEvent.purchasedProduct.metadata != null)
                {
                    // Copies the numeric decimal price; localizedRevenue below keeps the store's
                    // preformatted price text alongside it.
                    revenue = purchaseEvent.purchasedProduct.metadata.localizedPrice;
                    localizedRevenue = purchaseEvent.purchasedProduct.metadata.localizedPriceString;
                    currencyCode = purchaseEvent.purchasedProduct.metadata.isoCurrencyCode;
                    localizedTitleID = purchaseEvent.purchasedProduct.metadata.localizedTitle;
                    localizedDescriptionID = purchaseEvent.purchasedProduct.metadata.localizedDescription;
                }
            }
        }
    }
}

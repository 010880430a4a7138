using System;

namespace Quavarel.Store
{
    /// <summary>
    /// A real-money transaction reported by the store, with its receipt and the product's store metadata.
    /// </summary>
    public class KoPurchaseEvent
    {
        public enum Kind
        {
            /// <summary>The player bought the product now.</summary>
            Purchase,

            /// <summary>The store re-delivered an earlier purchase.</summary>
            Restore,
        }

        #region Fields
        public string productMasterID;
        public string unmodifiedProductMasterID;
        public string productStoreID;
        public string transactionID;
        public DateTime? purchaseDate;
        public Kind kind;

        public string unityReceiptSource;
        public string receiptPayload;
        public string receiptJson;
        public string receiptSignature;

        public decimal metaLocalizedPrice;
        public string metaLocalizedPriceString;
        public string metaLocalizedTitle;
        public string metaLocalizedDescription;
        public string metaISOCurrencyCode;
        #endregion
    }
}

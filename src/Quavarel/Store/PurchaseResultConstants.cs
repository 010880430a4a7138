using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// The result codes of a purchase. Codes are grouped in families of a thousand:
    /// 1xxx are failures in the game (currency, items, server), 2xxx failures of the store.
    /// </summary>
    public static class PurchaseResultConstants
    {
        #region Codes
        public const int SUCCESSFUL = 0;

        public const int NOT_ENOUGH_CURRENCY = 1001;
        public const int INVALID_PURCHASE_ITEM = 1003;
        public const int SERVER_NOT_CONNECTED = 1102;

        public const int STORE_PURCHASE_FAILED = 2000;
        public const int STORE_NOT_INITIALIZED = 2001;
        public const int VALIDATION_FAILED = 2002;

        public const int UNKNOWN = 9999;
        #endregion

        private static readonly Dictionary<int, string> names = new Dictionary<int, string>()
        {
            { SUCCESSFUL, "Successful" },
            { NOT_ENOUGH_CURRENCY, "NotEnoughCurrency" },
            { INVALID_PURCHASE_ITEM, "InvalidPurchaseItem" },
            { SERVER_NOT_CONNECTED, "ServerNotConnected" },
            { STORE_PURCHASE_FAILED, "StorePurchaseFailed" },
            { STORE_NOT_INITIALIZED, "StoreNotInitialized" },
            { VALIDATION_FAILED, "ValidationFailed" },
            { UNKNOWN, "Unknown" },
        };

        #region Methods
        /// <summary>The name of a result code, or "Unknown".</summary>
        public static string GetResultCodeName(int resultCode)
        {
            string name;
            return names.TryGetValue(resultCode, out name) ? name : names[UNKNOWN];
        }

        /// <summary>True if both codes are of the same family (the same thousand).</summary>
        public static bool AreSameResultFamily(int lhs, int rhs)
        {
            return lhs / 1000 == rhs / 1000;
        }
        #endregion
    }
}

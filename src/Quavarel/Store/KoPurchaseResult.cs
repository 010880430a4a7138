namespace Quavarel.Store
{
    /// <summary>
    /// The outcome of a purchase (see <see cref="PurchaseResultConstants"/> for the codes).
    /// </summary>
    public class KoPurchaseResult
    {
        public enum Result
        {
            Successful,
            NotEnoughCurrency,
            Failed,
            StoreFailed,
        }

        #region Fields
        public int resultCode = PurchaseResultConstants.UNKNOWN;

        /// <summary>The currencies paid for the item.</summary>
        public Cost currencySpent;

        /// <summary>For a real-money purchase: the store's transaction and receipt.</summary>
        public string transactionID;
        public string receipt;
        #endregion

        #region Properties
        public bool IsSuccessful
        {
            get { return resultCode == PurchaseResultConstants.SUCCESSFUL; }
        }

        public Result result
        {
            get
            {
                if (IsSuccessful)
                    return Result.Successful;
                if (resultCode == PurchaseResultConstants.NOT_ENOUGH_CURRENCY)
                    return Result.NotEnoughCurrency;
                if (PurchaseResultConstants.AreSameResultFamily(resultCode, PurchaseResultConstants.STORE_PURCHASE_FAILED))
                    return Result.StoreFailed;
                return Result.Failed;
            }
        }
        #endregion
    }
}

namespace Quavarel.Store
{
    /// <summary>
    /// Checks that a real-money transaction is genuine before its item is given.
    /// </summary>
    public interface IPurchaseValidator
    {
        void ValidateTransaction(KoPurchaseEvent purchaseEvent, PurchaseValidationCallback callback);
    }
}

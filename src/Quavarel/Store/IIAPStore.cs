namespace Quavarel.Store
{
    /// <summary>
    /// The real-money store as the purchase manager sees it.
    /// </summary>
    public interface IIAPStore
    {
        bool IsInitialized { get; }

        KoIAPDefinition GetIAPDefinition(string masterIAPID);

        /// <summary>Starts buying the product; the outcome arrives as <see cref="KoBaseIAPStore.PRODUCT_PURCHASE_COMPLETED"/>.</summary>
        void StartPurchase(string productMasterID);

        void RestorePurchases(IAPPurchasesRestoredCallback callback = null);
    }
}

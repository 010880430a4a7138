namespace Quavarel.Store
{
    /// <summary>
    /// Invoked when the store has restored the player's earlier purchases.
    /// </summary>
    public delegate void IAPPurchasesRestoredCallback(bool successful);
}

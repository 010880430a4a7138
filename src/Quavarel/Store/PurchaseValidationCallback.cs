namespace Quavarel.Store
{
    /// <summary>
    /// Answer of an <see cref="IPurchaseValidator"/>: whether the transaction is valid, and why not.
    /// </summary>
    public delegate void PurchaseValidationCallback(bool successful, string reason);
}

namespace Quavarel.Store
{
    /// <summary>
    /// What the player has done with an item of the shop: the same counters as a purchase item's context.
    /// </summary>
    public class ShopItemContext : KoPurchaseItemContext
    {
    }
}

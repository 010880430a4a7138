using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// Answer of an <see cref="IPurchaseInventory"/>: the IDs of the bought items not yet given to the player.
    /// </summary>
    public delegate void GetPurchaseItemsCallback(IList<string> itemIDs);
}

using System.Collections;

namespace Quavarel.Store
{
    /// <summary>
    /// A record of the player's purchases kept outside the game (e.g. on the server), from which
    /// purchases that were paid but not given can be restored.
    /// </summary>
    public interface IPurchaseInventory
    {
        bool IsInitialized { get; }

        IEnumerator GetUnusedPurchaseItems(GetPurchaseItemsCallback callback = null);
    }
}

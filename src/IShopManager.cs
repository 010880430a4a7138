/*
 * Contract for a shop that starts purchases with an optional price scaler and callback, exposes
 * its UI manager, and scrolls to entries.
 */
using Quavarel.Store;
using Quavarel.UI;

public interface IShopManager
{
    void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null);
    bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }
    IUIManager UIManager { get; }
    void ScrollToObject(int indexOfParent, int indexOfSelf);
}

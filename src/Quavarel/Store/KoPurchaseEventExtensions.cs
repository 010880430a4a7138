/*
 * Adds GetPriceFromPlayFab to KoPurchaseEvent. It finds the PlayFab catalogue item by the event's
 * store-specific ID and returns that item's price under the given currency key.
 */
using Quavarel.Managers;
using Quavarel.Utils;

namespace Quavarel.Store
{
    public static class KoPurchaseEventExtensions
    {
        public static double? GetPriceFromPlayFab(this KoPurchaseEvent purchaseEvent, string currencyType = "RM")
        {
            double? result = null;

            if(KoPlayFabManager.Exists && KoPlayFabManager.Get.catalogueItems != null)
            {
                global::PlayFab.ClientModels.CatalogItem playFabItem = KoPlayFabManager.Get.FindCatalogueItem(purchaseEvent.productStoreID);
                uint cost = 0;

                KoLogger.Debug(string.Format("Looking for catalogue item `{0}`", purchaseEvent.productStoreID));

                // Prices are stored as whole hundredths, so a cost of 499 returns 4.99. The result
                // stays null when the catalogue is not downloaded, the item is missing or it has
                // no price under currencyType.
                if(playFabItem != null && playFabItem.VirtualCurrencyPrices != null && playFabItem.VirtualCurrencyPrices.TryGetValue(currencyType, out cost))
                {
                    result = cost / 100.0;

                    KoLogger.Debug(string.Format("Result is `{0}`", result));
                }
                else
                {
                    KoLogger.LogWarning("Could not infer price of item because PlayFab's definition does not include a RM cost (or doesn't exist)");
                }
            }
            else
            {
                KoLogger.LogWarning("Could not infer price of item because PlayFab hasn't downloaded the catalogue items");
            }

            return result;
        }
    }
}

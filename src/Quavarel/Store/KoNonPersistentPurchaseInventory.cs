/*
 * Keeps purchases in memory only. ValidateTransaction accepts every transaction and records its
 * store ID. GetUnusedPurchaseItems hands the recorded IDs to the callback once and then empties
 * the list.
 */
using Quavarel.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Store
{
    public sealed class KoNonPersistentPurchaseInventory : 
        KoSingletonManager<KoNonPersistentPurchaseInventory>, 
        IPurchaseInventory,
        IPurchaseValidator
    {
        [SerializeField]
        List<string> purchasedItemIDs = new List<string>();

        public bool IsInitialized { get { return true; } }

        public IEnumerator GetUnusedPurchaseItems(GetPurchaseItemsCallback callback)
        {
            if (callback != null)
            {
                callback.Invoke(purchasedItemIDs.AsReadOnly());
            }

            // AsReadOnly wraps the live list, so a callback that keeps the collection sees it
            // empty after this Clear.
            purchasedItemIDs.Clear();
            yield break;
        }

        public void ValidateTransaction(KoPurchaseEvent args, PurchaseValidationCallback callback)
        {
            purchasedItemIDs.Add(args.productStoreID);

            if (callback != null)
            {
                callback.Invoke(true, null);
            }
        }
    }
}

/*
 * Restores purchases from the player's PlayFab inventory. GetUnusedPurchaseItems fetches the
 * inventory items and handles each one that KoPurchaseManager accepts. An item with remaining uses
 * has each use consumed with a separate call. An item without uses gets a receipt added to
 * KoInventoryManager once. The item IDs gained this way go to the callback. PlayFabItemReceipt is
 * the receipt stored in KoInventoryManager, and its equality decides whether an item is already
 * owned.
 */
using System.Collections;
using System.Collections.Generic;

using PlayFab.ClientModels;

using Quavarel.Managers;
using Quavarel.Utils;
using System;
using UnityEngine;

namespace Quavarel.Store
{
    public class KoPlayFabInventory : IPurchaseInventory
    {
        [Serializable]
        public class PlayFabItemReceipt : IItem, IEquatable<PlayFabItemReceipt>
        {
            public string Name { get; set; }

            public string itemID;
            public string itemInstanceID;
            public DateTime? purchaseDate;
            public bool consumable;

            public int Size { get { return 0; } }

            public override bool Equals(object obj)
            {
                return (obj is PlayFabItemReceipt) ? Equals((PlayFabItemReceipt)obj) : base.Equals(obj);
            }
            
            /// <summary>
            /// Two receipts match when their instance IDs match. When this receipt is consumable, a
            /// matching item ID is also enough, so any instance of the same item counts as already
            /// owned.
            /// </summary>
            public bool Equals(PlayFabItemReceipt other)
            {
                bool value = (itemInstanceID == other.itemInstanceID);

                if (consumable)
                {
                    value |= (itemID == other.itemID);
                }

                return value;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// True only when KoInventoryManager, KoPlayFabManager, KoSerializationManager and KoLoader
        /// all exist, the player is logged in to PlayFab and the loader is not loading.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return 
                    Quavarel.Managers.KoSingletonManager<KoInventoryManager>.Exists &&
                    KoPlayFabManager.Exists &&
                    KoPlayFabManager.Get.IsLoggedIn &&
                    KoSerializationManager.Exists &&
                    KoLoader.Exists &&
                    !KoLoader.Get.IsLoading;
            }
        }
        
        public IEnumerator GetUnusedPurchaseItems(GetPurchaseItemsCallback callback = null)
        {
            IList<ItemInstance> inventoryItems = null;
            List<string> newItemIDs = new List<string>();

            // Waits for the inventory request to finish. On an error inventoryItems stays null, no
            // items are processed and the callback still receives an empty list.
            yield return KoPlayFabManager.Get.StartCoroutine(KoPlayFabManager.Get.ClientAPI.GetInventoryItems((items, error) =>
            {
                if (error == null)
                {
                    inventoryItems = items;
                }
            }));

            if (inventoryItems != null)
            {
                for (int i = 0; i < inventoryItems.Count; ++i)
                {
                    ItemInstance item = inventoryItems[i];
                    
                    // consumable is true when PlayFab gives no remaining-use count, which widens
                    // Equals to matching on item ID.
                    PlayFabItemReceipt receipt = new PlayFabItemReceipt()
                    {
                        itemID = item.ItemId,
                        itemInstanceID = item.ItemInstanceId,
                        purchaseDate = item.PurchaseDate,
                        consumable = !item.RemainingUses.HasValue
                    };

                    if (
                        KoPurchaseManager.Exists && 
                        KoPurchaseManager.Get.CanRestoreItemWithID(item.ItemId)
                    ) {
                        // If there's more than one usage... must consume all usages individually.
                        // If one of them fails, stop the loop and update the inventory with what was successful.
                        if (item.RemainingUses != null && item.RemainingUses.Value > 0)
                        {
                            bool didEncounterError = false;

                            // Consumes one use per request. With 3 remaining uses and every call
                            // succeeding, the item ID is added three times. A failure on the
                            // second call stops the loop after one ID.
                            for (int remainingUses = item.RemainingUses.Value; remainingUses > 0 && !didEncounterError; --remainingUses)
                            {
                                yield return KoPlayFabManager.Get.StartCoroutine(KoPlayFabManager.Get.ClientAPI.ConsumeInventoryItem(item.ItemInstanceId, 1, (usesRemaining, error) =>
                                {
                                    if (error == null)
                                    {
                                        newItemIDs.Add(item.ItemId);
                                    }
                                    else
                                    {
                                        didEncounterError = true;
                                    }
                                }));
                            }

                            // The receipt is added even when some consume calls failed, as long as
                            // an equal receipt is not already there.
                            if (!KoInventoryManager.Get.DoesItemExist(receipt))
                            {
                                KoInventoryManager.Get.AddItem(receipt);
                            }
                        }
                        // Otherwise we should assume the item has unlimited usages owned by the user... no consumption needed.
                        else if (!KoInventoryManager.Get.DoesItemExist(receipt))
                        {
                            // An item with no use count, or with zero uses, is reported only the
                            // first time its receipt enters the inventory.
                            KoInventoryManager.Get.AddItem(receipt);
                            newItemIDs.Add(item.ItemId);
                        }
                    }
                    else
                    {
                        KoLogger.LogError("Store", string.Format("[KoPlayFabInventory] Skipping restoring IAP `{0}` because KoPurchaseManager won't accept it", item.ItemId));
                    }
                }
            }

            if(callback != null)
            {
                callback(newItemIDs);
            }
        }
        
    }
}

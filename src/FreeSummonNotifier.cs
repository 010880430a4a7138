/*
 * Shows or hides its own GameObject as a badge. The badge is visible while the player has free
 * gacha rolls, or when an unseen shop item that needs a notification is available. Purchases,
 * location moves and enemy deaths rerun the free-roll check, and opening the shop reruns the
 * new-item check.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;


public class FreeSummonNotifier : KoBaseMonoBehaviour, IEventListener
{
    protected override void Start()
    {
        base.Start();

        KoEvents.RegisterEventListener("shopEntryItemPurchased", this, (_x) => {
            RefreshNotifier();
        });
        KoEvents.RegisterEventListener("LocationMoved", this, (_x) =>
        {
            RefreshNotifier();
        });
        KoEvents.RegisterEventListener("ENEMY_DIED", this, (_x) => {
            RefreshNotifier();
        });
        KoEvents.RegisterEventListener("SHOP_OPEN", this, (_x) => {
            CheckForNewItems();
        });

        RefreshNotifier();
        CheckForNewItems();
    }

    // Only display notifier if free rolls exist.
    public void RefreshNotifier()
    {
        if (PlayerInfo.Exists)
        {
            this.gameObject.SetActive(PlayerInfo.Get.TotalFreeGachasAvailable() > 0);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Checks to see if the player has seen/viewed all the active refreshable shop items.
    /// </summary>
    public void CheckForNewItems()
    {
        using (IEnumerator<ShopItemData> items = CatPurchaseManager.Get.ShopItems)
        {
            // For each item that does not qualify, RefreshNotifier runs and may hide the badge;
            // the first qualifying item shows it and stops the loop. With items [seen, unseen],
            // the first pass applies the free-roll check and the second shows the badge. With no
            // items nothing changes.
            while (items.MoveNext())
            {
                ShopItemData item = items.Current;

                if(!PlayerInfo.Get.seenShopID.Contains(item.id) && item.requiresNotification && item.CalculateAvailability())
                {
                    this.gameObject.SetActive(true);
                    break;
                }

                RefreshNotifier();
            }
        }
    }
}

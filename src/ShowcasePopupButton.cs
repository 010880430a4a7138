/*
 * A shop showcase button that shows a localized label, a title and one layout icon for its
 * showcase data, and when pressed either spawns the linked popup or switches the navigation tab.
 * Initialize must run first: it stores the data, subscribes Refresh to completed-purchase events
 * and sets the UI manager, and SpawnPopup and Refresh both read that stored data. After any
 * completed purchase, the button destroys its own GameObject if the showcased item has been bought
 * at least once.
 */
using UnityEngine;
using Quavarel;
using System.Collections.Generic;
using UnityEngine.UI
;
using Quavarel.UI;

public class ShowcasePopupButton : KoBaseMonoBehaviour, IEventListener
{
    public UIManager uiManager;
    public Text buttonText;
    public Text titleText;
    private ShopShowcaseData data;
    public List<Image> images = new List<Image>();

    public ShopShowcaseData ShowcaseData
    {
        get
        {
            return data;
        }
    }

    /// <summary>
    /// With null newData the earlier data and texts stay untouched, yet the listener is still
    /// registered and uiManager is still replaced, possibly by null.
    /// </summary>
    public void Initialize(ShopShowcaseData newData, UIManager newUiManager = null)
    {

        if (newData != null)
        {
            data = newData;
            if (buttonText != null)
            {
                if (!string.IsNullOrEmpty(data.buttonText))
                {
                    buttonText.text = CatLocalizationManager.Get.Translate(data.buttonText);
                }
                else
                {
                    buttonText.text = string.Empty;
                }
            }
            if (titleText != null)
            {
                if (!string.IsNullOrEmpty(data.titleLocalizationID))
                {
                    titleText.text = CatLocalizationManager.Get.Translate(data.titleLocalizationID);
                }
                else
                {
                    titleText.text = string.Empty;
                }
            }
            // Only the image whose index equals data.iconLayout gets the sprite and is shown. With
            // iconLayout 1 and three images, only images[1] is shown, and a layout outside the
            // list hides every image.
            for(int ii = 0; ii < images.Count; ii++)
            {
                if(images[ii] != null)
                {
                    if(ii == data.iconLayout)
                    {
                        Sprite sp = KoAssetLoader.LoadSpriteFromAtlas(data.spriteAtlasID, data.spriteID);
                        images[ii].sprite = sp;
                        images[ii].gameObject.SetActive(true);
                    }
                    else
                    {
                        images[ii].gameObject.SetActive(false);
                    }
                }
            }
        }

        // Listen for purchases
        KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);

        this.uiManager = newUiManager;
    }

    private void Refresh(EventParamsInfo epi)
    {
        // The event parameters are ignored; the check reads the stored item's purchase count.
        if (CatPurchaseManager.Get.GetPurchaseItemContext(data.ShopItem.PurchaseItem).timesPurchased > 0)
        {
            GameObject.Destroy(gameObject);
        }
    }

    public void SpawnPopup()
    {
        if (data != null)
        {
            if (!string.IsNullOrEmpty(data.prefab))
            {
                // The last-seen time and click event are recorded only when the popup is actually
                // allowed to spawn.
                if(!Catastrophe.GlobalUI.Get.IsUIDisabled && Catastrophe.GlobalUI.Get.RequestSpawnPopupPermission())
                {
                    Catastrophe.PlayerInfo.Get.storeItemLastSeenTime[data.id] = Catastrophe.MainGame.GameNow;
                    KoEvents.DispatchEvent("ui_clicked_store_side_button", data.id);

                    // With no manager given to Initialize, the global fullscreen UI spawns the
                    // popup.
                    if (uiManager)
                    {
                        uiManager.Spawn(data.prefab, data.shopItemId, data.descriptionLocalizationID, data.Value);
                    }
                    else
                    {
                        Catastrophe.GlobalUI.Get.FullscreenUI.Spawn(data.prefab, data.shopItemId, data.descriptionLocalizationID, data.Value);
                    }
                }
            }
            else if(data.tab != null && data.tab.Value == 4)
            {
                // Without a prefab, only tab value 4 leads anywhere, opening that tab on the shop
                // item's category.
                Catastrophe.NavigationMenuManager.Get.ChangeTabsWithArgs(data.tab.Value, CatPurchaseManager.Get.GetShopItemData(data.shopItemId).category);
            }
        }
    }
}

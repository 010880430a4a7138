/*
 * Fills a shop panel from the owning WelcomeBack's shopData: Initialize stores the owner, and
 * every later call reads ShopData through it. Refresh sets the three optional texts, the
 * remaining-time label built from GetShopReplacements, the timer's visibility and the image.
 * GoToStore stores the landing box, dispatches an open-panel event and closes the owner with its
 * animation.
 */
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WelcomePanelShop : KoBaseMonoBehaviour
{
	[Header( "Shop" )]
	[SerializeField] protected Text timeRemainingLabel = null;
    [SerializeField] protected Image shopImage = null;
    [SerializeField] protected GameObject timeRemainingRoot = null;

    [SerializeField] protected Text shopLeftText = null;
    [SerializeField] protected Text shopCenterText = null;
    [SerializeField] protected Text shopRightText = null;

    protected Catastrophe.WelcomeBack owner = null;

    // Remember the screen that owns this panel
    public void Initialize( Catastrophe.WelcomeBack owner )
    {
        this.owner = owner;
    }

    /// <summary>
    /// Dereferences owner, so it throws a NullReferenceException if Initialize has not run; Refresh
    /// and GetShopReplacements assume it has.
    /// </summary>
    public WelcomeShopData ShopData { get { return owner.shopData; } }

    // Go to the store
    public void GoToStore()
    {
        // The static landing ID is set before the event is dispatched, so it is already in place
        // when the event goes out.
        LandingPopup.autoOpenLandingEntity = ShopData.landingBoxID;
        KoEvents.DispatchEvent( "dialogueOpenPanel", "3" );
        owner.AnimateAndClose();
    }

    // Refresh the shop panel
    public void Refresh()
    {
        if ( ShopData != null )
        {
            Dictionary<string, string> replacements = GetShopReplacements();

            // Each text is overwritten only when its ID is set; an empty ID keeps the label's
            // current text.
            if ( shopLeftText != null && !string.IsNullOrEmpty( ShopData.leftTextID ) )
            {
                shopLeftText.text = CatLocalizationManager.Get.Translate( ShopData.leftTextID );
            }

            if ( shopCenterText != null && !string.IsNullOrEmpty( ShopData.centerTextID ) )
            {
                shopCenterText.text = CatLocalizationManager.Get.Translate( ShopData.centerTextID );
            }

            if ( shopRightText != null && !string.IsNullOrEmpty( ShopData.rightTextID ) )
            {
                shopRightText.text = CatLocalizationManager.Get.Translate( ShopData.rightTextID );
            }

            // Update time remaining for shop
            if ( timeRemainingLabel != null )
            {
                timeRemainingLabel.text = CatLocalizationManager.Get.TranslateWithReplacements( "welcome_store_duration", replacements );
            }
            if ( timeRemainingRoot != null )
            {
                // The timer root is hidden when the shop has no time window; the label is still
                // written, with zero values.
                timeRemainingRoot.SetActive( ShopData.TimeWindow != null );
            }

            // Update shop image
            if ( shopImage != null )
            {
                Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas( "Art/WelcomeBackScreen/ui_atlas_welcome_back", ShopData.spriteID );
                if ( sprite != null )
                {
                    shopImage.sprite = sprite;
                }
            }
        }
    }

    // Get replacements for shop entries
    protected virtual Dictionary<string, string> GetShopReplacements()
    {
        KoTimeWindow timeWindow = ShopData.TimeWindow;
        System.TimeSpan timeRemaining = new System.TimeSpan();
        // Without a window the remaining time stays zero.
        if ( timeWindow != null )
        {
            timeRemaining = timeWindow.TimeRemaining( KoTimeManager.CachedNow );
        }

        string days = timeRemaining.Days.ToString( "N0" );
        string hours = timeRemaining.Hours.ToString( "N0" );
        // TotalHours is fractional and rounded by N0: 1 day 5 h 20 m gives days "1", hours "5" and
        // totalHours "29"; minutes and seconds are zero-padded, so 5 becomes "05".
        string totalHours = timeRemaining.TotalHours.ToString( "N0" );
        string minutes = timeRemaining.Minutes.ToString( "D2" );
        string seconds = timeRemaining.Seconds.ToString( "D2" );
        string contextualTime = string.Empty;

        // Figure out which time string to use
        if ( timeRemaining.Days > 0 )
        {
            contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_days_remaining", "days", days );
        }
        else if ( timeRemaining.Hours > 0 )
        {
            contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_hours_remaining", "hours", hours );
        }
        else if ( timeRemaining.Minutes > 0 )
        {
            contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_minutes_remaining", "minutes", minutes );
        }
        else if ( timeRemaining.Seconds > 0 )
        {
            contextualTime = CatLocalizationManager.Get.TranslateWithReplacements( "shop_seconds_remaining", "seconds", seconds );
        }

        return new Dictionary<string, string>()
        {
            { "days", days },
            { "totalHours", totalHours },
            { "hours", hours },
            { "minutes", minutes },
            { "seconds", seconds },
            { "contextualTime", contextualTime },
        };
    }
}

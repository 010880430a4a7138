using System;
using Catastrophe;
using Newtonsoft.Json;
using Quavarel;
using Quavarel.Store;

/// <summary>
/// A row of StaticData/ShopItems: how an item shows in the shop, and the purchase item it sells.
/// </summary>
[Serializable]
public class ShopItemData
{
    public string id;
    public ShopCategory category;
    public string purchaseItemID;
    public string titleLoc;
    public string descriptionLoc;
    public string toolTipID;
    public string atlasID;
    public string spriteID;
    public string purchaseAtlasID;
    public string purchaseSpriteID;
    public string bgAtlasID;
    public string bgSpriteID;
    public string prefabID;
    public string windowID;
    public string scaleCurve;
    public int spreadsheetRow;
    public int billboardIndex;
    public bool requiresAd;
    public double? adCooldownMinutes;
    public double? minimumHoursPlayed;
    public double? maximumHoursPlayed;
    public bool requiresNotification;
    public bool isVisibleAfterPurchase;
    public int row;
    public bool hasPurchaseResultPopup;

    /// <summary>The purchase item this row sells.</summary>
    [JsonIgnore]
    public KoPurchaseItem PurchaseItem
    {
        get { return string.IsNullOrEmpty(purchaseItemID) ? null : CatPurchaseManager.Get.GetPurchaseItem(purchaseItemID); }
    }

    /// <summary>The window in which the item is sold, if it has one.</summary>
    [JsonIgnore]
    public KoTimeWindow TimeWindow
    {
        get { return CatPurchaseManager.Get.GetTimeWindow(windowID); }
    }

    /// <summary>
    /// Whether the item shows in the shop now: its window is open, the player has played the hours it asks for,
    /// and it is not a one-time item already bought (unless it stays visible after purchase).
    /// </summary>
    public bool CalculateAvailability()
    {
        KoTimeWindow window = TimeWindow;
        if (window != null && !window.IsActive(MainGame.GameNow))
            return false;

        double hoursPlayed = PlayerInfo.Get.totalMinutesPlayed / 60.0;
        if (minimumHoursPlayed.HasValue && hoursPlayed < minimumHoursPlayed.Value)
            return false;
        if (maximumHoursPlayed.HasValue && hoursPlayed > maximumHoursPlayed.Value)
            return false;

        KoPurchaseItem item = PurchaseItem;
        bool boughtOnce = item != null && item.PurchaseType == "NonConsumable" && CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(purchaseItemID);
        return !boughtOnce || isVisibleAfterPurchase;
    }

    public ShopItemData Clone()
    {
        return (ShopItemData)MemberwiseClone();
    }
}

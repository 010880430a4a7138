using System;
using Newtonsoft.Json;

/// <summary>
/// A row of StaticData/ShopShowcases: a side button that shows off a shop item, opening its popup or the shop tab.
/// </summary>
[Serializable]
public class ShopShowcaseData
{
    public string id;
    public string shopItemId;
    public string buttonText;
    public string titleLocalizationID;
    public string descriptionLocalizationID;
    public int iconLayout;
    public string spriteAtlasID;
    public string spriteID;
    public string prefab;
    public int? tab;
    /// <summary>The item's price before the offer, shown struck out by the popup.</summary>
    public string Value;

    [JsonIgnore]
    public ShopItemData ShopItem
    {
        get { return CatPurchaseManager.Get.GetShopItemData(shopItemId); }
    }
}

using System;
using Newtonsoft.Json;
using Quavarel;
using Quavarel.Store;

namespace Catastrophe
{
    /// <summary>
    /// An entry of the landing popup (the offers shown on arrival): its prefab, art, texts, rarity,
    /// the purchase item its button buys and the window in which it shows.
    /// </summary>
    [Serializable]
    public class LandingData
    {
        public string id;
        public string prefab;
        public bool isVisible;
        public string windowID;
        public string backgroundSprite;
        public string boxSprite;
        public string iconSprite;
        public CatRarity rarity;
        public string singleItemID;
        public int buttonSize;
        public string titleTextID;
        public string descTextID;
        public string buttonTextID;

        [JsonIgnore]
        public KoTimeWindow Window
        {
            get { return CatPurchaseManager.Get.GetTimeWindow(windowID); }
        }

        [JsonIgnore]
        public KoPurchaseItem SingleItem
        {
            get { return string.IsNullOrEmpty(singleItemID) ? null : CatPurchaseManager.Get.GetPurchaseItem(singleItemID); }
        }
    }
}

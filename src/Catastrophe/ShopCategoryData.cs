using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/ShopCategories: a category's title, how many items it shows, and for the older shop screen (TabShop) its prefab and items.
    /// </summary>
    [Serializable]
    public class ShopCategoryData
    {
        public ShopCategory category;
        public string titleLoc;
        public int? maximumVisibleItems;
        public string prefabID;
        public List<string> shopItemIDs = new List<string>();

        /// <summary>The title's localization key under the name the older shop screen reads.</summary>
        public string titleLocalizationID { get { return titleLoc; } }
    }
}

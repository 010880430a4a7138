using System;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/ShopCategories: a category's title and how many items it shows.
    /// </summary>
    [Serializable]
    public class ShopCategoryData
    {
        public ShopCategory category;
        public string titleLoc;
        public int? maximumVisibleItems;
    }
}

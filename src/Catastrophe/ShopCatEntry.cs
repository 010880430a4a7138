namespace Catastrophe
{
    /// <summary>
    /// A shop item that sells a cat; the cat entries of a shop row are linked in a ring to browse them.
    /// </summary>
    public class ShopCatEntry : ShopItemEntry
    {
        public ShopCatEntry Previous { get; set; }
        public ShopCatEntry Next { get; set; }
    }
}

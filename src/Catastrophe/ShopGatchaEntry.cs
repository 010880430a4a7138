namespace Catastrophe
{
    /// <summary>
    /// A summon box sold as a shop item; a cat card opened from it browses the box's cats.
    /// </summary>
    public class ShopGatchaEntry : ShopItemEntry
    {
    }
}

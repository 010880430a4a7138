namespace Catastrophe
{
    /// <summary>
    /// The pages that the navigation menu opens by index; the store page takes the shop category to show.
    /// </summary>
    public enum NavigationMenu
    {
        Battle = 0,
        Heroes = 1,
        Quests = 2,
        Summon = 3,
        StoreSubPage = 4,
    }
}

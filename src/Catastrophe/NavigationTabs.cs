namespace Catastrophe
{
    /// <summary>
    /// The tabs of the bottom navigation menu, by their index in it (<see cref="NavigationMenuManager.ForceChangeTabs"/>).
    /// </summary>
    public enum NavigationTabs
    {
        Battle = 0,
        Heroes = 1,
        Quests = 2,
        Summon = 3,
        Store = 4,
    }
}

namespace CatGame.Modules
{
    /// <summary>
    /// The tabs of the bottom navigation menu, by their index in it.
    /// </summary>
    public enum TabType
    {
        Battle = 0,
        Heroes = 1,
        Quests = 2,
        Summon = 3,
        Store = 4,
    }
}

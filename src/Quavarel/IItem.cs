namespace Quavarel
{
    /// <summary>
    /// An item of the player's inventory (<see cref="Managers.KoInventoryManager"/>).
    /// </summary>
    public interface IItem
    {
        string Name { get; }

        int Size { get; }
    }
}

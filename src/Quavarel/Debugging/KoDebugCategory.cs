namespace Quavarel.Debugging
{
    /// <summary>
    /// The panels of the debugger, in the order of its category panels.
    /// </summary>
    public enum KoDebugCategory
    {
        Buttons,
        MultiSelect,
        Shop,
        Console,
        Inventory,
        Snapshots
    }
}

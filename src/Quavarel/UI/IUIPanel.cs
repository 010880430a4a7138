namespace Quavarel.UI
{
    /// <summary>
    /// Marks a UI entity as a panel.
    /// </summary>
    public interface IUIPanel : IUIEntity
    {
    }
}

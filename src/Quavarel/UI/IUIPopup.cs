namespace Quavarel.UI
{
    /// <summary>
    /// Marks a UI entity as a popup.
    /// </summary>
    public interface IUIPopup : IUIEntity
    {
    }
}

namespace Quavarel.UI
{
    /// <summary>
    /// How the screen behind a popup is blocked while the popup is open.
    /// </summary>
    public enum PopupBlockMode
    {
        None,
        Shade,
        Blur50,
        Fullscreen,
    }
}

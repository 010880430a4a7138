namespace Quavarel.UI
{
    /// <summary>
    /// The kinds of UI entities; each kind has its own root and list in the <see cref="UIManager"/>.
    /// </summary>
    public enum UIEntityType
    {
        Panel,
        Popup,
        Tab,
    }
}

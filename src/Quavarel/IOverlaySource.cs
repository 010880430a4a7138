namespace Quavarel
{
    /// <summary>
    /// Serves data overlays: JSON that amends the static data tables, by overlay key.
    /// </summary>
    public interface IOverlaySource
    {
        string GetDataOverlay(string key);
    }
}

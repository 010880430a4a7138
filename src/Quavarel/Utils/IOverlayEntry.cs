namespace Quavarel.Utils
{
    /// <summary>
    /// A row of the data overlay editor: it edits one overlay record.
    /// </summary>
    public interface IOverlayEntry
    {
        bool IsValid { get; }

        /// <summary>
        /// Typed as object so one row interface can carry any kind of overlay record.
        /// </summary>
        object Data { get; set; }
    }
}

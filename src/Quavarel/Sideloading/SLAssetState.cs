/*
 * The stages of a sideloaded file's download, as held in SLAssetContext.state.
 */
namespace Quavarel.Sideloading
{
    public enum SLAssetState
    {
        UnknownFile,
        NeedsDownload,
        PendingDownload,
        Downloading,
        Downloaded,
        Error
    }
}

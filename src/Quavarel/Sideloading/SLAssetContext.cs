using System;

namespace Quavarel.Sideloading
{
    /// <summary>
    /// The download state of one sideloaded file.
    /// </summary>
    public class SLAssetContext : IComparable<SLAssetContext>
    {
        public readonly string assetID;
        public SLAssetState state;
        public float progress;
        public SLAssetMetaData metaData;

        public SLAssetContext(string assetID)
        {
            this.assetID = assetID;
        }

        /// <summary>
        /// Orders by asset id, so that downloads run in a stable order.
        /// </summary>
        public int CompareTo(SLAssetContext other)
        {
            return other == null ? 1 : string.CompareOrdinal(assetID, other.assetID);
        }
    }
}

using System;
using System.Collections.Generic;

namespace Quavarel.Sideloading
{
    /// <summary>
    /// A catalogue's entry for a file: its id, where to download it, its hash and how it is treated.
    /// </summary>
    [Serializable]
    public struct SLAssetMetaData
    {
        public string id;
        public string url;
        public string hash;
        public string assetType;
        public SLAssetFlags flags;

        /// <summary>
        /// The platforms the file is for; none means every platform.
        /// </summary>
        public List<string> platforms;

        public bool IsSupportedPlatform()
        {
            return platforms == null || platforms.Count == 0 || platforms.Contains(Constants.devicePlatform);
        }
    }
}

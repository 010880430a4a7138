using System.Collections.Generic;

namespace Quavarel.Sideloading
{
    /// <summary>
    /// A downloaded list of sideloadable files; an entry of type catalogue points to a further catalogue.
    /// </summary>
    public class SLCatalogue
    {
        public List<SLAssetMetaData> files = new List<SLAssetMetaData>();
    }
}

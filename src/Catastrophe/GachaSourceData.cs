using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/GachaSources: a pool of weighted rewards that summon boxes draw from.
    /// </summary>
    [Serializable]
    public class GachaSourceData
    {
        public string id;
        public List<GachaEntryData> entries = new List<GachaEntryData>();
    }
}

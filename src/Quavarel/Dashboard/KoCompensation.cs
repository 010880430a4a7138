using System.Collections.Generic;

namespace Quavarel.Dashboard
{
    /// <summary>
    /// A compensation granted to the player from the dashboard: the rewards it gives.
    /// </summary>
    public class KoCompensation
    {
        public uint guid;
        public List<KoReward> rewards = new List<KoReward>();
    }
}

using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A code the player can redeem once (a row of the redeem codes table) for its rewards, while its time window is open.
    /// </summary>
    public class KoRedeemCodeData
    {
        public string id;
        public string windowID;
        public List<KoReward> rewards = new List<KoReward>();
    }
}

using System;

namespace Quavarel.Store
{
    /// <summary>
    /// What the player has done with a purchase item: how often and when it was bought and looked at.
    /// </summary>
    public class KoPurchaseItemContext
    {
        public int timesPurchased;
        public int timesInteracted;
        public DateTime lastTimePurchased;
        public DateTime lastTimeInteracted;
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavarel.Store
{
    /// <summary>
    /// Something the player can buy (a row of the purchase items table): its cost and the rewards it gives.
    /// </summary>
    public class KoPurchaseItem : IPurchasable
    {
        #region IPurchasable
        public string ID { get; set; }

        /// <summary>"Consumable" or "NonConsumable".</summary>
        public string PurchaseType { get; set; }

        public string AnalyticsContext { get; set; }

        public List<KoReward> Rewards { get; set; } = new List<KoReward>();

        public Cost UnmodifiedCost { get; set; } = new Cost();
        #endregion

        #region Properties
        public KoPurchaseRewardBehaviour RewardBehaviour { get; set; }

        /// <summary>For <see cref="KoPurchaseRewardBehaviour.RepeatableByDate"/>: the number of days the rewards can be claimed.</summary>
        public double Scope { get; set; }

        /// <summary>The item of the first reward.</summary>
        [JsonIgnore]
        public string FirstItem
        {
            get { return (Rewards != null && Rewards.Count > 0) ? Rewards[0].Item : null; }
        }

        /// <summary>The quantity of the first reward.</summary>
        [JsonIgnore]
        public double FirstQuantity
        {
            get { return (Rewards != null && Rewards.Count > 0) ? Rewards[0].Quantity : 0; }
        }
        #endregion
    }
}

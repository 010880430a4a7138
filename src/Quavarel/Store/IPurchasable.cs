using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Quavarel.Store
{
    // This is the interface that should be implemented by any class that wants to support
    // a prospect of purchase
    public interface IPurchasable
    {
		// Unique identifier for this purchasable
		string ID { get; }

        // The purchase type, usually defined as the store name - see CatStoreManager.cs
        string PurchaseType { get; }

        // The context that is going to be sent out with each analytic event
        string AnalyticsContext { get; }

        // Rewards that are going to be given to the user on successful purchase
        List<KoReward> Rewards { get; }

        // The unmodified base cost of this product
        Cost UnmodifiedCost { get; }
    }
}

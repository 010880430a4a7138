using System.Collections.Generic;

namespace Quavarel.Analytics
{
    /// <summary>
    /// A service that <see cref="KoAnalytics"/> sends the game's analytics to.
    /// </summary>
    public interface IAnalyticDestination
    {
        /// <summary>A disabled destination is not registered.</summary>
        bool IsDisabled { get; }

        AnalyticResult LogCustomEvent(string eventName, Dictionary<string, object> eventData);

        AnalyticResult SetProfileAttribute(AnalyticProfileAttributes attribute, object value);

        AnalyticResult SetCustomProfileAttribute(string attribute, object value);

        AnalyticResult LogRevenueTransaction(Store.KoPurchaseEvent purchaseEvent);
    }
}

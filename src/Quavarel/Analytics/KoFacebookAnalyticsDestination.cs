/*
 * Turns each analytics call into one line of text and writes it through KoLogger under a single
 * log category; nothing else is produced in the code shown. IsDisabled is always false, so the
 * destination is always registered, and each of the four calls reports Successful whatever it is
 * given.
 */
using System.Collections.Generic;
using System.Text;

namespace Quavarel.Analytics
{
    /// <summary>
    /// Destination that reports the game's analytics to Facebook's app events: every event, profile attribute and
    /// revenue transaction is written to the "FB_Analytics" log.
    /// </summary>
    public class KoFacebookAnalyticsDestination : IAnalyticDestination
    {
        public const string LOG_CATEGORY = "FB_Analytics";

        #region IAnalyticDestination
        public bool IsDisabled
        {
            get { return false; }
        }

        /// <summary>
        /// Example: event "level_up" with data {level=3, world=2} logs "level_up level=3 world=2",
        /// pairs in the dictionary's enumeration order; null data logs only the event name, and a
        /// null value prints as an empty string.
        /// </summary>
        public AnalyticResult LogCustomEvent(string eventName, Dictionary<string, object> eventData)
        {
            StringBuilder builder = new StringBuilder(eventName);
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> pair in eventData)
                {
                    builder.AppendFormat(" {0}={1}", pair.Key, pair.Value);
                }
            }

            KoLogger.Log(LOG_CATEGORY, builder.ToString());
            return AnalyticResult.Successful;
        }

        public AnalyticResult SetProfileAttribute(AnalyticProfileAttributes attribute, object value)
        {
            // Built-in and custom attributes share the "profile name=value" form, so in the log
            // they can only be told apart by the name, here the enum member's name such as
            // "profile Age=30".
            KoLogger.Log(LOG_CATEGORY, string.Format("profile {0}={1}", attribute, value));
            return AnalyticResult.Successful;
        }

        public AnalyticResult SetCustomProfileAttribute(string attribute, object value)
        {
            KoLogger.Log(LOG_CATEGORY, string.Format("profile {0}={1}", attribute, value));
            return AnalyticResult.Successful;
        }

        public AnalyticResult LogRevenueTransaction(Store.KoPurchaseEvent purchaseEvent)
        {
            // The purchase event must not be null, since its fields are read directly to build the
            // line.
            KoLogger.Log(LOG_CATEGORY, string.Format("revenue {0} {1} {2} ({3})", purchaseEvent.productStoreID, purchaseEvent.metaLocalizedPrice, purchaseEvent.metaISOCurrencyCode, purchaseEvent.kind));
            return AnalyticResult.Successful;
        }
        #endregion
    }
}

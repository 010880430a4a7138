/*
 * Buffers integer player statistics and posts them in batches to a PlayFab cloud script.
 * SetCustomProfileAttribute converts each value to int and queues it only when it differs from the
 * last value queued for that name. The Heartbeat coroutine, started in Start, checks every 30
 * seconds; if CatPlayFabManager exists and anything is queued, it sends the whole request and
 * replaces it with an empty one. Queued statistics stay pending across heartbeats until the
 * manager exists. Custom events, profile attributes and revenue are reported as not supported.
 */
namespace Quavarel.Analytics
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Quavarel.Managers;


    [AutoImport(typeof(KoAnalytics))]
    public class KoPlayFabAnalyticDestination : KoBaseMonoBehaviour, IAnalyticDestination
    {
        /// <summary>
        /// Payload handed to the cloud script; it holds at most one entry per statistic name, and
        /// the latest value wins.
        /// </summary>
        protected class PostPlayerStatisticsRequest
        {
            public List<Statistic> statistics = new List<Statistic>();

            public void AddStatistic(string statisticName, int value)
            {
                bool hasFoundStatistic = false;
                for (int i = 0; i < this.statistics.Count; ++i)
                {
                    Statistic statistic = this.statistics[i];
                    if (statistic.statisticName == statisticName)
                    {
                        // Statistic is a struct, so the copy is changed and then written back into
                        // the list; without that store the update would be lost.
                        statistic.value = value;
                        this.statistics[i] = statistic;
                        hasFoundStatistic = true;
                        break;
                    }
                }

                // A name not yet in the batch is appended, so list order follows first use.
                if (!hasFoundStatistic)
                {
                    this.statistics.Add(new Statistic()
                    {
                        statisticName = statisticName,
                        value = value,
                    });
                }
            }

            public struct Statistic
            {
                public string statisticName;
                public int value;
            }
        }

        /// <summary>
        /// Inspector switch; when off, attributes are neither queued nor sent, and IsDisabled
        /// reports true.
        /// </summary>
        public bool postPlayerStatistics;

        public bool IsDisabled { get { return !this.postPlayerStatistics; } }

        protected PostPlayerStatisticsRequest postPlayerRequest = new PostPlayerStatisticsRequest();
        /// <summary>
        /// Last value queued per attribute name, updated when the value is queued rather than when
        /// it is posted; a missing name reads as 0.
        /// </summary>
        protected Dictionary<string, int> lastPostedStatisticValue = new Dictionary<string, int>();

        protected override void Start()
        {
            base.Start();
            this.StartCoroutine(this.Heartbeat());
        }

        public AnalyticResult LogCustomEvent(string eventName, Dictionary<string, object> eventData)
        {
            return (AnalyticResult.NotSupported);
        }

        public AnalyticResult SetProfileAttribute(AnalyticProfileAttributes attribute, object value)
        {
            return (AnalyticResult.NotSupported);
        }

        public AnalyticResult SetCustomProfileAttribute(string attribute, object value)
        {
            AnalyticResult result = AnalyticResult.NoConnection;
            if (this.postPlayerStatistics)
            {
                int lastValue = 0;
                // Follows Convert rules: a numeric string is parsed, a double is rounded to
                // nearest with halves to even (2.5 becomes 2), and a value that cannot convert
                // throws.
                int valueInt = System.Convert.ToInt32(value);
                this.lastPostedStatisticValue.TryGetValue(attribute, out lastValue);
                // Because a missing entry reads as 0, a first value of 0 is never queued. Setting
                // 5 then 5 queues once, and 5 then 7 replaces the batched 5 with 7 if it has not
                // yet been sent.
                if (valueInt != lastValue)
                {
                    this.lastPostedStatisticValue[attribute] = valueInt;
                    this.postPlayerRequest.AddStatistic(attribute, valueInt);
                }
                // Reports success even when the value was unchanged and nothing was queued.
                result = AnalyticResult.Successful;
            }
            else
            {
                result = AnalyticResult.Unknown;
            }

            return (result);
        }

        public AnalyticResult LogRevenueTransaction(Store.KoPurchaseEvent purchaseEvent)
        {
            return (AnalyticResult.NotSupported);
        }

        protected IEnumerator Heartbeat()
        {
            while (true)
            {
                if (CatPlayFabManager.Exists)
                {
                    if (this.postPlayerRequest.statistics.Count > 0)
                    {
                        KoLogger.Log("Analytics", string.Format("[KoPlayFabAnalyticDestination] Sending {0} custom attributes", this.postPlayerRequest.statistics.Count));
                        CatPlayFabManager.Get.RunCloudScript("PostPlayerStatistic", this.postPlayerRequest);

                        // The sent object is left untouched, and a new empty one collects later
                        // statistics.
                        this.postPlayerRequest = new PostPlayerStatisticsRequest();
                    }
                }
                // Checked every 30 seconds, so a value can wait up to that long before it is sent.
                yield return new WaitForSeconds(30);
            }
        }
    }
}

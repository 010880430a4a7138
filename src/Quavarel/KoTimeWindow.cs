using Quavarel;
using Quavarel.Utils;
using System;

namespace Quavarel
{
	/// <summary>
	/// A class that represents a time period in space and time. It can be used to model
	/// things that only happen at a certain time of the year or during a specific timeframe
	/// </summary>
	public class KoTimeWindow : IMergable<KoTimeWindow>
	{
		#region Fields
        public string id;
        public bool requiresInternet;
        public bool isUsable;

		/// <summary>
		/// Start of this window
		/// </summary>
		public DateTime? startDate;

		/// <summary>
		/// End of this window.
		/// </summary>
		public DateTime? endDate;

		/// <summary>
		/// How long this window will be active within every period period
		/// </summary>
		public int duration;

		/// <summary>
		/// The duration of each period in this window.
		/// </summary>
		public int period;
        #endregion

        #region Special
        public KoTimeWindow()
        {

        }
        #endregion
        #region IMergable
        public bool IsMergableWith(KoTimeWindow rhs)
        {
            // Windows match by id alone, and null is never mergeable.
            return rhs != null && rhs.id == this.id;
        }

        /// <summary>
        /// Returns a fresh copy of rhs, so none of this instance's values survive the merge. A null
        /// rhs gives null.
        /// </summary>
        public KoTimeWindow MergeWith(KoTimeWindow rhs)
        {
            KoTimeWindow merger = null;
            if(rhs != null)
            {
                merger = new KoTimeWindow();

                merger.id = rhs.id;
                merger.requiresInternet = rhs.requiresInternet;
                merger.isUsable = rhs.isUsable;
                merger.startDate = rhs.startDate;
                merger.endDate = rhs.endDate;
                merger.duration = rhs.duration;
                merger.period = rhs.period;
            }

            return merger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Find the start of a period (defined by the current window) that includes the an input DateTime.
        /// </summary>
        /// <param name="now">Any DateTime</param>
        /// <returns>The start of a time window that includes the input DateTime</returns>
        public DateTime GetCurrentPeriodStart(DateTime now)
        {
            // default(DateTime) is returned when there is no startDate.
            DateTime windowStart = new DateTime();

            // If the start date is valid, we can calculate the current period
            if(startDate.HasValue)
            {
                // The start of the active period is calculated by iterating 
                // the initial window start until we reach the period containing "now"
                DateTime currentWindowStart = startDate.Value;
                // period and duration are counted in whole days.
                TimeSpan periodSpan = new TimeSpan(this.period, 0, 0, 0);

                // Steps forward while the next start is still before now. For example, start Jan 1
                // with period 7 and now Jan 16 gives Jan 15. A period of 0 or less keeps the start
                // and avoids an endless loop. If now is before startDate, startDate is returned.
                while(currentWindowStart + periodSpan < now && this.period > 0)
                {
                    currentWindowStart += periodSpan;
                }

                windowStart = currentWindowStart;
            }

            return windowStart;
        }

		/// <summary>
		/// Find the end of a period (defined by the current window) that includes the an input DateTime.
		/// </summary>
		/// <param name="now">Any DateTime</param>
		/// <returns>The end of a time window that includes the input DateTime</returns>
		public DateTime GetCurrentPeriodEnd(DateTime now)
		{
			// If we don't have a duration then perhaps this window is defined by dates
			if(this.duration == 0 && this.endDate.HasValue)
				return this.endDate.Value;

			// However, if we're here, we do have a duration
			if(this.startDate.HasValue && this.duration != 0)
				return this.GetCurrentPeriodStart(now) + new TimeSpan(this.duration, 0, 0, 0);

			// An endDate is only reached here when duration is nonzero but startDate is missing.
			if(this.endDate.HasValue)
				return this.endDate.Value;

			// Neither dates nor a duration define an end, so TimeRemaining comes out hugely
			// negative.
			return new DateTime();
		}

        /// <summary>
        /// Determines if this time window is active.
        /// </summary>
        /// <param name="now">The time we want to check for. Typically this is DateTime.Now</param>
        /// <returns>True if the time window is active, false otherwise</returns>
        public bool IsActive(DateTime now)
        {
            bool isTimeActive = false;
				
            if(this.isUsable)
            {
                if(!this.startDate.HasValue || now >= startDate.Value)
                {
                    if(!this.endDate.HasValue || now < endDate.Value)
                    {
                        // With a period, now must also fall inside the current slice of duration
                        // days. For example, period 7 with duration 2 is active two days each
                        // week.
                        if(this.period > 0)
                        {
							DateTime currentPeriodStart = this.GetCurrentPeriodStart(now);
							DateTime currentPeriodEnd = this.GetCurrentPeriodEnd(now);

							// Both ends are inclusive here, unlike the exclusive endDate check
							// above.
							isTimeActive = now >= currentPeriodStart && now <= currentPeriodEnd;
                        }
                        else
                        {
                            isTimeActive = true;
                        }
                    }
                }
            }				

			bool isInternetAccessible = KoAssetLoader.HasInternetConnectionViaSideloader;
			// Even an active window reports false when requiresInternet is set and the sideloader
			// reports no connection.
			return isTimeActive && (!requiresInternet || isInternetAccessible);
		}

		public TimeSpan TimeRemaining(DateTime now)
		{
			// Negative once now is past the current period end.
			return GetCurrentPeriodEnd(now) - now;
		}
        #endregion
    }
}

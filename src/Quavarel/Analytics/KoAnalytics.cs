/*
 * Static facade that holds the analytic destinations and sends each event, profile attribute and
 * purchase to every one of them in list order. The list is built lazily on first access from two
 * built-in destinations plus those supplied by UnityImporter. It is rebuilt whenever one of its
 * Unity-object entries has been destroyed. The user profile properties cache their value locally
 * and forward each assignment as a profile attribute.
 */
using System;
using System.Collections.Generic;
using Quavarel.Analytics;
using Quavarel.Extensions;
using Quavarel.Extensions.RichString;

namespace Quavarel.Analytics
{
    /// <summary>
    /// Facade for the analytics service.  Use it to invoke logging, events, and other analytic functions.
    /// </summary>
    public static class KoAnalytics
    {
        #region Public Variables
        /// <summary>
        /// Log category
        /// </summary>
        public const string LOG_CATEGORY = "Analytics";

        /// <summary>
        /// Returned by the getter whatever the destinations reported; 0 until assigned.
        /// </summary>
        private static int _age = 0;

        public static int UserAge
        {
            get
            {
                return _age;
            }
            set
            {
                _age = value;
                SetProfileAttribute(AnalyticProfileAttributes.Age, value);
            }
        }

        private static int _birthYear;

        public static int UserBirthYear
        {
            get
            {
                return _birthYear;
            }
            set
            {
                _birthYear = value;
                SetProfileAttribute(AnalyticProfileAttributes.BirthYear, value);
            }
        }

        private static string _id;

        public static string UserID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                SetProfileAttribute(AnalyticProfileAttributes.ID, value);
            }
        }

        private static UserGender _gender;

        public static UserGender UserGender
        {
            get
            {
                return _gender;
            }
            set
            {
                _gender = value;
                // The enum is boxed and passed as is; each destination decides how to render it.
                SetProfileAttribute(AnalyticProfileAttributes.Gender, value);
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Null until AnalyticDestinations is first read; replaced with a new list on each rebuild.
        /// </summary>
        private static List<IAnalyticDestination> _analyticDestinations;
        #endregion

        #region Public Methods
        /// <summary>
        /// Re-runs its check on every access, including each iteration of the forwarding loops
        /// below.
        /// </summary>
        public static IList<IAnalyticDestination> AnalyticDestinations
        {
            get
            {
                // The cast lets Unity's overloaded equality report a destroyed object as null,
                // which forces a full rebuild with new built-in destinations.
                if (_analyticDestinations == null || _analyticDestinations.Exists(destination => destination is UnityEngine.Object && (UnityEngine.Object)destination == null))
                {
                    _analyticDestinations = new List<IAnalyticDestination>();
                    // The internal controlled destinations are added by default.
                    _analyticDestinations.Add(new KoUnityAnalyticsDestination());
                    KoLogger.Log(LOG_CATEGORY, string.Format("[KoAnalytics] Automatically registered `{0}` analytic destination", RichString.purple("Unity_Analytics")));
                    _analyticDestinations.Add(new KoFacebookAnalyticsDestination());
                    KoLogger.Log(LOG_CATEGORY, string.Format("[KoAnalytics] Automatically registered `{0}` analytic destination", RichString.purple("FB_Analytics")));

                    // All users are allowed to register their own destinations with the UnityImporter class.
                    UnityImporter importer = new UnityImporter();
                    // Imported entries are filtered: nulls, entries already in the list and
                    // disabled ones are skipped, and a disabled one is logged instead.
                    var importedDestinations = importer.ImportAll<IAnalyticDestination>(typeof(KoAnalytics));

                    for (var i = 0; i < importedDestinations.Count; i++)
                    {
                        var analyticDestination = importedDestinations[i];
                        if (analyticDestination != null && !_analyticDestinations.Contains(analyticDestination) && !analyticDestination.IsDisabled)
                        {
                            _analyticDestinations.Add(analyticDestination);
                            KoLogger.Log(LOG_CATEGORY, string.Format("[KoAnalytics] Automatically registered `{0}` analytic destination", RichString.purple(analyticDestination.GetType().Name)));
                        }

                        if (analyticDestination != null && analyticDestination.IsDisabled)
                        {
                            KoLogger.Log(LOG_CATEGORY, string.Format("[KoAnalytics] `{0}` analytic destination is set to DISABLED. Not registering.", RichString.purple(analyticDestination.GetType().Name)));
                        }
                    }
                }

                // Callers get a read-only wrapper, so destinations can only be added by the
                // rebuild above.
                return _analyticDestinations.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns only the last destination's result. Because the two built-in destinations are
        /// always present, the NotInitialized default is overwritten. For example, with Unity,
        /// Facebook and Amplitude registered, a Facebook failure is hidden by Amplitude's
        /// Successful. An exception from one destination stops the rest.
        /// </summary>
        public static AnalyticResult CustomEvent(string eventName, Dictionary<string, object> eventData)
        {
            AnalyticResult result = AnalyticResult.NotInitialized;
            for(var i = 0; i < AnalyticDestinations.Count; ++i)
            {
                result = AnalyticDestinations[i].LogCustomEvent(eventName, eventData);
            }

            return result;
        }

        public static AnalyticResult SetProfileAttribute(AnalyticProfileAttributes attribute, object value)
        {
            AnalyticResult result = AnalyticResult.NotInitialized;
            for (var i = 0; i < AnalyticDestinations.Count; ++i)
            {
                result = AnalyticDestinations[i].SetProfileAttribute(attribute, value);
            }

            return result;
        }

        public static AnalyticResult SetCustomProfileAttribute(string attribute, object value)
        {
            AnalyticResult result = AnalyticResult.NotInitialized;
            for (var i = 0; i < AnalyticDestinations.Count; ++i)
			{
				result = AnalyticDestinations[i].SetCustomProfileAttribute(attribute, value);
            }

            return result;
        }

		/// <summary>
		/// Amplitude's destination reports Successful here even for non-purchase events it skipped.
		/// </summary>
		public static AnalyticResult LogRevenueTransaction(Store.KoPurchaseEvent purchaseEvent)
        {
            AnalyticResult result = AnalyticResult.NotInitialized;
            for (var i = 0; i < AnalyticDestinations.Count; ++i)
			{
				result = AnalyticDestinations[i].LogRevenueTransaction(purchaseEvent);
            }

            return result;
        }
        #endregion
    }
}

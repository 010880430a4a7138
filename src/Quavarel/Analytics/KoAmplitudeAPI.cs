/*
 * Forwards analytics calls to an Amplitude SDK that is found only at run time through reflection,
 * with no compile-time reference to it. Awake finds the Amplitude type and its static Instance,
 * sets its logging field, calls init with the serialized API key and then binds the SDK's methods
 * to typed delegates. After that, each public call checks its delegate and reports NotSupported or
 * false when it is null. A delegate is left null by any failed lookup or by an exception during
 * Awake. The class implements the destination interface that the KoAnalytics facade fans events
 * out to.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Quavarel.Extensions;
using Quavarel.Store;
using Quavarel.Utils;
using Quavarel.Managers;

namespace Quavarel.Analytics
{
    /// <summary>
    /// Singleton destination whose delegate fields stay null until Awake has bound them, so calls
    /// made before that, or after a failed Awake, do nothing and report failure.
    /// </summary>
    [AutoImport(typeof(Quavarel.Store.KoIAPManager))]
    [AutoImport(typeof(KoAnalytics))]
    public class KoAmplitudeAPI : KoSingletonManager<KoAmplitudeAPI>, IAnalyticDestination
	{
		public const string LOG_CATEGORY = "Analytics";
		/// <summary>
		/// Passed as the only argument to the SDK's init(string); set in the Inspector.
		/// </summary>
		[SerializeField]
		protected string apiKey;
		/// <summary>
		/// Copied into the SDK's public logging field, when that field exists, just before init is
		/// invoked.
		/// </summary>
		[SerializeField]
		protected bool logging = true;

		/// <summary>
		/// The SDK's singleton object, read from its static Instance property, and the target every
		/// delegate is bound on.
		/// </summary>
		private object amplitudeInstance;
		private Type amplitudeType;
		/// <summary>
		/// Custom delegate type so the five-argument revenue call (product, quantity, price,
		/// receipt, signature) can be bound by its exact parameter types.
		/// </summary>
		private delegate void LogRevenueDelegate(string iap, int quantity, double cost, string receipt, string receiptSignature);
		/// <summary>
		/// Each public method tests its delegate for null before calling it.
		/// </summary>
		Action<string> setUserIdDelegate;
		Action<string, IDictionary<string, object>> logEventDelegate;
		Action<string, int> setUserPropertyIntDelegate;
		Action<string, string> setUserPropertyStringDelegate;
		Action<string, double> setUserPropertyDoubleDelegate;
		KoAmplitudeAPI.LogRevenueDelegate logRevenueDelegate;

		/// <summary>
		/// Read by KoAnalytics only while it builds its destination list; a destination flagged
		/// here is not registered at all, and changing it later does not remove a registered one.
		/// </summary>
		[SerializeField]
		protected bool DisableDestination;

		/// <summary>
		/// Set true only after init has been invoked without throwing; the binding results do not
		/// change it.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Each lookup step is guarded by a null check, and any exception in the try block,
		/// including one thrown inside init through Invoke, is caught and logged so it does not
		/// escape Awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			try
			{
				// Type.GetType resolves a name with no assembly qualifier only in the calling
				// assembly and the core library; null here leaves everything unbound.
				amplitudeType = System.Type.GetType("Amplitude");
				if (amplitudeType != null)
				{
					PropertyInfo instancePropertyInfo = amplitudeType.GetProperty("Instance");
					if (instancePropertyInfo != null)
					{
						amplitudeInstance = instancePropertyInfo.GetValue(null, null);
						if (amplitudeInstance != null)
						{
							// Only an init overload taking a single string is accepted; if none
							// exists, nothing is logged and no delegates are bound.
							MethodInfo initMethodInfo = amplitudeType.GetMethod("init", new Type[] { typeof(string) });
							if (initMethodInfo != null)
							{
								FieldInfo loggingPropertyInfo = amplitudeType.GetField("logging");
								if (loggingPropertyInfo != null)
								{
									loggingPropertyInfo.SetValue(amplitudeInstance, logging);
								}

								// Init runs before BindDelegates, so every delegate targets an
								// instance that has already been initialized.
								initMethodInfo.Invoke(amplitudeInstance, new object[] { this.apiKey });
								this.IsInitialized = true;

								BindDelegates();
							}
						}
						else
						{
							KoLogger.LogError(LOG_CATEGORY, "[KoAmplitudeAPI] Unable to get value of the property 'AmplitudeNS.Amplitude.Instance', make sure the SDK is installed in this project");
						}
					}
					else
					{
						KoLogger.LogError(LOG_CATEGORY, "[KoAmplitudeAPI] Unable to find property 'AmplitudeNS.Amplitude.Instance', make sure the SDK is installed in this project");
					}
				}
				else
				{
					KoLogger.LogError(LOG_CATEGORY, "[KoAmplitudeAPI] Unable to find type 'AmplitudeNS.Amplitude', make sure the SDK is installed in this project");
				}
			}
			catch (Exception except)
			{
				KoLogger.LogException(except);
			}
		}

		/// <summary>
		/// Binds each SDK method by name and parameter types; each debug line prints whether its
		/// delegate ended up non-null, e.g. &lt;b&gt;False&lt;/b&gt; when that overload was not
		/// bound.
		/// </summary>
		void BindDelegates()
		{
			setUserIdDelegate = KoReflectionTools.BindDelegate<Action<string>>(amplitudeInstance, "setUserId", new Type[] { });
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `setUserId` to delegate: <b>{0}</b>", (setUserIdDelegate != null)));

			logEventDelegate = KoReflectionTools.BindDelegate<Action<string, IDictionary<string, object>>>(amplitudeInstance, "logEvent", new Type[] { typeof(string), typeof(IDictionary<string, object>) });
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `logEvent` to delegate: <b>{0}</b>", (logEventDelegate != null)));

			// The three setUserProperty overloads differ only in the parameter-type array, so each
			// typed wrapper below reaches a different SDK overload.
			setUserPropertyStringDelegate = KoReflectionTools.BindDelegate<Action<string, String>>(amplitudeInstance, "setUserProperty", new Type[] { typeof(string), typeof(string) });
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `setUserProperty:string` to delegate: <b>{0}</b>", (setUserPropertyStringDelegate != null)));

			setUserPropertyIntDelegate = KoReflectionTools.BindDelegate<Action<string, int>>(amplitudeInstance, "setUserProperty", new Type[] { typeof(string), typeof(int) });
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `setUserProperty:int` to delegate: <b>{0}</b>", (setUserPropertyIntDelegate != null)));

			setUserPropertyDoubleDelegate = KoReflectionTools.BindDelegate<Action<string, double>>(amplitudeInstance, "setUserProperty", new Type[] { typeof(string), typeof(double) });
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `setUserProperty:double` to delegate: <b>{0}</b>", (setUserPropertyDoubleDelegate != null)));

			logRevenueDelegate = KoReflectionTools.BindDelegate<KoAmplitudeAPI.LogRevenueDelegate>(
				amplitudeInstance, "logRevenue",
				new Type[] { typeof(string), typeof(int), typeof(double), typeof(string), typeof(string) }
			);
			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] bound `logRevenue` to delegate: <b>{0}</b>", (logRevenueDelegate != null)));
		}

		public bool IsDisabled
		{
			get { return this.DisableDestination; }
			set { this.DisableDestination = value; }
		}

        public string ProviderID
        {
            get { return "Amplitude"; }
        }

        /// <summary>
        /// Hands eventData to the SDK as an IDictionary; returns NotSupported when logEvent was not
        /// bound.
        /// </summary>
        public AnalyticResult LogCustomEvent(string eventName, Dictionary<string, object> eventData)
        {
            AnalyticResult result = AnalyticResult.NotSupported;

			if (logEventDelegate != null)
			{
				logEventDelegate(eventName, eventData);
				result = AnalyticResult.Successful;
			}

            return result;
        }

        /// <summary>
        /// Tries the typed overloads first and falls back to text. With value 30 and no int
        /// binding, the int branch fails, the double test is false and 30 goes out as the string
        /// "30". A float is not a double, so it is sent as text. A null value reaches
        /// value.ToString() and throws.
        /// </summary>
        public AnalyticResult SetCustomProfileAttribute(string attribute, object value)
        {
            AnalyticResult result = AnalyticResult.NotSupported;

            if (value is int && SetUserProperty(attribute, (int)value))
            {
                result = AnalyticResult.Successful;
            }
            else if (value is double && SetUserProperty(attribute, (double)value))
            {
                result = AnalyticResult.Successful;
            }
            else if (SetUserProperty(attribute, value.ToString()))
            {
                result = AnalyticResult.Successful;
            }

            return result;
        }

        /// <summary>
        /// Maps each standard attribute to an SDK call; any attribute without a case here is
        /// returned as NotSupported.
        /// </summary>
        public AnalyticResult SetProfileAttribute(AnalyticProfileAttributes attribute, object value)
        {
			AnalyticResult result = AnalyticResult.NotSupported;

			switch (attribute)
            {
                case AnalyticProfileAttributes.ID:
                    {
                        // The ID goes to setUserId rather than to a user property.
                        if (SetUserId(value.ToString()))
						{
							result = AnalyticResult.Successful;
						}
                        break;
                    }
                case AnalyticProfileAttributes.Age:
                    {
                        // Same int, double, string fallback as SetCustomProfileAttribute, under
                        // the fixed property name age.
                        if (value is int && SetUserProperty("age", (int)value))
						{
							result = AnalyticResult.Successful;
						}
                        else if (value is double && SetUserProperty("age", (double)value))
						{
							result = AnalyticResult.Successful;
						}
                        else if (SetUserProperty("age", value.ToString()))
                        {
                            result = AnalyticResult.Successful;
                        }
                        break;
                    }
                case AnalyticProfileAttributes.Gender:
                    {
						// Sent as text, so an enum value arrives as its member name.
						if (SetUserProperty("gender", value.ToString()))
						{
							result = AnalyticResult.Successful;
						}
                        break;
                    }

                case AnalyticProfileAttributes.BirthYear:
                    {
						// Always sent as text even for an int, e.g. 1990 becomes "1990".
						if (SetUserProperty("birthYear", value.ToString()))
						{
							result = AnalyticResult.Successful;
						}

                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Only purchases are forwarded; other kinds are logged and skipped.
        /// </summary>
        public AnalyticResult LogRevenueTransaction(Store.KoPurchaseEvent args)
        {
			if (args.kind == Store.KoPurchaseEvent.Kind.Purchase)
            {
				// A price from GetPriceFromPlayFab takes precedence; without one the localized
				// store price is converted to double, e.g. 4.5 is logged as revenue 4.50.
				double? playCenterPrice = args.GetPriceFromPlayFab("RM");
				double revValue = playCenterPrice.HasValue ? playCenterPrice.Value : (double)args.metaLocalizedPrice;
				KoLogger.Debug(LOG_CATEGORY,
						   string.Format("[KoAmplitudeAPI] validating transaction `{0}`, revenue {1}",
								  args.productStoreID, revValue.ToString("0.00")));

				// The store product ID, receipt JSON and receipt signature are passed on
				// unchanged.
				LogRevenue(args.productStoreID, revValue, args.receiptJson, args.receiptSignature);

            }
            else
            {
                KoLogger.Debug(LOG_CATEGORY, string.Format("[KoAmplitudeAPI] skipping transaction `{0}` because it is of kind {1}", args.productStoreID, args.kind));
            }

            // Successful is returned whether or not the purchase was forwarded or logRevenue was
            // bound.
            return AnalyticResult.Successful;
        }

        /// <summary>
        /// These wrappers return true when a bound delegate was invoked; the SDK call itself gives
        /// no result back.
        /// </summary>
        public bool SetUserId(string userId)
        {
            bool result = false;
			if (setUserIdDelegate != null)
			{
				setUserIdDelegate(userId);
				result = true;
			}

            return result;
        }

        public bool SetUserProperty(string property, int value)
        {
            bool result = false;
			if (setUserPropertyIntDelegate != null)
			{
				setUserPropertyIntDelegate(property, value);
				result = true;
			}

            return result;
        }

        public bool SetUserProperty(string property, double value)
        {
			bool result = false;
			if (setUserPropertyDoubleDelegate != null)
			{
				setUserPropertyDoubleDelegate(property, value);
				result = true;
			}

            return result;
        }

        public bool SetUserProperty(string property, string value)
        {
			bool result = false;
			if (setUserPropertyStringDelegate != null)
			{
				setUserPropertyStringDelegate(property, value);
				result = true;
			}

            return result;
        }

        public bool LogRevenue(string iapID, double revenue, string receipt, string receiptSignature)
        {
			bool result = false;

			if (this.logRevenueDelegate != null)
			{
				// Quantity is fixed at 1, so the revenue value stands for a single item.
				this.logRevenueDelegate(iapID, 1, revenue, receipt, receiptSignature);
				result = true;
			}

            return result;
        }
    }
}

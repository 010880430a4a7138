/*
 * Provides a static publish/subscribe hub keyed first by event name and then by listener, where
 * each listener owns one container of persistent and one-time callbacks per event. Register
 * methods create or reuse that container and add the delegate to it, and RemoveListener drops a
 * listener's container from every event. Dispatch methods wrap the arguments in an
 * EventParamsInfo, record it in the history when history is compiled in, and call each listener's
 * container, which clears its one-time callbacks after they run. All state is static and shared by
 * every caller.
 */
using System;
using System.Collections.Generic;
using Quavarel.Extensions;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Quavarel
{
    public sealed class KoEvents
    {
        public delegate void EventWithoutMessage();
        public delegate void EventWithMessage(EventParamsInfo epi);

        /// <summary>
        /// Holds one listener's callbacks for one event; repeated registrations combine into
        /// multicast delegates.
        /// </summary>
        private class RegisteredEventContainer
        {
            public EventWithoutMessage eventWithoutMessage = null;
            public EventWithMessage eventWithMessage = null;

            public EventWithoutMessage oneTimeEventWithoutMessage = null;
            public EventWithMessage oneTimeEventWithMessage = null;

            /// <summary>
            /// Runs persistent callbacks before one-time ones, and with-message before without. An
            /// exception stops the remaining callbacks in this container only and is logged, and
            /// the finally block clears both one-time delegates even then.
            /// </summary>
            public void Invoke(EventParamsInfo epi)
            {
                try
                {
                    if (eventWithMessage != null)
                    {
                        eventWithMessage(epi);
                    }

                    if (eventWithoutMessage != null)
                    {
                        eventWithoutMessage();
                    }

                    if (oneTimeEventWithMessage != null)
                    {
                        oneTimeEventWithMessage(epi);
                    }

                    if (oneTimeEventWithoutMessage != null)
                    {
                        oneTimeEventWithoutMessage();
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
                finally
                {
                    oneTimeEventWithMessage = null;
                    oneTimeEventWithoutMessage = null;
                }
            }
        }

        /// <summary>
        /// When true, DispatchEvent called without arguments reads parameters from the event name
        /// itself.
        /// </summary>
        public static bool allowParameterParsing = true;

        private static Dictionary<string, Dictionary<IEventListener, RegisteredEventContainer>> eventLookup = new Dictionary<string, Dictionary<IEventListener, RegisteredEventContainer>>();

        private static LinkedList<EventParamsInfo> eventHistory = new LinkedList<EventParamsInfo>();

        /// <summary>
        /// Clears registrations only; recorded history stays.
        /// </summary>
        public static void Shutdown()
        {
            eventLookup.Clear();
        }

        /// <summary>
        /// The per-event dictionaries remain, possibly empty.
        /// </summary>
        public static void RemoveListener(IEventListener eventListener)
        {
            eventLookup.ForEachValue(delegate (Dictionary<IEventListener, RegisteredEventContainer> containerLookup) {
                containerLookup.Remove(eventListener);
            });
        }

        public static void RegisterEventListener(string eventName, IEventListener eventListener, EventWithMessage eventWithMessage)
        {
            RegisteredEventContainer container = GetRegisteredEventContainer(eventName, eventListener);
            // Adding the same delegate twice makes it run twice per dispatch.
            container.eventWithMessage += eventWithMessage;
        }

        public static void RegisterEventListener(string eventName, IEventListener eventListener, EventWithoutMessage eventWithoutMessage)
        {
            RegisteredEventContainer container = GetRegisteredEventContainer(eventName, eventListener);
            container.eventWithoutMessage += eventWithoutMessage;
        }

        public static void RegisterOneTimeEvent(string eventName, IEventListener eventListener, EventWithMessage eventWithMessage)
        {
            RegisteredEventContainer container = GetRegisteredEventContainer(eventName, eventListener);
            container.oneTimeEventWithMessage += eventWithMessage;
        }

        public static void RegisterOneTimeEvent(string eventName, IEventListener eventListener, EventWithoutMessage eventWithoutMessage)
        {
            RegisteredEventContainer container = GetRegisteredEventContainer(eventName, eventListener);
            container.oneTimeEventWithoutMessage += eventWithoutMessage;
        }

        public static void DispatchEvent(string eventName, params object[] eventParams)
        {
            EventParamsInfo epi = new EventParamsInfo(eventName, eventParams);

            // Allow EventParamsInfo params to be passed in event URL
            if (allowParameterParsing)
            {
                // Parsing happens only without explicit arguments; e.g.
                // DispatchEvent("OpenShop?item=sword") reaches listeners of "OpenShop" with item
                // available by name, while a name passed with arguments is looked up verbatim.
                if (eventParams == null || eventParams.Length == 0)
                {
                    epi = EventParamsInfo.ParseEventString(eventName);
                    eventName = epi.formattedEventName;
                }
            }

            DispatchEpi(epi);
        }

        public static void DispatchEvents(IList<string> eventNames, params object[] eventParams)
        {
            if (eventNames != null)
            {
                for (int ii = 0; ii < eventNames.Count; ++ii)
                {
                    DispatchEvent(eventNames[ii], eventParams);
                }
            }
        }

        public static void DispatchEventWithNamedParameters(string eventName, params object[] eventParams)
        {
            Dictionary<string, object> namedParams = new Dictionary<string, object>();
            // Reads the arguments as name/value pairs, so ("hp", 5, "mp") gives {hp: 5} and drops
            // the unpaired trailing item; an empty array skips the loop. Each name element must be
            // non-null because ToString is called on it, and a repeated name keeps its last value.
            for (int ii = 0; ii < eventParams.Length - 1; ii += 2)
            {
                string name = eventParams[ii].ToString();
                object value = eventParams[ii + 1];

                namedParams[name] = value;
            }

            EventParamsInfo epi = new EventParamsInfo(eventName, namedParams);

            DispatchEpi(epi);
        }

        private static void DispatchEpi(EventParamsInfo epi)
        {
            // Parsed events carry only the part before '?' as their formatted name, so the lookup
            // uses that.
            string eventName = epi.formattedEventName ?? epi.unformattedEventName;
            AddEventToHistory(epi);

            Dictionary<IEventListener, RegisteredEventContainer> containerLookup = null;
            if (eventLookup.TryGetValue(eventName, out containerLookup))
            {
                // copy list to allow event registration changed during event callback
                List <RegisteredEventContainer> callbackContainers = new List<RegisteredEventContainer>(containerLookup.Values);

                for (int ii = 0; ii < callbackContainers.Count; ++ii)
                {
                    RegisteredEventContainer container = callbackContainers[ii];
                    
                    // Containers removed by an earlier callback in this dispatch are skipped;
                    // containers added during it are not in the copy and only run on the next
                    // dispatch.
                    if (containerLookup.ContainsValue(container))
                    {
                        container.Invoke(epi);
                    }
                    else
                    {
                        KoLogger.Debug("Events", "[KoEvents] DispatchEvent: Event container has been removed mid-execution. It will be skipped");
                    }
                }
            }
        }

        public static bool supportsEventHistory {
            get { return false; }
        }

        public static IEnumerable<EventParamsInfo> GetEventHistory()
        {
            return eventHistory;
        }

        /// <summary>
        /// Yields lazily from newest to oldest, reading the live list as it goes.
        /// </summary>
        public static IEnumerable<EventParamsInfo> GetEventHistoryReversed()
        {
            var it = eventHistory.Last;
            while (it != null) {
                yield return it.Value;
                it = it.Previous;
            }
        }

        public static void ClearEventHistory()
        {
            eventHistory.Clear();
        }

        private static RegisteredEventContainer GetRegisteredEventContainer(string eventID, IEventListener eventListener)
        {
            Dictionary<IEventListener, RegisteredEventContainer> containerLookup = null;
            RegisteredEventContainer container = null;

            // Creates the per-event and per-listener dictionaries on first use, so a new name or
            // listener gets fresh entries.
            if (!eventLookup.TryGetValue(eventID, out containerLookup))
            {
                containerLookup = new Dictionary<IEventListener, RegisteredEventContainer>();
                eventLookup[eventID] = containerLookup;
            }

            if (!containerLookup.TryGetValue(eventListener, out container))
            {
                container = new RegisteredEventContainer();
                containerLookup[eventListener] = container;
            }

            return container;
        }

        /// <summary>
        /// Calls to this method are dropped unless ENABLE_KOEVENT_HISTORY is defined where they are
        /// made, so by default nothing is recorded.
        /// </summary>
        [Conditional("ENABLE_KOEVENT_HISTORY")]
        private static void AddEventToHistory(EventParamsInfo epi)
        {
            eventHistory.AddLast(epi);
        }
    }
}

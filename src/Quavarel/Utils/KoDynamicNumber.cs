/*
 * A number whose value can change at runtime and that raises numberUpdated whenever it is set to a
 * different value. Subtypes are chosen by an integer type code. The base type is a fixed number
 * parsed from its target, the event type counts firings of a named event, the stat type mirrors a
 * KoStatManager statistic, and the time type counts seconds since initialization.
 * InstantiateDynamicNumber builds the code-to-type table once from the auto-imported subclasses
 * and creates a fresh instance. That instance then needs Initialize with its target string, and
 * Dispose when it is done.
 */
using Quavarel.Managers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Quavarel.Utils
{
    /// <summary>
    /// A number that can change over the course of time.
    /// </summary>
    [AutoImport(typeof(KoDynamicNumber))]
    public class KoDynamicNumber : IEventListener, IDisposable
    {
        #region Enums
        /// <summary>
        /// Enum order fixes the codes: MutableNumber 0, Stat 1, Time 2, Event 3. These differ from
        /// the ActionType numbers of the action types.
        /// </summary>
        public enum BaseNumberTypes
        {
            MutableNumber,
            Stat,
            Time,
            Event
        }
        #endregion 

        #region Variables
        public event Action numberUpdated;
        protected double _value = 0d;

        /// <summary>
        /// Built on first use and shared by every instance.
        /// </summary>
        private static Dictionary<int, Type> dynamicNumberTypeLookup = null;
        #endregion

        #region Public Properties
        public virtual int numberType
        {
            get { return (int)BaseNumberTypes.MutableNumber; }
        }
        public Guid GUID { get; protected set; }
        public string target { get; protected set; }
        public virtual double value
        {
            get { return _value; }
            set
            {
                // Exact equality is used, so setting the same value again notifies no one.
                if (value != _value)
                {
                    _value = value;
                    if (numberUpdated != null)
                    {
                        numberUpdated();
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        public static KoDynamicNumber InstantiateDynamicNumber(int numberTypeIdentifier)
        {
            if (dynamicNumberTypeLookup == null)
            {
                var importer = new UnityImporter();
                var desiredTypes = importer.CreateAndImportInstances<KoDynamicNumber>(typeof(KoDynamicNumber));
                dynamicNumberTypeLookup = new Dictionary<int, Type>();
                // If two imported types report the same code, the one imported last replaces the
                // earlier entry.
                desiredTypes.ForEach(delegate(KoDynamicNumber number)
                {
                    dynamicNumberTypeLookup[number.numberType] = number.GetType();
                });
            }

            KoDynamicNumber finalProduct = null;
            Type desiredType = null;
            // An unknown code yields null rather than throwing.
            dynamicNumberTypeLookup.TryGetValue(numberTypeIdentifier, out desiredType);
            if (desiredType != null)
            {
                // Activator needs a public parameterless constructor, which each subclass here has
                // by default.
                finalProduct = Activator.CreateInstance(desiredType) as KoDynamicNumber;
            }

            return finalProduct;
        }
        #endregion

        #region Updating Methods
        public virtual void Initialize(string target)
        {
            this.target = target;
            GUID = Guid.NewGuid();
            // A target that does not parse leaves _value at 0, because TryParse writes 0 on
            // failure. For example, "10" gives 10 and "kills@main" gives 0. The field is written
            // rather than the property, so no update is raised.
            double.TryParse(target, NumberStyles.Number, CultureInfo.InvariantCulture, out _value);
        }

        public virtual void Dispose()
        {
            KoEvents.RemoveListener(this);
            numberUpdated = null;
        }
        #endregion
    }

    public class KoEventDynamicNumber : KoDynamicNumber
    {
        #region Public Properties
        public override int numberType
        {
            get { return (int)BaseNumberTypes.Event; }
        }
        #endregion

        #region Updating Methods
        public override void Initialize(string target)
        {
            base.Initialize(target);
            // The target is both the starting value and the event name, so a non-numeric event
            // name starts the count at 0, and each firing adds one.
            KoEvents.RegisterEventListener(target, this, OnEventCalled);
        }

        void OnEventCalled()
        {
            value++;
        }
        #endregion
    }

    public class KoStatDynamicNumber : KoDynamicNumber
    {
        #region Public Properties
        public string statSession { get; protected set; }
        private bool ownsStatSession;

        public override int numberType
        {
            get { return (int)BaseNumberTypes.Stat; }
        }
        #endregion

        #region Updating Methods
        public override void Initialize(string target)
        {
            base.Initialize(target);

            //Create the statistics session.
            string[] statData = target.Split(StatDelimiter, 2);
            if (statData.Length == 2)
            {
                target = statData[0];
                statSession = statData[1];
            }
            else
            {
                // Without a session part, a private session named after this number's GUID is
                // begun here and ended in Dispose.
                statSession = string.Format("action-listener-{0}", GUID.ToString());
                ownsStatSession = true;
                KoStatManager.Get.BeginSession(statSession, false);
            }

            // Seeded straight from the stat, overwriting the parsed target without raising an
            // update; later INCREMENT_STAT events for the name go through the property and do
            // notify.
            _value = KoStatManager.Get.GetStat(statSession, target);
            KoEvents.RegisterEventListener("INCREMENT_STAT", this, delegate(EventParamsInfo epi)
            {
                if (epi.GetParameter<string>(0) == target)
                {
                    value = KoStatManager.Get.GetStat(statSession, target);
                }
            });
        }

        public override void Dispose()
        {
            base.Dispose();
            // The owned session is ended after base.Dispose has removed the stat event listener.
            if (ownsStatSession)
            {
                KoStatManager.Get.EndSession(statSession);
            }
        }
        #endregion

        #region Static

        static readonly char[] StatDelimiter = { '@' };

        #endregion
    }

    public class KoTimeDynamicNumber : KoDynamicNumber
    {
        #region Public Properties
        public override int numberType
        {
            get { return (int)BaseNumberTypes.Time; }
        }
        #endregion

        #region Non-Public Properties
        UnityEngine.Coroutine heartbeat;
        DateTime adjustedStartTime;
        #endregion

        #region Updating Methods
        public override void Initialize(string target)
        {
            base.Initialize(target);
            heartbeat = KoContinuousTimeTracker.Get.StartCoroutine(TimeHeartbeat());
            // The start time is read just after the coroutine starts. The coroutine waits a second
            // before its first read, so the start time is set by then.
            adjustedStartTime = KoContinuousTimeTracker.Get.AdjustedTime;
        }

        public override void Dispose()
        {
            if (KoContinuousTimeTracker.Exists)
            {
                KoContinuousTimeTracker.Get.StopCoroutine(heartbeat);
            }
            base.Dispose();
        }

        System.Collections.IEnumerator TimeHeartbeat()
        {
            var waitSeconds = new UnityEngine.WaitForSeconds(1f);
            // The loop stops when the tracker is gone. Each tick sets the seconds since
            // initialization, for example about 3 after three ticks, notifying listeners whenever
            // the value changes.
            while (KoContinuousTimeTracker.Exists)
            {
                yield return waitSeconds;
                value = (KoContinuousTimeTracker.Get.AdjustedTime - adjustedStartTime).TotalSeconds;
            }
        }
        #endregion
    }
}

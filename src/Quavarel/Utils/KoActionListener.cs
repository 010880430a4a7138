/*
 * Builds an action object from an init row's action type and hooks its satisfaction and goal
 * callbacks. It tracks whether the goal is met in IsCompleted and raises onActionListenerSatisfied
 * when the action reports a change. Action types are found once, lazily, by importing instances
 * and mapping each one's ActionType to its class. Dispose releases the action and drops every
 * subscriber.
 */
using System;
using System.Collections.Generic;

namespace Quavarel.Utils
{
    /// <summary>
    /// Waits for an action (a stat, the time passing, an event) to reach its goal, and tells when it is satisfied.
    /// The action types are the classes marked [AutoImport(typeof(KoActionListener))].
    /// </summary>
    public class KoActionListener : IDisposable
    {
        #region Constants
        public const string LOG_CATEGORY = "ActionListener";
        #endregion

        #region Types
        public delegate void ActionListenerSatisfied(KoActionListener listener, bool satisfied);
        #endregion

        #region Variables
        public event ActionListenerSatisfied onActionListenerSatisfied;

        protected KoActionTypeBase action;

        private static Dictionary<int, Type> actionTypeLookup = null;
        #endregion

        #region Properties
        public KoActionListenerInit Init { get; private set; }
        public Guid GUID { get; private set; }
        public DateTime TimeStarted { get; private set; }
        public bool IsCompleted { get; private set; }
        public bool IsDisposed { get; private set; }
        #endregion

        #region Constructors
        public KoActionListener(KoActionListenerInit init)
        {
            Init = init;
            GUID = Guid.NewGuid();
            // Without a time tracker, the start time falls back to default(DateTime).
            TimeStarted = KoContinuousTimeTracker.Exists ? KoContinuousTimeTracker.Get.AdjustedTime : new DateTime();

            action = CreateActionType(init.actionType);
            if (action != null)
            {
                action.Initialize(this, 0d, OnSatisfactionChanged, OnGoalUpdated);
                // Handlers can only subscribe after the constructor returns, so the initial state
                // is read straight into IsCompleted rather than through the event.
                action.RefreshState();
                IsCompleted = action.IsSatisfied;
            }
            else
            {
                // An unknown type leaves action null, so the listener stays uncompleted and never
                // fires.
                KoLogger.LogError(LOG_CATEGORY, string.Format("[KoActionListener] Unknown action type {0}", init.actionType));
            }
        }
        #endregion

        #region Public Methods
        public void Dispose()
        {
            // Repeat calls do nothing; only the first call disposes the action and clears the
            // event.
            if (!IsDisposed)
            {
                IsDisposed = true;
                if (action != null)
                {
                    action.Dispose();
                    action = null;
                }
                onActionListenerSatisfied = null;
            }
        }
        #endregion

        #region Protected Methods
        protected void OnSatisfactionChanged(bool satisfied)
        {
            IsCompleted = satisfied;
            if (onActionListenerSatisfied != null)
            {
                onActionListenerSatisfied(this, satisfied);
            }
        }

        protected void OnGoalUpdated()
        {
            // Unlike OnSatisfactionChanged, this updates IsCompleted without raising the event;
            // after Dispose, with action null, it does nothing.
            if (action != null)
            {
                IsCompleted = action.IsSatisfied;
            }
        }

        protected static KoActionTypeBase CreateActionType(int actionType)
        {
            // The lookup is built on the first call and reused by every listener afterwards; if
            // two imported types report the same ActionType, the later one in the list wins.
            if (actionTypeLookup == null)
            {
                actionTypeLookup = new Dictionary<int, Type>();
                List<KoActionTypeBase> types = new ActivatorImporter().CreateAndImportInstances<KoActionTypeBase>(typeof(KoActionListener));
                for (int i = 0; i < types.Count; i++)
                {
                    actionTypeLookup[types[i].ActionType] = types[i].GetType();
                }
            }

            Type type;
            if (actionTypeLookup.TryGetValue(actionType, out type))
            {
                // Each listener gets its own fresh instance, made through the type's parameterless
                // constructor.
                return Activator.CreateInstance(type) as KoActionTypeBase;
            }
            return null;
        }
        #endregion
    }
}

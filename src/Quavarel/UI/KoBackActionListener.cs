using System;
using System.Collections.Generic;
using Quavarel.Managers;
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// Keeps a stack of actions for the device's back button: when it is pressed, the action enqueued last runs.
    /// </summary>
    public class KoBackActionListener : KoSingletonManager<KoBackActionListener>
    {
        #region Fields
        protected List<KeyValuePair<Guid, Action>> actions = new List<KeyValuePair<Guid, Action>>();
        #endregion

        #region Methods
        /// <summary>
        /// Pushes an action onto the stack and returns the id to remove it with.
        /// </summary>
        public Guid EnqueueAction(Action action)
        {
            Guid id = Guid.NewGuid();
            actions.Add(new KeyValuePair<Guid, Action>(id, action));
            return id;
        }

        /// <summary>
        /// Removes the action with the given id from the stack.
        /// </summary>
        public void Dequeue(Guid id)
        {
            actions.RemoveAll(delegate(KeyValuePair<Guid, Action> entry) { return entry.Key == id; });
        }
        #endregion

        #region Monobehaviour methods
        protected virtual void Update()
        {
            // The Android back button arrives as the Escape key.
            if (actions.Count > 0 && Input.GetKeyDown(KeyCode.Escape))
            {
                Action action = actions[actions.Count - 1].Value;
                if (action != null)
                    action();
            }
        }
        #endregion
    }
}

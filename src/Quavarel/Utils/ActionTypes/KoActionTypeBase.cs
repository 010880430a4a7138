/*
 * Abstract base for action types. Initialize stores a listener and two callbacks. RefreshState
 * compares the subclass's progressed value with the listener's target using the configured
 * operator, and calls the satisfy callback when the comparison holds. Dispose unregisters from
 * events and drops every reference.
 */
using UnityEngine;

namespace Quavarel.Utils.ActionTypes
{
    /// <summary>
    /// Base class implementation for the IActionType interface.
    /// Note that this is only here to make it easier to implement new action types.
    /// </summary>
    public abstract class KoActionTypeBase : IActionType, IEventListener, System.IDisposable
    {
        public KoActionListener ActionListener { get; protected set; }

        public abstract int ActionType { get; }
        protected System.Action satisfyListenerFunc = null;
        protected System.Action goalUpdatedFunc = null;

        public virtual void Initialize(KoActionListener actionListener, double initialValue, System.Action satisfyListenerFunc, System.Action goalUpdatedFunc)
        {
            ActionListener = actionListener;
            this.satisfyListenerFunc = satisfyListenerFunc;
            this.goalUpdatedFunc = goalUpdatedFunc;
        }

        public virtual void RefreshState()
        {
            if (ActionListener != null)
            {
                // The comparer returned by GetMathOperator is called as (progressed value,
                // actionValue), so progress is the left operand.
                if (KoMathTools.GetMathOperator(ActionListener.Init.mathOperator)(GetProgressedValue(), ActionListener.Init.actionValue))
                {
                    // Invoked without a null check, so Initialize must have supplied a callback
                    // before any refresh with a listener set.
                    satisfyListenerFunc();
                }
            }
        }

        public abstract double GetProgressedValue();

        public virtual void Dispose()
        {
            KoEvents.RemoveListener(this);

            // Once cleared, later RefreshState calls do nothing because the listener check fails.
            ActionListener = null;
            satisfyListenerFunc = null;
            goalUpdatedFunc = null;
        }
    }
}

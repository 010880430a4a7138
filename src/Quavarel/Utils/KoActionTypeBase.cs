/*
 * Shared base for action types that measure progress towards a goal and report when the satisfied
 * state changes. Initialize stores the listener's callbacks and creates the goal as a
 * KoDynamicNumber of the listener's goal type, so the goal itself can change over time. Each
 * change of the goal re-runs RefreshState and notifies the goal update. Subclasses supply
 * GetProgressedValue and call RefreshState from their own triggers. Dispose removes event
 * listeners and disposes the goal, leaving GoalValue null.
 */
using System;

namespace Quavarel.Utils
{
    public abstract class KoActionTypeBase : IEventListener, IDisposable
    {
        public abstract int ActionType { get; }

        public bool IsSatisfied { get; protected set; }

        public KoActionListener ActionListener { get; protected set; }

        public virtual KoDynamicNumber GoalValue { get; protected set; }
        protected Action goalUpdatedFunc;
        protected Action<bool> changeSatisfactionState;

        public virtual void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            ActionListener = actionListener;
            this.changeSatisfactionState = changeSatisfactionState;
            this.goalUpdatedFunc = goalUpdatedFunc;

            // InstantiateDynamicNumber gives null for an unknown type code, so the goal type must
            // match a registered KoDynamicNumber type for the next lines to work.
            GoalValue = KoDynamicNumber.InstantiateDynamicNumber(ActionListener.Init.goalType);
            // Subscribed before Initialize. The base parse writes the field directly, so the
            // starting value raises no update.
            GoalValue.numberUpdated += OnGoalValueUpdated;
            GoalValue.Initialize(ActionListener.Init.goalTarget);
        }

        public abstract double GetProgressedValue();

        public virtual void RefreshState()
        {
            if (ActionListener != null)
            {
                var oldState = IsSatisfied;
                IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator).Invoke(GetProgressedValue(), GoalValue.value);
                // The callback fires only when the satisfied state flips, not on every refresh.
                if (IsSatisfied != oldState)
                {
                    changeSatisfactionState(IsSatisfied);
                }
            }
        }

        public virtual void Dispose()
        {
            KoEvents.RemoveListener(this);
            ActionListener = null;
            changeSatisfactionState = null;
            goalUpdatedFunc = null;
            GoalValue.Dispose();
            GoalValue = null;
        }

        protected virtual void OnGoalValueUpdated()
        {
            RefreshState();
            if (goalUpdatedFunc != null)
            {
                goalUpdatedFunc();
            }
        }
    }
}

/*
 * An action type whose progress is the number of times the event named by the listener's action
 * target fires, starting from the initial value. Each firing raises the count, notifies the
 * goal-updated callback and re-checks satisfaction. The event listener is removed by the base
 * Dispose through RemoveListener(this).
 */
using System;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoEventActionType : KoActionTypeBase
    {
        public override int ActionType
        {
            get { return 2; }
        }

        double progressedValue = 0;

        public override void Initialize(KoActionListener actionListener, double initialValue,
            Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);
            progressedValue = initialValue;
            KoEvents.RegisterEventListener(ActionListener.Init.actionTarget, this,
                OnEventCalled);
        }

        public override double GetProgressedValue()
        {
            return progressedValue;
        }

        void OnEventCalled()
        {
            progressedValue++;
            // Unlike the stat and time types, this calls the callback without a null check, so the
            // listener must supply one.
            goalUpdatedFunc();
            RefreshState();
        }

        public override void RefreshState()
        {
            if (ActionListener != null)
            {
                // A goal of zero is compared as one instead. For example, with a greater-or-equal
                // operator, a single firing satisfies it.
                if (GoalValue.value == 0)
                {
                    var oldState = IsSatisfied;
                    IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator).Invoke(GetProgressedValue(), 1);
                    if (IsSatisfied != oldState)
                    {
                        changeSatisfactionState(IsSatisfied);
                    }
                }
                else
                {
                    base.RefreshState();
                }
            }
        }
    }
}

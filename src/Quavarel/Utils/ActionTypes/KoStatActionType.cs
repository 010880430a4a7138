/*
 * An action type that tracks a statistic kept by KoStatManager. The target is either
 * "name@session", which reads an existing session, or just a name. With just a name, a private
 * session keyed by the listener's GUID is begun here and ended on Dispose. Progress is the stat
 * plus the initial value. Each INCREMENT_STAT event for this stat name triggers a goal update and
 * a satisfaction check.
 */
using System;
using Quavarel.Managers;

namespace Quavarel.Utils.ActionTypes
{
    [AutoImport(typeof(KoActionListener))]
    public sealed class KoStatActionType : KoActionTypeBase
    {
        public override int ActionType
        {
            get { return 0; }
        }

        public string StatSession { get; private set; }
        public string StatName { get; private set; }
        double initialValue;
        bool ownsStatSession;

        public override void Initialize(KoActionListener actionListener, double initialValue, Action<bool> changeSatisfactionState, Action goalUpdatedFunc)
        {
            base.Initialize(actionListener, initialValue, changeSatisfactionState, goalUpdatedFunc);
            this.initialValue = initialValue;

            //Create the statistics session.
            var statData = ActionListener.Init.actionTarget.Split(StatDelimiter, 2);
            // Splitting with a limit of 2 keeps any further '@' in the session part; for example,
            // "kills@a@b" gives the name "kills" and the session "a@b".
            if (statData.Length == 2)
            {
                StatName = statData[0];
                StatSession = statData[1];
            }
            else
            {
                StatName = ActionListener.Init.actionTarget;
                StatSession = string.Format("action-listener-{0}", ActionListener.GUID.ToString());
                ownsStatSession = true;
                // ownsStatSession records that this instance began the session, so Dispose ends
                // only sessions begun here.
                KoStatManager.Get.BeginSession(StatSession, false);
            }

            //Register event to check for the statistic.
            KoEvents.RegisterEventListener("INCREMENT_STAT", this, delegate(EventParamsInfo epi)
            {
                if (epi.GetParameter<string>(0) == StatName &&
                    goalUpdatedFunc != null)
                {
                    goalUpdatedFunc();
                    RefreshState();
                }
            });
        }

        public override double GetProgressedValue()
        {
            return KoStatManager.Get.GetStat(StatSession, StatName) + initialValue;
        }

        public override void RefreshState()
        {
            var oldState = IsSatisfied;
            // The raw stat is compared with the goal minus the initial value, which shifts both
            // sides of the progress-versus-goal check by the same amount. For example, with
            // initial value 3, goal 10 and stat 7, the comparison is 7 against 7.
            IsSatisfied = KoMathTools.GetMathOperator(ActionListener.Init.mathOperator).Invoke(KoStatManager.Get.GetStat(StatSession, StatName),
                    GoalValue.value - initialValue);
            if (IsSatisfied != oldState)
            {
                changeSatisfactionState(IsSatisfied);
            }
        }

        public override void Dispose()
        {
            if (KoStatManager.Exists)
            {
                // Goals held by the stat manager for this instance are removed before the owned
                // session is ended.
                KoStatManager.Get.RemoveGoals(this);
                if (ownsStatSession)
                {
                    KoStatManager.Get.EndSession(StatSession);
                }
            }

            base.Dispose();
        }

        #region Static

        static readonly char[] StatDelimiter = { '@' };

        #endregion
    }
}

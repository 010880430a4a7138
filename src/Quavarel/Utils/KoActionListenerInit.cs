using System;

namespace Quavarel.Utils
{
    /// <summary>
    /// What a <see cref="KoActionListener"/> waits for, as a data row gives it: the action (its type and target),
    /// the goal (a dynamic number type and its target), and the operator comparing the progress with the goal.
    /// </summary>
    [Serializable]
    public class KoActionListenerInit
    {
        /// <summary>
        /// The <see cref="KoActionTypeBase.ActionType"/>: 0 stat, 1 time, 2 event.
        /// </summary>
        public int actionType;

        /// <summary>
        /// The stat ("name" or "name@session") or the event the action watches.
        /// </summary>
        public string actionTarget;

        /// <summary>
        /// The <see cref="KoDynamicNumber.BaseNumberTypes"/> of the goal.
        /// </summary>
        public int goalType;

        public string goalTarget;

        /// <summary>
        /// See <see cref="KoMathTools.GetMathOperator"/>.
        /// </summary>
        public string mathOperator = ">=";
    }
}

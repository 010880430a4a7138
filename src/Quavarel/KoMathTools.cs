using System;

namespace Quavarel
{
    public static class KoMathTools
    {
        #region Public Methods
        /// <summary>
        /// The comparison a math operator symbol stands for: "==", "!=", "&gt;", "&gt;=", "&lt;" or "&lt;=".
        /// An unknown symbol compares with "&gt;=".
        /// </summary>
        public static Func<double, double, bool> GetMathOperator(string mathOperator)
        {
            switch ((mathOperator ?? string.Empty).Trim())
            {
                case "==":
                case "=":
                    return (lhs, rhs) => lhs == rhs;
                case "!=":
                    return (lhs, rhs) => lhs != rhs;
                case ">":
                    return (lhs, rhs) => lhs > rhs;
                case "<":
                    return (lhs, rhs) => lhs < rhs;
                case "<=":
                    return (lhs, rhs) => lhs <= rhs;
                default:
                    return (lhs, rhs) => lhs >= rhs;
            }
        }

        /// <summary>
        /// Calls the action with every value of the enum.
        /// </summary>
        public static void EnumForEach<T>(Action<T> action) where T : struct
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                action(value);
            }
        }

        /// <summary>
        /// Reverses the byte order of the value.
        /// </summary>
        public static uint SwapEndianness(uint value)
        {
            return ((value & 0x000000FF) << 24) |
                   ((value & 0x0000FF00) << 8) |
                   ((value & 0x00FF0000) >> 8) |
                   ((value & 0xFF000000) >> 24);
        }
        #endregion
    }
}

/*
 * Holds a numeric modifier as a flat amount, an additive percentage and a multiplicative factor,
 * and folds a stack of modifiers into one with the * operator, whose Result then gives the final
 * number.
 */
using System;

namespace Quavarel
{
    /// <summary>
    /// A change to a number: Result = Flat * (1 + PercentIncrementing) * PercentCompounding.
    /// Increments add up, compounding percentages multiply; combining two modifiers (*) does both.
    /// </summary>
    [Serializable]
    public struct Modifier
    {
        #region Types
        [Flags]
        public enum BitFlags
        {
            None = 0,
        }
        #endregion

        #region Fields
        public double Flat;
        public double PercentIncrementing;
        public double PercentCompounding;
        public BitFlags flags;
        #endregion

        #region Construction
        public Modifier(Modifier other)
        {
            Flat = other.Flat;
            PercentIncrementing = other.PercentIncrementing;
            PercentCompounding = other.PercentCompounding;
            flags = other.flags;
        }

        public Modifier(double flat, double percentIncrementing, double percentCompounding, BitFlags flags)
        {
            Flat = flat;
            PercentIncrementing = percentIncrementing;
            PercentCompounding = percentCompounding;
            this.flags = flags;
        }

        public static Modifier Identity()
        {
            // Combining any modifier with this leaves it unchanged (flat + 0, increment + 0,
            // compounding × 1), so it is the start value for a fold; default(Modifier) would
            // instead set compounding to 0 and make Result 0.
            return new Modifier(0, 0, 1, BitFlags.None);
        }
        #endregion

        #region Operations
        public double Result
        {
            // Example: Flat 10, PercentIncrementing 0.5 and PercentCompounding 2 give 10 × 1.5 × 2
            // = 30.
            get { return Flat * (1 + PercentIncrementing) * PercentCompounding; }
        }

        public static Modifier operator *(Modifier lhs, Modifier rhs)
        {
            // Two +0.5 increments add up to 1.0, a factor of 2, while two 1.5 compounding factors
            // give 2.25; flags are ORed.
            return new Modifier(lhs.Flat + rhs.Flat, lhs.PercentIncrementing + rhs.PercentIncrementing, lhs.PercentCompounding * rhs.PercentCompounding, lhs.flags | rhs.flags);
        }
        #endregion
    }
}

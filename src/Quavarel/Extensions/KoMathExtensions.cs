/*
 * Treats floats or doubles as equal when their absolute difference is at most epsilon, so 1.0 and
 * 1.05 match with epsilon 0.1.
 */
using System;

namespace Quavarel.Extensions
{
    public static class KoMathExtensions
    {
        public static bool EpsilonCompare(this float lhs, float rhs, float epsilon)
        {
            float difference = Math.Abs(lhs - rhs);
            return difference <= epsilon;
        }

        public static bool EpsilonCompare(this double lhs, double rhs, double epsilon)
        {
            double difference = Math.Abs(lhs - rhs);
            return difference <= epsilon;
        }
    }
}

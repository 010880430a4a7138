using System;

namespace Quavarel
{
    /// <summary>
    /// The framework's shared source of random numbers.
    /// </summary>
    public static class KoRandomizer
    {
        #region Variables
        private static readonly Random random = new Random();
        #endregion

        #region Public Methods
        /// <summary>
        /// A non-negative random integer.
        /// </summary>
        public static int Next()
        {
            return random.Next();
        }

        /// <summary>
        /// A random number in [0, 1).
        /// </summary>
        public static double NextDouble()
        {
            return random.NextDouble();
        }
        #endregion
    }
}

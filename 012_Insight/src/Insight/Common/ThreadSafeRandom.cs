using System;

namespace Insight.Common
{
    /// <summary>
    /// Creates a static random generator that is thread safe
    /// </summary>
    public class ThreadSafeRandom
    {
        /// <summary>
        /// One shared generator seeded from a new Guid's hash rather than the clock, so the
        /// sequence differs between runs.
        /// </summary>
        private static Random random = new Random(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// Returns a non-negative random number.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer greater than or equal to 0 and less than System.Int32.MaxValue.
        /// </returns>
        public static int Next()
        {
            // System.Random is not safe for concurrent use, so every call takes the same lock and
            // calls run one at a time.
            lock (random)
            {
                return random.Next();
            }
        }

        /// <summary>
        /// Returns a non-negative random number less than the specified maximum.
        /// </summary>
        /// <param name="maxValue">
        /// The exclusive upper bound of the random number to be generated. maxValue must be greater than or equal to 0.
        /// </param>
        /// <returns>
        /// A 32-bit signed integer greater than or equal to 0, and less than maxValue; that is,
        /// the range of return values includes 0 but not maxValue. If maxValue equals 0,
        /// maxValue is returned.
        /// </returns>
        public static int Next(int maxValue)
        {
            // A negative maxValue makes Random throw ArgumentOutOfRangeException.
            lock (random)
            {
                return random.Next(maxValue);
            }
        }

        /// <summary>
        /// Returns a random number within a specified range.
        /// </summary>
        /// <param name="minValue">
        /// The inclusive lower bound of the random number returned.
        /// </param>
        /// <param name="maxValue">
        /// The exclusive upper bound of the random number returned. maxValue must be greater
        /// than or equal to minValue.
        /// </param>
        /// <returns>
        /// A 32-bit signed integer greater than or equal to minValue and less than maxValue; that is,
        /// the range of return values includes minValue but not maxValue. If minValue equals
        /// maxValue, minValue is returned.
        /// </returns>
        public static int Next(int minValue, int maxValue)
        {
            // A minValue above maxValue makes Random throw ArgumentOutOfRangeException.
            lock (random)
            {
                return random.Next(minValue, maxValue);
            }
        }

        /// <summary>
        /// Returns a random number between 0.0 and 1.0.
        /// </summary>
        /// <returns>
        /// A double-precision floating point number greater than or equal to 0.0, and less
        /// than 1.0.
        /// </returns>
        public static double NextDouble()
        {
            lock (random)
            {
                return random.NextDouble();
            }
        }

        /// <summary>
        /// Returns a random number between minValue and maxValue.
        /// </summary>
        public static double NextDouble(double minValue, double maxValue)
        {
            lock (random)
            {
                // Scales [0, 1) onto [minValue, maxValue). With minValue 2 and maxValue 5, a draw
                // of 0.5 gives 3.5. If maxValue is below minValue, the result lies in (maxValue,
                // minValue].
                return minValue + random.NextDouble() * (maxValue - minValue);
            }
        }
    }
}

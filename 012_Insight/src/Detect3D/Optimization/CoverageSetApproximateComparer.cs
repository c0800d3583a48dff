/*
 * Treats two coverage sets as equal when they have the same count and, entry by entry in the same
 * order, every level value differs by at most 0.001, so 0.9500 and 0.9508 match. Hashing by count
 * gives matching sets equal hashes.
 */
using System;
using System.Collections.Generic;

namespace Detect3D.Optimization
{
    internal class CoverageSetApproximateComparer : IEqualityComparer<CoverageSet>
    {
        public bool Equals(CoverageSet x, CoverageSet y)
        {
            if (x.Count != y.Count)
            {
                return false;
            }

            for (int i = 0; i < x.Count; i++)
            {
                var xCoverage = x[i];
                var yCoverage = y[i];

                for (int j = 0; j < CoverageResults.Levels; j++)
                {
                    if (Math.Abs(xCoverage[j] - yCoverage[j]) > 0.001) { return false; }
                }
            }

            return true;
        }

        public int GetHashCode(CoverageSet obj)
        {
            return obj == null ? 0 : obj.Count;
        }
    }
}

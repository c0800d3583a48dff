/*
 * DoubleSet is a serializable list of doubles with copy constructors, and DoubleSetComparer gives
 * these sets value equality, so they can act as keys in hash-based collections. Two sets count as
 * the same when they hold the same doubles in the same order.
 */
using Detect3D;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace Insight.Optimization
{
    [Serializable]
    public class DoubleSet : List<double>
    {
        #region Constructors

        internal DoubleSet() { }

        internal DoubleSet(DoubleSet another)
        {
            foreach (double d in another)
                this.Add(d);
        }

        /// <summary>
        /// Passes the source count to the base constructor to reserve capacity, then appends each
        /// value in order.
        /// </summary>
        internal DoubleSet(List<double> dlist)
            :base(dlist.Count)
        {
            foreach (double d in dlist)
                this.Add(d);
        }
        #endregion
    }

    internal class DoubleSetComparer : IEqualityComparer<DoubleSet>
    {
        public bool Equals(DoubleSet x, DoubleSet y)
        {
            // Different numbers of doubles means they can't be equal
            if (x.Count != y.Count)
                return false;

            // Compares values position by position with ==, so {1, 2} and {2, 1} are not equal.
            for (int i = 0; i < x.Count; i++)
            {
                // One of the doubles is not the same
                if (x[i] != y[i])
                    return false;
            }

            // All doubles were the same
            return true;            
            
        }

        public int GetHashCode(DoubleSet obj)
        {
            // Equal sets always have equal counts, so hashing by count agrees with Equals. For
            // example, {1, 2} and {3, 4} both hash to 2, and Equals then tells them apart.
            return obj.Count;
        }
    }
}

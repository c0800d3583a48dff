using Detect3D;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace Insight.Optimization
{
    [Serializable]
    public class LocationSet : List<Location>
    {
        #region Constructors

        internal LocationSet() : base() { }

        /// <summary>
        /// Shallow copy: the same Location instances are shared with the source set.
        /// </summary>
        internal LocationSet(LocationSet another)
            : base (another.Count)
        {
            foreach (Location l in another)
                this.Add(l);
        }

        internal LocationSet(List<Location> locations)
            : base(locations.Count)
        {
            foreach (Location l in locations)
                this.Add(l);
        }

        #endregion
    }

    internal class LocationSetComparer : IEqualityComparer<LocationSet>
    {
        /// <summary>
        /// Order matters, so the same points in a different order are unequal. A null argument
        /// throws.
        /// </summary>
        public bool Equals(LocationSet x, LocationSet y)
        {
            // Different numbers of locations means they can't be equal
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                // One of the cameras location is not equal to the other
                if (x[i].LocationPoint != y[i].LocationPoint)
                    return false;
            }

            // All cameras were in the same location
            return true;            
            
        }

        public int GetHashCode(LocationSet obj)
        {
            // Equal sets always have the same count, so they always hash alike. All sets of one
            // size share a bucket.
            return obj.Count;
        }
    }
}

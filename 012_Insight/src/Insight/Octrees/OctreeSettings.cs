/*
 * Holds the octree's maximum refinement level and its minimum and maximum corner points as a
 * serializable settings object whose properties simply wrap private fields.
 */
namespace Insight.Octrees
{
    using System;
    using devDept.Geometry;
    using Insight.ViewModels;
    using Insight.Maths;

    [Serializable]
    public class OctreeSettings
    {
        int maxLevel;
        Point3D maxPoint;
        Point3D minPoint;

        internal int MaxLevel
        {
            get { return maxLevel; }
            set { maxLevel = value; }
        }

        internal Point3D MaxPoint
        {
            get { return maxPoint; }
            set { maxPoint = value; }
        }

        internal Point3D MinPoint
        {
            get { return minPoint; }
            set { minPoint = value; }
        }
    }
}

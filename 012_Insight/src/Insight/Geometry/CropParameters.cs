/*
 * Static properties that hold the settings for a crop: the geometry list, a box origin and
 * extents, and flags for which side is removed, whether multiple crops run and background running.
 */
using devDept.Geometry;
using System.Collections.Generic;

namespace Insight.Geometry
{
    internal static class CropParameters
    {
        internal static List<Geometry> GeometryToCrop { get; set; }
        internal static Point3D Origin { get; set; }
        internal static Vector3D Extents { get; set; }
        internal static bool RemoveOutside { get; set; }
        internal static bool RemoveIfNoneRemains { get; set; }
        internal static bool MultipleCrop { get; set; }
        internal static bool IsRunningInBackground { get; set; }
    }
}

using devDept.Geometry;
using Insight.Maths;

namespace Insight.Common
{
    public partial class Utilities
    {
        /// <summary>
        /// The corners of the box of two length points, in the first point's unit.
        /// </summary>
        internal static LengthPoint3D GetMinPoint(LengthPoint3D p1, LengthPoint3D p2) { return new LengthPoint3D(GetMinPoint((Point3D)p1, p2), p1.Unit); }
        internal static LengthPoint3D GetMaxPoint(LengthPoint3D p1, LengthPoint3D p2) { return new LengthPoint3D(GetMaxPoint((Point3D)p1, p2), p1.Unit); }

        /// <summary>
        /// The point halfway between two length points, in the first point's unit.
        /// </summary>
        internal static LengthPoint3D GetMidPoint(LengthPoint3D p1, LengthPoint3D p2) { return new LengthPoint3D(GetMidPoint((Point3D)p1, p2), p1.Unit); }
    }
}

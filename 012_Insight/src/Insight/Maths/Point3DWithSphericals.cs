using devDept.Geometry;

using Insight.Common;

namespace Insight.Maths
{
    class Point3DWithSphericals : Point3D
    {
        //carries the point + its spherical coordinates relative to a given origin point

        private double az, el, r;
        internal double Az { get { return az; } }
        internal double El { get { return el; } }
        internal double R { get { return r; } }

        internal Point3DWithSphericals(Point3D point): base(point)
        {
            // Computed once here; later changes to X, Y or Z do not update them.
            Utilities.cart2sph(point, out az, out el, out r);
        }

    }
}

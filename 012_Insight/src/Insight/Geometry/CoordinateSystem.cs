/*
 * Holds a 3D frame as an origin plus three axis vectors and builds Eyeshot transformations that
 * map between the world frame and this frame.
 */
using System;
using devDept.Geometry;

namespace Insight.Geometry
{
    [Serializable]
    internal class CoordinateSystem
    {
        private Vector3D v;

        internal Point3D Origin { get; set; }
        internal Vector3D AxisX { get; set; }
        internal Vector3D AxisY { get; set; }
        internal Vector3D AxisZ { get; set; }

        /// <summary>
        /// Defaults to the world frame, so both transformations built from it map the world frame
        /// onto itself.
        /// </summary>
        internal CoordinateSystem() : this(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ) { }
        /// <summary>
        /// The axes are stored as given; nothing here normalizes them or checks that they are
        /// perpendicular.
        /// </summary>
        internal CoordinateSystem(Point3D origin, Vector3D axisX, Vector3D axisY, Vector3D axisZ)
        {
            Origin = origin;
            AxisX = axisX;
            AxisY = axisY;
            AxisZ = axisZ;
        }

        /// <summary>
        /// Passes the world frame as the first frame and this frame as the second to ChangeBasis;
        /// ReverseBasisTransformation passes the same two frames in the opposite order.
        /// </summary>
        internal Transformation BasisTransformation()
        {
            Transformation xform = new Transformation();
            xform.ChangeBasis(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ, Origin, AxisX, AxisY, AxisZ);
            return xform;
        }


        internal Transformation ReverseBasisTransformation()
        {
            Transformation xform = new Transformation();
            xform.ChangeBasis(Origin, AxisX, AxisY, AxisZ, Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ);
            return xform;
        }


        /// <summary>
        /// Returns axis based on direction: 0 = x, 1 = y, else z
        /// </summary>
        internal Vector3D AxisInDirection(int direction)
        {
            // Any value other than 0 or 1, including negatives or values of 2 and above, falls
            // through to AxisZ, so an out-of-range direction never throws.
            if (direction == 0)
            {
                return AxisX;
            }
            else if (direction == 1)
            {
                return AxisY;
            }
            else
            {
                return AxisZ;
            }
        }
    }
}

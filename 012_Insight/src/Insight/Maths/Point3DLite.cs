/*
 * A light mutable point with X, Y and Z and a spare Flag. It offers indexed access to its
 * coordinates, distance helpers, in-place transformation by an Eyeshot Transformation, and an
 * explicit conversion to Point3D. HalfEdgeVertex builds on it.
 */
using devDept.Geometry;

namespace Insight.Maths
{
    class Point3DLite
    {
        internal double X { get; set; }
        internal double Y { get; set; }
        internal double Z { get; set; }
        /// <summary>
        /// Nothing in this class reads or writes Flag, and the conversion to Point3D drops it.
        /// </summary>
        internal bool Flag { get; set; }

        /// <summary>
        /// 0 maps to X and 1 to Y. Any other index, such as 2, 7 or -1, maps to Z.
        /// </summary>
        internal double this[int n]
        {
            get
            {
                if (n == 0)
                {
                    return X;
                }
                else if (n == 1)
                {
                    return Y;
                }
                else
                {
                    return Z;
                }
            }

            set
            {
                if (n == 0)
                {
                    X = value;
                }
                else if (n == 1)
                {
                    Y = value;
                }
                else
                {
                    Z = value;
                }
            }
        }


        internal Point3DLite() : this(0.0, 0.0, 0.0) { }

        //copy ctor
        internal Point3DLite(Point3DLite another) : this(another.X, another.Y, another.Z) { }

        internal Point3DLite(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Uses this point's own Z, so the result is the distance in the XY plane.
        /// </summary>
        internal double DistanceTo(double x, double y)
        {
            return DistanceTo(x, y, Z);
        }

        internal double DistanceTo(double x, double y, double z)
        {
            double dx = x - X;
            double dy = y - Y;
            double dz = z - Z;

            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        internal double DistanceTo(Point3DLite another)
        {
            return DistanceTo(another.X, another.Y, another.Z);
        }

        internal double DistanceTo(Point3D p)
        {
            return DistanceTo(p.X, p.Y, p.Z);
        }

        internal void TransformBy(Transformation xform)
        {
            // Row r of the matrix gives output coordinate r. A matrix whose only change from the
            // identity is mx[0, 3] = 5 moves (1,2,3) to (6,2,3).
            double[,] mx = xform.Matrix;

            double w = 1.0;

            // Treats the point as the column vector (x, y, z, 1) multiplied by the matrix, so column 3 is added
            // as-is. No fourth output is computed, so there is no divide by w.
            double x = mx[0, 0] * X + mx[0, 1] * Y + mx[0, 2] * Z + mx[0, 3] * w;
            double y = mx[1, 0] * X + mx[1, 1] * Y + mx[1, 2] * Z + mx[1, 3] * w;
            double z = mx[2, 0] * X + mx[2, 1] * Y + mx[2, 2] * Z + mx[2, 3] * w;

            // The new values are computed first and assigned after, so each line reads the old X,
            // Y and Z.
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public static explicit operator Point3D(Point3DLite p)
        {
            // Gives a new Point3D with the same coordinates.
            return new Point3D(p.X, p.Y, p.Z);
        }

        public override string ToString()
        {
            return "(" + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ")";
        }
    }
}

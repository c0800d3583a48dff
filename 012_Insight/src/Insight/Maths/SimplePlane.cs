using devDept.Geometry;

namespace Insight.Maths
{
    /// <summary>
    /// Serializable brep plane
    /// </summary>
    [System.Serializable]
    public class SimplePlane : Plane
    {
        /// <summary>
        /// Is this the original XY plane
        /// </summary>
        internal bool IsXYPlane
        {
            get
            {
                // Exact equality with 1, so only a normal exactly along +Z counts. A normal along
                // -Z, or one off by rounding, gives false.
                return Vector3D.Dot(AxisZ, Vector3D.AxisZ) == 1;
            }
        }

        /// <summary>
        /// Is this the original ZX plane
        /// </summary>
        internal bool IsZXPlane
        {
            get
            {
                // The ZX plane is recognised by its normal pointing along +Y.
                return Vector3D.Dot(AxisZ, Vector3D.AxisY) == 1;
            }
        }

        /// <summary>
        /// Is this the original YZ plane
        /// </summary>
        internal bool IsYZPlane
        {
            get
            {
                // The YZ plane is recognised by its normal pointing along +X.
                return Vector3D.Dot(AxisZ, Vector3D.AxisX) == 1;
            }
        }

        internal int NormalCoordinate
        {
            get
            {
                // Index of the coordinate the normal points along: X 0, Y 1, Z 2. Any plane that
                // is not XY, ZX or YZ also returns 0, the same as YZ.
                int index = 0;
                if (IsXYPlane)
                {
                    index = 2;
                }
                else if (IsZXPlane)
                {
                    index = 1;
                }
                else if (IsYZPlane)
                {
                    index = 0;
                }

                return index;
            }
        }

        /// <summary>
        /// Normal direction string if plane this equals XY, YZ, or ZX, else empty string
        /// </summary>
        public string NormalString
        {
            get
            {
                // Stays empty for planes whose normal is not exactly +X, +Y or +Z.
                string s = "";
                if (IsXYPlane)
                {
                    s = "Z";
                }
                else if (IsZXPlane)
                {
                    s = "Y";
                }
                else if (IsYZPlane)
                {
                    s = "X";
                }
                return s;
            }
        }

        /// <summary>
        /// Plane name string if plane this equals XY, YZ, or ZX, else empty string
        /// </summary>
        public string PlaneString
        {
            get
            {
                // Stays empty for any plane that is not XY, ZX or YZ.
                string s = "";
                if (IsXYPlane)
                {
                    s = "XY";
                }
                else if (IsZXPlane)
                {
                    s = "ZX";
                }
                else if (IsYZPlane)
                {
                    s = "YZ";
                }
                return s;
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="another"></param>
        internal SimplePlane(SimplePlane another)
            : this(new Vector3D(another.AxisZ.X, another.AxisZ.Y, another.AxisZ.Z))
        {
        }

        /// <summary>
        /// Creat a plane by normal axis, x axis is derived from normal as well
        /// </summary>
        /// <param name="axis"></param>
        public SimplePlane(Vector3D axis) : base(axis)
        {
        }

        /// <summary>
        /// XY plane
        /// </summary>
        public static SimplePlane XY
        {
            get
            {
                // A new instance on every call, so a caller changing it affects no other caller.
                return new SimplePlane(Vector3D.AxisZ);
            }
        }

        /// <summary>
        /// ZX plane
        /// </summary>
        public static SimplePlane ZX
        {
            get
            {
                return new SimplePlane(Vector3D.AxisY);
            }
        }

        /// <summary>
        /// YZ plane
        /// </summary>
        public static SimplePlane YZ
        {
            get
            {
                return new SimplePlane(Vector3D.AxisX);
            }
        }

        /// <summary>
        /// Base string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Same direction means the two planes are equal to each other
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var another = obj as SimplePlane;
            // Only the normal direction is compared, and it must match exactly. Parallel planes at
            // different positions count as equal, and planes with opposite normals do not.
            return another != null && Vector3D.Dot(AxisZ, another.AxisZ) == 1;
        }

        public override int GetHashCode()
        {
            // Equals compares only the normal by a dot product, so every plane shares one hash code.
            return 0;
        }
    }
}

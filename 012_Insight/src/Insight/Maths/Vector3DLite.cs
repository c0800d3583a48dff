using System;

namespace Insight.Maths
{
    /// <summary>
    /// Vector3D serializable surragate to E3DXAttributes
    /// </summary>
    [Serializable]
    class Vector3DLite : Point3DLite
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        internal Vector3DLite() : this(0, 0, 0)
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="another"></param>
        internal Vector3DLite(Vector3DLite another) : this(another.X, another.Y, another.Z)
        {
        }

        /// <summary>
        /// Set vec by components
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        internal Vector3DLite(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Vector length
        /// </summary>
        /// <returns></returns>
        internal double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Square of the length of the vector
        /// </summary>
        /// <returns></returns>
        internal double LengthSquared()
        {
            // Avoids the square root when only comparing lengths.
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// Keep the direction, but set the length to 1
        /// </summary>
        internal void Normalize()
        {
            // Example: (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8).
            var len = Length();
            // A zero vector is left as (0, 0, 0) instead of being divided into NaN.
            if (len > 0)
            {
                X /= len;
                Y /= len;
                Z /= len;
            }
        }

        /// <summary>
        /// Base string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Formats with the current culture, so the decimal separator may be a comma and clash
            // with the separating commas.
            return "(" + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ")";
        }
    }
}

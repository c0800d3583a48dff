// Stand-in for TALLENEX.Shared.Geometry.Box and CoordinateSystem of the outside geometry library:
// called members only.
using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>Axis-aligned box; a new box is empty until a point is added.</summary>
    [Serializable]
    public class Box
    {
        private Vector3 mMin, mMax;

        public Box()
            : this(new Vector3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity),
                   new Vector3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity))
        {
        }

        public Box(Vector3 min, Vector3 max) { mMin = min; mMax = max; }

        public Vector3 MinPoint { get { return mMin; } }
        public Vector3 MaxPoint { get { return mMax; } }

        public void Expand(Vector3 point)
        {
            for (int i = 0; i < 3; i++)
            {
                mMin[i] = Math.Min(mMin[i], point[i]);
                mMax[i] = Math.Max(mMax[i], point[i]);
            }
        }

        public void Inflate(double amount)
        {
            mMin -= amount * Vector3.One;
            mMax += amount * Vector3.One;
        }

        /// <summary>Boxes that touch count as intersecting.</summary>
        public bool Intersects(Box other)
        {
            for (int i = 0; i < 3; i++)
                if (mMin[i] > other.mMax[i] || other.mMin[i] > mMax[i])
                    return false;
            return true;
        }

        public IEnumerable<Vector3> GetBoundaryVertices()
        {
            for (int i = 0; i < 8; i++)
                yield return new Vector3((i & 1) == 0 ? mMin.X : mMax.X, (i & 2) == 0 ? mMin.Y : mMax.Y, (i & 4) == 0 ? mMin.Z : mMax.Z);
        }
    }

    /// <summary>Frame of three orthonormal axes placed at an origin.</summary>
    [Serializable]
    public class CoordinateSystem
    {
        private readonly Vector3 mX, mY, mZ, mOrigin;

        public CoordinateSystem(Vector3 x, Vector3 y, Vector3 z, Vector3 origin)
        {
            mX = x; mY = y; mZ = z; mOrigin = origin;
        }

        public Vector3 VectorGlobalToLocal(Vector3 v) { return new Vector3(v % mX, v % mY, v % mZ); }
        public Vector3 VectorLocalToGlobal(Vector3 v) { return v.X * mX + v.Y * mY + v.Z * mZ; }
        public Vector3 PositionGlobalToLocal(Vector3 p) { return VectorGlobalToLocal(p - mOrigin); }
        public Vector3 PositionLocalToGlobal(Vector3 p) { return mOrigin + VectorLocalToGlobal(p); }
    }
}

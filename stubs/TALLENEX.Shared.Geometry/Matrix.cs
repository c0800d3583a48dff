// Stand-in for TALLENEX.Shared.Geometry.Matrix3, Matrix4 and Quaternion of the outside geometry
// library: called members only. Matrix4 holds an affine transform (3x3 part and translation).
using System;

namespace TALLENEX.Shared.Geometry
{
    [Serializable]
    public class Matrix3
    {
        internal readonly double[] M = new double[9]; // row-major

        public static Matrix3 Identity
        {
            get { Matrix3 m = new Matrix3(); m.M[0] = m.M[4] = m.M[8] = 1; return m; }
        }

        /// <summary>Right-handed rotation about the axis by the angle in radians.</summary>
        public static Matrix3 AxisAngleRotation(Vector3 axis, double angle)
        {
            Vector3 a = axis.GetNormalizedCopy();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Matrix3 m = new Matrix3();
            double[] r = {
                t * a.X * a.X + c,       t * a.X * a.Y - s * a.Z, t * a.X * a.Z + s * a.Y,
                t * a.X * a.Y + s * a.Z, t * a.Y * a.Y + c,       t * a.Y * a.Z - s * a.X,
                t * a.X * a.Z - s * a.Y, t * a.Y * a.Z + s * a.X, t * a.Z * a.Z + c };
            r.CopyTo(m.M, 0);
            return m;
        }

        internal Vector3 Apply(Vector3 v)
        {
            return new Vector3(M[0] * v.X + M[1] * v.Y + M[2] * v.Z,
                               M[3] * v.X + M[4] * v.Y + M[5] * v.Z,
                               M[6] * v.X + M[7] * v.Y + M[8] * v.Z);
        }
    }

    [Serializable]
    public struct Matrix4
    {
        private Matrix3 mLinear;
        private Vector3 mTranslation;

        public static Matrix4 Identity
        {
            get { return new Matrix4 { mLinear = Matrix3.Identity, mTranslation = Vector3.Zero }; }
        }

        /// <summary>Scales, then rotates, then translates.</summary>
        public static Matrix4 ComposeMatrix(Matrix3 rotation, Vector3 scale, Vector3 translation)
        {
            Matrix3 m = new Matrix3();
            for (int i = 0; i < 9; i++)
                m.M[i] = rotation.M[i] * scale[i % 3];
            return new Matrix4 { mLinear = m, mTranslation = translation };
        }

        public static Vector3 operator *(Matrix4 m, Vector3 v)
        {
            return m.mLinear.Apply(v) + m.mTranslation;
        }

        /// <summary>The product applies b first, then a.</summary>
        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            Matrix3 m = new Matrix3();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        m.M[3 * i + j] += a.mLinear.M[3 * i + k] * b.mLinear.M[3 * k + j];
            return new Matrix4 { mLinear = m, mTranslation = a * b.mTranslation };
        }
    }

    [Serializable]
    public struct Quaternion
    {
        private readonly double mW, mX, mY, mZ;

        public Quaternion(double w, double x, double y, double z) { mW = w; mX = x; mY = y; mZ = z; }

        internal static Quaternion FromAxisAngle(Vector3 axis, double angle)
        {
            Vector3 a = Math.Sin(angle / 2) * axis.GetNormalizedCopy();
            return new Quaternion(Math.Cos(angle / 2), a.X, a.Y, a.Z);
        }

        internal Quaternion Normalized()
        {
            double l = Math.Sqrt(mW * mW + mX * mX + mY * mY + mZ * mZ);
            return new Quaternion(mW / l, mX / l, mY / l, mZ / l);
        }

        /// <summary>Rotates the vector.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.mX, q.mY, q.mZ);
            Vector3 t = 2.0 * (u * v);
            return v + q.mW * t + u * t;
        }
    }
}

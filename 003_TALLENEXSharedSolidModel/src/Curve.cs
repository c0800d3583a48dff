/*
 * Abstract base for edge curves: subclasses supply transforms between coordinate systems and by
 * matrix, cloning, position and tangent at a parameter t, and the parameter nearest a given point.
 */
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    [System.Serializable]
    public abstract class Curve
    {
        internal abstract void TransformGlobalToLocal(CoordinateSystem local);
        internal abstract void TransformLocalToGlobal(CoordinateSystem local);
        internal abstract void Transform(Matrix4 transform);
        internal abstract Curve Clone();

        public abstract Vector3 EvaluatePosition(double t);
        public abstract Vector3 EvaluateTangent(double t);
        public abstract double NearParameter(Vector3 pos);
    }
}

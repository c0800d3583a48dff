/*
 * Abstract base for face geometry: internal coordinate transforms and cloning, plus public
 * evaluation of a position and a normal from a Vector2, mapping a Vector3 back to a Vector2, and
 * Reverse.
 */
using System;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    [Serializable]
    public abstract class Surface
    {
        abstract internal void TransformGlobalToLocal(CoordinateSystem local);
        abstract internal void TransformLocalToGlobal(CoordinateSystem local);
        abstract internal void Transform(Matrix4 transform);
        abstract internal Surface Clone();

        public abstract Vector3 EvaluatePosition(Vector2 uv);
        public abstract Vector3 EvaluateNormal(Vector2 uv);
        public abstract Vector2 NearParameters(Vector3 pos);
        public abstract void Reverse();
    }
}

/*
 * Represents an infinite line by a stored position and direction, evaluated as position + t *
 * direction. It supports cloning and in-place transforms between global and local coordinate
 * systems.
 */
using System;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    [Serializable]
    public class Line : Curve
    {
        private Vector3 mPosition;
        private Vector3 mDirection;

        public Line(Vector3 position, Vector3 direction)
        {
            mPosition = position;
            mDirection = direction;
        }

        /// <summary>
        /// Vector3 is a struct (Offset wraps it in Nullable), so this copy shares no state with
        /// right and Clone gives an independent line.
        /// </summary>
        public Line(Line right)
        {
            mPosition = right.mPosition;
            mDirection = right.mDirection;
        }

        public Vector3 Position
        {
            get { return mPosition; }
        }

        public Vector3 Direction
        {
            get { return mDirection; }
            // Only the direction can be set from outside; the position changes only through
            // constructors and transforms.
            set { mDirection = value; }
        }

        internal override Curve Clone()
        {
            return new Line(this);
        }

        internal override void TransformGlobalToLocal(CoordinateSystem local)
        {
            mPosition = local.PositionGlobalToLocal(mPosition);
            mDirection = local.VectorGlobalToLocal(mDirection);
        }

        internal override void TransformLocalToGlobal(CoordinateSystem local)
        {
            mPosition = local.PositionLocalToGlobal(mPosition);
            mDirection = local.VectorLocalToGlobal(mDirection);
        }

        internal override void Transform(Matrix4 transform)
        {
            // The direction is turned into a second point 1000 units along the line, so the matrix
            // acts on it as on a point and not on a free vector. The new direction is the
            // normalized difference of the two transformed points.
            var rightDirection = mPosition + 1000 * mDirection;
            rightDirection = transform * rightDirection;
            mPosition = transform * mPosition;
            mDirection = (rightDirection - mPosition).GetNormalizedCopy();
        }

        public override Vector3 EvaluatePosition(double t)
        {
            return mPosition + t * mDirection;
        }

        public override Vector3 EvaluateTangent(double t)
        {
            return mDirection;
        }

        /// <summary>
        /// Scalar projection of pos - position onto the direction; it is the parameter of the
        /// nearest point only if the direction has unit length.
        /// </summary>
        public override double NearParameter(Vector3 pos)
        {
            return (pos - mPosition) % mDirection;
        }
    }
}

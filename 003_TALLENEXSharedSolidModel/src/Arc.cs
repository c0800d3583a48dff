/*
 * Defines a circle as a centre, a radius and two in-plane unit directions X and Y, with points
 * given by centre + r(cos t·X + sin t·Y). Position, tangent and the mapping from a point back to
 * an angle all use the same X/Y frame, so each transform rewrites the centre and both directions
 * together. Normal is derived from the frame rather than stored, so the direction of travel
 * follows the handedness of X and Y.
 */
namespace TALLENEX.Shared.SolidModel {
    using System;
    using System.Linq;
    using TALLENEX.Shared.Geometry;

    [Serializable]
    public class Arc : Curve {
        public static readonly double MaximumFacetAngle = 15.0;

        // Represents a right-handed arc always parameterized from 0 to 2 * PI.

        private Vector3 mCentre;

        // Representation...
        //    mCentre is the center of the circle
        //    mXDirection is the reference direction, normalized
        //    mYDirection is in the circle plane, normalized, such that
        //      the tuple (mXDirection, mYDirection) is a right-handed pair
        //      of direction vectors, perpendicular to the circle's normal.
        private Vector3 mXDirection;
        private Vector3 mYDirection;
        private double mRadius;

        /// <summary>
        /// Only the centre is copied; the directions are stored as given, so callers must pass
        /// unit, perpendicular vectors whose product points along the intended normal.
        /// </summary>
        public Arc(Vector3 centre, Vector3 x, Vector3 y, double radius) {
            this.mCentre = new Vector3(centre);
            this.mXDirection = x;
            this.mYDirection = y;
            this.mRadius = radius;
        }

        public Arc(Vector3 centre, Vector3 normal, double radius) {
            this.mCentre = centre;
            Vector3 initial = Vector3.XAxis;
            // % yields a scalar projection here. If a unit normal lies within about 25 degrees of
            // the X axis (|projection| > 0.9), its cross product with X would be short and poorly
            // conditioned, so Y is used instead. For example, normal = X axis gives 1 > 0.9, so
            // the reference direction becomes X × Y.
            if (Math.Abs(initial % normal) > 0.9) {
                initial = Vector3.YAxis;
            }
            this.mXDirection = (normal * initial).GetNormalizedCopy();
            // Taking Y as normal × X completes a right-handed frame, so Normal (X × Y) points back
            // along the given normal.
            this.mYDirection = (normal * this.mXDirection).GetNormalizedCopy();
            this.mRadius = radius;
        }

        public Arc(Arc right) {
            this.mCentre = right.mCentre;
            this.mXDirection = right.mXDirection;
            this.mYDirection = right.mYDirection;
            this.mRadius = right.mRadius;
        }

        public Vector3 Centre {
            get { return this.mCentre; }
        }

        public Vector3 Normal {
            get {
                return (this.mXDirection * this.mYDirection).GetNormalizedCopy();
            }
        }

        public double Radius {
            get { return mRadius; }
        }

        public Vector3 RefDirection {
            get { return mXDirection; }
        }

        internal override Curve Clone() {
            return new Arc(this);
        }

        internal override void TransformGlobalToLocal(CoordinateSystem local) {
            this.mCentre = local.PositionGlobalToLocal(this.mCentre);
            this.mXDirection = local.VectorGlobalToLocal(this.mXDirection);
            this.mYDirection = local.VectorGlobalToLocal(this.mYDirection);
        }

        internal override void TransformLocalToGlobal(CoordinateSystem local) {
            this.mCentre = local.PositionLocalToGlobal(this.mCentre);
            this.mXDirection = local.VectorLocalToGlobal(this.mXDirection);
            this.mYDirection = local.VectorLocalToGlobal(this.mYDirection);
        }

        internal override void Transform(Matrix4 transform) {
            // To preserve handedness, transform points on the X and Y axes
            // rather than the direction vectors themselves.
            Vector3 xVector = this.mCentre + this.mRadius * this.mXDirection;
            Vector3 yVector = this.mCentre + this.mRadius * this.mYDirection;

            // Transform each vector.
            xVector = transform * xVector;
            yVector = transform * yVector;
            // The centre is transformed only after both rim points were built from the old centre;
            // the new directions are then measured from the transformed centre.
            this.mCentre = transform * this.mCentre;

            // Recompute the X and Y axes.
            this.mXDirection = (xVector - this.mCentre).GetNormalizedCopy();
            this.mYDirection = (yVector - this.mCentre).GetNormalizedCopy();

            // Recompute the radius.
            this.mRadius = (xVector - this.mCentre).Length();
        }

        public override Vector3 EvaluatePosition(double t) {
            return this.mCentre + this.mRadius *
                (Math.Cos(t) * this.mXDirection + Math.Sin(t) * this.mYDirection);
        }

        /// <summary>
        /// This is the derivative of EvaluatePosition divided by the radius, so it has unit length
        /// and points toward increasing t.
        /// </summary>
        public override Vector3 EvaluateTangent(double t) {
            return -Math.Sin(t) * this.mXDirection + Math.Cos(t) * this.mYDirection;
        }

        public override double NearParameter(Vector3 pos) {
            Vector3 v = pos - this.mCentre;
            double x = v % this.mXDirection;
            double y = v % this.mYDirection;
            // Atan2 returns a value in (-π, π], and negative results are shifted so the parameter
            // lies in [0, 2π). For example, a point along -Y gives -π/2, which is returned as
            // 3π/2. Any offset along the normal is ignored, because only the X and Y projections
            // are used.
            double angle = Math.Atan2(y, x);
            if (angle < 0.0) {
                angle += 2 * Math.PI;
            }
            return angle;
        }
    }
}

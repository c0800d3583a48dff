using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Summary description for Cone.
	/// </summary>
	/// <remarks>
	/// A Cone is a conical surface defined by an axis, a radius, and angle.
	/// Evaluate position and normal along the surface use a local, non-Cartesian
	/// coordinate system <c>uv</c>.
	/// <para>
	/// In a positive coordinate system <c>uv</c>, the u axis is perpendicular
	/// to the cone axis and the origin has
	/// the <see cref="Centre"/> of the generating circle when <see cref="Angle"/>
	/// is in the range [-90, 90].
	/// </para>
	/// <para>
	/// The v axis is aligned with <see cref="Axis"/> and is positive in the
	/// direction of <see cref="Axis"/>.
	/// </para>
	/// The u value is in the range [0, 2&#960;] and v has increasing values along the
	/// direction of the axis at a distance from the circle equal the
	/// angle divided by the radius. <see cref="NearParameters"/> returns a local
	/// <c>uv</c> coordinate.
	/// <para>
	/// <b>Methods for 2D space</b><br/>
	/// <see cref="Cone.EvaluatePosition"/> returns a 3D position, given
	/// a 2D position on the cone.
	/// </para>
	/// <para>
	/// <b>NB: </b>
	/// Positive/negative NearParameters (u, v) W.R.T. a circle Centre
	/// on a circular base of a cone (angle = &#177;90): <br/>
	/// <c><b>(0.5, 0.0)</b></c> is a point near the &#8220;front&#8221; ([-0.5, +0.5] = +ve)<br/>
	/// <c><b>(1.0, 0.0)</b></c> is a point near the &#8220;left&#8221; ([+0.5, +1.5] = +ve) <br/>
	/// <c><b>(2.0, 0.0)</b></c> is a point near the &#8220;rear&#8221; ([+1.5, +2.5] = +ve) <br/>
	/// <c><b>(5.0, 0.0)</b></c> is a point near the &#8220;right&#8221; ([+4.5, +5.5] = +ve) <br/>
	/// <b>Note: (-0.5, 0.0)</b> is a point near the &#8220;front&#8221; and <br/>
	/// <b>Note: (-1.0, 0.0)</b> is an alternative representation for a point near the &#8220;right&#8221;
	/// </para>
	/// </remarks>
	[System.Serializable]
	public class Cone : Surface
	{
		private Vector3 mCentre;
		private Vector3 mAxis;
		private double mRadius;
		private double mAngle;

		/// <summary>
		/// Creates a solid cone with centre, axis, radius, and angle
		/// </summary>
		/// <param name="angle">in degrees</param>
		public Cone(Vector3 centre, Vector3 axis, double radius, double angle)
		{
			mCentre = new Vector3(centre);
			mAxis = new Vector3(axis);
			mRadius = radius;
			mAngle = angle;
		}

		/// <summary>
		/// Creates a copy of a solid cone
		/// </summary>
		public Cone(Cone right)
		{
			mCentre = new Vector3(right.mCentre);
			mAxis = new Vector3(right.mAxis);
			mRadius = right.mRadius;
			mAngle = right.mAngle;
		}

		public Vector3 Centre
		{
			get { return mCentre; }
		}

		public Vector3 Axis
		{
			get { return mAxis; }
		}

		public double Radius
		{
			get { return mRadius; }
		}

		public double Angle
		{
			get { return mAngle; }
		}

		/// <summary>
		/// Gets a unit vector arbitrarily orientated w.r.t. the cone axis
		/// </summary>
		public Vector3 RefDirection
		{
			get
			{
				Vector3 refDirection = Vector3.XAxis;
				// X is replaced when it lies within about 25 degrees of the axis, so the cross
				// product is not near zero.
				if (System.Math.Abs(refDirection % mAxis) > 0.9)
					refDirection = Vector3.YAxis;
				return (mAxis * refDirection).GetNormalizedCopy();
			}
		}

		public double CosAngle
		{
			get { return System.Math.Cos(mAngle * System.Math.PI / 180.0); }
		}

		public double SinAngle
		{
			get { return System.Math.Sin(mAngle * System.Math.PI / 180.0); }
		}

		public Line AxisLine
		{
			get { return new Line(mCentre, mAxis); }
		}

		/// <summary>
		/// Create a copy of a Cone
		/// </summary>
		internal override Surface Clone()
		{
			return new Cone(this);
		}

		/// <summary>
		/// Transform a cone from the global to a local coordinate system
		/// </summary>
		internal override void TransformGlobalToLocal(CoordinateSystem local)
		{
			mCentre = local.PositionGlobalToLocal(mCentre);
			mAxis = local.VectorGlobalToLocal(mAxis);
		}

		/// <summary>
		/// Transform a cone from a local to the global coordinate system
		/// </summary>
		internal override void TransformLocalToGlobal(CoordinateSystem local)
		{
			mCentre = local.PositionLocalToGlobal(mCentre);
			mAxis = local.VectorLocalToGlobal(mAxis);
		}

		/// <summary>
		/// Transform a cone using a transformation matrix
		/// </summary>
		internal override void Transform(Matrix4 transform)
		{
			// The radius is measured after transforming a point on the rim, so a scaling transform
			// changes it.
			Vector3 point1 = mCentre + mRadius * RefDirection;
			point1 = transform * point1;
			// A far point along the axis keeps the axis direction under the transform, including a
			// translation.
			Vector3 point2 = mCentre + 1000.0 * mAxis;
			point2 = transform * point2;

			mCentre = transform * mCentre;
			mAxis = (point2 - mCentre).GetNormalizedCopy();

			mRadius = (point1 - mCentre).Length();
		}

		/// <summary>
		/// Evaluate a position on a cone using local Cartesian coordinates <c>uv</c>
		/// </summary>
		/// <returns>Position</returns>
		/// <remarks>
		/// The u value is bounded in the range [0, 2&#960;] and v has increasing values
		/// along the direction of the axis at a distance from the circle equal the
		/// angle divided by the radius.
		/// <b/><b/>
		/// Zero u is in the  +ve direction of <see cref="RefDirection"/>
		/// <b/>
		/// Zero v is in the  +ve direction of  <see cref="Axis"/>
		/// </remarks>
		public override Vector3 EvaluatePosition(Vector2 uv)
		{
			Vector3 axisRefDirection = RefDirection;
			Vector3 otherAxis = (mAxis * axisRefDirection).GetNormalizedCopy();
			double ang = mAngle * System.Math.PI / 180.0;
			// The generator leaves the rim at the cone angle: cos(angle) moves it radially and
			// sin(angle) along the axis, so -90 gives a cylinder.
			return mCentre + (mRadius + uv.Y * System.Math.Cos(ang)) *
				(System.Math.Cos(uv.X) * axisRefDirection + System.Math.Sin(uv.X) * otherAxis)
				+ uv.Y * System.Math.Sin(ang) * mAxis;
		}

		/// <summary>
		/// Evaluate the normal on a cone using local Cartesian coordinates <c>uv</c>
		/// </summary>
		public override Vector3 EvaluateNormal(Vector2 uv)
		{
			Vector3 axisRefDirection = RefDirection;
			Vector3 otherAxis = (mAxis * axisRefDirection).GetNormalizedCopy();
			double ang = mAngle * System.Math.PI / 180.0;
			Vector3 uTangent = (mRadius + uv.Y * System.Math.Cos(ang)) *
				(-System.Math.Sin(uv.X) * axisRefDirection + System.Math.Cos(uv.X) * otherAxis);
			Vector3 vTangent = System.Math.Cos(ang) *
				(System.Math.Cos(uv.X) * axisRefDirection + System.Math.Sin(uv.X) * otherAxis)
				+ System.Math.Sin(ang) * mAxis;
			return (uTangent * vTangent).GetNormalizedCopy();
		}

		/// <summary>
		/// Return the most likely position an a cone
		/// </summary>
		/// <remarks>
		/// The u value is in the range [0, 2&#960;] and v has increasing values along the
		/// direction of the axis at a distance from the circle equal the
		/// angle divided by the radius.
		/// </remarks>
		public override Vector2 NearParameters(Vector3 pos)
		{
			Vector3 axisRefDirection = RefDirection;
			Vector3 otherAxis = (mAxis * axisRefDirection).GetNormalizedCopy();
			Vector2 uv = new Vector2();
			Vector3 proj = pos - mCentre;
			double pr = proj % axisRefDirection;
			double po = proj % otherAxis;
			double pa = proj % mAxis;
			double ang = mAngle * System.Math.PI / 180.0;
			// Atan2 returns values in (-pi, pi], shifted below to lie in [0, 2 pi).
			uv.X = System.Math.Atan2(po, pr);
			if (uv.X < 0.0)
				uv.X += 2.0 * System.Math.PI;
			uv.Y = System.Math.Cos(ang) * (System.Math.Sqrt(pr * pr + po * po) - mRadius)
				+ pa * System.Math.Sin(ang);

			if (System.Math.Abs(System.Math.Cos(ang)) > Intersect.AngularTolerance)
			{
				// At this v the radius reaches zero at the apex, so v is clamped just past it.
				double testV = -mRadius / System.Math.Cos(ang);
				if (uv.Y < testV + Intersect.DistanceTolerance)
				{
					// Allow positions near to singularity on outside edge
					uv.Y = testV + Intersect.DistanceTolerance;
				}
			}

			return uv;
		}

		/// <summary>
		/// Evaluate the tangent along v direction on a cone
		/// </summary>
		public Vector3 EvaluateTangentV(Vector2 uv)
		{
			Vector3 axisRefDirection = RefDirection;
			Vector3 otherAxis = (mAxis * axisRefDirection).GetNormalizedCopy();
			double ang = mAngle * System.Math.PI / 180.0;
			Vector3 dirn = System.Math.Cos(ang) *
				(System.Math.Cos(uv.X) * axisRefDirection + System.Math.Sin(uv.X) * otherAxis)
				+ System.Math.Sin(ang) * mAxis;
			return dirn.GetNormalizedCopy();
		}

		/// <summary>
		/// Reverse the orientation of this cone
		/// </summary>
		public override void Reverse()
		{
			// Reverses +90 <-> -90
			if (mAngle == -90.0)
				mAngle = 90.0;
			else if (mAngle == 90.0)
				mAngle = -90.0;
			else
				throw new System.NotImplementedException();
		}
	}
}

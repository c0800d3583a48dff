using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Summary description for Plane.
	/// </summary>
	/// <remarks>
	/// A Plane is a surface that is a subset of a flat plane in three-dimensional
	/// space. It is defined by a normal vector and a signed distance from the
	/// origin.
	/// <para>
	/// Evaluate position and normal along the surface use a local Cartesian
	/// coordinate system.
	/// </para>
	/// <para>
	/// <b>Methods for 2D space</b><br/>
	/// <see cref="Plane.EvaluatePosition"/> returns a 3D position, given
	/// a 2D position on the plane.
	/// </para>
	/// </remarks>
	[System.Serializable]
	public class Plane : Surface
	{
		private Vector3 mNormal;
		private double mDistance;

		/// <summary>
		/// Creates a plane defined by a normal and a distance.
		/// </summary>
		public Plane(System.Double[] normal, System.Double distance)
		{
			mNormal = new Vector3(normal);
			mDistance = distance;
		}

		/// <summary>
		/// Creates a plane defined by a normal and a distance.
		/// </summary>
		public Plane(Vector3 normal, double distance)
		{
			mNormal = normal;
			mDistance = distance;
		}

		/// <summary>
		/// Creates a plane defined by a position and a normal.
		/// </summary>
		public Plane(Vector3 position, Vector3 normal)
		{
			mNormal = normal;
			// The stored distance is the negated projection of a point on the normal, so
			// -mDistance * mNormal lies on the plane when the normal has unit length.
			mDistance = -position % normal;
		}

		/// <summary>
		/// Creates a plane defined as a copy of another plane
		/// </summary>
		public Plane(Plane right)
		{
			mNormal = right.mNormal;
			mDistance = right.mDistance;
		}

		/// <summary>
		/// Gets the normal to this plane
		/// </summary>
		public Vector3 Normal
		{
			get { return mNormal; }
		}

		/// <summary>
		/// Gets / sets the distance of this plane from the origin
		/// </summary>
		public double Distance
		{
			get { return mDistance; }
			set { mDistance = value; }
		}

		/// <summary>
		/// Gets a unit vector arbitrarily orientated in the plane
		/// </summary>
		public Vector3 RefDirection
		{
			get
			{
				Vector3 refDirection = Vector3.XAxis;
				if (System.Math.Abs(refDirection % mNormal) > 0.9)
					refDirection = Vector3.YAxis;
				return (mNormal * refDirection).GetNormalizedCopy();
			}
		}

		/// <summary>
		/// Create a copy of a Plane
		/// </summary>
		internal override Surface Clone()
		{
			return new Plane(this);
		}

		/// <summary>
		/// Transform a plane from the global to a local coordinate system
		/// </summary>
		internal override void TransformGlobalToLocal(CoordinateSystem local)
		{
			// The plane is moved through one of its points and its normal, because the distance
			// alone cannot be transformed.
			Vector3 pos = -mDistance * mNormal;
			Vector3 lpos = local.PositionGlobalToLocal(pos);
			mNormal = local.VectorGlobalToLocal(mNormal);
			mDistance = -lpos % mNormal;
		}

		/// <summary>
		/// Transform a plane from a local to the global coordinate system
		/// </summary>
		internal override void TransformLocalToGlobal(CoordinateSystem local)
		{
			Vector3 pos = -mDistance * mNormal;
			Vector3 gpos = local.PositionLocalToGlobal(pos);
			mNormal = local.VectorLocalToGlobal(mNormal);
			mDistance = -gpos % mNormal;
		}

		/// <summary>
		/// Transform a plane using a transformation matrix
		/// </summary>
		internal override void Transform(Matrix4 transform)
		{
			Vector3 pos1 = -mDistance * mNormal;
			// The normal is transformed as the difference of two points so the translation part
			// cancels.
			Vector3 pos2 = pos1 + 1000.0 * mNormal;
			pos2 = transform * pos2;
			pos1 = transform * pos1;
			mNormal = (pos2 - pos1).GetNormalizedCopy();
			mDistance = -pos1 % mNormal;
		}

		/// <summary>
		/// Evaluate a position on a plane using local Cartesian coordinates
		/// </summary>
		public override Vector3 EvaluatePosition(Vector2 uv)
		{
			Vector3 startPoint = -mDistance * mNormal;
			Vector3 planeRefDirection = RefDirection;
			Vector3 otherDirection = (mNormal * planeRefDirection).GetNormalizedCopy();
			return startPoint + uv.X * planeRefDirection + uv.Y * otherDirection;
		}

		/// <summary>
		/// Evaluate the normal to a plane using local Cartesian coordinates
		/// </summary>
		public override Vector3 EvaluateNormal(Vector2 uv)
		{
			return mNormal;
		}

		/// <summary>
		/// Return the most likely position an a plane
		/// </summary>
		public override Vector2 NearParameters(Vector3 pos)
		{
			Vector3 startPoint = -mDistance * mNormal;
			Vector3 planeRefDirection = RefDirection;
			Vector3 otherDirection = (mNormal * planeRefDirection).GetNormalizedCopy();
			Vector3 prj = pos - startPoint;
			double u = prj % planeRefDirection;
			double v = prj % otherDirection;
			return new Vector2(u, v);
		}

		/// <summary>
		/// Reverse the orientation of this plane
		/// </summary>
		public override void Reverse()
		{
			mNormal = -mNormal;
			// Both signs are flipped so the plane keeps the same point set with the opposite side
			// outward.
			mDistance = -mDistance;
		}
	}
}

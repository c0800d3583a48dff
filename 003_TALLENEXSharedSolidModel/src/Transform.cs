using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Summary description for Transform.
	/// </summary>
	public static class Transform
	{
		/// <summary>
		/// Transform a face...
		/// </summary>
		public static void LocalToGlobal(Face face, CoordinateSystem coords)
		{
			face.Surface.TransformLocalToGlobal(coords);
			foreach (Loop loop in face.LoopList)
			{
				foreach (Coedge coedge in loop.CoedgeList)
				{
					coedge.Edge.Curve.TransformLocalToGlobal(coords);
					// Only start vertices are moved; in a closed loop each vertex is the start of
					// some coedge, and edges or vertices shared with other faces are moved again
					// when those faces are transformed.
					coedge.StartVertex.TransformLocalToGlobal(coords);
				}
			}
		}
	}
}

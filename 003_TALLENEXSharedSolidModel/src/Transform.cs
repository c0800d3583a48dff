using System.Collections.Generic;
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
			HashSet<object> moved = new HashSet<object>();
			foreach (Loop loop in face.LoopList)
			{
				foreach (Coedge coedge in loop.CoedgeList)
				{
					if (moved.Add(coedge.Edge.Curve))
						coedge.Edge.Curve.TransformLocalToGlobal(coords);
					// Only start vertices are moved; in a closed loop each vertex is the start of
					// some coedge. A curve or vertex met twice in the face, as on a seam edge, is
					// moved once; edges or vertices shared with other faces are moved again when
					// those faces are transformed.
					if (moved.Add(coedge.StartVertex))
						coedge.StartVertex.TransformLocalToGlobal(coords);
				}
			}
		}
	}
}

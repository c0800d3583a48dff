using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	/// <summary>
	/// Summary description for Coedge.
	/// </summary>
	/// <remarks>
	/// A coedge is a oriented reference to an edge. Each edge is used
	/// twice for one forward and one reverse coedge. Each Coedge is
	/// a CoBounded element that is part of the loop boundary of a face.
	/// Tangent continuous surfaces have edges shared between them and
	/// the edges are also tangent continuous. Coedges are used to
	/// reverse the sense of the edge when the face is addressed as
	/// a solid object.
	/// </remarks>
	[System.Serializable]
	public class Coedge
	{
		/// <summary>
		/// Whether the coedge is forward or reversed in the current loop
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// Undefined orientation
			/// </summary>
			None = 0,

			/// <summary>
			/// Forward orientation
			/// </summary>
			Forward = 1,

			/// <summary>
			/// Backward orientation
			/// </summary>
			Reversed = -1
		}

		private Loop mParentLoop;
		private Edge mEdge;
		private Direction mOrientation;

		/// <summary>
		/// Creates a coedge
		/// </summary>
		/// <param name="edge">The topological edge referenced by this coedge</param>
		/// <param name="direction">Orientation</param>
		public Coedge(Loop loop, Edge edge, Direction direction)
		{
			mParentLoop = loop;
			mEdge = edge;
			mOrientation = direction;
			// Building a coedge registers it on its edge, replacing any earlier coedge of the same
			// direction.
			if (direction == Direction.Forward)
				edge.ForwardCoedge = this;
			else if (direction == Direction.Reversed)
				edge.ReversedCoedge = this;
			else
				throw new System.Exception("Invalid direction specified");
		}

		/// <summary>
		/// Gets / sets
		/// </summary>
		public Loop ParentLoop
		{
			get { return mParentLoop; }
			set { mParentLoop = value; }
		}

		/// <summary>
		/// Gets / sets
		/// </summary>
		public Edge Edge
		{
			get { return mEdge; }
			set { mEdge = value; }
		}

		/// <summary>
		/// Gets / sets
		/// </summary>
		public Direction Orientation
		{
			get { return mOrientation; }
			set { mOrientation = value; }
		}

		/// <summary>
		/// Gets the partner co-edge to this co-edge
		/// </summary>
		public Coedge PartnerCoedge
		{
			get
			{
				if (mEdge != null)
				{
					if (mOrientation == Direction.Forward)
						return mEdge.ReversedCoedge;
					if (mOrientation == Direction.Reversed)
						return mEdge.ForwardCoedge;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the preceding co-edge on the parent loop
		/// </summary>
		public Coedge PreviousCoedge
		{
			get
			{
				int i = mParentLoop.CoedgeList.IndexOf(this);
				if (i >= 0)
				{
					// The loop is cyclic: the first coedge's predecessor is the last.
					if (i == 0)
						i = mParentLoop.CoedgeList.Count;
					i -= 1;
					return mParentLoop.CoedgeList[i];
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the next co-edge on the parent loop
		/// </summary>
		public Coedge NextCoedge
		{
			get
			{
				int i = mParentLoop.CoedgeList.IndexOf(this);
				if (i >= 0)
				{
					if (i == mParentLoop.CoedgeList.Count - 1)
						i = -1;
					i += 1;
					return mParentLoop.CoedgeList[i];
				}
				return null;
			}
		}

		/// <summary>
		/// The 'start' vertex is either the <see cref="Edge.StartVertex"/>
		/// (<see cref="Direction.Forward"/>) or
		/// <see cref="Edge.EndVertex"/> for coedges with <see cref="Direction.Reversed"/>.
		/// </summary>
		public Vertex StartVertex
		{
			get
			{
				return mOrientation == Direction.Forward ?
					mEdge.StartVertex : mEdge.EndVertex;
			}
		}

		/// <summary>
		/// The 'end' vertex is either the <see cref="Edge.EndVertex"/>
		/// (<see cref="Direction.Forward"/>) or
		/// <see cref="Edge.StartVertex"/> for coedges with <see cref="Direction.Reversed"/>.
		/// </summary>
		public Vertex EndVertex
		{
			get
			{
				return mOrientation == Direction.Forward ?
					mEdge.EndVertex : mEdge.StartVertex;
			}
		}

		/// <summary>
		/// Gets all the discrete facet points of the curve as a line segment Vector3 sequence.
		/// </summary>
		/// <returns>IEnumerable(Vector3) sequence for this curve</returns>
		public IEnumerable<Vector3> GetPiecewiseLinearCurve()
		{
			if (mOrientation == Direction.Forward)
				return mEdge.GetPiecewiseLinearCurve();
			if (mOrientation == Direction.Reversed)
				return Enumerable.Reverse(mEdge.GetPiecewiseLinearCurve());
			throw new System.Exception("Orientation is not defined");
		}
	}
}

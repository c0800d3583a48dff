/*
 * Represents an edge of a boundary-representation solid that joins a start and an end vertex along
 * a curve and links to the forward and reversed coedges that place it in face loops. The public
 * constructors register the edge with both vertices and, when no curve is given, build a straight
 * line from start toward end; the internal constructor skips that registration. ParentSolid walks
 * from the forward coedge to its loop, face and solid. Facetting, the on-edge test and the
 * bounding box map the vertices to curve parameters, unwrapping arcs so the end parameter lies
 * past the start.
 */
using System;
using System.Collections.Generic;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
	[Serializable]
	public class Edge
	{
		private Vertex mStartVertex;
		private Vertex mEndVertex;

		private Curve mCurve;

		private Coedge mForwardCoedge;
		private Coedge mReversedCoedge;

		public BrepSolid ParentSolid
		{
			get
			{
				// Stays null when the forward coedge, its loop or that loop's face is missing; the
				// reversed coedge is never consulted.
				BrepSolid retval = null;

				if (mForwardCoedge != null)
				{
					Loop parent = mForwardCoedge.ParentLoop;

					if (parent != null)
					{
						Face face = parent.ParentFace;

						if (face != null)
						{
							retval = face.ParentSolid;
						}
					}
				}

				return retval;
			}
		}

		public Vertex StartVertex
		{
			get
			{
				return mStartVertex;
			}
			set
			{
				mStartVertex = value;
			}
		}

		public Vertex EndVertex
		{
			get
			{
				return mEndVertex;
			}
			set
			{
				mEndVertex = value;
			}
		}

		public Curve Curve
		{
			get
			{
				return mCurve;
			}
			set
			{
				mCurve = value;
			}
		}

		public Coedge ForwardCoedge
		{
			get
			{
				return mForwardCoedge;
			}
			set
			{
				mForwardCoedge = value;
			}
		}

		public Coedge ReversedCoedge
		{
			get
			{
				return mReversedCoedge;
			}
			set
			{
				mReversedCoedge = value;
			}
		}

		public Edge( Vertex startVertex, Vertex endVertex, Curve curve )
		{
			mStartVertex = startVertex;
			mEndVertex = endVertex;

			// A null curve becomes a line through the start vertex with unit direction toward the
			// end vertex.
			if ( curve == null )
			{
				Vector3 dir = mEndVertex.Position - mStartVertex.Position;
				dir.Normalize();
				curve = new Line( mStartVertex.Position, dir );
			}

			mCurve = curve;

			mStartVertex.AddEdge( this );
			mEndVertex.AddEdge( this );
		}

		public Edge( Vertex startVertex, Vertex endVertex )
			: this( startVertex, endVertex, null )
		{
		}

		/// <summary>
		/// Convenience constructor that creates a new edge
		/// but that does not add it to the mStartVertex and mEndVertex
		/// </summary>
		internal Edge( Curve curve, Vertex startVertex, Vertex endVertex )
		{
			mStartVertex = startVertex;
			mEndVertex = endVertex;

			if ( curve == null )
			{
				Vector3 dir = mEndVertex.Position - mStartVertex.Position;
				dir.Normalize();
				curve = new Line( mStartVertex.Position, dir );
			}

			mCurve = curve;
		}

		public IEnumerable<Vector3> GetPiecewiseLinearCurve()
		{
			// Lines and missing curves need no subdivision, so only the two endpoints are yielded.
			if ( mCurve == null || mCurve is Line )
			{
				yield return mStartVertex.Position;
				yield return mEndVertex.Position;
			}
			else if ( mCurve is Arc )
			{
				Arc arc = mCurve as Arc;

				Vector3 localX = mStartVertex.Position - arc.Centre;
				Vector3 endVector = mEndVertex.Position - arc.Centre;
				localX.Normalize();
				endVector.Normalize();

				Vector3 localY = arc.Normal * localX;
				localY.Normalize();

				// Measures the sweep from start to end about the arc normal; Atan2 returns values
				// in (-π, π], so a negative or near-zero result is lifted by 2π, e.g. -π/2 becomes
				// 3π/2, and coincident endpoints give a full circle.
				double angle = Math.Atan2( endVector % localY, endVector % localX );
				if ( angle < Intersect.AngularTolerance )
				{
					angle += 2.0 * Math.PI;
				}
				// Converts the sweep to degrees and truncates, e.g. a 90 degree sweep with a
				// maximum facet angle of 10 gives 9 facets.
				int facetCount = (int)( Math.Abs( angle ) * ( 180.0 / Math.PI ) / Arc.MaximumFacetAngle );

				if ( facetCount == 0 )
				{
					facetCount = 1;
				}

				// Inclusive bound yields facetCount + 1 points, so both arc endpoints are emitted.
				for ( int facetIndex = 0 ; facetIndex <= facetCount ; ++facetIndex )
				{
					double facetAngle = angle * facetIndex / facetCount;
					yield return arc.Centre + arc.Radius * ( Math.Cos( facetAngle ) * localX +
						Math.Sin( facetAngle ) * localY );
				}
			}
			else
			{
				// not implemented
				throw new NotImplementedException();
			}
		}

		public override string ToString()
		{
			return string.Format(
				"{0} ({1} -> {2})",
				GetType().Name,
				mStartVertex.Position, mEndVertex.Position );
		}

		public void RecalculateLine()
		{
			// Only line curves are updated, re-aiming the direction at the current vertex
			// positions; other curves are left as they are.
			Line curveAsLine = mCurve as Line;
			if ( curveAsLine != null )
			{
				Vector3 dir = mEndVertex.Position - mStartVertex.Position;
				dir.Normalize();
				curveAsLine.Direction = dir;
			}
		}

		private void GetExtents( out double startParam, out double endParam )
		{
			startParam = mCurve.NearParameter( mStartVertex.Position );
			endParam = mCurve.NearParameter( mEndVertex.Position );

			// Arc parameters wrap around, so an end parameter not beyond the start is shifted one
			// full turn to keep endParam greater than startParam.
			if ( mCurve is Arc && endParam < startParam + Intersect.AngularTolerance )
			{
				endParam = endParam + 2 * Math.PI;
			}
		}

		public bool IsOnEdge( Vector3 point )
		{
			// Projects the point onto the curve and compares squared distance with squared
			// tolerance, avoiding a square root.
			double nearPnt = mCurve.NearParameter( point );
			double dist = ( mCurve.EvaluatePosition( nearPnt ) - point ).LengthSquared();
			if ( dist < Intersect.DistanceTolerance * Intersect.DistanceTolerance )
			{
				double min = 0.0, max = 0.0;
				GetExtents( out min, out max );

				// Applies the same one-turn unwrap as GetExtents so the point parameter is
				// comparable with the extents.
				if ( mCurve is Arc && nearPnt < min )
				{
					nearPnt += 2 * Math.PI;
				}
				return ( min <= nearPnt && nearPnt <= max );
			}

			return false;
		}

		//Returns bounding box of edge
		public Box GetBoundingBox()
		{
			//First do start and end points
			Vector3 min = new Vector3( double.PositiveInfinity,
				double.PositiveInfinity, double.PositiveInfinity );
			Vector3 max = new Vector3( double.NegativeInfinity,
				double.NegativeInfinity, double.NegativeInfinity );
			// The box starts from infinities, so the first comparisons simply take the vertex
			// coordinates.
			for ( int i = 0; i < 3; i++ )
			{
				min[i] = Math.Min( min[i], mStartVertex.Position[i] );
				min[i] = Math.Min( min[i], mEndVertex.Position[i] );
				max[i] = Math.Max( max[i], mStartVertex.Position[i] );
				max[i] = Math.Max( max[i], mEndVertex.Position[i] );
			}
			Box box = new Box( min, max );

			//Do arc extents if any
			if ( mCurve is Arc )
			{
				double startAngle = 0.0, endAngle = 0.0;
				GetExtents( out startAngle, out endAngle );

				//Determine angles at which box is maxed out along x, y and z
				Arc arc = mCurve as Arc;
				Vector3 refDir = arc.RefDirection;
				Vector3 perpDir = ( arc.Normal * refDir ).GetNormalizedCopy();

				for ( int i = 0; i < 3; i++ )
				{
					//Angle to reach is in form PI*k, find which one
					double baseAngle = Math.Atan2( perpDir[i], refDir[i] );

					//Bring to first quadrant
					if ( baseAngle < 0.0 )
						baseAngle += Math.PI;

					//Same physical point as maxY angle but remains within parametric bounds
					if ( baseAngle < startAngle )
						baseAngle += Math.PI;

					//Angles to evaluate point(#1 is max along i, #2 is min along i)
					if ( baseAngle < startAngle )
						baseAngle += Math.PI;

					// Only candidates strictly inside the arc's parameter range are added, since
					// the endpoints are already in the box.
					double[] angles = new double[] { baseAngle, baseAngle + Math.PI };

					foreach ( double angle in angles )
					{
						double test = angle;
						if ( startAngle < test && test < endAngle )
						{
							//Evaluate point and add to box
							Vector3 maxPoint = arc.EvaluatePosition( test );
							box.Expand( maxPoint );
						}
					}
				}
			}
			return box;
		}
	}
}

using System;
using System.Collections.Generic;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Utility;
using System.Linq;

namespace TALLENEX.Shared.SolidModel
{
    /// <summary>
    /// Defines the connectivity of curves.
    /// </summary>
    [Serializable]
    public class Vertex
    {
        /// <summary>
        /// Where a vertex made by drilling lies: inside a face, or on a face's boundary.
        /// </summary>
        public enum Whereabouts { Internal, Boundary }

        /// <summary>
        /// A Vertex is a point in space plus the edges that meet at it. The shared topology is
        /// reached only through those edges.
        /// </summary>
        private Vector3 mPosition;                      // The vertex cartesean coordinate.
        private List<Edge> mEdgeList = new List<Edge>();// The list of edges that share this vertex.
        private Whereabouts mWhereabouts;

        /// <summary>
        /// Initialize a new instance of the <see cref="Vertex"/> class with initial capacity
        /// to hold the specified number of edges.
        /// </summary>
        /// <param name="coordinates">The three dimensional point, representing
        /// the <see cref="Vertex"/> location in space.</param>
        /// <param name="numEdges">The number of edges connected to this vertex.
        /// This allows the initial <see cref="Vertex"/> object to pre-allocated memory
        /// for connecting <see cref="Edge"/> objects.</param>
        public Vertex(double[] coordinates, int numEdges)
        {
            mPosition = new Vector3(coordinates);
            mEdgeList.Capacity = numEdges;
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="Vertex"/> class with initial capacity
        /// to hold the specified number of edges.
        /// </summary>
        /// <param name="position">The three dimensional point, representing
        /// the <see cref="Vertex"/> location in space.</param>
        /// <param name="numEdges">The number of edges connected to this vertex.
        /// This allows the initial <see cref="Vertex"/> object to pre-allocated memory
        /// for connecting <see cref="Edge"/> objects.</param>
        public Vertex(Vector3 position, int numEdges)
        {
            // The given position is copied into a new Vector3, so later changes to the caller's
            // vector do not move the vertex.
            mPosition = new Vector3(position);
            mEdgeList.Capacity = numEdges;
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="Vertex"/> class.
        /// </summary>
        /// <param name="position">The three dimensional point, representing
        /// the <see cref="Vertex"/> location in space.</param>
        public Vertex(Vector3 position)
        {
            mPosition = new Vector3(position);
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="Vertex"/> class that knows where it lies.
        /// </summary>
        public Vertex(Vector3 position, Whereabouts whereabouts)
            : this(position)
        {
            mWhereabouts = whereabouts;
        }

        internal void AddEdge(Edge edge)
        {
            mEdgeList.Add(edge);
        }

        /// <summary>
        /// Gets or sets the vertex cartesean coordinate.
        /// </summary>
        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        /// <summary>
        /// Gets the <see cref="BrepSolid"/> object that contains the vertex,
        /// or <c>null</c> if no recognisable connectivity is found.
        /// </summary>
        /// <remarks>
        /// Connectivity of <see cref="Vertex"/> objects as follows:
        /// Solid -> Face -> Loop -> Coedge -> Edge -> Vertex.
        /// </remarks>
        public BrepSolid ParentSolid
        {
            // Only the first edge's forward coedge is followed, so a vertex whose first edge has
            // no forward coedge reports no solid even when other edges would lead to one.
            get
            {
                BrepSolid solid = null;
                if (mEdgeList.Count > 0)
                {
                    Edge edge = mEdgeList[0];
                    if (edge != null)
                    {
                        Coedge coedge = edge.ForwardCoedge;
                        if (coedge != null)
                        {
                            Loop loop = coedge.ParentLoop;
                            if (loop != null)
                            {
                                Face face = loop.ParentFace;
                                if (face != null)
                                {
                                    solid = face.ParentSolid;
                                }
                            }
                        }
                    }
                }
                return solid;
            }
        }

        /// <summary>
        /// Gets the <see cref="Face"/> object that contains the vertex,
        /// or <c>null</c> if no recognisable connectivity is found.
        /// </summary>
        /// <remarks>
        /// Connectivity of <see cref="Vertex"/> objects as follows:
        /// Face -> Loop -> Coedge -> Edge -> Vertex.
        /// </remarks>
        public Face ParentFace
        {
            get
            {
                if (mEdgeList.Count > 0)
                {
                    Edge edge = mEdgeList[0];
                    if (edge != null)
                    {
                        Coedge coedge = edge.ForwardCoedge;
                        if (coedge != null)
                        {
                            Loop loop = coedge.ParentLoop;
                            if (loop != null)
                            {
                                Face face = loop.ParentFace;
                                if (face != null)
                                {
                                    return face;
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the list of attached <see cref="Edge"/> objects.
        /// </summary>
        public List<Edge> EdgeList
        {
            get { return mEdgeList; }
        }

        internal void TransformGlobalToLocal(CoordinateSystem local)
        {
            mPosition = local.PositionGlobalToLocal(mPosition);
        }

        internal void TransformLocalToGlobal(CoordinateSystem local)
        {
            mPosition = local.PositionLocalToGlobal(mPosition);
        }

        internal void Transform(Matrix4 transform)
        {
            mPosition = transform * mPosition;
        }

        /// <summary>
        /// This will remove any edges using the given predicate as a match.
        /// </summary>
        /// <param name="match">The predicate for removing the desired edges.</param>
        public void RemoveEdges(Predicate<Edge> match)
        {
            mEdgeList.RemoveAll(match);
        }

        /// <summary>
        /// Remove excess capacity from the edge list because otherwise
        /// the memory allocated just for a temporary algorithm might be
        /// kept for much longer, e.g. until we draw the mesh.
        /// </summary>
        public void CompactMemoryUsage()
        {
            mEdgeList.TrimExcess();
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="Vertex"/> object.
        /// </summary>
        /// <returns>Returns a <see cref="string"/> that represents the current
        /// <see cref="Vertex"/> object.</returns>
        public override string ToString()
        {
            return  string.Format("{0} ({1})", GetType().Name, mPosition);
        }

        public bool Compare(Vertex vertex)
        {
            // Each axis is compared separately within 1e-3. This is a box test, not a distance
            // test.
            if (MathHelper.ToleranceEqual(mPosition.X, vertex.Position.X, Intersect.DistanceTolerance) && MathHelper.ToleranceEqual(mPosition.Y, vertex.Position.Y, Intersect.DistanceTolerance) && MathHelper.ToleranceEqual(mPosition.Z, vertex.Position.Z, Intersect.DistanceTolerance))
            {
                return true;
            }
            return false;
        }

        public List<Face> GetFaces()
        {
            List<Face> faceList = new List<Face>();
            foreach (Edge e in mEdgeList)
            {
                if(e.ForwardCoedge != null)
                    faceList.Add(e.ForwardCoedge.ParentLoop.ParentFace);
                if(e.ReversedCoedge != null)
                    faceList.Add(e.ReversedCoedge.ParentLoop.ParentFace);
            }
            // Distinct removes faces shared by several edges. A coedge with no parent face adds a
            // null entry.
            return faceList.Distinct().ToList();

        }

        public List<Face> GetFacesAndCoEdges(out List<Coedge> coedges)
        {
            List<Face> faceList = new List<Face>();
            coedges = new List<Coedge>();

            foreach (Edge e in mEdgeList)
            {
                Coedge currentCoEdge = null;
                // Exact position equality picks the coedge leaving this vertex, and otherwise the
                // reversed one is taken. A missing forward coedge throws.
                if (e.ForwardCoedge.StartVertex.Position == Position)
                {
                    currentCoEdge = e.ForwardCoedge;
                }
                else
                {
                    currentCoEdge = e.ReversedCoedge;
                }
                coedges.Add(currentCoEdge);

                Face tempFace = currentCoEdge.ParentLoop.ParentFace;
                if (tempFace != null)
                {
                    faceList.Add(tempFace);
                }  
                else
                {
                    // If even one of the coedges does not have a parent face,
                    // then we are dealing with a not properly closed solid
                    // and just return an empty list.
                    faceList.Clear();
                    break;
                }
            }

            return faceList;
        }

    }
}

/*
 * Holds the ordered faces of one shell in a lump, and points each face's ParentShell back at it
 * when faces come in through the constructor or AddFace. Edges and vertices are not stored but
 * recomputed from the faces on every enumeration. Clone builds an independent copy in three steps:
 * it maps every vertex and edge to a new one, wires the vertex-edge links, and then rebuilds
 * faces, loops and coedges against those maps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TALLENEX.Shared.SolidModel
{
    public class Shell
    {
        #region Private Fields
        Lump mParentLump;

        protected List<Face> mFaceList = new List<Face>();
        #endregion

        #region Public Properties
        public Lump ParentLump
        {
            get { return mParentLump; }
            internal set { mParentLump = value; }
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so later AddFace or RemoveFace calls
        /// show through it.
        /// </summary>
        public ReadOnlyCollection<Face> FaceList
        {
            get { return mFaceList.AsReadOnly(); }
        }

        /// <summary>
        /// Adjacent faces share edges, so Distinct drops the repeats. The query is lazy and runs
        /// again on each enumeration.
        /// </summary>
        public IEnumerable<Edge> EdgeList
        {
            get
            {
                return mFaceList.SelectMany(x => x.EdgeList).Distinct();
            }
        }

        public IEnumerable<Vertex> VertexList
        {
            get
            {
                // Each vertex is reached as the start or end of several coedges; Distinct keeps
                // one of each.
                var vertexList = from face in mFaceList
                                 from loop in face.LoopList
                                 from coedge in loop.CoedgeList
                                 from vertex in new[] { coedge.StartVertex, coedge.EndVertex }
                                 select vertex;

                return vertexList.Distinct();
            }
        }
        #endregion

        #region Constructors
        public Shell(params Face[] faceArray)
        {
            // The constructor takes zero or more faces, and Clone uses the empty form.
            mFaceList.AddRange(faceArray);
            this.mFaceList.ForEach(delegate(Face face) { face.ParentShell = this; });
        }
        #endregion

        #region Public Methods
        public Shell Clone()
        {
            Shell shell = new Shell();
            Dictionary<Edge, Edge> edgeIndexer = new Dictionary<Edge, Edge>();
            Dictionary<Vertex, Vertex> vertexIndexer = new Dictionary<Vertex, Vertex>();

            Vertex vertex;
            Edge edge;

            // Vertices and edges are created before faces so that each coedge can be attached to
            // an edge that is already mapped. Curves and surfaces are cloned, so the copy shares
            // no geometry with the original.
            foreach (Vertex v in this.VertexList)
            {
                vertex = new Vertex(v.Position, v.EdgeList.Count);
                vertexIndexer.Add(v, vertex);
            }

            foreach (Edge e in this.EdgeList)
            {
                edge = new Edge(e.Curve.Clone(), vertexIndexer[e.StartVertex], vertexIndexer[e.EndVertex]);
                edgeIndexer.Add(e, edge);
            }

            Vertex newVertex;
            Edge newEdge;

            // Edge links are added in a second pass because the new edges only exist now. They
            // follow each original vertex's EdgeList order.
            foreach (Vertex v in this.VertexList)
            {
                newVertex = vertexIndexer[v];

                foreach (Edge e in v.EdgeList)
                {
                    newEdge = edgeIndexer[e];
                    newVertex.AddEdge(newEdge);
                }
            }

            Face fnew;
            Loop lnew;

            foreach (Face f in this.FaceList)
            {
                fnew = new Face(f.Surface.Clone());

                foreach (Loop l in f.LoopList)
                {
                    lnew = fnew.AddLoop();

                    foreach (Coedge c in l.CoedgeList)
                    {
                        // Each coedge keeps its original orientation but refers to the mapped
                        // edge; the lookup throws if its edge is missing from the map.
                        lnew.AddCoedge(edgeIndexer[c.Edge], c.Orientation);
                    }
                }

                shell.AddFace(fnew);
            }

            // The new shell's ParentLump is left null.
            return shell;
        }

        public void AddFace(Face face)
        {
            face.ParentShell = this;
            this.mFaceList.Add(face);
        }

        public Face AddFace(Surface surface)
        {
            Face face = new Face(surface);
            this.AddFace(face);
            return face;
        }

        /// <summary>
        /// The removal methods only take faces out of the list; each removed face's ParentShell is
        /// left as it was.
        /// </summary>
        public void RemoveFaces(int index, int count)
        {
            this.mFaceList.RemoveRange(index, count);
        }

        public void RemoveFaces(Predicate<Face> match)
        {
            this.mFaceList.RemoveAll(match);
        }

        public void RemoveFace(Face face)
        {
            this.mFaceList.Remove(face);
        }

        /// <summary>
        /// Trims the list's spare capacity, then calls CompactMemoryUsage on each face.
        /// </summary>
        public void CompactMemoryUsage()
        {
            this.mFaceList.TrimExcess();
            this.mFaceList.ForEach(x => x.CompactMemoryUsage());
        }
        #endregion
    }
}

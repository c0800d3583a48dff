/*
 * A vertex of a half-edge mesh: it keeps its position and indices, the half-edges attached to it,
 * and two 4x4 matrices Q and QB. CalcMatrix rebuilds Q by walking ConnectedEdges to their faces
 * and summing each face's M matrix. ConnectedEdges must therefore be filled before CalcMatrix
 * runs. Clear drops the edges and both matrices so the vertex can be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;

using System.Drawing;

namespace Insight.Maths
{
    class HalfEdgeVertex : Point3DLite
    {
        internal int Index { get; set; }
        internal int NewIndex { get; set; }
        internal Matrix Q { get; set; }
        internal Matrix QB { get; set; }
        internal bool Considered { get; set; }
        internal List<HalfEdge> ConnectedEdges { get; set; }

        //copy ctor from Point3D
        internal HalfEdgeVertex(int i, Point3D p) : this(i, p.X, p.Y, p.Z) { }

        //copy ctor from Point3DLite
        internal HalfEdgeVertex(int i, Point3DLite p) : this(i, p.X, p.Y, p.Z) { }

        internal HalfEdgeVertex(int i, double x, double y, double z) : base(x, y, z)
        {
            Index = i;
            // NewIndex always starts at -1 and is left for other code to set.
            NewIndex = -1;
            ConnectedEdges = new List<HalfEdge>();
        }

        //copy ctor
        internal HalfEdgeVertex(HalfEdgeVertex another) : base(another.X, another.Y, another.Z)
        {
            // Q and QB are not copied; the copy gets a new list holding the same edge objects.
            Index = another.Index;
            NewIndex = -1;
            ConnectedEdges = new List<HalfEdge>(another.ConnectedEdges);
        }

        /// <summary>
        /// Q is reused when it already exists, so the same Matrix object holds the fresh sum.
        /// </summary>
        internal void CalcMatrix()
        {
            List<HalfEdgeFace> connfaces = GetConnectedFaces();
            if (Q == null)
            {
                Q = new Matrix(4, 4);
            }
            // Zeroing first keeps sums from earlier calls from carrying over.
            Matrix.Reset(Q);

            foreach(HalfEdgeFace f in connfaces)
            {
                Matrix.Add(Q, f.M);
            }
        }

        internal void InitializeMatrices()
        {
            if (Q == null)
            {
                Q = new Matrix(4, 4);
            }

            if (QB == null)
            {
                QB = new Matrix(4, 4);
            }
        }

        internal Matrix BoundaryMatrix(Vector3D N)
        {
            //ensure normalized: this may not always be possible for faces that are not perpendicular to the universe
            N.Normalize();
            // d puts this vertex on the plane N·p + d = 0. For example, N = (0, 0, 1) and a vertex
            // at z = 2 give d = -2.
            double d = -(N.X * X + N.Y * Y + N.Z * Z);
            return HalfEdgeFace.CalcM(N, d);
        }

        internal List<HalfEdgeFace> GetConnectedFaces()
        {
            // One face per connected edge, so a face reached through two edges appears twice and
            // CalcMatrix adds it twice.
            return ConnectedEdges.Select(edg => edg.Face).ToList();
        }

        internal void ShowConnectedEdges(HalfEdge e, Color color)
        {
            ConnectedEdges.ForEach(edg =>
            {
                edg.Show(color, false);
            });
        }

        internal void ShowConnectedFaces(HalfEdge e, Color color)
        {
            ConnectedEdges.ForEach(f =>
            {
                f.Show(color, false);
            });
        }

        internal void Clear()
        {
            // After this, Q and QB are null until CalcMatrix or InitializeMatrices allocates them
            // again.
            ConnectedEdges = new List<HalfEdge>();
            Q = null;
            QB = null;
        }

        public override string ToString()
        {
            return this.X.ToString() + ", " + this.Y.ToString() + ", " + this.Z.ToString();
        }
    }
}

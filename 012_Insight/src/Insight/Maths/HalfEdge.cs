/*
 * Implements one directed edge of a triangle half-edge mesh and the quadric-error edge collapse
 * used to simplify that mesh. Each vertex carries an error quadric Q and a separate boundary
 * quadric QB. ApplyBoundaryCondition adds border planes to both. FindOptimalPoint, called through
 * Refresh, sums the two endpoints' matrices to place the merged vertex and to score the collapse.
 * Collapse checks the surrounding faces, removes this edge's triangle and the paired one, merges
 * the quadrics and moves the remaining edges onto the surviving End vertex. Considered marks edges
 * already evaluated, and Collapse also uses it as a temporary mark while merging edge lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Drawing;
using Insight.ViewModels;

namespace Insight.Maths
{
    /// <summary>
    /// Represents an edge in a mesh
    /// </summary>
    class HalfEdge
    {
        #region Variables

        /// <summary>
        /// Number of triangles removed by the last full Collapse: 0 when rejected, 1 without a
        /// paired edge and 2 with one.
        /// </summary>
        internal int numTrianglesCollapsed;

        #endregion

        #region Members

        /// <summary>
        /// Boundary plane quadrics are scaled by this before they go into a vertex's QB, so
        /// FindOptimalPoint pays heavily for moving a vertex off a border.
        /// </summary>
        internal const double BoundaryWeighting = 1e6;
        internal int Index { get; set; }
        internal HalfEdgeVertex End { get; set; }
        /// <summary>
        /// Start and Previous assume every face is a loop of exactly three edges joined by Next.
        /// Next.Next is then the edge before this one, and its End is where this edge begins.
        /// </summary>
        internal HalfEdgeVertex Start { get { return Previous.End; } }
        internal HalfEdge Next { get; set; }
        internal HalfEdge Previous { get { return Next.Next; } }
        /// <summary>
        /// Edge of the neighbouring face over the same two vertices; null on an open border.
        /// </summary>
        internal HalfEdge Paired { get; set; }
        internal HalfEdgeFace Face
        {
            get { return face; }
            // Assigning a face also makes this edge that face's Edge, so a face points to the last
            // edge given to it. Assigning null leaves the old face unchanged.
            set { face = value; if (face != null) face.Edge = this; }
        }
        internal Point3DLite OptimalPoint { get; set; }
        internal double Error { get; set; }
        internal bool Collapsed { get; set; }
        internal bool CanCollapse { get; set; }
        internal bool Considered { get; set; }
        /// <summary>
        /// Counts open border edges and also folds that IsSharp detects, so creases are kept like
        /// borders.
        /// </summary>
        internal bool IsBoundary
        {
            get
            {
                return Paired == null ||
                        IsSharp();
            }
        }
        public bool IsUpToDate { get; set; }

        #endregion
        #region Private members

        /// <summary>
        /// QP sums Q and QB of both endpoints to solve for the position. QE sums only Q to score
        /// the error. Both are reused across calls.
        /// </summary>
        private Matrix QP;
        private Matrix QE;
        private HalfEdgeFace face;

        #endregion

        #region Constructor

        internal HalfEdge()
        {

        }

        internal HalfEdge(HalfEdgeVertex endVertex, HalfEdgeFace f, int index)
        {
            End = endVertex;
            Index = index;
            Face = f;
            // A vertex lists the edges that end at it, and Collapse relies on this when it
            // re-targets edges.
            End.ConnectedEdges.Add(this);  // connect edge to vertex
        }

        #endregion

        #region Methods

        internal double CalcEdgeAngle()
        {
            // normalized edge vector
            Vector3D edgeVector = new Vector3D(End.X - Start.X, End.Y - Start.Y, End.Z - Start.Z);
            edgeVector.Normalize();

            // With no paired face there is no second normal, so the method returns 0. IsSharp
            // still returns false in that case because it checks Paired itself.
            if (Paired != null)
                return Common.Utilities.Angle3D(Face.Normal, Paired.Face.Normal.Reversed(), edgeVector);
            else
                return 0;
        }

        internal bool IsSharp()
        {
            double angle = CalcEdgeAngle();
            double offset = 0.1;  // 5.73 degrees

            // The angle is in radians over a full turn, so values near 0 and near 2π both count as
            // sharp, with 0.1 rad of tolerance on each side.
            return Paired != null && (angle < offset || (2 * Math.PI - angle) < offset);
        }

        internal void FindOptimalPoint()
        {
            // Both vertices' matrices must exist before they are summed below.
            Start.InitializeMatrices();
            End.InitializeMatrices();

            if (OptimalPoint == null)
                OptimalPoint = new Point3DLite();

            if (QP == null)
                QP = new Matrix(4, 4);

            Matrix.Reset(QP);
            // The weighted boundary parts are included here, so border planes pull the point
            // strongly toward the border.
            Matrix.Add(QP, End.Q, Start.Q, End.QB, Start.QB);

            // Determinant of the upper-left 3x3 block, taken from indices 0,1,2,4,5,6,8,9,10 of
            // the flat 16-value array. Entries 12,13,14, negated, form the right-hand side.
            double det = QP.values[0] * QP.values[5] * QP.values[10]
                                       + QP.values[4] * QP.values[9] * QP.values[2]
                                       + QP.values[8] * QP.values[1] * QP.values[6]
                                       - QP.values[8] * QP.values[5] * QP.values[2]
                                       - QP.values[4] * QP.values[1] * QP.values[10]
                                       - QP.values[0] * QP.values[9] * QP.values[6];

            // Only a determinant above 1e-10 counts as solvable. A zero, tiny or negative one
            // falls back to the midpoint.
            bool matrixValid = det > 1e-10;

            CanCollapse = true;

            if (matrixValid)
            {
                double invDet = 1 / det;

                // Cramer's rule: each coordinate swaps one column of the 3x3 block for
                // (-values[12], -values[13], -values[14]) and divides by det.
                OptimalPoint.X = invDet * (-QP.values[12] * QP.values[5] * QP.values[10]
                                       + QP.values[4] * QP.values[9] * -QP.values[14]
                                       + QP.values[8] * -QP.values[13] * QP.values[6]
                                       - QP.values[8] * QP.values[5] * -QP.values[14]
                                       - QP.values[4] * -QP.values[13] * QP.values[10]
                                       - -QP.values[12] * QP.values[9] * QP.values[6]);

                OptimalPoint.Y = invDet * (QP.values[0] * -QP.values[13] * QP.values[10]
                                       + -QP.values[12] * QP.values[9] * QP.values[2]
                                       + QP.values[8] * QP.values[1] * -QP.values[14]
                                       - QP.values[8] * -QP.values[13] * QP.values[2]
                                       - -QP.values[12] * QP.values[1] * QP.values[10]
                                       - QP.values[0] * QP.values[9] * -QP.values[14]);

                OptimalPoint.Z = invDet * (QP.values[0] * QP.values[5] * -QP.values[14]
                                       + QP.values[4] * -QP.values[13] * QP.values[2]
                                       + -QP.values[12] * QP.values[1] * QP.values[6]
                                       - -QP.values[12] * QP.values[5] * QP.values[2]
                                       - QP.values[4] * QP.values[1] * -QP.values[14]
                                       - QP.values[0] * -QP.values[13] * QP.values[6]);

            }
            else
            {
                // pick the midpoint of the edge
                OptimalPoint.X = 0.5 * Start.X + 0.5 * End.X;
                OptimalPoint.Y = 0.5 * Start.Y + 0.5 * End.Y;
                OptimalPoint.Z = 0.5 * Start.Z + 0.5 * End.Z;
            }

            if (QE == null)
                QE = new Matrix(4, 4);

            Matrix.Reset(QE);
            // The error is scored against Q only, without QB, so the boundary weighting moves the
            // point but does not inflate the reported error.
            Matrix.Add(QE, End.Q, Start.Q);

            // CanCollapse was set true above, so CalcError always runs here.
            Error = Error = CanCollapse ? CalcError(OptimalPoint, QE) : 1e10;

            IsUpToDate = false;
        }

        internal void ApplyBoundaryCondition()
        {
            if (IsBoundary)
            {
                // Plane through this edge, standing perpendicular to its face.
                Matrix Qb = BoundaryPlane();

                Start.InitializeMatrices();
                End.InitializeMatrices();

                // The plane is added unweighted to each Q first, then scaled in place by
                // BoundaryWeighting and added to each QB. This order decides which matrix gets
                // which weight.
                Matrix.Add(End.Q, Qb);
                Matrix.Add(Start.Q, Qb);

                Matrix.Multiply(Qb, BoundaryWeighting);

                Matrix.Add(End.QB, Qb);
                Matrix.Add(Start.QB, Qb);
            }
        }

        /// <summary>
        /// Evaluates the quadric form of the homogeneous point (x,y,z,1). For each z the inner sum
        /// takes the dot product of (x,y,z,1) with entries z, z+4, z+8, z+12, then multiplies it by
        /// the z-th coordinate, or by 1 for the last one. Example: if only values[0]=1 and p.X=2,
        /// the result is 2*2=4.
        /// </summary>
        internal double CalcError(Point3DLite p, Matrix Q)
        {
            if (CanCollapse == false)
                return 1e10;

            double temp;
            double error = 0;
            int i;

            for (int z = 0; z < 4; z++)
            {
                temp = 0;

                for (int y = 0; y < 3; y++)
                {
                    i = z + y * 4;
                    temp += p[y] * Q.values[i];
                }

                temp += Q.values[z + 12];

                if (z == 3)
                    error += temp;
                else
                    error += temp * p[z];

            }

            // Rounding can make the form slightly negative, so it is clamped at zero.
            if (error < 0)
                error = 0;

            return error;
        }
        
        /// <summary>
        /// Skips an edge already Considered. With refreshPaired, the opposite edge receives this
        /// result instead of computing its own. It spans the same two vertices, and QP is a
        /// symmetric sum, so the solution would be the same. The OptimalPoint object itself is
        /// shared between the two edges.
        /// </summary>
        internal void Refresh(bool refreshPaired = false, bool setConsidered = true)
        {
            if (!Considered)
            {
                FindOptimalPoint();

                if (setConsidered)
                    Considered = true;

                // Mark the paired edge i.e. the edge sharing the same vertices
                if (refreshPaired && Paired != null && !Paired.Considered)
                {
                    Paired.OptimalPoint = OptimalPoint;
                    Paired.Error = Error;
                    Paired.IsUpToDate = true;
                    Paired.CanCollapse = CanCollapse;
                    if (setConsidered)
                        Paired.Considered = true;
                }
            }
        }

        /// <summary>
        /// full=true runs the face checks and updates the surviving vertex. full=false, used for
        /// the paired edge, only removes its triangle.
        /// </summary>
        internal bool Collapse(bool full = true)
        {
            if (full)
                numTrianglesCollapsed = 0;

            bool quadricsMatch = full ? CanCollapse && AcceptCollapse() : CanCollapse;

            if (quadricsMatch)
            {
                Collapsed = true;
                Face.Removed = true;

                 // Remove triangle
                if (Previous.Paired != null)
                    Previous.Paired.Paired = Next.Paired;

                if (Next.Paired != null)
                    Next.Paired.Paired = Previous.Paired;

                Next.Collapsed = true;
                Previous.Collapsed = true;

                if (full)
                {
                    bool hasPaired = Paired != null;
                    // The opposite triangle shares the same two vertices, so it is removed without
                    // its own AcceptCollapse.
                    if (hasPaired)
                        Paired.Collapse(false);

                    numTrianglesCollapsed = hasPaired ? 2 : 1;

                    // Q is averaged (sum, then ×0.5) while QB is summed, so boundary constraints
                    // build up across collapses.
                    Matrix.Add(End.Q, Start.Q);
                    Matrix.Multiply(End.Q, 0.5);
                    Matrix.Add(End.QB, Start.QB);

                    // Considered serves here as a membership mark. Flagging End's edges stops
                    // Start's edges that are already listed from being added twice.
                    End.ConnectedEdges.ForEach(e => e.Considered = true);

                    // add all the edges which start with the connected vertices, to the final end vertex
                    foreach (var item in Start.ConnectedEdges)
                        if (!item.Collapsed && !item.Considered)
                            End.ConnectedEdges.Add(item);

                    // remove collapsed edges
                    End.ConnectedEdges.RemoveAll(e => e.Collapsed);

                    // Clearing the mark on both lists also makes Refresh recompute these edges
                    // later.
                    Start.ConnectedEdges.ForEach(e => e.Considered = false);
                    End.ConnectedEdges.ForEach(e => e.Considered = false);

                    // links
                    Start.ConnectedEdges.ForEach(e => e.End = End);  // all edges starting with start should now be linked to end
                    End.X = OptimalPoint.X;
                    End.Y = OptimalPoint.Y;
                    End.Z = OptimalPoint.Z;

                    // update all edges connected with the ending vertex
                    End.ConnectedEdges.ForEach(e =>
                    {
                        // Each edge at the moved vertex, and its partner, has a stale error now.
                        e.IsUpToDate = false;

                        if (e.Paired != null)
                            e.Paired.IsUpToDate = false;
                    });

                }
            }

            return quadricsMatch;
        }

        internal bool AcceptCollapse()
        {
            bool faceOk = true;

            // Faces around either endpoint can veto the collapse.
            if (!TestNormalsAndQuality(End.GetConnectedFaces()))
                return false;
            if (!TestNormalsAndQuality(Start.GetConnectedFaces()))
                return false;

            return faceOk;

        }

        private bool TestNormalsAndQuality(List<HalfEdgeFace> faces)
        {
            bool faceOk = true;

            int count = faces.Count;
            for (int i = 0; i < count; i++)
            {
                HalfEdgeVertex v1 = faces[i].Edge.End;
                HalfEdgeVertex v2 = faces[i].Edge.Next.End;
                HalfEdgeVertex v3 = faces[i].Edge.Next.Next.End;

                // A vertex whose index matches either endpoint is replaced by OptimalPoint, which
                // tests the face as it would be after the collapse without changing the mesh.
                Point3DLite p1 = v1.Index == End.Index || v1.Index == Start.Index ? OptimalPoint : v1;
                Point3DLite p2 = v2.Index == End.Index || v2.Index == Start.Index ? OptimalPoint : v2;
                Point3DLite p3 = v3.Index == End.Index || v3.Index == Start.Index ? OptimalPoint : v3;

                Vector3D faceNormal = Common.Utilities.CrossProduct(p1, p2, p3, false);

                // A negative dot product means the face would flip over.
                if (Vector3D.Dot(faces[i].Normal, faceNormal) < 0)
                {
                    faceOk = false;
                    break;
                }

                // check triangle quality
                if (Common.Utilities.TriangleQuality(p1, p2, p3) < 0.3 * Common.Utilities.TriangleQuality(v1, v2, v3))
                {
                    faceOk = false;
                    break;
                }
            }

            return faceOk;
        }

        internal Matrix BoundaryPlane()
        {
            // n = edge × face normal lies in the face and is perpendicular to the edge, so a plane
            // with normal n runs along the edge and stands perpendicular to the face.
            Vector3D n = new Vector3D((End.Y - Start.Y) * Face.Normal.Z - (End.Z - Start.Z) * Face.Normal.Y,
                                    (End.Z - Start.Z) * Face.Normal.X - (End.X - Start.X) * Face.Normal.Z,
                                    (End.X - Start.X) * Face.Normal.Y - (End.Y - Start.Y) * Face.Normal.X);

            double d = n.X * (Face.MidPoint.X - End.X) + n.Y * (Face.MidPoint.Y - End.Y) + n.Z * (Face.MidPoint.Z - End.Z);

            // Turns n to point toward the face's midpoint.
            if (d < 0)
                n.Reverse();

            n.Normalize();
            // d puts the plane through End. Start lies on it too, because n is perpendicular to
            // the edge.
            d = -(n.X * End.X + n.Y * End.Y + n.Z * End.Z);

            return HalfEdgeFace.CalcM(n, d);
        }
        
        internal void Show(Color color, bool showOptimalPoint = false)
        {
            Line line = new Line(Start.X, Start.Y, Start.Z, End.X, End.Y, End.Z)
            {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 2
            };

            // Drawn on the viewport's preview layer for inspection.
            AppViewModel.Viewport.AddRemoveEntities(line, AppViewModel.Viewport.PreviewLayer, true, true);

            if (showOptimalPoint && OptimalPoint != null)
            {
                devDept.Eyeshot.Entities.Point optimalPoint = new devDept.Eyeshot.Entities.Point(OptimalPoint.X, OptimalPoint.Y, OptimalPoint.Z)
                {
                    ColorMethod = colorMethodType.byEntity,
                    Color = color,
                    LineWeightMethod = colorMethodType.byEntity,
                    LineWeight = 4
                };

                AppViewModel.Viewport.AddRemoveEntities(optimalPoint, AppViewModel.Viewport.PreviewLayer, true, true);
            }
        }

        internal void ShowWings(Color color, bool showPaired = true)
        {
            Face.Show(color);

            if(showPaired && Paired != null)
                Paired.Face.Show(color);
        }

        internal void ShowConnectedFaces(Color color)
        {
            List<HalfEdgeFace> connectedFaces = new List<HalfEdgeFace>();
            connectedFaces.AddRange(End.GetConnectedFaces());
            connectedFaces.AddRange(Start.GetConnectedFaces());

            foreach (HalfEdgeFace item in connectedFaces)
            {
                // Faces around End and Start overlap, so Considered keeps a face from being drawn
                // twice. The flags are cleared afterwards.
                if(!item.Considered)
                {
                    item.Show(color);
                    item.Considered = true;
                }
            }

            connectedFaces.ForEach(f => f.Considered = false);
        }
        
        internal void ShowConnectedBoundaryEdges(Color color)
        {
            // Covers each edge ending at the vertex and its Next, which starts there. An edge can
            // be drawn more than once.
            foreach (HalfEdge item in End.ConnectedEdges)
            {
                if(item.IsBoundary)
                    item.Show(color);
                if (item.Next.IsBoundary)
                    item.Next.Show(color);
            }
            foreach (HalfEdge item in Start.ConnectedEdges)
            {
                if (item.IsBoundary)
                    item.Show(color);
                if (item.Next.IsBoundary)
                    item.Next.Show(color);
            }
        }

        internal void Clear()
        {
            // Drops references to neighbours. Setting Face to null passes the setter's null check,
            // so the old face's Edge is not changed.
            End = null;
            Next = null;
            Paired = null;
            Face = null;
            OptimalPoint = null;
            QP = null;
            QE = null;
        }

        #endregion

    }
}

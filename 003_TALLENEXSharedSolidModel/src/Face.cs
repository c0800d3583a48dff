using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    /// <summary>
    /// A bounded part of one surface. The first loop is the outer boundary and any further loops
    /// are holes in it.
    /// </summary>
    [Serializable]
    public class Face
    {
        /// <summary>
        /// Where a point lies with respect to a face: off its surface, inside it, on a loop, or on
        /// the surface but outside the bounded region.
        /// </summary>
        public enum PointOnFaceState { NotOnFace, OnFace, OnBoundary, Outside }

        private Surface mSurface;
        private List<Loop> mLoopList = new List<Loop>();
        private Shell mParentShell;

        public Face(Surface surface)
        {
            mSurface = surface;
        }

        public Face(Surface surface, params Loop[] loops)
            : this(surface)
        {
            foreach (Loop loop in loops)
                AddLoop(loop);
        }

        public Surface Surface
        {
            get { return mSurface; }
            set { mSurface = value; }
        }

        public List<Loop> LoopList
        {
            get { return mLoopList; }
        }

        public Shell ParentShell
        {
            get { return mParentShell; }
            internal set { mParentShell = value; }
        }

        public BrepSolid ParentSolid
        {
            get { return mParentShell != null && mParentShell.ParentLump != null ? mParentShell.ParentLump.ParentSolid : null; }
        }

        public IEnumerable<Edge> EdgeList
        {
            get { return mLoopList.SelectMany(loop => loop.CoedgeList).Select(coedge => coedge.Edge).Distinct(); }
        }

        public Loop AddLoop()
        {
            Loop loop = new Loop();
            AddLoop(loop);
            return loop;
        }

        public void AddLoop(Loop loop)
        {
            loop.ParentFace = this;
            mLoopList.Add(loop);
        }

        /// <summary>
        /// Turns the face over: the surface is reversed and every loop runs the other way, with
        /// each coedge re-registered on its edge under its new direction.
        /// </summary>
        public void Reverse()
        {
            mSurface.Reverse();
            foreach (Loop loop in mLoopList)
            {
                loop.CoedgeList.Reverse();
                foreach (Coedge coedge in loop.CoedgeList)
                {
                    if (coedge.Orientation == Coedge.Direction.Forward)
                    {
                        if (coedge.Edge.ForwardCoedge == coedge)
                            coedge.Edge.ForwardCoedge = null;
                        coedge.Orientation = Coedge.Direction.Reversed;
                        coedge.Edge.ReversedCoedge = coedge;
                    }
                    else
                    {
                        if (coedge.Edge.ReversedCoedge == coedge)
                            coedge.Edge.ReversedCoedge = null;
                        coedge.Orientation = Coedge.Direction.Forward;
                        coedge.Edge.ForwardCoedge = coedge;
                    }
                }
            }
        }

        /// <summary>
        /// Deep copy with its own vertices, edges, curves and surface; the copy has no shell.
        /// </summary>
        public Face Clone()
        {
            Dictionary<Vertex, Vertex> vertexMap = new Dictionary<Vertex, Vertex>();
            Dictionary<Edge, Edge> edgeMap = new Dictionary<Edge, Edge>();
            Func<Vertex, Vertex> copy = v =>
            {
                if (!vertexMap.ContainsKey(v))
                    vertexMap.Add(v, new Vertex(v.Position));
                return vertexMap[v];
            };
            Face face = new Face(mSurface.Clone());
            foreach (Loop loop in mLoopList)
            {
                Loop newLoop = face.AddLoop();
                foreach (Coedge coedge in loop.CoedgeList)
                {
                    Edge edge = coedge.Edge;
                    if (!edgeMap.ContainsKey(edge))
                        edgeMap.Add(edge, new Edge(copy(edge.StartVertex), copy(edge.EndVertex), edge.Curve.Clone()));
                    newLoop.AddCoedge(edgeMap[edge], coedge.Orientation);
                }
            }
            return face;
        }

        public void TransformLocalToGlobal(CoordinateSystem coords)
        {
            Transform.LocalToGlobal(this, coords);
        }

        public Box GetBoundingBox()
        {
            Box box = new Box();
            foreach (Edge edge in EdgeList)
            {
                Box edgeBox = edge.GetBoundingBox();
                box.Expand(edgeBox.MinPoint);
                box.Expand(edgeBox.MaxPoint);
            }
            return box;
        }

        /// <summary>
        /// On a plane: inside or on the outer loop, holes ignored. On a cone: on the surface and
        /// within the parameter range that the face's loops span.
        /// </summary>
        public bool PointWithinOuterLoop(Vector3 point)
        {
            if (mSurface is Plane)
                return mLoopList[0].IsInLoop(point, Intersect.DistanceTolerance) != PointOnFaceState.NotOnFace;
            Cone cone = mSurface as Cone;
            if (cone == null || Math.Abs(Distance.PointToSurface(point, cone)) > Intersect.DistanceTolerance)
                return false;
            List<Vector2> uvList = new List<Vector2>();
            foreach (Loop loop in mLoopList)
            {
                uvList.Add(cone.NearParameters(loop.CoedgeList[0].StartVertex.Position));
                uvList.AddRange(loop.GetSurfaceLoop());
            }
            Vector2 uv = cone.NearParameters(point);
            double tol = Intersect.DistanceTolerance;
            if (uv.Y < uvList.Min(p => p.Y) - tol || uv.Y > uvList.Max(p => p.Y) + tol)
                return false;
            double uMin = uvList.Min(p => p.X), uMax = uvList.Max(p => p.X);
            if (uMax - uMin > 2 * Math.PI - tol)
                return true;
            for (int k = -1; k <= 1; k++)
            {
                double u = uv.X + 2 * Math.PI * k;
                if (u > uMin - tol && u < uMax + tol)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// For a point on the plane of a plane face: Outside when it is outside the outer loop or
        /// inside a hole, OnBoundary when it lies on a loop, otherwise OnFace.
        /// </summary>
        public PointOnFaceState PointInPlaneFaceCheckInnerLoops(Vector3 point)
        {
            PointOnFaceState state = mLoopList[0].IsInLoop(point, Intersect.DistanceTolerance);
            if (state != PointOnFaceState.OnFace)
                return state == PointOnFaceState.OnBoundary ? state : PointOnFaceState.Outside;
            for (int i = 1; i < mLoopList.Count; i++)
            {
                PointOnFaceState inner = mLoopList[i].IsInLoop(point, Intersect.DistanceTolerance);
                if (inner == PointOnFaceState.OnFace)
                    return PointOnFaceState.Outside;
                if (inner == PointOnFaceState.OnBoundary)
                    return PointOnFaceState.OnBoundary;
            }
            return PointOnFaceState.OnFace;
        }

        public void CompactMemoryUsage()
        {
            mLoopList.TrimExcess();
            mLoopList.ForEach(loop => loop.CompactMemoryUsage());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.SolidModel
{
    /// <summary>
    /// A boundary-representation solid: lumps of shells of faces. Faces added straight to the
    /// solid go to the first shell of the first lump, which is made when missing.
    /// </summary>
    public class BrepSolid : ISolid
    {
        /// <summary>
        /// What has been done to the solid so far.
        /// </summary>
        [Flags]
        public enum ConditioningState { None = 0, Stitched = 1 }

        private List<Lump> mLumpList = new List<Lump>();

        public BrepSolid()
        {
        }

        public BrepSolid(Lump lump)
        {
            AddLump(lump);
        }

        public ConditioningState Conditioning { get; set; }

        public ReadOnlyCollection<Lump> LumpList
        {
            get { return mLumpList.AsReadOnly(); }
        }

        public IEnumerable<Face> FaceList
        {
            get { return mLumpList.SelectMany(lump => lump.ShellList).SelectMany(shell => shell.FaceList); }
        }

        public IEnumerable<Edge> EdgeList
        {
            get { return mLumpList.SelectMany(lump => lump.ShellList).SelectMany(shell => shell.EdgeList).Distinct(); }
        }

        public IEnumerable<Vertex> VertexList
        {
            get { return mLumpList.SelectMany(lump => lump.ShellList).SelectMany(shell => shell.VertexList).Distinct(); }
        }

        public void AddLump(Lump lump)
        {
            lump.ParentSolid = this;
            mLumpList.Add(lump);
        }

        /// <summary>
        /// Takes over all lumps of the other solid, which is left empty.
        /// </summary>
        public void MoveLumps(BrepSolid other)
        {
            foreach (Lump lump in other.mLumpList)
                AddLump(lump);
            other.mLumpList.Clear();
        }

        public void AddFace(Face face)
        {
            if (mLumpList.Count == 0)
                AddLump(new Lump(new Shell()));
            mLumpList[0].ShellList[0].AddFace(face);
        }

        public void AddFaces(IEnumerable<Face> faces)
        {
            foreach (Face face in faces)
                AddFace(face);
        }

        /// <summary>
        /// The nearest plane face that the ray from the point along the direction meets within
        /// the distance, or null.
        /// </summary>
        public Face FindFace(Vector3 point, Vector3 direction, double distance)
        {
            Face found = null;
            double nearest = double.MaxValue;
            foreach (Face face in FaceList)
            {
                Plane plane = face.Surface as Plane;
                double dot = plane == null ? 0.0 : plane.Normal % direction;
                if (Math.Abs(dot) < Intersect.AngularTolerance)
                    continue;
                double t = -(plane.Normal % point + plane.Distance) / dot;
                if (t > -Intersect.DistanceTolerance && t <= distance && t < nearest &&
                    face.PointInPlaneFaceCheckInnerLoops(point + t * direction) != Face.PointOnFaceState.Outside)
                {
                    found = face;
                    nearest = t;
                }
            }
            return found;
        }

        public Box GetBoundingBox()
        {
            return GetBoundingBox(Matrix4.Identity);
        }

        /// <summary>
        /// Box round the corners of every edge's box after the transform; exact for the identity.
        /// </summary>
        public Box GetBoundingBox(Matrix4 transform)
        {
            Box box = new Box();
            foreach (Edge edge in EdgeList)
                foreach (Vector3 corner in edge.GetBoundingBox().GetBoundaryVertices())
                    box.Expand(transform * corner);
            return box;
        }
    }
}

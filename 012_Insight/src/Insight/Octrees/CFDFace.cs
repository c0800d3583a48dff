/*
 * Models a face between a minus and a plus voxel in the CFD octree, kept in a parent and child
 * hierarchy and optionally paired with a Sibling face. Once a sibling exists it holds the
 * children: AddChild forwards to it, CreateSibling moves the children onto a new sibling, and
 * SetSibling passes the sibling down to the children. Host and FaceNumber locate the face's corner
 * nodes in its host voxel, which DistanceToPoint and ContainsPoint use to measure a point against
 * the face rectangle in the two axes perpendicular to the given normal direction.
 */
namespace Insight.Octrees
{
    using Insight.Common;
    using Insight.Maths;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Insight.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CFDFace : NodeFace<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>
    {
        internal CFDVoxel Host { get; set; }
        internal int FaceNumber { get; set; }

        internal CFDFace Sibling { get; set; }
        /// <summary>
        /// Split status comes only from having at least one child; the setter forwards to the base
        /// and does not change what this getter returns.
        /// </summary>
        internal override bool IsSplit
        {
            get { return Children != null && Children.Count > 0; }
            set { base.IsSplit = value; }
        }

        public CFDFace() : base() { }

        /// <summary>
        /// Returns the child nearest p, where a point inside a child scores 0; on ties the first
        /// child found wins, it returns null for an empty list, and Children must not be null.
        /// </summary>
        internal CFDFace FindClosest(Point3D p, int direction)
        {
            double closestDist = double.MaxValue;
            double dist;
            CFDFace closest = null;
            foreach (var child in Children)
            {
                dist = child.DistanceToPoint(p, direction);
                if (dist < closestDist)
                {
                    closest = child;
                    closestDist = dist;
                }
            }
            return closest;
        }

        /// <summary>
        /// Determines the shortest distance between this point and this square face
        /// If the point is within the bounding box of this face, 0 is returned
        /// </summary>
        internal double DistanceToPoint(Point3D p, int direction)
        {
            int u = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 0];
            int v = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 1];
            // Face node indices 0 and 3 are treated as opposite corners of the face, giving the
            // range on each in-plane axis.
            Point3F sw = Host.Nodes[NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceNodes[FaceNumber, 0]].Position;
            Point3F ne = Host.Nodes[NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceNodes[FaceNumber, 3]].Position;
            bool inu = p[u].InRange(sw[u], ne[u]);
            bool inv = p[v].InRange(sw[v], ne[v]);
            double du, du1, dv, dv1, duv;
            if (inu && inv) return 0;
            // Each axis outside its range contributes the distance to the nearer edge line; with
            // sw=(0,0), ne=(1,1) in (u,v) and p=(3,0.5), du=3 and du1=2 give l=2, v is in range so
            // duv=0, and the result is 2.
            du = inu ? 0 : Math.Abs(sw[u] - p[u]);
            du1 = inu ? 0 : Math.Abs(ne[u] - p[u]);
            dv = inv ? 0 : Math.Abs(sw[v] - p[v]);
            dv1 = inv ? 0 : Math.Abs(ne[v] - p[v]);

            double l = Math.Min(du, du1);
            duv = Math.Min(dv, dv1);
            return Math.Sqrt(l * l + duv * duv);
        }

        /// <summary>
        /// Returns true of the point is strictly within the bounding box of this face
        /// </summary>
        /// <param name="direction">Normal direction of the face (ie, if this is a top or bottom (y) face, direction would be 1)</param>
        internal bool ContainsPoint(Point3D p, int direction)
        {
            int u = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 0];
            int v = BaseVoxel<CFDVoxel, CFDFace, InsightTriangle, CFDOctree>.otherAxes[direction, 1];
            Point3F sw = Host.Nodes[NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceNodes[FaceNumber, 0]].Position;
            Point3F ne = Host.Nodes[NodeVoxel<CFDNode, CFDEdge, CFDFace, CFDVoxel, InsightTriangle, CFDOctree>.FaceNodes[FaceNumber, 3]].Position;
            return p[u].InRange(sw[u], ne[u]) && p[v].InRange(sw[v], ne[v]);
        }

        internal void AddChild(CFDFace child)
        {
            // Once a sibling exists, new children are stored on it instead of on this face.
            if (Sibling != null)
            {
                Sibling.AddChild(child);
                return;
            }

            if (Children == null)
                Children = new List<CFDFace>();
            // Duplicates are ignored; a new child takes this face as Parent and inherits its
            // voxels only where its own are unset.
            if (!Children.Contains(child))
            {
                Children.Add(child);
                child.Parent = this;
                if (Sibling != null )
                    child.SetSibling(Sibling, false);
                if (child.MinusVoxel == null)
                    child.MinusVoxel = MinusVoxel;
                if (child.PlusVoxel == null)
                    child.PlusVoxel = PlusVoxel;
            }
        }

        internal void SimplifyChildren()
        {
            // Removes repeated references using Distinct's default equality, then re-points every
            // remaining child's Parent here and passes on the Sibling.
            Children = Children?.Distinct().ToList();
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.Parent = this;
                    if (Sibling != null)
                        child.SetSibling(Sibling, false);
                }
            }
        }

        internal void SetSibling(CFDFace sibling, bool reciprocate = true)
        {
            Sibling = sibling;
            // The reciprocal call uses false, which stops the recursion; each face then passes the
            // other face to its own children.
            if (reciprocate)
                sibling.SetSibling(this, false);
            if (Children != null)
                Children.ForEach(f => f.SetSibling(sibling, false));
        }

        internal void CreateSibling()
        {
            // The new sibling shares this face's voxels and takes over its children list, which is
            // cleared here, so later AddChild calls reach the sibling; the new face's own Sibling
            // is not set back to this face.
            Sibling = new CFDFace()
            {
                PlusVoxel = PlusVoxel,
                MinusVoxel = MinusVoxel,
                Children = Children
            };
            if (Children != null)
                Children.ForEach(f => f.Parent = Sibling);
            Children = null;
        }

        internal override void Clear()
        {
            // Drops the sibling and host links and sets FaceNumber to -1 before the base class
            // clears the rest.
            Sibling = null;
            Host = null;
            FaceNumber = -1;
            base.Clear();
        }
    }
}

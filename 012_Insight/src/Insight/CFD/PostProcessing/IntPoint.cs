using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A single (location, value) point on an interpolation line.
    /// </summary>
    internal class IntPoint
    {
        /// <summary>
        /// A reference to the <see cref="CFDStencil"/> that contains this point.
        /// </summary>
        internal CFDStencil ContainingStencil { get; set; }
        /// <summary>
        /// The local value of a cartesian point for some field.
        /// </summary>
        internal float Value { get; set; }
        /// <summary>
        /// Whether this point lies on an internal boundary of the solution domain.
        /// </summary>
        internal bool IsInternalBoundary
        {
            // Points made with the empty constructor have no stencil and report false.
            get { return ContainingStencil != null && ContainingStencil.CenterNode.IsInternalBoundary; }
        }
        /// <summary>
        /// Whether this point is outside the solution domain.
        /// </summary>
        internal bool IsExternal
        {
            get { return ContainingStencil != null && ContainingStencil.CenterNode.IsExternal; }
        }
        /// <summary>
        /// The location of this point in space.
        /// </summary>
        internal Point3F Position { get; set; }

        internal IntPoint()
        {
        }

        /// <summary>
        /// Create a new interpolation line sample point where the provided plane cuts through the provided stencil.
        /// Assign a value to this point by using the provided function.
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="stencil"></param>
        /// <param name="getValue"></param>
        internal IntPoint(Plane plane, CFDStencil stencil, Func<CFDNode, float> getValue)
        {
            ContainingStencil = stencil;
            // find the direction of the given plane (e.g. which axis it is aligned with). this works only if the planes are standard.
            int direction;
            // The plane normal must lie within about 0.99 of an axis. Any other normal is treated
            // as z.
            if (Math.Abs(plane.AxisZ.X) > .99)
                direction = 0;
            else if (Math.Abs(plane.AxisZ.Y) > .99)
                direction = 1;
            else
                direction = 2;

            var position = (float)plane.Origin[direction];

            // A centre exactly on the plane counts as not plus.
            var isPlus = stencil.CenterNode.Position[direction] - position > 0;

            CFDNode other = null;
            var adjNode = stencil.GetNode(direction, true);
            // The + neighbour is used only when it has the same external status and lies across
            // the plane from the centre. Otherwise the - neighbour is tried.
            if (adjNode != null && adjNode.IsExternal == stencil.CenterNode.IsExternal)
            {
                if ((adjNode.Position[direction] - position > 0) != isPlus)
                    other = adjNode;
                else
                    other = stencil.GetNode(direction, false);
            }
            else other = stencil.GetNode(direction, false);

            // Interpolation is done only between nodes that are both inside or both outside.
            // Otherwise the centre value is used as is.
            if (other != null && other.IsExternal == stencil.CenterNode.IsExternal)
            {
                // both nodes external or both internal
                var val1 = getValue.Invoke(stencil.CenterNode);
                var val2 = getValue.Invoke(other);

                var pos1 = stencil.CenterNode.Position[direction];
                var pos2 = other.Position[direction];
                // For example, pos1 = 2, pos2 = 0 and a plane at 0.5 give t = 0.25, so Value =
                // 0.25 * val1 + 0.75 * val2. Equal positions give t = 1, which is the centre
                // value.
                var t = (pos1 != pos2) ? (position - pos2) / (pos1 - pos2) : 1;

                Value = t * val1 + (1 - t) * val2;
            }
            else
            {
                Value = getValue.Invoke(stencil.CenterNode);
            }

            Position = new Point3F(stencil.CenterNode.Position);
            // The point takes the centre node's position with its normal coordinate replaced by
            // the plane's.
            Position[direction] = position;
        }

        public override string ToString()
        {
            return Value.ToString() + (Position != null ? " : " + Position.ToString() : "");
        }

        internal static bool? CompareValue(IntPoint p0, IntPoint p1)
        {
            // Returns null for equal values, true when the value rises from p0 to p1, and false
            // when it falls.
            if (p0.Value == p1.Value)
            {
                return null;
            }
            return (p1.Value > p0.Value);
        }
    }

    /// <summary>
    /// Compares 2 interpolation sample points by the cartesian position of the points.
    /// </summary>
    internal class PointCompareByPosition : IEqualityComparer<IntPoint>
    {
        public bool Equals(IntPoint a, IntPoint b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            return a.Position.X == b.Position.X && a.Position.Y == b.Position.Y && a.Position.Z == b.Position.Z;
        }

        public int GetHashCode(IntPoint obj)
        {
            return obj.Position.X.GetHashCode() ^ obj.Position.Y.GetHashCode() ^ obj.Position.Z.GetHashCode();
        }
    }

    /// <summary>
    /// Compares 2 interpolation sample points by their containing stencils.
    /// </summary>
    internal class PointCompareByStencil : IEqualityComparer<IntPoint>
    {
        public bool Equals(IntPoint a, IntPoint b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            // a.ContainingStencil must be non-null.
            return a.ContainingStencil.Equals(b.ContainingStencil);
        }

        public int GetHashCode(IntPoint obj)
        {
            return obj.ContainingStencil.GetHashCode();
        }
    }
}

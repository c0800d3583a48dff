using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Octrees;
using Insight.Maths;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;
using System.ComponentModel;

namespace Insight.CFD
{
    /// <summary>
    /// An isolated fluid region (FluidRegion) is a collection of enclosed fluid CFDNodes (e.g. a room in a floor plan) for which the OneTimeSimulation (with HVAC effects) is to be calculated. An IsolatedFluidRegion can either be an interior or exterior isolated region. Interior regions are completely enclosed by a wall (perpendicular to the domain boundary) or another fluid region (e.g. mean flow or exterior region). Exterior regions may be isolated outside of the geometry. In the case of a top view of a building geometry, an IsolatedFluidRegion will lie between the edge of the geometry and the bounding box of the domain.
    /// </summary>
    public class IsolatedFluidRegion : INotifyPropertyChanged
    {
        /// <summary>
        /// The type of isolated region.
        /// </summary>
        private IsolatedRegion type = IsolatedRegion.Interior;
        /// <summary>
        /// The type of isolated region.
        /// </summary>
        public IsolatedRegion Type { get => type; set => type = value; }
        /// <summary>
        /// The CFDNodes contained within the isolated region.
        /// </summary>
        public List<CFDNode> RegionNodes { get; set; }
        /// <summary>
        /// A string representation of the type of the IsolatedFluidRegion.
        /// </summary>
        public string TypeString { get => (type == IsolatedRegion.Interior) ? "Interior" : "Exterior"; }

        /// <summary>
        /// Creates an IsolatedFluidRegion and assigns the specified collection of CFDNodes to its RegionNodes property.
        /// </summary>
        /// <param name="affectedNodes">The list of CFDNodes contained within the isolated region</param>
        internal IsolatedFluidRegion(List<CFDNode> affectedNodes)
        {
            // The list is kept by reference, so later changes by the caller show in this region.
            RegionNodes = affectedNodes;
        }
        /// <summary>
        /// Creates an IsolatedFluidRegion with the specified type and assigns the specified collection of CFDNodes to its RegionNodes property.
        /// </summary>
        /// <param name="affectedNodes">The list of CFDNodes contained within the isolated region</param>
        /// <param name="regionType">The type of isolated region</param>
        internal IsolatedFluidRegion(List<CFDNode> affectedNodes, IsolatedRegion regionType) : this(affectedNodes)
        {
            Type = regionType;
        }

        /// <summary>
        /// Creates a point cloud object (useful for graphically displaying an IsolatedFluidRegion).
        /// </summary>
        /// <returns></returns>
        internal PointCloud GetPointCloud(System.Drawing.Color color)
        {
            return new PointCloud(RegionNodes.Select(n => (Point3D)n.Position).ToList()) { Color = color, ColorMethod = colorMethodType.byLayer, LineWeight = 5, LineWeightMethod = colorMethodType.byLayer };
        }

        /// <summary>
        /// Gets a BoundingBox (<see cref="Insight.Maths.BoundingBox"/> object) representing the bounding box of the isolated region.
        /// </summary>
        /// <returns></returns>
        internal BoundingBox GetBoundingBox()
        {
            BoundingBox box = null;
            // Null is returned for a null list or fewer than two nodes, so callers must check for
            // null.
            if (RegionNodes != null && RegionNodes.Count > 1) box = new BoundingBox(RegionNodes.Select(n => n.Position).ToList());
            return box;
        }

        /// <summary>
        /// Determines whether this IsolasedFluidRegion has variation in the specified direction. Direction number corresponds to the component: 0 = X, 1 = Y, and 2 = Z.
        /// </summary>
        /// <param name="direction">The spacial direction along which to check for variation</param>
        /// <returns></returns>
        internal bool HasVariationInDirection(int direction)
        {
            // Fewer than two nodes never counts as variation. Coordinates are compared exactly, so
            // any difference counts.
            if(RegionNodes != null && RegionNodes.Count > 1)
            {
                var startValue = RegionNodes[0].Position[direction];
                for(int n = 1; n < RegionNodes.Count; n++)
                {
                    if (RegionNodes[n].Position[direction] != startValue) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the IsolasedFluidRegion has vairation in only one dimension.
        /// </summary>
        /// <returns></returns>
        internal bool IsOneDimensional()
        {
            int dimension;
            return IsOneDimensional(out dimension);
        }
        /// <summary>
        /// Determines whether the IsolasedFluidRegion has vairation in only one dimension.
        /// </summary>
        /// <param name="dimension">The dimension (0 == X, 1 == Y, 2 == Z) in which there is variation</param>
        /// <returns></returns>
        internal bool IsOneDimensional(out int dimension)
        {
            // The varying axis is taken from the first two nodes only. If they coincide, dimension
            // stays 0. The region is then one-dimensional only if every node shares node 0's
            // coordinates on the two axes from CFDOctree.otherAxes. Null, empty or single-node
            // regions return true with dimension 0.
            dimension = 0;
            if (RegionNodes != null && RegionNodes.Count > 1)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (RegionNodes[0].Position[i] != RegionNodes[1].Position[i])
                    {
                        var _ = RegionNodes[0].Position[i];
                        dimension = i;
                        break;
                    }
                }
                int axis1 = CFDOctree.otherAxes[dimension, 0];
                int axis2 = CFDOctree.otherAxes[dimension, 1];
                var value1 = RegionNodes[0].Position[axis1];
                var value2 = RegionNodes[0].Position[axis2];
                for (int n = 1; n < RegionNodes.Count; n++)
                {
                    if (value1 != RegionNodes[n].Position[axis1] || value2 != RegionNodes[n].Position[axis2])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the minimum squared distance from any node in this IsolatedFluidRegion to the specified point.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        internal double SquaredDistanceTo(Point3D point)
        {
            // Returns the squared distance so callers avoid a square root and compare against
            // squared lengths. Enumerable.Min throws on an empty RegionNodes, and a null list
            // throws too.
            return RegionNodes.Min(n => Common.Utilities.Squared(n.X - point.X) + Common.Utilities.Squared(n.Y - point.Y) + Common.Utilities.Squared(n.Z - point.Z));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // Throws if RegionNodes is null.
            return TypeString + ", " + RegionNodes.Count.ToString() + " nodes";
        }
    }
}

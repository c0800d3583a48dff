using devDept.Geometry;
using Insight.CFD.UserInterface;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.PostProcessing
{
    /// <summary>
    /// A new node (or position) between two leaf nodes in the tree.
    /// </summary>
    internal class InterpolatedNode<N, E> where N : BaseVoxelNode<N, E>, new() where E : BaseVoxelEdge<E, N>, new()
    {
        #region Properties

        /// <summary>
        /// Nodes between which this node lies
        /// </summary>
        internal N Node1 { get; set; }

        internal N Node2 { get; set; }

        /// <summary>
        /// Xyz location of the node
        /// </summary>
        internal Point3F Position { get; set; }

        /// <summary>
        /// Value of the node
        /// </summary>
        internal float Value { get; set; }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Vector length param
        /// </summary>
        protected float t;

        /// <summary>
        /// Plane that this node resides on
        /// </summary>
        protected Plane plane;

        /// <summary>
        /// direction of the node with respect to the node from which it was created.
        /// A value of 0 => this node lies to the right of its creator.
        /// A value of 1 => this node lies to the left of its creator.
        /// A value of 2 => this node lies above its creator.
        /// A value of 3 => this node lies below its creator.
        /// </summary>
        protected int direction;

        #endregion Fields

        #region Constructors

        internal InterpolatedNode()
        {
        }

        /// <summary>
        /// The order of steps matters: t needs the nodes and plane, and the position and value need
        /// t. A null getValue leaves Value at 0.
        /// </summary>
        internal InterpolatedNode(N n1, N n2, Plane p, int d, Func<N, float> getValue)
        {
            plane = p;
            direction = d;
            Node1 = n1;
            Node2 = n2;

            SetInterpolatingNodes();
            SetTValue();
            SetPosition();
            if (getValue != null) SetValue(getValue);
        }

        #endregion Constructors

        #region Setter methods

        internal virtual void SetInterpolatingNodes()
        {
        }

        protected virtual void SetTValue()
        {
            // t is the fraction at which segment Node1→Node2 meets the plane. With Node1 1 above
            // the plane and Node2 3 below, t = 1/(1+3) = 0.25.
            t = (float)(Vector3D.Dot((Point3D)Node1.Position - plane.Origin, plane.AxisZ) / Vector3D.Dot((Point3D)Node1.Position - (Point3D)Node2.Position, plane.AxisZ));
        }

        protected virtual void SetPosition()
        {
            Position = (1 - t) * Node1.Position + t * Node2.Position;
        }

        protected void SetValue(Func<N, float> getValue)
        {
            Value = InterpolateValue(getValue);
        }

        #endregion Setter methods

        #region Interpolation

        internal virtual float InterpolateValue(Func<N, float> getValue)
        {
            return ((1 - t) * getValue(Node1) + t * getValue(Node2));
        }

        #endregion Interpolation

        #region Legend

        internal bool Limit(float min, float max)
        {
            // Both limits are inclusive.
            return Value >= min && Value <= max;
        }

        #endregion Legend

        public override string ToString()
        {
            return Position.ToString() + " value: " + Value.ToString();
        }
    }

    /// <summary>
    /// A new node (or position) lying somewhere inside a group of 2 or more leaf nodes.
    /// </summary>
    internal class MultiInterpolatedNode<N, E> : InterpolatedNode<N, E> where N : BaseVoxelNode<N, E>, new() where E : BaseVoxelEdge<E, N>, new()
    {
        #region Properties

        internal List<InterpolatedNode<N, E>> ReferenceNodes { get; set; }
        internal List<float> Weighting { get; set; }


        #endregion Properties

        #region Constructors

        internal MultiInterpolatedNode(InterpolatedNode<N, E> node1, InterpolatedNode<N, E> node2, Func<N, float> getValue = null) : this(new List<InterpolatedNode<N, E>>(2) { node1, node2 }, getValue)
        {
        }

        /// <summary>
        /// Uses the parameterless base constructor, so the base setup does not run. Position must
        /// be set before the weights, because they depend on it.
        /// </summary>
        internal MultiInterpolatedNode(List<InterpolatedNode<N, E>> referenceNodes, Func<N, float> getValue = null)
        {
            ReferenceNodes = referenceNodes;

            SetPosition();
            SetWeighting();
            if (getValue != null) SetValue(getValue);
        }

        #endregion

        #region Setter methods

        private void SetWeighting()
        {
            Weighting = new List<float>(ReferenceNodes.Count);
            foreach (var node in ReferenceNodes)
            {
                // Inverse squared-distance weights. Squared distances of 1 and 4 give 1 and 0.25,
                // which normalise to 0.8 and 0.2. The 1e-9 floor keeps the weight finite for a
                // reference at the centroid.
                Weighting.Add(1 / Position.SquaredDistanceTo(node.Position).Limit(1e-9f, float.MaxValue));
            }
            var weightSum = Weighting.Sum();

            for (int i = 0; i < Weighting.Count; i++)
            {
                Weighting[i] /= weightSum;
            }
        }

        protected override void SetPosition()
        {
            Point3F point = new Point3F();
            foreach (var node in ReferenceNodes)
            {
                point.X += node.Position.X;
                point.Y += node.Position.Y;
                point.Z += node.Position.Z;
            }

            // The position is the plain mean of the reference positions.
            Position = point / ReferenceNodes.Count;
        }

        /// <summary>
        /// t is not used here. The weights replace it.
        /// </summary>
        protected override void SetTValue()
        {
        }

        #endregion Setter methods

        #region Interpolation

        internal override float InterpolateValue(Func<N, float> getValue)
        {
            float val = 0;
            for (int i = 0; i < ReferenceNodes.Count; i++)
            {
                // Each reference node interpolates its own value, through its t or its own
                // weights.
                val += Weighting[i] * ReferenceNodes[i].InterpolateValue(getValue);
            }

            return val;
        }

        #endregion Interpolation
    }
}

using Insight.Maths;
using Insight.Octrees;
using System;
using System.Linq;

namespace Insight.CFD
{
    /// <summary>
    /// Reference to a node within a boundary.
    /// Node may be connected to blocked cells (outflow like feeding a fire, for example).
    /// </summary>
    public class BoundaryNode
    {
        private CFDNode node;
        private CFDNode adjacentNode;

        /// <summary>
        /// Assigning a node flags it as a boundary node; nothing here clears the flag if the node
        /// is later replaced.
        /// </summary>
        internal CFDNode Node
        {
            get { return node; }
            set
            {
                node = value;
                node.IsBoundaryNode = true;
            }
        }

        /// <summary>
        /// Every assignment recomputes the inward vector and distance from Node, so Node must be
        /// set first, which the constructor ensures.
        /// </summary>
        internal CFDNode AdjacentNode
        {
            get { return adjacentNode; }
            set
            {
                adjacentNode = value;
                SetInwardVector();
            }
        }

        internal CFDNode SecondAdjacentNode { get; set; }

        internal float InflowVelocity { get; set; }

        /// <summary>
        /// Zero inflow counts as not inwards.
        /// </summary>
        internal bool FlowIsInwards
        {
            get { return InflowVelocity > 0.0f; }
        }

        internal Vector3F InwardVector { get; set; }
        internal Vector3F UnitInwardVector { get; set; }

        internal float DistanceToAdjacentNode { get; set; }
        internal float DistanceToSecondAdjacentNode { get; set; }

        /// <summary>
        /// Flag to show if the boundary node is one of the solver internal types.
        /// Show these for debugging.
        /// </summary>
        internal bool Show { get; set; }

        internal bool AdjacentNodeIsPlus { get; set; }
        internal int AdjacentNodeDirection { get; set; }
        internal float WallShearStress { get; set; }
        internal float EffectiveViscosity { get; set; }

        internal float YStar { get; set; }
        internal float UStar { get; set; }
        internal float TPlus { get; set; }
        internal float Twall { get; set; }
        internal float qWall { get; set; }
        internal float Gin { get; set; }
        internal float WallEpsilon { get; set; }
        internal float WallOmega { get; set; }

        internal float B { get; set; }

        internal Vector3F TangentialVector { get; set; }
        internal float TangentialVelocityMagnitude { get; set; }
        internal float NormalVelocity { get; set; }

        /// <summary>
        /// Weighting for the boundary solution when the node is part of multiple boundaries.
        /// The average of all the solutions for all boundaries to which a node belongs will be
        /// assigned at each time step.
        /// If the sum of weightings for a particular node is less than 1.0, the slack is assigned to the
        /// default boundary (parent of the node that is not part of a boundary).
        /// In this way we can moderate the strength of the boundary condition, so that it does not need
        /// to apply exactly to the scalar field at each iteration.
        /// </summary>
        internal float Weighting { get { return weighting; } set { weighting = value; } }

        /// <summary>
        /// Defaults to 1 so that a node on a single boundary takes that boundary's solution in
        /// full.
        /// </summary>
        private float weighting = 1.0f;

        internal BoundaryNode(CFDNode n)
        {
            Node = n;
        }

        /// <summary>
        /// Example: Node at (0,0,0) and AdjacentNode at (0,0,0.5) give InwardVector (0,0,0.5),
        /// UnitInwardVector (0,0,1) and DistanceToAdjacentNode 0.5.
        /// </summary>
        internal void SetInwardVector()
        {
            if (AdjacentNode != null)
            {
                InwardVector = Vector3F.Subtract(AdjacentNode.Position, Node.Position);
                // A second Subtract builds a separate vector, so normalising it in place leaves
                // InwardVector at full length.
                UnitInwardVector = Vector3F.Subtract(AdjacentNode.Position, Node.Position);
                UnitInwardVector.MakeUnitLength();
                DistanceToAdjacentNode = (float)InwardVector.Length();
            }
            else
            {
                InwardVector = new Vector3F();
                UnitInwardVector = new Vector3F();
                DistanceToAdjacentNode = 0f;
                DistanceToSecondAdjacentNode = 0f;
            }
        }

        /// <summary>
        /// The normal comes from an explicit setNormal, then an existing WallNormal, then the
        /// inward direction, and finally +X. It is then turned to point into the domain and, if too
        /// oblique to the inward direction, blended towards it. The adjacent node is marked
        /// wall-adjacent whichever source supplies the normal.
        /// </summary>
        internal void AlignWallNormal(Vector3F setNormal = null, float minDotProduct = 0.2f)
        {
            if (AdjacentNode != null) AdjacentNode.IsWallAdjacent = true;

            if ( setNormal != null)
            {
                Node.WallNormal = new Vector3F( setNormal );
            }
            else if (Node.WallNormal == null)
            {
                // The unit inward vector from the boundary node to the adjacent (interior) node.
                // This is also the normal vector of the simulation boundary, 
                // if this boundary node is not part of a feature geometry.
                //
                if (UnitInwardVector != null && UnitInwardVector.LengthSquared() > 0.0)
                {
                    Node.WallNormal = new Vector3F(UnitInwardVector);
                }
                else if (AdjacentNode != null)
                {
                    Node.WallNormal = Vector3F.Subtract(AdjacentNode.Position, Node.Position);
                    Node.WallNormal.MakeUnitLength();
                }
                else
                {
                    Node.WallNormal = new Vector3F(1f, 0f, 0f);
                }
            }

            if (UnitInwardVector != null)
            {
                float dotProduct = Vector3F.Dot(Node.WallNormal, UnitInwardVector);
                if (dotProduct < 0)
                {
                    // It is possible for the normal to be reversed, pointing
                    // out of the simulation domain.
                    //
                    Node.WallNormal.Reverse();
                    // Negated so that the threshold test below uses the flipped normal's dot
                    // product.
                    dotProduct = -dotProduct;
                }
                if (dotProduct < minDotProduct)
                {
                    // If the wall normal direction is too close to the adjacent direction,
                    // it overshoots on the wall shear stress calculation.
                    // The adjacent node is the node on the other side of the boundary
                    // node from its parent.  This occurs when a boundary node is
                    // adjacent two other boundary nodes - in which case the adjacent
                    // node is a boundary node of the original parent, rather than a 
                    // calculation node.
                    //
                    if (AdjacentNode == null || !AdjacentNode.IsBoundaryNode)
                    {
                        // Increase the contribution of the unit inward vector.
                        // We don't want to deviate completely from the original wall normal vector,
                        // but we want to make sure that we are not overshooting the 
                        // wall shear stress calculation for curved faces.
                        //
                        Node.WallNormal = UnitInwardVector * minDotProduct + Node.WallNormal * (1.0f - minDotProduct);
                        Node.WallNormal.MakeUnitLength();
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the side and direction stored by the last SetAdjacentNode call. Before any such
        /// call, the defaults select the minus side, direction 0.
        /// </summary>
        internal void ResetAdjacentNode(CFDNode node)
        {
            if (AdjacentNodeIsPlus)
            {
                SetAdjacentNodePlus(this.AdjacentNodeDirection, node);
            }
            else
            {
                SetAdjacentNodeMinus(this.AdjacentNodeDirection, node);
            }
        }

        /// <summary>
        /// Values 0..2 select the minus side of directions 0..2, and 3..5 the plus side; n = 4
        /// means plus direction 1.
        /// </summary>
        internal void SetAdjacentNode(int n, CFDNode node)
        {
            if (n < 3)
            {
                SetAdjacentNodeMinus(n, node);
            }
            else
            {
                SetAdjacentNodePlus(n - 3, node);
            }
        }

        private void SetAdjacentNodePlus(int direction, CFDNode node)
        {
            // This assignment also runs SetInwardVector, so the first-neighbour distance is
            // updated before the second neighbour is looked up.
            AdjacentNode = node;
            AdjacentNodeIsPlus = true;
            AdjacentNodeDirection = direction;
            if (AdjacentNode != null)
            {
                SecondAdjacentNode = node.Stencil.GetPlusNode(direction);
                // Measured from the boundary node, not from the adjacent node, so on a uniform 0.5
                // spacing this is 1.0. It is zero when the stencil has no node in that direction.
                DistanceToSecondAdjacentNode = SecondAdjacentNode == null ? 0f : this.Node.DistanceTo(SecondAdjacentNode);
            }
            else
            {
                DistanceToSecondAdjacentNode = 0f;
            }
        }

        private void SetAdjacentNodeMinus(int direction, CFDNode node)
        {
            AdjacentNode = node;
            AdjacentNodeIsPlus = false;
            AdjacentNodeDirection = direction;
            if (AdjacentNode != null)
            {
                SecondAdjacentNode = node.Stencil.GetMinusNode(direction);
                DistanceToSecondAdjacentNode = SecondAdjacentNode == null ? 0f : this.Node.DistanceTo(SecondAdjacentNode);
            }
            else
            {
                DistanceToSecondAdjacentNode = 0f;
            }
        }
    }
}

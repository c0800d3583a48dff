using devDept.Geometry;
using Insight.Octrees;
using System;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Narrows an interpolation pair so that Node1 and Node2 end up as the nearest stencil nodes on
    /// the negative and positive sides of the plane.
    /// </summary>
    internal class InterpolatedNode : Insight.PostProcessing.InterpolatedNode<CFDNode, CFDEdge>
    {
        internal bool IsExternal { get; set; }

        internal InterpolatedNode(CFDNode n1, CFDNode n2, Plane p, int d, Func<CFDNode, float> getValue) : base(n1, n2, p, d, getValue)
        { }

        internal override void SetInterpolatingNodes()
        {
            // Handle the case of internal boundary cells
            CFDNode nextNode = Node1.Stencil.GetPlusNode(direction);
            // Steps Node1 one plus-neighbour at a time while that neighbour is still on the
            // negative side of the plane. The walk stops at a null neighbour, or on reaching
            // either end node, which prevents cycling or crossing over.
            while (nextNode != null && nextNode != Node1 && nextNode != Node2 && plane.DistanceTo((Point3D)nextNode.Position) < 0)
            {
                // Handle the case of internal boundary cells
                if (nextNode.IsInternalBoundary && !nextNode.IsExternal)
                {
                    if (nextNode.NodeStack != null)
                    {
                        // Update the next node to this nodes external ancestor (which is in the correct direction)
                        for (int i = 0; i < nextNode.NodeStack.Count; i++)
                        {
                            // An ancestor is taken only if it can keep stepping in the plus
                            // direction. If no stack entry qualifies, the internal node itself
                            // becomes Node1.
                            if (nextNode.NodeStack[i].IsExternal && nextNode.NodeStack[i].Stencil.GetPlusNode(direction) != null)
                            {
                                nextNode = nextNode.NodeStack[i]; break;
                            }
                        }
                    }
                    else if (nextNode.Sibling != null)
                    {
                        nextNode = nextNode.Sibling;
                    }
                }
                Node1 = nextNode;
                nextNode = Node1.Stencil.GetPlusNode(direction);
            }

            nextNode = Node2.Stencil.GetMinusNode(direction);
            // This mirrors the first walk: Node2 steps backwards while its minus-neighbour is
            // still on the positive side of the plane.
            while (nextNode != null && nextNode != Node2 && nextNode != Node1 && plane.DistanceTo((Point3D)nextNode.Position) > 0)
            {
                // Handle the case of internal boundary cells
                if (nextNode.IsInternalBoundary && !nextNode.IsExternal)
                {
                    if (nextNode.NodeStack != null)
                    {
                        // Update the next node to be this nodes external ancestor (if it has one and it's in the correct direction)
                        for (int i = 0; i < nextNode.NodeStack.Count; i++)
                        {
                            if (nextNode.NodeStack[i].IsExternal && nextNode.NodeStack[i].Stencil.GetMinusNode(direction) != null)
                            {
                                nextNode = nextNode.NodeStack[i]; break;
                            }
                        }
                    }
                    else if (nextNode.Sibling != null)
                    {
                        nextNode = nextNode.Sibling;
                    }
                }

                Node2 = nextNode;
                nextNode = Node2.Stencil.GetMinusNode(direction);
            }

            // This is taken from the final Node1 only, after both walks have finished.
            IsExternal = Node1.IsExternal;
        }
    }
}

/*
 * Represents a grid node that either takes its solver value from nearby value nodes or, once made
 * active, holds a value of its own. On construction the value nodes are first corrected for
 * internal boundaries. They are then given inverse-squared-distance weights that sum to one, and
 * the first four nodes and weights are copied into the V and W fields that the interpolation paths
 * read. An external node whose combined type is not Internal is made active at once, which drops
 * its value nodes and weights. CheckExternalConnections can later prune value nodes of the other
 * external state, then rebuilds the weights, shorthands and first/last nodes in that order.
 */
namespace Insight.Octrees
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using Maths;

    internal class GhostNode : CFDNode
    {
        /// <summary>
        /// First and last value node; when inactive, Residual returns one of them depending on
        /// minusLean.
        /// </summary>
        private CFDNode first, last;
        private float solverValue; // solver value used once the ghost node is made active

        /// <summary>
        /// Copies of the first four value nodes and their weights, refreshed by SetShorthands;
        /// unused slots are null and zero.
        /// </summary>
        internal CFDNode V0, V1, V2, V3;
        internal float W0, W1, W2, W3;
        /// <summary>
        /// Length of ValueNodes at the last SetShorthands call; it selects which interpolation
        /// formula runs.
        /// </summary>
        private int ValueCount;

        internal GhostNode()
        {
        }

        /// <summary>
        /// Places the ghost node at the average position of the value nodes as passed in, because
        /// that argument is evaluated before CheckValueNodes may replace any of them.
        /// </summary>
        internal GhostNode(CFDNode connectedSolver, CFDNode[] valueNodes, bool allowActiveConversion = true)
            : this(GetAveragePosition(valueNodes), connectedSolver, valueNodes, allowActiveConversion)
        {

        }

        internal GhostNode(Point3F position, CFDNode connectedSolver, CFDNode[] valueNodes, bool allowActiveConversion = true)
        {
            // Must run first: it may swap entries of the caller's array in place, and the weights
            // below are computed from the result.
            CheckValueNodes(valueNodes);
            this.Position = position;
            this.ValueNodes = valueNodes;
            this.ConnectedSolver = connectedSolver;

            // The array is sized before SetWeightingFactors fills it, and SetShorthands reads the
            // filled weights, so this order matters.
            WeightingFactors = new float[ValueNodes.Length];
            SetWeightingFactors();
            SetShorthands();

            IsExternal = ValueNodes[0].IsExternal;
            SetFirstAndLast();
            Type = ValueNodes[0].Type;
            // Type ends up as the bitwise AND of all value node types.
            foreach (CFDNode n in ValueNodes)
            {
                Type &= n.Type;
            }

            // Only external nodes whose combined type is not Internal turn active; all others keep
            // interpolating.
            if (allowActiveConversion && IsExternal && Type != NodeType.Internal)
            {
                MakeActive();
            }
            else
            {
                IsActive = false;
            }
            IsGhostNode = true;
            isSolverNode = false;
        }

        internal override float SolverValue
        {
            get
            {
                // An inactive node ignores the stored value and returns the weighted sum of its
                // value nodes, so the setter only matters once the node is active.
                if (!IsActive)
                {
                    return InterpolatedSolverValue();
                }
                return solverValue;
            }
            set { this.solverValue = value; }
        }

        internal bool IsActive { get; set; }

        internal override float Residual
        {
            get
            {
                // An inactive node reports the residual of its first or last value node, chosen by
                // minusLean; an active node always reports zero, and the setter discards writes.
                if (!IsActive)
                    if (minusLean) return first.Residual;
                    else return last.Residual;
                return 0.0f;
            }
            set { }
        }

        internal CFDNode[] ValueNodes { get; set; }

        internal float[] WeightingFactors { get; set; }

        internal CFDNode ConnectedSolver { get; set; }

        internal bool minusLean = true;


        #region Memory



        internal override void Remove()
        {
            // After the base cleanup, clears every value node reference, including the shorthand
            // copies and first/last.
            base.Remove();
            ValueNodes = null;
            V0 = null;
            V1 = null;
            V2 = null;
            V3 = null;
            first = null;
            last = null;
        }
        #endregion

        #region Active nodes

        /// <summary>
        /// Makes ghost node active, where it can have a solvervalue and will no longer interpolate values from neighbouring nodes
        /// </summary>
        internal void MakeActive()
        {
            // Releases the interpolation data; ValueCount keeps its old value, but SolverValue and
            // GetGhostValue check IsActive before they would read it.
            ValueNodes = null;
            WeightingFactors = null;
            first = null;
            last = null;
            IsActive = true;
            V0 = null;
            V1 = null;
            V2 = null;
            V3 = null;
        }


        #endregion

        #region External Checks
        internal void CheckExternalConnections()
        {
            if (!IsActive)
            {
                // Keeps only value nodes whose IsExternal matches this node's; the rebuild below
                // runs only if at least one was dropped.
                List<CFDNode> nodes = ValueNodes.Where(n => n.IsExternal == IsExternal).ToList();
                if (nodes.Count != ValueNodes.Length)
                {
                    // Weights are renormalised over the remaining nodes, then shorthands and
                    // first/last are refreshed from the new arrays.
                    ValueNodes = nodes.ToArray();
                    WeightingFactors = new float[ValueNodes.Length];
                    SetWeightingFactors();
                    SetShorthands();
                    SetFirstAndLast();
                }
            }
        }
        #endregion

        /// <summary>
        /// If the valuenodes given contain connections to internal boundaries they are changed to the nodes found by stepping from a neighbouring valuenode instead. 
        /// </summary>
        private bool CheckValueNodes(CFDNode[] valueNodes)
        {
            int direction;
            bool plus;
            bool hit = false;
            for (int i = 0; i < valueNodes.Length; i++)
            {
                if (valueNodes[i].IsInternalBoundary)
                {
                    // Looks for a value node that is not an internal boundary and lies on one axis
                    // line with the internal one, e.g. a neighbour at x=1 and an internal node at
                    // x=2 give direction 0 and plus true.
                    for (int c = 0; c < valueNodes.Length; c++)
                    {
                        if (!valueNodes[c].IsInternalBoundary)
                        {
                            direction = GetDirectionBetweenNodes(valueNodes[i], valueNodes[c]);
                            if (direction >= 0)
                            {
                                plus = valueNodes[i].Position[direction] - valueNodes[c].Position[direction] > 0;
                                // Steps from that neighbour toward the internal node and keeps
                                // stepping past internal-boundary nodes; a stencil that returns
                                // the same node ends the walk.
                                CFDNode next = valueNodes[c].Stencil.GetNode(direction, plus);
                                while (next != null && next.IsInternalBoundary)
                                {
                                    CFDNode following = next.Stencil.GetNode(direction, plus);
                                    if (following == next)
                                    {
                                        break;
                                    }
                                    next = following;
                                }

                                // The replacement is taken only if it exists and differs from the
                                // original node; the first neighbour that yields one wins, and the
                                // return value tells whether any entry was replaced.
                                if (next != null && next != valueNodes[i])
                                {
                                    valueNodes[i] = next;
                                    hit = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Returns the axis index 0 to 2 when the positions differ along exactly one axis, e.g. an
        /// offset of (0,3,0) normalises to (0,1,0) and gives 1; returns -1 for an offset along two
        /// or more axes or when no component exceeds the threshold.
        /// </summary>
        private int GetDirectionBetweenNodes(CFDNode n0, CFDNode n1)
        {
            Vector3F temp = Vector3F.Subtract(n0.Position, n1.Position);
            temp.MakeUnitLength();
            float threshold = 1e-6f;
            bool found = false;
            int dir = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(temp[i]) > threshold)
                {
                    if (found)
                    {
                        return -1;
                    }
                    dir = i;
                    found = true;
                }
            }
            return dir;
        }

        private void SetFirstAndLast()
        {
            if (ValueNodes.Length > 0)
            {
                first = ValueNodes[0];
                last = ValueNodes[ValueNodes.Length - 1];
            }
            else
            {
                first = null;
                last = null;
            }
        }

        #region Weighting
        private void SetWeightingFactors()
        {
            float totFactor = 0;
            float distance;
            for (int i = 0; i < ValueNodes.Length; i++)
            {
                distance = SquaredDistanceTo(ValueNodes[i]);
                // Clamping the squared distance stops a value node at the ghost's own position
                // from causing a division by zero; that node then gets a raw weight of 1e9 and
                // dominates.
                if (distance < 1e-9f)
                {
                    distance = 1e-9f;
                }
                WeightingFactors[i] = 1.0f / (distance);
                totFactor += WeightingFactors[i];
            }

            // Normalises the weights to sum to one, e.g. squared distances 1 and 4 give raw
            // weights 1 and 0.25, a total of 1.25, and final weights 0.8 and 0.2; the zero check
            // covers an empty ValueNodes.
            if (totFactor != 0)
            {
                for (int i = 0; i < ValueNodes.Length; i++)
                {
                    WeightingFactors[i] /= totFactor;
                }
            }
        }

        /// <summary>
        /// Sums the normalised weights of value nodes flagged as solver nodes, giving the share of
        /// the interpolation that comes from solver nodes.
        /// </summary>
        internal float SolverNodeConnectionWeightingFactor()
        {
            float factor = 0;
            for (int i = 0; i < ValueNodes.Length; i++)
            {
                if (ValueNodes[i].isSolverNode)
                {
                    factor += WeightingFactors[i];
                }
            }
            return factor;
        }

        /// <summary>
        /// Caches up to four nodes and weights into fields, while ValueCount records the full array
        /// length; a null ValueNodes leaves everything cleared.
        /// </summary>
        internal void SetShorthands()
        {
            V0 = null;
            V1 = null;
            V2 = null;
            V3 = null;
            W0 = 0;
            W1 = 0;
            W2 = 0;
            W3 = 0;
            ValueCount = 0;
            if (ValueNodes != null)
            {
                if (ValueNodes.Length > 0)
                {
                    V0 = ValueNodes[0];
                    W0 = WeightingFactors[0];
                }
                if (ValueNodes.Length > 1)
                {
                    V1 = ValueNodes[1];
                    W1 = WeightingFactors[1];
                }
                if (ValueNodes.Length > 2)
                {
                    V2 = ValueNodes[2];
                    W2 = WeightingFactors[2];
                }
                if (ValueNodes.Length > 3)
                {
                    V3 = ValueNodes[3];
                    W3 = WeightingFactors[3];
                }
                ValueCount = ValueNodes.Length;
            }
        }

        /// <summary>
        /// Tests counts 2 and 4 first; count 0 returns zero, count 1 returns the single node's
        /// value unweighted, and any other count uses the three-term sum over V0 to V2.
        /// </summary>
        private float InterpolatedSolverValue()
        {
            if (ValueCount == 2)
            {
                return W0 * V0.SolverValue + W1 * V1.SolverValue;
            }
            if (ValueCount == 4)
            {
                return W0 * V0.SolverValue + W1 * V1.SolverValue + W2 * V2.SolverValue + W3 * V3.SolverValue;
            }
            if (ValueCount == 0)
            {
                return 0;
            }
            if (ValueCount == 1)
            {
                return V0.SolverValue;
            }
            return W0 * V0.SolverValue + W1 * V1.SolverValue + W2 * V2.SolverValue;
        }

        /// <summary>
        /// Applies the same weights to any per-node quantity chosen by getValue; an active node
        /// calls getValue on itself instead.
        /// </summary>
        internal float GetGhostValue(Func<CFDNode, float> getValue)
        {
            if (IsActive)
            {
                return getValue(this);
            }
            if (ValueCount == 2)
            {
                return W0 * getValue(V0) + W1 * getValue(V1);
            }
            if (ValueCount == 4)
            {
                return W0 * getValue(V0) + W1 * getValue(V1) + W2 * getValue(V2) + W3 * getValue(V3);
            }
            if (ValueCount == 0)
            {
                return 0;
            }
            if (ValueCount == 1)
            {
                return getValue(V0);
            }
            return W0 * getValue(V0) + W1 * getValue(V1) + W2 * getValue(V2);
        }

        #endregion

        #region Debug
        /// <summary>
        /// Builds debug lines from baseNode: one to this node when active, otherwise one to each
        /// value node, all drawn in the given color.
        /// </summary>
        internal List<Entity> GetValueNodeConnectionEntities(CFDNode baseNode, Color color)
        {
            List<Entity> output = new List<Entity>();
            if (IsActive)
            {
                output.Add(new Line((Point3D)baseNode.Position, (Point3D)Position));
            }
            else
            {
                for (int i = 0; i < ValueNodes.Length; i++)
                {
                    output.Add(new Line((Point3D)baseNode.Position, (Point3D)ValueNodes[i].Position));
                }
            }
            foreach (Entity entity in output)
            {
                entity.ColorMethod = colorMethodType.byLayer;
                entity.Color = color;
            }
            return output;
        } 
        #endregion

        /// <summary>
        /// Active nodes answer from their own flag; inactive nodes check only the four shorthand
        /// slots.
        /// </summary>
        internal bool IsConnectedToInternalBoundary()
        {
            if (IsActive)
            {
                return IsInternalBoundary;
            }
            else
            {
                if (V0 != null && V0.IsInternalBoundary)
                {
                    return true;
                }
                if (V1 != null && V1.IsInternalBoundary)
                {
                    return true;
                }
                if (V2 != null && V2.IsInternalBoundary)
                {
                    return true;
                }
                if (V3 != null && V3.IsInternalBoundary)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null slots are skipped, so a node with no shorthands, such as an active one, returns
        /// true.
        /// </summary>
        internal bool AllConnectionsAreInternalBoundaries()
        {
            if (V0 != null && !V0.IsInternalBoundary)
            {
                return false;
            }
            if (V1 != null && !V1.IsInternalBoundary)
            {
                return false;
            }
            if (V2 != null && !V2.IsInternalBoundary)
            {
                return false;
            }
            if (V3 != null && !V3.IsInternalBoundary)
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Models one boundary of a CFD simulation. A BoundaryNodeReference is evaluated against the
 * simulation's octree to get the boundary's nodes, and each node is linked to a neighbouring
 * interior node. Values for each scalar are then written onto the boundary nodes, or the adjacent
 * solver stencils are adjusted for the linear solve. The constructor optionally builds the nodes,
 * which fills BoundaryNodes, then sets the adjacent nodes, then builds the index partitioner that
 * every parallel loop here shares. Per-scalar behaviour comes from four collections, filled after
 * ResetBoundaryFunctions and read in a fixed priority order by SetBoundaryValues and
 * SetBoundaryCondition. Static helpers copy boundaries to another simulation and draw debug
 * entities in the app viewport.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.CFD;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;

namespace Insight.CFD
{
    /// <summary>
    /// Only the name, type, normal direction, node reference and valueOrder are serialized. The
    /// simulation, the node list, the value and function collections and the partitioner are all
    /// NonSerialized, so after deserialization they must be restored through Simulation,
    /// SetBoundaryNodes and ResetBoundaryFunctions before any value or matrix method runs.
    /// </summary>
    [Serializable]
    public class BoundaryCondition : INotifyPropertyChanged
    {
        #region Static Members

        /// <summary>
        /// Display names read by TypeString through the indexer, so any BoundaryType value not
        /// listed here makes TypeString throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<BoundaryType, string> BoundaryTypeDict = new Dictionary<BoundaryType, string>(6)
        {
            { BoundaryType.Inlet, "Inlet" },
            {  BoundaryType.Wall, "Wall" },
            {  BoundaryType.Symmetry, "Symmetry" },
            {  BoundaryType.Pressure, "Pressure" },
            {  BoundaryType.Unset, "Null" }
        };

        /// <summary>
        /// Short axis labels for each normal direction; Unset shows as a question mark.
        /// </summary>
        internal static Dictionary<BoundaryNormalDirection, string> NormalDirectionString = new Dictionary<BoundaryNormalDirection, string>(7)
        {
            { BoundaryNormalDirection.PlusI, "+x" },
            {  BoundaryNormalDirection.PlusJ, "+y" },
            {  BoundaryNormalDirection.PlusK, "+z" },
            {  BoundaryNormalDirection.MinusI, "-x" },
            {  BoundaryNormalDirection.MinusJ, "-y" },
            {  BoundaryNormalDirection.MinusK, "-z" },
            {  BoundaryNormalDirection.Unset, "?" }
        };

        /// <summary>
        /// Unit vector for each axis direction. Unset maps to null, so callers must rule out Unset
        /// before using the vector, as ShowNormalDirections does.
        /// </summary>
        internal static Dictionary<BoundaryNormalDirection, Vector3F> BoundaryNormals = new Dictionary<BoundaryNormalDirection, Vector3F>(7)
        {
            { BoundaryNormalDirection.PlusI, new Vector3F(1f, 0f, 0f) },
            {  BoundaryNormalDirection.PlusJ, new Vector3F(0f, 1f, 0f) },
            {  BoundaryNormalDirection.PlusK, new Vector3F(0f, 0f, 1f) },
            {  BoundaryNormalDirection.MinusI, new Vector3F(-1f, 0f, 0f) },
            {  BoundaryNormalDirection.MinusJ, new Vector3F(0f, -1f, 0f) },
            {  BoundaryNormalDirection.MinusK, new Vector3F(0f, 0f, -1f) },
            {  BoundaryNormalDirection.Unset, null }
        };

        /// <summary>
        /// The coefficient a used in extrapolation. At 0 the boundary copies the adjacent value. At
        /// 1 it extrapolates linearly from the two nearest interior nodes. At 0.5 it goes halfway
        /// between these. With a = 1 and equal spacing the boundary value becomes 2·φ1 − φ2.
        /// </summary>
        internal static Dictionary<BoundaryValueTreatment, float> GradientCoefficients = new Dictionary<BoundaryValueTreatment, float>(3)
        {
            { BoundaryValueTreatment.ZeroGradient, 0f },
            {  BoundaryValueTreatment.LinearGradient, 1f },
            {  BoundaryValueTreatment.LinearGradientRelaxed, 0.5f }
        };

        #endregion

        #region Instance Members

        /// <summary>
        /// The event is excluded from serialization, so subscribers are not carried along with the
        /// object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        [NonSerialized]
        private CFDSimulation simulation;

        [NonSerialized]
        private List<BoundaryNode> boundaryNodes;

        /// <summary>
        /// Keeps the node reference pointing at the same simulation, so later boundary evaluations
        /// use this host.
        /// </summary>
        internal CFDSimulation Simulation
        {
            get { return simulation; }
            set
            {
                simulation = value;
                if (BoundaryNodeReference != null)
                    BoundaryNodeReference.Simulation = simulation;
            }
        }

        public List<BoundaryNode> BoundaryNodes
        {
            get { return boundaryNodes; }
            set { boundaryNodes = value; }
        }

        /// <summary>
        /// True when at least one boundary node lies on the external side. It is false both when no
        /// node qualifies and when the nodes have not been built yet.
        /// </summary>
        internal bool HasExternalBoundaryNodes
        {
            get
            {
                if (BoundaryNodes != null)
                    return BoundaryNodes.Any(bn => bn.Node.IsExternal);

                return false;
            }
        }

        /// <summary>
        /// Axis-aligned direction used by SetAdjacentNodes to pick the neighbour stencil slot, and
        /// by ShowNormalDirections; Unset falls back to the neighbour search.
        /// </summary>
        public BoundaryNormalDirection NormalDirection { get; set; }

        private BoundaryType type = BoundaryType.Unset;

        public BoundaryType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Read only through the virtual ValueOrder, which decides the extrapolation coefficient in
        /// ApplyZeroGradientValue and whether GetCorrectedCoefficient extrapolates at all.
        /// </summary>
        private BoundaryValueTreatment valueOrder;

        internal virtual BoundaryValueTreatment ValueOrder
        {
            get { return valueOrder; }
        }

        private string name = "";

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string TypeString
        {
            get { return BoundaryTypeDict[Type]; }
        }

        /// <summary>
        /// Text describing the boundary's treatment; the base version states that every variable
        /// gets zero gradient.
        /// </summary>
        public virtual string Notes
        {
            get { return "Unset boundary, zero gradient for all variables."; }
        }

        /// <summary>
        /// Per-scalar functions giving a node's value. They are applied only when SetBoundaryValues
        /// is called with fullUpdate set.
        /// </summary>
        [NonSerialized]
        private Dictionary<Scalar, Func<BoundaryNode, float>> boundaryValueFunctions;

        internal Dictionary<Scalar, Func<BoundaryNode, float>> BoundaryValueFunctions
        {
            get { return boundaryValueFunctions; }
            set { boundaryValueFunctions = value; }
        }

        /// <summary>
        /// Scalars that get zero-gradient treatment. This covers both value extrapolation in
        /// SetBoundaryValues and stencil coefficient changes in SetBoundaryCondition.
        /// </summary>
        [NonSerialized]
        private List<Scalar> solverZeroGradientScalars;

        internal List<Scalar> SolverZeroGradientScalars
        {
            get { return solverZeroGradientScalars; }
            set { solverZeroGradientScalars = value; }
        }

        /// <summary>
        /// Per-scalar actions that receive the whole boundary and set its values themselves, in
        /// place of any per-node function.
        /// </summary>
        [NonSerialized]
        private Dictionary<Scalar, Action<BoundaryCondition>> customValueFunctions;

        internal Dictionary<Scalar, Action<BoundaryCondition>> CustomValueFunctions
        {
            get { return customValueFunctions; }
            set { customValueFunctions = value; }
        }

        /// <summary>
        /// Per-scalar functions for mixed treatment. Nodes where flow is inwards take the function
        /// value; the rest take an extrapolated value, or have their adjacent stencil modified.
        /// </summary>
        [NonSerialized]
        private Dictionary<Scalar, Func<BoundaryNode, float>> mixedBoundaryFunctions;

        internal Dictionary<Scalar, Func<BoundaryNode, float>> MixedBoundaryFunctions
        {
            get { return mixedBoundaryFunctions; }
            set { mixedBoundaryFunctions = value; }
        }

        /// <summary>
        /// Serialized description of which nodes belong to this boundary. SetBoundaryNodes
        /// evaluates it against an octree.
        /// </summary>
        internal BoundaryNodeReference BoundaryNodeReference { get; set; }

        /// <summary>
        /// Yields (start, end) index ranges over BoundaryNodes for the Parallel.ForEach loops. It
        /// must be rebuilt whenever the node list is replaced, which SetBoundaryNodes does.
        /// </summary>
        [NonSerialized]
        private OrderablePartitioner<Tuple<int, int>> boundaryNodePartitioner;

        internal OrderablePartitioner<Tuple<int, int>> BoundaryNodePartitioner
        {
            get { return boundaryNodePartitioner; }
            set { boundaryNodePartitioner = value; }
        }

        #endregion

        /// <summary>
        /// Copies only the node reference, name and normal direction. Type, the function
        /// collections and the nodes are not copied; nodes are rebuilt against the new host when
        /// setNodes is true.
        /// </summary>
        internal BoundaryCondition(CFDSimulation host, BoundaryCondition another, bool setNodes = true) :
            this(host, another.BoundaryNodeReference, another.Name, another.NormalDirection, setNodes)
        { }

        /// <summary>
        /// The reference is assigned before Simulation so that the Simulation setter can forward
        /// the host to it. Only BoundaryValueFunctions and SolverZeroGradientScalars are created
        /// here. MixedBoundaryFunctions and CustomValueFunctions stay null until
        /// ResetBoundaryFunctions runs. Because of the short-circuit, host is dereferenced only
        /// when setNodes is true.
        /// </summary>
        internal BoundaryCondition(CFDSimulation host, BoundaryNodeReference boundaryNodeReference, string boundaryName, BoundaryNormalDirection normalDirection, bool setNodes = true)
        {
            BoundaryNodeReference = boundaryNodeReference;
            Simulation = host;
            BoundaryValueFunctions = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            SolverZeroGradientScalars = new List<Scalar>();
            Name = boundaryName;
            NormalDirection = normalDirection;

            if (setNodes && (Simulation.Octree != null))
                SetBoundaryNodes();
        }

        /// <summary>
        /// Hook for filling the function collections. The base version adds nothing.
        /// </summary>
        internal virtual void SetBoundaryFunctions()
        {}

        /// <summary>
        /// Replaces all four collections with empty ones. SetBoundaryValues, SetBoundaryCondition
        /// and AddCustomFunction read all of them, so this must run before those are used.
        /// </summary>
        internal void ResetBoundaryFunctions()
        {
            BoundaryValueFunctions = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            MixedBoundaryFunctions = new Dictionary<Scalar, Func<BoundaryNode, float>>();
            CustomValueFunctions = new Dictionary<Scalar, Action<BoundaryCondition>>();
            SolverZeroGradientScalars = new List<Scalar>();
        }

        /// <summary>
        /// Removes the scalar from every other collection first, so that both SetBoundaryValues and
        /// SetBoundaryCondition reach only the custom action for it. Adding the same scalar twice
        /// replaces the earlier action instead of throwing on the duplicate key.
        /// </summary>
        internal void AddCustomFunction(Scalar s, Action<BoundaryCondition> func)
        {
            if (BoundaryValueFunctions.ContainsKey(s))
                BoundaryValueFunctions.Remove(s);

            if (SolverZeroGradientScalars.Contains(s))
                SolverZeroGradientScalars.Remove(s);

            if (MixedBoundaryFunctions.ContainsKey(s))
                MixedBoundaryFunctions.Remove(s);

            if (CustomValueFunctions.ContainsKey(s))
                CustomValueFunctions.Remove(s);

            CustomValueFunctions.Add(s, func);
        }

        /// <summary>
        /// Rebuilds the node list from the given octree, or from the simulation's octree if none is
        /// passed. The order of steps matters: adjacent-node search needs the new list, and the
        /// partitioner is sized from its new count.
        /// </summary>
        internal virtual void SetBoundaryNodes(CFDOctree octree = null)
        {
            if (octree == null)
                octree = Simulation.Octree;

            List<CFDNode> nodes = BoundaryNodeReference.EvaluateBoundary(octree);
            BoundaryNodes = new List<BoundaryNode>(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
                BoundaryNodes.Add(new BoundaryNode(nodes[i]));

            SetAdjacentNodes();
            SetBoundaryNodePartitioner();
        }

        /// <summary>
        /// With no simulation octree the second argument is one per 10,000 nodes, with a minimum of
        /// 1, so 25,000 nodes give 2; with an octree it is the processor count. With zero nodes
        /// nothing is built and the existing partitioner stays in place.
        /// </summary>
        internal void SetBoundaryNodePartitioner()
        {
            if (BoundaryNodes.Count > 0)
            {
                BoundaryNodePartitioner = Utilities
                    .CreatePartitioner(BoundaryNodes.Count, Simulation.Octree == null ? Math.Max((BoundaryNodes.Count / 10000), 1) : Environment.ProcessorCount, 1000);
            }
        }

        /// <summary>
        /// Chooses one treatment per call in priority order: value function when fullUpdate is set,
        /// then custom action, then zero gradient, then mixed. A scalar found in none of these
        /// leaves the nodes untouched. A scalar held only in BoundaryValueFunctions is also left
        /// untouched when fullUpdate is false.
        /// </summary>
        internal virtual void SetBoundaryValues(Scalar s, bool fullUpdate = false)
        {
            if (BoundaryNodes.Count > 0)
            {
                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[s];
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];

                // The partitioner is built on demand so this works even if SetBoundaryNodes has
                // not run since deserialization.
                if (BoundaryNodePartitioner == null)
                    SetBoundaryNodePartitioner();

                if (fullUpdate && BoundaryValueFunctions.ContainsKey(s))
                {
                    Func<BoundaryNode, float> boundaryValueFunction = BoundaryValueFunctions[s];

                    Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                    {
                        BoundaryNode boundaryNode;
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            boundaryNode = BoundaryNodes[i];

                            // Only external nodes receive the function value; other boundary nodes
                            // keep what they had.
                            if (boundaryNode.Node.IsExternal)
                                setValue(boundaryNode.Node, boundaryValueFunction(boundaryNode));
                        }
                    });
                }
                else if (CustomValueFunctions.ContainsKey(s))
                    CustomValueFunctions[s](this);
                else if (SolverZeroGradientScalars.Contains(s))
                    ApplyZeroGradientValue(s);
                else if (MixedBoundaryFunctions.Keys.Contains(s))
                {
                    // Unlike the value-function branch, this loop writes every boundary node,
                    // whether or not it is external.
                    Func<BoundaryNode, float> boundaryValueFunction = MixedBoundaryFunctions[s];

                    Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                    {
                        BoundaryNode boundaryNode;
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            boundaryNode = BoundaryNodes[i];

                            // Outward or stagnant nodes extrapolate from the interior using
                            // ValueOrder instead of taking the function value.
                            if (boundaryNode.FlowIsInwards)
                                setValue(boundaryNode.Node, boundaryValueFunction(boundaryNode));
                            else
                                setValue(boundaryNode.Node, GetZeroGradientValue(getValue, ValueOrder, boundaryNode));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Writes one constant to every external boundary node, ignoring all function collections.
        /// </summary>
        internal void SetValueOnBoundary(Scalar s, float value)
        {
            if (BoundaryNodes.Count > 0)
            {
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];

                if (BoundaryNodePartitioner == null)
                    SetBoundaryNodePartitioner();

                Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                {
                    BoundaryNode boundaryNode;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        boundaryNode = BoundaryNodes[i];

                        if (boundaryNode.Node.IsExternal)
                            setValue(boundaryNode.Node, value);
                    }
                });
            }
        }

        /// <summary>
        /// Matrix-side counterpart of SetBoundaryValues. Zero-gradient scalars have their adjacent
        /// stencils modified. Mixed scalars write the inflow value at inward nodes and modify
        /// stencils at the rest. This mixed branch uses BoundaryNodePartitioner without building
        /// it, so the partitioner must already exist.
        /// </summary>
        internal virtual void SetBoundaryCondition(TransportEquation e)
        {
            if (SolverZeroGradientScalars.Contains(e.ThisScalar))
                SetGradientMatrixCoefficients(e);
            else if (MixedBoundaryFunctions.Keys.Contains(e.ThisScalar) && (BoundaryNodes.Count > 0))
            {
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[e.ThisScalar];
                Func<BoundaryNode, float> boundaryValueFunction = MixedBoundaryFunctions[e.ThisScalar];
                bool isMomentum = (e != null) && (e is Momentum);

                Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                {
                    BoundaryNode boundaryNode;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        boundaryNode = BoundaryNodes[i];

                        if (boundaryNode.FlowIsInwards)
                            setValue(boundaryNode.Node, boundaryValueFunction(boundaryNode));
                        else
                            ModifyAdjacentNodeCoefficients(boundaryNode, isMomentum);
                    }
                });
            }
        }

        /// <summary>
        /// Clears the modified flags of every adjacent solver stencil serially before the parallel
        /// pass. Each stencil face can then be altered once per pass, even when several boundary
        /// nodes share one adjacent node.
        /// </summary>
        internal void SetGradientMatrixCoefficients(TransportEquation e = null)
        {
            if (BoundaryNodes.Count > 0)
            {
                foreach (BoundaryNode bNode in BoundaryNodes.Where(bn => bn.AdjacentNode != null && bn.AdjacentNode.isSolverNode))
                    bNode.AdjacentNode.Stencil.ResetBoundaryModified();

                bool isMomentum = (e != null) && (e is Momentum);
                Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                {
                    BoundaryNode boundaryNode;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        boundaryNode = BoundaryNodes[i];
                        ModifyAdjacentNodeCoefficients(boundaryNode, isMomentum);
                    }
                });
            }
        }

        /// <summary>
        /// Scans the adjacent solver node's six stencil faces for the first one not yet modified
        /// that links to this boundary node. A direct link has its coefficient zeroed. A link
        /// through a ghost node whose value nodes include this boundary node has its coefficient
        /// scaled by the ghost's weighting factor. In both cases the face is marked and the method
        /// returns, so at most one face changes per call.
        /// </summary>
        internal void ModifyAdjacentNodeCoefficients(BoundaryNode bNode, bool isMomentum = false)
        {
            CFDNode boundaryNode = bNode.Node, adjacentNode = bNode.AdjacentNode;

            if ((adjacentNode != null) && adjacentNode.isSolverNode)
            {
                // Allocated on first use with one flag per stencil face.
                if (adjacentNode.Stencil.BoundaryModified == null)
                    adjacentNode.Stencil.BoundaryModified = new bool[6];

                CFDNode neighbour;
                GhostNode ghostNeighbour;
                CFDStencil s;

                for (int i = 0; i < 6; i++)
                {
                    s = adjacentNode.Stencil;

                    if (!s.BoundaryModified[i])
                    {
                        neighbour = s.GetNode(i);
                        ghostNeighbour = neighbour as GhostNode;

                        // For a Pressure boundary in a momentum equation, a stencil with exactly
                        // one coefficient below −0.01 is left unchanged. The test runs at the
                        // first unmodified face reached.
                        if ((this is Pressure) && isMomentum && (adjacentNode.Stencil.NumCoefficientsLessThan(-0.01f) == 1))
                            return;
                        else if (neighbour == boundaryNode)
                        {
                            s.SetCoefficient(i, 0f);
                            s.BoundaryModified[i] = true;
                            return;
                        }
                        else if ((ghostNeighbour != null) && (ghostNeighbour.ValueNodes != null) && ghostNeighbour.ValueNodes.Any(vn => vn == boundaryNode))
                        {
                            bNode.AdjacentNode.Stencil.SetCoefficient(i, ghostNeighbour.SolverNodeConnectionWeightingFactor() * bNode.AdjacentNode.Stencil.GetCoefficient(i));
                            s.BoundaryModified[i] = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the boundary node positions as one point cloud in the given colour, with line
        /// weight 5.
        /// </summary>
        internal PointCloud GetPointCloud(Color color)
        {
            return new PointCloud(BoundaryNodes.Select(n => (Point3D)n.Node.Position).ToList())
            {
                Color = color,
                ColorMethod = colorMethodType.byEntity,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 5f
            };
        }

        /// <summary>
        /// Same as GetPointCloud but for adjacent nodes, skipping boundary nodes that have none.
        /// </summary>
        internal PointCloud GetAdjacentNodesPointCloud(Color color)
        {
            return new PointCloud(BoundaryNodes.Where(bn => bn.AdjacentNode != null).Select(n => (Point3D)n.AdjacentNode.Position).ToList())
            {
                Color = color,
                ColorMethod = colorMethodType.byEntity,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = 5f
            };
        }

        /// <summary>
        /// Every boundary node's Flag is set for the duration of the search and cleared at the end.
        /// Flag lives on the shared CFDNode, so leaving it set would affect the next boundary's
        /// search.
        /// </summary>
        internal void SetAdjacentNodes()
        {
            BoundaryNodes.ForEach(bn => bn.Node.Flag = true);

            CFDNode node, candNode, bestNode;
            int adjacentIndex, nodePriority, bestNodePriority, bestNodeIndex;
            foreach (BoundaryNode boundaryNode in BoundaryNodes)
            {
                node = boundaryNode.Node;

                // An active ghost node offers each of its non-boundary stencil neighbours to
                // SetAdjacentNode.
                if ((node is GhostNode) && (node as GhostNode).IsActive)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        candNode = node.Stencil.GetNode(i);

                        if ((candNode != null) && !candNode.IsBoundaryNode)
                            boundaryNode.SetAdjacentNode(i, candNode);
                    }
                }
                else if (NormalDirection != BoundaryNormalDirection.Unset)
                {
                    // The axis index becomes a stencil slot. Plus directions use the slot three
                    // higher: PlusJ gives 1 + 3 = 4, MinusJ gives slot 1. The node in that slot is
                    // passed even if it is null.
                    adjacentIndex = GetNormalDirectionIndex(NormalDirection);
                    var nearestIndex = (NormalDirection == BoundaryNormalDirection.PlusI || NormalDirection == BoundaryNormalDirection.PlusJ || NormalDirection == BoundaryNormalDirection.PlusK) ?
                        adjacentIndex + 3 : adjacentIndex;
                    boundaryNode.SetAdjacentNode(nearestIndex, node.Stencil.GetNode(nearestIndex));
                }
                else
                {
                    // Without a normal direction the best of up to six neighbours is chosen by
                    // priority. A non-ghost interior node scores 5 and ends the search. A ghost
                    // not connected to an internal boundary scores 4, a connected ghost scores 3,
                    // and boundary candidates score 2 or 1 depending on Flag and a nonzero
                    // distance.
                    bestNode = null;
                    bestNodePriority = 0;
                    bestNodeIndex = 0;

                    for (int i = 0; i < 6; i++)
                    {
                        candNode = node.Stencil.GetNode(i);

                        // Candidates must exist, differ from the node itself, and lie on the same
                        // external or internal side.
                        if ((candNode != null) && (candNode != node) && (candNode.IsExternal == node.IsExternal))
                        {
                            if (!candNode.IsBoundaryNode)
                            {
                                if (!(candNode is GhostNode))
                                {
                                    bestNodePriority = 5;
                                    bestNodeIndex = i;
                                    bestNode = candNode;
                                    break;
                                }

                                if ((bestNodePriority < 4) && !(candNode as GhostNode).IsConnectedToInternalBoundary())
                                {
                                    bestNodePriority = 4;
                                    bestNodeIndex = i;
                                    bestNode = candNode;
                                }
                                else if ((bestNodePriority < 3) && (candNode as GhostNode).IsConnectedToInternalBoundary())
                                {
                                    bestNodePriority = 3;
                                    bestNodeIndex = i;
                                    bestNode = candNode;
                                }
                            }
                            else if ((bestNodePriority < 2) && !node.Flag)
                            {
                                bestNodePriority = 2;
                                bestNodeIndex = i;
                                bestNode = candNode;
                            }
                            else if ((bestNodePriority < 1) && (node.Flag) && (node.SquaredDistanceTo(candNode) > 0f))
                            {
                                bestNodePriority = 1;
                                bestNodeIndex = i;
                                bestNode = candNode;
                            }
                        }
                    }

                    // A boundary node with no acceptable candidate gets no adjacent node. Value
                    // methods then fall back to the node's own value.
                    if (bestNode != null)
                        boundaryNode.SetAdjacentNode(bestNodeIndex, bestNode);
                }
            }

            BoundaryNodes.ForEach(bn => bn.Node.Flag = false);
        }

        /// <summary>
        /// Uses the boundary's own ValueOrder to choose the extrapolation coefficient.
        /// </summary>
        internal void ApplyZeroGradientValue(Scalar s)
        {
            ApplyZeroGradientValue(s, ValueOrder);
        }

        /// <summary>
        /// Writes extrapolated values to external nodes only. The coefficient lookup throws for an
        /// order missing from GradientCoefficients.
        /// </summary>
        internal void ApplyZeroGradientValue(Scalar s, BoundaryValueTreatment order)
        {
            if (BoundaryNodes.Count > 0)
            {
                float zeroGradientCoefficient = BoundaryCondition.GradientCoefficients[order];

                Func<CFDNode, float> getValue = CFDSimulation.GetScalarValue[s];
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];

                bool positiveDefinite = CFDSimulation.PositiveDefiniteScalars.Contains(s);

                Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                {
                    BoundaryNode boundaryNode;
                    float value;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        boundaryNode = BoundaryNodes[i];

                        if (boundaryNode.Node.IsExternal)
                        {
                            value = GetZeroGradientValue(getValue, zeroGradientCoefficient, boundaryNode);

                            // Positive-definite scalars are clamped, so an extrapolated −0.02 is
                            // stored as 0.
                            if (positiveDefinite && (value < 0f))
                                value = 0f;

                            setValue(boundaryNode.Node, value);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Uses the zero-gradient coefficient, so the result is always the adjacent node's value,
        /// or the node's own value when it has no adjacent node.
        /// </summary>
        internal float GetZeroGradientValue(Func<CFDNode, float> getValue, BoundaryNode boundaryNode)
        {
            return GetZeroGradientValue(getValue, BoundaryCondition.GradientCoefficients[BoundaryValueTreatment.ZeroGradient], boundaryNode);
        }

        internal float GetZeroGradientValue(Func<CFDNode, float> getValue, BoundaryValueTreatment order, BoundaryNode boundaryNode)
        {
            return GetZeroGradientValue(getValue, BoundaryCondition.GradientCoefficients[order], boundaryNode);
        }

        /// <summary>
        /// If there is no adjacent node, the node's current value is returned unchanged. If a is 0,
        /// or the second adjacent node is missing or not a solver node, the adjacent value is
        /// copied. Otherwise the result is (1 + c)·φ1 − c·φ2. With φ1 = 10, φ2 = 12 and c = 0.5
        /// this gives 15 − 6 = 9.
        /// </summary>
        private float GetZeroGradientValue(Func<CFDNode, float> getValue, float a, BoundaryNode boundaryNode)
        {
            if (boundaryNode.AdjacentNode == null)
                return getValue(boundaryNode.Node);

            if ((a == 0f) || (boundaryNode.SecondAdjacentNode == null) || !boundaryNode.SecondAdjacentNode.isSolverNode)
                return getValue(boundaryNode.AdjacentNode);

            float coefficient = GetCorrectedCoefficient(a, boundaryNode);
            return ((1 + coefficient) * getValue(boundaryNode.AdjacentNode)) - (coefficient * getValue(boundaryNode.SecondAdjacentNode));
        }

        /// <summary>
        /// c = a · d / h, where d is the distance from the boundary node to its adjacent node and h
        /// is the adjacent-to-second spacing. For example a = 1, d = 0.5, h = 1 gives 0.5. When
        /// ValueOrder is ZeroGradient the result is 0 even if a nonzero a was passed. It is also 0
        /// when the second node is missing or equals the adjacent node, or when h is 0.
        /// </summary>
        private float GetCorrectedCoefficient(float a, BoundaryNode boundaryNode)
        {
            if ((ValueOrder == BoundaryValueTreatment.ZeroGradient)
                || (boundaryNode.SecondAdjacentNode == null)
                || (boundaryNode.SecondAdjacentNode == boundaryNode.AdjacentNode))
                return 0f;
            else
            {
                float spacing = boundaryNode.AdjacentNode.DistanceTo(boundaryNode.SecondAdjacentNode);
                return (spacing > 0) ? a * boundaryNode.DistanceToAdjacentNode / spacing : 0f;
            }
        }

        /// <summary>
        /// Projects velocity onto the unit inward vector, so a positive result means flow along
        /// that vector. Symmetry boundaries always give 0. Walls take velocity from the adjacent
        /// node; other types use the boundary node's own velocity. The result is also 0 when the
        /// adjacent node is missing or not external.
        /// </summary>
        private float CalcInflowVelocity(BoundaryNode boundaryNode)
        {
            if ((boundaryNode.AdjacentNode != null) && boundaryNode.AdjacentNode.IsExternal)
            {
                if (this is Symmetry)
                    return 0f;

                CFDNode boundaryVelocityNode = (this is Wall) ? boundaryNode.AdjacentNode : boundaryNode.Node;
                Vector3F u = new Vector3F(boundaryVelocityNode.U.Value, boundaryVelocityNode.V.Value, boundaryVelocityNode.W.Value);

                return Vector3F.Dot(u, boundaryNode.UnitInwardVector);
            }

            return 0f;
        }

        /// <summary>
        /// Stores the inflow velocity on each external boundary node; other nodes keep their
        /// previous value.
        /// </summary>
        internal void CalcInflowVelocities()
        {
            if (BoundaryNodes.Count > 0)
            {
                Parallel.ForEach(BoundaryNodePartitioner, (partRange) =>
                {
                    BoundaryNode boundaryNode;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        boundaryNode = BoundaryNodes[i];

                        if (boundaryNode.Node.IsExternal)
                            boundaryNode.InflowVelocity = CalcInflowVelocity(boundaryNode);
                    }
                });
            }
        }

        /// <summary>
        /// Function that returns the same value for every node.
        /// </summary>
        internal Func<BoundaryNode, float> UniformValue(float value)
        {
            return (bn) => value;
        }

        /// <summary>
        /// Gives the base component whatever mass fraction the other components leave. The sum is
        /// read from the node's current values and capped at 1, so the result is never negative.
        /// Others of 0.3 and 0.5 give 0.2; others of 0.7 and 0.6 give 0.
        /// </summary>
        internal Func<BoundaryNode, float> BaseMassFractionConstraint(Scalar baseComponent, List<Scalar> allComponents)
        {
            return (bn) =>
            {
                float massFractionSum = 0f;
                foreach (var component in allComponents)
                {
                    if (component != baseComponent)
                        massFractionSum += CFDSimulation.GetScalarValue[component](bn.Node);
                }

                if (massFractionSum > 1f)
                    massFractionSum = 1f;

                return 1f - massFractionSum;
            };
        }

        /// <summary>
        /// Each domain face maps to the opposite sign on the same axis. Geometry, All and any other
        /// value give Unset.
        /// </summary>
        internal static BoundaryNormalDirection GetDirectionFromOctreeBoundary(OctreeBoundary boundary)
        {
            switch (boundary)
            {
                case OctreeBoundary.PlusI:
                    return BoundaryNormalDirection.MinusI;
                case OctreeBoundary.PlusJ:
                    return BoundaryNormalDirection.MinusJ;
                case OctreeBoundary.PlusK:
                    return BoundaryNormalDirection.MinusK;
                case OctreeBoundary.MinusI:
                    return BoundaryNormalDirection.PlusI;
                case OctreeBoundary.MinusJ:
                    return BoundaryNormalDirection.PlusJ;
                case OctreeBoundary.MinusK:
                    return BoundaryNormalDirection.PlusK;
                case OctreeBoundary.Geometry:
                    return BoundaryNormalDirection.Unset;
                case OctreeBoundary.All:
                    return BoundaryNormalDirection.Unset;
                default:
                    return BoundaryNormalDirection.Unset;
            }
        }

        /// <summary>
        /// Returns 0, 1 or 2 for the x, y or z axis, ignoring sign, and −1 for Unset.
        /// </summary>
        internal static int GetNormalDirectionIndex(BoundaryNormalDirection direction)
        {
            if ((direction == BoundaryNormalDirection.PlusI) || (direction == BoundaryNormalDirection.MinusI))
                return 0;
            else if ((direction == BoundaryNormalDirection.PlusJ) || (direction == BoundaryNormalDirection.MinusJ))
                return 1;
            else if ((direction == BoundaryNormalDirection.PlusK) || (direction == BoundaryNormalDirection.MinusK))
                return 2;
            else
                return -1;
        }

        /// <summary>
        /// Each boundary is rebuilt through its own type's copy constructor with the new simulation
        /// and appended to that simulation's list. A boundary of any type not tested here,
        /// including the base class, throws. Boundaries added before the throw stay in the list.
        /// </summary>
        internal static void CopyForSimulation(List<BoundaryCondition> boundaries, CFDSimulation simulation, bool setNodes = true)
        {
            foreach (var bc in boundaries)
            {
                if (bc is Pressure)
                    simulation.BoundaryConditions.Add(new Pressure(simulation, bc as Pressure, setNodes));
                else if (bc is Symmetry)
                    simulation.BoundaryConditions.Add(new Symmetry(simulation, bc as Symmetry, setNodes));
                else if (bc is Inlet)
                    simulation.BoundaryConditions.Add(new Inlet(simulation, bc as Inlet, setNodes));
                else if (bc is Wall)
                    simulation.BoundaryConditions.Add(new Wall(simulation, bc as Wall, setNodes));
                else
                    throw new Exception("Boundary condition not recognized from wind simulation.");
            }
        }

        /// <summary>
        /// Same per-type copying as CopyForSimulation, but the copies go into a new list and the
        /// host's own list is not touched.
        /// </summary>
        internal static List<BoundaryCondition> CopyForData(List<BoundaryCondition> boundaries, CFDSimulation newHost, bool setNodes = true)
        {
            var bcs = new List<BoundaryCondition>(boundaries.Count);
            foreach (var bc in boundaries)
            {
                if (bc is Pressure)
                    bcs.Add(new Pressure(newHost, bc as Pressure, setNodes));
                else if (bc is Symmetry)
                    bcs.Add(new Symmetry(newHost, bc as Symmetry, setNodes));
                else if (bc is Inlet)
                    bcs.Add(new Inlet(newHost, bc as Inlet, setNodes));
                else if (bc is Wall)
                    bcs.Add(new Wall(newHost, bc as Wall, setNodes));
                else
                    throw new Exception("Boundary condition not recognized from wind simulation.");
            }

            return bcs;
        }

        /// <summary>
        /// Shows the boundary by name in lists and bindings.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Debug view: boundary nodes are drawn red, and external adjacent nodes blue with pink
        /// lines joining the pairs. Boundary nodes without an external adjacent node appear only as
        /// red points.
        /// </summary>
        internal void ShowAdjacentNodeConnections()
        {
            var positionCloud = new PointCloud(BoundaryNodes.Select(b => (Point3D)b.Node.Position).ToList(), 5f);
            var adjacentCloud = new PointCloud(BoundaryNodes.Where(bn => bn.AdjacentNode != null && bn.AdjacentNode.IsExternal).Select(b => (Point3D)b.AdjacentNode.Position).ToList(), 5f);
            List<devDept.Eyeshot.Entities.Entity> lines = new List<devDept.Eyeshot.Entities.Entity>(BoundaryNodes.Count);

            foreach (var bNode in BoundaryNodes.Where(bn => bn.AdjacentNode != null && bn.AdjacentNode.IsExternal))
                lines.Add(new Line((Point3D)bNode.Node.Position, (Point3D)bNode.AdjacentNode.Position));

            positionCloud.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            adjacentCloud.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
            positionCloud.Color = Color.Red;
            adjacentCloud.Color = Color.Blue;

            foreach (var lin in lines)
            {
                lin.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                lin.Color = Color.Pink;
                lin.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                lin.LineWeight = 3f;
            }

            AppViewModel.Viewport.AddRemoveEntities(positionCloud, true);
            AppViewModel.Viewport.AddRemoveEntities(adjacentCloud, true);
            AppViewModel.Viewport.AddRemoveEntities(lines, true);
        }

        /// <summary>
        /// One smallest-voxel edge length is VoxelMaxSize · 0.5^(MaxLevel − 1); with 8 and level 4
        /// that is 1. Simulation.Octree must be set.
        /// </summary>
        internal void ShowNormalDirections()
        {
            float voxelEdgeLength = (float)(Simulation.Octree.Settings.VoxelMaxSize * Math.Pow(0.5, Simulation.Octree.Settings.MaxLevel - 1));

            List<devDept.Eyeshot.Entities.Entity> lines = new List<devDept.Eyeshot.Entities.Entity>(BoundaryNodes.Count), arrows = new List<devDept.Eyeshot.Entities.Entity>();

            // With a set normal, each line runs one edge length from the node along the normal.
            // Otherwise each line runs to the node's adjacent node, and nodes without one are
            // skipped.
            if (NormalDirection != BoundaryNormalDirection.Unset)
            {
                Vector3F forceDirection = BoundaryNormals[NormalDirection] * voxelEdgeLength;
                foreach (var bNode in BoundaryNodes)
                    lines.Add(new Line((Point3D)bNode.Node.Position, (Point3D)(bNode.Node.Position + forceDirection)));
            }
            else
            {
                foreach (var bNode in BoundaryNodes.Where(bn => bn.AdjacentNode != null))
                    lines.Add(new Line((Point3D)bNode.Node.Position, (Point3D)bNode.AdjacentNode.Position));
            }

            foreach (var lin in lines)
            {
                lin.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                lin.Color = Color.Navy;
                lin.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                lin.LineWeight = 3f;
            }

            foreach (var arrow in arrows)
            {
                arrow.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                arrow.Color = Color.Gray;
                arrow.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity;
                arrow.LineWeight = 2f;
            }

            AppViewModel.Viewport.AddRemoveEntities(lines, true);
            AppViewModel.Viewport.AddRemoveEntities(arrows, true);
        }

        #endregion
    }
}

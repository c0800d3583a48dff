/*
 * Adapts the octree mesh and rebuilds everything that depends on it, and also runs the pressure
 * and velocity correction steps of the solver. AdaptMesh calls PreAdaptMesh to drop node
 * references, applies the merge, divide and expand passes, then calls PostAdaptMesh. PostAdaptMesh
 * goes through HandleOctreeUpdate, which rebuilds boundary nodes, resets and interpolates new
 * solver nodes, reapplies boundary values, density, face velocities and porosity coefficients, and
 * then reinitialises the solvers. The methods share the simulation's Octree, BoundaryConditions
 * and Settings.ReferencePressureNode. FixOverlappingBoundaries also uses node Flag values as
 * scratch space and clears them before and after use.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Insight.Maths;
using Insight.Geometry;
using Insight.Common;
using Insight.Octrees;


namespace Insight.CFD
{
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {
        #region Methods
        /// <summary>
        /// The first entry of MultiComponentScalarAssignments acts as the base species, and its
        /// mass fraction is rebuilt so that all fractions sum to one. Without a combustion model
        /// the base gets 1 - Yi, where Yi is the sum of the other species. With a combustion model,
        /// N2 is capped at the air fraction and the excess goes to O2.
        /// </summary>
        internal void SetBaseMassFractionValues(CFDOctree dataOctree = null)
        {
            // With no assignments there is nothing to balance, so the method exits before the base
            // scalar lookup, which needs at least one entry.
            if(MultiComponentScalarAssignments == null || MultiComponentScalarAssignments.Count == 0)
            {
                return;
            }

            var baseScalar = MultiComponentScalarAssignments.First().Value;
            // Yi for a node is the sum of every assigned scalar except the base one, read through
            // the GetScalarValue delegates.
            var GetYi = new Func<CFDNode, float>(n => MultiComponentScalarAssignments.Where(kvp => kvp.Value != baseScalar).Sum(kvp => GetScalarValue[kvp.Value](n)));

            // When no octree is passed, the simulation's own octree is used.
            if(dataOctree == null)
            {
                dataOctree = Octree;
            }

            if(CombustionModel != null)
            {
                // First throws if N2 or O2 is not in the assignments, so the combustion branch
                // requires both species to be present.
                var speciesN2 = MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid.N2)).Value;
                var speciesO2 = MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid.O2)).Value;
                
                Action<CFDNode, float> setN2 = SetScalarValue[speciesN2];
                Action<CFDNode, float> setO2 = SetScalarValue[speciesO2];
                Func<CFDNode, float> getO2 = GetScalarValue[speciesO2];

                // Each node is updated only from its own values, so the loop runs in parallel.
                dataOctree.ForAllExternal(n =>
                {
                    // Clamping Yi to [0,1] keeps the remainder 1 - Yi inside [0,1] even when the
                    // stored fractions are slightly off.
                    var Yi = Utilities.Limit(GetYi(n), 0, 1);
                    // Example: with Yi = 0.1 and an N2 air fraction a below 0.9, N2 is set to a
                    // and O2 gains 0.9 - a. If the remainder is a or less, all of it goes to N2.
                    if (1 - Yi > Fluid.N2AirMassFraction)
                    {
                        setN2(n, Fluid.N2AirMassFraction);
                        setO2(n, getO2(n) + ((1 - Yi) - Fluid.N2AirMassFraction));
                    }
                    else
                    {
                        setN2(n, 1 - Yi);
                    }
                }, true);
            }
            else
            {
                var setbaseMassFraction = SetScalarValue[baseScalar];
                dataOctree.ForAllExternal(n =>
                {
                    var Yi = Utilities.Limit(GetYi(n), 0, 1);
                    setbaseMassFraction(n, 1 - Yi);
                }, true);                
            }
        }

        /// <summary>
        /// Returns the first field whose ThisScalar matches, or the default value when none
        /// matches.
        /// </summary>
        internal ScalarField GetScalarField(Scalar s)
        {
            return AllScalarFields.FirstOrDefault(f => f.ThisScalar == s);
        }

        /// <summary>
        /// Runs before any mesh change. It releases the reference pressure node and the boundary
        /// node lists, which may point at nodes about to be removed. It then evaluates the adaption
        /// criteria and computes voxel edge connections serially.
        /// </summary>
        internal void PreAdaptMesh()
        {
            // Clear any reliance on nodes that will be removed


            Settings.ReferencePressureNode = null;

            Settings.AdaptionCriteria.ForEach(c => c.SetFor(this));
            BoundaryConditions.ForEach(bc => bc.BoundaryNodes = null);

            Octree.ForAllVoxels(v => v.DetermineEdgeConnections(), false);
        }

        internal void PostAdaptMesh()
        {
            // Come up from the leaves (voxels), and for each updated voxel, update the containing nodes
            HandleOctreeUpdate();
            UpdateStats();
            SetReferencePressureLocation();
        }

        /// <summary>
        /// Returns at once when adaption is off. Otherwise it runs merge, divide and expand in that
        /// fixed order, each only when its flag is set in Settings.AdaptionType. The time spent is
        /// added to MeshAdaptionTime.
        /// </summary>
        internal void AdaptMesh()
        {
            if(Settings.AdaptionType== AdaptionType.None)
            {
                return;
            }

            bool merged = false, divided = false, Expanded = false;

            Stopwatch watch = new Stopwatch();

            // Stays true for the whole adaption, including the post-adaption rebuild.
            InAdaptionProcess = true;

            watch.Start();

            // PreAdaptMesh runs before AdaptionStarted is fired, so listeners see the cleared
            // reference node and boundary nodes.
            PreAdaptMesh();
            FireEvent(AdaptionStarted);

            if(IsAdaptionType(AdaptionType.Merge))
            {
                merged = Octree.AdaptOctreeMerge(Settings.AdaptionCriteria, Settings.AdaptionType);
            }

            if (IsAdaptionType(AdaptionType.Divide))
            {
                divided = Octree.AdaptOctreeDivide(Settings.AdaptionCriteria, Settings.AdaptionType);

                // When the merge pass changed the tree but the divide pass did not, BatchDivide is
                // still called with an empty list.
                if(merged && !divided)
                {
                    Octree.BatchDivide(new List<CFDVoxel>());
                }
            }

            if (IsAdaptionType(AdaptionType.Expand))
            {
                
                // This delegate has a side effect: on every node it evaluates, it sets IsExternal
                // to the node's IsInitialized state before returning the volume fraction of the
                // expand fluid.
                Func<CFDNode, float> getPhi = n =>
                {
                    n.IsExternal = n.IsInitialized;
                    return Settings.Fluid.GetVolumeFraction(n, Octree.Settings.ExpandFluid);
                };
                // The expansion threshold is half the configured concentration, so an
                // ExpandConcentration of 0.2 gives a cutoff of 0.1.
                Expanded = Octree.AdaptOctreeExpand(getPhi, 0.5f * Octree.Settings.ExpandConcentration.Value);
            }
            
            // FinalizeOctreeCreation runs only when some pass reported a change. PostAdaptMesh
            // below runs in every case.
            if(merged || divided || Expanded)
            {
                Octree.FinalizeOctreeCreation();
            }

            PostAdaptMesh();
            InAdaptionProcess = false;
            // ExpansionComplete fires before AdaptionComplete and OctreeUpdated, and only when the
            // expand pass changed the tree.
            if (Expanded)
            {
                FireEvent(ExpansionComplete);
            }
            FireEvent(AdaptionComplete);
            FireEvent(OctreeUpdated);

            watch.Stop();
            MeshAdaptionTime += watch.Elapsed;
        }

        /// <summary>
        /// Flag test: with AdaptionType set to Merge | Divide, asking for Merge returns true and
        /// asking for Expand returns false. Asking for a zero-valued flag always returns true.
        /// </summary>
        internal bool IsAdaptionType(AdaptionType type)
        {
            return (Settings.AdaptionType & type) == type;
        }

        /// <summary>
        /// Picks the reference pressure node in priority order. First choice is an external
        /// boundary node of the first pressure boundary that has one, then the same for an inlet.
        /// Otherwise an existing reference is kept, and failing that the first external node of the
        /// octree is used, which throws if there is none. The node argument is not read.
        /// </summary>
        internal void SetReferencePressureLocation(CFDNode node = null)
        {
            if (BoundaryConditions.Any(b => b.Type == BoundaryType.Pressure && b.HasExternalBoundaryNodes))
            {
                Settings.ReferencePressureNode = BoundaryConditions.First(b => b.Type == BoundaryType.Pressure && b.HasExternalBoundaryNodes).BoundaryNodes.First(bn => bn.Node.IsExternal).Node;
            }
            else if (BoundaryConditions.Any(b => b.Type == BoundaryType.Inlet && b.HasExternalBoundaryNodes))
            {
                Settings.ReferencePressureNode = BoundaryConditions.First(b => b.Type == BoundaryType.Inlet && b.HasExternalBoundaryNodes).BoundaryNodes.First(bn => bn.Node.IsExternal).Node;
            }

            if (Settings.ReferencePressureNode == null)
            {
                Settings.ReferencePressureNode = Octree.AllNodes.First(n => n.IsExternal);
            }

        }

        internal void SetBoundaryValues(Scalar s, bool forceUpdate = false)
        {
            foreach (BoundaryCondition bc in BoundaryConditions)
            {
                bc.SetBoundaryValues(s, forceUpdate);
            }
        }

        /// <summary>
        /// Applies the single-scalar overload to each listed scalar in list order.
        /// </summary>
        internal void SetBoundaryValues(List<Scalar> scalars, bool forceUpdate = false)
        {
            scalars.ForEach(s => SetBoundaryValues(s, forceUpdate));
        }

        /// <summary>
        /// Sets the velocity boundaries first and derives inflow velocities from them. With no list
        /// it then sets every multi-component scalar, every transport scalar other than U, V and W,
        /// and the non-transport scalars not already done. With a list it sets only the listed
        /// scalars, skipping the momentum components.
        /// </summary>
        internal void SetBoundaryValues(List<Scalar> scalarsToSet = null)
        {
            // Set each boundary node value
            SetBoundaryValues(Scalar.U, true);
            SetBoundaryValues(Scalar.V, true);
            SetBoundaryValues(Scalar.W, true);

            CalcBoundaryInflowVelocities();

            var hydroMomentumScalars = new List<Scalar>() { Scalar.U, Scalar.V, Scalar.W };

            if (scalarsToSet == null)
            {
                var multiComponentScalars = MultiComponentScalarAssignments == null ? new List<Scalar>() : MultiComponentScalarAssignments.Values.ToList();
                // Reversing the list makes the base species, the first assignment, the last one
                // set in this pass.
                multiComponentScalars.Reverse();
                multiComponentScalars.ForEach(s => SetBoundaryValues(s, true));
                TransportEquations.Keys.Except(hydroMomentumScalars).ToList().ForEach(s => SetBoundaryValues(s, true));

                NonTransportScalars.Except(multiComponentScalars).ToList().ForEach(s => SetBoundaryValues(s, true));
            }
            else
            {
                if (MultiComponentScalarAssignments != null && MultiComponentScalarAssignments.Count > 0)
                {
                    scalarsToSet.Intersect(MultiComponentScalarAssignments.Values).ToList().ForEach(s => SetBoundaryValues(s, true));
                    // Adding the species to the exclusion list stops the Except below from setting
                    // them a second time.
                    hydroMomentumScalars.AddRange(MultiComponentScalarAssignments.Values);
                }

                scalarsToSet.Except(hydroMomentumScalars).ToList().ForEach(s => SetBoundaryValues(s, true));
            }

            // The base species boundary is set once more at the end whenever species were part of
            // the request, so its boundary value is applied after every other scalar.
            if (MultiComponentScalarAssignments != null && MultiComponentScalarAssignments.Count > 0)
            {
                if (scalarsToSet == null || scalarsToSet.Any(s => MultiComponentScalarAssignments.Values.Contains(s)))
                {
                    SetBoundaryValues(MultiComponentScalarAssignments.Values.First(), true);
                }
            }
        }

        internal void CalcBoundaryInflowVelocities()
        {
            foreach (var bc in BoundaryConditions)
            {
                bc.CalcInflowVelocities();
            }
        }

        /// <summary>
        /// Applies the pressure correction. On the first outer iteration the old P is stored. Then
        /// P gains urf * PP, for example 0.3 * 10 = 3. Last, every value is shifted so that the
        /// reference node reads zero.
        /// </summary>
        internal void CorrectPressure()
        {
            if (OuterIteration == 0)
                StoreOldValues(Scalar.P);

            var urf = Settings.UnderRelaxationFactorPressure;
            ForAllExternal(n => n.P.Value += urf * n.PP.Value, true);

            // The reference value is copied before the loop, so zeroing the reference node during
            // the parallel subtraction does not change the amount taken from the other nodes.
            var refp = Settings.ReferencePressureNode.P.Value;
            ForAllExternal(n => n.P.Value -= refp, true);

            // The gradient, the PP statistics and P are refreshed only after both passes, so they
            // see the final shifted field.
            UpdatePressureGradient(false);
            TransportEquations[Scalar.PP].RefreshStats(true, false);
            RefreshScalar(Scalar.P);
        }

        /// <summary>
        /// Sets one value on every external node, serially, through the scalar's setter delegate.
        /// </summary>
        internal void SetValue(Scalar s, float value)
        {
            var setValue = SetScalarValue[s];
            ForAllExternal(n => setValue(n, value));
        }

        /// <summary>
        /// Both ForAll helpers only forward to the octree and keep its parallel option.
        /// </summary>
        internal void ForAllExternal(Action<CFDNode> action, bool parallel = false)
        {
            Octree.ForAllExternal(action, parallel);
        }
        internal void ForAllSolver(Action<CFDNode> action, bool parallel = false)
        {
            Octree.ForAllSolver(action, parallel);
        }

        /// <summary>
        /// Corrects each solver node velocity by -d times the PP gradient along each axis. When
        /// more than one pressure correction loop is configured, each component is also reduced by
        /// its hat value. Boundary values, inflow velocities, statistics and velocity magnitude are
        /// then brought up to date.
        /// </summary>
        internal void CorrectVelocities()
        {
            var PISO = Settings.PressureCorrectionLoops > 1;

            // Each partition covers a separate index range of SolverNodes, so each node is written
            // by one thread only.
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                CFDNode n;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    n = Octree.SolverNodes[i];
                    n.U.Value += -n.d * n.PP.dX;
                    n.V.Value += -n.d * n.PP.dY;
                    n.W.Value += -n.d * n.PP.dZ;
                    // This simple method allows bypass of having to calculate face velocities, av grad p, etc. - PISO is only used for monitoring results reliability
                    if (PISO)
                    {
                        n.U.Value += -n.UHat;
                        n.V.Value += -n.VHat;
                        n.W.Value += -n.WHat;
                    }
                }
            });


            // Boundaries are set here without forcing, unlike the forced calls in the list-based
            // SetBoundaryValues.
            SetBoundaryValues(Scalar.U);
            SetBoundaryValues(Scalar.V);
            SetBoundaryValues(Scalar.W);

            CalcBoundaryInflowVelocities();
            TransportEquations[Scalar.U].RefreshStats(false, false);
            TransportEquations[Scalar.V].RefreshStats(false, false);
            TransportEquations[Scalar.W].RefreshStats(false, false);
            UpdateVelocityMagnitude();
        }

        /// <summary>
        /// Zeroes PP on every node, then lets only the pressure boundaries reapply their PP values.
        /// </summary>
        internal void ResetPressureCorrection()
        {
            // It is important that this reset happens regardless of whether the mesh has adapted, as its needed to zero out reference error during unsteady simulations
            Octree.SetValues(Scalar.PP, 0);
            foreach (var bc in BoundaryConditions.Where(bc => bc is Pressure))
            {
                bc.SetBoundaryValues(Scalar.PP, true);
            }        
        }

        /// <summary>
        /// Computes the minus-face and plus-face velocity on each axis for every solver node and
        /// stores them in Ufm and Ufp. Each starts as the average of the node and its neighbour.
        /// For interior neighbours it adds a correction of -avg(d) * (face pressure gradient -
        /// averaged node gradients).
        /// </summary>
        internal void CalcFaceVelocities()
        {
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                CFDNode n, p, m;
                // The delegates are fetched once per partition rather than once per node.
                var velocityComponents = new Func<CFDNode, float>[] { GetScalarValue[Scalar.U], GetScalarValue[Scalar.V], GetScalarValue[Scalar.W] }; ;
                var pressureGradComponents = new Func<CFDNode, float>[] { GetGradientX[Scalar.P], GetGradientY[Scalar.P], GetGradientZ[Scalar.P] };
                var pressureFunc = GetScalarValue[Scalar.P];
                var dFunc = GetScalarValue[Scalar.d];

                Func<CFDNode, float> getComponent;
                float dup, dum, dpdx, av, Vm, Vp, dU1, dU2, DU1, DU2;

                for (int nodeIndex = partRange.Item1; nodeIndex < partRange.Item2; nodeIndex++)
                {
                    n = Octree.SolverNodes[nodeIndex];
                    for (int axis = 0; axis < 3; axis++)
                    {
                        p = n.Stencil.GetPlusNode(axis);
                        m = n.Stencil.GetMinusNode(axis);
                        getComponent = velocityComponents[axis];

                        // See equations 17a - 17c of comparison paper
                        Vm = 0.5f * (getComponent(n) + getComponent(m));
                        Vp = 0.5f * (getComponent(n) + getComponent(p));

                        // When either neighbour is a boundary node, the plain averages are stored
                        // without a correction.
                        if (!m.IsBoundaryNode && !p.IsBoundaryNode)
                        {
                            // See equations 28a - 28c
                            dpdx = (pressureFunc(n) - pressureFunc(m)) * n.Stencil.GetMinusLengthReciprocal(axis);
                            av = 0.5f * (pressureGradComponents[axis](n) + pressureGradComponents[axis](m));
                            dU1 = -0.5f * (dFunc(n) + dFunc(m)) * (dpdx - av);

                            dpdx = (pressureFunc(p) - pressureFunc(n)) * n.Stencil.GetPlusLengthReciprocal(axis);
                            av = 0.5f * (pressureGradComponents[axis](p) + pressureGradComponents[axis](n));
                            dU2 = -0.5f * (dFunc(n) + dFunc(p)) * (dpdx - av);

                            DU1 = Math.Abs(getComponent(n) - getComponent(m));
                            DU2 = Math.Abs(getComponent(n) - getComponent(p));

                            // The correction is bounded by the velocity jump between the two
                            // nodes. For example, Vm = 1, dU1 = 0.5 and DU1 = 0.2 give a face
                            // velocity of 1.2.
                            dum = Utilities.Limit(Vm + dU1, Vm - DU1, Vm + DU1);
                            dup = Utilities.Limit(Vp + dU2, Vp - DU2, Vp + DU2);
                        }
                        else
                        {
                            dum = Vm;
                            dup = Vp;
                        }

                        n.Stencil.Ufm[axis] = dum;
                        n.Stencil.Ufp[axis] = dup;
                    }
                }
            });
        }

        /// <summary>
        /// Estimates the thermal expansivity as -(1/rho) * drho/dT, using a forward difference over
        /// 10 K at ambient pressure. For example, rho = 1.2 and 1.16 at +10 K give -(1/1.2) *
        /// (-0.004), about 0.0033 per K.
        /// </summary>
        internal float GetThermalExpansivity()
        {
            var rhoNow = Settings.Fluid.CalcDensity(AmbientPressure, AmbientTemperature);
            var deltaT = 10;
            return -1 / rhoNow * ((Settings.Fluid.CalcDensity(AmbientPressure, AmbientTemperature + deltaT) - rhoNow) / deltaT);            
        }

        /// <summary>
        /// Replaces the whole octree. No boundary or scalar state is rebuilt here, and only
        /// OctreeUpdated is fired.
        /// </summary>
        internal void CreateOctree(CFDOctreeSettings octreeSettings, List<Geometry.Geometry> geometries, List<PorousRegion> regions, List<float> zLevels = null)
        {
            Octree = new CFDOctree(octreeSettings, geometries, regions, zLevels);
            FireEvent(OctreeUpdated);
        }

        /// <summary>
        /// Moves walls and then symmetry boundaries to the end of the list and keeps their relative
        /// order, so symmetry boundaries end up last. Overlaps are then resolved, and a change
        /// notification is raised.
        /// </summary>
        internal void OrderBoundaries()
        {
            MakeBoundaryTypeLast(BoundaryType.Wall);
            MakeBoundaryTypeLast(BoundaryType.Symmetry);
            FixOverlappingBoundaries();
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(BoundaryConditions));
        }

        internal void FixOverlappingBoundaries()
        {
            FixOverlappingBoundaries(Octree, BoundaryConditions);
        }

        /// <summary>
        /// Uses node flags to mark every inlet boundary node, then removes those nodes from all
        /// wall boundaries, so an inlet wins wherever the two overlap. Each wall's partitioner is
        /// rebuilt because its node list has changed. Flags are cleared before and after.
        /// </summary>
        internal static void FixOverlappingBoundaries(CFDOctree dataOctree, List<BoundaryCondition> boundaryConditions)
        {
            dataOctree.SetAllNodeFlags(false);

            boundaryConditions.Where(b => b is Inlet).ToList().ForEach(b => b.BoundaryNodes.ForEach(bn => bn.Node.Flag = true));

            foreach (var bc in boundaryConditions.Where(b => b is Wall))
            {
                bc.BoundaryNodes.RemoveAll(bn => bn.Node.Flag);
                bc.SetBoundaryNodePartitioner();
            }

            dataOctree.SetAllNodeFlags(false);
        }

        /// <summary>
        /// Filters out and re-appends the given type. LINQ Where keeps the original order among the
        /// moved boundaries.
        /// </summary>
        private void MakeBoundaryTypeLast(BoundaryType type)
        {
            var boundaries = BoundaryConditions.Where(b => b.Type == type).ToList();
            BoundaryConditions.RemoveAll(b => b.Type == type);
            BoundaryConditions.AddRange(boundaries);
        }

        /// <summary>
        /// Any existing initial condition for the scalar is replaced by a constant-value condition.
        /// </summary>
        internal void SetConstantValueInitialCondition(Scalar scalar, float value)
        {
            if (InitialConditions == null)
            {
                InitialConditions = new Dictionary<Scalar, InitialCondition>();
            }

            if (InitialConditions.Keys.Contains(scalar))
            {
                InitialConditions.Remove(scalar);
            }
            InitialConditions.Add(scalar, new InitialCondition(this, InitialConditionType.ConstantValue, new float[] { value }));
        }

        /// <summary>
        /// Rebuilds state after the octree changes. It resets new nodes, interpolates their values
        /// from known nodes, and reapplies boundaries, density, wall functions, face velocities and
        /// porosity before reinitialising the solvers. The order matters because each step reads
        /// values set by the steps before it.
        /// </summary>
        internal void HandleOctreeUpdate()
        {
            // The control volumes have changed, so the old boundary nodes are not valid
            BoundaryConditions.ForEach(bc => bc.SetBoundaryNodes());
            FixOverlappingBoundaries();
            Octree.SetSolverNodes();

            if(TurbulenceModel != null)
            {
                TurbulenceModel.SizeArrays(this);
            }

            #region Reset "Wiped" nodes

            // A node that is a solver node now, but was neither a solver node nor an octree
            // boundary before, has every scalar reset and is marked uninitialized.
            foreach (Scalar s in AllScalars)
            {
                Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
                {
                    CFDNode n;
                    var resetScalar = ResetScalar[s];
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        n = Octree.SolverNodes[i];
                        if (!n.wasSolverNode && !n.wasOctreeBoundary)
                        {
                            resetScalar(n);
                            n.IsInitialized = false;
                        }
                    }
                });
            }
            
            #endregion

            // Both lists are materialised with ToList before every external node is marked
            // initialized, so they keep the uninitialized state read here.
            var nodesToInterpolate = Octree.AllNodes.Where(n => !n.IsInitialized).ToList();
            List<CFDNode> ExpandNodes;
            var preExistingNodes = Octree.OrderedNodes.Where(n => n.isSolverNode && (!n.IsInitialized || !n.wasSolverNode)).ToList();
            ForAllExternal(n => n.IsInitialized = true, parallel:true);

            CalcWallDistance(true);            
            // Applying this after the wall distance and before interpolation avoids temperatures
            // of 0 K without forcing one fixed minimum.
            OverwriteZeroTemperatures(); // This will help avoid temperatures of 0 K (even transiently), while also not forcing one particular temp as the min - that could be a major bias / problem for transient

            // Expanded nodes are taken out of both lists, so their values from
            // SetExpandedNodeValues are not overwritten by interpolation.
            ExpandNodes = SetExpandedNodeValues();
            if (ExpandNodes.Count > 0)
            {
                preExistingNodes = preExistingNodes.Except(ExpandNodes).ToList(); // Don't interpolate expanded nodes, set to upstream values
                nodesToInterpolate = nodesToInterpolate.Except(ExpandNodes).ToList(); // Don't interpolate expanded nodes, set to upstream values
            }
                        
            Octree.InterpolateFromKnownValues(preExistingNodes, nodesToInterpolate, AllScalars);

            // Boundaries are applied once before the density calculation and again after the wall
            // functions. The base mass fraction and temperature boundary are set in between.
            SetBoundaryValues();

            if (IsMultiComponent)
            {
                SetBaseMassFractionValues();
            }
            
            SetBoundaryValues(Scalar.T, true);
            
            CalcDensity();
            SetWallFunctions();
            SetBoundaryValues();
            
            CalcFaceVelocities();
            CalcPorosityCoefficients();

            InitializeSolvers();                      
        }

        /// <summary>
        /// Resets the loss coefficients K on every solver node, then adds a contribution from each
        /// porous region. A node is skipped when its distance to the region's box on any axis is
        /// larger than its stencil length, or when it has no positive overlap length.
        /// </summary>
        private void CalcPorosityCoefficients()
        {
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    Octree.SolverNodes[i].Stencil.K.Reset();
                }
            });

            foreach (var region in PorousRegion.ExpandAll(AssociatedWrapper.IncludedPorousRegions))
            {
                var regionBoundsOctree = region.GetBoundingBox(Octree);
                Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
                {
                    var _ = Settings.Fluid;
                    CFDNode n;
                    CFDStencil st;
                    Vector3F distToRegion;
                    Vector3F lenNode = new Vector3F();
                    Vector3F recLen = new Vector3F();
                    Vector3F Recirc = new Vector3F();
                    bool overlaps;
                    for (int nodeIndex = partRange.Item1; nodeIndex < partRange.Item2; nodeIndex++)
                    {
                        n = Octree.SolverNodes[nodeIndex];
                        st = n.Stencil;

                        // distToRegion is used again below as a buffer for the converted
                        // coefficients.
                        distToRegion = regionBoundsOctree.DistanceTo(n.Position);
                        overlaps = true;
                        for (int i = 0; i < 3; i++)
                        {
                            if (distToRegion[i] > st.Length[i])
                            {
                                overlaps = false;
                                break;
                            }
                        }

                        if (overlaps)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                // The overlap length is computed per axis in octree coordinates
                                // and converted to global units before the loss coefficient is
                                // looked up.
                                lenNode[i] = region.StencilOverlapLength(n, i, Octree);
                            }

                            if (lenNode.Max > 0)
                            {
                                // Convert an intended node length (that may cross multiple octree nodes) to global coordinates
                                recLen = Octree.FromOctreeToGlobal(lenNode);

                                // Using the given global lengths, calculate the effect of this particular porous material region
                                for (int i = 0; i < 3; i++)
                                {
                                    Recirc[i] = region.GetLossCoefficient(Math.Abs(recLen[i]), i);
                                }

                                // Convert the global coefficients back to octree coordinates
                                distToRegion = Octree.FromGlobalToOctree(Recirc);
                                // Converting between coordinate systems can flip signs, so the
                                // coefficients are made positive before being added.
                                distToRegion.MakePositive();

                                // Add to the overall loss coefficient
                                for (int i = 0; i < 3; i++)
                                {
                                    // A region adds to K only on axes where the node overlaps it.
                                    // Each contribution is clamped to [0,5], and several regions
                                    // can add to the same node.
                                    if (lenNode[i] > 0)
                                    {
                                        st.K[i] += Utilities.Limit(distToRegion[i], 0, 5);
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }
        #endregion
    }
}

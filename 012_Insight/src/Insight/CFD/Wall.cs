/*
 * Implements a solid wall boundary for the octree CFD solver, static or moving at WallVelocity,
 * with optional roughness. Construction stores velocity, roughness and u* and then registers, per
 * scalar, either a value function or a zero-gradient entry. SetBoundaryNodes selects this
 * boundary's octree nodes that no other wall holds. It then computes their adjacent solver nodes,
 * weightings, partitions and normals, and groups them by hot surface into NodeTemperatures, which
 * the temperature and enthalpy methods later read. SetWallValues runs in parallel over the
 * partitions and fills each node's wall-function values from a laminar sublayer or log-law
 * profile. Octree node flags and doubleN serve as scratch and are cleared again after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;



namespace Insight.CFD
{
    [Serializable]
    class Wall : BoundaryCondition
    {
        #region  - PROPERTIES -

        //friend of abstract BoundaryCondition
        internal Vector3F WallVelocity { get; set; }
        internal float RoughnessLength { get; set; }
        internal float UStar { get; set; }
        internal Dictionary<HotSurface, List<BoundaryNode>> NodeTemperatures { get; set; }
        public override string Notes
        {
            get
            {
                // A zero-length velocity vector is reported as a static wall; any other value is
                // reported as a moving wall with its vector.
                return (WallVelocity.Length() == 0.0d) ? "Static no-slip wall." : "Moving wall, ( " + WallVelocity.ToString() + " )  m/s vector.";
            }
        }

        #endregion

        #region  - CONSTANTS -

        /// <summary>
        /// Model constant whose fourth root is stored in cmu25.
        /// </summary>
        private const float cmu = 0.09f;
        /// <summary>
        /// Multiplies sqrt(k) to give the friction velocity in SetWallValues.
        /// </summary>
        internal const float cmu25 = 0.5477226f; //sqrt(sqrt(0.09))
        /// <summary>
        /// y* threshold: adjacent nodes below it use the laminar sublayer profile, those at or
        /// above it use the log law.
        /// </summary>
        public const float yvstar = 11.06F;
        /// <summary>
        /// von Kármán constant used in the log-law velocity profile, the roughness shift and the
        /// dissipation value.
        /// </summary>
        private const float kappa = 0.41F;
        private const float B = 5.2F; //smooth wall roughness parameter
        

        #endregion

        #region  - CONSTRUCTORS -
        
        /// <summary>
        /// Takes the normal direction from the octree boundary itself and always selects nodes
        /// during construction.
        /// </summary>
        internal Wall(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName, float roughnessLength = 0.0f, Vector3F velocity = null, float setUstar = 0.0f) 
            : this(simulation, 
                  new BoundaryNodeReference(simulation, boundary),
                  boundaryName,
                  GetDirectionFromOctreeBoundary(boundary),
                  roughnessLength,
                  velocity,
                  true,
                  setUstar)
        { }

        internal Wall(CFDSimulation simulation, OctreeBoundary boundary, string boundaryName, BoundaryNormalDirection normalDirection, float roughnessLength = 0.0f, Vector3F velocity = null, float setUstar = 0.0f)
            : this(simulation, 
                  new BoundaryNodeReference(simulation, boundary), 
                  boundaryName,
                  normalDirection, 
                  roughnessLength,
                  velocity,
                  true,
                  setUstar)
        { }
        
        /// <summary>
        /// Rebuilds the node reference against the given simulation. Passing setNodes false lets
        /// the caller defer node selection.
        /// </summary>
        internal Wall(CFDSimulation simulation, Wall another, bool setNodes = true)
            : this(simulation, 
                  new BoundaryNodeReference(simulation, another.BoundaryNodeReference),
                  another.Name, 
                  another.NormalDirection, 
                  another.RoughnessLength,
                  another.WallVelocity,
                  setNodes,
                  another.UStar)
        {  }
        
        internal Wall(CFDSimulation simulation, BoundaryNodeReference boundaryNodeReference, string boundaryName, BoundaryNormalDirection normalDirection, float roughnessLength = 0.0f, Vector3F velocity = null, bool setNodes = true, float setUstar = 0.0f)
            : base(simulation, boundaryNodeReference, boundaryName, normalDirection, setNodes)    //friend of BoundaryCondition
        {
            // A null velocity becomes a zero vector, i.e. a static wall. SetBoundaryFunctions
            // reads its components straight after, so it must not be null.
            WallVelocity = velocity ?? new Vector3F();
            RoughnessLength = roughnessLength;
            UStar = setUstar;
            //Build the appropriate BoundaryValueFunctions, eg.: scalarValues[Scalar.U] = bNode => 0 for a stationary wall.  
            //Scalar fields that don't get a BoundaryValueFunction get set a zeroth value EVERY iteration.
            SetBoundaryFunctions();
        }
        #endregion
        
        #region - METHODS -

        internal override void SetBoundaryNodes(CFDOctree octree = null)
        {

            
            //clear all flags on octree nodes 
            if (octree == null) octree = Simulation.Octree;
            // Flags are cleared first because a set flag is used below to mean "already held by
            // another wall".
            octree.SetAllNodeFlags(false, false);
            octree.SetAllGhostNodeFlags(false, true);

            //set the node flags for all ther other wall boundary nodes
            List<BoundaryCondition> otherWalls = Simulation.BoundaryConditions
                                                    .Where(bc => (bc is Wall) && (bc != this))
                                                    .ToList();
            // Nodes held by every other wall are flagged, so a node shared at an edge stays with
            // the wall that claimed it first.
            foreach (Wall thisWall in otherWalls)
            {
                if (thisWall.BoundaryNodes != null && thisWall.BoundaryNodes.Count > 0)
                {
                    thisWall.BoundaryNodes.ForEach(bn => bn.Node.Flag = true);
                }
            }

            //Evaluate the boundary using BoundaryNodeReference, selecting nodes in the boundary that aren't already flagged Boundary.
            List<CFDNode> boundaryNodes = BoundaryNodeReference.EvaluateBoundary(octree).Where(n => n.Flag == false).ToList();
            // Each selected octree node is wrapped in a new BoundaryNode. The previous list is
            // replaced, so calling again reselects from scratch.
            BoundaryNodes = new List<BoundaryNode>(boundaryNodes.Count); //Wall node bounday references
            for (int i = 0; i < boundaryNodes.Count; i++)
            {
                BoundaryNodes.Add(new BoundaryNode(boundaryNodes[i]));
            }

            // Flags are cleared again so that no later octree operation sees this selection's
            // marks.
            octree.SetAllNodeFlags(false, false);
            octree.SetAllGhostNodeFlags(false, true);

            //Set the adjacent solver node in all wall nodes.                  
            SetAdjacentNodes();
            // Order matters: weighting needs the adjacent nodes just set, and the partitioner must
            // exist before AlignNormals and SetWallValues iterate it in parallel.
            SetAdjacentWeighting();
            SetBoundaryNodePartitioner();



            //align all of the normals appropriately
            AlignNormals();

            //assign temperatures by surface
            NodeTemperatures = new Dictionary<HotSurface, List<BoundaryNode>>();
            // Each node goes to the first hot surface, in project order, that contains it. Except
            // drops nodes already assigned, and surfaces left with no nodes are not added to the
            // map.
            List<BoundaryNode> temperatureAssignedNodes = new List<BoundaryNode>();
            List<BoundaryNode> thisNodeSurfaceNodes = new List<BoundaryNode>();
            foreach (HotSurface s in CFDProject.CurrentCFDProject.HotSurfaces)
            {
                thisNodeSurfaceNodes = s.GetNodesOnSurface(this).Except(temperatureAssignedNodes).ToList();
                if (thisNodeSurfaceNodes.Count > 0)
                {
                    NodeTemperatures.Add(s, thisNodeSurfaceNodes);
                    temperatureAssignedNodes.AddRange(thisNodeSurfaceNodes);
                }
            }
        }

        private void AlignNormals()
        {
            //Ensure normals are consistent direction within surface, then flip as required from emenation of the surface
            Vector3F setNormal = (NormalDirection == BoundaryNormalDirection.Unset) ? null : BoundaryCondition.BoundaryNormals[NormalDirection];

            //consistent surface traversal
            if (this.BoundaryNodes.Count > 0)
            {
                // Each partition is an index range [Item1, Item2), so parallel tasks touch
                // disjoint boundary nodes.
                Parallel.ForEach(BoundaryNodePartitioner, partRange =>
                {
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {                                                
                        // Nodes receive the fixed normal of the set direction, or null when the
                        // direction is Unset.
                        BoundaryNodes[i].AlignWallNormal(setNormal, 0.2f);
                    }
                });
            }
        }

        internal override void SetBoundaryFunctions()
        {

            //remove the general boundary condition functions
            ResetBoundaryFunctions();

            //Zero speed walls
            BoundaryValueFunctions.Add(Scalar.U, UniformValue(WallVelocity.X));
            // The three wall velocity components are fixed values on every node; a static wall
            // gives zero velocity.
            BoundaryValueFunctions.Add(Scalar.V, UniformValue(WallVelocity.Y));
            BoundaryValueFunctions.Add(Scalar.W, UniformValue(WallVelocity.Z));

            //Outflow Scalars
            SolverZeroGradientScalars.Add(Scalar.PP);
            // Pressure, pressure correction and temperature take the adjacent value. For T and h
            // this is overridden on hot-surface nodes by SetBoundaryValues and
            // SetBoundaryCondition.
            SolverZeroGradientScalars.Add(Scalar.P);
            SolverZeroGradientScalars.Add(Scalar.T);


            //this can be used to assign enthalpy as opposed to specific heat - which is not set
            SolverZeroGradientScalars.Add(Scalar.h);

            //Multi-component fluids
            if (Simulation.MultiComponentScalarAssignments != null && Simulation.MultiComponentScalarAssignments.Count > 1)
            {
                foreach (KeyValuePair<Fluid, Scalar> multiComponentScalar in Simulation.MultiComponentScalarAssignments)
                {
                    // Only with two or more components: the first entry in enumeration order gets
                    // a mass-fraction constraint built from all component scalars, and the rest
                    // are zero gradient.
                    if (multiComponentScalar.Value == Simulation.MultiComponentScalarAssignments.First().Value)
                    {
                        BoundaryValueFunctions.Add(multiComponentScalar.Value, this.BaseMassFractionConstraint(multiComponentScalar.Value, Simulation.MultiComponentScalarAssignments.Values.ToList()));
                    }
                    else
                    {
                        SolverZeroGradientScalars.Add(multiComponentScalar.Value);
                    }
                }
            }

            //Adaption transport equations
            if (Simulation.AdaptionTransportScalars != null)
            {
                // Every adaption transport scalar is zero gradient at the wall.
                SolverZeroGradientScalars.AddRange(Simulation.AdaptionTransportScalars.Keys);
            }


            //Discrete Ordinates Equation
            BoundaryValueFunctions.Add(Scalar.d, UniformValue(0f));

            // The Uc/Vc/Wc and UHat/VHat/WHat components are fixed at zero like a static wall's
            // velocity, regardless of WallVelocity.
            BoundaryValueFunctions.Add(Scalar.Uc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Vc, UniformValue(0f));
            BoundaryValueFunctions.Add(Scalar.Wc, UniformValue(0f));

            BoundaryValueFunctions.Add(Scalar.UHat, UniformValue(0f));      
            BoundaryValueFunctions.Add(Scalar.VHat, UniformValue(0f));     
            BoundaryValueFunctions.Add(Scalar.WHat, UniformValue(0f));    

            
            //variable density model
            SolverZeroGradientScalars.Add(Scalar.Gamma);

            //radiation equation
            SolverZeroGradientScalars.Add(Scalar.G);

            //age of air
            SolverZeroGradientScalars.Add(Scalar.AgeOfAir);

            // Passive, Sn and Soot scalars take zero gradient like the other transported scalars.
            SolverZeroGradientScalars.Add(Scalar.Passive);

            SolverZeroGradientScalars.Add(Scalar.Sn);

            //SOOT
            SolverZeroGradientScalars.Add(Scalar.Soot);

            //zero gradient - this houses the wall functions for the turbulent viscosity field.
            if (Simulation.TurbulenceModel != null)
            {
                // The turbulence model supplies wall functions for some scalars. Those become
                // value functions, and its remaining transport and non-transport scalars fall back
                // to zero gradient.
                Dictionary<Scalar, Func<BoundaryNode, float>> w = Simulation.TurbulenceModel.StandardWallFunctions(this);

                if (w != null)
                {
                    foreach (KeyValuePair<Scalar, Func<BoundaryNode, float>> wvf in w)
                    {
                        BoundaryValueFunctions.Add(wvf.Key, wvf.Value);
                    }
                }
             
                foreach (Scalar s in Simulation.TurbulenceModel.TurbulenceTransportScalars)
                {
                    // The ContainsKey check stops a scalar from having both a wall function and a
                    // zero-gradient entry.
                    if (w == null || !w.ContainsKey(s)) SolverZeroGradientScalars.Add(s);
                }

                foreach (Scalar s in Simulation.TurbulenceModel.TurbulenceNonTransportScalars)
                {
                    if (w == null || !w.ContainsKey(s)) SolverZeroGradientScalars.Add(s);
                }

                if (CustomValueFunctions == null) CustomValueFunctions = new Dictionary<Scalar, Action<BoundaryCondition>>();
                // Merges the model's custom functions into this wall's set by building a new
                // dictionary; the null check above gives Concat a source.
                CustomValueFunctions = CustomValueFunctions.Concat(Simulation.TurbulenceModel.GetCustomValueFunctions()).ToDictionary(x => x.Key, x => x.Value);
            }

         
        }

        
        /// <summary>
        /// A wall with no nodes does nothing. T and h go to dedicated methods so hot-surface
        /// temperatures overwrite the zero-gradient values.
        /// </summary>
        internal override void SetBoundaryValues(Scalar s, bool fullUpdate = false)
        {
            if (this.BoundaryNodes.Count > 0)
            {
                if (s == Scalar.T)
                    SetWallTemperatures();
                else if (s == Scalar.h)
                    SetWallEnthalpy();
                else
                    base.SetBoundaryValues(s, fullUpdate);

            }
        }

        internal override void SetBoundaryCondition(TransportEquation e)
        {
            if (e.ThisScalar == Scalar.T || e.ThisScalar == Scalar.h)
            {
                // With no hot-surface nodes, temperature and enthalpy use the general treatment.
                if (NodeTemperatures == null || NodeTemperatures.Count == 0)
                {
                    base.SetBoundaryCondition(e);

                }
                else
                {
                    List<BoundaryNode> tNodes = new List<BoundaryNode>();
                 
                    foreach (KeyValuePair<HotSurface, List<BoundaryNode>> nodeList in NodeTemperatures)
                        tNodes.AddRange(nodeList.Value);

                    // Only nodes on no hot surface have their adjacent coefficients modified here;
                    // hot-surface nodes are left out of this call.
                    List<BoundaryNode> defaultNodes = BoundaryNodes.Except(tNodes).ToList();
                    foreach (BoundaryNode bNode in defaultNodes)
                        this.ModifyAdjacentNodeCoefficients(bNode, false);
                }
            }
            else
                base.SetBoundaryCondition(e);
        }

        

        /// <summary>
        /// Turbulence Wall Functions.
        /// </summary>    
        internal void SetWallValues()
        {
            //Used in Launder-Spalding wall function calculations.
            Fluid f = Simulation.Settings.Fluid;                                    //this should be same as Simulation.Fluid
            float E = (float)Math.Exp(3.48499996960163D);                       //temporary until smooth and rough functions are better implemented

            // The laminar model sends every node to the sublayer profile below.
            bool laminar = (Simulation.Settings.TurbulenceModel == TurbulenceModels.Laminar);


            //wall temperature is set separately, as needs to be done for all walls before heat transfer equation in implicitly solved.
            this.SetWallTemperatures();

            // Temperatures are set above even when the wall has no nodes. The wall-function work
            // runs only when it has some.
            if (BoundaryNodes.Count > 0)
            {

                // Scratch vectors and floats are declared inside each task so parallel partitions
                // never share them.
                Parallel.ForEach(BoundaryNodePartitioner, partRange =>
                {
                    BoundaryNode bNode;
                    CFDNode node, aNode;
                    Vector3F ann, na = new Vector3F(), ua = new Vector3F(), ut = new Vector3F();
                    float d, mu, ustar, rho, k, flux, T, Cp, Tw, m;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {

                        bNode = this.BoundaryNodes[i];

                        node = bNode.Node;
                        aNode = bNode.AdjacentNode;
                        // Nodes with no adjacent node, or whose neighbour is not a solver node,
                        // are skipped and keep their previous wall values.
                        if (aNode != null && aNode.isSolverNode)
                        {
                            ann = node.WallNormal;
                            if (bNode.TangentialVector == null) bNode.TangentialVector = new Vector3F();

                            mu = f.GetMolecularViscosity(aNode);
                            // A zero distance is replaced by 1e-9, which avoids division by zero
                            // and also sends the node down the laminar branch below.
                            d = (bNode.DistanceToAdjacentNode == 0) ? 0.000000001f : bNode.DistanceToAdjacentNode;

                            // m = E·d·z0/(d + z0) with z0 the roughness length. A smooth wall
                            // gives m = 0, and the condition on the roughness shift then avoids
                            // taking log of zero.
                            m = E * d / (d + RoughnessLength) * RoughnessLength;


                            //get node tangential velocity
                            na.X = aNode.U.Value;
                            na.Y = aNode.V.Value;
                            na.Z = aNode.W.Value;
                            // Normal speed is the dot product of the adjacent velocity with the
                            // wall normal. For velocity (3,0,4) and normal (0,0,1) it is 4,
                            // leaving tangential (3,0,0) with magnitude 3 and unit vector (1,0,0).
                            bNode.NormalVelocity = Vector3F.Dot(na, ann);


                            ua.X = bNode.NormalVelocity * ann.X;           //Normal Velocity
                            ua.Y = bNode.NormalVelocity * ann.Y;
                            ua.Z = bNode.NormalVelocity * ann.Z;

                            ut.X = na.X - ua.X;                            //Tangential Velocity
                            ut.Y = na.Y - ua.Y;
                            ut.Z = na.Z - ua.Z;

                            bNode.TangentialVelocityMagnitude = (float)ut.Length();
                            bNode.TangentialVector.X = ut.X;
                            bNode.TangentialVector.Y = ut.Y;
                            bNode.TangentialVector.Z = ut.Z;

                            // A zero tangential speed leaves the tangential vector at zero rather
                            // than dividing by zero.
                            if (bNode.TangentialVelocityMagnitude > 0.0f)
                            {
                                bNode.TangentialVector.X /= bNode.TangentialVelocityMagnitude;
                                bNode.TangentialVector.Y /= bNode.TangentialVelocityMagnitude;
                                bNode.TangentialVector.Z /= bNode.TangentialVelocityMagnitude;
                            }

                            // Tiny distances, free-slip nodes and laminar runs all use the
                            // sublayer profile.
                            if ((d <= 1e-9f || node.IsFreeSlip) || laminar)
                            {

                                //Laminar Sublayer Profile - including free Slip
                                SetLaminarSublayerValues(bNode, mu);
                            }
                            else
                            {
                                // Log-Law Turbulence Wall Function
                                rho = aNode.rho.Value;
                                k = aNode.k.Value;
                                // k is floored at 1e-9 so sqrt(k), u* and y* stay positive.
                                if (k < 1E-9) k = 1E-9f;
                                ustar = (float)Math.Sqrt(k);


                                // u* = cmu^0.25·sqrt(k). For k = 0.04, sqrt(k) is 0.2 and u* is
                                // about 0.1095.
                                bNode.UStar = cmu25 * ustar;
                                // y* = ρ·u*·d/μ. With ρ 1.2, u* 0.1095, d 0.01 and μ 1.8e-5 this
                                // is about 73, above 11.06, so the log law applies.
                                bNode.YStar = rho * bNode.UStar * d / mu;

                                //Modified log-law approach by Guan et al.
                                flux = rho * bNode.UStar * m / mu;
                                // A smooth wall keeps B = 5.2. A rough wall lowers it by
                                // (1/κ)·ln(ρu*m/μ) − 3.3.
                                bNode.B = (RoughnessLength == 0.0f) ? B : B - ((1.0f / kappa) * (float)Math.Log(flux) - 3.3F);

                                if (bNode.YStar < yvstar)
                                {
                                    //Laminar Sublayer Profile
                                    SetLaminarSublayerValues(bNode, mu);
                                }
                                else
                                {
                                    //Turbulant Profile
                                    bNode.EffectiveViscosity = rho * bNode.UStar * d / ((1.0f / kappa) * (float)Math.Log(bNode.YStar) + bNode.B);
                                    // Dissipation at the wall is u*³/(κ·d).
                                    bNode.WallEpsilon = (bNode.UStar * bNode.UStar * bNode.UStar) / (kappa * d);

                                    // dw is the log-layer omega and t the viscous-sublayer omega
                                    // 6μ/(ρ·0.075·d²). t·sqrt(1 + (dw/t)²) equals sqrt(t² + dw²),
                                    // blending the two.
                                    float dw = bNode.UStar / (0.1271f * d);
                                    float t = 6.0f * mu / (rho * 0.0750000029802322f * Utilities.Squared(d));
                                    bNode.WallOmega = t * (float)Math.Sqrt(1.0f + Utilities.Squared(dw / t));


                                    // Dimensionless temperature follows a log profile in y*, using
                                    // the class constant B rather than the per-node value.
                                    bNode.TPlus = (float)(2.12d * Math.Log(bNode.YStar) + B);

                                    T = aNode.T.Value;
                                    Cp = f.GetCp(aNode, true);
                                    // Hot-surface nodes use their recorded Twall; every other node
                                    // falls back to the ambient temperature.
                                    Tw = bNode.Twall > 0f ? bNode.Twall : (float)this.Simulation.AssociatedWrapper.AmbientTemperature.Value;
                                    // Wall heat flux ρ·Cp·u*·(Tw − T)/T+ is positive when the wall
                                    // is hotter than the adjacent fluid.
                                    bNode.qWall = rho * Cp * bNode.UStar * (Tw - T) / bNode.TPlus;
                                }
                            }

                            // Shear stress is effective viscosity × tangential speed / distance,
                            // computed for both profiles.
                            bNode.WallShearStress = (bNode.EffectiveViscosity * bNode.TangentialVelocityMagnitude) / (d);
                        }
                    }
                });
            }
        }

        internal void SetWallTemperatures()
        {
            // Zero gradient is applied to every node first, then hot-surface nodes overwrite it,
            // so the surface temperature wins.
            this.ApplyZeroGradientValue(Scalar.T);

            if (NodeTemperatures != null)
            {
                float Tw;
                // Temperature is written through the solver's per-scalar setter table.
                Action<CFDNode, float> setTemperature = CFDSimulation.SetScalarValue[Scalar.T];
                foreach (KeyValuePair<HotSurface, List<BoundaryNode>> surfaceTemps in NodeTemperatures)
                {
                    Tw = (float)surfaceTemps.Key.Temperature.Value;

                    //ok for setting nodes, but will be overwritten later
                    surfaceTemps.Value
                        .Where(bn => bn.Node.IsExternal)                //only set external nodes
                        .ToList()                                       //aim to avoid repeat evaluation each ForEach pass
                        .ForEach(bn => {
                            setTemperature(bn.Node, Tw);
                            // Recording Twall lets SetWallValues use the surface temperature for
                            // heat flux instead of ambient.
                            bn.Twall = Tw;
                        });
                }
            }
        }

        internal void SetWallEnthalpy()
        {
            // Enthalpy starts at zero gradient. SetWallTemperatures then fixes T on hot-surface
            // nodes so the enthalpy below is computed from those temperatures.
            this.ApplyZeroGradientValue(Scalar.h);

            if (NodeTemperatures != null)
            {
                Action<CFDNode, float> setEnthalpy = CFDSimulation.SetScalarValue[Scalar.h];
                Fluid fluid = Simulation.Settings.Fluid;

                SetWallTemperatures();
                foreach (KeyValuePair<HotSurface, List<BoundaryNode>> surfaceTemps in NodeTemperatures)
                {
                    float Tw = (float)surfaceTemps.Key.Temperature.Value;

                    //ok for setting nodes, but will be overwritten later
                    surfaceTemps.Value
                        .Where(bn => bn.Node.IsExternal)                //only set external nodes
                        .ToList()                                       //aim to avoid repeat evaluation each ForEach pass
                        .ForEach(bn =>
                        {
                            // h = Cp·(T − reference temperature); a node 20 above the reference
                            // with Cp 1000 gets 20000.
                            setEnthalpy(bn.Node, fluid.GetCp(bn.Node, true) * (bn.Node.T.Value - CFDSimulation.EnthalpyTemperatureReference));
                        });
                }
            }
        }

        /// <summary>
        /// Fills the viscous sublayer values for one node: effective viscosity is the molecular
        /// value, shear is μ·U_t/d, u* = sqrt(shear/ρ), y* follows from u*, and heat-transfer terms
        /// and dissipation are zeroed.
        /// </summary>
        private void SetLaminarSublayerValues(BoundaryNode bNode, float mu)
        {

            //Laminar Sublayer Profile
            bNode.EffectiveViscosity = mu;
            float d = (bNode.DistanceToAdjacentNode == 0.0f) ? 0.000000001f : bNode.DistanceToAdjacentNode;
            float shear = (mu * bNode.TangentialVelocityMagnitude) / d;
            CFDNode aNode = bNode.AdjacentNode;
            float rho = aNode.rho.Value;
            bNode.UStar = (float)Math.Sqrt(shear / rho);
            bNode.YStar = (rho * d * bNode.UStar) / mu;
            bNode.TPlus = 0;
            bNode.qWall = 0;
            bNode.WallEpsilon = 0.0f;

            // Omega takes its viscous-sublayer value 6μ/(ρ·0.075·d²), the same t used in the
            // log-law branch.
            bNode.WallOmega = 6 * mu / (rho * 0.0750000029802322f * Utilities.Squared(d));
        }

        /// <summary>
        /// Gives each wall node an inverse-distance share of its adjacent solver node, so the
        /// shares on one adjacent node add up to 1.
        /// </summary>
        private void SetAdjacentWeighting()
        {
            List<BoundaryNode> wallNodes = this.BoundaryNodes.Where(bn => bn.AdjacentNode != null).ToList();

            // doubleN on adjacent nodes is scratch for summing inverse distances. It is zeroed
            // before and after so no stale sum carries over.
            wallNodes.ForEach(bn => bn.AdjacentNode.doubleN = 0d);
            double d, inverse;
            foreach (BoundaryNode bNode in wallNodes)
            {
                d = bNode.DistanceToAdjacentNode;
                // Distances are floored at 1e-9 so the inverse stays finite.
                if (d < 1e-9f) d = 1e-9f;
                inverse = 1.0d / d;
                bNode.AdjacentNode.doubleN += inverse;
            }

            foreach (BoundaryNode bNode in wallNodes)
            {
                d = bNode.DistanceToAdjacentNode;
                if (d < 1e-9f) d = 1e-9f;
                inverse = 1.0d / d;
                // Two wall nodes sharing one adjacent node at distances 0.1 and 0.2 have inverses
                // 10 and 5 summing to 15, so weights 0.667 and 0.333.
                bNode.Weighting = (float)(inverse / bNode.AdjacentNode.doubleN);
            }

            wallNodes.ForEach(bn => bn.AdjacentNode.doubleN = 0d);
        
        }

        

        #endregion



    }
}

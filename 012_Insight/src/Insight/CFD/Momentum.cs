/*
 * One class serves the U, V and W equations, selected by the scalar passed at construction. The
 * direction index derived from that scalar picks the gradient components, porous resistance,
 * stress terms and wall tangent used. SourceTerm runs in a fixed order: the pressure gradient
 * resets su, then come the eddy-viscosity cross term and inflow sources. Porous drag is added to
 * ap, then Reynolds-stress divergence and wall shear when a Reynolds stress model is active, and
 * buoyancy for W only. Finally su/ap is capped at 100.
 */
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace Insight.CFD
{
    [Serializable]
    public class Momentum : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        internal override bool UseHigherOrderScheme => true;
        internal override float Pr => 1.0f;

        internal Momentum(CFDSimulation simulation, Scalar scalar) : base(simulation, scalar)
        {

        }

        /// <summary>
        /// Returns true only for the U instance; the V and W instances report that the matrix need
        /// not be updated.
        /// </summary>
        internal override bool UpdateSolverMatrix()
        {
            return ThisScalar == Scalar.U;
        }

        internal override float GetResidualDenominator(CFDNode node)
        {
            // Residuals are scaled by ap times velocity magnitude; for example, ap 4 and UMag 2.5
            // give 10.
            return node.Stencil.ap * node.UMag;
        }

        internal override void SourceTerm()
        {
            // 0 selects x for U and for any other scalar, 1 selects y for V, and 2 selects z for
            // W.
            Int32 direction = 0;
            if (ThisScalar == Scalar.V) direction = 1;
            if (ThisScalar == Scalar.W) direction = 2;

            bool isU = ThisScalar == Scalar.U;
            bool isV = ThisScalar == Scalar.V;
            bool isW = ThisScalar == Scalar.W;
            var UValue = CFDSimulation.GetScalarValue[ThisScalar];
            bool evm = Simulation.TurbulenceModel is EddyViscosityModel;
            bool rsm = Simulation.TurbulenceModel is ReynoldsStressModel;
            // Eddy viscosity enters for eddy-viscosity models, and for Reynolds stress models only
            // when MomentumEddyViscosity is set.
            bool useEddyViscosity = evm || (rsm && (Simulation.TurbulenceModel as ReynoldsStressModel).MomentumEddyViscosity);

            if (isU && useEddyViscosity)
            {
                // The Gamma gradient is computed only on the U pass, so the V and W passes read
                // whatever gradient is already stored.
                Simulation.Octree.CalcCDSGradient(Scalar.Gamma);
            }

            // All four gradients are taken along this component's direction; for the V equation
            // they are dP/dy, dU/dy, dV/dy and dW/dy.
            Func<CFDNode, float> dPdxi = CFDSimulation.GetGradient(Scalar.P, direction);
            Func<CFDNode, float> dUdxi = CFDSimulation.GetGradient(Scalar.U, direction);
            Func<CFDNode, float> dVdxi = CFDSimulation.GetGradient(Scalar.V, direction);
            Func<CFDNode, float> dWdxi = CFDSimulation.GetGradient(Scalar.W, direction);

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    // Assigning su resets the source on each node, so every later term adds to the
                    // pressure gradient.
                    node.Stencil.su = -dPdxi(node);

                    // Only pure eddy-viscosity models add this term, and not at wall-adjacent
                    // nodes: dGamma/dx·dU/dxi + dGamma/dy·dV/dxi + dGamma/dz·dW/dxi.
                    if (evm && !node.IsWallAdjacent)
                    {
                        node.Stencil.su += node.Gamma.dX * dUdxi(node) + node.Gamma.dY * dVdxi(node) + node.Gamma.dZ * dWdxi(node);
                    }
                }
            });

            if (Simulation.Octree.Settings.Inflows != null)
            {
                foreach (var inflow in Simulation.Octree.Settings.Inflows)
                {
                    inflow.AddSources(Simulation, this);
                }
            }

            if (Simulation.AssociatedWrapper.IncludedPorousRegions != null && Simulation.AssociatedWrapper.IncludedPorousRegions.Count > 0)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node;
                    float K;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = Simulation.Octree.SolverNodes[i];
                        // Porous drag goes on the diagonal as 0.5·rho·K·|u|/length, only where K
                        // is positive; for example, rho 1.2, K 10, |u| 2 and length 0.5 add 24 to
                        // ap.
                        K = node.Stencil.K[direction];
                        if (K > 0)
                        {
                            node.Stencil.ap += 0.5f * node.rho.Value * K * Math.Abs(UValue(node)) / node.Stencil.Length[direction];
                        }
                    }
                });
            }

            if (rsm)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node, plusNode, minusNode;
                    CFDStencil stencil;
                    float rho;
                    var Density = CFDSimulation.GetScalarValue[Scalar.rho];
                    // Picks the stress-tensor row for this component: uu, uv, wu for U; uv, vv, vw
                    // for V; wu, vw, ww for W. Entry ii is the stress along axis ii.
                    Func<CFDNode, float>[] uu = isU ? new Func<CFDNode, float>[3] { CFDSimulation.GetScalarValue[Scalar.uu], CFDSimulation.GetScalarValue[Scalar.uv], CFDSimulation.GetScalarValue[Scalar.wu] }
                                              : isV ? new Func<CFDNode, float>[3] { CFDSimulation.GetScalarValue[Scalar.uv], CFDSimulation.GetScalarValue[Scalar.vv], CFDSimulation.GetScalarValue[Scalar.vw] }
                                              : new Func<CFDNode, float>[3] { CFDSimulation.GetScalarValue[Scalar.wu], CFDSimulation.GetScalarValue[Scalar.vw], CFDSimulation.GetScalarValue[Scalar.ww] };
                    var octree = Simulation.Octree;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = Simulation.Octree.SolverNodes[i];
                        stencil = node.Stencil;
                        rho = node.rho.Value;

                        for (int ii = 0; ii < 3; ii++)
                        {
                            plusNode = stencil.GetPlusNode(ii);
                            minusNode = stencil.GetMinusNode(ii);
                            // An axis contributes only when neither neighbour on it is a boundary
                            // node.
                            if (!minusNode.IsBoundaryNode && !plusNode.IsBoundaryNode)
                            {
                                // Subtracts the difference of rho times stress toward each
                                // neighbour, weighted by a0 and a1.
                                node.Stencil.su -= stencil.a0[ii] * (Density(minusNode) * uu[ii](minusNode) - rho * uu[ii](node)) +
                                                   stencil.a1[ii] * (Density(plusNode) * uu[ii](plusNode) - rho * uu[ii](node));
                                if (useEddyViscosity)
                                {
                                    // This removes the eddy-viscosity Laplacian of this velocity
                                    // along axis ii: Gamma times (b0·u_minus + b1·u_plus -
                                    // (b0+b1)·u).
                                    node.Stencil.su -= node.Gamma.Value * (
                                                       stencil.b0[ii] * UValue(minusNode) +
                                                       stencil.b1[ii] * UValue(plusNode) -
                                                       (stencil.b0[ii] + stencil.b1[ii]) * UValue(node));
                                }
                            }
                        }
                    }
                });
                // Only wall conditions that own boundary nodes are visited, and each is processed
                // sequentially.
                var wallBoundaries = Simulation.BoundaryConditions.Where(bc => bc is Insight.CFD.Wall && bc.BoundaryNodes.Count > 0);
                foreach (var boundary in wallBoundaries)
                {
                    CFDNode node;
                    float mu, d, tangent, area, srcCoeff;
                    Vector3F tangentVector, normal;
                    BoundaryNode bNode;
                    for (int i = 0; i < boundary.BoundaryNodes.Count; i++)
                    {
                        bNode = boundary.BoundaryNodes[i];
                        // Skipped when the adjacent node is missing or is not a solver node, when
                        // the wall is free-slip, or when the distance is zero, which would divide
                        // by zero below.
                        if (bNode.AdjacentNode != null && bNode.AdjacentNode.isSolverNode && !bNode.Node.IsFreeSlip && bNode.DistanceToAdjacentNode > 0)
                        {
                            node = bNode.AdjacentNode;
                            var stencil = node.Stencil;
                            tangentVector = bNode.TangentialVector;
                            normal = bNode.Node.WallNormal;
                            // The magnitude of this component of the tangent vector is used.
                            tangent = tangentVector[direction];
                            if (tangent < 0)
                            {
                                tangent = -tangent;
                            }

                            d = bNode.DistanceToAdjacentNode;
                            mu = bNode.EffectiveViscosity;
                            // For example, mu 0.01 and d 0.1 give srcCoeff = -1, so the next step
                            // adds 1 to ap.
                            srcCoeff = -mu / (d * d);
                            // This combines the off-diagonal stresses of the adjacent node,
                            // weighted by wall normal and tangent components.
                            area = normal.Z * (tangentVector.X * node.wu.Value + tangentVector.Y * node.vw.Value) +
                                   normal.Y * (tangentVector.X * node.uv.Value + tangentVector.Z * node.vw.Value) +
                                   normal.X * (tangentVector.Y * node.uv.Value + tangentVector.Z * node.wu.Value);

                            // ap gains mu/d² in full, while su gains (1-|t|)·mu/d²·u, so only the
                            // tangential share stays implicit. For example, mu/d² = 1, u = 2 and
                            // |t| = 0.6 add 0.8 to su, besides the stress term.
                            node.Stencil.su += -tangentVector[direction] * node.rho.Value * area / d - (1 - tangent) * srcCoeff * UValue(node);
                            node.Stencil.ap += -srcCoeff;

                        }
                    }
                }
            }



            if (isW)
            {
                // The reference density is evaluated at normal pressure and ambient temperature;
                // it is used by both buoyancy models.
                float referenceDensity = Simulation.Settings.Fluid.CalcDensity(Fluid.NormalPressure, Simulation.AmbientTemperature);
                switch (Simulation.Settings.BuoyancyModel)
                {
                    case BuoyancyModel.Full:
                        {
                            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                            {
                                CFDNode node;
                                for (int i = partRange.Item1; i < partRange.Item2; i++)
                                {
                                    node = Simulation.Octree.SolverNodes[i];
                                    // The source is (rho - rho_ref)·(-9.80665); rho 1.1 against
                                    // 1.2 gives +0.980665, so lighter fluid is pushed upward.
                                    node.Stencil.su += (node.rho.Value - referenceDensity) * -9.80665f;
                                }
                            });
                            break;
                        }
                    case BuoyancyModel.Boussinesq:
                        {
                            // Any other buoyancy model setting adds nothing.
                            float beta = Simulation.GetThermalExpansivity();
                            float referenceTemperature = Simulation.AmbientTemperature;
                            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                            {
                                float deltaT;
                                for (int i = partRange.Item1; i < partRange.Item2; i++)
                                {
                                    CFDNode node = Simulation.Octree.SolverNodes[i];
                                    deltaT = node.T.Value - referenceTemperature;
                                    // This equals rho_ref·beta·(T - T_ref)·9.80665; for example,
                                    // 1.2·0.0033·10·9.80665 ≈ 0.388 for fluid 10 degrees warmer
                                    // than ambient.
                                    node.Stencil.su += -referenceDensity * beta * deltaT * -9.80665f;
                                }
                            });
                            break;
                        }
                }
            }

            // Applied after every term, including buoyancy, with a bound of 100.
            LimitSuOverAp(100.0f);
        }
        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

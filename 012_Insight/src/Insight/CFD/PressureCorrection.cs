/*
 * Assembles and solves the pressure-correction equation PP with the SIP solver, a configurable
 * iteration cap and no under-relaxation. Coefficients come from face-averaged rho·d and are
 * rebuilt only on pressure-correction loop 0. The source starts from each node's mass imbalance
 * MI, plus a density-change term for transient runs, and suppresses negative imbalance at inlet
 * nodes where flow reverses. From loop 1 on it adds a term from updated hat velocities. After
 * solving, boundary values are set and PP gradients are computed before the base post-solve runs.
 */
using Insight.Octrees;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    [Serializable]
    public class PressureCorrection : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        public override int SolverIterationCount => Simulation.Settings.MaxLinearSolverIterationsPressure;
        internal override float UnderRelaxationFactor => 1.0f;
        internal override IterativeSolver Solver => Simulation.SIPSolver;

        internal PressureCorrection(CFDSimulation simulation) : base(simulation, Scalar.PP)
        {

        }

        internal override bool UpdateSolverMatrix()
        {
            // Later correction loops keep the coefficients assembled on loop 0.
            return Simulation.PressureCorrectionLoop == 0;
        }

        internal override void PostSolve()
        {
            // Boundary values are set first so that the gradient computed next uses them.
            SetSolverValueOnBoundary();

            Simulation.Octree.CalcCDSGradientOnSolverValue(ThisScalar);
            base.PostSolve();
        }

        internal override void CalcUnscaledResiduals()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = Simulation.Octree.SolverNodes[i];

                        // The residual is the raw source su, not a matrix residual;
                        // GetResidualDenominator supplies ap for scaling.
                        node.Residual = node.Stencil.su;
                    }
                }
            );
        }

        internal override float GetResidualDenominator(CFDNode node)
        {
            return node.Stencil.ap;
        }

        internal override void SetSourceTerms()
        {
            // ResetSourceTerm runs before SourceTerm assembles su.
            ResetSourceTerm();
            SourceTerm();
        }

        /// <summary>
        /// Calculates the divergence of the HAT velocity field, to calculate the pressure correction 
        /// </summary>
        internal override void SourceTerm()
        {
            var octree = Simulation.Octree;
            Parallel.ForEach(octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = octree.SolverNodes[i];
                    // su is overwritten with MI. For transient runs, -(rho - rho_old)/dt is added;
                    // for example, 1.2, 1.1 and dt 0.5 give -0.2.
                    node.Stencil.su = node.MI;

                    if (Simulation.IsTransient)
                    {
                        node.Stencil.su += -(node.rho.Value - node.rho.OldValue) / Simulation.Settings.TimeStep;
                    }
                }
            });

            //Mass imbalance						
            var inletBCs = Simulation.BoundaryConditions.Where(b => b is Insight.CFD.Inlet);
            foreach (var boundaryCondition in inletBCs)
            {
                CFDNode node, adjacentNode;
                var validNodes = boundaryCondition.BoundaryNodes.Where(bn => bn.AdjacentNode != null && bn.AdjacentNode.isSolverNode);
                foreach (var bNode in validNodes)
                {
                    node = bNode.Node;
                    adjacentNode = bNode.AdjacentNode;

                    // Applies where boundary and adjacent velocities point in opposite directions
                    // (negative dot product) and MI is negative; subtracting MI removes the
                    // contribution it added to su.
                    if (node.U.Value * adjacentNode.U.Value +
                        node.V.Value * adjacentNode.V.Value +
                        node.W.Value * adjacentNode.W.Value < 0.0f &&
                        adjacentNode.MI < 0.0f)
                    {
                        adjacentNode.Stencil.su -= adjacentNode.MI;
                    }
                }
            }

            // From the second loop on, velocity corrections come from the PP gradient: Uc =
            // -d·dPP/dx - UHat, and likewise for V and W.
            if (Simulation.PressureCorrectionLoop > 0)
            {
                Parallel.ForEach(octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = octree.SolverNodes[i];

                        node.Uc = -node.d * node.PP.dX - node.UHat;
                        node.Vc = -node.d * node.PP.dY - node.VHat;
                        node.Wc = -node.d * node.PP.dZ - node.WHat;
                    }
                });

                // Boundary values are set before the stencil sums below read neighbour values.
                Simulation.SetBoundaryValues(Scalar.Uc);
                Simulation.SetBoundaryValues(Scalar.Vc);
                Simulation.SetBoundaryValues(Scalar.Wc);

                var Uc = CFDSimulation.GetScalarValue[Scalar.Uc];
                var Vc = CFDSimulation.GetScalarValue[Scalar.Vc];
                var Wc = CFDSimulation.GetScalarValue[Scalar.Wc];

                Parallel.ForEach(octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = octree.SolverNodes[i];

                        // Each hat velocity becomes d times the stencil sum of the matching
                        // correction field.
                        node.UHat = node.d * node.Stencil.CalcStencilSum(Uc);
                        node.VHat = node.d * node.Stencil.CalcStencilSum(Vc);
                        node.WHat = node.d * node.Stencil.CalcStencilSum(Wc);
                    }
                });

                Simulation.SetBoundaryValues(Scalar.UHat);
                Simulation.SetBoundaryValues(Scalar.VHat);
                Simulation.SetBoundaryValues(Scalar.WHat);

                Func<CFDNode, float>[] Hat =
                {
                    CFDSimulation.GetScalarValue[Scalar.UHat],
                    CFDSimulation.GetScalarValue[Scalar.VHat],
                    CFDSimulation.GetScalarValue[Scalar.WHat]
                };


                Parallel.ForEach(octree.SolverNodePartitioner, (partRange) =>
                {
                    CFDNode node, minusNode, plusNode;
                    CFDStencil stencil;
                    var Density = CFDSimulation.GetScalarValue[Scalar.rho];
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = octree.SolverNodes[i];
                        stencil = node.Stencil;

                        for (int ii = 0; ii < 3; ii++)
                        {
                            minusNode = stencil.GetMinusNode(ii);
                            plusNode = stencil.GetPlusNode(ii);
                            // plusHat averages with the minus neighbour, and minusHat with the
                            // plus neighbour. With rho 1 everywhere, Hat 1 at the node, 0 at minus
                            // and 2 at plus, and length 2, su gains (2·1.5 - 2·0.5)/2 = 1; zero
                            // length adds nothing.
                            var plusHat = 0.5f * (Hat[ii](node) + Hat[ii](minusNode));
                            var minusHat = 0.5f * (Hat[ii](node) + Hat[ii](plusNode));
                            var length = stencil.GetPlusLength(ii) + stencil.GetMinusLength(ii);
                            stencil.su += length > 0 ? ((Density(node) + Density(plusNode)) * minusHat - (Density(node) + Density(minusNode)) * plusHat) / length : 0.0f;
                        }
                    }
                });
            }

            // The cap of 100 applies after every source contribution.
            LimitSuOverAp(100.0f);
        }

        internal override void SetDiffusivity()
        {

        }

        internal override void CalcMatrixCoefficients()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                CFDStencil stencil;
                float rho;
                var Density = CFDSimulation.GetScalarValue[Scalar.rho];
                var d = CFDSimulation.GetScalarValue[Scalar.d];
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    stencil = node.Stencil;

                    // apCorrection is zeroed on every node. Each coefficient is minus the mean of
                    // rho·d at node and neighbour times the face factor; for example, rho 1, d 0.2
                    // and neighbour 1.2·0.3 give 0.28, and with b0.X = 2 that gives -0.56.
                    stencil.apCorrection = 0.0f;
                    rho = node.rho.Value * node.d;
                    stencil.aiM = -0.5f * (rho + Density(stencil.MinusINode) * d(stencil.MinusINode)) * stencil.b0.X;
                    stencil.ajM = -0.5f * (rho + Density(stencil.MinusJNode) * d(stencil.MinusJNode)) * stencil.b0.Y;
                    stencil.akM = -0.5f * (rho + Density(stencil.MinusKNode) * d(stencil.MinusKNode)) * stencil.b0.Z;
                    stencil.aiP = -0.5f * (rho + Density(stencil.PlusINode) * d(stencil.PlusINode)) * stencil.b1.X;
                    stencil.ajP = -0.5f * (rho + Density(stencil.PlusJNode) * d(stencil.PlusJNode)) * stencil.b1.Y;
                    stencil.akP = -0.5f * (rho + Density(stencil.PlusKNode) * d(stencil.PlusKNode)) * stencil.b1.Z;
                }
            });
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}

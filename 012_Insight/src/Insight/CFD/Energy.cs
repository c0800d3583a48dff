/*
 * Specializes the shared transport-equation machinery for the h scalar. It keeps the base matrix
 * coefficients but zeroes their ap correction, and it picks a separate relaxation factor whenever
 * a combustion model is selected. The source term is built in stages: a
 * velocity-dot-pressure-gradient term, then reaction heat release, then a radiation contribution
 * from the active radiation model. The su/ap cap is applied only when neither combustion nor
 * radiation is solved. Diffusivity adds conductivity over cp to turbulent viscosity divided by
 * 0.9, and Gamma boundary values are refreshed afterwards.
 */
using Insight.Octrees;
using System;
using System.Threading.Tasks;

namespace Insight.CFD
{
    [Serializable]
    public class Energy : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Only CombustionModel is tested here, not SolveCombustion, so the enthalpy factor applies
        /// whenever a model is selected, even if combustion solving is switched off.
        /// </summary>
        internal override float UnderRelaxationFactor
        {
            get
            {
                if (Simulation.Settings.CombustionModel != CombustionModels.None)
                {
                    return Simulation.Settings.UnderRelaxationFactorEnthalpy;
                }
                else
                {
                    return base.UnderRelaxationFactor;
                }
            }
        }

        internal Energy(CFDSimulation simulation) : base(simulation, Scalar.h)
        {

        }

        internal override void CalcMatrixCoefficients()
        {
            base.CalcMatrixCoefficients();
            // This runs after the base call, so apCorrection ends up zero on every solver node
            // whatever the base assembly left in it.
            Simulation.Octree.SolverNodes.ForEach(n => n.Stencil.apCorrection = 0.0f);
        }

        internal override void SourceTerm()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                // su is assigned rather than added to, so this first pass resets the source on
                // each node before the later stages add to it; it equals u·dP/dx + v·dP/dy +
                // w·dP/dz.
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    //Kinetic energy
                    node.Stencil.su = node.U.Value * node.P.dX + node.V.Value * node.P.dY + node.W.Value * node.P.dZ;
                }
            });

            // Heat release is added only when combustion is being solved and a model is selected.
            if (Simulation.Settings.SolveCombustion && Simulation.Settings.CombustionModel != CombustionModels.None)
            {
                Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
                {
                    Fluid fluid = Simulation.Settings.Fluid;
                    CFDNode node;
                    float HoR = Simulation.Settings.Reaction.HeatOfReaction;
                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        node = Simulation.Octree.SolverNodes[i];
                        // This adds -HoR times the node's r to su; for example, HoR = -2 and r = 3
                        // add 6.
                        node.Stencil.su += -HoR * node.r;
                    }
                });
            }

            if (Simulation.Settings.SolveRadiation && Simulation.Settings.RadiationModel != RadiationModels.None)
            {
                Simulation.RadiationModel.EnergySourceTerm();
            }

            // With combustion or radiation active, their sources are left uncapped; otherwise
            // su/ap is bounded with a limit of 100.
            if (!Simulation.Settings.SolveCombustion && !Simulation.Settings.SolveRadiation)
            {
                LimitSuOverAp(100.0f);
            }
        }

        internal override void SetDiffusivity()
        {
            Fluid fluid = Simulation.Settings.Fluid;
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                float cpCoeff;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    // Worked example: conductivity 0.026 and cp 1000 give 2.6e-5; with mut 0.009
                    // the next line adds 0.01, so Gamma is 0.010026.
                    cpCoeff = fluid.GetConductivity(node) / fluid.GetCp(node);
                    node.Gamma.Value = cpCoeff + node.mut / 0.9f; // Typically use a prandtl number of 0.9 for turbulent enthalpy
                }
            });
            // Runs after every solver node has its new Gamma, so the boundary values are set from
            // the updated interior.
            Simulation.SetBoundaryValues(Scalar.Gamma);
        }
        /// <summary>
        /// Targets the event's backing field, so subscribers are left out when this [Serializable]
        /// object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}

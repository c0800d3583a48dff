/*
 * Models radiation with the P1 approximation, solving a transport equation for incident radiation
 * G. Solve updates absorption coefficients through the spectral model before the G equation is
 * solved. P1SourceTerm and P1Diffusivity fill the per-node source, diagonal coefficient and
 * diffusivity, and P1Diffusivity also sets the Gamma boundary values.
 */
using Insight.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Insight.CFD
{
    class P1 : RadiationModel
    {
        internal P1(CFDSimulation simulation) : base(simulation)
        { }

        internal override void AddScalars()
        {
            NonTransportScalars = new List<Scalar>();
            TransportScalars = new List<Scalar>(1) { Scalar.G };
        }

        internal override void Solve()
        {
            Simulation.SpectralModel.CalcAbsorptionCoefficient();
            Simulation.TransportEquations[Scalar.G].Solve();
        }

        /// <summary>
        /// Virtual so that derived radiation models can change the source term.
        /// </summary>
        internal virtual void P1SourceTerm()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];
                    // Soot counts in the emission but only Ka is added to ap; e.g. T=1000 K and
                    // Ka+KSoot=0.5 give 4*0.5*5.67e-8*1e12 = 113,400.
                    n.Stencil.su = 4 * (n.Ka + n.KSoot) * (float)Utilities.sigma * Utilities.FourthPower(n.T.Value);
                    n.Stencil.ap += n.Ka;
                }
            });
        }

        internal void P1Diffusivity()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];
                    // Diffusivity is 1/(3Ka). For example, Ka=0.5 gives about 0.667. A transparent
                    // cell (Ka=0) takes the spectral model's atmospheric floor, about 333.
                    n.Gamma.Value = 1 / (3 * Utilities.Limit(n.Ka, SpectralModel.AtmosphericAbsoprtionCoefficient, float.MaxValue)); 
                }
            });
            // Gamma boundary values are set only after all interior solver nodes have their
            // diffusivity.
            Simulation.SetBoundaryValues(Scalar.Gamma, false);
        }

        
    }
}

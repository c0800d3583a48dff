/*
 * Sets up the G equation for the P1 radiation model as a pure diffusion problem. The matrix is
 * built from Gamma averaged between each node and its neighbour on every face. Diffusivity and
 * source are delegated to the P1 model and are skipped for any other radiation model. Solve(int)
 * stores the gray-gas index in GrayGas before running the inherited solve.
 */
using Insight.Octrees;
using System;
using System.Threading.Tasks;

namespace Insight.CFD
{
    [Serializable]
    public class IncidentRadiation : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        internal int GrayGas { get; set; }
        /// <summary>
        /// Fixed at two linear-solver iterations, with an under-relaxation factor of 0.8.
        /// </summary>
        public override int SolverIterationCount => 2;
        internal override float UnderRelaxationFactor => 0.8f;

        internal IncidentRadiation(CFDSimulation simulation) : base(simulation, Scalar.G)
        {

        }

        internal override void CalcMatrixCoefficients()
        {
            // Diffusivity is refreshed first because the coefficients below read Gamma on the node
            // and on all six neighbours.
            SetDiffusivity();

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDNode node;
                CFDStencil stencil;
                var Gamma = CFDSimulation.GetScalarValue[Scalar.Gamma];
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Simulation.Octree.SolverNodes[i];
                    stencil = node.Stencil;

                    node.Stencil.apCorrection = 0.0f;
                    // Each coefficient is minus the mean of the node's and the neighbour's Gamma
                    // times the face factor; for example, Gamma 2 and 4 with b0.X = 0.5 give aiM =
                    // -1.5.
                    stencil.aiM = -0.5f * (node.Gamma.Value + Gamma(stencil.MinusINode)) * stencil.b0.X;
                    stencil.ajM = -0.5f * (node.Gamma.Value + Gamma(stencil.MinusJNode)) * stencil.b0.Y;
                    stencil.akM = -0.5f * (node.Gamma.Value + Gamma(stencil.MinusKNode)) * stencil.b0.Z;
                    stencil.aiP = -0.5f * (node.Gamma.Value + Gamma(stencil.PlusINode)) * stencil.b1.X;
                    stencil.ajP = -0.5f * (node.Gamma.Value + Gamma(stencil.PlusJNode)) * stencil.b1.Y;
                    stencil.akP = -0.5f * (node.Gamma.Value + Gamma(stencil.PlusKNode)) * stencil.b1.Z;
                }
            });
        }

        /// <summary>
        /// Calls only SourceTerm; no source reset is done here first.
        /// </summary>
        internal override void SetSourceTerms()
        {
            SourceTerm();
        }

        internal void Solve(int grayGas)
        {
            GrayGas = grayGas;
            Solve();
        }

        internal override void SourceTerm()
        {
            // For any radiation model other than P1, nothing is written to the source.
            if (Simulation.RadiationModel is Insight.CFD.P1)
            {
                ((Insight.CFD.P1)Simulation.RadiationModel).P1SourceTerm();
            }
        }

        internal override void SetDiffusivity()
        {
            // For any radiation model other than P1, Gamma keeps whatever values it already holds.
            if (Simulation.RadiationModel is Insight.CFD.P1)
            {
                ((Insight.CFD.P1)Simulation.RadiationModel).P1Diffusivity();
            }
        }
        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

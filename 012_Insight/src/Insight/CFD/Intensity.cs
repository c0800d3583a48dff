/*
 * Sets up the intensity equation for one discrete-ordinates direction as pure first-order upwind
 * advection along Direction. There is no diffusion, and the under-relaxation factor is 1. The
 * source comes from the DiscreteOrdinates model, and only when that model is active.
 */
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Threading.Tasks;


namespace Insight.CFD
{
    [Serializable]
    public class Intensity : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        #region Direction
        /// <summary>
        /// Must be set before CalcMatrixCoefficients, because every coefficient is computed from
        /// it.
        /// </summary>
        internal Vector3F Direction { get; set; }
        #endregion

        internal override float UnderRelaxationFactor => 1.0f;

        #region Constructors
        internal Intensity(CFDSimulation simulation) : base(simulation, Scalar.I)
        {

        }
        #endregion

        internal override void CalcMatrixCoefficients()
        {
            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, (partRange) =>
            {
                CFDStencil stencil;
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    stencil = Simulation.Octree.SolverNodes[i].Stencil;
                    // Each axis gets a coefficient only toward its upstream neighbour. Direction.X
                    // = 0.6 with Length.X = 0.2 gives aiM = -3 and aiP = 0. Direction.X = -0.6
                    // gives aiM = 0 and aiP = -3. A zero component leaves both coefficients zero.
                    stencil.apCorrection = 0.0f;

                    //Upwind scheme
                    stencil.aiM = Direction.X > 0 ? -Direction.X / stencil.Length.X : 0.0f;
                    stencil.ajM = Direction.Y > 0 ? -Direction.Y / stencil.Length.Y : 0.0f;
                    stencil.akM = Direction.Z > 0 ? -Direction.Z / stencil.Length.Z : 0.0f;
                    stencil.aiP = Direction.X > 0 ? 0.0f : Direction.X / stencil.Length.X;
                    stencil.ajP = Direction.Y > 0 ? 0.0f : Direction.Y / stencil.Length.Y;
                    stencil.akP = Direction.Z > 0 ? 0.0f : Direction.Z / stencil.Length.Z;
                }
            });
        }

        internal override void SetSourceTerms()
        {
            SourceTerm();
        }

        internal override void SourceTerm()
        {
            // For any other radiation model, the source is left untouched.
            if (Simulation.RadiationModel is Insight.CFD.DiscreteOrdinates)
            {
                ((Insight.CFD.DiscreteOrdinates)Simulation.RadiationModel).DOMSourceTerm();
            }
        }

        internal override void SetDiffusivity()
        {
            //No diffusivity
        }

        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

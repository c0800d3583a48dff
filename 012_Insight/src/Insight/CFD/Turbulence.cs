using System;
using System.ComponentModel;

namespace Insight.CFD
{
    /// <summary>
    /// Controls solving and source terms for turbulence equations.
    /// </summary>
    [Serializable]
    public class Turbulence : TransportEquation, INotifyPropertyChanged
    {
        /// <summary>
        /// Whether high order scheme should not be used 
        /// </summary>
        internal override bool UseHighOrderTimeScheme => false;

        /// <summary>
        /// TKE and Dissipation rate field under relaxation factor set in stream explorer simulation settings.
        /// </summary>
        internal override float UnderRelaxationFactor => Simulation.Settings.UnderRelaxationFactorTurbulence;

        /// <summary>
        /// Creates a new equation for transport of a turbulence variable.
        /// </summary>
        /// <param name="simulation">Simulation the equation is part of.</param>
        /// <param name="scalar">Identifying scalar type.</param>
        internal Turbulence(CFDSimulation simulation, Scalar scalar) : base(simulation, scalar)
        {

        }

        /// <summary>
        /// Calls all nodes with turbulence model found in CFDSimulation.TurbulenceModel to execute their turbulence model specific source term.
        /// </summary>
        internal override void SourceTerm()
        {
            // The model's source terms add to su and subtract from ap, so the stencil must be
            // reset on every call or earlier values would accumulate.
            ResetSourceTerm();
            Simulation.TurbulenceModel.SourceTerm(this);
        }

        /// <summary>
        /// Invokes turbulence model specific assignment of turbulence diffusivity for CFDNodes ResultantDiffusion by specific scalar. Ie. epsilon and omega have seperate methods for the same TurbulenceModel.
        /// </summary>
        internal override void SetDiffusivity()
        {
            // Passing this equation lets the model pick the diffusivity for k, epsilon or omega
            // under one model.
            Simulation.TurbulenceModel.SetDiffusivity(this);
        }

        /// <summary>
        /// Kept out of serialization so subscribers are not serialized along with the
        /// [Serializable] equation.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}

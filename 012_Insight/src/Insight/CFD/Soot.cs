/*
 * Defines the soot transport equation. It uses the low-order time scheme and the soot
 * under-relaxation factor, and delegates its source to the simulation's soot model with this
 * instance passed in. Without a soot model, SourceTerm does nothing.
 */
using System;

namespace Insight.CFD
{
    using Octrees;

    [Serializable]
    public class Soot : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        internal override bool UseHighOrderTimeScheme => false;        
        internal override float UnderRelaxationFactor => Simulation.Settings.UnderRelaxationFactorSoot;

        internal Soot(CFDSimulation simulation) : base(simulation, Scalar.Soot)
        {

        }

        internal override void SourceTerm()
        {
            if (Simulation.SootModel != null)
            {
                // This instance is passed so the model writes its source to the soot equation.
                Simulation.SootModel.SourceTerm(this);
            }
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}

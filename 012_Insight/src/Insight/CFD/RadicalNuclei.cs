/*
 * Defines the Sn transport equation. It uses the low-order time scheme and the soot
 * under-relaxation factor, and takes its source from the simulation's soot model with this
 * instance passed in. Without a soot model, SourceTerm adds nothing.
 */
namespace Insight.CFD
{
    using Octrees;
    using System;
    using System.Collections.Concurrent;

    [Serializable]
    public class RadicalNuclei : TransportEquation, System.ComponentModel.INotifyPropertyChanged //Equation for Sn
    {
        internal override bool UseHighOrderTimeScheme => false;        
        internal override float UnderRelaxationFactor => Simulation.Settings.UnderRelaxationFactorSoot;

        internal RadicalNuclei(CFDSimulation simulation) : base(simulation, Scalar.Sn)
        {

        }        

        internal override void SourceTerm()
        {
            if (Simulation.SootModel != null)
            {
                // The instance is passed so the soot model can write the source for this equation.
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

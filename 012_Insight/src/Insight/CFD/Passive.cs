using Insight.Octrees;
using System;

namespace Insight.CFD
{
    /// <summary>
    /// A Passive variable can be added to the model, that is advected with u v and w velocities, but does not affect any of the other solved variables.
    /// If required, it can be easily added to any of the CFD equations (momentum etc.) and to the property list.
    /// Only one passive variable can be added in the current Insight model, but you could add its children e.g. Passive1, Passive2 for a multi-variable approach
    /// </summary>

    [Serializable]
    public class Passive : TransportEquation, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Pr is 1, as for momentum.
        /// </summary>
        internal override float Pr => 1.0f;

        /// <summary>
        /// Only Pr is overridden, so coefficients, sources and diffusivity all come from
        /// TransportEquation.
        /// </summary>
        internal Passive(CFDSimulation simulation) : base(simulation, Scalar.Passive)
        {


        }
    }
}

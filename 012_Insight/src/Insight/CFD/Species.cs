using Insight.Octrees;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Equation for a scalar needing to be transported with the fluid. Eg. a chemical species.
    /// </summary>
    [Serializable]
    public class Species : TransportEquation, INotifyPropertyChanged
    {
        /// <summary>
        /// If the simulation is a FireSimulation, will not use high order time discretization.
        /// </summary>
        internal override bool UseHighOrderTimeScheme => !(Simulation.AssociatedWrapper is FireSimulation);

        /// <summary>
        /// CFDNode Specific Species Soluton Value set to 1 at highest.
        /// </summary>
        internal override float MaxSolverValue => 1f;

        /// <summary>
        /// Initializes a new Species equation for scalar transport.
        /// </summary>
        /// <param name="simulation">Simulation the equation is part of.</param>
        /// <param name="scalar">Scalar the equation represents.</param>
        internal Species(CFDSimulation simulation, Scalar scalar) : base(simulation, scalar)
        {

        }

        /// <summary>
        /// Computes equilibrium chemistry if combustion, otherwise calls default TransportEquation SourceTerm().
        /// </summary>
        internal override void SourceTerm()
        {
            // Every combustion model takes this branch, and it always
            // returns early, so the default transport source is never added for combustion
            // species.
            if (Simulation.Settings.SolveCombustion && Simulation.Settings.CombustionModel != CombustionModels.None)
            {
                // First() throws if no multi-component assignment maps to this scalar, so every
                // species solved under combustion must have one.
                var fluid = Simulation.MultiComponentScalarAssignments.Where(kvp => kvp.Value == ThisScalar).First().Key;
                var reaction = Simulation.Settings.Reaction;
                var fuelMW = reaction.Fuel.MolarMass;
                var stoich = reaction.StoichiometricMassRatio;

                if (fluid.Equals(reaction.Fuel))
                {
                    // The fuel sink is limited by oxidant: when the fuel value exceeds the old
                    // oxidant fraction over the stoichiometric ratio, the capped rate goes in the
                    // first item; otherwise it goes in the second.
                    SemiImplicitSources = n => n.SolverValue > n.Yoxold / stoich ? (-fuelMW * n.r * n.Yoxold / stoich, 0f) : (0f, -fuelMW * n.r);
                }
                else if (fluid.Equals(reaction.Oxidant))
                {
                    // Mirror of the fuel rule: oxidant beyond what the old fuel fraction can burn
                    // (Yfold * stoich) gets the capped rate in the first item.
                    SemiImplicitSources = n => n.SolverValue > n.Yfold * stoich ? (-fuelMW * n.r * n.Yfold * stoich, 0f) : (0f, -fuelMW * n.r);
                }
                else
                {
                    float nu = Simulation.Settings.Reaction.GetStoichiometricCoefficient(fluid);
                    float mw = fluid.MolarMass;

                    Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
                    {
                        for (int i = partRange.Item1; i < partRange.Item2; i++)
                        {
                            var n = Simulation.Octree.SolverNodes[i];
                            // Overwrites su rather than adding to it; the sign follows the
                            // stoichiometric coefficient, e.g. mw 44, nu 1, r 0.01 gives su 0.44.
                            n.Stencil.su = (mw * nu * n.r);
                        }
                    });
                }
                return;
            }

            base.SourceTerm();
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void NotifyChanged(string property)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, property);
        }
    }
}

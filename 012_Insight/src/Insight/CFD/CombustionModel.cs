using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
    /// <summary>
    /// Base for combustion models. Each subclass writes a reaction rate r into every solver node,
    /// and the limiters below then scale or cap that r in place.
    /// </summary>
    abstract class CombustionModel : Model
    {
        //fucking magic numbers
        internal const float A = 4;
        internal const float B = 0.5f;

        //used to determine if there are any reaction products
        protected bool reactionStarted;
        internal const float MaxFlameTemperature = 2500;

        //Abstract method for calculating the reaction rate
        internal abstract void CalculateReactionRate(bool applyReactantLimiter = false);

        //constructor
        internal CombustionModel(CFDSimulation simulation) : base(simulation) { }

        //this function tells the CFDSimulation that this specific combustion model requires a scalar r
        /// <summary>
        /// This adds the minimal amount of required variables (scalars) for this transport model to work
        /// </summary>
        internal override void AddScalars()
        {
            // r is computed directly on every call, so it is registered without a transport
            // equation.
            NonTransportScalars = new List<Scalar>(1) { Scalar.r };
            TransportScalars = new List<Scalar>();
        }

        /// <summary>
        /// This functions is just used to store the mass fractions on the nodes
        /// </summary>
        internal void StoreMassFractions()
        {
            var reaction = Simulation.Settings.Reaction;
            var fluid = Simulation.Settings.Fluid;
            // Takes a snapshot of the fuel and oxidant mass fractions into Yfold and Yoxold, taken
            // over the same node set as the other limiters.
            Simulation.ForAllSolver(n => { n.Yfold = fluid.GetMassFraction(n, reaction.Fuel); n.Yoxold = fluid.GetMassFraction(n, reaction.Oxidant); }, true);
        }

        /// <summary>
        /// This function adds an artificial reactant limiter. I does so based on: r=r*min(YF, YOX/v). See e.g. Gran, 1995.
        /// </summary>
        internal void ApplyReactantLimiter()
        {
            var reaction = Simulation.Settings.Reaction;
            var fluid = Simulation.Settings.Fluid;
            var nu = reaction.StoichiometricMassRatio;

            // Must run after the rate is set, because it multiplies the existing r. The rate
            // becomes zero wherever either reactant is absent.
            Simulation.ForAllSolver(n => n.r *= Math.Min(fluid.GetMassFraction(n, reaction.Fuel), fluid.GetMassFraction(n, reaction.Oxidant) / nu), true);
        }

        internal void ApplyMaxTemperatureLimiter()
        {
            var reaction = Simulation.Settings.Reaction;
            var fluid = Simulation.Settings.Fluid;
            var tm = Simulation.TurbulenceModel;

            Simulation.ForAllSolver(n => {
                // Nodes already above the flame temperature cap get no reaction at all.
                if (n.T.Value > MaxFlameTemperature)
                    n.r = 0;
                else
                {
                    // This is the heat that would lift the node to MaxFlameTemperature, divided by
                    // the heat released per unit. Since HeatOfReaction is negative, the result is
                    // positive. For example, T=2000, rho=1, cp=1000 and HeatOfReaction=-5e7 give
                    // 500*1000/5e7 = 0.01.
                    float maxHeat = ((MaxFlameTemperature - n.T.Value) * n.rho.Value * fluid.GetCp(n)) / -reaction.HeatOfReaction;
                    float mixingRate = 4 * tm.GetMixingRate(n) * maxHeat;
                    if (n.r > mixingRate)
                        n.r = mixingRate;
                }
            }, true);
        }
    }

}

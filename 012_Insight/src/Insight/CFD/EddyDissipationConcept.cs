/*
 * Computes a reaction rate for each solver node with the eddy dissipation concept, in the variant
 * chosen by Variant. CalculateReactionRate first updates reactionStarted, then runs the variant in
 * parallel over the solver node partitions and optionally scales the rates with the inherited
 * reactant limiter. Both variants build a fine-structure product fraction YSTAR and use the
 * turbulence mixing rate evaluated with MaxFlameTemperature. Both divide by the fuel molar mass
 * and clamp negative rates to zero.
 */
using Insight.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.CFD
{
    /// <summary>
    /// Eddy dissipation concept (V.R. Gran, 1995)
    /// </summary>
    class EddyDissipationConcept : CombustionModel
    {
        /// <summary>
        /// Selects which rate expression runs; a value that matches neither case leaves every n.r
        /// unchanged.
        /// </summary>
        EDCVariant Variant;

        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="Simulation"></param>
        internal EddyDissipationConcept(CFDSimulation Simulation) : base(Simulation)
        {}

        internal override void CalculateReactionRate(bool applyReactantLimiter = false)
        {
            // Once any solver node holds products the flag stays true; until then both variants
            // use a seed product fraction of 0.001 so the rate is not zero at ignition.
            reactionStarted = reactionStarted || Simulation.Octree.SolverNodes.Any(n => Simulation.Settings.Fluid.GetVolumeFraction(n, Simulation.Settings.Reaction.Products) > 0);

            switch (Variant)
            {
                case EDCVariant.KFX2005: KFX2005(); break;
                case EDCVariant.FLACS: FLACS(); break;
            }

            if (applyReactantLimiter)
                ApplyReactantLimiter();
        }

        void KFX2005()
        {
            var fluid = Simulation.Settings.Fluid;
            // The reaction must be a HydrocarbonReaction; for any other type the as-cast gives
            // null and reading StoichiometricMassRatio throws.
            var reaction = Simulation.Settings.Reaction as HydrocarbonReaction;

            var tm = Simulation.TurbulenceModel;
            var nu = reaction.StoichiometricMassRatio;
            float Mf = reaction.Fuel.MolarMass;

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];
                    var YF = fluid.GetMassFraction(n, reaction.Fuel);
                    var YOX = fluid.GetMassFraction(n, reaction.Oxidant);

                    // limit is the scarcer reactant in fuel-equivalent terms, e.g. YF=0.05,
                    // YOX=0.2, nu=4 gives min(0.05, 0.05)=0.05.
                    var limit = Math.Min(YF, YOX / nu);

                    float YEPS = reactionStarted ? fluid.GetMassFraction(n, reaction.Products) : 0.001f;
                    
                    if (YF + YEPS > 1e-20)
                    {
                        // With the seed YEPS=0.001 and nu=4, YSTAR is 0.0002.
                        float YSTAR = YEPS / (1 + nu);
                        float mixingRate = tm.GetMixingRate(n, MaxFlameTemperature);

                        float CD1 = 4.6f * (float)Math.Sqrt(fluid.GetDynamicViscosity(n) * mixingRate / n.k.Value); // fast chemistry limit
                        float CD2 = 11.2f * mixingRate; // slow chemistry
                        // With YSTAR=0.0002 and limit=0.05, MIX is about 0.00398.
                        float MIX = YSTAR / (limit + YSTAR); // measure of how fast chem. reaction +ignition is

                        // If CD1*MIX exceeds 1 the denominator turns negative, and the clamp below
                        // sets the rate to zero.
                        n.r = n.rho.Value * CD2 * MIX / (1 - CD1 * MIX) / Mf;

                        if (n.r < 0)
                            n.r = 0;
                    }
                    else
                        n.r = 0;
                }
            });

            
        }

        void FLACS() //Gran thesis
        {
            var fluid = Simulation.Settings.Fluid;
            var reaction = Simulation.Settings.Reaction as HydrocarbonReaction;
            
            var tm = Simulation.TurbulenceModel;
            var nu = reaction.StoichiometricMassRatio;
            float Mf = reaction.Fuel.MolarMass;

            Parallel.ForEach(Simulation.Octree.SolverNodePartitioner, partRange =>
            {
                var eps = tm.EpsilonFunc;
                #pragma warning disable CS0219
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    var n = Simulation.Octree.SolverNodes[i];
                    var YF = fluid.GetMassFraction(n, reaction.Fuel);
                    var YOX = fluid.GetMassFraction(n, reaction.Oxidant);
                    var YEPS = reactionStarted ? fluid.GetMassFraction(n, reaction.Products) : 0.001f;
                    var limit = Math.Min(YF, YOX / nu);

                    if (YF + YEPS > 1e-20)
                    {
                        float YSTAR = YEPS / (1 + nu);
                        float mixingRate = tm.GetMixingRate(n, MaxFlameTemperature);

                        // CD1 is capped at 0.8, so f34 is at most 0.512.
                        float CD1 = Math.Min(0.8f, 2.1377f * (float)Math.Pow(fluid.GetDynamicViscosity(n) * mixingRate / n.k.Value, 0.25));
                        float f34 = Utilities.Cubed(CD1);

                        float CD2 = 2.433f * (float)Math.Sqrt(n.k.Value * mixingRate / fluid.GetDynamicViscosity(n));
                        float CD3 = f34 * CD2;

                        // Because limit is the smaller of YF and YOX/nu, MIX is at most 1 and
                        // equals 1 at stoichiometric mixture.
                        float MIX = Utilities.Squared(limit + YSTAR) / ((YF + YSTAR) * (YOX / nu + YSTAR));
                        float f = Math.Min((1 / CD1) * (YSTAR / (YSTAR + limit)), 1);
                        // When limit is zero the float division gives infinity, Min picks 1 and f2
                        // becomes 1/CD1.
                        float f2 = (1 / CD1) * Math.Min(CD1 * (YSTAR + limit) / limit, 1);
                        
                        // f2 is at most 1/CD1, so f34*f2 is at most CD1 squared (0.64); with MIX
                        // and f at most 1, the denominator stays at least 0.36.
                        n.r = n.rho.Value * CD3 * MIX * f * f2 / (1 - f34 * MIX * f * f2) / Mf;

                        if (n.r < 0)
                            n.r = 0;
                    }
                    else
                        n.r = 0;
                }
                #pragma warning restore CS0219
            });
            
        }

    }
}

/*
 * Reports the share of one fluid within a variable-composition mixture by volume, scaled by a
 * multiplier. For a single node it reads the fraction directly from the mixture. Across
 * simulations it first declares which base variables must be loaded (direct volume fractions or
 * mass fractions), then rebuilds its own values from that loaded data. GetValueFromBaseVariables
 * tries three sources in turn: an exact volume-fraction match, then a parent component that
 * contains the fluid, then a conversion from mass fractions.
 */
using Insight.Common;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Insight.CFD
{
    [Serializable]
    class VolumeFractionPostVariable : PostVariable
    {
        /// <summary>
        /// Mixture whose composition is queried; also used to match base variables and to compare
        /// for equality.
        /// </summary>
        internal VariableCompositionFluidMixture FluidMixture { get; set; }
        internal Fluid Fluid { get; set; }
        internal VolumeFractionPostVariable(VariableCompositionFluidMixture mixture, Fluid fluid, float multiplier, string name, string unit)
        {
            FluidMixture = mixture;
            Multiplier = multiplier;
            Fluid = fluid;
            Name = name;
            UnitString = unit;
        }
        /// <summary>
        /// Raw fraction from the mixture times Multiplier; a multiplier of 100 turns 0.25 into 25.
        /// </summary>
        internal override float GetValue(CFDNode node)
        {
            return Multiplier * FluidMixture.GetVolumeFraction(node, Fluid);
        }
        internal override float GetMinValue(CFDSimulation simulation)
        {
            // Lower bound is fixed at zero whatever the simulation.
            return 0;
        }
        /// <summary>
        /// Upper bound is the largest fraction found among scalar assignments and inflows, times
        /// Multiplier. Example: an assigned fluid holding 0.5 of Fluid with scalar maximum 0.8
        /// gives 0.4; an inflow holding 0.6 raises it to 0.6; with multiplier 100 the result is 60.
        /// </summary>
        internal override float GetMaxValue(CFDSimulation simulation)
        {
            float max = 0f;
            if (simulation.MultiComponentScalarAssignments != null)
            {
                foreach (KeyValuePair<Fluid, Scalar> pair in simulation.MultiComponentScalarAssignments)
                {
                    if (pair.Key.Contains(Fluid))
                    {
                        // The assigned fluid's own fraction of Fluid is weighted by the scalar's
                        // highest value, since the scalar sets how much of that fluid is present.
                        float testValue = pair.Key.GetVolumeFraction(null, Fluid) * simulation.GetMaxValue(pair.Value);
                        if (testValue > max) { max = testValue; }
                    }
                }
            }
            if (simulation.AssociatedWrapper.Inflows != null)
            {
                // DefaultIfEmpty keeps Max from throwing when no inflows expand.
                float testMax = Inflow.ExpandList(simulation.AssociatedWrapper.Inflows).Select(inf => inf.Fluid.GetVolumeFraction(null, Fluid)).DefaultIfEmpty(0f).Max();
                if (testMax > max) { max = testMax; }
            }
            return Multiplier * max;

        }

        /// <summary>
        /// Chooses base variables for one wrapper, in order: a direct volume fraction of Fluid, a
        /// volume fraction of the top-level component holding Fluid, or else the mass fractions. A
        /// settings fluid that is not a variable-composition mixture fails both tests and falls
        /// through to mass fractions.
        /// </summary>
        internal override List<PostVariable> GetMinimalBaseVariables(CFDSimulationWrapper wrapper)
        {
            List<PostVariable> vars = new List<PostVariable>();
            VariableCompositionFluidMixture mixture = wrapper.Settings.Fluid as VariableCompositionFluidMixture;
            if (FluidIsSharedWithMultipleComponents(mixture))
            {
                // Multiplier 100 stores the base data in percent; GetValueFromBaseVariables
                // divides it back out.
                vars.Add(new VolumeFractionPostVariable(mixture, Fluid, 100f, Fluid.Name + " Volume Fraction", "%vol"));
            }
            else if (FluidTopLevelRequiresVolumeFraction(mixture))
            {
                // First throws if no component equals or contains Fluid.
                Fluid topFluid = mixture.Components.First(c => c.Equals(Fluid) || c.Contains(Fluid));
                vars.Add(new VolumeFractionPostVariable(mixture, topFluid, 100f, topFluid.Name + " Volume Fraction", "%vol"));
            }
            else
            {
                vars.AddRange(MassFractionPostVariable.GetDistinctBaseMassFractionVariables(wrapper));
            }
            return vars;
        }

        internal override List<PostVariable> GetMinimalBaseVariables(List<CFDSimulationWrapper> wrappers)
        {
            List<PostVariable> vars = new List<PostVariable>();
            
            //grab all unique mixtures containing the Fluid.

            List<VariableCompositionFluidMixture> mixtures = wrappers.Where(w => w.Settings.Fluid is VariableCompositionFluidMixture && w.Settings.Fluid.Contains(Fluid))
                .Select(w => w.Settings.Fluid as VariableCompositionFluidMixture).Distinct().ToList();

            //now split the mixtures into their own categories:
            //primary = shares the FluidChosen with more than one component
            //secondary = mixtures with more than two components

            List<VariableCompositionFluidMixture> primary = mixtures.Where(f => FluidIsSharedWithMultipleComponents(f)).ToList();
            // Excluding primary first places each mixture in exactly one of the three groups.
            List<VariableCompositionFluidMixture> secondary = mixtures.Except(primary).Where(f => FluidTopLevelRequiresVolumeFraction(f)).ToList();
            // Tertiary mixtures have at most two components and no shared Fluid; they are solved
            // from mass fractions, each mapped back to the first wrapper using that mixture.
            List<VariableCompositionFluidMixture> tertiary = mixtures.Except(primary).Except(secondary).ToList();

            //primary mixtures
            vars.AddRange(primary.Select(mix => new VolumeFractionPostVariable(mix, Fluid, 100f, Fluid.Name + " Volume Fraction", "%vol")));
            //secondary mixtures
            vars.AddRange(secondary.SelectMany(mix => mix.Components.Where(c => c.Contains(Fluid)).Select(c => new VolumeFractionPostVariable(mix, c, 100f, c.Name + " Volume Fraction", "%vol"))));
            //tertiary mixtures
            vars.AddRange(MassFractionPostVariable.GetDistinctBaseMassFractionVariables(tertiary.Select(f => wrappers.First(w => w.Settings.Fluid.Equals(f))).ToList()));

            //clean up list
            return PostVariable.GetDistinctVariables(vars);
        }

        /// <summary>
        /// True only for a variable-composition mixture whose shared components include Fluid
        /// itself.
        /// </summary>
        internal bool FluidIsSharedWithMultipleComponents(Fluid mixture)
        {
            return mixture is VariableCompositionFluidMixture && (mixture as VariableCompositionFluidMixture).GetSharedComponents().Any(c => c.Equals(Fluid));
        }

        /// <summary>
        /// True only for a variable-composition mixture with more than two components.
        /// </summary>
        internal bool FluidTopLevelRequiresVolumeFraction(Fluid mixture)
        {
            return mixture is VariableCompositionFluidMixture && (mixture as VariableCompositionFluidMixture).Components.Length > 2;
        }

        /// <summary>
        /// Row t of every array is read as the data of wrappers[t]. Rows for wrappers whose fluid
        /// is not a variable-composition mixture containing Fluid stay null.
        /// </summary>
        internal override float?[,] GetValueFromBaseVariables(Dictionary<PostVariable, float?[,]> baseData, List<CFDSimulationWrapper> wrappers)
        {
            // Dimensions come from the first entry, so baseData must be non-empty.
            int timesteps = baseData.First().Value.GetLength(0);
            int nodes = baseData.First().Value.GetLength(1);
            float?[,] values = new float?[timesteps, nodes];
            float denominator = 0f;
            float quantity = 0f;
            float nMols;
            List<float> volumeFractions;
            List<VolumeFractionPostVariable> vfracs = baseData.Keys.Where(pv => pv is VolumeFractionPostVariable).Select(pv => pv as VolumeFractionPostVariable).ToList();
            List<MassFractionPostVariable> mfracs = baseData.Keys.Where(pv => pv is MassFractionPostVariable).Select(pv => pv as MassFractionPostVariable).ToList();
            for (int t = 0; t < wrappers.Count; t++)
            {
                VariableCompositionFluidMixture wrapperFluid = wrappers[t].Settings.Fluid as VariableCompositionFluidMixture;
                if (wrapperFluid != null && wrapperFluid.Contains(Fluid))
                {
                    // Exact match: a stored volume fraction of this same fluid in this same
                    // mixture.
                    VolumeFractionPostVariable VFract = vfracs.FirstOrDefault(pv => pv.FluidMixture.Equals(wrapperFluid) && pv.Fluid.Equals(Fluid));
                    if (VFract != null)
                    {
                        float?[,] data = baseData[VFract];
                        if (AnyGoodValues(data, t))
                        {
                            bool allGood = true;
                            for (int n = 0; n < nodes; n++)
                            {
                                // Rescales between multipliers: stored 40 with base multiplier 100
                                // and this Multiplier 1 gives 0.4.
                                values[t, n] = Multiplier / VFract.Multiplier * data[t, n];
                                // Any null node marks the row incomplete, so the next sources run
                                // but only fill nodes still null.
                                if (!data[t, n].HasValue) { allGood = false; }
                            }
                            //stop here because we already found an exact match
                            if (allGood) { continue; }
                        }
                    }

                    //shared component, not as a top level variable component
                    VolumeFractionPostVariable sharedVFract = vfracs.FirstOrDefault(pv => pv.FluidMixture.Equals(wrapperFluid) && pv.Fluid is FluidMixture && (pv.Fluid as FluidMixture).Contains(Fluid));
                    // Fallback: a stored fraction of a parent mixture component that contains
                    // Fluid.
                    if (sharedVFract != null)
                    {
                        float?[,] data = baseData[sharedVFract];
                        if (AnyGoodValues(data, t))
                        {
                            bool allGood = true;
                            // Share of Fluid inside that parent. Example: parent stored as 50
                            // (multiplier 100), Fluid is 0.3 of the parent, Multiplier 1, giving
                            // 1/100 × 0.3 × 50 = 0.15.
                            float sharedFrac = sharedVFract.Fluid.GetVolumeFraction(null, Fluid);
                            for (int n = 0; n < nodes; n++)
                            {
                                if (!values[t, n].HasValue)
                                {
                                    values[t, n] = Multiplier / sharedVFract.Multiplier * sharedFrac * data[t, n];
                                    if (!data[t, n].HasValue) { allGood = false; }
                                }
                            }
                            //stop here because we already found exact matches
                            if (allGood) { continue; }
                        }
                    }

                    // Slot 0 is a fresh array for the first component, which is not loaded but
                    // computed as the remainder. Later slots are added only when a matching
                    // mass-fraction variable is found, so a count short of the component total
                    // means data is missing and this step is skipped.
                    List<float?[,]> massFractionData = new List<float?[,]>(wrapperFluid.Components.Length) { new float?[timesteps, nodes] };
                    //component must be something we need to solve from mass fractions
                    for (int c = 1; c < wrapperFluid.Components.Length; c++)
                    {
                        MassFractionPostVariable Mfract = mfracs.FirstOrDefault(pv => pv.Fluid.Equals(wrapperFluid.Components[c]));
                        if (Mfract != null && baseData.ContainsKey(Mfract)) { massFractionData.Add(baseData[Mfract]); }
                    }
                    //we have all mass fraction data, solve for the volume fraction
                    if (massFractionData.Count == wrapperFluid.Components.Length)
                    {
                        //primary fluid is calculated as the remainder/difference in mass fraction
                        //subtract the other components from 100%
                        for (int n = 0; n < nodes; n++)
                        {
                            // Row t of slot 0 becomes 100 minus the other components; others at 30
                            // and 20 give 50. A null in any of them makes the remainder null.
                            float?[,] area = massFractionData[0];
                            area[t, n] = 100;
                            for (int m = 1; m < wrapperFluid.Components.Length; m++)
                            {
                                area[t, n] -= massFractionData[m][t, n];
                            }
                        }

                        // Fraction of Fluid inside each component, in component order, to weight
                        // the mole counts.
                        volumeFractions = wrapperFluid.Components.Select(c => c.GetVolumeFraction(null, Fluid)).ToList();
                        for (int n = 0; n < nodes; n++)
                        {
                            //skip nodes that already have a value

                            if (values[t, n].HasValue) { continue; }

                            quantity = 0f;
                            denominator = 0f;
                            for (int m = 0; m < wrapperFluid.Components.Length; m++)
                            {
                                float? component = massFractionData[m][t, n];
                                // Percent is turned into a fraction and divided by molar mass to
                                // give moles per unit mass; null mass fractions count as zero
                                // moles.
                                nMols = (component.HasValue ? component.Value * 0.01f : 0f) / wrapperFluid.Components[m].MolarMass;
                                quantity += volumeFractions[m] * nMols;
                                denominator += nMols;
                            }
                            // Mole-weighted average of the component fractions. Example: mass
                            // fractions 50 and 50, molar masses 2 and 32, Fluid fractions 1 and 0
                            // give moles 0.25 and 0.015625, so 0.25 / 0.265625 ≈ 0.94 times
                            // Multiplier. A zero denominator leaves the node null.
                            if (denominator > 0) { values[t, n] = Multiplier * quantity / denominator; }
                        }
                    }

                }
            }
            return values;

        }
        /// <summary>
        /// Steady simulations are always valid. Transient ones are valid only if some scalar saved
        /// at transient steps is assigned to a multicomponent fluid.
        /// </summary>
        internal override bool IsValid(CFDSimulationWrapper wrapper, float time)
        {
            if (wrapper.Simulation.IsTransient)
            {

                if (wrapper.Settings.TransientSaveScalars != null)
                {
                    foreach (Scalar s in wrapper.Settings.TransientSaveScalars)
                    {
                        if (wrapper.Simulation.MultiComponentScalarAssignments != null && wrapper.Simulation.MultiComponentScalarAssignments.ContainsValue(s)) { return true; }
                    }
                }
                return false;
            }
            else { return true; }
        }
        /// <summary>
        /// Hashes names and numeric settings rather than object references, so equal-looking
        /// variables collide into the same bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Common.Utilities.GetHashCode(23, new object[] { FluidMixture.Name, Fluid.Name, Name, BaseScalar,
                Multiplier, AddFloat, Power, UnitString  });
        }
        /// <summary>
        /// Equal when multiplier and fluid match and the mixtures share a composition, even if they
        /// are different objects.
        /// </summary>
        internal override bool EqualValueFuncs(PostVariable another)
        {
            return another is VolumeFractionPostVariable && Multiplier == another.Multiplier
                && Fluid.Equals((another as VolumeFractionPostVariable).Fluid)
                && FluidMixture.HasSameComposition((another as VolumeFractionPostVariable).FluidMixture);
        }
    }
}

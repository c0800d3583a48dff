/*
 * Models a gas mixture as one Fluid whose bulk properties are blended from its component fluids.
 * The constructor stores the components and their volume fractions, builds the formula text, then
 * calls CalcProperties. CalcProperties first turns volume fractions into mass fractions using
 * molar masses. It then blends transport and thermal properties by mass fraction, and flammability
 * limits by reciprocal volume-weighted sums. Temperature-dependent queries apply the same weights
 * when called, and subsets such as hydrocarbons or inerts come from flattening nested mixtures and
 * rescaling. Components, VolumeFractions and MassFractions are read as parallel arrays, and
 * assigning them through their setters does not recompute the derived properties.
 */
using System;
using System.Collections.Generic;
using Insight.Octrees;
using System.Linq;
using System.ComponentModel;

namespace Insight.CFD
{
    /// <summary>
    /// A mixture of gasses which can be modeled as a single gas with properties calculated via inter-polation between the properties of the pure compoenents modeling the mixture.
    /// </summary>
    [Serializable]
    [DisplayName("Gas Mixture")]
    public class FluidMixture : Fluid
    {
        #region Properties

        /// <summary>
        /// The component gasses contained in the mixture
        /// </summary>
        public Fluid[] Components { get; set; }
        /// <summary>
        /// The volume fractions associated with the component gasses (i.e. volume % of mixture)
        /// </summary>
        public Common.Units.VolumeFraction[] VolumeFractions { get; set; }
        /// <summary>
        /// The mass fractions associated with each component gas.
        /// </summary>
        public float[] MassFractions { get; set; }
        /// <summary>
        /// The number of component gasses in the mixture.
        /// </summary>
        public int NumComponents { get; set; }
        /// <summary>
        /// A string representation of the components and volume fractions in the mixture.
        /// </summary>
        public string ComponentString
        {
            get
            {
                List<string> components = new List<string>(Components.Length);
                // Reads VolumeFractions at each component index, so it needs at least as many
                // fractions as components; two components give text like "A (f0), B (f1)".
                for (int n = 0; n < Components.Length; n++)
                    components.Add(Components[n].Name + " (" + VolumeFractions[n].ToNeatString() + ")");
                return String.Join(", ", components);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a blank/empty FluidMixture.
        /// </summary>
        internal FluidMixture() { }
        /// <summary>
        /// Creates a blank/empty FluidMixture with a specified name.
        /// </summary>
        /// <param name="name">The name of the FluidMixture</param>
        internal FluidMixture(string name) : this(name, new List<Fluid>(), new List<Common.Units.VolumeFraction>()) { }

        /// <summary>
        /// Creates a copy of another FluidMixture object.
        /// </summary>
        /// <param name="another"></param>
        internal FluidMixture(FluidMixture another) : this(another.Name + " (copy)", another.Components.ToList(), another.VolumeFractions.ToList()) { }


        /// <summary>
        /// Creates a FluidMixture of a single component gas.
        /// </summary>
        /// <param name="name">The name of the FluidMixture</param>
        /// <param name="fluid">The component gas</param>
        internal FluidMixture(string name, Fluid fluid) : this(name, new List<Fluid>(1) { fluid }, new List<Common.Units.VolumeFraction>(1) { new Common.Units.VolumeFraction(1, Common.Units.VolumeFractionUnit.percentVolume) }) { }

        /// <summary>
        /// Wraps each raw float using the VolumeFraction constructor that takes only a value, then
        /// defers to the main constructor.
        /// </summary>
        internal FluidMixture(string name, List<Fluid> fluids, List<float> volumeFractions) : this(name, fluids, volumeFractions.Select(vf => new Common.Units.VolumeFraction(vf)).ToList()) { }

        /// <summary>
        /// Creates a FluidMixture composed of the specified component gasses in the specified volume fractions.
        /// </summary>
        /// <param name="name">The name of the FluidMixture</param>
        /// <param name="fluids">The component gasses</param>
        /// <param name="volumeFractions">The volume fractions of the gasses</param>
        internal FluidMixture(string name, List<Fluid> fluids, List<Common.Units.VolumeFraction> volumeFractions)
        {
            Name = name;
            // The component count comes from the fluid list only; the loops below index
            // volumeFractions by this count, so that list must be at least as long.
            NumComponents = fluids.Count;
            Components = new Fluid[NumComponents];
            VolumeFractions = new Common.Units.VolumeFraction[NumComponents];
            Components = fluids.ToArray();
            VolumeFractions = volumeFractions.ToArray();
            // The formula is built only after both arrays are assigned, because FormulaString
            // reads them. CalcProperties runs last because it needs both arrays and fills in
            // MassFractions.
            Formula = FormulaString();
            CalcProperties();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Produces "fraction formula" pairs joined by ", ". The separator becomes non-empty from
        /// the second entry onward, so the first entry has no leading comma. An empty mixture
        /// yields "".
        /// </summary>
        internal string FormulaString()
        {
            string txt = "";
            string sep = "";
            for (int n = 0; n < NumComponents; n++)
            {
                if (n == 1) sep = ", ";
                txt += sep + VolumeFractions[n].ToNeatString() + " " + Components[n].Formula;
            }
            return txt;
        }

        /// <summary>
        /// Calculates the properties of a gas mixture.
        /// </summary>
        internal override void CalcProperties()
        {
            // Must run first: every weighted sum in the next loop reads MassFractions.
            CalculateMassFractions();

            // Accumulated properties are zeroed so that a repeated call does not add onto earlier
            // results.
            MolecularViscosity = 0;
            Conductivity = 0;
            Cp = 0;
            MolarMass = 0;
            float oneOverMM = 0;
            float hof = 0;
            float hc = 0;

            for (int n = 0; n < NumComponents; n++)
            {
                MolecularViscosity += MassFractions[n] * Components[n].MolecularViscosity;
                Conductivity += MassFractions[n] * Components[n].Conductivity;
                Cp += MassFractions[n] * Components[n].Cp;
                // Molar mass is the mass-weighted harmonic mean, 1/M = Σ w_i/M_i. For equal masses
                // of M = 2 and M = 32, 1/M = 0.25 + 0.015625, so M ≈ 3.76.
                oneOverMM += MassFractions[n] / Components[n].MolarMass;
                hof += Components[n].HeatOfFormation * MassFractions[n];
                hc += Components[n].HeatOfCombustion * MassFractions[n];
            }
            HeatOfFormation = hof;
            HeatOfCombustion = hc;
            MolarMass = 1 / oneOverMM;
            // CalcDensity is only called when the mixture has components; an empty mixture keeps
            // the zero MolecularViscosity.
            DynamicViscosity = (NumComponents > 0) ? MolecularViscosity / CalcDensity() : MolecularViscosity;
            Cv = Cp - Rm;

            float lflinv = 0;
            float uflinv = 0;
            float stoichinv = 0;

            // Flammability limits use Le Chatelier mixing, 1/L = Σ x_i/L_i, over components whose
            // limit is positive; the rest add nothing. With x = 0.5 and 0.5 and LFLs of 0.05 and
            // 0.04, the sum is 10 + 12.5 = 22.5, so LFL ≈ 0.044.
            for (int n = 0; n < NumComponents; n++)
            {
                if (Components[n].LFL.Value > 0) lflinv += VolumeFractions[n].Value / Components[n].LFL.Value;
                if (Components[n].UFL.Value > 0) uflinv += VolumeFractions[n].Value / Components[n].UFL.Value;
                if (Components[n].StoichiometricConcentration.Value > 0) stoichinv += VolumeFractions[n].Value / Components[n].StoichiometricConcentration.Value;
            }
            // If no component has a positive limit, the reciprocal sum stays 0 and the limit is
            // set to 0 instead of dividing.
            LFL = new Common.Units.VolumeFraction((lflinv > 0) ? 1f / lflinv : 0, Common.Units.VolumeFractionUnit.percentVolume);
            UFL = new Common.Units.VolumeFraction((uflinv > 0) ? 1f / uflinv : 0, Common.Units.VolumeFractionUnit.percentVolume);
            StoichiometricConcentration = new Common.Units.VolumeFraction((stoichinv > 0) ? 1f / stoichinv : 0, Common.Units.VolumeFractionUnit.percentVolume);
            // Inert dilution can push the reciprocal sum below 1. For example, 0.2 of a fuel with
            // LFL 0.4 gives 0.5, hence 2, which is capped here at 1.
            if (LFL > 1) LFL.Value = 1;
            if (UFL > 1) UFL.Value = 1;
            if (StoichiometricConcentration > 1) StoichiometricConcentration.Value = 1;

            // True only when every component has a known stoichiometry; an empty component array
            // gives true.
            StoichiometricKnown = Components.All(c => c.StoichiometricKnown);
        }

        /// <summary>
        /// Same mass-fraction weighting as CalcProperties, but each component's Cp is evaluated at
        /// the given temperature; the local variable shadows the Cp property.
        /// </summary>
        internal override float GetCp(float temperature)
        {
            float Cp = 0;
            for (int n = 0; n < NumComponents; n++)
            {
                Cp += MassFractions[n] * Components[n].GetCp(temperature);
            }
            return Cp;
        }

        internal override float GetHeatOfVaporization(float temperature)
        {
            throw new NotImplementedException("Heat of Vaporization not implemented for fluid mixtures");
        }

        internal override float GetLiquidCp(float temperature)
        {
            float Cp = 0;
            for (int n = 0; n < MassFractions.Length; n++)
            {
                Cp += MassFractions[n] * Components[n].GetLiquidCp(temperature);
            }
            return Cp;
        }

        /// <summary>
        /// Weighted by volume fraction, unlike the Cp and viscosity blends, which use mass
        /// fraction.
        /// </summary>
        internal override float MaxRegressionRate(float temperature)
        {
            float mrr = 0;
            for (int n = 0; n < VolumeFractions.Length; n++)
            {
                mrr += VolumeFractions[n].Value * Components[n].MaxRegressionRate(temperature);
            }
            return mrr;
        }

        /// <summary>
        /// Also volume-fraction weighted, with each component's rate taken at the same temperature
        /// and diameter.
        /// </summary>
        internal override float BurningRate(float temperature, float diameter)
        {
            float br = 0;
            for (int n = 0; n < VolumeFractions.Length; n++)
            {
                br += VolumeFractions[n].Value * Components[n].BurningRate(temperature, diameter);
            }
            return br;
        }

        internal override float GetDensity(CFDNode node, float pressure, float temperature)
        {
            // base implementation
            return base.GetDensity(node, pressure, temperature);
        }

        /// <summary>
        /// Takes a mass-weighted harmonic mean over only the components with liquid data,
        /// renormalised by their combined mass fraction. Mass fractions 0.5 and 0.5 with densities
        /// 500 and 1000 give 1 / 0.0015 ≈ 667; if only the first had data, the result is 500.
        /// </summary>
        internal override float GetLiquidDensity(float temperature)
        {
            float num = 0;
            float denom = 0;
            for (int n = 0; n < Components.Length; n++)
            {
                if (Components[n].HasLiquidData)
                {
                    num += MassFractions[n];
                    denom += MassFractions[n] / Components[n].GetLiquidDensity(temperature);
                }
            }
            return num / denom;
        }

        internal override float GetVolumeFraction(CFDNode node, Fluid component)
        {
            // Uses the overridden Equals, so this also returns 1 for a plain fluid when the
            // mixture's only component equals it.
            if (component.Equals(this))
            {
                return 1;
            }
            else
            {
                // Searches direct components only and returns the first match; fluids inside
                // nested mixtures are not found and give 0. The node argument is not used.
                for (int n = 0; n < Components.Length; n++)
                {
                    if (Components[n].Equals(component)) return VolumeFractions[n].Value;
                }
                return 0;
            }
        }

        internal override float GetMassFraction(CFDNode node, Fluid component)
        {
            if (component.Equals(this))
            {
                return 1;
            }
            else
            {
                // Same lookup as GetVolumeFraction, returning the stored mass fraction instead.
                for (int n = 0; n < Components.Length; n++)
                {
                    if (Components[n].Equals(component)) return MassFractions[n];
                }
                return 0;
            }
        }

        /// <summary>
        /// Mass share is proportional to volume fraction times molar mass. For a 50/50 mix with
        /// molar masses 2 and 32, the masses are 1 and 16, giving 1/17 ≈ 0.059 and 16/17 ≈ 0.941.
        /// The array is reallocated on each call.
        /// </summary>
        internal void CalculateMassFractions()
        {
            int numcomps = NumComponents;
            MassFractions = new float[numcomps];
            float[] masses = new float[numcomps];
            float totalmass = 0;
            for (int n = 0; n < numcomps; n++)
            {
                masses[n] = VolumeFractions[n] * Components[n].MolarMass;
                totalmass += masses[n];
            }
            for (int n = 0; n < numcomps; n++)
            {
                MassFractions[n] = masses[n] / totalmass;
            }
        }

        /// <summary>
        /// Concatenates each component's own GetAllComponents result in component order, keeping
        /// repeats.
        /// </summary>
        internal override List<Fluid> GetAllComponents()
        {
            List<Fluid> allComponents = new List<Fluid>();
            foreach (var component in Components)
            {
                allComponents.AddRange(component.GetAllComponents());
            }
            return allComponents;
        }

        /// <summary>
        /// Fractions come from this mixture's volume fractions, times those of nested mixtures, and
        /// are rescaled to sum to 1 for the subset. Returns null when no component matches.
        /// </summary>
        private FluidMixture GetComponents(Func<Fluid, bool> func, string suffix = "Components")
        {
            var allFluids = new List<Fluid>();
            var allValues = new List<float>();
            // Starts at scale 1, so top-level fractions are kept as they are and only nested ones
            // are multiplied down.
            CollectLeafFractions(1f, allFluids, allValues);
            var fluids = new List<Fluid>();
            var fractions = new List<Common.Units.VolumeFraction>();
            for (int i = 0; i < allFluids.Count; i++)
            {
                if (func(allFluids[i]))
                {
                    fluids.Add(allFluids[i]);
                    fractions.Add(new Common.Units.VolumeFraction(allValues[i]));
                }
            }
            if (fluids.Count > 0)
            {
                var sum = fractions.Sum(vf => vf.Value);
                // Rescales the selected subset to sum to 1; selected leaves of 0.3 and 0.1 (sum
                // 0.4) become 0.75 and 0.25. This changes the VolumeFraction objects created just
                // above.
                fractions.ForEach(vf => vf.Value /= sum);
                // An empty suffix leaves the name unchanged; otherwise ": suffix" is appended.
                return new FluidMixture(Name + (!String.IsNullOrEmpty(suffix) ? ": " + suffix : ""), fluids, fractions);
            }
            return null;
        }

        /// <summary>
        /// Walks the component tree depth-first and multiplies fractions along the way. If a
        /// sub-mixture makes up 0.4 and contains 0.5 of X, X is recorded as 0.2. Leaves are
        /// appended in traversal order.
        /// </summary>
        private void CollectLeafFractions(float scale, List<Fluid> fluids, List<float> fractions)
        {
            for (int n = 0; n < Components.Length; n++)
            {
                if (Components[n] is FluidMixture sub)
                {
                    sub.CollectLeafFractions(scale * VolumeFractions[n].Value, fluids, fractions);
                }
                else
                {
                    fluids.Add(Components[n]);
                    fractions.Add(scale * VolumeFractions[n].Value);
                }
            }
        }

        internal override FluidMixture GetHydrocarbons()
        {
            // When every flattened component is a hydrocarbon, the subset is the whole mixture, so
            // no suffix is added to the name.
            return GetComponents(f => f.IsHydrocarbon, GetAllComponents().All(f => f.IsHydrocarbon) ? "" : "Hydrocarbons");
        }

        internal override FluidMixture GetInerts()
        {
            // Inerts are the components that are not hydrocarbons and are neither the O2 nor the
            // Air fluid, compared with Equals.
            return GetComponents(f => !f.IsHydrocarbon && !f.Equals(O2) && !f.Equals(Air), "Inerts");
        }

        /// <summary>
        /// Averages carbon and hydrogen counts by volume, using only components that report both
        /// counts as positive, then divides by their combined fraction. For 0.5 of a C1H4 fluid
        /// plus 0.5 of an inert, this gives C = 1 and H = 4. It returns false when no component
        /// qualifies.
        /// </summary>
        internal override bool GetCH(out float C, out float H)
        {
            C = 0;
            H = 0;
            float volume = 0;
            for (int i = 0; i < Components.Length; i++)
            {
                Components[i].GetCH(out float c, out float h);
                if (c > 0 && h > 0)
                {
                    C += c * VolumeFractions[i].Value;
                    H += h * VolumeFractions[i].Value;
                    volume += VolumeFractions[i].Value;
                }
            }
            if (volume > 0)
            {
                C /= volume;
                H /= volume;
            }
            return volume > 0;
        }

        internal override float GetOverlappingMassFraction(Fluid fluid)
        {
            // For a mixture argument, sums this mixture's mass fractions of each of that mixture's
            // direct components.
            if (fluid is FluidMixture mixture)
                return mixture.Components.Sum(f => GetMassFraction(null, f));
            return GetMassFraction(null, fluid);
        }

        internal override bool CanBeLiquified(float temperature)
        {
            // Any component that cannot liquefy makes the mixture unable to; an empty mixture
            // gives true.
            return Components.All(f => f.CanBeLiquified(temperature));
        }

        internal override bool Contains(Fluid fluid)
        {
            // Searches recursively, because each component's own Contains is asked in turn.
            return this.Equals(fluid) || Components.Any(c => c.Contains(fluid));
        }

        public override string ToString()
        {
            return Name + " (Multi-Component)";
        }

        public override bool Equals(object obj)
        {
            if (obj is FluidMixture)
            {
                FluidMixture o = obj as FluidMixture;
                // Equality depends on order: components and their exact float mass fractions must
                // match position by position.
                if (Components.Length != o.Components.Length)
                    return false;
                for (int n = 0; n < Components.Length; n++)
                {
                    if (!Components[n].Equals(o.Components[n]) || MassFractions[n] != o.MassFractions[n])
                        return false;
                }
                return true;
            }
            // A non-mixture fluid counts as equal only when this mixture has exactly one component
            // equal to it.
            return obj is Fluid && Components.Length == 1 && Components[0].Equals(obj as Fluid);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}

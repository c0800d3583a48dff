/*
 * Models a fluid whose composition changes from node to node in a CFD simulation. Components are
 * collected from the associated simulation (a fire reaction or a set of inflows) or from a given
 * inflow list, then deduplicated. Each component is linked to a transported scalar through the
 * simulation's MultiComponentScalarAssignments. Node-based getters read every component's scalar
 * at the node and blend per-component properties by those weights, and volume fractions first
 * convert the scalars to moles. Component order matters: index 0 acts as the base fluid, and
 * GetScalarAssignments hands out consecutive scalars by index, so Components and the wrapper must
 * both be set before any node query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Insight.Common;
using Insight.Common.Units;
using Insight.Octrees;

namespace Insight.CFD
{
    /// <summary>
    /// Gas mixture for combusting simulations with concentration-based fluids.
    /// </summary>
    [Serializable, DisplayName("Variable Composition Gas Mixture")]
    class VariableCompositionFluidMixture : Fluid
    {
        #region Private Variables
        /// <summary>
        /// Not serialized, so after deserialization this stays null until reassigned; every
        /// node-based getter dereferences it through AssociatedSimulationWrapper.
        /// </summary>
        [field: NonSerialized()]
        CFDSimulationWrapper associatedSimulationWrapper;
        #endregion

        #region Public Variables
        /// <summary>
        /// Array of components contained in the mixture.
        /// </summary>
        internal Fluid[] Components { get; set; }

        public CFDSimulationWrapper AssociatedSimulationWrapper { get => associatedSimulationWrapper; set => associatedSimulationWrapper = value; }

        /// <summary>
        /// True when any component reports itself combustible; a mixture whose Components is still
        /// null counts as not combustible.
        /// </summary>
        internal override bool IsCombustible
        {
            get
            {
                if (Components != null)
                {
                    return Components.Any(c => c.IsCombustible);
                }

                return false;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves Components null; call SetComponents(List&lt;Inflow&gt;) or assign Components
        /// before using any getter.
        /// </summary>
        internal VariableCompositionFluidMixture() : base()
        {

        }
        internal VariableCompositionFluidMixture(CFDSimulationWrapper associatedSimulation)
        {
            // Must be assigned before SetComponents, which reads the wrapper to decide which
            // fluids to gather.
            AssociatedSimulationWrapper = associatedSimulation;
            SetComponents();
        }

        void SetComponents()
        {
            List<Fluid> components = new List<Fluid>();
            // Fire case order is ventilation fluid, fuel, optional inerts, oxidant, products.
            // Every entry equal to Air is then removed and N2 is put at index 0, so N2 becomes the
            // base. For example, ventilation Air, fuel F, oxidant Air and products P end up as
            // [N2, F, P]. If the wrapper matches neither branch, Components ends up empty.
            if (AssociatedSimulationWrapper is FireSimulation && AssociatedSimulationWrapper.Settings.Reaction != null)
            {
                FireSimulation firesim = AssociatedSimulationWrapper as FireSimulation;
                components.Add(firesim.AssociatedVentilationSimulation.Settings.Fluid);
                components.Add(firesim.Settings.Reaction.Fuel);
                if (firesim.Settings.Reaction.Inerts != null)
                {
                    components.Add(firesim.Settings.Reaction.Inerts);
                }

                components.Add(firesim.Settings.Reaction.Oxidant);
                components.Add(firesim.Settings.Reaction.Products);
                components.RemoveAll(f => f.Equals(Fluid.Air));
                components.Insert(0, Fluid.N2);
            }
            else if (AssociatedSimulationWrapper is InflowSimulation)
            {
                InflowSimulation isim = AssociatedSimulationWrapper as InflowSimulation;
                components.Add(isim.AssociatedVentilationSimulation.Settings.Fluid);
                // Adds each inflow's fluid from the expanded inflow list after the ventilation
                // fluid, so the ventilation fluid stays first.
                components.AddRange(Inflow.ExpandList(isim.Inflows).Select(inf => inf.Fluid));
            }
            FluidComparer comparer = new FluidComparer();
            // Distinct keeps the first occurrence in order, so the base fluid added first keeps
            // index 0. Duplicates must go because GetScalarAssignments uses each fluid as a
            // dictionary key.
            Components = components.Distinct(comparer).ToArray();
        }

        internal void SetComponents(List<Inflow> inflows)
        {
            // Air is always the base at index 0, followed by each inflow fluid with duplicates
            // dropped; an empty inflow list gives just [Air].
            List<Fluid> components = new List<Fluid>() { Fluid.Air };
            components.AddRange(inflows.Select(inf => inf.Fluid));
            FluidComparer comparer = new FluidComparer();
            Components = components.Distinct(comparer).ToList().ToArray();
        }

        #endregion

        #region Property Methods
        /// <summary>
        /// Scalar-weighted sum of a component property, Σ scalar_i × property_i, with no
        /// normalisation by the scalar total. For example, scalars 0.7 and 0.3 with properties 1.0
        /// and 2.0 give 0.7 + 0.6 = 1.3.
        /// </summary>
        internal float CalcProperty(CFDNode node, Func<Fluid, float> getProperty)
        {
            float value = 0;
            Fluid component;
            Scalar scalar;
            float scalarValue;
            var scalars = AssociatedSimulationWrapper.Simulation.MultiComponentScalarAssignments;
            for (int i = 0; i < Components.Length; i++)
            {
                component = Components[i];
                scalar = scalars[component];
                scalarValue = CFDSimulation.GetScalarValue[scalar].Invoke(node);
                value += scalarValue * getProperty(component);
            }
            return value;
        }

        internal override List<Fluid> GetAllComponents()
        {
            // Deduplicates with Fluid's own equality, not the FluidComparer used when the
            // components were set.
            return GetFullComponentList().Distinct().ToList();
        }

        /// <summary>
        /// Returns a list of fluids that are directly contained in this mixture, and indirectly if component is a mixture.
        /// </summary>
        /// <returns></returns>
        internal List<Fluid> GetFullComponentList()
        {
            List<Fluid> components = new List<Fluid>();
            components.AddRange(Components);
            // Keeps repeats on purpose: a mixture component appears itself and again through its
            // subcomponents, and GetSharedComponents and HasSharedComponents count these repeats.
            components.AddRange(Components.Where(c => c is FluidMixture).SelectMany(c => c.GetAllComponents())); //Add components of mixture components
            return components;
        }

        internal List<Fluid> GetSharedComponents()
        {
            // With Air as base plus a single other fluid, Air is shared only if the second fluid
            // contains it. Air itself is a direct component, so the count-based path would not see
            // it inside the other fluid.
            if (Components.Length == 2 && Components[0].Equals(Fluid.Air))
            {
                if (!Components[1].Contains(Fluid.Air))
                    return new List<Fluid>();
                return new List<Fluid> { Fluid.Air };
            }
            else if (Components.Length > 1)
            {
                // Returns fluids listed more than once in the full list. For example, components
                // [A, M], where M is a mixture of A and B, give [A, M, A, B] and therefore [A].
                return GetFullComponentList()
                .GroupBy(f => f)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key)
                .ToList();
            }

            return new List<Fluid>();
        }

        internal bool HasSharedComponents()
        {
            // Same rules as GetSharedComponents but returns only whether the result would be
            // non-empty; keep the two methods in step.
            if (Components.Length == 2 && Components[0].Equals(Fluid.Air))
            {
                return Components[1].Contains(Fluid.Air);
            }
            else if (Components.Length > 1)
            {
                return GetFullComponentList()
                .GroupBy(f => f)
                .Any(g => g.Count() > 1);
            }
            return false;
        }

        internal List<VolumeFractionPostVariable> GetPostVariables(CFDSimulationWrapper wrapper = null)
        {
            List<VolumeFractionPostVariable> volumeFractionPostVariables = new List<VolumeFractionPostVariable>();
            Fluid fluid;
            // GetAllComponents is distinct, so each Remove below takes out the only copy of the
            // fuel and of the products.
            List<Fluid> components = GetAllComponents();
            if (wrapper != null && wrapper.Settings.Reaction != null)
            {
                components.Remove(wrapper.Settings.Reaction.Fuel);
                components.Remove(wrapper.Settings.Reaction.Products);
            }
            for (int i = 0; i < components.Count; i++)
            {
                fluid = components[i];
                // The third argument is the factor tied to each unit: 100 for %vol and 1,000,000
                // for ppm.
                volumeFractionPostVariables.Add(new VolumeFractionPostVariable(this, fluid, 100, fluid.Name + " Volume Fraction", "%vol"));
                volumeFractionPostVariables.Add(new VolumeFractionPostVariable(this, fluid, 1000000, fluid.Name + " Volume Fraction", "ppm"));
                // Flammability-limit variables are added only for positive limits, which avoids
                // dividing by zero. An LFL of 0.05 gives 2000 for %LFL and 20 for LFL.
                if (fluid.LFL.Value > 0)
                {
                    volumeFractionPostVariables.Add(new VolumeFractionPostVariable(this, fluid, 100 / fluid.LFL.Value, fluid.Name + " Volume Fraction", "%LFL"));
                }
                if (fluid.UFL.Value > 0)
                {
                    volumeFractionPostVariables.Add(new VolumeFractionPostVariable(this, fluid, 100 / fluid.UFL.Value, fluid.Name + " Volume Fraction", "%UFL"));
                }
                if (fluid.LFL.Value > 0)
                {
                    volumeFractionPostVariables.Add(new VolumeFractionPostVariable(this, fluid, 1 / fluid.LFL.Value, fluid.Name + " Volume Fraction", "LFL"));
                }
            }
            return volumeFractionPostVariables;
        }

        internal float H20PartialPressure(CFDNode node, Temperature ambientT = null, float relativeHumidity = 0)
        {
            //Get H20 contained in the mixture
            float partialPressure = GetVolumeFraction(node, Fluid.H20);
            // ambientT is read only when relativeHumidity is positive, so callers passing a
            // humidity must also pass a temperature.
            if (relativeHumidity > 0)
            {
                //Add water vapour carried in by humid air
                double celsius = ambientT.Value - 273.15;
                // Saturation vapour pressure in Pa from the Celsius temperature. At 20 °C, 17.27 ×
                // 20 / 257.3 ≈ 1.342, exp ≈ 3.828, × 610.78 ≈ 2338 Pa.
                double saturationPressure = 610.78 * Math.Exp(17.27 * celsius / (celsius + 237.3));
                // Converts humidity into a vapour fraction of normal pressure. It is then scaled
                // by the air share, because only the air portion of the node carries this
                // moisture.
                float humidityFraction = (float)(relativeHumidity * saturationPressure / Fluid.NormalPressure);
                partialPressure += humidityFraction * AirPartialPressure(node);
            }

            return partialPressure;
        }

        internal float CO2PartialPressure(CFDNode node, float ambientCO2 = 0)
        {
            // CO2 already in the mixture plus the ambient CO2 fraction carried by the air share of
            // the node.
            return GetVolumeFraction(node, Fluid.CO2) + (ambientCO2 > 0 ? ambientCO2 * AirPartialPressure(node) : 0);
        }

        internal float HCPartialPressure(CFDNode node, Fluid hydrocarbons)
        {
            return GetVolumeFraction(node, hydrocarbons);
        }

        /// <summary>
        /// Calculates the mixture fraction of air in a node, based off of the amount of Oxygen in the node. Based off the work here: http://discovery.ucl.ac.uk/id/eprint/248530/
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal float AirPartialPressure(CFDNode node)
        {
            // Estimates the air share from oxygen alone and caps it at 1. If O2AirVolumeFraction
            // were 0.21, an O2 fraction of 0.105 would give 0.5.
            return Math.Min(GetVolumeFraction(node, Fluid.O2) / O2AirVolumeFraction, 1);
        }

        /// <summary>
        /// Nothing is precomputed; mixture properties are evaluated per node on demand.
        /// </summary>
        internal override void CalcProperties()
        {
        }
        #endregion
        #region Get Values
        internal override float GetDensity(CFDNode node, float pressure, float temperature)
        {
            if (node == null)
            {
                // Without a node there are no scalars to read. If N2 is the base and O2 is
                // present, air density is taken from the mass-fraction-weighted harmonic mean 1 /
                // (wN2/ρN2 + wO2/ρO2); otherwise the base component's density is used.
                if (Components[0].Name == "NITROGEN" && Components.Any(c => c.Name == "OXYGEN"))
                {
                    return 1 / (Fluid.N2AirMassFraction / Components.First(c => c.Name == "NITROGEN")
                    .GetDensity(null, pressure, temperature) +
                    Fluid.O2AirMassFraction / Components.First(c => c.Name == "OXYGEN")
                    .GetDensity(null, pressure, temperature));
                }
 
                return Components[0].GetDensity(node, pressure, temperature);
            }
            else
            {
                float value = 0;
                Fluid component;
                Scalar scalar;
                float scalarValue;
                var scalars = AssociatedSimulationWrapper.Simulation.MultiComponentScalarAssignments;
                for (int i = 0; i < Components.Length; i++)
                {
                    component = Components[i];
                    scalar = scalars[component];
                    scalarValue = CFDSimulation.GetScalarValue[scalar].Invoke(node);
                    // Treats scalars as mass fractions and mixes densities harmonically, ρ = 1 /
                    // Σ(Y_i/ρ_i). For example, Y = 0.5 and 0.5 with ρ = 1 and 2 give 1 / (0.5 +
                    // 0.25) ≈ 1.333.
                    value += scalarValue / component.GetDensity(node, pressure, temperature);
                }
                return 1 / value;
            }
        }

        internal override float GetMolecularViscosity(CFDNode node)
        {
            return CalcProperty(node, GetComponentProperties[ComponentProperties.MolecularViscosity]);
        }

        /// <summary>
        /// Static lookup of per-fluid property readers used by the mixing getters; it is shared by
        /// all instances.
        /// </summary>
        private static Dictionary<ComponentProperties, Func<Fluid, float>> GetComponentProperties = new Dictionary<ComponentProperties, Func<Fluid, float>>()
        {
            {ComponentProperties.Conductivity, (fluid) => fluid.Conductivity},
            {ComponentProperties.Cp, (fluid) => fluid.Cp},
            {ComponentProperties.Cv, (fluid) => fluid.Cv},
            {ComponentProperties.DynamicViscosity, (fluid) => fluid.DynamicViscosity},
            {ComponentProperties.MolarMass, (fluid) => fluid.MolarMass},
            {ComponentProperties.MolecularViscosity, (fluid) => fluid.MolecularViscosity}
        };

        internal override float GetDynamicViscosity(CFDNode node)
        {
            return CalcProperty(node, GetComponentProperties[ComponentProperties.DynamicViscosity]);
        }

        internal override float GetConductivity(CFDNode node)
        {
            return CalcProperty(node, GetComponentProperties[ComponentProperties.Conductivity]);
        }

        internal override float GetCv(CFDNode node, bool temperatureDependent = false)
        {
            // Each component's Cv is evaluated at the node before blending, so
            // temperature-dependent component values are mixed by the same scalar weights.
            return CalcProperty(node, (fluid)=>fluid.GetCv(node,temperatureDependent));
        }

        internal override float GetCp(CFDNode node, bool temperatureDependent = false)
        {
            return CalcProperty(node, (fluid) => fluid.GetCp(node, temperatureDependent));
        }

        internal override float GetCp(CFDNode node, float temperature)
        {
            return CalcProperty(node, (fluid) => fluid.GetCp(node, temperature));
        }

        internal override float GetHeatOfVaporization(float temperature)
        {
            throw new NotImplementedException("Heat of Vaporization not implemented for fluid mixtures");
        }

        internal override float GetCp(float temperature)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets volume fraction of the base fluid in the mixture.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal float GetBaseVolumeFraction(CFDNode node)
        {
            // An uninitialized node is treated as pure base fluid.
            if (node.IsInitialized)
                return GetVolumeFraction(node, Components[0]);
            return 1;
        }

        internal override float GetVolumeFraction(CFDNode node, Fluid component)
        {
            float totalMolarContribution = 0;
            var scalars = AssociatedSimulationWrapper.Simulation.MultiComponentScalarAssignments;
            Fluid subcomponent;
            float combinedMoles = 0;
            float molarcontribution;
            float molarContributionForThisFluid;
            for (int i = 0; i < Components.Length; i++)
            {
                subcomponent = Components[i];
                // Each scalar is treated as a mass fraction; dividing by molar mass gives the
                // moles below.
                molarContributionForThisFluid = CFDSimulation.GetScalarValue[scalars[Components[i]]].Invoke(node);
                molarcontribution = molarContributionForThisFluid / Components[i].MolarMass;
                // Weights by each subcomponent's own volume fraction of the target, so nested
                // mixtures contribute their share. For example, 0.5 of a fluid with molar mass 28
                // and 0.5 of one with molar mass 44 give moles 0.01786 and 0.01136, so the first
                // fluid's fraction is 0.01786 / 0.02922 ≈ 0.611.
                combinedMoles += subcomponent.GetVolumeFraction(node, component) * molarcontribution;
                totalMolarContribution += molarcontribution;
            }
            // Result is clamped to the range 0–1.
            return Utilities.Limit(combinedMoles / totalMolarContribution, 0, 1);
        }

        internal override float GetMassFraction(CFDNode node, Fluid component)
        {
            float totalContribution = 0;
            var scalars = AssociatedSimulationWrapper.Simulation.MultiComponentScalarAssignments;
            Fluid subcomponent;
            float combinedContribution = 0;
            float contribution;
            float contributionForThisFluid;
            for (int i = 0; i < Components.Length; i++)
            {
                subcomponent = Components[i];
                contributionForThisFluid = CFDSimulation.GetScalarValue[scalars[Components[i]]].Invoke(node);
                contribution = contributionForThisFluid;
                // Same weighting as GetVolumeFraction but without the molar-mass conversion, since
                // the scalars are already mass-based.
                combinedContribution += subcomponent.GetMassFraction(node, component) * contribution;
                totalContribution += contribution;
            }
            return Utilities.Limit(combinedContribution / totalContribution, 0, 1);
        }
        #endregion

        internal override bool Contains(Fluid fluid)
        {
            // Delegates to each component, so fluids inside nested mixtures are found too.
            return Components.Any(c => c.Contains(fluid));
        }

        /// <summary>
        /// Order-sensitive, unlike Equals, because index 0 is the base and scalar assignments
        /// follow index order.
        /// </summary>
        internal bool HasSameComposition(VariableCompositionFluidMixture another)
        {
            if (Components.Length != another.Components.Length)
                return false;
            for (int i = 0; i < Components.Length; i++)
            {
                if (!Components[i].Equals(another.Components[i]))
                    return false;
            }
            return true;
        }

        internal Dictionary<Fluid,Scalar> GetScalarAssignments(Scalar baseScalar = Scalar.Y0)
        {
            Scalar scalar;
            var outDict = new Dictionary<Fluid, Scalar>();
            for (int i = 0; i < Components.Length; i++)
            {
                // Component i gets the enum value i steps after baseScalar; with the default Y0,
                // three components map to Y0, Y0+1 and Y0+2. Dictionary.Add throws on duplicate
                // fluids, which SetComponents prevents.
                scalar = baseScalar + i;
                outDict.Add(Components[i], scalar);
            }
            return outDict;
        }
        #region Overrides
        public override string ToString()
        {
            return "Variable Composition Mixture";
        }

        public override bool Equals(object obj)
        {
            VariableCompositionFluidMixture fluidMixture = obj as VariableCompositionFluidMixture;
            // Order-insensitive: the two arrays must have the same length and every component here
            // must appear in the other array.
            return fluidMixture != null &&
                   fluidMixture.Components != null &&
                   Components != null &&
                   Components.Length == fluidMixture.Components.Length &&
                   Components.All(c => fluidMixture.Components.Contains(c));
        }

        public override int GetHashCode()
        {
            // Null or empty components fall back to the base class hash.
            if (Components == null || Components.Length == 0)
                return base.GetHashCode();
            // Sorts by name so that mixtures equal under the order-insensitive Equals produce the
            // same hash.
            return Utilities.GetHashCode(11, Components.OrderBy(c => c.Name).Select(c => c.GetHashCode()).ToArray());
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.CFD
{
    /// <summary>
    /// Represents a fuel oxidation reaction. The default oxidant is oxygen in air.
    /// </summary>
    [Serializable]
    public abstract class Reaction : IDeserializationCallback
    {
        private Fluid baseFluid = new Fluid();

        private Fluid fuel = new Fluid();

        private FluidMixture inerts;

        private FluidMixture products;

        private Dictionary<Fluid, float> componentStoicCoeff = new Dictionary<Fluid, float>();

        /// <summary>
        /// The fluid mixture constituting the fuel oxidation.
        /// </summary>
        internal Fluid BaseFluid { get { return baseFluid; } set { baseFluid = value; } }

        /// <summary>
        /// The combustible fluid in the reaction
        /// </summary>
        internal Fluid Fuel { get { return fuel; } set { fuel = value; } }

        /// <summary>
        /// The products of the reaction
        /// </summary>
        internal FluidMixture Products { get { return products; } set { products = value; } }

        internal FluidMixture Inerts { get { return inerts; } set { inerts = value; } }

        /// <summary>
        /// The stoichiometric coefficients of the fluids in the mixture, according to conservation of mass. These values are given as the (unnormalised) mass fraction
        /// of the fluid in the mixture at a stoichiometric state.
        /// </summary>
        protected Dictionary<Fluid, float> ComponentStoicCoeff { get { return componentStoicCoeff; } set { componentStoicCoeff = value; } }

        internal float HeatOfReaction { get; set; }

        internal float StoichiometricMassRatio { get; set; }

        internal virtual Fluid Oxidant { get { return Fluid.O2; } }

        internal List<Fluid> Reactants { get { return new List<Fluid>(2) { Fuel, Oxidant }; } }

        internal abstract void SetStoichiometricCoefficients();

        /// <summary>
        /// Coefficients are rebuilt first so both results follow the current Fuel. Fuel and oxidant
        /// carry negative coefficients, so reactant terms are subtracted from the product term.
        /// </summary>
        internal virtual void CalcProperties()
        {
            SetStoichiometricCoefficients();

            HeatOfReaction = Reactants.Sum(r => GetStoichiometricCoefficient(r) * r.MolarMass * r.HeatOfFormation)
                          + GetStoichiometricCoefficient(Products) * Products.MolarMass * Products.HeatOfFormation;

            // Both coefficients are negative, so the ratio is positive. For methane with oxidant
            // coefficient 2: 2 × 32 / (1 × 16) = 4.
            StoichiometricMassRatio = GetStoichiometricCoefficient(Oxidant) * Oxidant.MolarMass / (GetStoichiometricCoefficient(Fuel) * Fuel.MolarMass);
        }

        /// <summary>
        /// Yox is floored at 1e-9 so the division never meets zero. With Yf = 0.05, Yox = 0.2 and a
        /// ratio of 4, the result is 1.
        /// </summary>
        internal float GetEquivalenceRatio(float Yf, float Yox)
        {
            if (Yox < 1e-9) Yox = 1e-9f;
            return Yf / Yox * StoichiometricMassRatio;
        }

        /// <summary>
        /// Scans keys with Equals. A fluid with no entry gives 0.
        /// </summary>
        internal float GetStoichiometricCoefficient(Fluid fluid)
        {
            foreach (var pair in ComponentStoicCoeff)
            {
                if (pair.Key.Equals(fluid))
                    return pair.Value;
            }

            return 0;
        }

        /// <summary>
        /// Fuel mass fraction of the inflow × mass flow × negated heat of reaction ÷ fuel molar
        /// mass. A negative HeatOfReaction gives positive power.
        /// </summary>
        internal float TotalPower(Inflow inflow)
        {
            return inflow.Fluid.GetOverlappingMassFraction(Fuel) * (float)inflow.MassFlowRate.Value * -HeatOfReaction / Fuel.MolarMass;
        }

        /// <summary>
        /// When Inerts is null, every fluid counts as associated.
        /// </summary>
        internal bool FluidIsAssociated(Fluid fluid)
        {
            return BaseFluid.Contains(fluid) || Fuel.Contains(fluid) || Inerts == null || Inerts.Contains(fluid) || Products.Contains(fluid) || Oxidant.Contains(fluid);
        }

        internal abstract string FormulaString();

        public void OnDeserialization(object sender) { }
    }
}

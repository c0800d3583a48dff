/*
 * Builds a single-step hydrocarbon combustion of the form CxHy + (x + y/4) O2 → x CO2 + (y/2) H2O.
 * The fuel's carbon and hydrogen counts from GetCH set both the stoichiometric coefficients and
 * the product mixture. The constructor must set Fuel before calling GetProducts and
 * SetStoichiometricCoefficients.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Insight.CFD
{
    /// <summary>
    /// Represents a simple, single steady-state hydrocarbon reaction.
    /// </summary>
    [Serializable]
    public class HydrocarbonReaction : Reaction, IDeserializationCallback
    {
        public HydrocarbonReaction() { }

        public HydrocarbonReaction(Fluid fluid)
        {
            BaseFluid = fluid;
            Fuel = fluid.GetHydrocarbons();
            Inerts = fluid.GetInerts();
            Products = GetProducts();
            SetStoichiometricCoefficients();
            // CalcProperties runs SetStoichiometricCoefficients again before computing the heat of
            // reaction and the mass ratio.
            CalcProperties();
        }

        internal override void SetStoichiometricCoefficients()
        {
            ComponentStoicCoeff = new Dictionary<Fluid, float>();

            float c, h;
            Fuel.GetCH(out c, out h);

            ComponentStoicCoeff.Add(Fuel, -1);                //A fuel
            // For CH4 (c = 1, h = 4) the fuel is -1, O2 is -(1 + 1) = -2 and the products are 1 +
            // 2 = 3.
            ComponentStoicCoeff.Add(Oxidant, -(c + 0.25f * h));        //O2 oxidant
            ComponentStoicCoeff.Add(Products, c + 0.5f * h);         //CO2 + H2O products
        }

        internal FluidMixture GetProducts()
        {
            float k, l;
            Fuel.GetCH(out k, out l);

            float k2 = k;
            float l2 = 0.5f * l;
            var sum = k2 + l2;

            // Products are split by ratio c : h/2; for CH4 this is 1 : 2, so the fractions are 1/3
            // CO2 and 2/3 H2O.
            return new FluidMixture("Products", new List<Fluid>(2) { Fluid.CO2, Fluid.H20 }, new List<float>(2) { k2 / sum, l2 / sum });
        }

        internal override string FormulaString()
        {
            float n, m;
            Fuel.GetCH(out n, out m);

            return "C" + CoefficientString(n) + "H" + CoefficientString(m) + " + " + CoefficientString(n + 0.25f * m) + Oxidant.Formula + " → "
                  + CoefficientString(n) + Fluid.CO2.Formula + " + " + CoefficientString(0.5 * m) + Fluid.H20.Formula;
        }

        internal string CoefficientString(double coefficient, bool addSpace = false)
        {
            // A coefficient of exactly 1 is left out; others use three significant figures, so
            // 1.3333 becomes "1.33".
            return coefficient == 1 ? "" : coefficient.ToString("G3") + (addSpace ? " " : "");
        }
    }
}

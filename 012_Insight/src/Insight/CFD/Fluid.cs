/*
 * Models a pure fluid for flow and fire calculations. It stores constant property values and
 * derives further ones from them: density from the ideal-gas relation, Cv, liquid values, and
 * stoichiometric and burning figures. The main constructor stores the values it is given and then
 * calls CalcProperties, so the derived fields reflect only data present at that moment.
 * Temperature-dependent properties come from optional coefficient arrays paired with DIPPR
 * equation delegates, looked up by number in DIPPREquations; when an array is null or empty, each
 * getter falls back to its stored constant. Equality and hashing go by Name, with WATER and WATER
 * VAPOR counted as the same fluid.
 */
using Insight.Common;
using Insight.Common.Units;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Insight.CFD
{
    /// <summary>
    /// The class holds properties and calculations for a fluid.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(FluidMixture))]
    [DisplayName("Pure Fluid")]
    public class Fluid : INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// The universal gas constant, Rc = 8314.0 J/kmol.K
        /// </summary>
        internal const float UniversalGasConstant = 8314.0f;

        /// <summary>
        /// Avogadro's number, 6.022141003837819e23.
        /// </summary>
        internal const double AvogadrosNumber = 6.022141003837819e23;

        /// <summary>
        /// Normal pressure, 1 atm = 101325.0 Pa.
        /// </summary>
        internal const float NormalPressure = 101325.0f;

        /// <summary>
        /// Normal temperature, 20 C = 293.15 K.
        /// </summary>
        internal const float NormalTemperature = 293.15f;

        /// <summary>
        /// Shared reference fluids; GetInerts compares against O2 and Air, and Equals returns false
        /// when either of these is still null.
        /// </summary>
        internal static Fluid Air;
        internal static Fluid CO2;
        internal static Fluid H20;
        internal static Fluid N2;
        internal static Fluid O2;

        /// <summary>
        /// Each N2/O2 pair sums to one within float rounding: 0.7552 + 0.24479997 for mass and
        /// 0.78084 + 0.21916002 for volume.
        /// </summary>
        internal const float N2AirMassFraction = 0.7552f;
        internal const float O2AirMassFraction = 0.24479997f;
        internal const float N2AirVolumeFraction = 0.78084f;
        internal const float O2AirVolumeFraction = 0.21916002f;

        /// <summary>
        /// Backing field for StoichiometricKnown; CalcStoichiometric sets it through the property
        /// so a change notification is raised.
        /// </summary>
        private bool stoichiometricKnown;

        /// <summary>
        /// The fluid name.
        /// </summary>
        [Category("Information"), DisplayName("Name"), Description("The name of the fluid."), ReadOnly(true)]
        public string Name
        {
            // The setter raises a change notification, unlike the auto-properties below, which
            // change silently.
            get { return name; }
            set { name = value; NotifyChanged("Name"); }
        }
        private string name = "";

        /// <summary>
        /// The fluid chemical formula.
        /// </summary>
        [Category("Information"), DisplayName("Formula"), Description("The chemical formula of the fluid."), Browsable(false), ReadOnly(true)]
        public string Formula { get; set; }

        /// <summary>
        /// The fluid CAS number. From: http://www.cpsc.gov/businfo/frnotices/fr08/casnumbers.pdf
        /// </summary>
        [Category("Information"), DisplayName("CASN"), Description("CAS Registry Number."), Browsable(false), ReadOnly(true)]
        public string CASN { get; set; }

        /// <summary>
        /// The DIPPR 801 ID.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public int DIPPRID
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Starts at -1 until DIPPRID is assigned.
        /// </summary>
        private int id = -1;

        /// <summary>
        /// The coefficient arrays and their equation delegates are marked NonSerialized, so after
        /// binary deserialization they are null and every getter that checks them returns its
        /// stored constant instead.
        /// </summary>
        [NonSerialized]
        internal float[] CpCoefficients;
        [NonSerialized]
        internal float[] ViscosityCoefficients;
        [NonSerialized]
        internal float[] ConductivityCoefficients;
        [NonSerialized]
        internal float[] HeatOfVaporizationCoefficients;
        [NonSerialized]
        internal float[] LiquidDensityCoefficients;
        [NonSerialized]
        internal float[] LiquidCpCoefficients;

        /// <summary>
        /// Each delegate is called as (temperature, CriticalTemperature, coefficients) and is
        /// normally one of the DIPPREquations entries obtained from GetDIPPREquation.
        /// </summary>
        [NonSerialized]
        internal Func<float, float, float[], float> CpEqn;
        [NonSerialized]
        internal Func<float, float, float[], float> ViscosityEqn;
        [NonSerialized]
        internal Func<float, float, float[], float> ConductivityEqn;
        [NonSerialized]
        internal Func<float, float, float[], float> HeatOfVaporizationEqn;
        [NonSerialized]
        internal Func<float, float, float[], float> LiquidDensityEqn;
        [NonSerialized]
        internal Func<float, float, float[], float> LiquidCpEqn;

        /// <summary>
        /// Conditions used by the CalcDensity overloads that take no pressure, and by
        /// CalcProperties when it derives DynamicViscosity.
        /// </summary>
        protected float referencePressure = NormalPressure;
        protected float referenceTemperature = NormalTemperature;

        /// <summary>
        /// The molar mass, with units kg/kmol.
        /// </summary>
        [Category("Fluid Properties"), DisplayName("Molar Mass, kg/kmol"), Description("The molecular mass of the fluid."), ReadOnly(true)]
        public float MolarMass { get; set; }

        /// <summary>
        /// The critical temperature of the fluid.
        /// </summary>
        /// <value>The temperature, K.</value>
        [Category("Fluid Properties"), DisplayName("Critical Temperature, K"), Description("The temperature above which a gas cannot be liquefied."), ReadOnly(true)]
        public float CriticalTemperature { get; set; }

        /// <summary>
        /// The critical pressure of the fluid.
        /// </summary>
        /// <value>The pressure, Pa.</value>
        [Category("Fluid Properties"), DisplayName("Critical Pressure, Pa"), Description("The minimum pressure required for liquefaction of a gas at the critical temperature."), ReadOnly(true)]
        public float CriticalPressure { get; set; }

        /// <summary>
        /// The molecular (base) dynamic viscosity, with units Pa.s.
        /// </summary>
        [Category("Vapor Properties"), DisplayName("Molecular Viscosity, Pa.s"), Description("The molecular viscosity of the vapor at NTP conditions."), ReadOnly(true)]
        public float MolecularViscosity { get; set; }

        /// <summary>
        /// Gets the local dynamic viscosity, with units Pa.s.
        /// </summary>
        [Browsable(false)]
        public float DynamicViscosity { get; set; }

        /// <summary>
        /// Gets the gas constant, Rm in J/kg.K
        /// </summary>
        [Browsable(false)]
        internal float Rm
        {
            // Divides by MolarMass and falls back to the universal constant when MolarMass is
            // zero, which avoids division by zero. For example, MolarMass 16 gives 8314 / 16 ≈
            // 519.6 J/kg.K.
            get { return MolarMass != 0f ? UniversalGasConstant / MolarMass : UniversalGasConstant; }
        }

        /// <summary>
        /// The molecular (base) thermal conductivity, with units W/m.K.
        /// </summary>
        [Category("Vapor Properties"), DisplayName("Thermal Conductivity, W/m.K"), Description("The thermal conductivity of the vapor at NTP conditions."), ReadOnly(true)]
        public float Conductivity { get; set; }

        /// <summary>
        /// The specific heat at constant pressure, with units J/kg.K.
        /// </summary>
        [Category("Vapor Properties"), DisplayName("Cp, J/kg.K"), Description("The specific heat at constant pressure of the vapor at NTP conditions."), ReadOnly(true)]
        public float Cp { get; set; }

        /// <summary>
        /// Calculated in constructor as Cv = Cp - R
        /// </summary>
        [Category("Vapor Properties"), DisplayName("Cv, J/kg.K"), Description("The specific heat at constant volume of the vapor at NTP conditions."), ReadOnly(true)]
        public float Cv { get; set; }

        /// <summary>
        /// The fluid net standard state heat of combustion, J/kg.
        /// </summary>
        [Category("Gas Properties"), DisplayName("Heat of Combustion, J/kg"), Description("Net standard state heat of combustion at 298.15K."), ReadOnly(true)]
        public float HeatOfCombustion { get; set; }

        /// <summary>
        /// The fluid net standard state heat of formation, J/kg.
        /// </summary>
        [Category("Gas Properties"), DisplayName("Heat of Formation, J/kg"), Description("Net standard state heat of formation at 298.15K."), ReadOnly(true)]
        public float HeatOfFormation { get; set; }

        /// <summary>
        /// The heat absorbed to complete vaporization, J/kg.
        /// </summary>
        [Category("Fluid Properties"), DisplayName("Heat of Vaporization, J/kg"), Description("The energy required to transform the fluid from liquid to gas, value at Boiling Point."), ReadOnly(true)]
        public float HeatOfVaporization { get; set; }

        /// <summary>
        /// Setting LFL or UFL raises a notification. A value above zero in either one makes
        /// IsCombustible true, and UFL also selects the branch in CalcStoichiometric.
        /// </summary>
        public VolumeFraction LFL
        {
            get { return lfl; }
            set { lfl = value; NotifyChanged("LFL"); }
        }
        private VolumeFraction lfl = new VolumeFraction();

        public VolumeFraction UFL
        {
            get { return ufl; }
            set { ufl = value; NotifyChanged("UFL"); }
        }
        private VolumeFraction ufl = new VolumeFraction();

        public VolumeFraction StoichiometricConcentration
        {
            get { return stoichiometricConcentration; }
            set { stoichiometricConcentration = value; NotifyChanged("StoichiometricConcentration"); }
        }
        private VolumeFraction stoichiometricConcentration = new VolumeFraction();

        public bool StoichiometricKnown
        {
            get { return stoichiometricKnown; }
            set { stoichiometricKnown = value; NotifyChanged("StoichiometricKnown"); }
        }

        /// <summary>
        /// The boiling point of the liquid at atmospheric pressure, in K.
        /// </summary>
        [Category("Liquid Properties"), DisplayName("Boiling Point, K"), Description("The boiling point of the liquid at 1 atm."), ReadOnly(true)]
        public float BoilingPoint { get; set; }

        internal bool HasLiquidData
        {
            // A BoilingPoint of zero or less means no liquid data is loaded; CalcProperties and
            // GetBoilingPoint both rely on this test.
            get { return BoilingPoint > 0f; }
        }

        /// <summary>
        /// The specific heat at constant pressure, with units J/kg.K.
        /// </summary>
        [Category("Liquid Properties"), DisplayName("Liquid Cp, J/kg.K"), Description("The specific heat at constant pressure of the liquid at Boiling Point."), ReadOnly(true)]
        public float LiquidCp { get; set; }

        /// <summary>
        /// The liquid density at atmospheric pressure, in kg/m3.
        /// </summary>
        [Category("Liquid Properties"), DisplayName("Density, kg/m3"), Description("The density of the liquid at Boiling Point."), ReadOnly(true)]
        public float LiquidDensity { get; set; }

        internal virtual bool IsCombustible
        {
            // Virtual, so a derived type can define combustibility in its own way.
            // MaxRegressionRate and BurningRate return 0 when this is false.
            get { return LFL.Value > 0f || UFL.Value > 0f; }
        }

        internal bool IsHydrocarbon
        {
            // Hydrocarbon means GetCH found both a carbon and a hydrogen count; HYDROGEN yields C
            // = 0, so it is not a hydrocarbon.
            get { float C, H; GetCH(out C, out H); return C > 0 && H > 0; }
        }

        internal Fluid()
        {
        }

        /// <summary>
        /// Only the values taken by the main constructor are carried over. Critical values, boiling
        /// point, liquid data and coefficients keep their defaults. The new Name ends in " (copy)",
        /// so the copy is not Equal to its source.
        /// </summary>
        internal Fluid(Fluid another) : this(another.Name + " (copy)", another.Formula, another.MolarMass, another.MolecularViscosity, another.Conductivity, another.Cp, another.LFL, another.UFL, another.StoichiometricConcentration, another.HeatOfCombustion, another.HeatOfFormation) 
        { 
        }

        internal Fluid(string name, string formula, float molarMass, float molecularViscosity, float conductivity, float cp, VolumeFraction lel, VolumeFraction uel,
            VolumeFraction stoic, float heatOfCombustion, float heatOfFormation)
        {
            Name = name;
            Formula = formula;
            MolarMass = molarMass;
            MolecularViscosity = molecularViscosity;
            Conductivity = conductivity;
            Cp = cp;
            // The limits are wrapped in new VolumeFraction instances rather than stored as passed.
            LFL = new VolumeFraction(lel);
            UFL = new VolumeFraction(uel);
            StoichiometricConcentration = new VolumeFraction(stoic);
            HeatOfCombustion = heatOfCombustion;
            HeatOfFormation = heatOfFormation;

            // Must run last because it reads MolarMass, Cp and MolecularViscosity set above. The
            // method is virtual, so an override in a derived class runs here before that class's
            // own constructor body.
            CalcProperties();
        }

        internal virtual void CalcProperties()
        {
            // DynamicViscosity is MolecularViscosity divided by the density at the reference
            // pressure and temperature. ReynoldsNumber and GetVelocityFromReynoldsNumber use it
            // directly with U and L.
            DynamicViscosity = MolecularViscosity / CalcDensity();
            // Cv = Cp - Rm, for example 2200 - 519.6 = 1680.4 J/kg.K when MolarMass is 16.
            Cv = Cp - Rm;

            if (HasLiquidData)
            {
                // Liquid values are tried at NormalTemperature first. If either is NaN, for
                // instance when an equation's power term gets a negative base, both are recomputed
                // at BoilingPoint.
                LiquidCp = GetLiquidCp(NormalTemperature);
                LiquidDensity = GetLiquidDensity(NormalTemperature);

                if (float.IsNaN(LiquidDensity) || float.IsNaN(LiquidCp))
                {
                    LiquidCp = GetLiquidCp(BoilingPoint);
                    LiquidDensity = GetLiquidDensity(BoilingPoint);
                }
            }
        }

        /// <summary>
        /// Each overload ends in the virtual GetDensity with a null node, so an override must cope
        /// with n being null.
        /// </summary>
        internal float CalcDensity()
        {
            return GetDensity(null, referencePressure, referenceTemperature);
        }

        internal float CalcDensity(float temperature)
        {
            return GetDensity(null, referencePressure, temperature);
        }

        internal float CalcDensity(Temperature temperature)
        {
            return GetDensity(null, referencePressure, (float)temperature.Value);
        }

        internal float CalcDensity(Common.Units.Pressure pressure, Temperature temperature)
        {
            return CalcDensity((float)pressure.Value, (float)temperature.Value);
        }

        internal float CalcDensity(float pressure, float temperature)
        {
            return GetDensity(null, pressure, temperature);
        }

        internal float ReynoldsNumber(float U, float L)
        {
            // Re = U·L / DynamicViscosity; GetVelocityFromReynoldsNumber inverts it, so
            // ReynoldsNumber(GetVelocityFromReynoldsNumber(Re, L), L) returns Re.
            return (U * L) / DynamicViscosity;
        }

        internal float GetVelocityFromReynoldsNumber(float Re, float L)
        {
            return Re * DynamicViscosity / L;
        }

        internal virtual float GetDensity(CFDNode n, float pressure, float temperature)
        {
            // Ideal gas, p / (Rm·T). For example, 101325 / (519.6 × 293.15) ≈ 0.665 kg/m3. The
            // node is ignored here.
            return pressure / (Rm * temperature);
        }

        internal float GetDensity(CFDNode n, float pressure)
        {
            // Passes n.T.Value as the temperature, so n must not be null.
            return GetDensity(n, pressure, n.T.Value);
        }

        internal virtual float GetMolecularViscosity(CFDNode n)
        {
            return MolecularViscosity;
        }

        internal virtual float GetDynamicViscosity(CFDNode n)
        {
            return DynamicViscosity;
        }

        internal virtual float GetConductivity(CFDNode n)
        {
            return Conductivity;
        }

        internal virtual float GetCv(CFDNode n, bool temperatureDependent = false)
        {
            // The temperature-dependent form subtracts Rm from the equation-based Cp at n.T.Value;
            // otherwise it returns the stored Cv.
            return temperatureDependent ?
                GetCp(n, true) - Rm : Cv;
        }

        internal virtual float GetCp(CFDNode n, bool temperatureDependent = false)
        {
            return temperatureDependent ?
                GetCp(n.T.Value) : Cp;
        }

        internal virtual float GetCp(float temperature)
        {
            // The equation result is divided by MolarMass to turn a per-kmol value into J/kg.K.
            // Without coefficients the stored Cp is returned.
            return CpCoefficients == null || CpCoefficients.Length == 0 ? Cp : CpEqn(temperature, CriticalTemperature, CpCoefficients) / MolarMass;
        }

        internal virtual float GetCp(CFDNode n, float temperature)
        {
            return GetCp(temperature);
        }

        internal virtual float GetHeatOfVaporization(float temperature)
        {
            // Non-positive temperatures give 0. Without coefficients the stored HeatOfVaporization
            // is returned; otherwise the equation result is divided by MolarMass.
            return temperature <= 0 ? 0 : HeatOfVaporizationCoefficients == null || HeatOfVaporizationCoefficients.Length == 0 ? HeatOfVaporization : HeatOfVaporizationEqn(temperature, CriticalTemperature, HeatOfVaporizationCoefficients) / MolarMass;
        }

        internal virtual float GetHeatOfVaporization(CFDNode n, float temperature)
        {
            return GetHeatOfVaporization(temperature);
        }

        internal float GetLiquidDensity(Temperature temperature)
        {
            return GetLiquidDensity((float)temperature.Value);
        }

        internal virtual float GetLiquidDensity(float temperature)
        {
            // This one multiplies by MolarMass (molar density to mass density), whereas the Cp and
            // heat getters divide by it. Missing coefficients or a non-positive temperature give
            // 0, not a stored value.
            return temperature <= 0 ? 0 : LiquidDensityCoefficients == null || LiquidDensityCoefficients.Length == 0 ? 0 : LiquidDensityEqn(temperature, CriticalTemperature, LiquidDensityCoefficients) * MolarMass;
        }

        internal virtual float GetLiquidCp(float temperature)
        {
            // Returns 0 when coefficients are missing, so callers such as
            // GetSensibleHeatOfVaporization then add no sensible heat.
            return temperature <= 0 ? 0 : LiquidCpCoefficients == null || LiquidCpCoefficients.Length == 0 ? 0 : LiquidCpEqn(temperature, CriticalTemperature, LiquidCpCoefficients) / MolarMass;
        }

        internal virtual float GetSensibleHeatOfVaporization(float temperature)
        {
            // Below the boiling point, the average of the liquid Cp at both temperatures times
            // deltaT is added to HeatOfVaporization. For example, deltaT 78.45 K with an average
            // Cp of 2200 adds about 172,590 J/kg. At or above the boiling point, only
            // HeatOfVaporization is returned.
            float deltaT = BoilingPoint - temperature;
            return deltaT <= 0 ? HeatOfVaporization : HeatOfVaporization + (0.5f * (GetLiquidCp(BoilingPoint) + GetLiquidCp(temperature)) * deltaT);
        }

        internal virtual float MaxRegressionRate(float temperature)
        {
            // Scales HeatOfCombustion by the sensible heat of vaporization at the given
            // temperature. Non-combustible fluids give 0.
            return IsCombustible ? 1.27e-6f * HeatOfCombustion / GetSensibleHeatOfVaporization(temperature) : 0;
        }

        internal virtual float BurningRate(float temperature, float diameter)
        {
            if (IsCombustible)
            {
                float c1, c2;

                // Names are matched exactly and with case, so only these upper-case names get
                // fixed constants. The c2 values must stay in step with GetBurningScaleFactor.
                if (Name == "BUTANE")
                {
                    c1 = 0.078f; c2 = 2.7f;
                }
                else if (Name == "HEXANE")
                {
                    c1 = 0.074f; c2 = 1.9f;
                }
                else if (Name == "HEPTANE")
                {
                    c1 = 0.101f; c2 = 1.1f;
                }
                else if (Name == "BENZENE")
                {
                    c1 = 0.085f; c2 = 2.7f;
                }
                else if (Name == "METHANOL")
                {
                    c1 = 0.015f; c2 = 0;
                }
                else if (Name == "ETHANOL")
                {
                    c1 = 0.015f; c2 = 0;
                }
                else
                {
                    // Fallback for any other name: c1 comes from the fluid's heats, and c2 is 1.5,
                    // the same default as GetBurningScaleFactor.
                    c1 = 0.001f * HeatOfCombustion / GetSensibleHeatOfVaporization(temperature);
                    c2 = 1.5f;
                }

                // With c2 = 0 the rate does not depend on diameter. Otherwise it rises toward c1
                // as the diameter grows. For HEPTANE at diameter 1: 0.101 × (1 − e^−1.1) ≈ 0.0674.
                return c2 == 0 ?
                    c1 : (float)(c1 * (1 - Math.Exp(-c2 * diameter)));
            }

            return 0;
        }

        internal float GetBurningScaleFactor()
        {
            // Returns the same per-name c2 constants that BurningRate uses, including 1.5 for
            // unlisted names.
            if (Name == "BUTANE")
            {
                return 2.7f;
            }
            else if (Name == "HEXANE")
            {
                return 1.9f;
            }
            else if (Name == "HEPTANE")
            {
                return 1.1f;
            }
            else if (Name == "BENZENE")
            {
                return 2.7f;
            }
            else if (Name == "METHANOL")
            {
                return 0;
            }
            else if (Name == "ETHANOL")
            {
                return 0;
            }
            else
            {
                return 1.5f;
            }
        }

        internal virtual float GetBoilingPoint(float partialPressure = 1)
        {
            // A Clausius–Clapeyron style shift: 1/T = 1/Tb − Rm·ln(p)/HeatOfVaporization. For
            // example, Tb 371.6, Rm 83, heat 317000 and p 0.5 give about 348 K. A BoilingPoint of
            // zero or less is returned unchanged, which avoids dividing by it.
            return partialPressure == 1 || BoilingPoint <= 0 ? BoilingPoint : (float)(1 / (1 / BoilingPoint - Rm * Math.Log(partialPressure) / HeatOfVaporization));
        }

        internal bool CanBeLiquified(Temperature temperature)
        {
            return CanBeLiquified((float)temperature.Value);
        }

        internal virtual bool CanBeLiquified(float temperature)
        {
            // With CriticalTemperature left at its default of 0, no positive temperature passes
            // this test.
            return temperature < CriticalTemperature;
        }

        internal float GetMolarConcentration(CFDNode node, Fluid fluid)
        {
            // Mass fraction × node.rho.Value / MolarMass of the requested fluid. For a pure fluid
            // this is either the full molar density or 0.
            return GetMassFraction(node, fluid) * node.rho.Value / fluid.MolarMass;
        }

        internal virtual float GetVolumeFraction(CFDNode node, Fluid fluid)
        {
            // A pure fluid has all or none of a fluid, decided by Equals, so WATER and WATER VAPOR
            // match each other.
            return fluid.Equals(this) ? 1 : 0;
        }

        internal virtual float GetMassFraction(CFDNode node, Fluid fluid)
        {
            return fluid.Equals(this) ? 1 : 0;
        }

        internal virtual float GetPartialPressure(CFDNode node, Fluid fluid, bool pressureDependent = true)
        {
            // The volume fraction is applied to node.P.Value added to NormalPressure. With
            // pressureDependent false, only NormalPressure is used.
            return GetVolumeFraction(node, fluid) * ((pressureDependent ? node.P.Value : 0) + NormalPressure);
        }

        internal virtual float GetOverlappingMassFraction(Fluid fluid)
        {
            // Against a mixture this counts as full overlap when the mixture Contains this fluid.
            // Against anything else it falls back to Equals.
            return fluid is FluidMixture ? ((fluid as FluidMixture).Contains(this)) ? 1 : 0 : fluid.Equals(this) ? 1 : 0;
        }

        internal void CalcStoichiometric()
        {
            // Only fluids with an upper limit get a computed value. Otherwise the concentration is
            // 0 and is still flagged as known.
            if (UFL.Value > 0)
            {
                float CO2Mass, H2OMass;
                // Despite their names, the two outputs receive the carbon and hydrogen counts from
                // GetCH. When the formula can't be parsed, massFrac becomes 0 and
                // StoichiometricKnown is false.
                StoichiometricKnown = GetCH(out CO2Mass, out H2OMass);
                float massFrac = StoichiometricKnown ? MolarMass / (MolarMass + 137.905f * (CO2Mass + 0.25f * H2OMass)) : 0;
                StoichiometricConcentration = new VolumeFraction(massFrac * 28.96f / MolarMass, VolumeFractionUnit.percentVolume);
            }
            else
            {
                StoichiometricConcentration = new VolumeFraction(0, VolumeFractionUnit.percentVolume);
                StoichiometricKnown = true;
            }
        }

        /// <summary>
        /// Rows of (ER, Q9) in ascending ER order; GetQ9Factor interpolates linearly between
        /// neighbouring rows, so the order must be kept.
        /// </summary>
        private static float[,] Q9Factors = new float[,] {
            { 0.55f, 0 },
            { 0.61f, 0.12f },
            { 0.69f, 0.274f },
            { 0.77f, 0.465f },
            { 0.87f, 0.7f },
            { 0.98f, 0.932f },
            { 1.09f, 1.0f },
            { 1.18f, 0.904f },
            { 1.25f, 0.785f },
            { 1.33f, 0.586f },
            { 1.4f, 0.385f },
            { 1.48f, 0.192f },
            { 1.6f, 0.0f }
        };

        /// <summary>
        /// Lookup the Q9 factor from the table given by NFPA 204 D3. The table is based on Q9 found in Fitzgerald's paper "A TWO-PARAMETER CORRELATION FOR ESTIMATING FLAMMABILITY LIMITS AND THEIR COMPOSITION DEPENDENCE USING ONLY CARBON, HYDROGEN AND OXYGEN GROUP CONTRIBUTIONS", Figure 1.
        /// </summary>
        /// <returns>Q9</returns>
        /// <param name="ER">The equivalence idex, 0-1.6</param>
        internal static float GetQ9Factor(float ER)
        {
            // Inputs at or outside the first and last ER (0.55 and 1.6) return 0, which matches
            // the table's end values.
            int rows = Q9Factors.GetLength(0);

            if (ER > Q9Factors[0, 0] && ER < Q9Factors[rows - 1, 0])
            {
                for (int i = 0; i < rows - 1; i++)
                {
                    float ERi = Q9Factors[i, 0];
                    float ERip1 = Q9Factors[i + 1, 0];

                    if (ER >= ERi && ER <= ERip1)
                    {
                        // Linear interpolation within the bracketing row pair. For example, ER 1.0
                        // lies between 0.98 and 1.09, dER = 0.02 / 0.11 ≈ 0.182, and Q9 ≈ 0.818 ×
                        // 0.932 + 0.182 × 1.0 ≈ 0.944.
                        float dER = (ER - ERi) / (ERip1 - ERi);
                        return (1 - dER) * Q9Factors[i, 1] + dER * Q9Factors[i + 1, 1];
                    }
                }
            }

            return 0;
        }

        internal virtual bool GetCH(out float C, out float H)
        {
            // Formula is lower-cased before the HYDROGEN check, so it must be non-null even for
            // that name.
            string formula = Formula.ToLower();
            int cIndex = formula.IndexOf('c'), hIndex = formula.IndexOf('h');
            C = 0; H = 0;

            if (Name == "HYDROGEN")
            {
                C = 0;
                H = 2;
                return true;
            }
            else if (cIndex >= 0 && hIndex >= 0 && formula.Distinct().Count(char.IsLetter) == 2)
            {
                string n = "";

                // Collects the digits that follow the first 'c', so "c10h22" yields 10. No digit,
                // as in "ch4", means a count of 1.
                for (int i = cIndex + 1; i < formula.Length; i++)
                {
                    int result;

                    if (!int.TryParse(formula[i].ToString(), out result))
                        break;

                    n += formula[i].ToString();
                }

                if (string.IsNullOrEmpty(n))
                    C = 1;
                else
                    float.TryParse(n, out C);

                n = "";

                // The same scan after the first 'h': "c3h8" gives H = 8 and "ch4" gives H = 4.
                for (int i = hIndex + 1; i < formula.Length; i++)
                {
                    int result;

                    if (!int.TryParse(formula[i].ToString(), out result))
                        break;

                    n += formula[i].ToString();
                }

                if (string.IsNullOrEmpty(n))
                    H = 1;
                else 
                    float.TryParse(n, out H);

                return true;
            }
            else
            {
                return false;
            }
        }

        internal virtual List<Fluid> GetAllComponents()
        {
            // A pure fluid is its own only component; a derived type can override this and the
            // following methods.
            return new List<Fluid>()
            {
                this
            };
        }

        internal virtual FluidMixture GetHydrocarbons()
        {
            // Wraps this fluid in a one-component FluidMixture at full volume fraction, or returns
            // null when it is not a hydrocarbon.
            return IsHydrocarbon ?
                new FluidMixture(Name, new List<Fluid>() { this }, new List<VolumeFraction>() { new VolumeFraction(1) }) : null;
        }

        internal virtual FluidMixture GetInerts()
        {
            // Hydrocarbons, O2 and Air are excluded and give null. Any other fluid is returned as
            // a one-component mixture named with the ": Inerts" suffix.
            return IsHydrocarbon || Equals(O2) || Equals(Air) ? null : new FluidMixture(Name + ": Inerts",
                new List<Fluid>() { this }, new List<VolumeFraction>() { new VolumeFraction(1) });
        }

        internal virtual bool Contains(Fluid fluid)
        {
            return this.Equals(fluid);
        }

        /// <summary>
        /// The attribute keeps the event's backing delegate out of binary serialized data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(this.PropertyChanged, this, propertyName);
        }

        public override string ToString()
        {
            return Name;
        }

        internal static Func<float, float, float[], float> GetDIPPREquation(int id)
        {
            // Only the equation numbers registered in DIPPREquations are accepted; any other
            // number throws.
            if (!DIPPREquations.ContainsKey(id))
            {
                throw new Exception("Equation not found");
            }

            return DIPPREquations[id];
        }

        internal static float Equation100(float T, float Tc, float[] coeffs)
        {
            // The array wrappers share the DIPPREquations signature and treat missing trailing
            // coefficients as 0. This one ignores Tc.
            return Equation100(T, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0);
        }

        /// <summary>
        /// DIPPR equation 100, simple three term equation used for many properties.
        /// </summary>
        internal static float Equation100(float T, float A, float B, float C, float D, float E)
        {
            // A quartic polynomial in T; for example, coefficients {1, 2} at T = 10 give 1 + 20 =
            // 21.
            float T2 = T.Squared();
            return A + B * T + C * T2 + D * T * T2 + E * T2 * T2;
        }

        internal static float Equation102(float T, float Tc, float[] coeffs)
        {
            return Equation102(T, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0);
        }

        /// <summary>
        /// DIPPR equation 102. Used for most ideal gas specific heats.
        /// </summary>
        internal static float Equation102(float T, float A, float B, float C, float D)
        {
            // A·T^B / (1 + C/T + D/T²); T must be non-zero.
            return A * (float)Math.Pow(T, B) / (1 + (C / T) + (D / T.Squared()));
        }

        internal static float Equation105(float T, float Tc, float[] coeffs)
        {
            return Equation105(T, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0);
        }

        /// <summary>
        /// DIPPR equation 105. Used for many liquid densitues and vapor pressures.
        /// </summary>
        internal static float Equation105(float T, float A, float B, float C, float D)
        {
            // C, not Tc, divides T here. Math.Pow returns NaN for a negative base with a
            // non-integer exponent, so T above C with a fractional D gives NaN.
            double denom = 1f + Math.Pow(1 - T / C, D);
            return (float)(A / Math.Pow(B, denom));
        }

        internal static float Equation106(float T, float Tc, float[] coeffs)
        {
            // This wrapper and those for 114, 116 and 124 pass the reduced temperature T/Tc, so
            // they need a non-zero CriticalTemperature.
            return Equation106(T / Tc, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0);
        }

        /// <summary>
        /// DIPPR equation 106. Used for most liquid heats of vaporization. T is scaled before entering function.
        /// </summary>
        internal static float Equation106(float Tr, float A, float B, float C, float D, float E)
        {
            float T2 = Tr.Squared();
            // At Tr = 1 the base is zero, so the result is 0 for a positive exponent; above Tr = 1
            // a fractional exponent gives NaN.
            return (float)(A * Math.Pow(1 - Tr, B + C * Tr + D * T2 + E * Tr * T2));
        }

        internal static float Equation107(float T, float Tc, float[] coeffs)
        {
            return Equation107(T, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0);
        }

        /// <summary>
        /// DIPPR equation 107. Used for most ideal gas specific heats.
        /// </summary>
        internal static float Equation107(float T, float A, float B, float C, float D, float E)
        {
            float Cp = A;

            // With C = 0 the term would be 0/sinh(0), a NaN, so it is skipped. The E term needs no
            // guard because 0/cosh(0) is 0.
            if (C != 0)
            {
                Cp += B * (C / T / (float)Math.Sinh(C / T)).Squared();
            }

            Cp += D * (E / T / (float)Math.Cosh(E / T)).Squared();

            // Any NaN or infinity left from extreme temperatures is turned into 0 rather than
            // passed on.
            return !float.IsNaN(Cp) && !float.IsInfinity(Cp) ? Cp : 0;
        }

        internal static float Equation114(float T, float Tc, float[] coeffs)
        {
            return Equation114(T / Tc, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0);
        }

        /// <summary>
        /// DIPPR equation 114, used for many second virial coefficients. T is scaled before entering function.
        /// </summary>
        internal static float Equation114(float Tr, float A, float B, float C, float D)
        {
            // The A·A/(1 − Tr) term becomes infinite as Tr approaches 1.
            float One_Tr = 1 - Tr, One_Tr_2 = One_Tr * One_Tr;
            return (float)((A * A / One_Tr) + B - 2 * A * C * One_Tr - A * D * One_Tr_2 -
                (1.0 / 3.0) * C * C * One_Tr_2 * One_Tr - 0.5 * C * D * One_Tr_2 * One_Tr_2 -
                0.2 * D * D * One_Tr_2 * One_Tr_2 * One_Tr);
        }

        internal static float Equation116(float T, float Tc, float[] coeffs)
        {
            return Equation116(T / Tc, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0);
        }

        /// <summary>
        /// DIPPR equation 116, used for many liquid heat capacities. T is scaled before entering function.
        /// </summary>
        internal static float Equation116(float Tr, float A, float B, float C, float D, float E)
        {
            float omTr = 1 - Tr;
            // Each power of (1 − Tr) needs Tr ≤ 1; above that, the fractional powers give NaN.
            return (float)(A + B * Math.Pow(omTr, 0.35) + C * Math.Pow(omTr, 2.0 / 3.0) + D * omTr + E * Math.Pow(omTr, 4.0 / 3.0));
        }

        internal static float Equation124(float T, float Tc, float[] coeffs)
        {
            return Equation124(T / Tc, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0);
        }

        /// <summary>
        /// DIPPR equation 124, used for surface tension. T is scaled before entering function.
        /// </summary>
        internal static float Equation124(float Tr, float A, float B, float C, float D, float E)
        {
            float om_Tr = 1 - Tr, om_Tr2 = om_Tr * om_Tr;
            // B/(1 − Tr) becomes infinite at Tr = 1.
            return (float)(A + B / om_Tr + C * om_Tr + D * om_Tr2 + E * om_Tr2 * om_Tr);
        }

        internal static float Equation127(float T, float Tc, float[] coeffs)
        {
            return Equation127(T, coeffs.Length > 0 ? coeffs[0] : 0, coeffs.Length > 1 ? coeffs[1] : 0, coeffs.Length > 2 ? coeffs[2] : 0, coeffs.Length > 3 ? coeffs[3] : 0, coeffs.Length > 4 ? coeffs[4] : 0, coeffs.Length > 5 ? coeffs[5] : 0, coeffs.Length > 6 ? coeffs[6] : 0);
        }

        /// <summary>
        /// DIPPR equation 127, used for specific enthalpy.
        /// </summary>
        internal static float Equation127(float T, float A, float B, float C, float D, float E, float F, float G)
        {
            // Sums three (B, C) pairs. Pairs left at 0 by the wrapper produce NaN inside
            // Equation127Terms, which is turned into 0, so they add nothing.
            return A + Equation127Terms(T, B, C) + Equation127Terms(T, D, E) + Equation127Terms(T, F, G);
        }

        internal static float Equation127Terms(float T, float B, float C)
        {
            // For large C/T the float cast of Math.Exp overflows to infinity, giving infinity over
            // infinity. That NaN is then returned as 0.
            float answer = B * ((C / T).Squared() * (float)Math.Exp(C / T) / ((float)Math.Exp(C / T) - 1).Squared());
            return !float.IsNaN(answer) && !float.IsInfinity(answer) ? answer : 0;
        }

        public override bool Equals(object obj)
        {
            // A one-component mixture equals its sole component. Fluids otherwise match by Name,
            // with WATER and WATER VAPOR treated as equal in both directions.
            return obj is FluidMixture ? (obj as FluidMixture).Components.Length == 1 && Equals((obj as FluidMixture).Components[0]) : obj is Fluid ?
                (obj as Fluid).Name == Name || (obj as Fluid).Name == "WATER" && Name == "WATER VAPOR" ||
                    (obj as Fluid).Name == "WATER VAPOR" && Name == "WATER" : false;
        }

        public override int GetHashCode()
        {
            // Maps WATER VAPOR to WATER so the pair that Equals treats as equal also hashes alike;
            // a null Name hashes as "".
            return (Name == "WATER VAPOR" ? "WATER" : Name ?? "").GetHashCode();
        }

        /// <summary>
        /// Maps each DIPPR equation number to its wrapper, which GetDIPPREquation returns for use
        /// as a coefficient delegate.
        /// </summary>
        internal static Dictionary<int, Func<float, float, float[], float>> DIPPREquations = new Dictionary<int, Func<float, float, float[], float>>
        {
            { 100, Equation100 },
            { 102, Equation102 },
            { 105, Equation105 },
            { 106, Equation106 },
            { 107, Equation107 },
            { 114, Equation114 },
            { 116, Equation116 },
            { 124, Equation124 },
            { 127, Equation127 }
        };

        /// <summary>
        /// Nothing is rebuilt here, so the NonSerialized arrays and delegates stay null after
        /// deserialization.
        /// </summary>
        public void OnDeserialization(object sender)
        {
        }
    }

    /// <summary>
    /// This class imlpements IEqualityComparer.
    /// </summary>
    class FluidComparer : IEqualityComparer<Fluid>
    {
        public bool Equals(Fluid a, Fluid b)
        {
            // Returns false whenever either side is null, including when both are; otherwise it
            // defers to Fluid.Equals.
            return a == null || b == null ? false : a.Equals(b);
        }

        public int GetHashCode(Fluid obj)
        {
            // Hashes by Name alone.
            return obj.Name.GetHashCode();
        }
    }
}

/*
 * Converts physical quantities between selectable units and one base unit per quantity: metres,
 * square metres, cubic metres, kilograms, radians, seconds, pascals, kelvin, kg/m³, m³/s, kg/s,
 * kg/m²s, watts and plain fractions. It also supplies short text labels and enum value lists for
 * each unit family. The static constructor fills a factor dictionary per quantity, where each
 * factor is the size of one unit in the base unit, and then builds the label dictionaries.
 * ConvertToStandard multiplies by the factor and ConvertFromStandard divides by the same factor,
 * so the two undo each other; temperature and gauge pressure use offsets instead.
 * ConvertBetweenSystems maps a CAD drawing's unit system onto the length units here.
 */
using System;
using System.Collections.Generic;
using Eyeshot = devDept.Geometry;

namespace Insight.Common.Units
{
    /// <summary>
    /// All state is static and is built once by the static constructor before any member is first
    /// used, so the class is never instantiated.
    /// </summary>
    class Units
    {
        internal const float OneFoot = 0.3048f;

        #region Dictionaries
        // These are dictionaries to enable conversion factors between different units
        internal static Dictionary<LengthUnit, double> lengthConversionDict = new Dictionary<LengthUnit, double>();
        /// <summary>
        /// Each factor dictionary maps a unit to the size of one of that unit in its quantity's
        /// base unit; areaConversionDict[cm2] is 1E-4 because 1 cm² is 0.0001 m². Temperature and
        /// gas concentration have no factor dictionary.
        /// </summary>
        internal static Dictionary<AreaUnit, double> areaConversionDict = new Dictionary<AreaUnit, double>();
        internal static Dictionary<VolumeUnit, double> volumeConversionDict = new Dictionary<VolumeUnit, double>();
        internal static Dictionary<MassUnit, double> massConversionDict = new Dictionary<MassUnit, double>();
        internal static Dictionary<AngleUnit, double> angleConversionDict = new Dictionary<AngleUnit, double>();
        internal static Dictionary<VelocityUnit, double> velocityConversionDict = new Dictionary<VelocityUnit, double>();
        internal static Dictionary<TimeUnit, double> timeConversionDict = new Dictionary<TimeUnit, double>();
        internal static Dictionary<PressureUnit, double> pressureConversionDict = new Dictionary<PressureUnit, double>();
        internal static Dictionary<VolumeFractionUnit, double> volumeFractionConversionDict = new Dictionary<VolumeFractionUnit, double>();
        internal static Dictionary<DensityUnit, double> densityConversionDict = new Dictionary<DensityUnit, double>();
        internal static Dictionary<VolumeFlowRateUnit, double> volumeFlowRateConversionDict = new Dictionary<VolumeFlowRateUnit, double>();
        internal static Dictionary<MassFlowRateUnit, double> massFlowRateConversionDict = new Dictionary<MassFlowRateUnit, double>();
        internal static Dictionary<MassFluxUnit, double> massFluxConversionDict = new Dictionary<MassFluxUnit, double>();
        internal static Dictionary<PowerUnit, double> powerConversionDict = new Dictionary<PowerUnit, double>();

        /// <summary>
        /// Display labels keyed by unit, assigned only in the static constructor; they hold text
        /// and play no part in the arithmetic.
        /// </summary>
        public static Dictionary<LengthUnit, string> UnitTypes { get; private set; }
        public static Dictionary<AreaUnit, string> AreaTypes { get; private set; }
        public static Dictionary<VolumeUnit, string> VolumeTypes { get; private set; }
        public static Dictionary<MassUnit, string> MassTypes { get; private set; }
        public static Dictionary<VelocityUnit, string> VelocityUnitTypes { get; private set; }
        public static Dictionary<TimeUnit, string> TimeUnitTypes { get; private set; }
        public static Dictionary<PressureUnit, string> PressureUnitTypes { get; private set; }
        public static Dictionary<TemperatureUnit, string> TemperatureUnitTypes { get; private set; }
        /// <summary>
        /// Same keys as UnitTypes but with abbreviated labels, so feet shows as "ft" here and
        /// "feet" there.
        /// </summary>
        public static Dictionary<LengthUnit, string> ShortUnitTypes { get; private set; }
        public static Dictionary<GasConcentrationUnit, string> ConcentrationTypes { get; private set; }
        /// <summary>
        /// Shares its keys with ConcentrationTypes, but each label carries a ".m" suffix.
        /// </summary>
        public static Dictionary<GasConcentrationUnit, string> ConcentrationLengthUnitTypes { get; private set; }
        public static Dictionary<VolumeFractionUnit, string> VolumeFractionUnitTypes { get; private set; }
        public static Dictionary<DensityUnit, string> DensityUnitTypes { get; private set; }
        public static Dictionary<VolumeFlowRateUnit, string> VolumeFlowRateUnitTypes { get; private set; }
        public static Dictionary<MassFlowRateUnit, string> MassFlowRateUnitTypes { get; private set; }
        public static Dictionary<MassFluxUnit, string> MassFluxUnitTypes { get; private set; }
        public static Dictionary<PowerUnit, string> PowerUnitTypes { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Each of these getters returns a new array of every value declared in the enum, ordered
        /// by underlying value. The contents follow the enum declaration, not the dictionaries
        /// here, so a declared unit with no factor or label would still be listed.
        /// </summary>
        public static Array LengthUnitOptions
        {
            get { return Enum.GetValues(typeof(LengthUnit)); }
        }

        public static Array AreaUnitOptions
        {
            get { return Enum.GetValues(typeof(AreaUnit)); }
        }

        public static Array VolumeUnitOptions
        {
            get { return Enum.GetValues(typeof(VolumeUnit)); }
        }

        public static Array MassUnitOptions
        {
            get { return Enum.GetValues(typeof(MassUnit)); }
        }

        public static Array VelocityUnitOptions
        {
            get { return Enum.GetValues(typeof(VelocityUnit)); }
        }

        public static Array TimeUnitOptions
        {
            get { return Enum.GetValues(typeof(TimeUnit)); }
        }

        public static Array PressureUnitOptions
        {
            get { return Enum.GetValues(typeof(PressureUnit)); }
        }

        public static Array TemperatureUnitOptions
        {
            get { return Enum.GetValues(typeof(TemperatureUnit)); }
        }

        public static Array ConcentrationUnitOptions
        {
            get { return Enum.GetValues(typeof(GasConcentrationUnit)); }
        }

        public static Array VolumeFractionUnitOptions
        {
            get { return Enum.GetValues(typeof(VolumeFractionUnit)); }
        }

        public static Array DensityUnitOptions
        {
            get { return Enum.GetValues(typeof(DensityUnit)); }
        }

        public static Array VolumeFlowRateUnitOptions
        {
            get { return Enum.GetValues(typeof(VolumeFlowRateUnit)); }
        }

        public static Array MassFlowRateUnitOptions
        {
            get { return Enum.GetValues(typeof(MassFlowRateUnit)); }
        }

        public static Array MassFluxUnitOptions
        {
            get { return Enum.GetValues(typeof(MassFluxUnit)); }
        }

        public static Array PowerUnitOptions
        {
            get { return Enum.GetValues(typeof(PowerUnit)); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: the velocity section reads entries from lengthConversionDict, so the
        /// length section must run first or those lookups throw KeyNotFoundException. Each Add
        /// would throw ArgumentException if the same unit were added twice.
        /// </summary>
        static Units()
        {
            #region Length
            // Base unit is the metre; 250 mm converts to 250 × 0.001 = 0.25 m.
            lengthConversionDict.Add(LengthUnit.mm, 0.001);
            lengthConversionDict.Add(LengthUnit.cm, 0.01);
            lengthConversionDict.Add(LengthUnit.meters, 1.0);
            lengthConversionDict.Add(LengthUnit.inches, 0.025399986284007407);
            lengthConversionDict.Add(LengthUnit.feet, 0.30480370641307);
            #endregion

            #region Area
            // Base unit is the square metre; 3 cm² becomes 3 × 1E-4 = 3E-4 m².
            areaConversionDict.Add(AreaUnit.mm2, 1E-6);
            areaConversionDict.Add(AreaUnit.cm2, 1E-4);
            areaConversionDict.Add(AreaUnit.m2, 1.0);
            areaConversionDict.Add(AreaUnit.in2, 0.0006451593032277644);
            areaConversionDict.Add(AreaUnit.ft2, 0.09290529944314495);
            #endregion

            #region Volume
            // Base unit is the cubic metre; 2 ft³ becomes about 2 × 0.02832 = 0.05664 m³.
            volumeConversionDict.Add(VolumeUnit.mm3, 1E-9);
            volumeConversionDict.Add(VolumeUnit.cm3, 1.0000000000000002E-6);
            volumeConversionDict.Add(VolumeUnit.m3, 1.0);
            volumeConversionDict.Add(VolumeUnit.in3, 1.638703745298499E-05);
            volumeConversionDict.Add(VolumeUnit.ft3, 0.028317879615686707);
            #endregion

            #region Mass
            // Base unit is the kilogram; 10 lb becomes 10 × 0.453592 = 4.53592 kg.
            massConversionDict.Add(MassUnit.kg, 1.0);
            massConversionDict.Add(MassUnit.lb, 0.453592);
            #endregion

            #region Angle
            // Base unit is the radian; 180 degrees becomes 180 × 0.0174533, about 3.14159 rad.
            angleConversionDict.Add(AngleUnit.degrees, 0.017453292519943295);
            angleConversionDict.Add(AngleUnit.radians, 1.0);
            #endregion

            #region Time
            // Base unit is the second; 1.5 hours becomes 1.5 × 3600 = 5400 s.
            timeConversionDict.Add(TimeUnit.hours, 3600.0);
            timeConversionDict.Add(TimeUnit.minutes, 60.0);
            timeConversionDict.Add(TimeUnit.seconds, 1.0);
            #endregion

            #region Velocity
            //The velocities are set relative to metersPerSecond because that will be the common output unit of ALOHA analysis.
            velocityConversionDict.Add(VelocityUnit.millimetersPerSecond, lengthConversionDict[LengthUnit.mm]);
            // A per-second velocity unit takes the factor of its length unit because the time base
            // is already seconds; 10 ft/s becomes about 10 × 0.3048 = 3.048 m/s.
            velocityConversionDict.Add(VelocityUnit.centimetersPerSecond, lengthConversionDict[LengthUnit.cm]);
            velocityConversionDict.Add(VelocityUnit.feetPerSecond, lengthConversionDict[LengthUnit.feet]);
            velocityConversionDict.Add(VelocityUnit.inchesPerSecond, lengthConversionDict[LengthUnit.inches]);
            velocityConversionDict.Add(VelocityUnit.metersPerSecond, 1.0);
            // Miles per hour folds both the mile length and the hour into one factor; 60 mph
            // becomes 60 × 0.44704 = 26.8224 m/s.
            velocityConversionDict.Add(VelocityUnit.milesPerHour, 0.44704);
            #endregion

            #region Pressure
            //AtmP, PA = 101325, Pa is the "standard" referenced in ALOHA
            pressureConversionDict.Add(PressureUnit.atm, 101325);
            // bara and barg share one factor; the difference between absolute and gauge bar is
            // applied as an offset in the conversion methods, not here. 1.5 bar(a) becomes 150000
            // Pa.
            pressureConversionDict.Add(PressureUnit.bara, 100000);
            pressureConversionDict.Add(PressureUnit.barg, 100000);
            pressureConversionDict.Add(PressureUnit.pascal, 1.0);
            // 2 psi becomes 2 × 6894.75729 = 13789.51458 Pa.
            pressureConversionDict.Add(PressureUnit.psi, 6894.75729);
            pressureConversionDict.Add(PressureUnit.kiloPascal, 1000);
            pressureConversionDict.Add(PressureUnit.megaPascal, 1000000);
            #endregion

            #region Gas Volume Fraction
            // Base is a plain fraction; 5 %vol becomes 0.05 and 200 ppm becomes 0.0002.
            volumeFractionConversionDict.Add(VolumeFractionUnit.percentVolume, 0.01);
            volumeFractionConversionDict.Add(VolumeFractionUnit.ppm, 1E-6);
            #endregion

            #region Density
            densityConversionDict.Add(DensityUnit.kgm3, 1.0);
            #endregion

            #region Volume Flow Rate
            volumeFlowRateConversionDict.Add(VolumeFlowRateUnit.m3s, 1.0);
            // Per-hour rates divide by 3600 to reach per-second, so 7200 m³/hr becomes 2 m³/s; the
            // mass flow rate and mass flux sections below use the same factor.
            volumeFlowRateConversionDict.Add(VolumeFlowRateUnit.m3hr, 1 / 3600.0);
            #endregion

            #region Mass Flow Rate
            massFlowRateConversionDict.Add(MassFlowRateUnit.kgs, 1.0);
            massFlowRateConversionDict.Add(MassFlowRateUnit.kghr, 1 / 3600.0);
            #endregion

            #region Mass Flux
            massFluxConversionDict.Add(MassFluxUnit.kgm2s, 1.0);
            massFluxConversionDict.Add(MassFluxUnit.kgm2hr, 1 / 3600.0);
            #endregion

            #region Power
            powerConversionDict.Add(PowerUnit.W, 1.0);
            powerConversionDict.Add(PowerUnit.kW, 1000);
            powerConversionDict.Add(PowerUnit.MW, 1E6);
            #endregion

            #region Names
            // Each label dictionary maps a unit to the text shown beside a value. Angle has a
            // factor dictionary but no label dictionary, while temperature and gas concentration
            // have labels but no factors.
            UnitTypes = new Dictionary<LengthUnit, string>()
            {
                {LengthUnit.meters, "meters"},
                {LengthUnit.cm, "cm"},
                {LengthUnit.mm, "mm"},
                {LengthUnit.feet, "feet"},
                {LengthUnit.inches, "inches"}
            };
            AreaTypes = new Dictionary<AreaUnit, string>()
            {
                {AreaUnit.m2, "m²"},
                {AreaUnit.cm2, "cm²"},
                {AreaUnit.mm2, "mm²"},
                {AreaUnit.ft2, "ft²"},
                {AreaUnit.in2, "in²"}
            };
            VolumeTypes = new Dictionary<VolumeUnit, string>()
            {
                {VolumeUnit.m3, "m³"},
                {VolumeUnit.cm3, "cm³"},
                {VolumeUnit.mm3, "mm³"},
                {VolumeUnit.ft3, "ft³"},
                {VolumeUnit.in3, "in³"}
            };
            MassTypes = new Dictionary<MassUnit, string>()
            {
                {MassUnit.kg, "kg"},
                {MassUnit.lb, "lb"}
            };

            ConcentrationTypes = new Dictionary<GasConcentrationUnit, string>()
            {
                {GasConcentrationUnit.percentLEL, "%LEL"},
                {GasConcentrationUnit.ppm, "ppm"},
            };
            ConcentrationLengthUnitTypes = new Dictionary<GasConcentrationUnit, string>()
            {
                {GasConcentrationUnit.percentLEL, "LEL.m"},
                {GasConcentrationUnit.ppm, "ppm.m"},
            };
            ShortUnitTypes = new Dictionary<LengthUnit, string>()
            {
                {LengthUnit.meters, "m"},
                {LengthUnit.cm, "cm"},
                {LengthUnit.mm, "mm"},
                {LengthUnit.feet, "ft"},
                {LengthUnit.inches, "in"}
            };
            VelocityUnitTypes = new Dictionary<VelocityUnit, string>()
            {
                {VelocityUnit.metersPerSecond, "m/s"},
                {VelocityUnit.centimetersPerSecond, "cm/s"},
                {VelocityUnit.millimetersPerSecond, "mm/s"},
                {VelocityUnit.feetPerSecond, "ft/s"},
                {VelocityUnit.inchesPerSecond, "in/s"},
                {VelocityUnit.milesPerHour, "mph"},
            };
            TimeUnitTypes = new Dictionary<TimeUnit, string>()
            {
                {TimeUnit.hours, "hr"},
                {TimeUnit.minutes, "min"},
                {TimeUnit.seconds, "s"},
            };
            PressureUnitTypes = new Dictionary<PressureUnit, string>()
            {
                {PressureUnit.atm, "atm"},
                {PressureUnit.bara, "bar(a)"},
                {PressureUnit.barg, "bar(g)"},
                {PressureUnit.pascal, "Pa"},
                {PressureUnit.kiloPascal, "kPa"},
                {PressureUnit.megaPascal, "MPa"},
                {PressureUnit.psi, "psi"},
            };
            // Temperature has labels here even though it has no factor dictionary; its conversions
            // are the switch statements in the conversion methods.
            TemperatureUnitTypes = new Dictionary<TemperatureUnit, string>()
            {
                {TemperatureUnit.centigrade, "°C"},
                {TemperatureUnit.kelvin, "K"},
                {TemperatureUnit.fahrenheit, "F"},
            };
            VolumeFractionUnitTypes = new Dictionary<VolumeFractionUnit, string>()
            {
                {VolumeFractionUnit.percentVolume, "%vol"},
                {VolumeFractionUnit.ppm, "ppm"},
            };
            DensityUnitTypes = new Dictionary<DensityUnit, string>()
            {
                {DensityUnit.kgm3, "kg/m³"},
            };
            VolumeFlowRateUnitTypes = new Dictionary<VolumeFlowRateUnit, string>()
            {
                {VolumeFlowRateUnit.m3s, "m³/s"},
                {VolumeFlowRateUnit.m3hr, "m³/hr"},
            };
            MassFlowRateUnitTypes = new Dictionary<MassFlowRateUnit, string>()
            {
                {MassFlowRateUnit.kgs, "kg/s"},
                {MassFlowRateUnit.kghr, "kg/hr"},
            };
            MassFluxUnitTypes = new Dictionary<MassFluxUnit, string>()
            {
                {MassFluxUnit.kgm2s, "kg/m²s"},
                {MassFluxUnit.kgm2hr, "kg/m²hr"},
            };
            PowerUnitTypes = new Dictionary<PowerUnit, string>()
            {
                {PowerUnit.W, "W"},
                {PowerUnit.kW, "kW"},
                {PowerUnit.MW, "MW"},
            };
            #endregion
        }
        #endregion

        #region Converting to International System
        /// <summary>
        /// Converts length to metres by multiplying by the factor. A unit with no entry in
        /// lengthConversionDict throws KeyNotFoundException, and every other dictionary-backed
        /// overload below behaves the same way.
        /// </summary>
        internal static double ConvertToStandard(double value, LengthUnit from)
        {
            return value * lengthConversionDict[from];
        }

        internal static double ConvertToStandard(double value, AreaUnit from)
        {
            return value * areaConversionDict[from];
        }

        internal static double ConvertToStandard(double value, VolumeUnit from)
        {
            return value * volumeConversionDict[from];
        }

        internal static double ConvertToStandard(double value, MassUnit from)
        {
            return value * massConversionDict[from];
        }

        internal static double ConvertToStandard(double value, VelocityUnit from)
        {
            return value * velocityConversionDict[from];
        }

        internal static double ConvertToStandard(double value, TimeUnit from)
        {
            return value * timeConversionDict[from];
        }

        /// <summary>
        /// Gauge pressure is measured above CFD.Fluid.NormalPressure, so after scaling bar to
        /// pascals that value is added: 0 bar(g) gives NormalPressure itself and 2 bar(g) gives
        /// 200000 Pa plus NormalPressure. All other pressure units are absolute and use the factor
        /// alone, so 2 atm becomes 202650 Pa.
        /// </summary>
        internal static double ConvertToStandard(double value, PressureUnit from)
        {
            // Barg is special case - cannot use factor if value is zero
            if (from == PressureUnit.barg) 
                return value * pressureConversionDict[from] + CFD.Fluid.NormalPressure;
            return value * pressureConversionDict[from];
        }

        /// <summary>
        /// Converts temperature to kelvin with offsets rather than a factor dictionary. Any unit
        /// not named in the switch falls to the default branch and is returned unchanged.
        /// </summary>
        internal static double ConvertToStandard(double value, TemperatureUnit from)
        {
            switch (from)
            {
                case TemperatureUnit.kelvin:
                    return value;
                case TemperatureUnit.centigrade:
                    return value + 273.15; // Can't use division factor for Temperature because it has to be a difference...
                case TemperatureUnit.fahrenheit:
                    // 212 °F gives (212 − 32) × 5 / 9 + 273.15 = 373.15 K.
                    return (value - 32) * 5 / 9 + 273.15;
                default:
                    return value;
            }
        }

        /// <summary>
        /// The float is widened to double for the multiplication, and the product is narrowed back
        /// to float, so the result carries float precision; 50 %vol becomes 0.5f.
        /// </summary>
        internal static float ConvertToStandard(float value, VolumeFractionUnit from)
        {
            return (float)(value * volumeFractionConversionDict[from]);
        }

        internal static double ConvertToStandard(double value, DensityUnit from)
        {
            return value * densityConversionDict[from];
        }

        internal static double ConvertToStandard(double value, VolumeFlowRateUnit from)
        {
            return value * volumeFlowRateConversionDict[from];
        }

        internal static double ConvertToStandard(double value, MassFlowRateUnit from)
        {
            return value * massFlowRateConversionDict[from];
        }

        internal static double ConvertToStandard(double value, MassFluxUnit from)
        {
            return value * massFluxConversionDict[from];
        }

        internal static double ConvertToStandard(double value, PowerUnit from)
        {
            return value * powerConversionDict[from];
        }

        internal static double ConvertToStandard(double value, AngleUnit from)
        {
            return value * angleConversionDict[from];
        }
        #endregion

        #region Converting from International System
        /// <summary>
        /// Reverses the matching ConvertToStandard by dividing by the same factor, so 0.25 m to mm
        /// is 0.25 / 0.001 = 250. A round trip through both returns the input up to floating-point
        /// rounding. Every dictionary-backed overload below works the same way and throws
        /// KeyNotFoundException for a unit with no entry.
        /// </summary>
        internal static double ConvertFromStandard(double value, LengthUnit to)
        {
            return value / lengthConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, AreaUnit to)
        {
            return value / areaConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, VolumeUnit to)
        {
            return value / volumeConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, MassUnit to)
        {
            return value / massConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, VelocityUnit to)
        {
            return value / velocityConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, TimeUnit to)
        {
            return value / timeConversionDict[to];
        }

        /// <summary>
        /// Removes the gauge offset before scaling, so a standard pressure equal to NormalPressure
        /// shows as 0 bar(g), and NormalPressure plus 150000 Pa shows as 1.5 bar(g). Other units
        /// only divide, so 101325 Pa is 1 atm.
        /// </summary>
        internal static double ConvertFromStandard(double value, PressureUnit to)
        {            
            // Barg is special case - cannot use factor if value is zero (which is a legit startup condition)
            if (to == PressureUnit.barg)
                return (value - CFD.Fluid.NormalPressure) / pressureConversionDict[to];
            return value / pressureConversionDict[to];
        }

        /// <summary>
        /// Uses the same float narrowing as the forward overload; 0.0002 becomes 200 ppm.
        /// </summary>
        internal static float ConvertFromStandard(float value, VolumeFractionUnit to)
        {
            return (float)(value / volumeFractionConversionDict[to]);
        }

        /// <summary>
        /// Reverses the kelvin offsets of the forward overload: 373.15 K gives (373.15 − 273.15) ×
        /// 9 / 5 + 32 = 212 °F. As in ConvertToStandard, unlisted units return the value unchanged.
        /// </summary>
        internal static double ConvertFromStandard(double value, TemperatureUnit to)
        {
            switch (to)
            {
                case TemperatureUnit.kelvin:
                    return value;
                case TemperatureUnit.centigrade:
                    return value - 273.15; // Can't use division factor for Temperature because it has to be a difference...
                case TemperatureUnit.fahrenheit:
                    return (value - 273.15) * 9 / 5 + 32;
                default:
                    return value;
            }
        }

        internal static double ConvertFromStandard(double value, DensityUnit to)
        {
            return value / densityConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, VolumeFlowRateUnit to)
        {
            return value / volumeFlowRateConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, MassFlowRateUnit to)
        {
            return value / massFlowRateConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, MassFluxUnit to)
        {
            return value / massFluxConversionDict[to];
        }

        internal static double ConvertFromStandard(double value, PowerUnit to)
        {
            return value / powerConversionDict[to];
        }

        /// <summary>
        /// Dividing by the degree factor turns about 3.14159 rad into 180 degrees.
        /// </summary>
        internal static double ConvertFromStandard(double value, AngleUnit to)
        {
            return value / angleConversionDict[to];
        }
        #endregion

        #region Converting Between CAD Units and Standards
        /// <summary>
        /// Maps a CAD unit system onto the length unit of the same name. For metres, centimetres,
        /// millimetres, feet and inches it returns true and sets d3dUnit. For any other unit system
        /// it returns false and still sets d3dUnit to meters, because an out parameter must be
        /// assigned on every path, so d3dUnit means something only when the result is true.
        /// </summary>
        internal static bool ConvertBetweenSystems(Eyeshot.unitSystemType eyeshotUnit, out LengthUnit d3dUnit)
        {
            bool result = false;
            if (eyeshotUnit == Eyeshot.unitSystemType.unitMeters)
            {
                d3dUnit = LengthUnit.meters;
                result = true;
            }
            else if (eyeshotUnit == Eyeshot.unitSystemType.unitCentimeters)
            {
                d3dUnit = LengthUnit.cm;
                result = true;
            }
            else if (eyeshotUnit == Eyeshot.unitSystemType.unitMillimeters)
            {
                d3dUnit = LengthUnit.mm;
                result = true;
            }
            else if (eyeshotUnit == Eyeshot.unitSystemType.unitFeet)
            {
                d3dUnit = LengthUnit.feet;
                result = true;
            }
            else if (eyeshotUnit == Eyeshot.unitSystemType.unitInches)
            {
                d3dUnit = LengthUnit.inches;
                result = true;
            }
            else
            {
                // This value is only a placeholder for the out parameter; the false result is what
                // marks that no matching length unit exists.
                d3dUnit = LengthUnit.meters;
                // No work for yards, kilometers
               result = false;
            }
            return result;
        }
        #endregion
    }
}

/*
 * Checks conversions to and from the standard units, which the expected numbers show to be pascal,
 * kelvin and kilograms per second. Also checks that stored quantities keep their value when their
 * unit or display value changes.
 */
using Insight.Common.Units;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The unit conversions every quantity goes through.
    /// </summary>
    public class UnitsTests
    {
        [Fact]
        public void Conversions_GaugePressureAndTemperatureOffsetsAndRoundTrips()
        {
            // Gauge pressure adds one atmosphere; absolute bar does not.
            Assert.Equal(301325, Units.ConvertToStandard(2, PressureUnit.barg), 6);
            // 2 barg is 2 × 100000 + 101325 = 301325 Pa, while 2 bara is 200000 Pa.
            Assert.Equal(200000, Units.ConvertToStandard(2, PressureUnit.bara), 6);
            Assert.Equal(2, Units.ConvertFromStandard(301325, PressureUnit.barg), 9);

            // 68 °F is (68 − 32) × 5/9 = 20 °C, which is 293.15 K.
            Assert.Equal(293.15, Units.ConvertToStandard(68, TemperatureUnit.fahrenheit), 9);
            Assert.Equal(20, Units.ConvertFromStandard(293.15, TemperatureUnit.centigrade), 9);

            Assert.Equal(1.5, Units.ConvertFromStandard(Units.ConvertToStandard(1.5, LengthUnit.feet), LengthUnit.feet), 12);
            // 1 kg/s is 3600 kg/h.
            Assert.Equal(3600, Units.ConvertFromStandard(1, MassFlowRateUnit.kghr), 9);
        }

        [Fact]
        public void UnitSwitched_OnAStoredQuantity_KeepsItsValue()
        {
            var pressure = new Pressure(101325, PressureUnit.pascal);
            var temperature = new Temperature(293.15, TemperatureUnit.centigrade);
            var speed = new Speed(1.234, VelocityUnit.metersPerSecond);
            var time = new Time(90, TimeUnit.seconds);
            var point = new Insight.Maths.LengthPoint3D(1.234, 0, 0, LengthUnit.meters);

            pressure.Unit = PressureUnit.kiloPascal;
            temperature.Unit = TemperatureUnit.kelvin;
            speed.Unit = VelocityUnit.milesPerHour;
            time.Unit = TimeUnit.minutes;
            point.Unit = LengthUnit.mm;

            // Each Value stays the number given at construction. This holds even for the
            // temperature built as 293.15 in centigrade, so neither the constructor nor the unit
            // switch converts it.
            Assert.Equal(101325, pressure.Value, 9);
            Assert.Equal(293.15, temperature.Value, 9);
            Assert.Equal(1.234, speed.Value, 9);
            Assert.Equal(90, time.Value, 9);
            Assert.Equal(1.234, point.X, 9);
        }

        [Fact]
        public void DisplayValueSetToZero_OnANewQuantity_ClearsItsValue()
        {
            var fraction = new VolumeFraction(0.5f);
            var length = new Insight.Maths.LengthPoint(2.0, LengthUnit.meters);

            fraction.DisplayValue = 0;
            length.DisplayValue = 0;

            // A display value of zero sets the stored value to zero, whatever the unit.
            Assert.Equal(0, fraction.Value);
            Assert.Equal(0, length.Value);
        }

        [Fact]
        public void PointAndVectorMadeFromCoordinates_WithNoProjectOpen_AreInMeters()
        {
            Assert.Null(Project.Current);
            Assert.Equal(LengthUnit.meters, new Insight.Maths.LengthPoint3D(1, 2, 3).Unit);
            Assert.Equal(LengthUnit.meters, new Insight.Maths.LengthVector3D(1, 2, 3).Unit);
        }
    }
}

/*
 * Models a liquid pool whose release is evaporation from a surface. Density is the fluid's liquid
 * density at the release temperature. Mass flux and regression rate are worked out on each read
 * from the mass flow rate and the surface area, so they follow any change to either. Every
 * constructor runs the parameterless one first for labels and colour. Those taking a surface then
 * set fluid, surface, speed and temperature and call Regen(false). Each CalcProperties method
 * turns a flux, a regression rate or a burning-rate estimate into a mass flow rate, and only when
 * the surface is valid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Insight;
using Insight.Common.Units;
using Insight.Maths;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD
{
    [Serializable]
    [DisplayName("Evaporating Pool")]
    public class EvaporatingPool : GenericEmission, INotifyPropertyChanged, IDeserializationCallback
    {
        #region - PROPERTIES -
        [Category("Release Conditions")]
        [DisplayName("Density")]
        [Description("The liquid density of the release.")]
        [ReadOnly(true)]
        [Browsable(true)]
        [PropertyOrder(6)]
        public override Density Density { get { return new Density(Fluid.GetLiquidDensity(ReleaseTemperature)); } }

        [Category("Release Conditions")]
        [DisplayName("Shape")]
        [Description("The shape of the pool.")]
        [ExpandableObject]
        [PropertyOrder(8)]
        public override InflowShape FlowSurface
        {
            get { return flowSurface; }
            // Raising the change event lets bound views such as the property grid pick up a newly
            // assigned shape.
            set { flowSurface = value; NotifyChanged("FlowSurface"); }
        }
        [Browsable(false)]
        public override Speed ReleaseVelocity { get { return base.ReleaseVelocity; } set { base.ReleaseVelocity = value; } }

        [Category("Release Conditions")]
        [DisplayName("Temperature")]
        [Description("The initial temperature of the pool.")]
        [ReadOnly(true)]
        public override Temperature ReleaseTemperature
        {
            get { return base.ReleaseTemperature; }
            set { base.ReleaseTemperature = value; }
        }


        [Category("Release Conditions")]
        [DisplayName("Volume Flow Rate")]
        [Description("The evaporation rate, expressed as the gas-phase volume flow rate")]
        [ReadOnly(true)]
        [PropertyOrder(3)]
        public override VolumeFlowRate VolumeFlowRate
        {
            get { return base.VolumeFlowRate; }
            set { base.VolumeFlowRate = value; }
        }

        [Category("Release Conditions")]
        [DisplayName("Mass Flow Rate")]
        [Description("The evaporation rate of liquid from the pool.")]
        [ReadOnly(true)]
        [PropertyOrder(4)]
        public override MassFlowRate MassFlowRate
        {
            get { return base.MassFlowRate; }
            set { base.MassFlowRate = value; }
        }

        [Category("Release Conditions")]
        [DisplayName("Mass Flux")]
        [Description("The evaporation rate of liquid from the pool, per unit area.")]
        [ReadOnly(true)]
        [PropertyOrder(5)]
        public MassFlux MassFlux
        {
            // Flux is mass flow rate divided by surface area. It falls back to zero when there is
            // no surface or its area is not positive, so it never divides by zero.
            get { return (FlowSurface != null && FlowSurface.Area.Value > 0.0D) ? (this.MassFlowRate / FlowSurface.Area) : MassFlux.Zero; }
        }

        [Category("Release Conditions")]
        [DisplayName("Regresssion Rate")]
        [Description("The downward vertical speed of the pool's surface.")]
        [ReadOnly(true)]
        [PropertyOrder(5)]
        public Speed RegressionRate
        {
            // Divides mass flux by liquid density, e.g. flux 0.5 over density 500 gives 0.001,
            // passed with the millimetres-per-second unit argument. Zero or missing flux gives
            // Speed.Zero.
            get { return (MassFlux != null && MassFlux.Value > 0.0D) ? new Speed(MassFlux.Value / Density.Value, VelocityUnit.millimetersPerSecond, 2) : Speed.Zero; }
        }

        [Browsable(false)]
        public override string ToolTipSummary
        {
            get
            {
                return "Evaporating Pool\n"
                + Fluid.ToString()
                + "\n" + MassFlowRate.ToStringWithoutBrackets()
                + "\n" + ReleaseTemperature.ToStringWithoutBrackets();
            }
        }
        
        #endregion

        #region - CONSTRUCTORS -
        internal EvaporatingPool() : base()
        {
            InstantiateLabels("Preview: Evaporating Pool");
            EntityColor = System.Drawing.Color.LightSkyBlue;
        }

        
        internal EvaporatingPool(string name) : this()
        {
            Name = name;
        }

        /// <summary>
        /// Copies are named "Copy of " plus the source name. Only surface, fluid, velocity and
        /// temperature are passed on; the mass flow rate is not among the arguments.
        /// </summary>
        internal EvaporatingPool(EvaporatingPool another)
            : this("Copy of " + another.Name, another)
        { }

        internal EvaporatingPool(string name, GenericEmission another)
            : this(
                name,
                another.FlowSurface,
                another.Fluid,
                another.ReleaseVelocity,
                another.ReleaseTemperature)
        { }

        /// <summary>
        /// Builds a circular surface centred on origin with its normal along +Z, then continues as
        /// for any other surface.
        /// </summary>
        internal EvaporatingPool(string name, LengthPoint3D origin, Fluid fluid, Speed speed, Temperature temperature, LengthPoint diameter)
            : this(name, new CircularInflow(origin, devDept.Geometry.Vector3D.AxisZ, diameter), fluid, speed, temperature)
        {
        }

        /// <summary>
        /// Fluid is set before FlowSurface and all values before Regen(false), so the regeneration
        /// sees a fully populated pool.
        /// </summary>
        internal EvaporatingPool(string name, InflowShape surface, Fluid fluid, Speed speed, Temperature temperature) : this()
        {
            Name = name;
            Fluid = fluid;
            FlowSurface = surface;
            ReleaseVelocity = new Speed(speed);
            ReleaseTemperature = new Temperature(temperature);
            Visible = true;
            Regen(false);
        }


        #endregion

        #region - METHODS -
        internal void CalcPropertiesFromMassFlux(MassFlux massFlux)
        {
            // Mass flow rate is flux times area. An invalid surface leaves every property
            // unchanged.
            if (FlowSurface.IsValid()) 
                CalcPropertiesFromFlowRate(new MassFlowRate(massFlux.Value * FlowSurface.Area.Value));
        }

        internal void CalcPropertiesFromRegressionRate(Speed regressionRate)
        {
            // Mass flow rate is liquid density at release temperature × regression rate × area,
            // e.g. 500 × 0.001 × 4 = 2.
            if (FlowSurface.IsValid()) 
                CalcPropertiesFromFlowRate(new MassFlowRate(Fluid.GetLiquidDensity(ReleaseTemperature) * regressionRate.Value * FlowSurface.Area.Value));
        }

        internal void CalcPropertiesAuto()
        {

            if (FlowSurface.IsValid())
            {
                // w is the diameter of a circle with the same area as the surface, sqrt(4A/π); an
                // area of π gives w = 2 whatever the actual shape.
                float w = (float)Math.Sqrt((4.0d * FlowSurface.Area.Value) / Math.PI);
                float burnRate = Fluid.BurningRate((float)ReleaseTemperature.Value, w);
                // The fluid's burning rate, taken at the release temperature and diameter w, is
                // treated as a per-area rate and multiplied by the area.
                CalcPropertiesFromFlowRate(new MassFlowRate(burnRate * FlowSurface.Area.Value));
            }
        }

        internal override bool HasSameConditionsAs(Inflow another)
        {
            EvaporatingPool p = another as EvaporatingPool;
            // Any inflow that is not an evaporating pool never matches. Otherwise shape,
            // temperature, velocity, mass flow rate and fluid must all agree, with the numbers
            // compared exactly.
            if (p == null) return false;
            else return (p.FlowSurface.IsSameAs(this.FlowSurface) && p.ReleaseTemperature.Value == ReleaseTemperature.Value && p.ReleaseVelocity.Value == ReleaseVelocity.Value && p.MassFlowRate.Value == MassFlowRate.Value && p.Fluid.Equals(Fluid));
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        #endregion

        /// <summary>
        /// The event field is excluded from serialization, so subscribers are not written out with
        /// the pool.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

    }
}

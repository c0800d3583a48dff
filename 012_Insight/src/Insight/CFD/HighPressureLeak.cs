/*
 * Models pressurised gas escaping through a circular hole and expanding to atmospheric pressure,
 * and turns that release into CFD inlet conditions. CalcProperties applies choked or subsonic
 * isentropic orifice relations to the upstream pressure, temperature and fluid data. From these it
 * gets the mass flow and the expanded disk's temperature, velocity, density and diameter, then
 * places FlowSurface one disk diameter downstream of HoleSurface. For a finite inventory or a
 * shutdown, CalcDepressurization steps lightweight copies forward in time into a time-keyed
 * profile; TransientConditions caches it, Regen clears it and InterpolateTransient rebuilds it
 * when first needed. Boundary-condition callbacks, timestep limits and mesh adaption all read that
 * profile by linear interpolation at the simulation's elapsed time, while the inRegen flag keeps
 * property notifications from re-entering Regen.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Common.Units;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Insight.Risk;
using Insight.Octrees;
using System.Runtime.Serialization;
using System.Linq;
using System.Threading.Tasks;
using Insight.CFD.UserInterface;

namespace Insight.CFD
{
    /// <summary>
    /// OnDeserializationAction fills surfaces, inventory and blowdown settings that come back null
    /// and rebuilds the unserialized transient profile when there is a shutdown or an inventory.
    /// </summary>
    [Serializable]
    [DisplayName("High Pressure Leak")]
    public class HighPressureLeak : Inflow, INotifyPropertyChanged, IDeserializationCallback
     {

        /// <summary>
        /// The backing field is NonSerialized, so subscribers are not written when the leak is
        /// serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Multiplies every orifice flux in CalcProperties and CalcPropertiesFromFlowRate, and also
        /// reduces the hole area in the subsonic disk-velocity continuity step.
        /// </summary>
        private double dischargeCoefficient = 0.8;
        private LengthPoint diskDiameter = new LengthPoint(0.1);
        private Common.Units.Pressure diskPressure = new Common.Units.Pressure(Common.Units.Pressure.Atmospheric.Value, PressureUnit.pascal);
        private Temperature diskTemperature = new Temperature();
        private Speed diskVelocity = new Speed();
        private Density diskDensityUnit = new Density();
        private MassFlowRate massFlowRateUnit = new MassFlowRate();
        /// <summary>
        /// Extra flow through the blowdown valve; CalcProperties only refreshes it while
        /// HasBlowdown is true, and TotalMassFlowRate only adds it from BlowdownTime onwards.
        /// </summary>
        internal MassFlowRate BlowdownFlowRate { get; set; } = new MassFlowRate();
        private bool choked;
        
        private Common.Units.Pressure upstreamPressure = new Common.Units.Pressure(Common.Units.Pressure.Atmospheric.Value, PressureUnit.pascal);
        private Temperature upstreamTemperature = new Temperature();

        /// <summary>
        /// Infinite by default, which keeps HasBlowdown false until a finite positive time is set.
        /// </summary>
        protected Time blowdownTime = new Time(double.PositiveInfinity);
        protected LengthPoint blowdownValveSize = new LengthPoint(0.05, LengthUnit.mm);
        /// <summary>
        /// Infinite by default, so HasInventory is false and no depressurisation is computed from
        /// the inventory.
        /// </summary>
        private Volume inventory = new Volume(double.PositiveInfinity);
        private Mass inventoryMass = new Mass();
        
        /// <summary>
        /// HoleSurface is the orifice the gas leaves through; FlowSurface is the expanded disk the
        /// CFD inlet uses, and CalcProperties resizes and repositions it.
        /// </summary>
        protected CircularInflow holeSurface = new CircularInflow(new LengthPoint(0.1, LengthUnit.mm));
        protected InflowShape flowSurface = new CircularInflow(new LengthPoint(0.1, LengthUnit.mm));

        /// <summary>
        /// Set while Regen or a flow-rate recalculation runs, so NotifyChanged does not start a
        /// nested Regen.
        /// </summary>
        private bool inRegen = false;
        /// <summary>
        /// Only read by OnDeserializationAction to build HoleSurface when none was restored, then
        /// cleared.
        /// </summary>
        private LengthPoint holeSize;
        private double diskDensity;
        private double massFlowRate;
        /// <summary>
        /// Not serialized; rebuilt by UpdateDepressurizationProfile after deserialization or on
        /// first interpolation.
        /// </summary>
        [NonSerialized]
        private Dictionary<double, HighPressureLeak> transientConditions;

        #region Properties

        [Category("Upstream / Release Conditions")]
        [DisplayName("Discharge Coefficient")]
        [Description("The discharge coefficient, which accounts for non-idealized losses.")]
        [ReadOnly(true)]
        [PropertyOrder(4)]
        public double DischargeCoefficient
        {
            get { return dischargeCoefficient; }
            set
            {
                dischargeCoefficient = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DischargeCoefficient");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Disk Diameter")]
        [Description("The diameter of the expanded disk.")]
        [ReadOnly(true)]
        public LengthPoint DiskDiameter
        {
            get { return diskDiameter; }
            set
            {
                // Keeps FlowSurface's diameter in step with the disk; the cast below requires
                // FlowSurface to be a CircularInflow.
                diskDiameter = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DiskDiameter");
                (FlowSurface as CircularInflow).Diameter = new LengthPoint(DiskDiameter);
            }
        }

        [Browsable(false)]
        internal override double CharacteristicLength
        {
            // The expanded disk diameter is the length scale used by the timestep restriction and
            // by mesh adaption.
            get { return DiskDiameter.Value; }
        }
        
        [Category("Expanded Conditions")]
        [DisplayName("Disk Pressure")]
        [Description("The pressure of the expanded disk.")]
        [ReadOnly(true)]
        public Common.Units.Pressure DiskPressure
        {
            get { return diskPressure; }
            set
            {
                diskPressure = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DiskPressure");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Disk Temperature")]
        [Description("The temperature of the expanded disk.")]
        [ReadOnly(true)]
        public Temperature DiskTemperature
        {
            get { return diskTemperature; }
            set
            {
                diskTemperature = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DiskTemperature");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Disk Velocity")]
        [Description("The velocity of the gas at the expanded disk.")]
        [ReadOnly(true)]
        public Speed DiskVelocity
        {
            get { return diskVelocity; }
            set
            {
                diskVelocity = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DiskVelocity");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Disk Density")]
        [Description("The density of gas at the expanded disk.")]
        [ReadOnly(true)]
        public Density DiskDensity
        {
            get { return diskDensityUnit; }
            set
            {
                diskDensityUnit = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "DiskDensity");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Froude Number")]
        [Description("The Froude number of the expanded disk.")]
        [ReadOnly(true)]
        [Browsable(true)]
        public override double FroudeNumber
        {
            get
            {
                // Densimetric Froude number v / sqrt(D·g·|1.204 − ρ|/1.204), rounded to two
                // significant figures. Example: v = 300, D = 0.01 and ρ = 0.602 give 300 / 0.2214
                // ≈ 1355, shown as 1400. A disk density of exactly 1.204 makes the denominator
                // zero.
                return Common.Utilities.RoundToSignificantFigures(DiskVelocity.Value / Math.Sqrt(DiskDiameter.Value * 9.80665f * Math.Abs(1.204 - DiskDensity.Value) / 1.204), 2);
            }            
        }

        [Category("Expanded Conditions")]
        [DisplayName("Power")]
        [Description("The total power of the release, if combustible.")]
        [ReadOnly(true)]
        [Browsable(true)]
        public override Power TotalPower
        {
            get
            {
                return base.TotalPower;
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Volume Flow Rate")]
        [Description("The volume flow rate of the release.")]
        [ReadOnly(true)]
        public override VolumeFlowRate VolumeFlowRate
        {
            get { return volumeFlowRate; }
            set
            {
                volumeFlowRate = value;
                NotifyChanged("VolumeFlowRate");
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Mass Flow Rate")]
        [Description("The mass flow rate of the release.")]
        [ReadOnly(true)]
        public override MassFlowRate MassFlowRate
        {
            get { return massFlowRateUnit; }
            set
            {
                // Writing the flow rate drives the hole size: a negative value is clamped to zero
                // on the passed object itself, then CalcPropertiesFromFlowRate resizes HoleSurface
                // and recomputes the rest. CalcProperties writes massFlowRateUnit directly so this
                // loop is not entered from there.
                massFlowRateUnit = value;
                if (massFlowRateUnit != null && massFlowRateUnit.Value < 0)
                {
                    massFlowRateUnit.DisplayValue = 0;
                }
                NotifyPropertyChanged.Raise(PropertyChanged, this, "MassFlowRate");
                CalcPropertiesFromFlowRate(massFlowRateUnit);
            }
        }

        [Category("Expanded Conditions")]
        [DisplayName("Choked")]
        [Description("Shows whether the release is choked.")]
        [ReadOnly(true)]
        public bool Choked
        {
            get { return choked; }
            set
            {
                choked = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Choked");
            }
        }

        [Category("Upstream / Release Conditions")]
        [DisplayName("Pressure")]
        [Description("The pressure of the expanded disk.")]
        [ReadOnly(true)]
        [PropertyOrder(1)]
        public Common.Units.Pressure UpstreamPressure
        {
            get { return upstreamPressure; }
            set
            {
                upstreamPressure = value;
                NotifyChanged("UpstreamPressure");
            }
        }

        [Category("Upstream / Release Conditions")]
        [DisplayName("Temperature")]
        [Description("The temperature of the expanded disk.")]
        [ReadOnly(true)]
        [PropertyOrder(2)]
        public Temperature UpstreamTemperature
        {
            get { return upstreamTemperature; }
            set
            {
                upstreamTemperature = value;
                NotifyChanged("UpstreamTemperature");
            }
        }

        [Category("Upstream / Release Conditions")]
        [Description("The emergency shutdown (ESD) time resulting in isolation of the inventory.")]
        [DisplayName("Shutdown time")]
        [ReadOnly(true)]
        [PropertyOrder(6)]
        public override Time ShutdownTime
        {
            get { return shutdownTime; }
            set
            {
                // HasShutdown and IsTransient depend on the shutdown time, so their change is
                // announced as well.
                shutdownTime = value;
                NotifyChanged("HasShutdown");
                NotifyChanged("ShutdownTime");
                NotifyChanged("IsTransient");
            }
        }

        [Browsable(false)]
        public bool HasBlowdown
        {
            get
            {
                // True only for a finite, positive blowdown time together with a positive valve
                // size.
                return BlowdownTime != null && BlowdownTime.Value > 0 && BlowdownTime.Value < double.PositiveInfinity && BlowdownValveSize > 0;
            }
        }

        [Category("Upstream / Release Conditions")]
        [Description("The blowdown (BD) time when the blowdown valve opens.")]
        [DisplayName("Blowdown time")]
        [ReadOnly(true)]
        [PropertyOrder(7)]
        public Time BlowdownTime
        {
            get { return blowdownTime; }
            set
            {
                blowdownTime = value;
                NotifyChanged("BlowdownTime");
            }
        }

        [Category("Upstream / Release Conditions")]
        [Description("The diameter of the blowdown valve.")]
        [DisplayName("Blowdown Valve Size")]
        [ReadOnly(true)]
        [PropertyOrder(8)]
        public LengthPoint BlowdownValveSize
        {
            get { return blowdownValveSize; }
            set
            {
                blowdownValveSize = value;
                NotifyChanged("BlowdownValveSize");
            }
        }

        [Category("Upstream / Release Conditions")]
        [DisplayName("Inventory (Volume)")]
        [Description("The volume of the upstream inventory.")]
        [ReadOnly(true)]
        [PropertyOrder(4)]

        public Volume Inventory
        {
            get { return inventory; }
            set
            {
                // IsTransient depends on HasInventory, so it is announced alongside the inventory.
                inventory = value;
                NotifyChanged("Inventory");
                NotifyChanged("IsTransient");
            }
        }

        [Category("Upstream / Release Conditions")]
        [DisplayName("Inventory (Mass)")]
        [Description("The mass of the upstream inventory.")]
        [ReadOnly(true)]
        [PropertyOrder(5)]
        public Mass InventoryMass
        {
            get { return inventoryMass; }
            set
            {
                inventoryMass = value;
                NotifyChanged("InventoryMass");
            }
        }

        [Category("Upstream / Release Conditions")]
        [DisplayName("Hole Properties")]
        [Description("The diameter of the hole.")]
        [ReadOnly(true)]
        [PropertyOrder(3)]
        [ExpandableObject]
        public CircularInflow HoleSurface
        {
            get { return holeSurface; }
            set
            {
                // Detach from the old hole before swapping, so edits to a discarded surface no
                // longer reach NotifyChanged on this leak.
                if (holeSurface != null)
                {
                    holeSurface.ShapeChanged -= HoleSurface_ShapeChanged;
                }
                holeSurface = value;
                NotifyChanged("HoleSurface");
                HookUpShapeChangedEvent();
            }
        }

        /// <summary>
        /// Called from the HoleSurface setter and from OnDeserializationAction; each call adds one
        /// subscription to the current hole.
        /// </summary>
        internal override void HookUpShapeChangedEvent()
        {
            if (holeSurface != null)
            {
                holeSurface.ShapeChanged += HoleSurface_ShapeChanged;
            }
        }

        private void HoleSurface_ShapeChanged(object sender, EventArgs e)
        {
            // Routes any shape edit of the hole into NotifyChanged, which forces a Regen when the
            // leak is in a project.
            this.NotifyChanged("HoleSurface");
        }

        [Browsable(false)]
        public override InflowShape FlowSurface
        {
            get { return flowSurface; }
            set
            {
                // The label then follows the new disk centre, and inside a project the geometry is
                // regenerated without forcing an inflow regen.
                this.flowSurface = value;
                this.NotifyChanged("FlowSurface");
                if (Label != null)
                {
                    Label.AnchorPoint = new Point3D(FlowSurface.Center.X, FlowSurface.Center.Y, FlowSurface.Center.Z);
                }
                if(InProject)
                {
                    Regen(false);
                }
            }
        }

        /// <summary>
        /// Boundary conditions take the expanded disk state, not the upstream reservoir state.
        /// </summary>
        internal override Temperature BoundaryConditionTemperature => DiskTemperature;

        internal override Speed BoundaryConditionVelocity => DiskVelocity;

        /// <summary>
        /// Time-keyed snapshots of the release: key 0 maps to this instance, later keys to copies
        /// from Increment or NoFlowEquivalent. InterpolateTransient treats insertion order as time
        /// order.
        /// </summary>
        internal Dictionary<double, HighPressureLeak> TransientConditions
        {
            get
            {
                return transientConditions;
            }

            set
            {
                transientConditions = value;
            }
        }
        
        internal bool HasInventory
        {
            // Zero, negative and the infinite default all count as no inventory.
            get { return Inventory != null && (Inventory.Value > 0 && Inventory.Value < double.PositiveInfinity); }
        }

        [Browsable(false)]
        public override bool IsTransient
        {
            // A finite inventory alone makes the release transient, whatever the base class
            // decides.
            get { return base.IsTransient || HasInventory; }
        }

        #endregion

        [Browsable(false)]
        public override string ToolTipSummary
        {
            get
            {
                return "High Pressure Leak" + "\n" + Fluid.ToString() + "\n" + HoleSurface.Diameter.ToNeatString() + " Hole Size\n" + MassFlowRate.ToStringWithoutBrackets();
            }
        }

        /// <summary>
        /// Replaces the cached profile at once; Regen only clears it, leaving InterpolateTransient
        /// to rebuild it on demand.
        /// </summary>
        internal void UpdateDepressurizationProfile()
        {
            TransientConditions = CalcDepressurization();
        }
        /// <summary>
        /// Leaves every field at its initializer; LiteCopy sets only what the depressurisation
        /// steps need.
        /// </summary>
        internal HighPressureLeak() { }

        internal HighPressureLeak(HighPressureLeak another, bool regen = true) : this("Copy of " + another.Name, another, regen) { }

        /// <summary>
        /// Passes the source's values to the full constructor, which wraps pressure, temperature,
        /// hole size and times in new objects but assigns the Inventory object as it is.
        /// </summary>
        internal HighPressureLeak(string name, HighPressureLeak another, bool regen = true) : this(name,
            another.HoleSurface.Center, another.HoleSurface.Normal, another.Fluid, another.UpstreamPressure, another.UpstreamTemperature,
            another.HoleSurface.Diameter, another.Inventory, another.DischargeCoefficient, another.ShutdownTime, another.BlowdownTime,
            another.BlowdownValveSize, another.Group, regen)
        { }

        /// <summary>
        /// Null optional arguments keep the field defaults, such as infinite inventory, infinite
        /// blowdown time and a 0.05 mm valve. FlowSurface starts at the hole with zero diameter
        /// until CalcProperties sizes it and moves it downstream. With regen false the leak is
        /// neither made visible nor regenerated.
        /// </summary>
        internal HighPressureLeak(string name, LengthPoint3D origin, Vector3D normal, Fluid fluid,
            Common.Units.Pressure upstreamPressure, Temperature upstreamTemperature, LengthPoint holeSize,
            Volume inventory = null, double dischargeCoefficient = 0.8, Time shutdownTime = null, 
            Time blowdownTime = null, LengthPoint blowdownValveSize = null, LeakGroup group = null, bool regen = true)
        {
            InstantiateLabels("Preview: High Pressure Release");
            EntityColor = Color.Chartreuse;
            Name = name;
            Fluid = fluid;
            FlowSurface = new CircularInflow(origin, normal, new LengthPoint());
            UpstreamPressure = new Common.Units.Pressure(upstreamPressure);
            UpstreamTemperature = new Temperature(upstreamTemperature);
            HoleSurface = new CircularInflow(origin, normal, new LengthPoint(holeSize));
            DischargeCoefficient = dischargeCoefficient;
            if (group != null)
            {
                Group = group;
            }
            if (inventory != null)
            {
                Inventory = inventory;
            }
            if (shutdownTime != null)
            {
                ShutdownTime = new Time(shutdownTime);
            }
            if (blowdownTime != null)
            {
                BlowdownTime = new Time(blowdownTime);
            }
            if (blowdownValveSize != null)
            {
                BlowdownValveSize = new LengthPoint(blowdownValveSize);
            }
            CreateInfoLabel();
            if (regen)
            {
                Visible = true;
                Regen();
            }
        }

        internal override void Regen(bool forceInflowRegen = false)
        {
            // The flag suppresses the Regen that NotifyChanged would otherwise start for property
            // writes made during the base regeneration. Clearing TransientConditions afterwards
            // makes the next interpolation rebuild the profile from the new state.
            inRegen = true;
            base.Regen(forceInflowRegen);
            this.TransientConditions = null;
            UpdateInfoText();
            inRegen = false;
        }

        internal override void ViewTransientProfile(object obj)
        {
            DepressurizationTransientWindow transientWindow = new DepressurizationTransientWindow(this);
            transientWindow.Show();
        }
        
        /// <summary>
        /// Returns true only when a shutdown exists and either the step would cross the shutdown
        /// time or the interpolated disk velocity changes over the step. Otherwise adjustedTimeStep
        /// stays float.MaxValue and false is returned.
        /// </summary>
        internal override bool TryGetTimestepRestriction(float elapsedTime, float timeStep, out float adjustedTimeStep)
        {
            adjustedTimeStep = float.MaxValue;

            if (HasShutdown)
            {
                // first check if we jump over shutdown
                if (elapsedTime < ShutdownTime.Value && (elapsedTime + timeStep) > ShutdownTime.Value)
                {
                    // Lands exactly on the shutdown so the change in flow is not stepped over;
                    // e.g. elapsed 4.8 and step 0.5 with shutdown at 5 give 0.2.
                    adjustedTimeStep = (float)ShutdownTime.Value - elapsedTime;
                }
                else
                {
                    // calculate the difference between disk velocity at t and t+dt
                    double v1 = InterpolateTransient(hp => hp.DiskVelocity.Value, elapsedTime);
                    double v2 = InterpolateTransient(hp => hp.DiskVelocity.Value, elapsedTime + timeStep);

                    double diff = Math.Abs(v1 - v2);
                    float intialTimeStep = timeStep;

                    if (diff > 0)
                    {
                        // Each pass moves the step halfway toward 10 × CharacteristicLength / Δv
                        // and re-measures Δv at the new end time. Example: length 0.02, Δv 4 and
                        // step 0.01 give 0.5·0.05 + 0.5·0.01 = 0.03. The result can be larger or
                        // smaller than the proposed step.
                        for (int i = 0; i < 10; i++)                            // limit iterations
                        {
                            intialTimeStep = 0.5f * (float)(10 * CharacteristicLength / diff) + 0.5f * intialTimeStep;  // exaggerate characteristic length by a factor of 10, then average
                            v2 = InterpolateTransient(hp => hp.DiskVelocity.Value, elapsedTime + intialTimeStep);

                            diff = Math.Abs(v1 - v2);                           // v1 remains constant, v2 changes on iteration

                            // No velocity change at the trial end time means the current trial
                            // step is kept.
                            if (diff == 0)
                            {
                                break;
                            }
                        }

                        adjustedTimeStep = intialTimeStep;
                    }                    
                }
            }

            return adjustedTimeStep != float.MaxValue;
        }

        internal override List<BoundaryCondition> CreateBoundaryConditions(CFDSimulation simulation)
        {
            // The base's first boundary condition serves as the inlet; time-dependent callbacks
            // are added only when both the leak and the simulation are transient, otherwise the
            // inlet is returned as the base built it.
            Inlet inlet = base.CreateBoundaryConditions(simulation).First() as Inlet;
            // inventory-driven transient conditions
            if (IsTransient && simulation.IsTransient)
            {
                // need to scale and reorient the velocity with time
                Vector3F N = Common.Utilities.FromGlobalToOctree((Vector3F)FlowSurface.Normal, (float)Common.Utilities.deg2rad(simulation.AssociatedWrapper.DomainAngleFromX));

                // N is the flow normal rotated into the octree frame by the domain angle, so each
                // velocity component is the disk speed times one component of N. With an inventory
                // the velocity gets a radial profile from InterpolateVelocityValues; with only a
                // shutdown every boundary node gets the same interpolated value.
                if (HasInventory)
                {
                    inlet.AddCustomFunction(Scalar.U, bc =>
                    {
                        InterpolateVelocityValues(bc, Scalar.U, hp => hp.DiskVelocity.Value * N.X);
                    });

                    inlet.AddCustomFunction(Scalar.V, bc =>
                    {
                        InterpolateVelocityValues(bc, Scalar.V, hp => hp.DiskVelocity.Value * N.Y);
                    });

                    inlet.AddCustomFunction(Scalar.W, bc =>
                    {
                        InterpolateVelocityValues(bc, Scalar.W, hp => hp.DiskVelocity.Value * N.Z);
                    });
                }
                else
                {
                    inlet.AddCustomFunction(Scalar.U, bc =>
                    {
                        bc.SetValueOnBoundary(Scalar.U, (float)InterpolateTransient(hp => hp.DiskVelocity.Value * N.X, bc.Simulation));
                    });

                    inlet.AddCustomFunction(Scalar.V, bc =>
                    {
                        bc.SetValueOnBoundary(Scalar.V, (float)InterpolateTransient(hp => hp.DiskVelocity.Value * N.Y, bc.Simulation));
                    });

                    inlet.AddCustomFunction(Scalar.W, bc =>
                    {
                        bc.SetValueOnBoundary(Scalar.W, (float)InterpolateTransient(hp => hp.DiskVelocity.Value * N.Z, bc.Simulation));
                    });
                }

                // still need to describe the composition based on the values set in the velocity
                if (simulation.MultiComponentScalarAssignments != null && simulation.MultiComponentScalarAssignments.Count > 1)
                {
                    // Fluid must be one of the assignment keys, since First throws otherwise.
                    // Nodes with any velocity carry this fluid's scalar at 1 and the first
                    // assigned component at 0; stagnant nodes get the reverse.
                    Scalar thisComponent = simulation.MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(Fluid)).Value;
                    inlet.AddCustomFunction(thisComponent, bc =>
                    {
                        VelocityDependent(bc, thisComponent, 1, 0);
                    });

                    Scalar baseComponent = simulation.MultiComponentScalarAssignments.First().Value;
                    inlet.AddCustomFunction(baseComponent, bc =>
                    {
                        VelocityDependent(bc, baseComponent, 0, 1);
                    });
                }

                // Flowing nodes take the interpolated disk temperature and stagnant ones the
                // ambient temperature, which SetEnthaply then converts to enthalpy.
                inlet.AddCustomFunction(Scalar.T, bc =>
                {
                    VelocityDependent(bc, Scalar.T, (n) => (float)InterpolateTransient(hp => hp.DiskTemperature.Value, bc.Simulation), (n) => bc.Simulation.AmbientTemperature);
                });

                // enthalpy needs to be calculated based on the new temperature
                inlet.AddCustomFunction(Scalar.h, bc =>
                {
                    SetEnthaply(bc);
                });
            }
            return new List<BoundaryCondition> { inlet };
        }

        /// <summary>
        /// Only external boundary nodes are updated, each from its own current state through the
        /// simulation's temperature-to-enthalpy conversion.
        /// </summary>
        internal void SetEnthaply(BoundaryCondition bc)
        {
            bc.BoundaryNodes.Where(bn => bn.Node.IsExternal).ToList().ForEach(bn => bn.Node.h.Value = bc.Simulation.GetEnthalpyFromTemperature(bn.Node));
        }

        internal override List<Entity> GetEntities(Color color)
        {
            // Drawing recomputes the release first, so the disk size and FlowSurface position are
            // current. A 20-segment cone runs from the hole radius at HoleSurface to the disk
            // radius at FlowSurface, plus an arrow of length 2 × disk diameter capped at 1.
            // Invalid surfaces give an empty list.
            if (FlowSurface.IsValid() && HoleSurface.IsValid())
            {
                CalcProperties();

                Mesh cone = Mesh.CreateCone(HoleSurface.Diameter.Value * 0.5, DiskDiameter.Value * 0.5, HoleSurface.Center, FlowSurface.Center, 20, meshNatureType.Smooth);

                cone.Color = color;
                cone.ColorMethod = colorMethodType.byEntity;
                

                // Add a velocity arrow pointing into the flow surface
                Entity dir = GetArrow(color, Math.Min(2 * DiskDiameter.Value, 1.0), false);
                return new List<Entity> { cone, dir };
            }
            return new List<Entity>();
        }

        internal override void Transform(Transformation xform)
        {
            HoleSurface.Transform(xform);
            base.Transform(xform);
        }

        /// <summary>
        /// PropertyChanged is always raised, but recalculation only happens inside a project and
        /// outside a Regen. Pressure, temperature, hole and fluid changes force a full Regen. A
        /// mass flow change first resizes the hole from the flow, with inRegen held so the writes
        /// made by that recalculation do not start nested Regens.
        /// </summary>
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(this.PropertyChanged, this, propertyName);
            if (InProject && !inRegen)
            {
                if (propertyName == "UpstreamPressure" ||
                    propertyName == "UpstreamTemperature" ||
                    propertyName == "HoleSurface" ||
                    propertyName == "Fluid")
                {
                    Regen(true);
                }
                else if (propertyName == "MassFlowRate")
                {
                    inRegen = true;
                    CalcPropertiesFromFlowRate(MassFlowRate);
                    Regen(true);
                    inRegen = false;
                }
            }
        }

        /// <summary>
        /// Upstream pressure below atmospheric is raised to atmospheric, so the flux terms never go
        /// negative. rm is the specific gas constant, and area is a unit divisor that leaves the
        /// fluxes unchanged.
        /// </summary>
        internal override void CalcProperties()
        {
            double upstreamGaugePressure = Common.Units.Pressure.Atmospheric.Value;
            double upstreamPressureValue = UpstreamPressure > Common.Units.Pressure.Atmospheric ? UpstreamPressure.Value : upstreamGaugePressure; // we want to only use positive gauge pressure
            double upstreamTemperatureValue = UpstreamTemperature.Value;
            double fuelMolarMass = Fluid.MolarMass;
            double idealCp = Fluid.Cp;
            double upstreamDensity = Fluid.CalcDensity((float)upstreamPressureValue, (float)upstreamTemperatureValue);
            double rm = Fluid.UniversalGasConstant / fuelMolarMass;         // universal gas constant (J/kmol.K) / molar mass (kg/kmol) = [J/(kg.K)]
            double diskPressureValue = Common.Units.Pressure.Atmospheric.Value;
            // gamma = cp / cv with cv = cp − rm; for example rm/cp = 0.2857 gives 1 / 0.7143 =
            // 1.4.
            double gamma = 1.0 / (1.0 - (rm / idealCp));
            double area = 1.0;                  // unknown @ this stage - need to know by solving expansion

            // check choked condition
            double pr = upstreamPressureValue / diskPressureValue;
            // Choked when the absolute upstream-to-atmospheric ratio exceeds ((γ+1)/2)^(γ/(γ−1));
            // for γ = 1.4 that is 1.2^3.5 ≈ 1.893.
            double chokeRatio = Math.Pow((gamma + 1.0) / 2.0, gamma / (gamma - 1.0));

            Choked = pr > chokeRatio;

            DiskPressure = new Common.Units.Pressure(diskPressureValue, PressureUnit.atm);

            if (Choked)
            {
                // Choked flux Cd·A·sqrt(γ ρ0 p0 (2/(γ+1))^((γ+1)/(γ−1))); the blowdown valve uses
                // the same flux over π d²/4. The field is written directly so the MassFlowRate
                // setter does not resize the hole.
                massFlowRateUnit = new MassFlowRate(HoleSurface.Area.Value * DischargeCoefficient * Math.Sqrt(gamma * upstreamDensity * upstreamPressureValue / area * Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0))));
                if (HasBlowdown)
                {
                    BlowdownFlowRate = new MassFlowRate(0.25 * Math.PI * Common.Utilities.Squared(BlowdownValveSize.Value) * DischargeCoefficient * Math.Sqrt(gamma * upstreamDensity * upstreamPressureValue / area * Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0))));
                }
                // The disk takes the throat temperature T0·2/(γ+1) and the sound speed sqrt(γ rm
                // T) at that temperature; density then follows from the ideal gas law at
                // atmospheric pressure.
                DiskTemperature = new Temperature(upstreamTemperatureValue * 2 / (gamma + 1.0), TemperatureUnit.centigrade); // temp required to expand to 1 atm
                DiskVelocity = new Speed(Math.Sqrt(gamma * rm * DiskTemperature.Value), VelocityUnit.metersPerSecond);

                // ideal gas
                DiskDensity = new Density(diskPressureValue / (rm * DiskTemperature.Value));
            }
            else
            {
                // Subsonic orifice flux with r = p_atm/p0: sqrt(2 ρ0 p0 γ/(γ−1) (r^(2/γ) −
                // r^((γ+1)/γ))). At r = 1 the bracket is zero, so an atmospheric upstream pressure
                // gives zero flow.
                massFlowRateUnit = new MassFlowRate(HoleSurface.Area.Value * DischargeCoefficient * Math.Sqrt(2 * upstreamDensity * upstreamPressureValue * (gamma / (gamma - 1)) * (Math.Pow(diskPressureValue / upstreamPressureValue, 2 / gamma) - Math.Pow(diskPressureValue / upstreamPressureValue, (gamma + 1) / gamma))));
                if (HasBlowdown)
                {
                    BlowdownFlowRate = new MassFlowRate(0.25 * Math.PI * Common.Utilities.Squared(BlowdownValveSize.Value) * DischargeCoefficient * Math.Sqrt(2 * upstreamDensity * upstreamPressureValue * (gamma / (gamma - 1)) * (Math.Pow(diskPressureValue / upstreamPressureValue, 2 / gamma) - Math.Pow(diskPressureValue / upstreamPressureValue, (gamma + 1) / gamma))));
                }
                // Isentropic temperature at atmospheric pressure; the velocity then comes from
                // continuity through the hole area reduced by the discharge coefficient.
                DiskTemperature = new Temperature(upstreamTemperatureValue * Math.Pow(diskPressureValue / upstreamPressureValue, (gamma - 1) / gamma), TemperatureUnit.centigrade);

                // ideal gas
                DiskDensity = new Density(diskPressureValue / (rm * DiskTemperature.Value));
                DiskVelocity = new Speed(MassFlowRate.Value / (DiskDensity.Value * DischargeCoefficient * HoleSurface.Area.Value));
            }

            // diameter of plume at disk based on mass balance and known velocity
            double diskDiameterSquared = (4 * massFlowRateUnit.Value / (DiskDensity.Value * DiskVelocity.Value)) / Math.PI;
            // Disk area comes from m = ρ v π D²/4. Zero flow with zero velocity gives 0/0, and
            // that NaN becomes a zero diameter.
            if (double.IsNaN(diskDiameterSquared)) diskDiameterSquared = 0;
            DiskDiameter = new LengthPoint(Math.Sqrt(diskDiameterSquared), HoleSurface.Diameter.Unit);

            // Announced explicitly because massFlowRateUnit was assigned without the setter. The
            // disk is then placed one disk diameter downstream of the hole centre along the hole
            // normal.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "MassFlowRate");

            // Update the flow surface location
            this.FlowSurface.Center = this.HoleSurface.Center + this.DiskDiameter.Value * this.HoleSurface.Normal;
            this.FlowSurface.Normal = new Vector3D(this.HoleSurface.Normal.X, this.HoleSurface.Normal.Y, this.HoleSurface.Normal.Z);

            VolumeFlowRate = new VolumeFlowRate(MassFlowRate.Value / DiskDensity.Value);
            // Inventory volume times upstream density; an infinite inventory gives infinite mass.
            InventoryMass = new Mass(Inventory != null ? Inventory.Value * upstreamDensity : 0);
        }

        internal double TotalMassFlowRate(double time)
        {
            // Leak flow plus blowdown flow once time reaches BlowdownTime; e.g. leak 2, blowdown
            // 0.5 and BlowdownTime 60 give 2 before 60 and 2.5 from 60 on.
            return MassFlowRate.Value + (HasBlowdown && time >= BlowdownTime.Value ? BlowdownFlowRate.Value : 0);
        }

        /// <summary>
        /// Inverts the orifice equation for the hole, d = sqrt(4 m / (Cd π G)), where G is the
        /// choked or subsonic flux per unit area used in CalcProperties; every derived value is
        /// then recomputed from the new hole. Example: m = 1 and Cd·G = 4000 give sqrt(4 / 12566) ≈
        /// 0.0178.
        /// </summary>
        internal override void CalcPropertiesFromFlowRate(MassFlowRate flowRate)
        {
            double upstreamGaugePressure = Common.Units.Pressure.Atmospheric.Value;
            double upstreamPressureValue = UpstreamPressure > Common.Units.Pressure.Atmospheric ? UpstreamPressure.Value : upstreamGaugePressure; // we want to only use positive gauge pressure
            double upstreamTemperatureValue = UpstreamTemperature.Value;
            double fuelMolarMass = Fluid.MolarMass;
            double idealCp = Fluid.Cp;
            double upstreamDensity = Fluid.CalcDensity((float)upstreamPressureValue, (float)upstreamTemperatureValue);
            double rm = Fluid.UniversalGasConstant / fuelMolarMass;         // universal gas constant (J/kmol.K) / molar mass (kg/kmol) = [J/(kg.K)]
            double diskPressureValue = Common.Units.Pressure.Atmospheric.Value;
            double gamma = 1.0 / (1.0 - (rm / idealCp));
            double area = 1.0;                  // unknown @ this stage - need to know by solving expansion

            // check choked condition
            double pr = upstreamPressureValue / diskPressureValue;
            double chokeRatio = Math.Pow((gamma + 1.0) / 2.0, gamma / (gamma - 1.0));

            Choked = pr > chokeRatio;
            if (Choked)
            {
                HoleSurface.Diameter = new LengthPoint(Math.Sqrt((4 * flowRate.Value) / (DischargeCoefficient * Math.PI * Math.Sqrt(gamma * upstreamDensity * upstreamPressureValue / area * Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0))))), LengthUnit.mm);
            }
            else
            {
                HoleSurface.Diameter = new LengthPoint(Math.Sqrt((4 * flowRate.Value) / (DischargeCoefficient * Math.PI * Math.Sqrt(2 * upstreamDensity * upstreamPressureValue * (gamma / (gamma - 1)) * (Math.Pow(diskPressureValue / upstreamPressureValue, 2 / gamma) - Math.Pow(diskPressureValue / upstreamPressureValue, (gamma + 1) / gamma))))), LengthUnit.mm);
            }
            CalcProperties();
        }

        /// <summary>
        /// Converts combustion power to fuel mass flow, m = P·M_fuel / (w·(−ΔH)), with w the fuel's
        /// mass fraction in the fluid, then sizes the hole from it. Non-hydrocarbon fluids or an
        /// invalid flow surface leave everything unchanged.
        /// </summary>
        internal override void CalcPropertiesFromPower(Power power)
        {
            if (FlowSurface.IsValid() && Fluid.IsHydrocarbon)
            {
                HydrocarbonReaction reaction = new HydrocarbonReaction(Fluid);
                double massFlowRate = power.Value * reaction.Fuel.MolarMass / (Fluid.GetOverlappingMassFraction(reaction.Fuel) * (-reaction.HeatOfReaction));
                CalcPropertiesFromFlowRate(new MassFlowRate(massFlowRate));
            }
        }

        internal Dictionary<double, HighPressureLeak> CalcDepressurization()
        {
            // Entry 0 is this leak; with a shutdown time t_s > 0 the same state also sits at t_s,
            // so conditions hold until isolation and depletion starts there.
            var depressurizationProfile = new Dictionary<double, HighPressureLeak> { { 0, this } };     // Holds the time and resulting conditions

            double currentTime = HasShutdown ? ShutdownTime.Value : 0;

            if (currentTime > 0)
            {
                depressurizationProfile.Add(currentTime, this);
            }

            if (HasInventory)
            {
                // The first step removes about 10% of the inventory at the starting flow; e.g.
                // mass 50 at flow 5 gives a step of 1.
                double timeStep = 0.1 * InventoryMass.Value / TotalMassFlowRate(currentTime);       // ~ 10% depressurisation steps of inventory mass
                double convergence = 0;                    // covergence metric

                // if we have a blowdown time, and the next time step would jump past the BD time, set the time step to time to BD to get the open BD phase as well
                if (HasBlowdown && currentTime < BlowdownTime.Value && (currentTime + timeStep) >= BlowdownTime.Value)
                {
                    // Shortened to end exactly at BlowdownTime so the valve opening starts a step;
                    // this check runs once, before the loop.
                    timeStep = BlowdownTime.Value - currentTime;
                }

                double convergenceCrit = 0.0001;

                // Continue incrementing conditions until at atmospheric (with some 1 %) - assume atmospheric does not depend on current elevation
                Common.Units.Pressure atm = 1.01 * Common.Units.Pressure.Atmospheric;

                // A zero-step Increment is a recalculated copy of this leak and serves as the
                // starting state.
                HighPressureLeak current = Increment(0, 0);
                HighPressureLeak last = current;

                // Stops once the pressure is within 1% of atmospheric or the profile holds 1000
                // entries.
                while (current.UpstreamPressure > atm && depressurizationProfile.Count < 1000) // maximum iterations allowed (1000) to avoid infinite loops in extreme cases
                {
                    // After an accepted step the next one is scaled by crit/convergence clamped to
                    // [0.5, 1.5]; the 1E-9 floor on convergence keeps the ratio finite, so very
                    // smooth steps grow by 1.5.
                    if (convergence > 0)
                        timeStep *= Math.Min(Math.Max(convergenceCrit / convergence, 0.5), 1.5);

                    HighPressureLeak middle;

                    while (true)
                    {
                        // Step doubling: one full step is compared with two half steps, and the
                        // pressure difference is taken relative to this leak's initial pressure.
                        // Example: 4E-4 gives factor 0.25, clamped to 0.5, so the step halves and
                        // is retried; 5E-5 is accepted.
                        HighPressureLeak one = current.Increment(currentTime, timeStep);
                        middle = current.Increment(currentTime, 0.5 * timeStep).Increment(currentTime + 0.5 * timeStep, 0.5 * timeStep);        // get the midpoint - for two conditions to see what convergence is 
                        convergence = Math.Max(Math.Abs(one.UpstreamPressure.Value - middle.UpstreamPressure.Value) / UpstreamPressure.Value, 1E-9);

                        if (convergence < convergenceCrit)
                        {
                            break;
                        }
                        else                            //otherwise convergence is too high, so reduce convergence step and repeat
                        {
                            timeStep *= Math.Min(Math.Max(convergenceCrit / convergence, 0.5), 1.5); // limit convergence correction factor between *0.5 ~ *1.5
                        }
                    }

                    // The two-half-step result is kept as the new state, and last holds the
                    // previous one for the tail extrapolation.
                    last = current;
                    current = middle;
                    currentTime += timeStep;
                    depressurizationProfile.Add(currentTime, current);
                }

                if (current.MassFlowRate.Value > 0)
                {
                    // Extrapolates the falling flow linearly to zero: flows 2.0 then 1.5 over a
                    // step of 10 add 10·1.5/0.5 = 30 beyond the current time, where a no-flow copy
                    // is placed.
                    double asymptote = currentTime + timeStep * current.TotalMassFlowRate(currentTime) / (last.TotalMassFlowRate(currentTime) - current.TotalMassFlowRate(currentTime));
                    depressurizationProfile.Add(asymptote, depressurizationProfile.Last().Value.NoFlowEquivalent());
                }
            }
            else if (currentTime > 0)
            {
                // Without an inventory but with a shutdown, flow drops to zero just after
                // shutdown, and a second no-flow entry at twice that time closes the profile.
                depressurizationProfile.Add(currentTime + 1E-9, depressurizationProfile.Last().Value.NoFlowEquivalent());    // jump to no flow

                depressurizationProfile.Add(2 * currentTime, depressurizationProfile.Last().Value.NoFlowEquivalent());              // no further changes after...'infinity' time
            }

            return depressurizationProfile;
        }

        /// <summary>
        /// Advances a lite copy by timeStep in three fixed-point passes. Each pass restarts from
        /// this state, removes flowRate·dt from the inventory, changes density by −flowRate·dt/V,
        /// updates temperature by p·Δρ/(ρ²·cv) and pressure by the ideal gas law, recalculates, and
        /// averages the start and end total flows. A zero step only recalculates the copy.
        /// </summary>
        internal HighPressureLeak Increment(double currentTime, double timeStep)
        {
            HighPressureLeak next = LiteCopy();
            if (timeStep > 0)
            {
                double flowRate = TotalMassFlowRate(currentTime);
                for (int i = 0; i < 3; i++)
                {
                    next.InventoryMass.Value = InventoryMass.Value - flowRate * timeStep;
                    double diffFromStart = -flowRate * timeStep / Inventory.Value;
                    double rhoAtStart = Fluid.CalcDensity(UpstreamPressure, UpstreamTemperature);
                    next.UpstreamTemperature = new Temperature(UpstreamTemperature.Value + diffFromStart * UpstreamPressure.Value / (Common.Utilities.Squared(rhoAtStart) * Fluid.Cv), UpstreamTemperature.Unit);
                    next.UpstreamPressure = new Common.Units.Pressure((rhoAtStart + diffFromStart) * Fluid.Rm * next.UpstreamTemperature.Value, UpstreamPressure.Unit);

                    // CalcProperties also resets InventoryMass from the new upstream density.
                    next.CalcProperties();
                    flowRate = 0.5 * (TotalMassFlowRate(currentTime) + next.TotalMassFlowRate(currentTime + timeStep));
                }
            }
            else
            {
                next.CalcProperties();
            }
            return next;
        }

        internal HighPressureLeak NoFlowEquivalent()
        {
            // At atmospheric pressure CalcProperties yields zero flow and zero disk diameter, so
            // the diameter is restored afterwards to keep the length scale that GetAdaptionLength
            // interpolates.
            HighPressureLeak noFlow = LiteCopy();
            noFlow.UpstreamPressure = new Common.Units.Pressure(Common.Units.Pressure.Atmospheric);
            noFlow.CalcProperties();
            noFlow.DiskDiameter = new LengthPoint(DiskDiameter);
            return noFlow;
        }
        
        internal void VelocityDependent(BoundaryCondition bc, Scalar s, float nonZeroValue = 1, float zeroValue = 0)
        {
            VelocityDependent(bc, s, (n) => nonZeroValue, (n) => zeroValue);
        }

        internal void VelocityDependent(BoundaryCondition bc, Scalar s,  Func<CFDNode, float> nonZeroFunc, Func<CFDNode, float> zeroFunc)
        {
            // Nodes whose three velocity components are all exactly zero get zeroFunc, every other
            // node nonZeroFunc; the work is split over bc.BoundaryNodePartitioner, which this
            // method does not create.
            Parallel.ForEach(bc.BoundaryNodePartitioner, (partRange) =>
            {
                CFDNode node;
                Func<CFDNode, float> getU = CFDSimulation.GetScalarValue[Scalar.U];
                Func<CFDNode, float> getV = CFDSimulation.GetScalarValue[Scalar.V];
                Func<CFDNode, float> getW = CFDSimulation.GetScalarValue[Scalar.W];
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = bc.BoundaryNodes[i].Node;

                    // zero the previous commodity concentration if we are moving 0 mass fraction of fluid
                    if(getU(node) == 0 && getV(node) == 0 && getW(node) == 0)
                    {
                        setValue(node, zeroFunc(node));
                    }
                    else
                    {
                        setValue(node, nonZeroFunc(node));
                    }
                }
            });
        }

        internal void InterpolateVelocityValues(BoundaryCondition bc, Scalar s, Func<HighPressureLeak, double> valueFunc)
        {
            // Spreads the interpolated disk state over a circle of radius R, half this leak's
            // starting DiskDiameter, with an edge band r = 0.2·R. At or below areaAtStart, the
            // full disk velocity fills only an inner radius solved from the flow and falls to zero
            // at xDist. Above it, the whole radius is used and the band's outer speed rises to
            // carry the extra flow.
            double diskDensity = InterpolateTransient(hp => hp.DiskDensity.Value, bc.Simulation);
            double diskVelocity = InterpolateTransient(hp => hp.DiskVelocity.Value, bc.Simulation);
            double majorAxisRadius = 0.5 * DiskDiameter.Value;
            double minorAxisRadius = 0.2 * majorAxisRadius; //currently, approx 20% offset from major axis 

            double areaAtStart = diskDensity * Math.PI * diskVelocity * (Common.Utilities.Squared(majorAxisRadius) + 0.5 * Common.Utilities.Squared(minorAxisRadius) - majorAxisRadius * minorAxisRadius);

            double massFlowRate = InterpolateTransient(hp => hp.MassFlowRate.Value, bc.Simulation);
            double xAtVelocityZero;
            double xDist;
            double velocity;
            if (massFlowRate <= areaAtStart)
            {
                velocity = 0;
                // Example: R = 0.05, r = 0.01, density 1, velocity 100 and flow 0.3, below the
                // threshold π·100·0.00205 ≈ 0.644, give xDist = 0.5·(0.01 + sqrt(0.00382 −
                // 0.0001)) ≈ 0.0355 and xAtVelocityZero ≈ 0.0255. A zero disk velocity gives both
                // radii zero.
                xDist = diskVelocity > 0 ? 0.5 * (minorAxisRadius + Math.Sqrt(4.0 * massFlowRate / (diskDensity * Math.PI * diskVelocity) - Common.Utilities.Squared(minorAxisRadius))) : 0; // edge of the disk where the velocity would be 0
                xAtVelocityZero = diskVelocity > 0 ? xDist - minorAxisRadius : 0;
            }
            else
            {
                xDist = majorAxisRadius;
                xAtVelocityZero = xDist - minorAxisRadius;

                velocity = (massFlowRate / (Math.PI * diskDensity) - (Common.Utilities.Squared(majorAxisRadius) + 0.5 * Common.Utilities.Squared(minorAxisRadius) - majorAxisRadius * minorAxisRadius) * diskVelocity) / (majorAxisRadius * minorAxisRadius - 0.5 * Common.Utilities.Squared(minorAxisRadius));
            }

            // Outer-edge speed as a fraction of the disk speed, kept within [0, 1]; in the
            // low-flow branch it is zero.
            double velocityFraction = Common.Utilities.Limit(velocity / diskVelocity, 0, 1);   // reapply bounds

            if (bc.BoundaryNodes.Count > 0)
            {
                // Created on first use; VelocityDependent iterates the same partitioner.
                if (bc.BoundaryNodePartitioner == null)
                {
                    bc.SetBoundaryNodePartitioner();
                }

                // value to set remains constant across the nodes
                float v = (float)InterpolateTransient(valueFunc, bc.Simulation.ElapsedTime);
                Action<CFDNode, float> setValue = CFDSimulation.SetScalarValue[s];

                Parallel.ForEach(bc.BoundaryNodePartitioner, (partRange) =>
                {
                    // Distances are measured from the disk centre in octree coordinates, and only
                    // external nodes are written.
                    LengthPoint3D origin = new LengthPoint3D(bc.Simulation.Octree.FromGlobalToOctree(this.FlowSurface.Center));

                    for (int i = partRange.Item1; i < partRange.Item2; i++)
                    {
                        var bn = bc.BoundaryNodes[i];
                        if (bn.Node.IsExternal)
                        {
                            double radialDist = origin.DistanceTo(bn.Node.Position);

                            if (radialDist <= xAtVelocityZero)
                            {
                                setValue(bn.Node, v);
                            }
                            else if (radialDist > xDist)
                            {
                                setValue(bn.Node, 0);
                            }
                            else
                            {
                                // offset the velocity
                                double cos = (xDist - radialDist) / (xDist - xAtVelocityZero);
                                // cos runs from 1 at xAtVelocityZero to 0 at xDist, blending v
                                // into velocityFraction·v; e.g. halfway with fraction 0 gives
                                // 0.5·v.
                                setValue(bn.Node, (float)(cos * v + (1 - cos) * velocityFraction * v));
                            }
                        }
                    }
                });
            }
        }

        // Interpolate linearly between the nodes
        internal double InterpolateTransient(Func<HighPressureLeak, double> valueFunc, float time)
        {
            // Built on first use after Regen or deserialization left it null.
            if (TransientConditions == null)
            {
                UpdateDepressurizationProfile();
            }

            // Time zero or a single entry returns the starting state, and times at or past the
            // last key hold the final state.
            if (time == 0 || TransientConditions.Count == 1)
            {
                return valueFunc(TransientConditions.First().Value);
            }
            
            if (time >= TransientConditions.Keys.Last())
            {
                return valueFunc(TransientConditions.Last().Value);
            }
            
            // Bracketing entries are found by scanning in insertion order. Example: entries at 0
            // and 10 with velocities 300 and 200 give 275 at time 2.5.
            var previousPoint = TransientConditions.LastOrDefault(kvp => kvp.Key <= time);
            var nextPoint = TransientConditions.FirstOrDefault(kvp => kvp.Key > time);

            // Entries such as 0 and the shutdown time can hold the same instance, so no
            // interpolation is needed between them.
            if (previousPoint.Value == nextPoint.Value)
            {
                return valueFunc(previousPoint.Value);
            }

            double fraction = (time - previousPoint.Key) / ((nextPoint.Key) - previousPoint.Key);

            return (1 - fraction) * valueFunc(previousPoint.Value) + fraction * valueFunc(nextPoint.Value);
        }

        internal double InterpolateTransient(Func<HighPressureLeak, double> valueFunc, CFDSimulation simulation)
        {
            return InterpolateTransient(valueFunc, simulation.ElapsedTime);
        }

        internal override double GetAdaptionLength(CFDSimulation simulation)
        {
            // no inventory - same for each adaption since it is a continuation of the last bc state
            if (!HasInventory)
            {
                return base.GetAdaptionLength(simulation);
            }
            else
            {
                // With an inventory the length follows the interpolated disk diameter, but never
                // drops below 10% of this leak's own diameter.
                return Math.Max(InterpolateTransient(hp => hp.CharacteristicLength, simulation), 0.1 * CharacteristicLength);
            }
        }

        internal override Action<List<CFDVoxel>> CustomDivideFunction(CFDOctree octree)
        {
            return OctreeDivideFunctions.JetProfileDivide(this, GetMaxLevel(octree.Settings, true), 100, 0);
        }

        internal override void OnDeserializationAction()
        {
            // Rebuilds FlowSurface from origin, normal and DiskDiameter, and HoleSurface from
            // holeSize, when they were not restored, clearing those fields afterwards. A missing
            // frequency, inventory or blowdown gets zero or infinite defaults. The shape event is
            // re-attached and the profile rebuilt when there is a shutdown or an inventory.
            if (FlowSurface == null)
            {
                FlowSurface = new CircularInflow(origin, (Vector3D)normal, DiskDiameter);
                origin = null;
                normal = null;
            }

            if (HoleSurface == null)
            {
                HoleSurface = new CircularInflow(FlowSurface.Center, FlowSurface.Normal, holeSize);
                holeSize = null;
            }

            if (LeakFrequency == null)
            {
                LeakFrequency = new Frequency(0);
            }

            if (Inventory == null)
            {
                Inventory = new Volume(double.PositiveInfinity);
                InventoryMass = new Mass(double.PositiveInfinity);
            }

            if (BlowdownTime == null)
            {
                BlowdownTime = new Time(double.PositiveInfinity);
                BlowdownValveSize = new LengthPoint(0.05, LengthUnit.mm);
            }
            HookUpShapeChangedEvent();
            base.OnDeserializationAction();

            if (HasShutdown || HasInventory)
            {
                UpdateDepressurizationProfile();
            }
        }

        internal override string GetInfoString()
        {
            return Name + "\n" + HoleSurface.Diameter.ToString() + " Hole Size" + "\n" + MassFlowRate.ToString() + "\n" + HoleSurface.Center.ToString();
        }

        internal HighPressureLeak LiteCopy()
        {
            // only copies the key values that may change in the depressurization profile to avoid a deep copy
            HighPressureLeak newCopy = new HighPressureLeak
            {
                Fluid = this.Fluid,
                FlowSurface = new CircularInflow(HoleSurface.Center, HoleSurface.Normal, new LengthPoint()),
                UpstreamPressure = new Common.Units.Pressure(upstreamPressure),
                UpstreamTemperature = new Temperature(upstreamTemperature),
                HoleSurface = new CircularInflow(HoleSurface),
                DischargeCoefficient = dischargeCoefficient
            };

            if (inventory != null)
            {
                newCopy.Inventory = inventory;
            }

            if (shutdownTime != null)
            {
                newCopy.ShutdownTime = new Time(shutdownTime);
            }

            if (blowdownTime != null)
            {
                newCopy.BlowdownTime = new Time(blowdownTime);
            }

            if (blowdownValveSize != null)
            {
                newCopy.BlowdownValveSize = new LengthPoint(blowdownValveSize);
            }

            return newCopy;
        }

        internal override bool HasSameConditionsAs(Inflow another)
        {
            // Compares inputs and mass flow with exact double equality, and optional values match
            // when both are null or both hold equal values. Name, group and FlowSurface are not
            // compared.
            if (another is HighPressureLeak)
            {
                HighPressureLeak hp = another as HighPressureLeak;
                if (hp.DischargeCoefficient == DischargeCoefficient &&
                    hp.MassFlowRate.Value == MassFlowRate.Value &&
                    hp.UpstreamPressure.Value == UpstreamPressure.Value &&
                    hp.UpstreamTemperature.Value == UpstreamTemperature.Value &&
                    hp.HoleSurface.IsSameAs(HoleSurface) &&
                    ((hp.Inventory == null && Inventory == null) || (hp.Inventory != null && Inventory != null && hp.Inventory.Value == Inventory.Value)) &&
                    ((hp.ShutdownTime == null && ShutdownTime == null) || (hp.ShutdownTime != null && ShutdownTime != null && hp.ShutdownTime.Value == ShutdownTime.Value)) &&
                    ((hp.BlowdownTime == null && BlowdownTime == null) || (hp.BlowdownTime != null && BlowdownTime != null && hp.BlowdownTime.Value == BlowdownTime.Value)) &&
                    ((hp.BlowdownValveSize == null && BlowdownValveSize == null) || (hp.BlowdownValveSize != null && BlowdownValveSize != null && hp.BlowdownValveSize.Value == BlowdownValveSize.Value)) &&
                    hp.Fluid.Equals(Fluid))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}

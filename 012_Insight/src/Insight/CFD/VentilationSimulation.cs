/*
 * Wraps an indoor ventilation CFD run inside a closed box domain and connects it to the project's
 * risk analysis. The constructor fixes the domain, fills in default octree and solver settings,
 * hands the inflows and internal point to the octree settings, and only then creates the
 * underlying CFDSimulation. That simulation gets walls on every domain face and on the inner
 * geometry, and starts from still air. Its starting temperature is the coldest active HVAC inlet
 * that has a set temperature. Changing the HVAC probability marks the risk visuals that depend on
 * this run, directly or through associated fire and inflow runs, as out of date. Serialization
 * stores the probability on top of the base wrapper data.
 */
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.Risk;
using Insight.UserInterface.Custom_Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight.CFD
{
    [Serializable]
    [DisplayName("Internal Ventilation Simulation")]
    public class VentilationSimulation : CFDSimulationWrapper, INotifyPropertyChanged, ISerializable
    {
        #region Fields

        /// <summary>
        /// Defaults to 0. It is replaced at the end of the main constructor, and on deserialization
        /// it falls back to 0 when the stored data has no probability.
        /// </summary>
        private Probability hvacProbability = new Probability(0);
        /// <summary>
        /// Because of this initializer, Settings is never null, even when the constructor gets no
        /// cfdSettings or the object comes from deserialization.
        /// </summary>
        private CFDSettings settings = StandardInternalVentilationSettings();
        private CFDOctreeSettings octreeSettings = StandardInternalVentilationOctreeSettings();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Order matters here: OctreeSettings must be assigned before Inflows and InternalPoint are
        /// copied into it. The name must be set before the CFDSimulation is created from this
        /// wrapper.
        /// </summary>
        internal VentilationSimulation(Point3D minPoint, Point3D maxPoint, List<Inflow> forceHVACInflows,
            Temperature airTemperature, LengthPoint3D internalPoint, CFDOctreeSettings octreeSettings = null, 
            CFDSettings cfdSettings = null, List<PorousRegion> porousRegions = null,
            List<Geometry.Geometry> geometries = null, double hvacProbabilityValue = 0)
        {
            AmbientTemperature = new Temperature(airTemperature);
            Inflows = forceHVACInflows;
            Domain = new BoundingBox(minPoint, maxPoint);
            DomainFrozen = true;
            // A null internalPoint leaves InternalPoint unchanged, and that existing value is what
            // gets passed to the octree settings below.
            if (internalPoint != null)
            {
                InternalPoint = new LengthPoint3D(internalPoint);
            }
            if (octreeSettings != null)
            {
                OctreeSettings = octreeSettings;
            }
            else
            {
                OctreeSettings = StandardInternalVentilationOctreeSettings();
            }
            // Gives the mesh settings the same inflow list this wrapper uses.
            OctreeSettings.Inflows = Inflows;
            OctreeSettings.InternalPoint = InternalPoint;
            if (cfdSettings != null)
            {
                Settings = cfdSettings;
            }
            if (porousRegions != null)
            {
                IncludedPorousRegions = porousRegions;
            }
            if (geometries != null)
            {
                IncludedGeometry = geometries;
            }
            SetDefaultName();
            Simulation = new CFDSimulation(this);
            // A wrapper that is already queued in the project scheduler shows as Scheduled
            // straight away.
            if (CFDProject.CurrentCFDProject.Scheduler.IsInQueue(this))
            {
                Simulation.SetStatus(SimulationStatus.Scheduled, true);
            }
            // Assigned to the field rather than the property, so building the object triggers no
            // UpdateRisk call and no change notification.
            hvacProbability = new Probability(hvacProbabilityValue);
        }

        /// <summary>
        /// Field initializers still run first, so the standard settings are in place before
        /// DeserializeWrapper overwrites what the stored data contains.
        /// </summary>
        internal VentilationSimulation(SerializationInfo info, StreamingContext context)
        {
            DeserializeWrapper(info);
        }

        #endregion Constructors

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        [Browsable(false)]
        public string Name => ToString();

        [Category("Risk Analysis")]
        [DisplayName("HVAC Probability")]
        [Description("The probability value used for risk analysis.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(0)]
        [Editor(typeof(ProbabilityEditor), typeof(ProbabilityEditor))]
        public Probability HVACProbability
        {
            get { return hvacProbability; }
            // An unchanged value does nothing. Otherwise dependent risk results are invalidated
            // before listeners are notified.
            set { if (hvacProbability != value) { hvacProbability = value; UpdateRisk(); NotifyChanged("HVACProbability"); } }
        }

        [Browsable(false)]
        public string InflowString => string.Join("\n", Inflows.Select(inf => inf.Name).ToArray());

        [Browsable(false)]
        public override CFDSettings Settings
        {
            get { return settings; }
            // Also raises TurbulenceModel, because that value is presumably read through the
            // settings.
            set { settings = value; NotifyChanged("Settings"); NotifyChanged("TurbulenceModel"); }
        }

        [Browsable(false)]
        public override CFDOctreeSettings OctreeSettings
        {
            get { return octreeSettings; }
            set { octreeSettings = value; NotifyChanged("OctreeSettings"); }
        }

        [Browsable(false)]
        public override VolumeFraction ExpansionConcentration { get; set; }

        [Browsable(false)]
        public override Fluid ExpansionFluid { get; set; }

        [Browsable(false)]
        internal override List<Scalar> MinimumScalarInfo
        {
            get
            {
                // Adds d, P and AgeOfAir to every scalar that has a transport equation.
                return Simulation.TransportEquations.Keys.Concat(new List<Scalar> { Scalar.d, Scalar.P, Scalar.AgeOfAir }).ToList();
            }
        }

        [Browsable(false)]
        internal override double DomainAngleFromX => 0;

        [Browsable(false)]
        internal override IEnumerable<CFDSimulationWrapper> Container => CFDProject.CurrentCFDProject.VentilationSimulations;

        [Browsable(false)]
        public override string ToolTipSummary => "Indoor Ventilation Simulation\n" + SolverNotes;

        #endregion Properties

        #region Methods

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then the probability, then PostGetObjectData runs.
            base.GetObjectData(info, context);
            info.AddValue("HVACProbability", HVACProbability);
            PostGetObjectData();
        }

        internal override void DeserializeWrapper(SerializationInfo info)
        {
            base.DeserializeWrapper(info);
            try
            {
                hvacProbability = (Probability)info.GetValue("HVACProbability", typeof(Probability));
            }
            catch (Exception)
            {
                //Probability not included in serialized version
                //This is to allow for backwards compatibility
                hvacProbability = new Probability(0);
            }
        }

        internal override void SetBoundaryConditions()
        {
            // All six domain faces and the inner geometry are walls. These are added before the
            // base implementation runs.
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.MinusI, "-i Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.PlusI, "+i Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.MinusJ, "-j Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.PlusJ, "+j Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.MinusK, "-k Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.PlusK, "+k Wall"));
            Simulation.BoundaryConditions.Add(new Wall(simulation, OctreeBoundary.Geometry, "Inner Geometry"));
            base.SetBoundaryConditions();
        }

        internal override void SetInitialConditions()
        {
            // Velocity components and pressure start at zero, so the run begins from still air.
            Simulation.InitialConditions.Add(Scalar.U, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { 0 }));
            Simulation.InitialConditions.Add(Scalar.V, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { 0 }));
            Simulation.InitialConditions.Add(Scalar.W, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { 0 }));
            Simulation.InitialConditions.Add(Scalar.P, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { 0 }));
            // The turbulence model supplies its own starting scalars.
            foreach (var item in Simulation.TurbulenceModel.StandardInitialConditions(0.01f))
            {
                Simulation.InitialConditions.Add(item.Key, item.Value);
            }
            Simulation.InitialConditions.Add(Scalar.Passive, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { 0 }));
            
            // Nested inflow lists are expanded first. Only HVAC active inlets with a fixed set
            // temperature are kept.
            var hvacInflows = Inflow.ExpandList(Inflows)
                .Where(i => (i is HVAC) && (i as HVAC).Type == HVACType.ActiveInlet &&
                (i as HVAC).TemperatureType == TemperatureOptions.SetValue).Select(i => i as HVAC).ToList();
            // With no such inlet, no temperature initial condition is added here. With inlets at
            // 18 and 22, the field starts at 18, the minimum.
            if (hvacInflows.Count > 0)
            {
                Simulation.InitialConditions.Add(Scalar.T, new InitialCondition(Simulation, InitialConditionType.ConstantValue, new float[1] { (float)hvacInflows.Min(i => i.Temperature.Value) }));
            }
            // Raised only after every initial condition has been added.
            FireInitialConditionsSet();
        }

        internal override List<PostVariable> GetSteadyVariables()
        {
            // Copies the standard wind variables into a new list, so the additions below do not
            // change the shared standard list.
            var vars = new List<PostVariable>(WindSimulation.StandardWindSimulationPostVariables());
            if (Simulation.EnergyEquationIsRequired(this))
            {
                vars.Add(new PostVariable(Scalar.T, 1, 0, 1, "", ""));
                // The same temperature is listed twice. The second entry has an offset of -273.15
                // and a °C label, which gives a Celsius view.
                vars.Add(new PostVariable(Scalar.T, 1, -273.15f, 1, "", "°C"));
            }
            return vars;
        }

        internal override List<PostVariable> GetTransientVariables()
        {
            // This simulation type has no transient output variables.
            return new List<PostVariable>();
        }

        internal override void SetDefaultName(string prefix = "", string suffix = "")
        {
            // The base name is made unique against the existing ventilation names. The prefix and
            // suffix are joined with a space only when they are non-empty.
            SimulationName = (!string.IsNullOrEmpty(prefix) ? prefix + " " : "") + "Internal Ventilation".MakeNameUnique(CFDProject.CurrentCFDProject
                .VentilationSimulations.Select(w => w.SimulationName).ToList(), true) +
                (!string.IsNullOrEmpty(suffix) ? " " + suffix : "");
        }

        internal override void HardReset(bool silent = true)
        {
            // A hard reset does exactly what Reset does and keeps the same silent flag.
            this.Reset(silent);
        }

        public override string ToString()
        {
            return SimulationName;
        }

        internal override void UpdateRisk()
        {
            // Fire and inflow runs that use this ventilation run recompute their own risk.
            CFDProject.CurrentCFDProject.FireAndInflowSimulations.Where(sim => sim.AssociatedVentilationSimulation == this)
                .ToList().ForEach(sim => sim.UpdateRisk());
            // Visuals whose analysis includes this run directly are marked stale.
            CFDProject.CurrentCFDProject.AllRiskVisuals.Where(v => v.Analysis.IncludedSimulations != null && v.Analysis.IncludedSimulations.Contains(this)).ToList().ForEach(v => v.IsUpToDate = false);
            foreach (var riskAnalysis in CFDProject.CurrentCFDProject.RiskAnalyses.Where(r => r.IncludedSimulations != null))
            {
                // Analyses that include this run only indirectly are also covered: if any included
                // inflow or fire run uses this ventilation run, all of that analysis's visuals are
                // marked stale.
                if (riskAnalysis.IncludedSimulations.Where(sim => sim is InflowSimulation)
                .Select(sim => (sim as InflowSimulation).AssociatedVentilationSimulation).Any(sim => sim == this))
                {
                    CFDProject.CurrentCFDProject.AllRiskVisuals.Where(v => v.Analysis == riskAnalysis)
                        .ToList().ForEach(v => v.IsUpToDate = false);
                }
                if (riskAnalysis.IncludedSimulations.Where(sim => sim is FireSimulation)
                .Select(sim => (sim as FireSimulation).AssociatedVentilationSimulation).Any(sim => sim == this))
                {
                    CFDProject.CurrentCFDProject.AllRiskVisuals.Where(v => v.Analysis == riskAnalysis)
                        .ToList().ForEach(v => v.IsUpToDate = false);
                }
            }
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        internal static CFDOctreeSettings StandardInternalVentilationOctreeSettings()
        {
            // Starts from the wind defaults, turns off boundary layer grading and overrides both
            // minimum edge lengths.
            var settings = WindSimulation.StandardWindSimulationOctreeSettings();
            settings.BoundaryLayerGrading = false;
            settings.MinimumInitialEdgeLength = 3.999f;
            settings.MinimumEdgeLength = 0.999f;
            return settings;
        }

        internal static CFDSettings StandardInternalVentilationSettings()
        {
            // Internal ventilation uses exactly the standard wind solver settings.
            return WindSimulation.StandardWindSimulationSettings();
        }
        #endregion Methods
    }
}

/*
 * Describes one risk scenario: either a wind condition (angle and speed) or an HVAC run (a
 * probability and a ventilation name), optionally paired with a leak inflow and an analysis type.
 * The constructors set those inputs, compute the scenario frequency from the project's wind rose
 * or the HVAC probability, and take the consequence from a matching simulation already in
 * CFDProject.CurrentCFDProject. The matching is done by lookup properties that search the current
 * project's ventilation, inflow and fire simulation lists on every call. The two explicit casts
 * convert between a scenario and a CFD simulation wrapper, reusing a matching project simulation
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using System.ComponentModel;

namespace Insight.Risk
{
    public class ScenarioDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// The angle between the wind and North (i.e., East is 90 degrees)
        /// </summary>
        public double WindAngle { get; set; }

        /// <summary>
        /// Converts the stored wind angle to a compass bearing. VentilationName and the wind-rose
        /// lookup in CalculateFrequencies use this converted value, while the simulation matches
        /// use WindAngle unchanged.
        /// </summary>
        public double CompassWindAngle
        {
            get
            {
                return CFDUtilities.FromWindToCompassDirection(this.WindAngle);
            }
        }

        /// <summary>
        /// The name of the HVAC System
        /// </summary>
        public string InternalVentilationName { get; set; }

        /// <summary>
        /// The speed of the wind for this inflow
        /// </summary>
        public Speed WindSpeed { get; set; } = null;

        /// <summary>
        /// The inflow for this inflow (may be null if this scenario only represents a wind condition on the domain)
        /// </summary>
        public Inflow Inflow { get; set; }

        /// <summary>
        /// The size determination of the leak group
        /// </summary>
        public LeakGroup Group { get; set; }

        /// <summary>
        /// The probability that the defined wind occurs (see WindSpeedProbability).
        /// </summary>
        public Probability WindProbability { get; set; }

        /// <summary>
        /// The probability that the wind has a certain direciton.
        /// </summary>
        public WindProbability DirectionProbability { get; set; }

        /// <summary>
        /// The probabilty that the wind has the speed this inflow
        /// </summary>
        public WindSpeedProbability SpeedProbability { get; set; }

        /// <summary>
        /// The probability that the HVAC system is running (or null, if no HVAC system)
        /// </summary>
        public Probability HVACProbability { get; set; }

        /// <summary>
        /// The probability that this inflow occurs at any given time, or its respective frequency (see frequency)
        /// </summary>
        public Frequency ScenarioFrequency { get; set; }

        /// <summary>
        /// Written directly by the constructors, which skips the push to the simulation and the
        /// notifications done in the property setter.
        /// </summary>
        private ConsequenceWeighting consequence;

        /// <summary>
        /// The consequence of this inflow, if any.
        /// </summary>
        public ConsequenceWeighting Consequence
        {
            get
            {
                return this.consequence;
            }
            set
            {
                // The new weighting is also pushed to the matching dispersion or fire simulation, so both
                // report the same consequence.
                this.consequence = value; InflowSimulation simInProject = Type == AnalysisType.Fire ? FireSimulationInProject : DispersionSimulationInProject; if (simInProject != null) simInProject.Consequence = value;
                // Risk is computed from Consequence, so it is raised as well to make bound views
                // read the new value.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Consequence");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Risk");
            }
        }

        /// <summary>
        /// The risk of the scenario (frequency multiplied by consequence).
        /// </summary>
        public Risk Risk
        {
            get
            {
                // Recomputed on each read from the current ScenarioFrequency and Consequence, so
                // it follows any later CalculateFrequencies call.
                return this.ScenarioFrequency * this.Consequence;
            }
        }

        /// <summary>
        /// The full name of this inflow
        /// </summary>
        public string Name
        {
            get
            {
                // With an inflow named "Leak A" and a calm wind, this reads "Leak A on Calm".
                // Without an inflow, it is only the ventilation name.
                return (Inflow != null ? Inflow.Name + " on " : "") + this.VentilationName;
            }
        }

        public bool IsCalm
        {
            get
            {
                // Uses WindSpeed, which only the wind constructor sets, so this property is only
                // read on paths that have no HVAC probability.
                return WindSpeed.Value == CFDProject.CurrentCFDProject.WindRose.CalmProbability.ReferenceSpeed.Value;
            }
        }

        public string VentilationName
        {
            get
            {
                // An HVAC scenario is named by its ventilation name. A wind scenario is built from
                // its direction and speed.
                if (HVACProbability != null)
                    return InternalVentilationName;
                else
                {
                    // Adds 180 degrees to the compass angle before lookup, so the label comes from
                    // the opposite bearing; 270 becomes 450 before it is brought back into one
                    // positive cycle.
                    double adjustedWindAngle = Utilities.LimitAngleToPositiveSingleCycle(CompassWindAngle + 180.0);
                    bool inList = CFDUtilities.WindDirectionAngles.Values.Contains(adjustedWindAngle);
                    // Calm takes priority over any direction label, so a calm scenario is named
                    // "Calm" whatever its angle.
                    if (this.IsCalm) return "Calm";
                    string descriptor = "";
                    if (inList)
                    {
                        // The key lookup uses exact double equality, as the Contains check above
                        // does. That is why it only runs when inList is true, because First throws
                        // when nothing matches.
                        WindDirection wd = CFDUtilities.WindDirectionAngles.First(kvp => kvp.Value == adjustedWindAngle).Key;
                        descriptor = CFDUtilities.WindDirectionStrings[wd] + ", ";
                    }
                    else
                        descriptor = "Wind " + this.CompassWindAngle.ToString() + "°, ";
                    return descriptor + this.WindSpeed.ToStringWithoutBrackets();
                }
            }
        }

        internal bool InProject
        {
            get
            {
                // A ventilation-type scenario has neither branch, so it is never reported as in
                // the project here.
                return ((Type == AnalysisType.Dispersion && DispersionSimulationInProject != null) || (Type == AnalysisType.Fire && FireSimulationInProject != null));
            }
        }

        public string InProjectSummary
        {
            get
            {
                if (InProject) return "Yes"; else return "No";
            }
        }

        internal bool VentilationInProject
        {
            get
            {
                return this.WindSimulationInProject != null;
            }
        }

        internal WindSimulation WindSimulationInProject
        {
            get
            {
                // Matches on the exact speed value and on WindDirection against the raw WindAngle,
                // not the compass angle. Only the first match in project order is returned.
                var wSimsWithSameWindSpeedAndHVACAndDir = CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is WindSimulation)
                                                                                                             .Where(s => (s as WindSimulation).WindSpeed.Value == this.WindSpeed.Value
                                                                                                                                       && (s as WindSimulation).WindDirection == this.WindAngle);
                return wSimsWithSameWindSpeedAndHVACAndDir.FirstOrDefault() as WindSimulation;
            }
        }

        internal VentilationSimulation VentilationSimulationInProject
        {
            get
            {
                // HVACProbability is compared as object references, since Probability defines no
                // == for two Probabilities. IsEquivalentTo compares the Value instead.
                var simsWithSameWindSpeedAndHVACAndDir = CFDProject.CurrentCFDProject.VentilationSimulations.Where(s => s is VentilationSimulation)
                                                                                                            .Where(s => (s as VentilationSimulation).HVACProbability == this.HVACProbability
                                                                                                                                      && (s as VentilationSimulation).SimulationName == this.InternalVentilationName);
                return simsWithSameWindSpeedAndHVACAndDir.FirstOrDefault() as VentilationSimulation;
            }
        }

        internal InflowSimulation DispersionSimulationInProject
        {
            get
            {
                // First finds the base simulation (HVAC or wind). Then it returns the inflow
                // simulation built on that base whose first inflow is this scenario's Inflow, or
                // null if either lookup fails.
                if (this.HVACProbability != null)
                {
                    VentilationSimulation ventSim = this.VentilationSimulationInProject;
                    return ventSim == null ? null :
                                             CFDProject.CurrentCFDProject.InflowSimulations
                                                          .FirstOrDefault(s => s.AssociatedVentilationSimulation == ventSim && s.Inflows.FirstOrDefault() == this.Inflow);
                }
                else
                {
                    WindSimulation windSim = this.WindSimulationInProject;
                    return windSim == null ? null :
                                             CFDProject.CurrentCFDProject.InflowSimulations
                                                          .FirstOrDefault(s => s.AssociatedVentilationSimulation == windSim && s.Inflows.FirstOrDefault() == this.Inflow);
                }
            }
        }

        internal FireSimulation FireSimulationInProject
        {
            get
            {
                // Same two-step lookup as the dispersion property, but it searches the project's
                // fire simulations.
                if (this.HVACProbability != null)
                {
                    VentilationSimulation ventSim = this.VentilationSimulationInProject;
                    return ventSim == null ? null :
                                             CFDProject.CurrentCFDProject.FireSimulations
                                                          .FirstOrDefault(s => s.AssociatedVentilationSimulation == ventSim && s.Inflows.FirstOrDefault() == this.Inflow);
                }
                else
                {
                    WindSimulation windSim = this.WindSimulationInProject;
                    return windSim == null ? null :
                                             CFDProject.CurrentCFDProject.FireSimulations
                                                          .FirstOrDefault(s => s.AssociatedVentilationSimulation == windSim && s.Inflows.FirstOrDefault() == this.Inflow);
                }
            }
        }

        internal bool SimulationCrashed
        {
            get
            {
                // The wind simulation is only taken into account for non-HVAC scenarios. Any type
                // other than Dispersion looks up the fire simulation.
                WindSimulation windSimInProject = this.HVACProbability == null ? this.WindSimulationInProject : null;
                InflowSimulation dispersionSimInProject = Type == AnalysisType.Dispersion ? this.DispersionSimulationInProject : this.FireSimulationInProject;
                return dispersionSimInProject != null && dispersionSimInProject.IsCrashed || windSimInProject != null && windSimInProject.IsCrashed;
            }
        }

        internal AnalysisType Type { get; set; }

        /// <summary>
        /// Sets WindAngle, WindSpeed and Inflow before CalculateFrequencies, which reads all three,
        /// and sets Type before the simulation lookup, which depends on it. The speed is wrapped in
        /// a new Speed built from the argument.
        /// </summary>
        internal ScenarioDefinition(double windAngle, Speed windSpeed, Inflow inflow, AnalysisType type)
        {
            this.WindAngle = windAngle;
            this.WindSpeed = new Speed(windSpeed);
            this.Inflow = inflow;

            if (this.Inflow != null)
                this.Group = this.Inflow.Group;

            this.Type = type;

            this.CalculateFrequencies();

            InflowSimulation nextSim = null;

            if (this.Type == AnalysisType.Dispersion)
                nextSim = DispersionSimulationInProject;
            if (this.Type == AnalysisType.Fire)
                nextSim = FireSimulationInProject;

            // A matching dispersion or fire simulation supplies the consequence. Otherwise it
            // defaults to a weighting of 1.0, and ventilation-type scenarios always get that
            // default.
            if (nextSim != null)
                this.consequence = nextSim.Consequence;
            else
                this.consequence = new ConsequenceWeighting(1.0);
        }

        /// <summary>
        /// Builds an HVAC scenario: WindSpeed stays null and Group stays unset. The frequency and
        /// consequence steps follow the same order as in the wind constructor.
        /// </summary>
        internal ScenarioDefinition(Probability hvacProbability, Inflow inflow, AnalysisType type, string name)
        {
            this.InternalVentilationName = name;
            this.HVACProbability = hvacProbability;
            this.Inflow = inflow;
            this.Type = type;

            this.CalculateFrequencies();

            InflowSimulation nextSim = null;
            if (this.Type == AnalysisType.Dispersion)
                nextSim = DispersionSimulationInProject;
            if (this.Type == AnalysisType.Fire)
                nextSim = FireSimulationInProject;

            if (nextSim != null)
                this.consequence = nextSim.Consequence;
            else
                this.consequence = new ConsequenceWeighting(1.0);
        }

        internal WindSimulation GetNewWindSimulation(List<Inflow> hvac = null)
        {
            // Builds an unmatched wind simulation from this scenario's speed and raw angle, using
            // the project's wind rose and an optional HVAC inflow list.
            return new WindSimulation(this.WindSpeed, this.WindAngle, CFDProject.CurrentCFDProject.WindRose, hvac);
        }

        internal VentilationSimulation GetNewVentilationSimulation()
        {
            // Uses the project's full HVAC list and only the enabled geometry items. The points,
            // temperature and trailing arguments are fixed literals and do not come from this
            // scenario.
            return new VentilationSimulation(new devDept.Geometry.Point3D(0.0, 0.0, 0.0), new devDept.Geometry.Point3D(10.0, 10.0, 10.0), CFDProject.CurrentCFDProject.HVAC.ToList(), Temperature.STP, new Insight.Maths.LengthPoint3D(5.0, 5.0, 5.0), null, null, null, CFDProject.CurrentCFDProject.Geometry.Where(g => g.Enabled).ToList(), 0);
        }

        internal InflowSimulation GetNewDispersionSimulation()
        {
            // The base simulation comes from the project lookups, which return null when none
            // matches, and that null is passed to the constructor.
            if (this.HVACProbability != null)
                return new InflowSimulation(VentilationSimulationInProject, this.Inflow);
            else
                return new InflowSimulation(WindSimulationInProject, this.Inflow);
        }

        internal FireSimulation GetNewFireSimulation()
        {
            if (this.HVACProbability != null)
                return new FireSimulation(VentilationSimulationInProject, this.Inflow);
            else
                return new FireSimulation(WindSimulationInProject, this.Inflow);
        }

        internal void CalculateFrequencies()
        {
            // When an HVAC system is running, the wind bearing and speed are irrelevant
            this.ScenarioFrequency = new Frequency();
            if (HVACProbability != null)
            {
                if (this.Inflow != null)
                    this.ScenarioFrequency = this.Inflow.LeakFrequency * HVACProbability;
            }
            else
            {
                // Picks the first wind-rose sector that contains the compass bearing. The speed
                // probability is then taken from that sector.
                this.DirectionProbability = CFDProject.CurrentCFDProject.WindRose.FirstOrDefault(wp => wp.ContainsAngle(this.CompassWindAngle));

                this.SpeedProbability = this.DirectionProbability.GetWindSpeedProbability(this.WindSpeed);

                // The speed probability has already been read from the real sector before calm
                // replaces the direction probability, so the order of these steps matters.
                if (this.IsCalm)
                    this.DirectionProbability = new WindProbability(0.0, 1.0);

                this.WindProbability = this.DirectionProbability * this.SpeedProbability;

                // The frequency is the leak frequency times the direction and speed probabilities.
                // It is only computed when all three inputs exist.
                if (this.Inflow != null && this.DirectionProbability != null && this.SpeedProbability != null)
                    this.ScenarioFrequency = this.Inflow.LeakFrequency * this.DirectionProbability * this.SpeedProbability;
            }
        }

        internal bool IsEquivalentTo(ScenarioDefinition another)
        {
            // Inflows are compared by reference and numbers by exact equality. The HVAC branch
            // reads another.HVACProbability, so it expects the other scenario to be an HVAC
            // scenario too. Type is not compared in either branch.
            if (this.HVACProbability != null)
                return this.Inflow == another.Inflow && this.HVACProbability.Value == another.HVACProbability.Value && this.InternalVentilationName == another.InternalVentilationName;
            else
                return this.Inflow == another.Inflow && this.WindAngle == another.WindAngle && this.WindSpeed.Value == another.WindSpeed.Value;
        }

        /// <summary>
        /// Each wrapper kind requires a matching Type and HVAC mode. Inflow and fire wrappers are
        /// resolved to their associated base simulation, and then the angle and speed, or the HVAC
        /// value and name, are compared together with inflow membership.
        /// </summary>
        internal bool IsEquivalentTo(CFDSimulationWrapper wrapper)
        {
            bool hvacRun = this.HVACProbability != null;
            WindSimulation windSim = null;
            VentilationSimulation ventSim = null;
            if (wrapper is WindSimulation)
            {
                windSim = wrapper as WindSimulation;
                if (Type != AnalysisType.Ventilation || hvacRun) return false;
            }
            else if (wrapper is VentilationSimulation)
            {
                ventSim = wrapper as VentilationSimulation;
                if (Type != AnalysisType.Ventilation || !hvacRun) return false;
            }
            else
            if (wrapper is InflowSimulation && !(wrapper is FireSimulation))
            {
                if (hvacRun)
                    ventSim = (wrapper as InflowSimulation).AssociatedVentilationSimulation as VentilationSimulation;
                else
                    windSim = (wrapper as InflowSimulation).AssociatedVentilationSimulation as WindSimulation;
                if (Type != AnalysisType.Dispersion) return false;
            }
            else
            if (wrapper is FireSimulation)
            {
                if (hvacRun)
                    ventSim = (wrapper as FireSimulation).AssociatedVentilationSimulation as VentilationSimulation;
                else
                    windSim = (wrapper as FireSimulation).AssociatedVentilationSimulation as WindSimulation;
                if (Type != AnalysisType.Fire) return false;
            }

            // This also covers an unrecognised wrapper type, for which both base simulations
            // remain null.
            if (hvacRun && ventSim == null || !hvacRun && windSim == null) return false;

            if (!hvacRun)
                return this.WindAngle == windSim.WindDirection && this.WindSpeed.Value == windSim.WindSpeed.Value &&
                    wrapper.Inflows.Any(inf => inf == this.Inflow);
            else
                return wrapper.Inflows.Any(inf => inf == this.Inflow) &&
                    ventSim.HVACProbability.Value == this.HVACProbability.Value && ventSim.SimulationName == this.InternalVentilationName;
        }

        #region Casting

        /// <summary>
        /// The scenario inflow is the wrapper's first non-HVAC inflow. A fire wrapper gives the
        /// Fire type and any other inflow wrapper gives Dispersion. Each result runs the full
        /// constructor, including the frequency calculation and the consequence lookup.
        /// </summary>
        public static explicit operator ScenarioDefinition(CFDSimulationWrapper wrapper)
        {
            if (wrapper is WindSimulation)
                return new ScenarioDefinition((wrapper as WindSimulation).WindDirection,
                                              (wrapper as WindSimulation).WindSpeed, null, AnalysisType.Ventilation);
            if (wrapper is VentilationSimulation)
                return new ScenarioDefinition((wrapper as VentilationSimulation).HVACProbability, null,
                                              AnalysisType.Ventilation, wrapper.SimulationName);
            if (wrapper is InflowSimulation)
            {
                AnalysisType whatType = wrapper is FireSimulation ? AnalysisType.Fire : AnalysisType.Dispersion;
                if ((wrapper as InflowSimulation).AssociatedVentilationSimulation is WindSimulation)
                {
                    WindSimulation assocWindSim = (wrapper as InflowSimulation).AssociatedVentilationSimulation as WindSimulation;
                    return new ScenarioDefinition(assocWindSim.WindDirection, assocWindSim.WindSpeed,
                                                  wrapper.Inflows.FirstOrDefault(inf => !(inf is HVAC)), whatType);
                }
                else
                {
                    VentilationSimulation assocVentSim = (wrapper as InflowSimulation).AssociatedVentilationSimulation as VentilationSimulation;
                    return new ScenarioDefinition(assocVentSim.HVACProbability,
                                                  wrapper.Inflows.FirstOrDefault(inf => !(inf is HVAC)),
                                                  whatType, assocVentSim.SimulationName);
                }
            }

            // Wrappers of any other kind have no scenario form.
            return null;
        }

        /// <summary>
        /// For each analysis type, returns the matching simulation already in the project if there
        /// is one, and otherwise builds a new one with the matching GetNew method. An unrecognised
        /// type gives null.
        /// </summary>
        public static explicit operator CFDSimulationWrapper(ScenarioDefinition scenario)
        {
            if (scenario.Type == AnalysisType.Ventilation)
            {
                if (scenario.HVACProbability != null)
                {
                    CFDSimulationWrapper existingInProject = scenario.VentilationSimulationInProject;

                    if (existingInProject != null) return existingInProject;

                    return scenario.GetNewVentilationSimulation();
                }
                else
                {
                    CFDSimulationWrapper existingInProject = scenario.WindSimulationInProject;

                    if (existingInProject != null) return existingInProject;
                    
                    return scenario.GetNewWindSimulation();
                }
            }
            if (scenario.Type == AnalysisType.Dispersion)
            {
                CFDSimulationWrapper existingInProject = scenario.DispersionSimulationInProject;

                if (existingInProject != null) return existingInProject;
                
                return scenario.GetNewDispersionSimulation();
            }
            if (scenario.Type == AnalysisType.Fire)
            {
                CFDSimulationWrapper existingInProject = scenario.FireSimulationInProject;

                if (existingInProject != null) return existingInProject;
                
                return scenario.GetNewFireSimulation();
            }
            return null;
        }

        #endregion
        #region INotifyPropertyChanged	

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

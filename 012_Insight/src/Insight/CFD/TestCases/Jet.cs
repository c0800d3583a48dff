/*
 * Sets up a jet test case in two stages driven by initialization events. A constructor builds an
 * open simulation domain, by default a cube 500 jet diameters across centred on the origin, adds
 * it to the current project and initializes it. When that finishes, the jet inflow is created
 * unless one was passed in, then wrapped in an inflow simulation, registered and initialized, and
 * the export handlers are attached. SetupComplete is raised after the inflow simulation
 * initializes, and at pause or completion a line of node values running along +X from the inflow
 * centre is copied to the clipboard.
 */
using devDept.Geometry;
using Insight.CFD.FlowProfiles;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace Insight.CFD.TestCases
{
    internal class Jet
    {
        internal LengthPoint Diameter { get; set; }
        internal Speed Speed { get; set; }
        internal Vector3D Direction { get; set; }
        internal double DeltaTemperature { get; set; }
        internal CFDSettings Settings { get; set; }
        internal OpenSimulation OpenWrapper { get; set; }
        internal InflowSimulation InflowWrapper { get; set; }
        internal Inflow JetInflow { get; set; }
        internal Fluid Gas { get; set; }

        /// <summary>
        /// Direction and deltaT are stored for the inflow built later in
        /// openDomain_InitializationComplete. With diameter 0.0254 the half length is 6.35, so the
        /// default domain spans -6.35 to 6.35 on each axis.
        /// </summary>
        internal Jet(LengthPoint diameter, Speed speed, Vector3D direction, Fluid gas, double deltaT = 0, Point3D domainMin = null, Point3D domainMax = null)
        {
            Diameter = diameter;
            Speed = speed;
            Direction = direction;
            DeltaTemperature = deltaT;
            Gas = gas;
            //Domain boundaries that ensure all jets go outside of the domain prior to completing a destratification
            double halfLength = 250 * Diameter.Value;
            // A supplied corner replaces only that corner; the other one may still come from the
            // default cube.
            Point3D min = domainMin == null ? new Point3D(-1 * halfLength, -1 * halfLength, -1 * halfLength) : domainMin;
            Point3D max = domainMax == null ? new Point3D(halfLength, halfLength, halfLength) : domainMax;
            OpenWrapper = new OpenSimulation(min, max);
            CFDProject.CurrentCFDProject.VentilationSimulations.Add(OpenWrapper);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            OpenWrapper.InitializationComplete += openDomain_InitializationComplete;
            // The handler is subscribed before Initialize so it is attached when initialization
            // completes.
            OpenWrapper.Initialize(true);
        }

        /// <summary>
        /// Starts from an existing inflow, so Diameter, Speed, Direction and DeltaTemperature stay
        /// unset and the inflow is not rebuilt when the domain finishes initializing.
        /// </summary>
        internal Jet(Inflow jet, Point3D domainMin = null, Point3D domainMax = null)
        {
            Gas = jet.Fluid;
            JetInflow = jet;

            double halfLength = 250 * jet.CharacteristicLength;
            Point3D min = domainMin == null ? new Point3D(-1 * halfLength, -1 * halfLength, -1 * halfLength) : domainMin;
            Point3D max = domainMax == null ? new Point3D(halfLength, halfLength, halfLength) : domainMax;
            OpenWrapper = new OpenSimulation(min, max);
            CFDProject.CurrentCFDProject.VentilationSimulations.Add(OpenWrapper);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            OpenWrapper.InitializationComplete += openDomain_InitializationComplete;
            OpenWrapper.Initialize(true);
        }

        /// <summary>
        /// Runs when the open domain finishes initializing; afterwards the domain is hidden and the
        /// jet is shown.
        /// </summary>
        void openDomain_InitializationComplete(object sender, EventArgs e)
        {
            var f = Gas;
            if (JetInflow == null)
            {
                // Jet temperature is the domain's ambient value plus DeltaTemperature. The
                // emission sits at the origin with the stored direction, speed and diameter.
                Temperature tg = new Temperature(OpenWrapper.AmbientTemperature.Value + DeltaTemperature);
                double normalisedDeltaT = Speed.Value / Math.Sqrt(Diameter.Value * 9.81 * (1.24 - f.GetDensity(null, Fluid.NormalPressure, (float)tg.Value)) / 1.24);
                JetInflow = new GenericEmission("Jet", new LengthPoint3D(0, 0, 0), Direction, f, Speed, tg, Diameter);
            }
            JetInflow.Visible = true;
            OpenWrapper.Visible = false;
            CFDSettings flowSettings = new CFDSettings();
            flowSettings.TemporalDiscretization = TemporalDiscretization.SecondOrderImplicit;
            InflowWrapper = new InflowSimulation(OpenWrapper, JetInflow);
            CFDProject.CurrentCFDProject.Inflows.Add(JetInflow);
            CFDProject.CurrentCFDProject.InflowSimulations.Add(InflowWrapper);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            InflowWrapper.Initialize(true);
            InflowWrapper.SimulationName = "Turbulent Round Jet";
            InflowWrapper.InitializationComplete += InflowWrapper_InitializationComplete;
            HookUpEvents();
        }

        public event EventHandler SetupComplete;

        /// <summary>
        /// Unsubscribes itself, so SetupComplete is raised only for the first initialization.
        /// </summary>
        void InflowWrapper_InitializationComplete(object sender, EventArgs e)
        {
            InflowWrapper.InitializationComplete -= InflowWrapper_InitializationComplete;
            InflowWrapper.Settings.MassFractionIterationExtension = 0;
            SetupComplete?.Invoke(this, null);
        }

        void Simulation_SimulationPaused(object sender, EventArgs e)
        {
            if (InflowWrapper.Settings.TurbulenceModel == TurbulenceModels.Laminar)
            {
                return;
            }
            var octree = InflowWrapper.Simulation.Octree;
            StringBuilder sb = new StringBuilder();
            var k = octree.GetNearestNode(JetInflow.FlowSurface.Center);
            if (k.Stencil.PlusINode == null)
            {
                k = k.NodeStack[0];
            }

            while (true)
            {
                sb.Append(k.X.ToString() + "," + k.Y.ToString() + "," + k.Z.ToString() + "," + k.U.Value.ToString() + "," + k.Y1.Value.ToString() + "," + k.k.Value.ToString()).AppendLine();
                var next = k.Stencil.GetPlusNode(0);
                if (next == null || next == k)
                {
                    break;
                }
                k = next;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
            });
        }

        /// <summary>
        /// One handler serves both pause and completion. It reads InflowWrapper, so it is hooked up
        /// only after the inflow simulation exists.
        /// </summary>
        internal void HookUpEvents()
        {
            InflowWrapper.Simulation.SimulationPaused += Simulation_SimulationPaused;
            InflowWrapper.Simulation.SimulationComplete += Simulation_SimulationPaused;
        }

        /// <summary>
        /// An angle of 0 gives direction (1, 0, 0); a nonzero angle would tilt the jet within the
        /// XZ plane.
        /// </summary>
        internal static Jet HusseinCappGeorge()
        {
            double angle = 0;
            // Single throws unless exactly one standard fluid is named AIR.
            Fluid air = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == "AIR"));
            return new Jet(new LengthPoint(0.0254), new Speed(56.2),
                new Vector3D(Math.Cos(Utility.DegToRad(angle)), 0, Math.Sin(Utility.DegToRad(angle))), air);
        }

        internal static Jet CO2DownImpacting()
        {
            double angle = 0;
            Fluid co2 = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == "CO2"));
            return new Jet(new LengthPoint(0.0254), new Speed(56.2),
                new Vector3D(Math.Cos(Utility.DegToRad(angle)), 0, Math.Sin(Utility.DegToRad(angle))), co2);
        }

        /// <summary>
        /// Speed comes from the Froude number as Fr*sqrt(d*g*(rho_surface - rho_jet)/rho_surface),
        /// at normal pressure and 283.15 K. For example, densities 1.25 and 1.2, d 0.1 and Fr 10
        /// give sqrt(0.03924), about 0.198, and a speed near 1.98. A jet denser than the surface
        /// air gives a negative argument, and Math.Sqrt then returns NaN.
        /// </summary>
        internal static Jet BuoyantJet(float deltaT, float diameter, float froudeNumber)
        {
            Fluid air = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == "AIR"));
            float surfaceP = Fluid.NormalPressure;
            float surfaceT = 283.15f;
            float densSurface = air.CalcDensity(surfaceP, surfaceT);
            float densJet = air.CalcDensity(surfaceP, surfaceT + deltaT);
            float speedJet = froudeNumber * (float)Math.Sqrt(diameter * 9.81 * (densSurface - densJet) / densSurface);
            return new Jet(new LengthPoint(diameter), new Speed(speedJet),
                new Vector3D(1, 0, 0), air, deltaT);
        }

        /// <summary>
        /// Takes the speed directly and looks the fluid up by name. Single throws if the name does
        /// not match exactly one fluid.
        /// </summary>
        internal static Jet BuoyantJet(float deltaT, float diameter, float velocity, string fluidName)
        {
            Fluid fluid = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == fluidName));
            return new Jet(new LengthPoint(diameter), new Speed(velocity), new Vector3D(1, 0, 0), fluid, deltaT);
        }
    }
}

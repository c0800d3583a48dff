/*
 * Builds a test case for a turbulent gas jet with combustion inside an open cubic domain centred
 * on the jet outlet. The constructor creates and initialises an open simulation; when that
 * finishes, a jet emission and a fire simulation are built on top of it; when the fire simulation
 * finishes initialising, combustion and soot solving are switched on and SetupComplete is raised.
 * The static factories supply preset jets that point along +x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Insight.CFD;
using Insight.Common;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using devDept.Geometry;
using System.Windows;
using devDept.Eyeshot.Entities;

namespace Insight.CFD.TestCases
{
  /// <summary>
  /// Used to test combustion algorithms using examples from the literature.
  /// </summary>
  internal class JetCombustion
  {
    internal LengthPoint Diameter { get; set; }
    internal Speed Speed { get; set; }
    internal Vector3D Direction { get; set; }
    internal double DeltaTemperature { get; set; }
    internal CFDSettings Settings { get; set; }
    internal OpenSimulation OpenWrapper { get; set; }
    internal FireSimulation FireWrapper { get; set; }
    internal Inflow JetInflow { get; set; }
    internal Fluid Gas { get; set; }

    public event EventHandler SetupComplete;

    /// <summary>
    /// Looks up the gas by name or chemical formula; First throws if the standard fluid database
    /// has no match.
    /// </summary>
    internal JetCombustion(double diameter, double speed, Vector3D direction, string gas, 
      bool bottomIsWall = false, double deltaT = 0) : this(new LengthPoint(diameter), new Speed(speed), direction, 
        FluidDatabase.StandardFluids.Fluids.First(f => f.Name == gas || f.Formula == gas), bottomIsWall, deltaT)
    {}

    internal JetCombustion(LengthPoint diameter, Speed speed, Vector3D direction, Fluid gas, bool bottomIsWall = false, 
      double deltaT = 0)
    {
      Diameter = diameter;
      Speed = speed;
      Direction = direction;
      DeltaTemperature = deltaT;
      Gas = gas;

      // The domain reaches 250 diameters from the outlet in each direction; with D = 0.028895 m
      // that is about 7.22 m, so the cube is roughly 14.4 m across.
      double boundary = 250 * Diameter.Value;
      Point3D minPoint = new Point3D(-boundary, -boundary, bottomIsWall ? 0 : -boundary);
      Point3D maxPoint = new Point3D(boundary, boundary, boundary);

      // When bottomIsWall is set, the domain floor is moved to z = 0 and the MinusK face is passed
      // as the one listed boundary, with boundary-layer grading switched on for it.
      OpenWrapper = new OpenSimulation(minPoint, maxPoint, null, null, null, bottomIsWall ? 
        new List<OctreeBoundary>(1) { OctreeBoundary.MinusK } : new List<OctreeBoundary>());

      if (bottomIsWall)
        OpenWrapper.OctreeSettings.BoundaryLayerGrading = true;

      CFDProject.CurrentCFDProject.VentilationSimulations.Add(OpenWrapper);
      CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
      OpenWrapper.InitializationComplete += openDomain_InitializationComplete;
      OpenWrapper.Initialize();
    }

    private void openDomain_InitializationComplete(object sender, EventArgs e)
    {
      Fluid envGas = this.Gas;
      // The jet leaves at the ambient temperature plus DeltaTemperature.
      Temperature temp = new Temperature(OpenWrapper.AmbientTemperature.Value + DeltaTemperature);
      float density = envGas.GetDensity(null, Fluid.NormalPressure, (float)temp.Value);
      double estuVel = Speed.Value / Math.Sqrt(Diameter.Value * 9.81 * (1.24 - density) / 1.24);

      // The jet emission sits at the origin and uses the chosen gas, speed, direction, temperature
      // and diameter.
      JetInflow = new GenericEmission("Jet", new LengthPoint3D(0, 0, 0), Direction, envGas, Speed, temp, Diameter);
      CFDProject.CurrentCFDProject.Inflows.Add(JetInflow);

      // Hides the open domain once the fire simulation has been built on top of it.
      OpenWrapper.Visible = false;

      FireWrapper = new FireSimulation(OpenWrapper, JetInflow);
      CFDProject.CurrentCFDProject.FireSimulations.Add(FireWrapper);
      CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged();
      FireWrapper.Initialize();
      FireWrapper.SimulationName = "Turbulent Round Jet: Combustion";
      FireWrapper.InitializationComplete += InflowWrapper_InitializationComplete;
      HookUpEvents();
    }

    private void InflowWrapper_InitializationComplete(object sender, EventArgs e)
    {
      FireWrapper.Settings.SolveCombustion = true;
      FireWrapper.Settings.SolveSoot = true;
      FireWrapper.OctreeVisible = true;

      SetupComplete?.Invoke(this, null);
    }

    private void Simulation_SimulationPaused(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Routes both pause and completion of the fire simulation to the same handler.
    /// </summary>
    internal void HookUpEvents()
    {
      FireWrapper.Simulation.SimulationPaused += new EventHandler(Simulation_SimulationPaused);
      FireWrapper.Simulation.SimulationComplete += new EventHandler(Simulation_SimulationPaused);
    }

    internal static JetCombustion BuoyantJet(float deltaT, float diameter, float velocity, string fluidName)
    {
      // Single throws unless exactly one fluid has this name; the matched fluid is passed to the
      // Fluid constructor rather than used directly.
      Fluid fluid = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == fluidName));
      return new JetCombustion(new LengthPoint(diameter), new Speed(velocity), new Vector3D(1, 0, 0), fluid, false, deltaT);

    }

    internal static JetCombustion SintefImpingingJet()
    {
      Fluid fluid = new Fluid(FluidDatabase.StandardFluids.Fluids.Single(f => f.Name == "PROPANE"));
      // Propane jet with a 0.028895 m diameter, 260 m/s along +x and 10 degrees above ambient, in
      // a fully open domain.
      return new JetCombustion(new LengthPoint(0.028895), new Speed(260), new Vector3D(1, 0, 0), fluid, false, 10);
    }
  }
}

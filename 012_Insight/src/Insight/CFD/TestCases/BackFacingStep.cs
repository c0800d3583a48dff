/*
 * Sets up and runs a two-dimensional wind simulation of flow over a backward-facing step, then
 * exports normalised velocity and stress profiles for comparison with tabulated measurements. The
 * constructor builds a solid step block, registers it as project geometry and waits for its
 * octree. When the octree is ready, the domain and simulation are created and hooked to events:
 * boundary conditions are swapped for a top wall, side symmetry planes and inlet profiles taken
 * from the tables; initial conditions are set; and results are copied to the clipboard once
 * initialisation completes and whenever the run pauses or finishes. SetupComplete is raised after
 * Initialize is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using Insight.CFD;
using Insight.Common.Units;
using Insight.Common;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Triangulation;
using devDept.Geometry;
using InFlux;

namespace Insight.CFD.TestCases
{
  /// <summary>
  /// Creates a Wind Simulation over a backward-facing step.
  /// </summary>
  internal class BackFacingStep : INotifyPropertyChanged
  {
    internal Speed ReferenceSpeed { get; set; }
    internal WindSimulation SimulationWrapper { get; set; }
    internal Shape Shape { get; set; }
    internal Transformation Transformation { get; set; }
    internal Insight.Geometry.Geometry Geometry { get; set; }
    internal float ReynoldsNumber { get; set; }
    internal CFDSettings Settings { get; set; }
    internal float StepHeight { get; set; }
    /// <summary>
    /// Lengths are in step heights and are multiplied by StepHeight where used: the inflow starts
    /// 4H upstream of the step face, the domain runs 32H downstream, and its top sits at
    /// (channelHeight + 1)H, i.e. 9H above the floor.
    /// </summary>
    private float upstreamBoundary = 4f;
    private float downstreamBoundary = 32f;
    private float channelHeight = 8f;

    public event PropertyChangedEventHandler PropertyChanged;

    public event EventHandler SetupComplete;

    // Data for comparison plots
    // Re = 36000, H = 0.1m
    private static double[][] UProfile = new double[][] { new double[] { 0, 1, 1.1, 1.15, 1.2, 1.3, 1.4, 1.5, 1.7, 2, 
      2.4, 2.8, 3.2, 3.6, 4, 5, 6, 7.5, 8.2, 8.9, 9},

      new double[] { 0, 0, 0.657, 0.696, 0.719, 0.760, 0.79, 0.818, 0.87, 0.926, 0.982, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0,
        1.0, 0.943, 0.657, 0}};

    /// <summary>
    /// Row 1 values are multiplied by 0.001 and by ReferenceSpeed squared in ExpuuProfile;
    /// ExpvvProfile reads this same table with a factor of 0.0006.
    /// </summary>
    private static double[][] uuProfile = new double[][] {new double[] {0, 1, 1.1, 1.15, 1.2, 1.3, 1.4, 1.5, 1.7, 2, 2.4,  
      2.8,  3.2,  3.6,  4,  5,  6,  7.5,  8.2,  9},

    new double[] {0, 0, 5.16, 5.26, 4.67, 3.86, 3.49, 3.06, 2.58, 1.80, .86, .42, 
      .39, .37, .37, .37, .36, .37, 1.6, 0}};

    /// <summary>
    /// Row 1 values are multiplied by 0.001 and by ReferenceSpeed squared in ExpwwProfile.
    /// </summary>
    private static double[][] wwProfile = new double[][] {new double[] {0, 1, 1.1, 1.15, 1.2, 1.3, 1.4, 1.5, 1.7, 2, 2.4, 
      2.8,  3.2,  3.6,  4,  5,  6,  7.5,  8.2,  9},

    new double[] {0, 0, 2.7, 2.19, 2.23, 2.32, 2.1, 2.05, 1.64, 1.18, 0.63, 0.32, 
      0.30, 0.28, 0.28, 0.27, 0.26, 0.28, 1.28, 0}};

    /// <summary>
    /// Shear-stress profile, scaled the same way as the normal stresses in ExpwuProfile; its values
    /// are negative through the shear layer above the step.
    /// </summary>
    private static double[][] wuProfile = new double[][] {new double[] {0, 1, 1.1, 1.15, 1.2, 1.3, 1.4, 1.5, 1.7, 2, 2.4, 
      2.8,  3.2,  3.6,  4,  5,  6,  7.5,  8.2,  9},

    new double[] {0, -1.02, -1.02, -1.01, -1.07, -1.07, -0.97, -0.92, -0.71, -0.44, 
      -0.10, 0.02, 0.03, 0.04, 0.03, 0.03, 0.04, 0.04, 0.46, 0.46}};

    /// <summary>
    /// Re and H set the inflow speed: with H = 0.1 and a viscosity-to-density ratio of 1.5e-5, Re =
    /// 36000 gives 36000 × 1.5e-5 / 0.1 = 5.4 m/s.
    /// </summary>
    internal BackFacingStep(float Re = 36000, float H = 0.1f)
    {
      ReynoldsNumber = Re;
      StepHeight = H;

      Settings = WindSimulation.StandardWindSimulationSettings();
      Settings.MaxOuterIterations = 2000;
      Settings.TurbulenceModel = TurbulenceModels.SST;
      Settings.AdaptionType = AdaptionType.DivideAndMerge;
      Settings.FirstAdaption = 100;
      Settings.LastAdaption = 1000;
      Settings.AdaptionFrequency = 100;
      Settings.DivideFactor = 0.1f;
      Settings.MergeFactor = 0.1f;
      Settings.ConvergenceResidual = 1E-12f;

      SiteConditions site = new SiteConditions();
      Fluid fluid = Settings.Fluid;
      // Density is evaluated at normal pressure and 283.15 K so that ReferenceSpeed = Re·μ/(ρ·H)
      // matches the requested Reynolds number.
      float density = fluid.CalcDensity(Fluid.NormalPressure, 283.15f);
      ReferenceSpeed = new Speed(ReynoldsNumber * fluid.MolecularViscosity / (density * StepHeight));

      // The step is a box 4H long, 0.1H wide and H tall; the translation places it from x = -4H to
      // 0, centred on y = 0, so its downstream face is at x = 0.
      Mesh mesh = Mesh.CreateBox(upstreamBoundary * StepHeight, 0.1f * StepHeight, StepHeight, meshNatureType.Smooth);
      mesh.Translate(-upstreamBoundary * StepHeight, -0.05f * StepHeight, 0);
      InsightMesh insightMesh = new InsightMesh(mesh, true);
      Layer layer = new Layer("Step", Color.FromArgb(150, Color.DarkBlue));
      AppViewModel.Viewport.Layers.Add(layer);
      insightMesh.LayerIndex = AppViewModel.Viewport.Layers.IndexOf(layer);
      AppViewModel.Viewport.AddRemoveEntities(insightMesh, layer, true);

      Geometry = new Insight.Geometry.Geometry(insightMesh, layer);
      Project.Current.Geometry.Add(Geometry);
      Project.Current.NotifyDisplayObjectsChanged();
      AppViewModel.CurrentBase.FireGeometryChanged(null, null);

      // Simulation setup waits until the geometry's octree has been built.
      Geometry.OctreeComplete += Geometry_OctreeComplete;
    }

    private void Geometry_OctreeComplete(object sender, EventArgs e)
    {
      // Unsubscribing first makes the setup run once even if the octree is rebuilt later.
      Geometry.OctreeComplete -= Geometry_OctreeComplete;
      Geometry.CalcBoundingBox();
      Point3D minPoint = new Point3D(-upstreamBoundary * StepHeight, -0.05f * StepHeight, 0);
      // The domain spans the step's width in y, making the case effectively 2D, and runs from -4H
      // to 32H in x and from 0 to 9H in z.
      Point3D maxPoint = new Point3D(downstreamBoundary * StepHeight, 0.05f * StepHeight, (channelHeight + 1) * StepHeight);
      SimulationWrapper = new WindSimulation(ReferenceSpeed, WindDirection.W, Temperature.NTP, new LengthPoint(1), new LengthPoint(0.01), minPoint, maxPoint, GetSettings(),
        Settings, InletProfile.Standard, null, null, null);

      if (SimulationWrapper != null)
      {
        SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
        SimulationWrapper.InitialConditionsSet += SimulationWrapper_InitialConditionsSet;
        // Two handlers are attached to InitializationComplete, so the first clipboard export
        // happens as soon as initialisation ends, before any solving.
        SimulationWrapper.InitializationComplete += SimulationWrapper_OutputData;
        SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;
        CFDProject.CurrentCFDProject.VentilationSimulations.Add(SimulationWrapper);


        NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "VentilationSimulations");
      }

      SimulationWrapper.Initialize();


      SetupComplete?.Invoke(this, null);
    }

    private void SimulationWrapper_InitialConditionsSet(object sender, EventArgs e)
    {
      // Set default initial conditions (k, epsilon and omega are reset if there's a TurbulenceModel).
      CFDSimulation windSim = SimulationWrapper.Simulation;
      windSim.InitialConditions[Scalar.U] = new InitialCondition(windSim, InitialConditionType.ConstantValue, 0);
      windSim.InitialConditions[Scalar.V] = new InitialCondition(windSim, InitialConditionType.ConstantValue, 0);
      windSim.InitialConditions[Scalar.W] = new InitialCondition(windSim, InitialConditionType.ConstantValue, 0);
      windSim.InitialConditions[Scalar.P] = new InitialCondition(windSim, InitialConditionType.ConstantValue, 0);

      // Handles k, epsilon and omega
      if (windSim.TurbulenceModel != null)
      {
        var initialConditions = windSim.TurbulenceModel.StandardInitialConditions((float)ReferenceSpeed.Value);
        foreach (var kvp in initialConditions)
          windSim.InitialConditions[kvp.Key] = kvp.Value;
      }
    }

    private void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
    {
      // From here on, results are exported again each time the solver pauses or finishes.
      SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
      SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
      // This handler removes itself so the settings below are applied once.
      SimulationWrapper.InitializationComplete -= SimulationWrapper_InitializationComplete;
      SimulationWrapper.Simulation.Settings.ConvectionScheme = ConvectionScheme.UMIST;
      SimulationWrapper.Simulation.Settings.SmoothInitialConditions = false;
    }

    private void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
    {
      ReplaceBoundaryConditions();
    }

    private void ReplaceBoundaryConditions()
    {
      // Replace the open boundary on the Z boundary with a wall and the Y boundaries with symmetry planes
      BoundaryCondition topWall = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusK);
      if (topWall != null)
        SimulationWrapper.Simulation.BoundaryConditions.Remove(topWall);
      BoundaryCondition newWallK = new Wall(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Wall");
      SimulationWrapper.Simulation.BoundaryConditions.Add(newWallK);

      // Both side conditions are replaced with symmetry planes, so no gradients form across the
      // thin y direction.
      BoundaryCondition oldWallPlusJ = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusJ);
      BoundaryCondition oldWallMinusJ = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusJ);
      if (oldWallPlusJ != null)
        SimulationWrapper.Simulation.BoundaryConditions.Remove(oldWallPlusJ);
      if (oldWallMinusJ != null)
        SimulationWrapper.Simulation.BoundaryConditions.Remove(oldWallMinusJ);
      BoundaryCondition wallPlusJ = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusJ, "+j Symmetry");
      BoundaryCondition wallMinusJ = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.MinusJ, "-j Symmetry");
      SimulationWrapper.Simulation.BoundaryConditions.Add(wallPlusJ);
      SimulationWrapper.Simulation.BoundaryConditions.Add(wallMinusJ);

      // A zero roughness length makes every wall in the case, including the generated ones,
      // hydraulically smooth.
      SimulationWrapper.Simulation.BoundaryConditions.Where(bc => bc is Wall).ToList().ForEach(bc => (bc as Wall).RoughnessLength = 0);

      // Replace far-field inlet velocity profiles with experimental profiles.
      BoundaryCondition inlet = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc is Inlet);
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.U))
        inlet.BoundaryValueFunctions[Scalar.U] = ExpUProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.k))
        inlet.BoundaryValueFunctions[Scalar.k] = ExpkProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.uu))
        inlet.BoundaryValueFunctions[Scalar.uu] = ExpuuProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.vv))
        inlet.BoundaryValueFunctions[Scalar.vv] = ExpvvProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.ww))
        inlet.BoundaryValueFunctions[Scalar.ww] = ExpwwProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.wu))
        inlet.BoundaryValueFunctions[Scalar.wu] = ExpwuProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.epsilon))
        inlet.BoundaryValueFunctions[Scalar.epsilon] = ExpeProfile;
      if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.omega))
        inlet.BoundaryValueFunctions[Scalar.omega] = ExpomegaProfile;
    }

    private CFDOctreeSettings GetSettings()
    {
      // Starts from the standard wind octree settings and fixes cell sizes relative to StepHeight;
      // with H = 0.1 m the largest voxel is 0.025 m and the smallest edge 0.002 m, graded away
      // from walls by a ratio of 1.2372 per layer.
      CFDOctreeSettings settings = WindSimulation.StandardWindSimulationOctreeSettings();
      settings.AutoAdjustVoxelMaxSize = false;
      settings.AutoAdjustVoxelMinSize = false;
      settings.VoxelMaxSize = StepHeight * 0.25f;
      settings.BoundaryLayerGrading = true;
      settings.TwoDimType = TwoDimensionalType.XZ;
      settings.Is2D = true;
      settings.MinimumEdgeLength = StepHeight * 0.02f;
      settings.BoundaryLayerInitialSize = StepHeight * 0.02f;
      settings.MinimumInitialEdgeLength = StepHeight * 0.02f;
      settings.BoundaryLayerExpansionRatio = 1.2372;
      settings.MaxLevel = 5;
      return settings;
    }

    /// <summary>
    /// Builds a CSV table with one row per k level of cells and four columns per x station: z/H,
    /// U/vRef, shear stress/vRef² and vertical normal stress/vRef². Each value is linearly
    /// interpolated in x between two neighbouring nodes. The table is placed on the clipboard.
    /// </summary>
    private void SimulationWrapper_OutputData(object sender, EventArgs e)
    {
      // Create arrays with Y (X) coordinates of measured points (normalised between 0 and 1) as x values and
      // horizontal velocity at top (bottom) of the boundary layer as y values for all X measurement points. 
      CFDOctree wOctree = SimulationWrapper.Simulation.Octree;
      // Collects the X of node 0 for the first ni children, i.e. the x position of each column in
      // the first row of the top-level grid.
      List<float> xNodesCoordinates = wOctree.Voxel.Children.Where(v => v.N < wOctree.Voxel.Level.ni).Select(v => v.Nodes[0].X).ToList();
      // Stations in step heights measured from the step face: 4H upstream and 1, 4, 6 and 10H
      // downstream.
      float[] xData = new float[] { -4.0f, 1.0f, 4.0f, 6.0f, 10.0f };
      // Number of output columns per station; station i writes columns i×4 to i×4+3.
      int xDataLen = 4;
      int nodeIndex = 0;
      int j, c, cx;
      float d;

      float[][] yData = new float[wOctree.Voxel.Level.nk + 1][];
      float H = StepHeight;
      float vRef = (float)ReferenceSpeed.Value;

      BoundaryCondition topWall = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc.NormalDirection == BoundaryNormalDirection.PlusK);

      for (var i = 0; i < xData.Length; i++)
      {
        // Get the X node (column) next to the one to output (interpolating back to the outlet in downstream cases).
        c = i * xDataLen;
        // Picks the last column whose x is at or before the station, so the station lies between
        // that column's nodes 0 and 1; Last throws if no column starts at or before it.
        cx = xNodesCoordinates.IndexOf(xNodesCoordinates.Last(x => x <= xData[i] * H));
        // for each K node (row) get U.
        j = 1; // Y column to take results from (nodes j and j+1)
        for (var k = 0; k <= wOctree.Voxel.Level.nk; k++)
        {
          if (i == 0)
            yData[k] = new float[xData.Length * xDataLen];
          CFDNode node1, node2;
          // Rows below nk use the bottom nodes (0, 1) of layer k; the extra final row uses the top
          // nodes (4, 5) of the last layer, giving nk + 1 rows that cover the full height.
          if (k < wOctree.Voxel.Level.nk)
          {
            nodeIndex = cx + j * wOctree.Voxel.Level.ni + k * wOctree.Voxel.Level.ninj;
            node1 = wOctree.Voxel.Children[nodeIndex].Nodes[0];
            node2 = wOctree.Voxel.Children[nodeIndex].Nodes[1];
          }
          else
          {
            nodeIndex = cx + j * wOctree.Voxel.Level.ni + (k - 1) * wOctree.Voxel.Level.ninj;
            node1 = wOctree.Voxel.Children[nodeIndex].Nodes[4];
            node2 = wOctree.Voxel.Children[nodeIndex].Nodes[5];
          }
          if (k == 0)
          {
            var boundaryNode1 = topWall.BoundaryNodes.FirstOrDefault(bn => bn.Node == node1);
            var boundaryNode2 = topWall.BoundaryNodes.FirstOrDefault(bn => bn.Node == node2);
          }

          // Weight of node1: node1.X = 0.09, node2.X = 0.11 and a station at x = 0.1 give d =
          // 0.01/0.02 = 0.5, an even average.
          d = (node2.X - xData[i] * H) / (node2.X - node1.X);
          yData[k][c] = (d * node1.Z + (1 - d) * node2.Z) / H;
          yData[k][c + 1] = (d * node1.U.Value + (1 - d) * node2.U.Value) / vRef;
          if (!SimulationWrapper.Settings.HasReynoldsStressModel())
          {
            // Without a Reynolds-stress model, stresses come from the eddy-viscosity form: shear =
            // mut(∂U/∂z + ∂W/∂x) and normal = −2·mut·∂W/∂z + (2/3)k.
            var wUV = d * (node1.mut * (node1.U.dZ + node1.W.dX)) + (1 - d) * (node2.mut * (node2.U.dZ + node2.W.dX));
            yData[k][c + 2] = -wUV / (vRef * vRef);
            var wV = d * (-2 * node1.mut * node1.W.dZ + 0.66666667f * node1.k.Value) + (1 - d) * (-2 * node2.mut * node2.W.dZ + 0.66666667f * node2.k.Value);
            yData[k][c + 3] = wV / (vRef * vRef);
          }
          else
          {
            // With a Reynolds-stress model, the transported wu and ww values are interpolated
            // directly.
            yData[k][c + 2] = (d * node1.wu.Value + (1 - d) * node2.wu.Value) / (vRef * vRef);
            yData[k][c + 3] = (d * node1.ww.Value + (1 - d) * node2.ww.Value) / (vRef * vRef);
          }
        }
      }

      StringBuilder sb = new StringBuilder();
      for (var k = 0; k < yData.Length; k++)
        sb.Append(String.Join(",", yData[k])).AppendLine();
      // The clipboard is set on the UI thread through the application dispatcher, because output
      // handlers can fire from solver events.
      Application.Current.Dispatcher.Invoke(new Action(() => { System.Windows.Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue); }));
    }

    private float ExpUProfile(BoundaryNode bNode)
    {
      // Interpolates the U table at the node's z/H and scales it by ReferenceSpeed; z = 0.12 with
      // H = 0.1 gives z/H = 1.2, so 0.719 × ReferenceSpeed.
      float u = (float)Utilities.Interpolate(UProfile[0], UProfile[1], bNode.Node.Z / StepHeight) * (float)ReferenceSpeed.Value;
      return u;
    }

    private float ExpkProfile(BoundaryNode bNode)
    {
      // Turbulent kinetic energy is half the sum of the three inlet normal stresses.
      float k = 0.5f * (ExpuuProfile(bNode) + ExpvvProfile(bNode) + ExpwwProfile(bNode));
      return k;
    }

    private float ExpeProfile(BoundaryNode bNode)
    {
      // The length scale is 0.41 times the distance to the nearer of the step top (z = H) and z =
      // 8H.
      double denom = 0.41 * Math.Min(bNode.Node.Z - StepHeight, channelHeight * StepHeight - bNode.Node.Z);

      // At or outside those heights the distance is zero or negative and epsilon is set to zero;
      // the negated test also returns zero for NaN.
      if (!(denom > 0))
        return 0;
      // epsilon = 0.1643·k^1.5 / (0.41·distance).
      float e = (float)(0.1643 * Math.Pow(ExpkProfile(bNode), 1.5) / denom);
      return e;
    }

    private float ExpomegaProfile(BoundaryNode bNode)
    {
      // Unlike ExpeProfile, the upper reference here is the domain top at 9H.
      double denom = 0.41 * Math.Min(bNode.Node.Z - StepHeight, (channelHeight + 1) * StepHeight - bNode.Node.Z);

      if (!(denom > 0))
        return 0;
      // omega = √k / (0.5477 · 0.41 · distance).
      float omega = (float)(Math.Sqrt(ExpkProfile(bNode)) / (0.5477 * denom));
      return omega;
    }

    private float ExpuuProfile(BoundaryNode bNode)
    {
      // At z/H = 1.1 the table gives 5.16, so uu = 0.00516 × ReferenceSpeed².
      float uu = (float)(0.001 * Utilities.Interpolate(uuProfile[0], uuProfile[1], bNode.Node.Z / StepHeight)) * Utilities.Squared((float)ReferenceSpeed.Value);
      return uu;
    }

    private float ExpvvProfile(BoundaryNode bNode)
    {
      // Reuses the uu table with a smaller factor, so vv is 0.6 times uu at every height.
      float vv = (float)(0.0006 * Utilities.Interpolate(uuProfile[0], uuProfile[1], bNode.Node.Z / StepHeight)) * Utilities.Squared((float)ReferenceSpeed.Value);
      return vv;
    }

    private float ExpwwProfile(BoundaryNode bNode)
    {
      float ww = (float)(0.001 * Utilities.Interpolate(wwProfile[0], wwProfile[1], bNode.Node.Z / StepHeight)) * Utilities.Squared((float)ReferenceSpeed.Value);
      return ww;
    }

    private float ExpwuProfile(BoundaryNode bNode)
    {
      // Scaled like the normal stresses, so wu is negative wherever the table is negative.
      float wu = (float)(0.001 * Utilities.Interpolate(wuProfile[0], wuProfile[1], bNode.Node.Z / StepHeight)) * Utilities.Squared((float)ReferenceSpeed.Value);
      return wu;
    }



  }
}

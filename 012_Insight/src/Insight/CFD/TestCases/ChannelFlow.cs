/*
 * Sets up a two-dimensional turbulent channel-flow test case at a given Reynolds number and copies
 * sampled profiles as CSV text to the clipboard. The constructor derives the reference speed from
 * the Reynolds number and builds a WindSimulation over a domain 150 channel heights long and half
 * a height tall. It then registers the simulation with the current CFD project and initializes it.
 * During initialization, the boundary handler turns the top and side faces into symmetry planes
 * and gives the inlet uniform velocity and turbulence values, while the initial-condition handler
 * sets a uniform flow. Output runs when initialization completes and again whenever the solver
 * pauses or finishes, interpolating profiles at two streamwise stations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;
using System.ComponentModel;
using Insight.Common;
using Insight.Geometry;
using System.Windows;
using System.Text;
using System.Xml.Linq;

namespace Insight.CFD.TestCases
{
    class ChannelFlow : INotifyPropertyChanged
    {
        internal Speed ReferenceSpeed { get; set; }
        internal WindSimulation SimulationWrapper { get; set; }
        internal Shape Shape { get; set; }
        internal Transformation Transformation { get; set; }
        internal Geometry.Geometry Geometry { get; set; }
        internal float ReynoldsNumber { get; set; }
        internal CFDSettings Settings { get; set; }
        internal float ChannelHeight { get; set; }

        /// <summary>
        /// Re is the Reynolds number based on the channel height H; the defaults are 41441 and 1.
        /// </summary>
        internal ChannelFlow(float Re = 41441f, float H = 1f)
        {
            ReynoldsNumber = Re;
            ChannelHeight = H;
            Settings = WindSimulation.StandardWindSimulationSettings();
            Settings.MaxOuterIterations = 1000;
            Settings.ConvergenceResidual = 1e-9f;
            Settings.TurbulenceModel = TurbulenceModels.BSL;
            Settings.AdaptionType = AdaptionType.None;
            Settings.DivideFactor = 0.1f;
            Settings.MergeFactor = 0.1f;

            var site = new SiteConditions();
            var Air = Settings.Fluid;
            // Density at normal pressure and 283.15 K.
            float rho = Air.CalcDensity(Fluid.NormalPressure, 283.15f);
            // Solves Re = rho·U·H/mu for U, so doubling Re doubles the reference speed.
            ReferenceSpeed = new Speed(ReynoldsNumber * Air.MolecularViscosity / (rho * ChannelHeight));
            var min = new Point3D(0, -0.05f * ChannelHeight, 0);
            // The domain is 150 H long, 0.1 H wide about y = 0 and 0.5 H tall.
            var max = new Point3D(150 * ChannelHeight, 0.05f * ChannelHeight, 0.5 * ChannelHeight);

            SimulationWrapper = new WindSimulation(
                    ReferenceSpeed,
                    WindDirection.W,
                    Temperature.NTP,
                    new LengthPoint(1f), //ZCoordinate 
                    new LengthPoint(0.01), //Elevation
                    min,
                     max,
                    GetSettings(),
                    Settings,
                    InletProfile.Standard
                );

            if (SimulationWrapper != null)
            {
                SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
                SimulationWrapper.InitialConditionsSet += SimulationWrapper_InitialConditionsSet;
                // Handlers run in subscription order, so OutputData copies the initial state
                // before the completion handler attaches it to the solver events.
                SimulationWrapper.InitializationComplete += SimulationWrapper_OutputData;
                SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;

                CFDProject.CurrentCFDProject.VentilationSimulations.Add(this.SimulationWrapper);
                NotifyPropertyChanged.Raise(
                    PropertyChanged,
                    InFlux.Project.Current,
                    "VentilationSimulations"
                    );
            }

            // Initialization raises the boundary and initial-condition events handled below.
            SimulationWrapper.Initialize(true);

            SetupComplete?.Invoke(this, null);

        }

        /// <summary>
        /// Uniform velocity equal to the reference speed, with zero cross-flow and zero pressure.
        /// </summary>
        private void SimulationWrapper_InitialConditionsSet(object sender, EventArgs e)
        {
            var simulation = SimulationWrapper.Simulation;
            simulation.InitialConditions[Scalar.U] = new InitialCondition(
                simulation, InitialConditionType.ConstantValue,
                (float)ReferenceSpeed.Value);
            simulation.InitialConditions[Scalar.V] = new InitialCondition(
                simulation, InitialConditionType.ConstantValue, 0);
            simulation.InitialConditions[Scalar.W] = new InitialCondition(
                simulation, InitialConditionType.ConstantValue, 0);
            simulation.InitialConditions[Scalar.P] = new InitialCondition(
                simulation, InitialConditionType.ConstantValue, 0);

            // The turbulence model's standard conditions overwrite any entries they share with
            // those above.
            var initialConditions = simulation.TurbulenceModel.StandardInitialConditions((float)ReferenceSpeed.Value);
            foreach (var kvp in initialConditions)
            {
                simulation.InitialConditions[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Runs once: it removes itself, so repeated initialization does not attach the output
        /// handler to the solver events twice.
        /// </summary>
        private void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
        {
            SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
            SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
            SimulationWrapper.InitializationComplete -= SimulationWrapper_InitializationComplete;
        }

        private void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
        {
            ReplaceBoundaryConditions();
        }
        private void ReplaceBoundaryConditions()
        {
            // Removes the first condition facing +k and adds a symmetry plane on +k in its place.
            var bottomWall = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusK);
            if (bottomWall != null)
                SimulationWrapper.Simulation.BoundaryConditions.Remove(bottomWall);
            var topSym = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Symmetry");
            SimulationWrapper.Simulation.BoundaryConditions.Add(topSym);

            // Whatever conditions face ±j are removed and replaced by symmetry planes, so the 2D
            // slice has no side walls.
            var minYside = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.MinusJ);
            var plusYside = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc.NormalDirection == BoundaryNormalDirection.PlusJ);
            if (minYside != null)
            {
                SimulationWrapper.Simulation.BoundaryConditions.Remove(minYside);
            }
            if (plusYside != null)
            {
                SimulationWrapper.Simulation.BoundaryConditions.Remove(plusYside);
            }

            var simulation = SimulationWrapper.Simulation;
            var plusYPlus = new Symmetry(simulation, OctreeBoundary.PlusJ, "+j Symmetry");
            var minusYMinus = new Symmetry(simulation, OctreeBoundary.MinusJ, "-j Symmetry");

            simulation.BoundaryConditions.Add(plusYPlus);
            simulation.BoundaryConditions.Add(minusYMinus);
            // Every wall is made smooth.
            SimulationWrapper.Simulation.BoundaryConditions.Where(bc => bc is Wall).ToList().ForEach(bc =>
            {
                (bc as Wall).RoughnessLength = 0f;
            });

            // First throws if the simulation has no inlet.
            var inlet = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc is Inlet);
            inlet.BoundaryValueFunctions[Scalar.U] = bn =>
            {
                return (float)ReferenceSpeed.Value;
            };


            // Inlet turbulence comes from an intensity of 6% and a length scale of 0.07 H. For
            // example, at Uref = 1 this gives k = 1.5·(0.06)² = 0.0054.
            double I = 0.06;
            float k = (float)(1.5 * ((I * ReferenceSpeed.Value).Squared()));
            float L = 0.07f * ChannelHeight;


            // Each inlet function is replaced only if the inlet already has that scalar, so the
            // active turbulence model decides which ones apply.
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.k))
            {
                inlet.BoundaryValueFunctions[Scalar.k] = n => k;
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.uu))
            {
                inlet.BoundaryValueFunctions[Scalar.uu] = n => k;
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.vv))
            {
                // The normal stresses sum to k + 0.4k + 0.6k = 2k, consistent with k being half
                // their trace.
                inlet.BoundaryValueFunctions[Scalar.vv] = n => 0.4f * k;
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.ww))
            {
                inlet.BoundaryValueFunctions[Scalar.ww] = n => 0.6f * k;
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.wu))
            {
                inlet.BoundaryValueFunctions[Scalar.wu] = n => 0.0f;
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.epsilon))
            {
                // 0.16431 is 0.09^0.75. With Uref = 1 and H = 1, epsilon ≈ 0.16431·0.0054^1.5/0.07
                // ≈ 9.3e-4.
                inlet.BoundaryValueFunctions[Scalar.epsilon] = n => (float)(0.16431 * Math.Pow(k, 1.5) / L);
            }
            if (inlet.BoundaryValueFunctions.ContainsKey(Scalar.omega))
            {
                // 0.54772 is 0.09^0.25. With the same inputs, omega ≈ 0.0735/(0.54772·0.07) ≈
                // 1.92.
                inlet.BoundaryValueFunctions[Scalar.omega] =
                    n => (float)(Math.Sqrt(k) / (0.54772 * L));
            }
        }


        /// <summary>
        /// The first layer and minimum edges are 0.01 H and the largest voxel is 0.1 H, with at
        /// most 5 refinement levels. Automatic sizing is off so these values hold.
        /// </summary>
        private CFDOctreeSettings GetSettings()
        {
            CFDOctreeSettings octreeSettings = WindSimulation.StandardWindSimulationOctreeSettings();
            octreeSettings.AutoAdjustVoxelMaxSize = false;
            octreeSettings.AutoAdjustVoxelMinSize = false;
            octreeSettings.VoxelMaxSize = ChannelHeight * 0.1f;
            octreeSettings.BoundaryLayerGrading = true;
            octreeSettings.TwoDimType = TwoDimensionalType.XZ;
            octreeSettings.Is2D = true;
            float minSize = 0.01f;
            octreeSettings.MinimumEdgeLength = ChannelHeight * minSize;
            octreeSettings.BoundaryLayerInitialSize = ChannelHeight * minSize;
            octreeSettings.MinimumInitialEdgeLength = ChannelHeight * minSize;
            octreeSettings.MaxLevel = 5;
            return octreeSettings;
        }

        /// <summary>
        /// Samples stations at 100 H and 125 H, with four columns each placed side by side: z/H,
        /// U/Uref, shear stress/Uref² and wall-normal stress/Uref².
        /// </summary>
        private void SimulationWrapper_OutputData(object sender, EventArgs e)
        {
            var octree = SimulationWrapper.Simulation.Octree;
            var xs = octree.Voxel.Children.Where(v => v.N < octree.Voxel.Level.ni).Select(v => v.Nodes[0].X).ToList();
            float[] xData = new[] { 100f, 125f };

            int disp = 4;
            int _i = 0;
            var de = CFDSimulation.GetScalarValue[SimulationWrapper.Simulation.TurbulenceModel.DissipationScalar];

            var data = new float[octree.Voxel.Level.nk + 1][];

            float H = ChannelHeight;
            float Uref = (float)ReferenceSpeed.Value;
            for (int dset = 0; dset < xData.Length; dset++)
            {
                int disp2 = dset * disp;
                // Last throws if no column lies at or below the station.
                var x = xs.IndexOf(xs.Last(_ => _ <= xData[dset] * H));

                // Samples the second row in y.
                int j = 1;

                for (int k = 0; k <= octree.Voxel.Level.nk; k++)
                {
                    if (dset == 0)
                    {
                        data[k] = new float[xData.Length * disp];
                    }
                    CFDNode node;
                    CFDNode node1;

                    if (k < octree.Voxel.Level.nk)
                    {
                        _i = x + j * octree.Voxel.Level.ni + k * octree.Voxel.Level.ninj;
                        node = octree.Voxel.Children[_i].Nodes[0];
                        node1 = octree.Voxel.Children[_i].Nodes[1];
                    }
                    else
                    {
                        // After the last layer, Nodes[4] and Nodes[5] of the last cell layer are
                        // used, so the column yields nk + 1 points.
                        _i = x + j * octree.Voxel.Level.ni + (k - 1) * octree.Voxel.Level.ninj;
                        node = octree.Voxel.Children[_i].Nodes[4];
                        node1 = octree.Voxel.Children[_i].Nodes[5];
                    }
                    // Linear weight between the two nodes of a cell. For example, with node.X =
                    // 99.8, node1.X = 100.3 and a station at 100, f = 0.3/0.5 = 0.6, so node
                    // contributes 60% and node1 40%.
                    float f = ((node1.X - (xData[dset] * H)) / (node1.X - node.X));

                    data[k][disp2 + 0] = ((f * node.Z) + ((1 - f) * node1.Z)) / H;
                    data[k][disp2 + 1] = ((f * node.U.Value) + ((1 - f) * node1.U.Value)) / Uref;
                    if (!SimulationWrapper.Settings.HasReynoldsStressModel())
                    {
                        // Without a Reynolds-stress model, shear comes from the eddy-viscosity
                        // form -mut·(dU/dz + dW/dx), interpolated and scaled by Uref².
                        data[k][disp2 + 2] = -((f * (node.mut * (node.U.dZ + node.W.dX)) + (1 - f) * (node1.mut * (node1.U.dZ + node1.W.dX)))) / Uref.Squared();
                        // Wall-normal stress is -2·mut·dW/dz + (2/3)·k, interpolated the same way.
                        data[k][disp2 + 3] = (f * (-2 * node.mut * node.W.dZ + (2 / 3f) * node.k.Value) + (1 - f) * (-2 * node1.mut * node1.W.dZ + (2 / 3f) * node1.k.Value)) / Uref.Squared();
                    }
                    else
                    {
                        // With a Reynolds-stress model, the wu and ww fields are used directly.
                        data[k][disp2 + 2] = ((f * node.wu.Value) + ((1 - f) * node1.wu.Value)) / Uref.Squared();
                        data[k][disp2 + 3] = ((f * node.ww.Value) + ((1 - f) * node1.ww.Value)) / Uref.Squared();
                    }
                }
            }

            var sb = new StringBuilder();
            for (int j = 0; j < data.Length; j++)
            {
                sb.Append(string.Join(",", data[j])).AppendLine();
            }

            // WPF clipboard calls need the STA UI thread, so the text is set through the
            // application dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Clipboard.SetText(sb.ToString(), System.Windows.TextDataFormat.CommaSeparatedValue);
            }));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler SetupComplete;
    }
}

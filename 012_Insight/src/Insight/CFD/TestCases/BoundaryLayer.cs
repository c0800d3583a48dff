/*
 * Sets up a two-dimensional smooth-wall boundary-layer test case and copies sampled results as CSV
 * text to the clipboard. The constructor uses the log law to derive the friction velocity, wall
 * shear stress and length scales from a reference speed. It sizes the mesh and domain from these
 * values, builds a WindSimulation, registers it with the current CFD project and starts
 * initialization. The rest of the setup runs through the simulation's events. The boundary handler
 * makes walls smooth and gives the inlet a log-law velocity, and the initial-condition handler
 * fills the fields with log-law profiles. When initialization completes, the output handler is
 * also attached to the solver's pause and completion events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows;

using Insight.Maths;
using Insight.Common.Units;
using Insight.Octrees;
using Insight.CFD.FlowProfiles;
using devDept.Geometry;
namespace Insight.CFD.TestCases
{
    class BoundaryLayer : INotifyPropertyChanged
    {
        const float cmu = 0.09f;
        /// <summary>
        /// Equals cmu to the power 0.25 (0.09^0.25 ≈ 0.5477).
        /// </summary>
        const float cmu25 = 0.5477226f;
        const float yvstar = 11.06f;
        /// <summary>
        /// kappa and B are the log-law constants in u+ = ln(y+)/kappa + B, used by the
        /// friction-velocity formula and every LogLawBL profile call below.
        /// </summary>
        const float kappa = 0.41f;
        const float B = 5.2f;

        internal Speed ReferenceSpeed { get; set; }

        /// <summary>
        /// Height of the first cell next to the wall, chosen so that its y+ equals gridYPlus.
        /// </summary>
        internal float Delta1 { get; set; }
        internal Fluid Air { get; set; }
        /// <summary>
        /// mu and rho are set once in the constructor from the fluid named "AIR" and feed every
        /// profile and y+ conversion in the class.
        /// </summary>
        internal float mu { get; set; }
        internal float rho { get; set; }
        internal float utau { get; set; }
        internal float tauw { get; set; }
        /// <summary>
        /// Wall distance at which y+ equals 1000; the domain size and the sampling station are
        /// multiples of it.
        /// </summary>
        internal float zref { get; set; }
        internal float Z0 { get; set; }
        internal WindSimulation SimulationWrapper { get; set; }
        internal BoundaryLayer(float uref = 1f, float gridYPlus = 100f, float z0 = 0f)
        {
            float Yplus = 1000f;
            // Friction velocity found from uref at y+ = 1000. For uref = 1, ln(1000) + 0.41 * 5.2 =
            // 9.040, so utau = 0.41 / 9.040 ≈ 0.0454.
            utau = (float)(kappa * uref / (Math.Log(Yplus) + kappa * B));
            // First throws if the database has no fluid named "AIR".
            Air = FluidDatabase.StandardFluids.Fluids.First(f => f.Name == "AIR");
            mu = Air.MolecularViscosity;
            rho = Air.CalcDensity(Fluid.NormalPressure, (float)Temperature.NTP.Value);
            // Wall shear stress from the friction-velocity definition, tauw = rho·utau².
            tauw = rho * utau * utau;
            // Because zref = 1000·mu/(rho·utau), MakePlus at Z = zref with UStar = utau returns
            // exactly 1000.
            zref = Yplus * mu / (rho * utau);
            // With the default gridYPlus of 100, the first cell is one tenth of zref.
            Delta1 = gridYPlus * mu / (rho * utau);

            ReferenceSpeed = new Speed(uref);

            CFDSettings windSettings = WindSimulation.StandardWindSimulationSettings();
            windSettings.TurbulenceModel = TurbulenceModels.LRRIP;
            // The domain spans 1000 zref in x, 2 zref in y about zero and 25 zref in height.
            // GetSettings reads Delta1, so Delta1 must already be set when this call is made.
            SimulationWrapper = new WindSimulation(
                    ReferenceSpeed,
                    WindDirection.W,
                    Temperature.NTP,
                    new LengthPoint(zref), //ZCoordinate 
                    new LengthPoint(0), //Elevation
                    new Point3D(0, -zref, 0),
                    new Point3D(1000 * zref, zref, 25 * zref),
                    GetSettings(),
                    windSettings,
                    InletProfile.ABL
                );
            // Initial-condition smoothing and mesh adaption are off, the residual target is 1e-9,
            // and momentum, continuity and turbulence are all solved.
            SimulationWrapper.Settings.SmoothInitialConditions = false;
            SimulationWrapper.Settings.ConvergenceResidual = 1e-9f;
            SimulationWrapper.Settings.AdaptionType = AdaptionType.None;

            SimulationWrapper.Settings.SolveMomentum = true;
            SimulationWrapper.Settings.SolveContinuity = true;
            SimulationWrapper.Settings.SolveTurbulence = true;

            if (SimulationWrapper != null)
            {
                SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
                SimulationWrapper.InitialConditionsSet += SimulationWrapper_InitialConditionsSet;
                // Multicast handlers run in subscription order, so OutputData copies the initial
                // fields before the completion handler hooks up later outputs.
                SimulationWrapper.InitializationComplete +=
                    SimulationWrapper_OutputData;
                SimulationWrapper.InitializationComplete +=
                    SimulationWrapper_InitializationComplete;

                // Registers the simulation with the project and raises a change notification for
                // "VentilationSimulations".
                CFDProject.CurrentCFDProject.VentilationSimulations.Add(this.SimulationWrapper);
                NotifyPropertyChanged.Raise(
                    PropertyChanged,
                    InFlux.Project.Current,
                    "VentilationSimulations"
                    );

                // Every handler is attached before initialization starts.
                SimulationWrapper.Initialize(true);
            }

        }

        /// <summary>
        /// The log-law condition types all receive the same array {utau, 0, rho, mu}, which matches
        /// the arguments passed to the LogLawBL profiles elsewhere in the class.
        /// </summary>
        private void SimulationWrapper_InitialConditionsSet(object sender, EventArgs e)
        {
            var simulation = SimulationWrapper.Simulation;
            simulation.InitialConditions[Scalar.U] = new InitialCondition(simulation, InitialConditionType.LogLawBLU,
                new[] { utau, 0, rho, mu });
            simulation.InitialConditions[Scalar.V] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                0);
            simulation.InitialConditions[Scalar.W] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                0);
            simulation.InitialConditions[Scalar.P] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                0);

            // Only a Reynolds-stress model gets log-law stress fields. Other models take their
            // standard conditions at the reference speed, which overwrite any matching entries.
            if (simulation.Settings.HasReynoldsStressModel())
            {
                simulation.InitialConditions[Scalar.k] = new InitialCondition(simulation, InitialConditionType.LogLawBLTKE,
                    new[] { utau, 0, rho, mu });
                simulation.InitialConditions[Scalar.uu] = new InitialCondition(simulation, InitialConditionType.LogLawBLUU,
                    new[] { utau, 0, rho, mu });
                simulation.InitialConditions[Scalar.vv] = new InitialCondition(simulation, InitialConditionType.LogLawBLVV,
                    new[] { utau, 0, rho, mu });
                simulation.InitialConditions[Scalar.ww] = new InitialCondition(simulation, InitialConditionType.LogLawBLWW,
                    new[] { utau, 0, rho, mu });
                simulation.InitialConditions[Scalar.uv] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                    0);
                simulation.InitialConditions[Scalar.vw] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                    0);
                // Uniform -tauw/rho = -utau², about -0.00206 for utau ≈ 0.0454. kzd returns the
                // same value.
                simulation.InitialConditions[Scalar.wu] = new InitialCondition(simulation, InitialConditionType.ConstantValue,
                    -tauw/rho);
                simulation.InitialConditions[Scalar.epsilon] = new InitialCondition(simulation, InitialConditionType.LogLawBLTED,
                    new[] { utau, 0, rho, mu });
                simulation.InitialConditions[Scalar.omega] = new InitialCondition(simulation, InitialConditionType.LogLawBLTWD,
                    new[] { utau, 0, rho, mu });

            }
            else
            {
                var initialConditions = simulation.TurbulenceModel.StandardInitialConditions((float)ReferenceSpeed.Value);
                foreach (var kvp in initialConditions)
                {
                    simulation.InitialConditions[kvp.Key] = kvp.Value;
                }
            }

        }

        /// <summary>
        /// Runs once because it unsubscribes itself, so a later initialization does not attach the
        /// output handler twice. It also sets the iteration limit to 1000 and raises SetupComplete
        /// with null args.
        /// </summary>
        private void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
        {
            SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
            SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
            SimulationWrapper.InitializationComplete -= SimulationWrapper_InitializationComplete;

            SimulationWrapper.Settings.MaxOuterIterations = 1000;
            SetupComplete?.Invoke(this, null);

        }

        /// <summary>
        /// First throws if the simulation has no inlet.
        /// </summary>
        private void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
        {
            SimulationWrapper.Simulation.BoundaryConditions.Where(bc => bc is Wall).ToList().ForEach(bc =>
            {
                (bc as Wall).RoughnessLength = 0f;
            });

            var inlet = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc is Inlet);
            // The profile is rebuilt each time the function is evaluated for a boundary node.
            inlet.BoundaryValueFunctions[Scalar.U] = bn =>
            {
                return LogLawBL.UProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
            };

            // Only scalars the inlet already has functions for are replaced by the model's
            // standard inlet functions. The inlet U set above is kept unless the model supplies
            // one.
            var inletFunctions = SimulationWrapper.Simulation.TurbulenceModel.StandardInletFunctions();
            foreach (var kvp in inletFunctions)
            {
                if (inlet.BoundaryValueFunctions.ContainsKey(kvp.Key))
                {
                    inlet.BoundaryValueFunctions[kvp.Key] = kvp.Value;
                }
            }
        }
        /// <summary>
        /// Removes the first pressure condition whose first boundary-node reference is PlusK, if
        /// there is one, and then adds a symmetry plane on PlusK in either case.
        /// </summary>
        private void ReplaceTopWithSymmetry()
        {
            var topPressure = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc =>
                                        bc is Pressure && (OctreeBoundary)bc.BoundaryNodeReference.Values[0] == OctreeBoundary.PlusK);
            if (topPressure != null)
                SimulationWrapper.Simulation.BoundaryConditions.Remove(topPressure);
            var topSym = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Symmetry");
            SimulationWrapper.Simulation.BoundaryConditions.Add(topSym);
        }


        /// <summary>
        /// Cells grow from Delta1 by a ratio of 1.1 up to 25·Delta1, which takes about 34 layers
        /// (1.1^34 ≈ 25.5). Automatic voxel sizing is switched off so these sizes hold, and the
        /// mesh is 2D in the XZ plane.
        /// </summary>
        private CFDOctreeSettings GetSettings()
        {
            CFDOctreeSettings octreeSettings = WindSimulation.StandardWindSimulationOctreeSettings();
            octreeSettings.AutoAdjustVoxelMaxSize = false;
            octreeSettings.AutoAdjustVoxelMinSize = false;
            octreeSettings.BoundaryLayerInitialSize = Delta1;
            octreeSettings.BoundaryLayerExpansionRatio = 1.1;
            octreeSettings.VoxelMaxSize = Delta1 * 25;
            octreeSettings.TwoDimType = TwoDimensionalType.XZ;
            octreeSettings.Is2D = true;
            return octreeSettings;
        }

        /// <summary>
        /// Builds one CSV row per node layer, nk + 1 rows in all, with a block of columns for each
        /// station in xData.
        /// </summary>
        private void SimulationWrapper_OutputData(object sender, EventArgs e)
        {
            var octree = SimulationWrapper.Simulation.Octree;
            // X of each voxel in the first row (N below ni), in child order; an index into this
            // list is used as the i index of a column.
            var xs = octree.Voxel.Children.Where(v => v.N < octree.Voxel.Level.ni).Select(v => v.Nodes[0].X).ToList();
            bool is2d = true;
            float[] xData = new[] { 900 * zref };

            // Columns per station are 10 for 2D, 5 for 3D and 13 with a Reynolds-stress model. In
            // the 2D layouts column 4 is never written and stays 0.
            int disp = (is2d) ? 10 : 5;
            int _i = 0;

            var de = CFDSimulation.GetScalarValue[SimulationWrapper.Simulation.TurbulenceModel.DissipationScalar];

            var data = new float[octree.Voxel.Level.nk + 1][];
            // The first condition facing MinusK supplies the wall node used for the z+ and u+
            // columns.
            var topBoundary = SimulationWrapper.Simulation.BoundaryConditions.First(bc => (bc.NormalDirection == BoundaryNormalDirection.MinusK));
            bool isrsm = SimulationWrapper.Simulation.TurbulenceModel is ReynoldsStressModel;
            if (isrsm)
            {
                disp = 13;
            }
            for (int dset = 0; dset < xData.Length; dset++)
            {
                int disp2 = dset * disp;
                // Index of the last column whose X is at or below the station. Last throws if
                // every X lies beyond the station.
                var x = xs.IndexOf(xs.Last(_ => _ <= xData[dset]));
                int j = 1;
                BoundaryNode inboundaryNode = null;
                for (int k = 0; k <= octree.Voxel.Level.nk; k++)
                {
                    if (dset == 0)
                    {
                        data[k] = new float[xData.Length * disp];
                    }

                    CFDNode node;

                    if (k < octree.Voxel.Level.nk)
                    {
                        // Children are addressed as i + j·ni + k·ninj; for example k = 2 gives x +
                        // ni + 2·ninj.
                        _i = x + j * octree.Voxel.Level.ni + k * octree.Voxel.Level.ninj;
                        node = octree.Voxel.Children[_i].Nodes[0];
                    }
                    else
                    {
                        // After the last layer, Nodes[4] of the last cell layer is used, so the
                        // column yields nk + 1 points.
                        _i = x + j * octree.Voxel.Level.ni + (k - 1) * octree.Voxel.Level.ninj;
                        node = octree.Voxel.Children[_i].Nodes[4];
                    }

                    if (k == 0)
                    {
                        // Looked up only at the first node. If that node matches no boundary node,
                        // the z+ and u+ columns are 0 for the whole column.
                        inboundaryNode = topBoundary.BoundaryNodes.FirstOrDefault(bn => bn.Node == node);
                    }


                    if (is2d)
                    {
                        if (isrsm)
                        {
                            data[k][disp2 + 0] = node.Z;
                            data[k][disp2 + 1] = node.U.Value;
                            data[k][disp2 + 2] = node.W.Value;
                            data[k][disp2 + 3] = node.k.Value;
                            // The model's dissipation scalar multiplied by rho.
                            data[k][disp2 + 5] = de(node) * rho;
                            data[k][disp2 + 6] = node.U.dZ;
                            data[k][disp2 + 7] = node.uu.Value;
                            data[k][disp2 + 8] = node.vv.Value;
                            data[k][disp2 + 9] = node.ww.Value;
                            data[k][disp2 + 10] = node.wu.Value;
                            data[k][disp2 + 11] = (inboundaryNode != null) ? MakePlus(inboundaryNode, node.Z) : 0.0f;
                            data[k][disp2 + 12] = (inboundaryNode != null) ? node.U.Value / inboundaryNode.UStar : 0.0f;
                        }
                        else
                        {
                            data[k][disp2 + 0] = node.Z;
                            data[k][disp2 + 1] = node.U.Value;
                            data[k][disp2 + 2] = node.W.Value;
                            data[k][disp2 + 3] = node.k.Value;
                            data[k][disp2 + 5] = de(node) * rho;
                            data[k][disp2 + 6] = node.U.dZ;
                            data[k][disp2 + 7] = node.W.dZ;
                            data[k][disp2 + 8] = (inboundaryNode != null) ? MakePlus(inboundaryNode, node.Z) : 0.0f;
                            data[k][disp2 + 9] = (inboundaryNode != null) ? node.U.Value / inboundaryNode.UStar : 0.0f;
                        }
                    }
                    else
                    {
                        data[k][disp2 + 0] = node.Z;
                        data[k][disp2 + 1] = node.U.Value;
                        data[k][disp2 + 2] = node.k.Value;
                        data[k][disp2 + 3] = de(node);
                        data[k][disp2 + 4] = node.U.dZ;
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
                Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
            }));
        }

        /// <summary>
        /// Converts a wall distance to wall units, rho·UStar·value/mu.
        /// </summary>
        private float MakePlus(BoundaryNode bn, float value)
        {
            return rho * bn.UStar / mu * value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler SetupComplete;

        /// <summary>
        /// kyz, kza, kzb, kzc, kze and kzf evaluate the log-law k, uu, vv, ww, epsilon and omega
        /// profiles at a boundary node by rebuilding the profile on each call.
        /// </summary>
        private float kyz(BoundaryNode bn)
        {
            return LogLawBL.TKEProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }

        private float kza(BoundaryNode bn)
        {
            return LogLawBL.UUProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }
        private float kzb(BoundaryNode bn)
        {
            return LogLawBL.VVProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }
        private float kzc(BoundaryNode bn)
        {
            return LogLawBL.WWProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }
        private float kzd(BoundaryNode bn)
        {
            return -tauw / rho;
        }
        private float kze(BoundaryNode bn)
        {
            return LogLawBL.TEDProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }
        private float kzf(BoundaryNode bn)
        {
            return LogLawBL.TWDProfile(SimulationWrapper.Simulation, utau, 0f, rho, mu, B)(bn.Node);
        }
    }
}

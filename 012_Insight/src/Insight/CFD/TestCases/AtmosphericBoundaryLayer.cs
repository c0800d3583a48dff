/*
 * Sets up a two-dimensional XZ wind simulation as a test case in one of two configurations: a
 * low-speed laminar run, or a 10 m/s SST run over a 5000 by 500 domain. The case is added to the
 * current project's ventilation simulations. The constructor picks speed, domain and mesh settings
 * from Setup, then subscribes to the wrapper's events. When boundary conditions are set, the
 * laminar case swaps its top pressure boundary for symmetry; once initialization completes,
 * results are copied to the clipboard as CSV and the same export is attached to the simulation's
 * pause and completion events. The laminar export lists wall shear stress along the wall, and the
 * turbulent export lists vertical profiles of flow and turbulence values at fixed X stations.
 */
using devDept.Geometry;
using Insight.CFD.FlowProfiles;
using Insight.Common.Units;
using Insight.Maths;
using Insight.Octrees;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace Insight.CFD.TestCases
{
    /// <summary>
    /// The PropertyChanged event is raised from the constructor, with the current project as
    /// sender, once the case has joined the project.
    /// </summary>
    internal class AtmosphericBoundaryLayer : INotifyPropertyChanged
    {
        internal Speed ReferenceSpeed { get; set; }
        internal WindSimulation SimulationWrapper { get; set; }
        bool reverse = false;
        internal ABLTestSetup Setup { get; set; }

        internal AtmosphericBoundaryLayer(ABLTestSetup setup)
        {
            // Setup must be assigned before either branch runs, because GetSettings reads it to
            // choose the mesh sizes.
            Setup = setup;
            if (Setup == ABLTestSetup.Laminar)
            {
                ReferenceSpeed = new Speed(0.1);
                CFDSettings flowSettings = WindSimulation.StandardWindSimulationSettings();
                flowSettings.TurbulenceModel = TurbulenceModels.Laminar;
                // Laminar case: 0.1 m/s over a 50 by 5 domain that is only 0.2 deep in Y, with the
                // turbulence model forced to laminar.
                SimulationWrapper = new WindSimulation(ReferenceSpeed, WindDirection.W, Temperature.NTP, new LengthPoint(1), new LengthPoint(0.01), new Point3D(0, -0.1, 0), new Point3D(50, 0.1, 5), GetSettings(), flowSettings);
            }
            if (Setup == ABLTestSetup.HargreavesWright2006)
            {
                ReferenceSpeed = new Speed(10);
                CFDSettings flowSettings = WindSimulation.StandardWindSimulationSettings();
                flowSettings.TurbulenceModel = TurbulenceModels.SST;
                // Turbulent case: 10 m/s over a 5000 by 500 domain with the SST model and the ABL
                // inlet profile.
                SimulationWrapper = new WindSimulation(ReferenceSpeed, WindDirection.W, Temperature.NTP, new LengthPoint(6), new LengthPoint(0.01), new Point3D(0, -5, 0), new Point3D(5000, 5, 500), GetSettings(), flowSettings, InletProfile.ABL);
            }
            // Setup must be Laminar or HargreavesWright2006. Any other value leaves
            // SimulationWrapper null at this point.
            SimulationWrapper.Settings.SmoothInitialConditions = false;
            // The residual target is very small and adaption is off, so the mesh stays as built by
            // GetSettings.
            SimulationWrapper.Settings.ConvergenceResidual = 0.000000001f;
            SimulationWrapper.Settings.AdaptionType = AdaptionType.None;
            SimulationWrapper.Settings.SolveMomentum = true;
            SimulationWrapper.Settings.SolveContinuity = true;
            SimulationWrapper.Settings.SolveTurbulence = true;
            

            if (SimulationWrapper != null)
            {
                // OutputData is subscribed to InitializationComplete before the
                // InitializationComplete handler, so the first export happens at initialization
                // and that handler then attaches the later exports.
                SimulationWrapper.BoundaryConditionsSet += SimulationWrapper_BoundaryConditionsSet;
                SimulationWrapper.InitialConditionsSet += SimulationWrapper_InitialConditionsSet;
                SimulationWrapper.InitializationComplete += SimulationWrapper_OutputData;
                SimulationWrapper.InitializationComplete += SimulationWrapper_InitializationComplete;
                // Adding the case to the project list and raising the change lets views bound to
                // VentilationSimulations pick it up.
                CFDProject.CurrentCFDProject.VentilationSimulations.Add(SimulationWrapper);

                NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "VentilationSimulations");
            }
        }

        /// <summary>
        /// Acts only when reverse is true. It replaces the U initial condition, and the wu one if
        /// the simulation has it, with profiles built from the negated speed, the domain floor, the
        /// reference height and the roughness.
        /// </summary>
        private void SimulationWrapper_InitialConditionsSet(object sender, EventArgs e)
        {
            if (reverse)
            {
                float speed = (float)SimulationWrapper.WindSpeed.Value;
                float minz = (float)SimulationWrapper.Simulation.Domain.MinPoint.Z;
                float refZ = (float)SimulationWrapper.ReferenceHeight.Value;
                float z0 = (float)SimulationWrapper.SurfaceRoughness.Value;
                SimulationWrapper.Simulation.initialConditions[Scalar.U] = new InitialCondition(SimulationWrapper.Simulation, InitialConditionType.RichardsHoxeyU, new float[] { -speed, minz, refZ, z0 });
                if (SimulationWrapper.Simulation.InitialConditions.ContainsKey(Scalar.wu))
                {
                    SimulationWrapper.Simulation.initialConditions[Scalar.wu] = new InitialCondition(SimulationWrapper.Simulation, InitialConditionType.RichardsHoxeyWU, new float[] { -speed, minz, refZ, z0 });
                }
            }
        }

        /// <summary>
        /// Runs once: it unsubscribes itself, so a later initialization does not attach the export
        /// handlers a second time.
        /// </summary>
        void SimulationWrapper_InitializationComplete(object sender, EventArgs e)
        {
            SimulationWrapper.Simulation.SimulationPaused += SimulationWrapper_OutputData;
            SimulationWrapper.Simulation.SimulationComplete += SimulationWrapper_OutputData;
            SimulationWrapper.InitializationComplete -= SimulationWrapper_InitializationComplete;
        }

        /// <summary>
        /// Runs after the wrapper has set its boundary conditions, so the changes made here replace
        /// its defaults.
        /// </summary>
        void SimulationWrapper_BoundaryConditionsSet(object sender, EventArgs e)
        {
            if (Setup == ABLTestSetup.Laminar)
            {
                ReplaceTopWithSymmetry();
            }
            if (reverse)
            {
                // First throws when no boundary has the requested normal direction.
                Inlet inlet = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc.NormalDirection == BoundaryNormalDirection.PlusI) as Inlet;
                BoundaryCondition outlet = SimulationWrapper.Simulation.BoundaryConditions.First(bc => bc.NormalDirection == BoundaryNormalDirection.MinusI);
                SimulationWrapper.Simulation.BoundaryConditions.Remove(inlet);
                SimulationWrapper.Simulation.BoundaryConditions.Remove(outlet);
                SimulationWrapper.Simulation.BoundaryConditions.Add(new Inlet(SimulationWrapper.Simulation, OctreeBoundary.PlusI, "Inlet", new Vector3F(-1 * inlet.Velocity.X, 0, 0), profile: InletProfile.ABL, profileData: inlet.ProfileData));
                SimulationWrapper.Simulation.BoundaryConditions.Add(new Pressure(SimulationWrapper.Simulation, OctreeBoundary.MinusI, "Outlet"));
            }
        }

        void ReplaceTopWithSymmetry()
        {
            // Finds the pressure boundary on the +K face by reading the first value of its
            // BoundaryNodeReference. The symmetry boundary is added whether or not one was found.
            BoundaryCondition oldBC = SimulationWrapper.Simulation.BoundaryConditions.FirstOrDefault(bc => bc is Pressure && (OctreeBoundary)bc.BoundaryNodeReference.Values[0] == OctreeBoundary.PlusK);
            if (oldBC != null)
            {
                SimulationWrapper.Simulation.BoundaryConditions.Remove(oldBC);
            }
            var topSym = new Symmetry(SimulationWrapper.Simulation, OctreeBoundary.PlusK, "Top Symmetry");
            SimulationWrapper.Simulation.BoundaryConditions.Add(topSym);
        }

        /// <summary>
        /// Reads Setup, so it can only give case-specific sizes after Setup is assigned. Automatic
        /// voxel sizing is turned off so the fixed sizes below hold.
        /// </summary>
        CFDOctreeSettings GetSettings()
        {
            CFDOctreeSettings octreeSettings = WindSimulation.StandardWindSimulationOctreeSettings();
            octreeSettings.AutoAdjustVoxelMaxSize = false;
            octreeSettings.AutoAdjustVoxelMinSize = false;
            if (Setup == ABLTestSetup.Laminar)
            {
                // Laminar mesh: maximum voxel 0.5, with a first boundary-layer cell of 0.01
                // growing by 10% per layer.
                octreeSettings.VoxelMaxSize = 0.5f;
                octreeSettings.BoundaryLayerInitialSize = 0.01;
                octreeSettings.BoundaryLayerExpansionRatio = 1.1;
            }
            if (Setup == ABLTestSetup.HargreavesWright2006)
            {
                // Turbulent mesh: maximum voxel 10, with a first boundary-layer cell of 0.5
                // growing by 7.6% per layer.
                octreeSettings.VoxelMaxSize = 10;
                octreeSettings.BoundaryLayerInitialSize = 0.5;
                octreeSettings.BoundaryLayerExpansionRatio = 1.076;
            }
            // Both cases are meshed as 2D in the XZ plane.
            octreeSettings.TwoDimType = TwoDimensionalType.XZ;
            octreeSettings.Is2D = true;
            return octreeSettings;
        }

        /// <summary>
        /// Handles initialization, pause and completion alike, and each call rebuilds the whole CSV
        /// and overwrites the clipboard.
        /// </summary>
        void SimulationWrapper_OutputData(object sender, EventArgs e)
        {
            if (Setup == ABLTestSetup.HargreavesWright2006)
            {
                CFDOctree octree = SimulationWrapper.Simulation.Octree;

                //Output each profile as a row in CSV format
                //Columns are z,U,w,k,turbScal,dU/dz,dw/dz,uu,vv,ww,uv,vw,uw,A[-1],A[1],B[-1],B[1]
                List<float> xLevs = octree.Voxel.Children.Where(v => v.N < octree.Voxel.Level.ni).Select(v => v.Nodes[0].X).ToList();

                // With all set to true, each station writes 17 columns matching the header above,
                // at X 0 and 4000. The other path would write 5 columns at three stations.
                bool all = true;
                float[] xData = all ? new float[] { 0, 4000 } : new float[] { 0, 2500, 4000 };
                int increment = all ? 17 : 5;
                if (reverse)
                {
                    for (int i = 0; i < xData.Length; i++)
                    {
                        // Mirrors each station about the domain's maximum X, so with reverse the
                        // same distances from the inlet are sampled.
                        xData[i] = (float)SimulationWrapper.Domain.MaxPoint.X - xData[i];
                    }
                }

                int vInd;
                // Despite its name, turbKE reads the turbulence model's dissipation scalar, which
                // fills the turbScal column.
                Func<CFDNode, float> turbKE = CFDSimulation.GetScalarValue[SimulationWrapper.Simulation.TurbulenceModel.DissipationScalar];
                // One row per voxel layer plus one extra final row. Every station is written side
                // by side within a row, so two stations of 17 columns give 34 values per row.
                float[][] allX = new float[octree.Voxel.Level.nk + 1][];
                for (int i = 0; i < xData.Length; i++)
                {
                    int start = i * increment;
                    // Picks the last X level at or before the station. Last throws if no level is
                    // that small.
                    int xlInd = xLevs.IndexOf(xLevs.Last(x => x <= xData[i]));
                    int globalCount = 1;
                    for (int j = 0; j <= octree.Voxel.Level.nk; j++)
                    {
                        if (i == 0)
                        {
                            // Rows are allocated only while filling the first station; later
                            // stations write into them at their own offset.
                            allX[j] = new float[xData.Length * increment];
                        }
                        if (j < octree.Voxel.Level.nk)
                        {
                            // Flattened child index: xlInd along I, row globalCount (1) along J,
                            // and layer j along K through ninj. For example, xlInd 3, ni 500, ninj
                            // 1000 and j 2 give 3+500+2000 = 2503.
                            vInd = xlInd + globalCount * octree.Voxel.Level.ni + j * octree.Voxel.Level.ninj;
                            CFDNode n = octree.Voxel.Children[vInd].Nodes[0];

                            if (all)
                            {
                                allX[j][start] = n.Z;
                                allX[j][start + 1] = n.U.Value;
                                allX[j][start + 2] = n.W.Value;
                                allX[j][start + 3] = n.k.Value;
                                allX[j][start + 4] = turbKE(n);
                                allX[j][start + 5] = n.U.dZ;
                                allX[j][start + 6] = n.W.dZ;
                                allX[j][start + 7] = n.uu.Value;
                                allX[j][start + 8] = n.vv.Value;
                                allX[j][start + 9] = n.ww.Value;
                                allX[j][start + 10] = n.uv.Value;
                                allX[j][start + 11] = n.vw.Value;
                                allX[j][start + 12] = n.wu.Value;
                                // Stencil coefficients are read only for solver nodes; other nodes
                                // write zero.
                                allX[j][start + 13] = n.isSolverNode ? n.Stencil.a0.Z : 0;
                                allX[j][start + 14] = n.isSolverNode ? n.Stencil.a1.Z : 0;
                                allX[j][start + 15] = n.isSolverNode ? n.Stencil.b0.Z : 0;
                                allX[j][start + 16] = n.isSolverNode ? n.Stencil.b1.Z : 0;
                            }
                            else
                            {
                                allX[j][start] = n.Z;
                                allX[j][start + 1] = n.U.Value;
                                allX[j][start + 2] = n.k.Value;
                                allX[j][start + 3] = turbKE(n);
                                allX[j][start + 4] = n.U.dZ;
                            }
                        }
                        else
                        {
                            // The final row has no layer of its own, so it reuses the cell in
                            // layer nk-1 and reads that cell's Nodes[4] instead of Nodes[0].
                            vInd = xlInd + globalCount * octree.Voxel.Level.ni + (j - 1) * octree.Voxel.Level.ninj;
                            CFDNode n = octree.Voxel.Children[vInd].Nodes[4];
                            if (all)
                            {
                                allX[j][start] = n.Z;
                                allX[j][start + 1] = n.U.Value;
                                allX[j][start + 2] = n.W.Value;
                                allX[j][start + 3] = n.k.Value;
                                allX[j][start + 4] = turbKE(n);
                                allX[j][start + 5] = n.U.dZ;
                                allX[j][start + 6] = n.W.dZ;
                                allX[j][start + 7] = n.uu.Value;
                                allX[j][start + 8] = n.vv.Value;
                                allX[j][start + 9] = n.ww.Value;
                                allX[j][start + 10] = n.uv.Value;
                                allX[j][start + 11] = n.vw.Value;
                                allX[j][start + 12] = n.wu.Value;
                                allX[j][start + 13] = n.isSolverNode ? n.Stencil.a0.Z : 0;
                                allX[j][start + 14] = n.isSolverNode ? n.Stencil.a1.Z : 0;
                                allX[j][start + 15] = n.isSolverNode ? n.Stencil.b0.Z : 0;
                                allX[j][start + 16] = n.isSolverNode ? n.Stencil.b1.Z : 0;
                            }
                            else
                            {
                                allX[j][start] = n.Z;
                                allX[j][start + 1] = n.U.Value;
                                allX[j][start + 2] = n.k.Value;
                                allX[j][start + 3] = turbKE(n);
                                allX[j][start + 4] = n.U.dZ;
                            }
                        }
                    }
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < allX.Length; i++)
                {
                    sb.Append(string.Join(",", allX[i])).AppendLine();
                }
                // The clipboard is set through the WPF dispatcher because this handler may run off
                // the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
                });
            }
            else if (Setup == ABLTestSetup.Laminar)
            {
                //Output as CSV
                BoundaryCondition bc = SimulationWrapper.Simulation.BoundaryConditions.First(b => b is Wall);
                // Nodes of the first wall boundary whose Y lies within 0.001 of zero. Count and
                // Where use the same test, so the array is filled exactly.
                float[][] resultsRow = new float[bc.BoundaryNodes.Count(bn => Math.Abs(bn.Node.Y) < 0.001f)][];
                int j = 0;
                foreach (var bn in bc.BoundaryNodes.Where(bn => Math.Abs(bn.Node.Y) < 0.001f))
                {
                    // Each row holds the node's X and its wall shear stress.
                    resultsRow[j] = new float[2] { bn.Node.X, bn.WallShearStress };
                    ++j;
                }
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < resultsRow.Length; i++)
                {
                    sb.Append(string.Join(",", resultsRow[i])).AppendLine();
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

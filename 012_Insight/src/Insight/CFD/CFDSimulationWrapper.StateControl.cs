using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.Properties;
using Insight.Risk;
using Ionic.Zip;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD
{
    /// <summary>
    /// Base class for a CFD simulation model, used by wrappers for each type of physics simulation.
    /// </summary>
    public abstract partial class CFDSimulationWrapper : IAnalysisObject, IUpToDate, ISerializable
    {
        /// <summary>
        /// Gets areas of each voxel face that a triangle intersects.
        /// Areas are normalized to 1.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void GetAreaDistribution(CFDOctree octree, out double[] iArea, out double[] jArea, out double[] kArea)
        {
            double sin = Math.Sin(Utilities.deg2rad(DomainAngleFromX));
            double cos = Math.Cos(Utilities.deg2rad(DomainAngleFromX));

            var voxels = octree.Levels[1].Voxels;
            int voxelCount = voxels.Count;
            double[,] voxelAreaNorm = new double[voxelCount, 3];
            List<InsightTriangle> triangles;
            double x, y, z;
            double xn, yn, zn;
            double nSumX, nSumY, nSumZ;
            int di = 0;
            (double xmax, double ymax, double zmax) = voxels[0].GetFullSize();
            double xsum = 0, ysum = 0, zsum = 0;
            foreach (var voxel in voxels)
            {
                triangles = voxel.ContainedObjects;
                nSumX = 0; nSumY = 0; nSumZ = 0;
                foreach (InsightTriangle t in triangles)
                {
                    if (!t.Flag)
                    {
                        (xn, yn, zn) = t.GetNormalT();
                        xn *= 0.5;
                        yn *= 0.5;
                        zn *= 0.5;
                        x = xn * cos + yn * sin;
                        y = -xn * sin + yn * cos;
                        z = zn;
                        if (x < 0) x = -x;
                        if (y < 0) y = -y;
                        if (z < 0) z = -z;
                        if (x > xmax) x = xmax;
                        if (y > ymax) y = ymax;
                        if (z > zmax) z = zmax;
                        nSumX += x;
                        nSumY += y;
                        nSumZ += z;
                        t.Flag = true;
                    }
                }
                triangles.ForEach(t => t.Flag = false);
                voxelAreaNorm[di, 0] = nSumX;
                voxelAreaNorm[di, 1] = nSumY;
                voxelAreaNorm[di, 2] = nSumZ;
                xsum += nSumX; ysum += nSumY; zsum += nSumZ;
                di++;
            }
            di = 0;
            for (; di < voxelCount; di++)
            {
                voxelAreaNorm[di, 0] /= xsum;
                voxelAreaNorm[di, 1] /= ysum;
                voxelAreaNorm[di, 2] /= zsum;
            }
            int ni = octree.Levels[0].ni;
            int nj = octree.Levels[0].nj;
            int nk = octree.Levels[0].nk;
            iArea = new double[ni];
            jArea = new double[nj];
            kArea = new double[nk];
            di = 0;
            for (; di < ni; di++)
            {
                for (int j = 0; j < nj; j++)
                {
                    for (int k = 0; k < nk; k++)
                    {
                        int voxIndex = di + j * ni + k * ni * nj;
                        iArea[di] += voxelAreaNorm[voxIndex, 0];
                        jArea[j] += voxelAreaNorm[voxIndex, 1];
                        kArea[k] += voxelAreaNorm[voxIndex, 2];
                    }
                }
            }
        }

        /// <summary>
        /// Get bounding box containing a certain percentage of the total surface area.
        /// </summary>
        /// <param name="criteria">The value of this percent of the surface area.</param>
        [ExcludeFromCodeCoverage]
        private BoundingBox GetBoundingBoxFromAreaCoverage(CFDOctree octree, double criteria)
        {
            GetAreaDistribution(octree, out double[] xdir, out double[] ydir, out double[] zdir);
            var voxels = octree.Levels[1].Voxels;
            bool minX, minY, minZ, maxX, maxY, maxZ;
            minX = minY = minZ = maxX = maxY = maxZ = false;
            int ni = xdir.Length;
            int nj = ydir.Length;
            int nk = zdir.Length;
            int index; // Corresponding voxel index
            BoundingBox ret = new BoundingBox();
            double total=0;
            // Bound x
            for (int i = 0; i < ni; i++)
            {
                total += xdir[i];
                index = i;
                if (!minX && total > criteria)
                {
                    ret.MinPoint.X = voxels[index].MinPoint.X;
                    minX = true;
                }
                if (!maxX && total > 1 - criteria)
                {
                    ret.MaxPoint.X = voxels[index].MaxPoint.X;
                    maxX = true;
                }
                if (maxX) break;
            }

            total = 0;
            minX = false;
            maxX = false;
            // Bound y
            for (int j = 0; j < nj; j++)
            {
                total += ydir[j];
                index = j * ni;
                if (!minY && total > criteria)
                {
                    ret.MinPoint.Y = voxels[index].MinPoint.Y;
                    minY = true;
                }
                if (!maxY && total > 1 - criteria)
                {
                    ret.MaxPoint.Y = voxels[index].MaxPoint.Y;
                    maxY = true;
                }
                if (maxY) break;
            }

            total = 0;
            minY = false;
            maxY = false;
            // Bound z
            for (int k = 0; k < nk; k++)
            {
                total += zdir[k];
                index = k * ni * nj;
                
                if (!minZ && total > criteria)
                {
                    ret.MinPoint.Z = voxels[index].MinPoint.Z;
                    minZ = true;
                }
                if (minZ)
                {
                    ret.MaxPoint.Z = octree.Settings.MaxPoint.Z;
                    maxZ = true;
                }
                if (maxZ) break;
            }
            ret.CalcSize();
            return ret;
        }

        /// <summary>
        /// Gets the bounding box (with respect to the chosen domain angle from X) containing a certain percentage of the objects.
        /// </summary>
        /// <param name="outerBox">The box to shrink.</param>
        /// <param name="criteria">The fraction of rays that may pass before a side is bounded.</param>
        /// <param name="numRays">The number of rays cast for each side.</param>
        [ExcludeFromCodeCoverage]
        private BoundingBox GetBoundingBoxFromRayCasting(BoundingBox outerBox, double criteria, int numRays)
        {
            Vector3D shrinkNodes = new Vector3D();
            Vector3D expandNodes = new Vector3D();
            Point3D[] points = outerBox.GetNodes();
            shrinkNodes.X = GetBoundingBoxFromRayCasting(points[0], Vector3D.Subtract(points[2], points[0]), Vector3D.Subtract(points[4], points[0]), 0.5 * outerBox.Size.X, criteria, numRays);
            shrinkNodes.Y = GetBoundingBoxFromRayCasting(points[4], Vector3D.Subtract(points[5], points[4]), Vector3D.Subtract(points[0], points[4]), 0.5 * outerBox.Size.Y, criteria, numRays);
            expandNodes.X = GetBoundingBoxFromRayCasting(points[3], Vector3D.Subtract(points[1], points[3]), Vector3D.Subtract(points[7], points[3]), 0.5 * outerBox.Size.X, criteria, numRays);
            expandNodes.Y = GetBoundingBoxFromRayCasting(points[2], Vector3D.Subtract(points[3], points[2]), Vector3D.Subtract(points[6], points[2]), 0.5 * outerBox.Size.Y, criteria, numRays);
            expandNodes.Z = GetBoundingBoxFromRayCasting(points[6], Vector3D.Subtract(points[7], points[6]), Vector3D.Subtract(points[4], points[6]), 0.5 * outerBox.Size.Z, criteria, numRays);
            return new BoundingBox() { MinPoint = outerBox.MinPoint + shrinkNodes, MaxPoint = outerBox.MaxPoint - expandNodes };
        }

        /// <summary>
        /// Gets the distance to the criteria for one side of the bounding box.
        /// </summary>
        private double GetBoundingBoxFromRayCasting(Point3D basePoint, Vector3D edge1, Vector3D edge2, double length, double criteria, int numRays)
        {
            // Get rays
            double sin = Math.Sin(Utilities.deg2rad(-DomainAngleFromX));
            double cos = Math.Cos(Utilities.deg2rad(-DomainAngleFromX));

            Vector3D dir = Vector3D.Cross(edge1, edge2);
            dir.Normalize();
            dir *= length;
            Vector3D raysDirection = new Vector3D(dir.X * cos + dir.Y * sin, -dir.X * sin + dir.Y * cos, dir.Z);
            Vector3D zoom = edge1 + edge2;
            zoom.Normalize();
            zoom *= 0.000001;
            Point3D raysStart = basePoint + zoom;

            Vector3D end1 = edge1 * 0.99898;
            Vector3D end2 = edge2 * 0.99797;

            Point3D raysbase = new Point3D(raysStart.X * cos + raysStart.Y * sin, -raysStart.X * sin + raysStart.Y * cos, raysStart.Z);
            double dl = Math.Sqrt((1 + end1.Length * end2.Length + end1.Length + end2.Length) / numRays);
            int ni = (int)Math.Round(end1.Length / dl) + 1;
            int nj = (int)Math.Round(end2.Length / dl) + 1;

            Point3D rayStart = new Point3D();
            Vector3D division1 = end1 / (ni - 1);
            Vector3D division2 = end2 / (nj - 1);
            Vector3D division1T = new Vector3D(division1.X * cos + division1.Y * sin, -division1.X * sin + division1.Y * cos, division1.Z);
            Vector3D division2T = new Vector3D(division2.X * cos + division2.Y * sin, -division2.X * sin + division2.Y * cos, division2.Z);
            double[] shrinkDistances = new double[ni * nj];
            int iterator;

            for (int i = 0; i < ni; i++)
            {
                for (int j = 0; j < nj; j++)
                {
                    rayStart = raysbase + division1T * i + division2T * j;
                    iterator = i + j * ni;
                    shrinkDistances[iterator] = Insight.Geometry.Geometry.RayIntersection(rayStart, raysDirection, true);
                }
            }
            Array.Sort(shrinkDistances);
            int num = (int)Math.Round(criteria * ni * nj);
            return shrinkDistances[num] * length;
        }

        #region Methods

        /// <summary>
        /// Starts the state machine.
        /// </summary>
        /// <param name="obj"></param>
        internal void Start(object obj = null)
        {
            // The simulation must be pre-initialized first.
            if (PreInitialized)
            {
                // Start if it hasn't been started yet (including running) and it isn't complete.
                if (!Simulation.Status.HasFlag(SimulationStatus.Running) && !IsComplete)
                {
                    // If the simulation is paused, simply resume it without sending it to the scheduler.
                    if (Simulation.Status.HasFlag(SimulationStatus.Paused))
                    {
                        Simulation.SetStatus(
                            // Keep the queued flag if it was queued (now will be in progress)
                            SimulationStatus.Running,
                            true);
                        Simulation.AutoResetEvent.Set();
                        InsightApp.DoEvents();
                    }
                    // If the scheduler hasn't re-established the queue since this happened, and the queue is currently in progress, 
                    // simply restart the simulations (start project).
                    else
                    {
                        SimulationScheduler scheduler = InFlux.Project.Current.Scheduler;
                        if (scheduler.IsInQueue(this) && !scheduler.InProgress)
                            CFDProject.CurrentCFDProject.StartSimulations();
                        // If the queue has been re-established, or if this is not currently in the queue (ex. post processing), simply
                        // send it to the front of the queue.
                        else
                            scheduler.AddToQueue(this, true);
                    }
                }
            }
            // If not initialized yet, this can be added to the queue.
            else
            {
                InFlux.Project.Current.Scheduler.AddToQueue(this, true);
            }

        }

        /// <summary>
        /// Pauses the currently running simulation.
        /// </summary>
        /// <param name="obj"></param>
        internal void Pause(object obj)
        {
            if (Simulation != null)
            {
                Simulation.Pause();
            }
        }

        /// <summary>
        /// Stops the simulation.
        /// </summary>
        /// <param name="obj"></param>
        private void Stop(object obj)
        {
            if (Simulation != null)
            {
                Simulation.Controller.StopSimulation = true;
            }
        }

        /// <summary>
        /// Resets the simulations corresponding to the wrapper. If silent is true, no notifications will occur.
        /// </summary>
        /// <param name="obj"></param>
        internal void Reset(object obj)
        {
            bool silent = obj is bool && (bool)obj;
            if (Simulation != null)
            {
                // Do not reset if the any in-flow simulations depend on this.
                if (CFDProject.CurrentCFDProject.FireAndInflowSimulations.Any(w =>
                    w.AssociatedVentilationSimulation == this
                    && w.Simulation != null
                    && w.Simulation.Status.HasFlag(SimulationStatus.Started)))
                {
                    if (!silent)
                        InsightApp.IssueInfo("This simulation cannot be reset because other simulations depend on it.", "Simulation Reset Warning");
                    return;
                }
                // Issue a warning if it is not silent and it's already initialized.
                if (!silent && HasStarted)
                    if (InsightApp.IssueYesNoWarning("Resetting the simulation will erase all the current data.\n\nThis action cannot be undone. Continue?", 
                        "Simulation Reset Warning") != MessageBoxResult.Yes)
                        return;
                // Stop first if running.
                if (Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Running))
                {
                    Simulation.Controller.StopSimulation = true;
                    Simulation.Controller.RunningSignal.WaitOne();
                }
                // Then uninitialize the simulation.
                Uninitialize();
            }
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Reset the given wrappers in a background worker.
        /// </summary>
        /// <param name="wrappers"></param>
        internal static void Reset(List<CFDSimulationWrapper> wrappers)
        {
            if (wrappers.Count > 0)
            {
                InsightApp.Current.NewNotificationWindow("Reset Simulations", "Resetting simulations...");
                var bw = new BackgroundWorker();
                bw.DoWork += ResetWorker_DoWork;
                bw.RunWorkerCompleted += ResetWorker_RunWorkerCompleted;
                bw.RunWorkerAsync(wrappers);
            }
        }

        /// <summary>
        /// <see cref="Reset(List{CFDSimulationWrapper})"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ResetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                InsightApp.Current.NotificationWindow.HideWindow("Reset failed: " + e.Error.Message, true);
            else
                InsightApp.Current.NotificationWindow.HideWindow("Reset complete.", true);
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
        }

        /// <see cref="Reset(List{CFDSimulationWrapper})"/>
        private static void ResetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var wrappers = e.Argument as List<CFDSimulationWrapper>;
            double total = wrappers.Count;
            int count = 0;

            // Lock all states
            wrappers.ForEach(w => w.LockState = true);
            wrappers.ForEach(w => w.StateTransitionSignal.WaitOne());

            // Stop
            var firstRunning = wrappers.FirstOrDefault(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Running));
            if (firstRunning != null)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Stopping " + firstRunning.SimulationName + "...");
                firstRunning.Simulation.Controller.StopSimulation = true;
                firstRunning.Simulation.Controller.RunningSignal.WaitOne();
            }

            // Remove wind simulation data from risk analyses
            foreach (RiskAnalysis analysis in CFDProject.CurrentCFDProject.RiskAnalyses)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Removing simulation data from " + analysis.Name + "...");
                analysis.RemoveSimulations(wrappers);
            }

            // Reset all, in-flow simulations first
            List<CFDSimulationWrapper> sorted = wrappers.Where(w => w is InflowSimulation).Concat(
                wrappers.Where(w => w is VentilationSimulation || w is WindSimulation)).ToList();
            foreach (var wrapper in sorted)
            {
                InsightApp.Current.NotificationWindow.UpdateText("Resetting " + wrapper.SimulationName);
                InsightApp.Current.NotificationWindow.SetProgressBar(100 * (count + 1) / total);
                wrapper.Reset(true);
                count++;
            }

            // If the project source was a solver file, the simulations which were started need to be re-added to the queue.
            if (CFDProject.CurrentCFDProject.IsSolverFile)
            {
                // Wind always needs to come first
                sorted = wrappers.Where(w => w is VentilationSimulation || w is WindSimulation).Concat(
                    wrappers.Where(w => w is InflowSimulation)).ToList();
                sorted.ForEach(w => CFDProject.CurrentCFDProject.Scheduler.AddToQueue(w, true));
            }
            // Otherwise, remove them from the scheduler queue so that they aren't present on resume.
            else
            {
                CFDProject.CurrentCFDProject.Scheduler.RemoveFromQueue(sorted);
            }

            CFDProject.CurrentCFDProject.Scheduler.RefreshObserved();
        }

        /// <summary>
        /// Performs a reset and a complete reset.
        /// Use this if domain/mesh/objects have been changed.
        /// </summary>
        /// <param name="silent"></param>
        internal virtual void HardReset(bool silent = true)
        {
            Reset(silent);
            if (!DomainFrozen)
            {
                Domain = null;
                RequiresResizing = true;
            }
        }

        /// <summary>
        /// Resumes a state once it has changed if the state was to awake.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResumeWhenStateChanged(object sender, EventArgs e)
        {
            if (State == SimulationState.AwakeForSolution)
                Start();
            StateChanged -= ResumeWhenStateChanged;
        }

        /// <summary>
        /// Changes the state of the current simulation.
        /// </summary>
        /// <param name="newState"></param>
        /// <param name="silent"></param>
        /// <param name="asBackgroundTask"></param>
        internal void SetState(SimulationState newState, bool silent = false, bool asBackgroundTask = true)
        {
            if (CFDProject.CurrentCFDProject.IsSaving)
                return;
            if (newState == SimulationState.AwakeForPost && Simulation != null && Simulation.Status.HasFlag(SimulationStatus.Crashed))
                return;
            if (!CanSetState)
                return;
            bool waitForCompletion = InStateTransition;
            InStateTransition = true;
            StateTransitionSignal.Reset();
            // Change the state
            SimulationState curState = State;
            // Check for awakening/sleeping
            bool awakening = (int)curState - (int)newState > 0;
            if (curState != newState)
            {
                if (KeepAwake && !awakening)
                {
                    // Keep awake means it can't sleep
                    if (newState == SimulationState.Sleep || newState == SimulationState.Archive)
                    {
                        SetState_WorkComplete(null);
                        return;
                    }
                }
                if (!CanArchive && newState == SimulationState.Archive)
                {
                    SetState_WorkComplete(null);
                    return;
                }

                if (awakening)
                {
                    // Reset the state timer if awakening.
                    if (newState == SimulationState.AwakeForPost ||
                        newState == SimulationState.Sleep)
                        ResetStateTimer(true);
                }
                // Display a notification for awakening for post processing and is not silent
                if (awakening && newState == SimulationState.AwakeForPost && !silent && !waitForCompletion)
                    InsightApp.Current.NewNotificationWindow("Load Data",
                        "Retrieving data for " + SimulationName);

                object args = new object[] { curState, newState, silent };
                if (asBackgroundTask)
                    InsightApp.Current.AddWorkUnit(SetState_DoWork, SetState_WorkComplete,
                        "Preparing " + SimulationName + "...", args);
                else
                {
                    SetState_DoWork(args);
                    SetState_WorkComplete(args);
                }
            }
            else
                SetState_WorkComplete(null);
        }

        /// <summary>
        /// Steps through the state transitions from the current state to the target state.
        /// </summary>
        /// <param name="args"></param>
        private void SetState_DoWork(object args)
        {
            var argsArr = args as object[];
            var curState = (SimulationState)argsArr[0];
            var newState = (SimulationState)argsArr[1];
            var awakening = (int)curState - (int)newState > 0;

            var curStateInt = (int)State;

            // Do operations step-by-step as the awakening/sleeping increments
            // Check for awakening/sleeping
            if (awakening)
            {
                if (!IsAwake)
                {
                    // If we will soon be awake, archive other simulations if necessary 
                    // To do so, determine number of others which are already awake
                    var awakeOthers = CFDProject.CurrentCFDProject.AllSimulations.Where(w => w.IsAwake).ToList();
                    if (awakeOthers.Count > 0)
                    {
                        // Take memory snapshot from current and subtract base
                        var baseUsage = CFDProject.CurrentCFDProject.BaseMemorySnapshot != null
                            ? CFDProject.CurrentCFDProject.BaseMemorySnapshot.MemoryUsage
                            : 0;
                        var curUsage = MemorySnapshot.Take(false).MemoryUsage;
                        var usagePerSim = (curUsage - baseUsage) / awakeOthers.Count;
                        // If average memory usage + 1000 MB is not able to be fit in the memory available, archive all others
                        if (usagePerSim + 1000 > InsightAppSetup.Singleton.AvailableMemory)
                            awakeOthers.Where(w => w.CanSetState && !w.InStateTransition && !w.KeepAwake).ToList()
                                .ForEach(w => w.SetState(SimulationState.Sleep, true, false));
                    }
                }

                // If awakening, step by step
                for (int i = (int)SimulationState.Archive; i >= (int)newState; i--)
                {
                    // If awakening, step by step all the way from target state to current state
                    if (i < curStateInt)
                    {
                        if (!IncrementStateTransition((SimulationState)i, awakening))
                            break;
                    }
                }
            }
            else
            {
                // Sleeping
                for (int i = 0; i <= (int)newState; i++)
                {
                    if (i > curStateInt)
                    {
                        if (!IncrementStateTransition((SimulationState)i, awakening))
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Completes a state transition and notifies listeners.
        /// </summary>
        /// <param name="args"></param>
        private void SetState_WorkComplete(object args)
        {
            if (args != null)
            {
                var argsArr = args as object[];
                var curState = (SimulationState)argsArr[0];
                var newState = (SimulationState)argsArr[1];
                var wereSilent = (bool)argsArr[2];
                var awakening = (int)curState - (int)newState > 0;
                if (!wereSilent && awakening && newState == SimulationState.AwakeForPost)
                    InsightApp.Current.NotificationWindow.HideWindowNow();
            }
            StateTransitionSignal.Set();
            InStateTransition = false;
            CFDProject.CurrentCFDProject.NotifyDisplayObjectsChanged(true);
            StateChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Increments up or down to a sleeping state.
        /// </summary>
        /// <returns>True if the operation completed successfully.</returns>
        private bool IncrementStateTransition(SimulationState newState, bool awakening)
        {
            bool success = true;

            if (awakening)
            {
                if (newState == SimulationState.Sleep)
                {
                    // Byte[] for octree retrieved from archive
                    Simulation.SerializedOctreeCompressedStream = Utilities.GetEntry<byte[]>(ArchivePath,
                            ID.ToString(), CFDProject.DataName, CFDProject.CurrentCFDProject.GetBinaryFormatter());
                    success = Simulation.SerializedOctreeCompressedStream != null;
                }
                else if (newState == SimulationState.AwakeForSolution)
                {
                    Simulation.Octree.PrepareStencils();
                    Simulation.InitializeFromCurrent();
                }
                else if (newState == SimulationState.AwakeForPost)
                {
                    // Instantiate octree from compressed stream, unset byte[]
                    var helper = CFDOctreeSerializationHelper.Decompress(Simulation.SerializedOctreeCompressedStream);
                    Simulation.SerializedOctreeCompressedStream = null;
                    Simulation.Octree = helper.CreateOctree(this);

                    // Generate octree and add to the display entities
                    if (OctreeVisible && OctreeEntities == null)
                    {
                        GenerateOctreeEntities();
                        AddOctreeEntities(true);
                    }

                    Simulation.Octree.InterpolateFromKnownValues(
                        helper.NodesRequiringInterpolation,
                        helper.SavedScalars);

                    // Re-set the boundary node lists
                    Simulation.BoundaryConditions.ForEach(bc => bc.SetBoundaryNodes(null));
                    Simulation.FixOverlappingBoundaries();

                    // Initialize all external nodes.
                    Simulation.ForAllExternal(n => n.IsInitialized = true, true);

                    // Get boundary values for multi-component variables now
                    if (Simulation.IsMultiComponent)
                    {
                        Simulation.SetBoundaryValues(Simulation.MultiComponentScalarAssignments.Values.ToList());
                        Simulation.SetBaseMassFractionValues();
                    }
                    Simulation.OverwriteZeroTemperatures();

                    // Calculate T from h if possible
                    if (Simulation.HasEnergyEquation)
                    {
                        Simulation.SetTemperatureFromEnthalpy();
                    }
                    Simulation.SetBoundaryValues(Scalar.T, true);

                    Simulation.RefreshScalar(Scalar.T);
                    Simulation.CalcDensity();
                    if (Simulation.SpectralModel != null)
                        Simulation.SpectralModel.CalcAbsorptionCoefficient();
                    Simulation.SetAdaptionTransportScalars(false);
                    Simulation.SetBoundaryValues(helper.SavedScalars);
                    // If the velocity magnitude is required but was not saved, update it.
                    if (MinimumScalarPostVariables.Except(helper.SavedScalars).Contains(Scalar.UMag))
                    {
                        Simulation.UpdateVelocityMagnitude();
                    }
                    // If retrieving data from deep archive, do data recovery.
                    if (inDeepRecovery) HandleDeepRecovery();
                }
            }
            else
            {
                if (newState == SimulationState.AwakeForPost)
                {
                    Simulation.Octree.UninitializeStencils();
                    Simulation.Settings.ReferencePressureNode = null;
                    Simulation.Solver.OrderedNodes = null;
                    Simulation.SIPSolver.OrderedNodes = null;
                    Simulation.TurbulenceModel.ClearArrays();
                }
                if (newState == SimulationState.Sleep)
                {
                    // Create compressed stream representing octree, then dispose of it.
                    Simulation.SerializedOctreeCompressedStream = new CFDOctreeSerializationHelper(this).Compress();
                    Simulation.Octree.Clear();
                    Simulation.Octree.Settings = null;
                    Simulation.Octree = null;
                    Simulation.TurbulenceModel.ClearArrays();
                    Simulation.BoundaryConditions.ForEach(bc => bc.BoundaryNodes = null);
                }
                else if (newState == SimulationState.Archive)
                {
                    // Insert octree data into archive
                    success = ArchiveOctreeData();
                    if(success)
                    {
                        ArchiveException = null;
                        ResetStateTimer();
                        Simulation.SerializedOctreeCompressedStream = null;
                        if(!OctreeVisible)
                            OctreeEntities = null;
                    }
                }
            }
            if (success)
            {
                State = newState;
            }
            return success;
        }

        /// <summary>
        /// Sets the state to archive without saving data to file.
        /// </summary>
        internal virtual void ArchiveWithoutSaving()
        {
            if (State != SimulationState.Archive)
            {
                if (Simulation.Octree != null)
                {
                    Simulation.Octree.Clear();
                    Simulation.Octree.Settings = null;
                    Simulation.Octree = null;
                }
                Simulation.BoundaryConditions?.ForEach(bc => bc.BoundaryNodes = null);
                ResetStateTimer();
                Simulation.SerializedOctreeCompressedStream = null;
                if (!OctreeVisible)
                    OctreeEntities = null;
                LockState = false;
                State = SimulationState.Archive;
            }
        }

        /// <summary>
        /// Resets the state sleep timer. If restart, also restarts the timer.
        /// </summary>
        /// <param name="restart"></param>
        internal void ResetStateTimer(bool restart = false)
        {
            InsightApp.InUIThread(() =>
            {
                if (StateTimer == null)
                    StateTimer = new System.Windows.Threading.DispatcherTimer();
                else
                {
                    StateTimer.Stop();
                    StateTimer.Tick -= StateTimer_Tick;
                }
                LastActive = DateTime.UtcNow;
                StateTimer.Interval = new TimeSpan(0, 0, 10);

                if (restart)
                {
                    StateTimer.Tick += StateTimer_Tick;
                    StateTimer.Start();
                }
            });
        }

        /// <summary>
        /// Checks when the simulation was last used and, if enough time has elapsed, will put the simulation
        /// into sleep mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StateTimer_Tick(object sender, EventArgs e)
        {
            if (!InStateTransition)
            {
                var timeLapsed = DateTime.UtcNow - LastActive;
                if (CanSetState && timeLapsed.TotalSeconds > Settings.TimeToSleep)
                {
                    if (State == SimulationState.AwakeForPost || State == SimulationState.AwakeForSolution)
                    {
                        SetState(SimulationState.Sleep);
                    }
                    else if (State == SimulationState.Sleep)
                        SetState(SimulationState.Archive);
                }
                if (State == SimulationState.Archive)
                {
                    ResetStateTimer(false);
                }
            }
        }

        /// <summary>
        /// Prepares the simulation for serialization by locking the state. This also applies to derived classes.
        /// </summary>
        internal void PreGetObjectData()
        {
            StateTransitionSignal.WaitOne(); // If the transition is working, wait for it to end
            LockState = true;
        }

        /// <summary>
        /// Allows modification again.
        /// </summary>
        internal virtual void PostGetObjectData()
        {
            LockState = false;
        }

        /// <summary>
        /// Serialized a simulation wrapper. Called by derived WCF contracts, and through Project.Save()
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [ExcludeFromCodeCoverage]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            PreGetObjectData();
            // To serialize with a wrapper object, need to write a helper class to capture
            // and serialize all required data from the wrapper using the ISerializable
            // interface.  The  wrapper's constructor can perform much or all of the required
            // data reconstruction.
            info.AddValue("State", State);
            info.AddValue("ID", ID);
            info.AddValue("SimulationName", SimulationName);
            info.AddValue("Visible", Visible);
            info.AddValue("IsUpToDate", IsUpToDate);
            info.AddValue("OctreeColor", OctreeColor);
            info.AddValue("OctreeVisible", OctreeVisible);
            info.AddValue("OctreeNumNodes", OctreeNumNodes);
            info.AddValue("MeshGuideVisible", MeshGuideVisible);
            info.AddValue("Simulation", Simulation);
            info.AddValue("PreInitialized", PreInitialized);
            info.AddValue("RequiresResizing", RequiresResizing);
            info.AddValue("DomainFrozen", DomainFrozen);
            info.AddValue("Settings", Settings);
            info.AddValue("OctreeSettings", OctreeSettings);
            info.AddValue("ExpansionConcentration", ExpansionConcentration);
            info.AddValue("ExpansionFluid", ExpansionFluid);
            info.AddValue("AmbientTemperature", AmbientTemperature);
            info.AddValue("Domain", Domain);
            info.AddValue("Progress", Progress);
            info.AddValue("Message", Message);
            info.AddValue("LastActive", LastActive);
            info.AddValue("StickyNotes", StickyNotes);
            info.AddValue("SolveException", SolveException);
            info.AddValue("ArchivePath", ArchivePath);
            info.AddValue("TimeCreated", TimeCreated);
            info.AddValue("TimeStarted", TimeStarted);
            info.AddValue("TimeFinished", TimeFinished);
            info.AddValue("Inflows", Inflows);
            info.AddValue("IncludedPorousRegions", IncludedPorousRegions);
            info.AddValue("IncludedGeometry", IncludedGeometry);
            info.AddValue("InternalPoint", InternalPoint);
            LockState = false;
        }

        #endregion


    }
}

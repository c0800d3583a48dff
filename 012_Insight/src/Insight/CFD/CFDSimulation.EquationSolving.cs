/*
 * Saves and reloads transient snapshots of the simulation octree, and runs each stage of the
 * equation solve within an outer iteration. SaveTransientData writes the selected scalars under
 * the wrapper's "Transient Data" folder. When no archive path exists or the write fails, it keeps
 * the serialized bytes in UnsavedTransientData until a later flush. Filenames encode the time step
 * and elapsed time, so LoadTransientData can find the nearest saved record and rebuild a full
 * octree with derived fields and boundary values. The solve methods run transport equations in a
 * fixed order, fire a completion event after each stage, and track mass-fraction imbalance history
 * for convergence checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Text;
using System.Windows.Documents;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using Insight.Common;
using Insight.Octrees;
namespace Insight.CFD
{
    /// <summary>
    /// Structure for all solver data to be constructed within an octree data structure.
    /// </summary>
    public partial class CFDSimulation : INotifyPropertyChanged, ISerializable
    {

        #region Methods

            /// <summary>
            /// Called if transient data cannot be immediatelly written to save location, eg. during simulation
            /// </summary>
            internal void SaveUnsavedTransientData()
        {
            // Flushes buffered snapshots. If the wrapper has no archive path, it first falls back
            // to the project path; if that is also empty, nothing is written and the buffer stays
            // intact.
            if (UnsavedTransientData != null && UnsavedTransientData.Count > 0)
            {
                CFDSimulationWrapper wrapper = AssociatedWrapper;

                if (string.IsNullOrEmpty(wrapper.ArchivePath))
                    wrapper.ArchivePath = Project.Current.ProjectPath;

                // One exception variable serves the whole loop. The first failure stops it, so
                // entries already written are moved to SavedTimeData and the rest stay buffered
                // for a later call.
                Exception exception = null;
                if (!string.IsNullOrEmpty(wrapper.ArchivePath))
                {
                    string folderName = Path.Combine(wrapper.ID.ToString(), "Transient Data");
                    string filename;
                    // Iterates over a ToList copy because entries are removed from
                    // UnsavedTransientData inside the loop, which is not allowed while enumerating
                    // the dictionary itself.
                    foreach (KeyValuePair<SimulationRecord, byte[]> item in UnsavedTransientData.ToList())
                    {
                        filename = GetTransientFilename(ID, item.Key);
                        // The buffered bytes were produced by ObjectToByteArray(saveHelper, true)
                        // in SaveTransientData, so they are turned back into an object with the
                        // matching flag before WriteData serializes them with the project's binary
                        // formatter.
                        try { exception = Utilities.WriteData(wrapper.ArchivePath, folderName, filename, Utilities.ByteArrayToObject(item.Value, true), CompressionLevel.Fastest, CFDProject.CurrentCFDProject.GetBinaryFormatter());
                        } catch (Exception ex) { exception = ex; }
                        if (exception != null)
                            break;

                        // Add sits outside the try, so a record that is already in SavedTimeData
                        // throws out of this method instead of stopping the loop.
                        SavedTimeData.Add(item.Key, filename);
                        UnsavedTransientData.Remove(item.Key);

                        // Invoked once per snapshot written, not once per flush.
                        SaveTransientAction?.Invoke();
                    }

                    // Only after every buffered entry is written is the buffer dropped and
                    // SavedTimeData rebuilt from entries sorted by TimeStep. Entries added by
                    // earlier direct saves are then filled in time-step order.
                    if (exception == null)
                    {
                        UnsavedTransientData = null;
                        SavedTimeData = SavedTimeData.OrderBy(x => x.Key.TimeStep).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    }
                }
            }
        }

            /// <summary>
            /// Same flush as the overload above, but writes into an open ZipArchive supplied and
            /// owned by the caller. There is no archive-path fallback or check here.
            /// </summary>
            internal void SaveUnsavedTransientData(ZipArchive zip)
        {
            if (UnsavedTransientData != null && UnsavedTransientData.Count > 0)
            {
                CFDSimulationWrapper wrapper = AssociatedWrapper;

                Exception exception = null;
                string folderName = Path.Combine(wrapper.ID.ToString(), "Transient Data");
                string filename;
                foreach (KeyValuePair<SimulationRecord, byte[]> item in UnsavedTransientData.ToList())
                {
                    filename = GetTransientFilename(ID, item.Key);
                    try { exception = Utilities.WriteData(zip, folderName, filename, Utilities.ByteArrayToObject(item.Value, true), CompressionLevel.Fastest, CFDProject.CurrentCFDProject.GetBinaryFormatter());
                    } catch (Exception ex) { exception = ex; }
                    if (exception != null)
                        break;

                    SavedTimeData.Add(item.Key, filename);
                    UnsavedTransientData.Remove(item.Key);

                    SaveTransientAction?.Invoke();
                }

                if (exception == null)
                {
                    UnsavedTransientData = null;
                    SavedTimeData = SavedTimeData.OrderBy(x => x.Key.TimeStep).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }
            }
        }

        internal static string GetTransientFilename(Guid id, SimulationRecord record)
        {
            return GetTransientFilename(id, record.TimeStep, record.Time);
        }

        /// <summary>
        /// Builds "&lt;first 6 Guid chars&gt; &lt;step&gt;" and, when time is nonzero, appends " -
        /// &lt;whole seconds&gt;s&lt;milliseconds&gt;", each padded to four digits. Example: step
        /// 12 at 3.25 s gives "xxxxxx 0012 - 0003s0250". A fraction that rounds up, such as 2.9996,
        /// gives "0002s1000".
        /// </summary>
        internal static string GetTransientFilename(Guid id, int timestep, float elapsedTime)
        {
            return id.ToString().Substring(0, 6) + " " + timestep.ToString("0000") + (elapsedTime == 0 ? "" :
                " - " + ((int)Math.Truncate(elapsedTime)).ToString("0000") + "s" + ((int)(Math.Round(elapsedTime - Math.Truncate(elapsedTime), 3) * 1000)).ToString("0000"));
        }

            /// <summary>
            /// Reverses GetTransientFilename by reading fixed character positions: step at 7–10,
            /// seconds at 14–17, milliseconds at 19–22. Any parse or substring failure returns null
            /// instead of throwing.
            /// </summary>
            internal static SimulationRecord ParseTransientFilename(string filename)
        {
            try
            {
                SimulationRecord record = new SimulationRecord
                {
                    TimeStep = int.Parse(filename.Substring(7, 4)),
                };

                // Names of 11 characters or fewer carry no time suffix; GetTransientFilename
                // writes these only for elapsed time 0.
                if (filename.Length <= 11)
                {
                    record.Time = 0;
                }
                else
                {
                    // Example: "xxxxxx 0012 - 0003s0250" gives seconds 3 and milliseconds 250, so
                    // Time = 3 + 250/1000 = 3.25. The "0002s1000" case parses back as 3.0.
                    float seconds = float.Parse(filename.Substring(14, 4));
                    float milliseconds = float.Parse(filename.Substring(19, 4));
                    record.Time = seconds + milliseconds / 1000;
                }

                return record;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Names the snapshot from the simulation's current TimeStep and ElapsedTime.
        /// </summary>
        private string GetTransientFilename()
        {
            return GetTransientFilename(ID, TimeStep, ElapsedTime);
        }

        /// <summary>
        /// Must match the folder used by the flush and load methods, which build the same path
        /// inline.
        /// </summary>
        internal string GetTransientFolderName()
        {
            return Path.Combine(AssociatedWrapper.ID.ToString(), "Transient Data");
        }

        /// <summary>
        /// Takes a snapshot of the current octree. It writes the snapshot directly when an archive
        /// path is available and otherwise buffers it. The record is added to SavedTimeData only
        /// after a successful write.
        /// </summary>
        internal void SaveTransientData()
        {
            string filename = GetTransientFilename();

            // Only the scalars listed in Settings.TransientSaveScalars go into the helper.
            // LoadTransientData rebuilds the other fields from these.
            CFDOctreeSerializationHelper saveHelper = new CFDOctreeSerializationHelper(Octree, Settings.TransientSaveScalars, false, false);

            CFDSimulationWrapper wrapper = AssociatedWrapper;
            string folderName = GetTransientFolderName();

            Exception exception = null;

            // Created lazily so the Add calls below and the flush methods have a dictionary to
            // fill.
            if (SavedTimeData == null)
                SavedTimeData = new Dictionary<SimulationRecord, string>();

            if (string.IsNullOrEmpty(wrapper.ArchivePath))
                wrapper.ArchivePath = Project.Current.ProjectPath;

            if (string.IsNullOrEmpty(wrapper.ArchivePath))
            {
                if (UnsavedTransientData == null)
                    UnsavedTransientData = new Dictionary<SimulationRecord, byte[]>();

                // With no archive location, the snapshot is serialized to bytes now, keyed by a
                // record of the current step and time, and written later by
                // SaveUnsavedTransientData.
                UnsavedTransientData.Add(new SimulationRecord(this), Utilities.ObjectToByteArray(saveHelper, true));
            }
            else
            {
                // Older buffered snapshots are flushed before this one is written. Any that still
                // fail remain buffered.
                if (UnsavedTransientData != null)
                    SaveUnsavedTransientData();

                try { exception = Utilities.WriteData(wrapper.ArchivePath, folderName, filename, saveHelper, CompressionLevel.Fastest, CFDProject.CurrentCFDProject.GetBinaryFormatter());
                } catch (Exception ex) { exception = ex; }
                if (exception != null)
                {
                    if (UnsavedTransientData == null)
                        UnsavedTransientData = new Dictionary<SimulationRecord, byte[]>();

                    // A failed write falls back to buffering, so the snapshot can still be written
                    // by a later save or flush.
                    UnsavedTransientData.Add(new SimulationRecord(this), Utilities.ObjectToByteArray(saveHelper, true));
                }

                if (exception == null)
                    SavedTimeData.Add(new SimulationRecord(this), filename);
            }

            // Raised on every call, including buffered saves, so bindings on SavedTimeData and
            // HasTransientData re-query.
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(SavedTimeData));
            NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(HasTransientData));

            SaveTransientAction?.Invoke();
        }

            internal SimulationRecord GetNearestTimeRecord(SimulationRecord another)
        {
            return GetNearestTimeRecord(another.Time);
        }

            /// <summary>
            /// Returns the saved record whose Time is closest to the query, or null when nothing is
            /// saved. Example: records at 0, 1 and 2 with a query of 1.4 return 1. OrderBy is
            /// stable, so on a tie the earlier key in enumeration order wins.
            /// </summary>
            internal SimulationRecord GetNearestTimeRecord(float time)
        {
            if (SavedTimeData == null || SavedTimeData.Count == 0)
                return null;

            return new List<SimulationRecord>(SavedTimeData.Keys).OrderBy(r => Math.Abs(time - r.Time)).First();
        }


            internal bool HasTimeDataFor(float time)
        {
            if (SavedTimeData == null || SavedTimeData.Count == 0)
                return false;

            // Uses exact float equality, so 0.99999 does not match a record at 1.0; use
            // GetNearestTimeRecord for approximate lookups.
            return SavedTimeData.Keys.Any(r => r.Time == time);
        }

        internal bool IsAssociatedWith(SimulationRecord record)
        {
            return HasSavedTimeData && SavedTimeData.ContainsKey(record);
        }

        /// <summary>
        /// Returns a new octree rebuilt from the snapshot nearest to the given time, or null with
        /// the reason in the out exception. The one exception is the running-simulation shortcut
        /// below, which returns the live octree itself.
        /// </summary>
        internal CFDOctree LoadTransientData(float time, out Exception exception)
        {
            exception = null;

            CFDOctree octree = null;
            if (IsTransient && this.SavedTimeData != null && this.SavedTimeData.Count > 0)
            {
                // The time must equal ElapsedTime exactly and the Running flag must be set;
                // otherwise the saved data is used even for the current time.
                if (time == ElapsedTime && Status.HasFlag(SimulationStatus.Running))
                {
                    // If the simulation is running, we don't load from the saved data, use the current data from the existing octree.
                    Octree.BoundaryConditions = this.BoundaryConditions; // Re-link the BCs, incase of a Solution Restart when data was saved
                    return Octree;
                }

                SimulationRecord record = GetNearestTimeRecord(time);
                if (!this.SavedTimeData.ContainsKey(record))
                    exception = new Exception("Data is not found for this record.", new Exception(record.ToString()));
                else
                {
                    string dataFilename = this.SavedTimeData[record];

                    CFDSimulationWrapper wrapper = AssociatedWrapper;

                    CFDOctreeSerializationHelper saveHelper = null;
                    // Looks for the entry first in the wrapper's archive under the transient
                    // folder. If it is absent, the entry is read as a separate file from the
                    // project's TransientDataFolderPath.
                    if (Utilities.HasEntry(wrapper.ArchivePath, Path.Combine(wrapper.ID.ToString(), "Transient Data"), dataFilename))
                    {
                        try { saveHelper = Utilities.GetEntry<CFDOctreeSerializationHelper>(wrapper.ArchivePath, Path.Combine(wrapper.ID.ToString(), "Transient Data"), dataFilename, CFDProject.CurrentCFDProject.GetBinaryFormatter());
                        } catch (Exception ex) { exception = ex; }
                    }
                    else
                    {
                        string transientDataPath = Path.Combine(CFDProject.CurrentCFDProject.TransientDataFolderPath, dataFilename);
                        saveHelper = Project.Current.LoadDataFromFile<CFDOctreeSerializationHelper>(transientDataPath, out exception);
                    }

                    // The rebuild order matters. Nodes must exist and be interpolated before
                    // boundary conditions bind to them. Boundaries must be set and overlaps fixed
                    // before values are pushed to them.
                    if (exception == null && saveHelper != null)
                    {
                        octree = saveHelper.CreateOctree(AssociatedWrapper);

                        octree.InterpolateFromKnownValues(saveHelper.NodesRequiringInterpolation, saveHelper.SavedScalars);

                        // Boundary conditions are copied and bound to the new octree's nodes, so
                        // the loaded data does not share boundary objects with the live
                        // simulation.
                        octree.BoundaryConditions = BoundaryCondition.CopyForData(this.BoundaryConditions, this, false);
                        octree.BoundaryConditions.ForEach(bc => bc.SetBoundaryNodes(octree));

                        FixOverlappingBoundaries(octree, octree.BoundaryConditions);

                        octree.ForAllExternal(n => n.IsInitialized = true, false);

                        // The saved scalar list is copied before the helper reference is dropped,
                        // because it drives which boundary values are refreshed below.
                        List<Scalar> scalarsToUpdateBCs = new List<Scalar>(saveHelper.SavedScalars);
                        saveHelper = null; // Remove saveHelper so memory can be collected

                        // Y0 is not read from the snapshot but recomputed by
                        // SetBaseMassFractionValues, so it joins the list to get its boundary
                        // values set.
                        scalarsToUpdateBCs.Add(Scalar.Y0);

                        SetBaseMassFractionValues(octree);

                        // Pressure is always reset to AmbientPressure, overriding any saved P
                        // values in the snapshot.
                        octree.SetValues(Scalar.P, AmbientPressure);
                        scalarsToUpdateBCs.Add(Scalar.P);

                        // Temperature falls back to ambient only when it was not among the saved
                        // scalars.
                        if (!scalarsToUpdateBCs.Contains(Scalar.T))
                        {
                            octree.SetValues(Scalar.T, AmbientTemperature);
                            scalarsToUpdateBCs.Add(Scalar.T);
                        }

                        // Runs before CalcDensity, so density is computed from the temperatures
                        // after zeros are overwritten.
                        OverwriteZeroTemperatures(octree);

                        CalcDensity(octree);

                        foreach (Scalar s in scalarsToUpdateBCs)
                            foreach (BoundaryCondition bc in octree.BoundaryConditions)
                                bc.SetBoundaryValues(s, true);

                        // Called a second time, after boundary values are applied for every listed
                        // scalar, including Y0.
                        SetBaseMassFractionValues(octree);

                        SpectralModel?.CalcAbsorptionCoefficient(octree);

                        // Magnitude is derived only when all three components were saved and UMag
                        // itself was not.
                        if (scalarsToUpdateBCs.Contains(Scalar.U) && scalarsToUpdateBCs.Contains(Scalar.V) && scalarsToUpdateBCs.Contains(Scalar.W) && !scalarsToUpdateBCs.Contains(Scalar.UMag))
                            UpdateVelocityMagnitude(octree);

                        // Set the values of any wall functions nodes
                        octree.BoundaryConditions.Where(b => b is Wall).Select(b => b as Wall).ToList().ForEach(w => w.SetWallValues());
                    }
                }
            }
            else
                exception = new Exception("No transient data is stored.");

            return octree;
        }

        /// <summary>
        /// Computes |U| at every external node, for example (3, 4, 0) gives 5. With no argument it
        /// works on the live octree and refreshes UMag statistics; a passed-in octree, such as a
        /// loaded snapshot, is updated without touching the simulation's stats.
        /// </summary>
        internal void UpdateVelocityMagnitude(CFDOctree dataOctree = null)
        {
            bool refresh = (dataOctree == null);
            if (dataOctree == null)
                dataOctree = Octree;

            dataOctree.ForAllExternal(n => n.UMag = (float)Math.Sqrt(n.U.Value * n.U.Value + n.V.Value * n.V.Value + n.W.Value * n.W.Value), false);

            if (refresh)
                RefreshScalar(Scalar.UMag);
        }

            /// <summary>
            /// Calculates the continuity imbalance (mass residual) using a central-differencing scheme on the volume fluxes.
            /// </summary>
            internal void UpdateMassImbalance()
        {
            // Each partition range covers its own slice of SolverNodes, so parallel tasks write MI
            // only on their own nodes and read density from neighbours.
            Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
            {
                // Go over the range of nodes assigned to this partition range
                CFDNode node, xMinusNode, xPlusNode;
                CFDStencil stencil;
                // The density getter is looked up once per partition rather than once per node.
                Func<CFDNode, float> getRho = GetScalarValue[Scalar.rho];
                for (int i = partRange.Item1; i < partRange.Item2; i++)
                {
                    node = Octree.SolverNodes[i];

                    stencil = node.Stencil;

                    // MI is zeroed because the loop below accumulates one term per axis.
                    node.MI = 0;

                    for (int d = 0; d < 3; d++)
                    {
                        xMinusNode = stencil.GetMinusNode(d);
                        xPlusNode = stencil.GetPlusNode(d);
                        
                        // Net mass flux per axis: face density is the mean of the node and its
                        // neighbour, times the face velocity, over the cell length. Example: rho
                        // 1.2 everywhere, Ufp 2, Ufm 1.5, Length 0.5 gives (2.4 - 1.8) / 0.5 = 1.2
                        // subtracted from MI.
                        node.MI -= (0.5f * (getRho(node) + getRho(xPlusNode)) * stencil.Ufp[d] - 0.5f * (getRho(node) + getRho(xMinusNode)) * stencil.Ufm[d]) / stencil.Length[d];
                    }
                }
            });

            // Stats are refreshed only after the parallel loop has finished every node.
            RefreshScalar(Scalar.MI);
        }

            /// <summary>
            /// Central-difference gradients of the three velocity components, computed one after
            /// another on the live octree.
            /// </summary>
            internal void UpdateVelocityGradients()
        {
            Octree.CalcCDSGradient(Scalar.U);
            Octree.CalcCDSGradient(Scalar.V);
            Octree.CalcCDSGradient(Scalar.W);
        }

        /// <summary>
        /// Looks for the scalar among non-transport fields first and returns there. Otherwise it
        /// refreshes the transport equation; a scalar in neither does nothing.
        /// </summary>
        internal void RefreshScalar(Scalar s)
        {
            if(this.NonTransportScalarFields.Any(f => f.ThisScalar == s))
            {
                this.NonTransportScalarFields.First(f => f.ThisScalar == s).RefreshStats(true);
                return;
            }

            if(TransportEquations.ContainsKey(s))
                this.TransportEquations[s].RefreshStats(true);
        }

            internal void StoreOldValues(Scalar s)
            {
                GetScalarField(s).StoreOldValues();
            }

            /// <summary>
            /// Copies the current values into the old and old-old values.
            /// </summary>
            internal void CopyCurrentToOld(List<Scalar> scalars)
            {
                foreach (Scalar s in scalars)
                {
                    if (HasOldValue(s))
                    {
                        Func<CFDNode, float> getValue = GetScalarValue[s];
                        Action<CFDNode, float> setOldValue = SetScalarOldValue[s];
                        Action<CFDNode, float> setOldOldValue = SetScalarOldOldValue[s];

                        Parallel.ForEach(Octree.SolverNodePartitioner, partRange =>
                        {
                            CFDNode node;
                            float value;
                            // Go over the range of nodes assigned to this partition range
                            for (int i = partRange.Item1; i < partRange.Item2; i++)
                            {
                                node = Octree.SolverNodes[i];
                                value = getValue(node);
                                setOldValue(node, value);
                                setOldOldValue(node, value);
                            }
                        });
                    }
                }
            }

            /// <summary>
            /// The list is always created, but entries are appended only for multi-component
            /// simulations, so the list can exist and stay empty.
            /// </summary>
            internal void AddImbalanceData()
            {
                if(ImbalanceData == null)
                    ImbalanceData = new List<ImbalanceData>();

                if(IsMultiComponent)
                        ImbalanceData.Add(new ImbalanceData(this));
            }

            /// <summary>
            /// Needs more than 20 records. It averages the relative change in Data[0] between each
            /// of the last ten records and the one ten places earlier, and reports convergence
            /// below 0.001. Example: last ten at 100 against 100.05 each gives 0.0005, which is
            /// converged.
            /// </summary>
            internal bool ImbalancesConverged()
            {
                int outerOffset = 10;

                if(ImbalanceData != null && ImbalanceData.Count > 2*outerOffset)
                {
                    int n = ImbalanceData.Count - 1;

                    // If the latest record has no data or a non-positive first value, the relative
                    // measure cannot be formed and true is returned without updating
                    // CurrentImbalance.
                    if(ImbalanceData[n].Data.Count > 0 && ImbalanceData[n].Data[0] > 0)
                    {
                        double convergence = 0;

                        for(int o = 0; o < outerOffset; o ++)
                            convergence += Math.Abs(ImbalanceData[n-o].Data[0] - ImbalanceData[n-o-outerOffset].Data[0])/ ImbalanceData[n-o].Data[0];

                        // CurrentImbalance is stored as a side effect so it can be displayed or
                        // read after the check.
                        CurrentImbalance = (float)convergence / outerOffset;

                        return CurrentImbalance < 0.001f;
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Calculate the convergence of the simulation.
            /// </summary>
            internal void CheckConvergence()
            {
                AddImbalanceData();

                // Steady runs check every transport equation except turbulence-model scalars.
                // Transient runs select only Momentum equations.
                List<TransportEquation> equationsToCheck = (this.IsSteady ? TransportEquations.Values.Where(e => TurbulenceModel == null || !TurbulenceModel.TurbulenceTransportScalars.Contains(e.ThisScalar)).ToList() : TransportEquations.Values.Where(e => e is Momentum).ToList());

                // Converged is set only for steady runs that have reached
                // Settings.MinOuterIterations and whose selected equations all report converged.
                if (IsSteady && OuterIteration >= Settings.MinOuterIterations)
                {
                    if (equationsToCheck.All(e => e.Converged))
                        SetStatus(SimulationStatus.Converged);
                }

                // Check if the solution diverged
                if (TransportEquations.Values.Any(e => float.IsNaN(e.Residual)))
                {
                    SetStatus(SimulationStatus.Crashed);
                }
            }

            /// <summary>
            /// Writes one CSV row per record, the outer iteration followed by its data values. The
            /// clipboard call is marshalled to the WPF application dispatcher because clipboard
            /// access must run on the UI thread.
            /// </summary>
            internal void OutputImbalanceData()
            {
                if(ImbalanceData != null && ImbalanceData.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                        foreach(ImbalanceData id in ImbalanceData)
                        {
                            sb.Append(id.OuterIteration.ToString() + ",");
                            sb.Append(string.Join(",", id.Data)).AppendLine();
                        }

                        Application.Current.Dispatcher.Invoke(new Action(() => Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue)));
                    
                }
            }

            /// <summary>
            /// Solves the pressure correction equation forincompressible and continuity fluxes for compressible.
            /// </summary>
            internal void SolveContinuity()
            {
                if(Settings.PressureCorrectionLoops > 1)
                {
                    Octree.SetValues(Scalar.UHat, 0);
                    Octree.SetValues(Scalar.VHat, 0);
                    Octree.SetValues(Scalar.WHat, 0);
                }

                ResetPressureCorrection();

                PressureCorrectionLoop = 0;
                while (PressureCorrectionLoop < Settings.PressureCorrectionLoops)
                {
                    TransportEquations[Scalar.PP].Solve();
                    PressureCorrectionLoop++;
                }

                FireEvent(ContinuityComplete);
            }

            /// <summary>
            /// Inflow velocities, pressure gradient, wall values and turbulence quantities are
            /// prepared before U, V and W are solved. Magnitude and inflow velocities are then
            /// recomputed from the new velocities.
            /// </summary>
            internal void SolveMomentum()
            {
                CalcBoundaryInflowVelocities();

                UpdatePressureGradient();

                SetWallFunctions();

                if(TurbulenceModel != null)
                    TurbulenceModel.SetTurbulence();

                TransportEquations[Scalar.U].Solve();
                TransportEquations[Scalar.V].Solve();
                TransportEquations[Scalar.W].Solve();

                UpdateVelocityMagnitude();
                CalcBoundaryInflowVelocities();

                FireEvent(MomentumComplete);
            }

            /// <summary>
            /// Uses the simulation's own boundary conditions, unlike LoadTransientData, which sets
            /// wall values on the loaded octree's copies.
            /// </summary>
            internal void SetWallFunctions()
            {
                BoundaryConditions.Where(bc => bc is Wall).ToList().ForEach(bc => (bc as Wall).SetWallValues());
            }

            /// <summary>
            /// Temperature is derived from the freshly solved enthalpy. The completion event fires
            /// only when the energy equation exists, unlike the other stages.
            /// </summary>
            internal void SolveEnergy()
            {
                if(HasEnergyEquation)
                {
                    TransportEquations[Scalar.h].Solve();

                    SetTemperatureFromEnthalpy();

                    FireEvent(EnergyComplete);
                }
            }

            /// <summary>
            /// Fires TurbulenceComplete even when there is no turbulence model.
            /// </summary>
            internal void SolveTurbulence()
            {
                if(TurbulenceModel != null)
                    TurbulenceModel.SolveTurbulence();

                FireEvent(TurbulenceComplete);
            }

            internal void SolveSoot()
            {
                if (this.SootModel != null)
                    this.SootModel.Solve();

                FireEvent(SootComplete);
            }

            /// <summary>
            /// A DiscreteTransferModel is reset after each solve. The completion event fires with
            /// or without a radiation model.
            /// </summary>
            internal void SolveRadiation()
            {
                if (RadiationModel != null)
                {
                    RadiationModel.Solve();

                    if (RadiationModel is DiscreteTransferModel)
                        (RadiationModel as DiscreteTransferModel).Reset();
                }

                FireEvent(RadiationComplete);
            }

            /// <summary>
            /// The first assignment in dictionary order is the base species; it is never solved but
            /// set afterwards by SetBaseMassFractionValues. Without combustion, every other species
            /// is solved in assignment order.
            /// </summary>
            internal void SolveMassFraction()
            {
                if(MultiComponentScalarAssignments == null || MultiComponentScalarAssignments.Count == 0)
                    return;

                Scalar baseScalar = MultiComponentScalarAssignments.First().Value;

                if (!Settings.SolveCombustion || CombustionModel == null)
                {
                    foreach (KeyValuePair<Fluid, Scalar> kvp in MultiComponentScalarAssignments)
                    {
                        Scalar s = kvp.Value;
                        if (s != baseScalar) // Set everything directly
                        {
                            TransportEquations[s].Solve();
                        }
                    }
                }
                else
                {
                    // Stores mass fractions and computes reaction rates before the species solves
                    // in this branch. Fuel and oxidant are then solved, the reactant limiter
                    // applied, and products solved before the remaining species.
                    CombustionModel.StoreMassFractions();

                    CombustionModel.CalculateReactionRate(false);
                    
                    Reaction reaction = Settings.Reaction;
                    
                    // First throws if the reaction's fuel, oxidant or product fluid has no scalar
                    // assignment.
                    Scalar fuelScalar = MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(reaction.Fuel)).Value;
                    Scalar oxidantScalar = MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(reaction.Oxidant)).Value;
                    Scalar productScalar = MultiComponentScalarAssignments.First(kvp => kvp.Key.Equals(reaction.Products)).Value;

                    
                    TransportEquations[fuelScalar].Solve();
                    TransportEquations[oxidantScalar].Solve();
                    CombustionModel.ApplyReactantLimiter();
                    TransportEquations[productScalar].Solve();

                    foreach (KeyValuePair<Fluid, Scalar> kvp in MultiComponentScalarAssignments)
                    {
                        Scalar s = kvp.Value;

                        if (s != baseScalar && s != fuelScalar && s != oxidantScalar && s != productScalar) // Set everything directly
                        {
                            TransportEquations[s].Solve();
                        }
                    }
                }

                SetBaseMassFractionValues();

                FireEvent(MassFractionComplete);
            }

            /// <summary>
            /// Re-solves species mass fractions to reduce imbalance, skipping the base species and,
            /// when a reaction is set, fuel and oxidant. Products use a Gauss-Seidel solver and
            /// others use SIP with alpha 0.6.
            /// </summary>
            internal void ConvergeMassFractionImbalances()
            {
                if (MultiComponentScalarAssignments == null || MultiComponentScalarAssignments.Count == 0)
                    return;


                Scalar baseScalar = MultiComponentScalarAssignments.First().Value;
                int extend = Settings.MassFractionIterationExtension;

                // GaussSeidel, SIP or other solvers	
                IterativeSolver normalSolver = new SIP(this) { alpha = 0.6f };
                GaussSeidel directZeroSolver = new GaussSeidel(this);

                IterativeSolver solver;

                TransportEquation eq;

                bool first = true;
                foreach (KeyValuePair<Fluid, Scalar> kvp in MultiComponentScalarAssignments)
                {
                    Scalar s = kvp.Value;

                    if (s != baseScalar)
                    {
                        eq = TransportEquations[s];

                        if (Settings.Reaction != null)
                        {
                            if (kvp.Key.Equals(Settings.Reaction.Fuel) || kvp.Key.Equals(Settings.Reaction.Oxidant))
                                continue;
                            if (kvp.Key.Equals(Settings.Reaction.Products))
                                solver = directZeroSolver;
                            else
                                solver = normalSolver;
                        }
                        else
                            solver = normalSolver;

                        // Only the first solved species gets the PostIteration hook. Each
                        // iteration records imbalance data, raises ImbalanceIterationComplete and
                        // returns ImbalancesConverged(). The hook is cleared after that species.
                        if (first)
                        {
                            solver.PostIteration = () =>
                            {
                                AddImbalanceData();
                                ImbalanceIterationComplete?.Invoke(this, null);
                                return ImbalancesConverged();
                            };
                        }

                        // Setup equation with solid assignments
                        Octree.SetSolverValues(s);
                        // Coefficients are assembled in order: neighbour coefficients, boundary
                        // modifications, central coefficient, then sources.
                        eq.CalcMatrixCoefficients();
                        eq.ModifyBoundaryCoefficients();
                        eq.CalcCentralCoefficient();
                        eq.SetSourceTerms();

                        solver.Solve(null, 10);

                        // Clamp values to between 0 and 1
                        Octree.SetMinValue(0);
                        // The clamp to [0, 1] is applied to solver values before they are written
                        // back to the field and boundaries.
                        Octree.SetMaxValue(1);

                        // Apply solved values and set boundaries
                        Octree.ApplySolverValues(s);
                        eq.SetBoundaryValues();

                        if(first)
                            solver.PostIteration = null;
                        first = false;
                    }
                }

                // Once all species are updated, the base fraction and density are recomputed and a
                // final imbalance record is added.
                SetBaseMassFractionValues();
                CalcDensity();
                AddImbalanceData();
            }

        internal void Solve(Scalar s)
        {
        }

            /// <summary>
            /// Age of air restarts from zero on each call, and a new AgeOfAir equation is built
            /// every time, so no solver state carries over.
            /// </summary>
            internal void SolveAgeOfAir()
            {
                Octree.SetValues(Scalar.AgeOfAir, 0);

                // Calculate velocity boundary conditions
                CalcBoundaryInflowVelocities();

                new AgeOfAir(this, Scalar.AgeOfAir).Solve();
            }

            /// <summary>
            /// The passive scalar is solved only if it has an equation. Every adaption scalar key
            /// is expected to have one in TransportEquations.
            /// </summary>
            internal void SolveScalars()
            {
                if (TransportEquations.ContainsKey(Scalar.Passive))
                    TransportEquations[Scalar.Passive].Solve();

                if (AdaptionTransportScalars != null)
                    foreach (Scalar s in AdaptionTransportScalars.Keys)
                        TransportEquations[s].Solve();
            }


        #endregion

    }
}

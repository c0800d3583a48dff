/*
 * Merges selected parts of a separately loaded project into the current CFD project once the
 * background load has finished, or shows the load error if the load failed.
 * ImportinFlux_WorkCompleted goes through the options in ImportOptions in a fixed order: geometry,
 * inflows, fluids, monitor points, lines, regions and surfaces, porous regions, then cameras. It
 * renames incoming items so their names don't clash, gives clashing monitors new IDs and folds
 * their groups into existing groups of the same name. Inflow name conflicts are settled by asking
 * the user, which may collect dispersion simulations to reset. FinalizeWorkCompleted then drops
 * ImportOptions and MergeProject and refreshes the viewport, and only after that are the collected
 * simulations reset.
 */
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.UserInterface;
using Insight.ViewModels;
using InFlux;
using LiveCharts.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using MoreLinq;

namespace Insight.CFD
{
    public abstract partial class CFDProject : Project, System.Runtime.Serialization.IDeserializationCallback
    {
        #region Save/Open

        /// <summary>
        /// Runs when the merge load completes; error holds the load failure, if any. On failure
        /// nothing is merged. The finish block runs on both paths unless an inflow conflict prompt
        /// ends the method early.
        /// </summary>
        private void ImportinFlux_WorkCompleted()
        {
            // Declared outside the branches so the finish block can reset the simulations
            // collected while replacing inflows. It stays empty on the error path and when no
            // reset is accepted.
            var resetSims = new List<CFDSimulationWrapper>();
            if (error == null)
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                // Typed view of the loaded project, read by the inflow, fluid, monitor, porous
                // region and camera sections. MergeGeometry reads MergeProject directly instead.
                var mergeProj = MergeProject as InFlux.Project;
                #region Geometry

                if (ImportOptions.MergeGeometry)
                {
                    MergeGeometry();
                    // Runs for every monitor in the current project, even when MergeGeometry
                    // returned early because the merge project held no geometry.
                    AllMonitors.ForEach(m => { m.HandleChangeToPoint(); });
                }

                #endregion

                #region Inflows

                if (ImportOptions.MergeInflows)
                {
                    if (mergeProj.Inflows.Count == 0)
                    {
                        InsightApp.IssueInfo("'Inflows' was selected to be merged into the current project, but there are no inflows in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        #region Check Conditions
                        // Working list of merge inflows to add as new entries. Conflicting ones
                        // are removed from it whatever the user answers, so they can only enter
                        // the project by replacement.
                        var mergeInflows = mergeProj.AllInflows.ToList();
                        //get all inflows with same name as an existing one in the current project
                        var sameName = mergeProj.AllInflows.Where(inf => Inflows.Any(i => i.Name == inf.Name)).ToList();
                        if (sameName.Count > 0)
                        {
                            // Yes replaces same-named current inflows with the merge ones. No
                            // keeps the current ones and drops the conflicting merge inflows. Any
                            // other result leaves the method at once, so no later section and no
                            // finish block runs.
                            var r = InsightApp.IssueYesNoQuestion($"{sameName.Count} inflow{(sameName.Count > 1 ? "s" : "")} in the merge project {(sameName.Count > 1 ? "have" : "has")} the same name as inflows in the main project.\n\nWould you like to replace the inflows in the current project with the ones in the merge project?", "Inflow Conflict");
                            if(r== MessageBoxResult.Yes)
                            {
                                //remove inflows being replaced from the list of inflows being merged
                                mergeInflows = mergeInflows.Except(sameName).ToList();
                                //get all merge inflows with the same name as an inflow in the current project but different conditions
                                var sameNameDifferentConditions = sameName.Where(inf => Inflows.Any(i => i.Name == inf.Name && !i.HasSameConditionsAs(inf))).ToList();
                                //merge inflows that replace inflows in the current project
                                var toReplace = sameName.ToList();
                                //check if any sims will be reset
                                var resetSimInflows = Inflows.Where(i => sameNameDifferentConditions.Any(inf => inf.Name == i.Name)).ToList();
                                // resetSimInflows holds current inflows whose same-named
                                // replacement has different conditions. The warning appears only
                                // if at least one of them is InUse; when none is, their linked
                                // simulations are still queued for reset below.
                                if (resetSimInflows.Any(inf => inf.InUse ))
                                {
                                    r = InsightApp.IssueYesNoWarning("Some of the merged inflows have different conditions from the inflows currently used by dispersion simulations. Merging these inflows will cause the associated simulations to be reset.\n\nInclude these inflows in the merge anyway?", "Reset Warning");
                                    // Cancel again ends the method without the finish block. Any
                                    // other non-Yes answer keeps only replacements that don't
                                    // change conditions. E.g. with conflicts A and B where A's
                                    // conditions differ, toReplace becomes {B}, and A is neither
                                    // replaced nor added because it was already removed from
                                    // mergeInflows.
                                    if (r == MessageBoxResult.Cancel) return;
                                    else if (r != MessageBoxResult.Yes)
                                    {
                                        toReplace = toReplace.Where(inf => !resetSimInflows.Any(i => i.Name == inf.Name)).ToList();
                                        resetSimInflows = new List<Inflow>();
                                    }
                                }
                                // A simulation linked to several reset inflows is added once per
                                // inflow. Distinct leaves one entry, so a simulation linked to
                                // both A and B is reset once.
                                resetSimInflows.ForEach(i => { resetSims.AddRange(i.LinkedSimulations); });
                                resetSims = resetSims.Distinct().ToList();
                                //replace the inflows
                                foreach (var inflow in toReplace)
                                {
                                    var old = Inflows.FirstOrDefault(inf => inf.Name == inflow.Name);
                                    if (old != null)
                                    {
                                        // The merge inflow takes old's place in the project list
                                        // and in both inflow lists of every simulation linked to
                                        // old. Those simulations therefore refer to the merged
                                        // object afterwards.
                                        Utilities.Replace<Inflow>(Inflows, old, inflow);
                                        foreach (var csw in old.LinkedSimulations)
                                        {
                                            Utilities.Replace<Inflow>(csw.Inflows, old, inflow);
                                            Utilities.Replace<Inflow>(csw.OctreeSettings.Inflows, old, inflow);
                                        }
                                    }
                                }
                            }
                            else if (r == MessageBoxResult.No)
                            {
                                mergeInflows = mergeInflows.Except(sameName).ToList();
                            }
                            else return;
                        }
                        #endregion
                        #region Rename
                        // Only inflows added as new entries are renamed. Each is checked against
                        // the current names, which by now include any replacements.
                        mergeInflows.ForEach(d => { d.Name = Utilities.MakeNameUnique(d.Name, Inflows.Select(dd => dd.Name).ToList()); });
                        #endregion
                        #region Merge
                        // Fluids are gathered from every merge inflow, including conflicting ones
                        // that were dropped. They are added to the fluid database before the
                        // inflows themselves.
                        var fluids = new List<Fluid>();
                        foreach(var i in mergeProj.AllInflows)
                            fluids.AddRange(i.GetAllFluids(true));
                        FluidDatabase.Add(fluids);
                        Inflows.AddRange(mergeInflows);
                        // HVAC items from the merge project are added whatever the conflict
                        // answers were.
                        HVAC.AddRange(mergeProj.HVAC);
                        // Run on the merge inflows now in the project, since replacements were put
                        // in by Replace rather than by AddRange.
                        mergeProj.AllInflows.Where(m => Inflows.Contains(m) || HVAC.Contains(m)).ForEach(m => { m.AddEntitiesAfterDeserialization(); });
                        #endregion
                    }
                }

                #endregion

                #region Fluids

                // Adds the merge project's whole fluid database, separately from the fluids
                // already added with inflows.
                if (ImportOptions.MergeFluids)
                {
                    FluidDatabase.Add(mergeProj.FluidDatabase);
                }

                #endregion

                #region Monitor Points

                if (ImportOptions.MergeMonitorPoints)
                {
                    if (mergeProj.MonitorPoints.Count == 0)
                    {
                        InsightApp.IssueInfo("'Monitor Points' was selected to be merged into the current project, but there are no monitor points in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        // Names are made unique against the current monitor points. CheckIDs must
                        // run before AddRange: once the merged points are in the project's lists,
                        // any that AllMonitors returns would match their own IDs and get new ones.
                        // IDs are also settled before AddToDb writes the monitors.
                        mergeProj.MonitorPoints.ToList().ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, MonitorPoints.Select(dd => dd.Name).ToList()); });
                        CheckIDs(mergeProj.MonitorPoints);

                        MonitorPoints.AddRange(mergeProj.MonitorPoints);
                        Monitor.AddToDb(mergeProj.MonitorPoints.ToList());
                        // AddAllEntitiesAfterDeserialization runs once for the whole list here.
                        // Lines and regions below complete deserialization one monitor at a time
                        // instead.
                        MonitorPoint.AddAllEntitiesAfterDeserialization(mergeProj.MonitorPoints.ToList());
                        mergeProj.MonitorPoints.ForEach(m => { m.HandleChangeToPoint(); });
                        MergeGroups(mergeProj.MonitorPoints.ToList<Monitor>());
                        Monitor.UpdateActiveWindows(mergeProj.MonitorPoints.ToList<Monitor>(), add: true);
                    }
                }

                #endregion

                #region Monitor Lines

                if (ImportOptions.MergeMonitorLines)
                {
                    if (mergeProj.MonitorLines.Count == 0)
                    {
                        InsightApp.IssueInfo("'Monitor Lines' was selected to be merged into the current project, but there are no monitor lines in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        // Follows the same rename, ID check and add order as the monitor points.
                        mergeProj.MonitorLines.ToList().ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, MonitorLines.Select(dd => dd.Name).ToList()); });
                        CheckIDs(mergeProj.MonitorLines);

                        MonitorLines.AddRange(mergeProj.MonitorLines);
                        Monitor.AddToDb(mergeProj.MonitorLines.ToList());
                        // Each line completes its deserialization before HandleChangeToPoint is
                        // called on it.
                        mergeProj.MonitorLines.ForEach(m => { m.CompleteDeserialization(); m.HandleChangeToPoint(); });
                        MergeGroups(mergeProj.MonitorLines.ToList<Monitor>());
                        Monitor.UpdateActiveWindows(mergeProj.MonitorLines.ToList<Monitor>(), add: true);
                    }
                }

                #endregion

                #region Monitor Regions

                if (ImportOptions.MergeMonitorRegions)
                {
                    if (mergeProj.MonitorRegions.Count == 0)
                    {
                        InsightApp.IssueInfo("'Monitor Regions' was selected to be merged into the current project, but there are no monitor regions in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        // Same steps and order as the monitor lines, applied to regions.
                        mergeProj.MonitorRegions.ToList().ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, MonitorRegions.Select(dd => dd.Name).ToList()); });
                        CheckIDs(mergeProj.MonitorRegions);

                        MonitorRegions.AddRange(mergeProj.MonitorRegions);
                        Monitor.AddToDb(mergeProj.MonitorRegions.ToList());
                        mergeProj.MonitorRegions.ForEach(m => { m.CompleteDeserialization(); m.HandleChangeToPoint(); });
                        MergeGroups(mergeProj.MonitorRegions.ToList<Monitor>());
                        Monitor.UpdateActiveWindows(mergeProj.MonitorRegions.ToList<Monitor>(), add: true);
                    }
                }

                #endregion

                #region Porous Regions

                if (ImportOptions.MergePorousRegions)
                {
                    if (mergeProj.PorousRegions.Count == 0)
                    {
                        InsightApp.IssueInfo(
                            "'Porous Regions' was selected to be merged into the current project, but there are no porous regions in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        // Names are made unique against PorousRegions, but the regions are added
                        // to InFlux.Project.Current.PorousRegions. No ID check or group merge is
                        // done for them.
                        mergeProj.PorousRegions.ToList().ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, PorousRegions.Select(dd => dd.Name).ToList()); });

                        InFlux.Project.Current.PorousRegions.AddRange(mergeProj.PorousRegions);
                        mergeProj.PorousRegions.ForEach(m => { m.CompleteDeserialization(); });
                    }
                }

                #endregion

                #region Radiometers

                if (ImportOptions.MergeMonitorSurfaces)
                {
                    if (mergeProj.MonitorSurfaces.Count == 0)
                    {
                        InsightApp.IssueInfo(
                            "'MonitorSurfaces' was selected to be merged into the current project, but there are no radiometers in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        // Monitor surfaces go through the same rename, ID check, database and
                        // group steps, in the same order, as the monitor points.
                        mergeProj.MonitorSurfaces.ToList().ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, MonitorSurfaces.Select(dd => dd.Name).ToList()); });
                        CheckIDs(mergeProj.MonitorSurfaces);

                        MonitorSurfaces.AddRange(mergeProj.MonitorSurfaces);
                        Monitor.AddToDb(mergeProj.MonitorSurfaces.ToList());
                        MonitorSurface.AddAllEntitiesAfterDeserialization(mergeProj.MonitorSurfaces.ToList());
                        mergeProj.MonitorSurfaces.ForEach(m => { m.HandleChangeToPoint(); });
                        MergeGroups(mergeProj.MonitorSurfaces.ToList<Monitor>());
                        Monitor.UpdateActiveWindows(mergeProj.MonitorSurfaces.ToList<Monitor>(), add: true);
                    }
                }
                #endregion

                #region Cameras

                if (ImportOptions.MergeCameras)
                {
                    // All is true on an empty list, so a merge project with no cameras at all also
                    // gets this message.
                    if (mergeProj.CameraList.All(c => !c.CanDelete))
                    {
                        InsightApp.IssueInfo(
                            "'Cameras' was selected to be merged into the current project, but there are no user-defined cameras in the selected .ifx project file.", "Merge Information");
                    }
                    else
                    {
                        //Get all cameras in merge project that can be deleted (user-defined) and that aren't in the current project
                        var toMerge = mergeProj.CameraList.Where(c => c.CanDelete && !CameraList.Any(pc => pc.Equals(c))).ToList();
                        // Cameras equal to one already in the current project are skipped, so
                        // toMerge may be empty and nothing is added. The rest are renamed against
                        // the current camera names before adding.
                        toMerge.ForEach(d => { d.Name = Insight.Common.Utilities.MakeNameUnique(d.Name, CameraList.Select(dd => dd.Name).ToList(),true); });                        
                        CameraList.AddRange(toMerge);
                    }
                }

                #endregion
                
                // Reached after every selected section has run; the early returns in the inflow
                // section never get here.
                InsightApp.Current.NotificationWindow.HideWindow("Merge Complete", true, 1);
            }
            else
            {
                InsightApp.Current.NotificationWindow.HideWindowNow();
                // The dialog is modal. error is cleared afterwards so the next completion does not
                // find this failure and take the error path again.
                var exceptionWindow = new ExceptionWindow(error, false, "Project loading failed");
                exceptionWindow.ShowDialog();
                error = null;
            }

            #region Finish
            // Resets happen only after ImportOptions and MergeProject are cleared and the viewport
            // refreshed. They depend only on the local resetSims list.
            FinalizeWorkCompleted();
            if (resetSims.Count > 0)
            {
                CFDSimulationWrapper.Reset(resetSims);
            }
            #endregion
        }

        /// <summary>
        /// Gives every geometry item of the merge project a name unique against the current
        /// geometry, shows a progress message, then calls AddEntitiesAfterDeserialization on each.
        /// With no geometry it only informs the user and returns.
        /// </summary>
        private void MergeGeometry()
        {
            if (MergeProject.Geometry.Count == 0)
            {
                InsightApp.IssueInfo("'Geometry' was selected to be merged into the current project, but there is no geometry in the selected project file.", "Merge Information");
                return;
            }
            #region Rename
            MergeProject.Geometry.ForEach(g => { g.Name = Insight.Common.Utilities.MakeNameUnique(g.Name, Geometry.Select(gg => gg.Name).ToList()); });
            #endregion
            #region Merge
            InsightApp.Current.NotificationWindow.UpdateText("Adding Geometry...");
            foreach (var geo in MergeProject.Geometry)
                geo.AddEntitiesAfterDeserialization();
            #endregion
        }

        /// <summary>
        /// Folds the groups of merged monitors into the project. For each distinct group, if a
        /// current group has the same name the monitors are moved onto that existing object;
        /// otherwise the group itself is added. E.g. merged monitors in group 'Roof' join the
        /// project's existing 'Roof', so MonitorGroups gets no duplicate.
        /// </summary>
        private void MergeGroups(List<Monitor> monitors)
        {
            MonitorGroup equivalent;
            foreach (var group in monitors.Select(m => m.Group).Distinct().ToList())
            {
                equivalent = MonitorGroups.FirstOrDefault(g => g.Name == group.Name);
                if (equivalent != null)
                {
                    monitors.Where(m => m.Group == group).ToList().ForEach(m => { m.Group = equivalent; });
                }
                else
                    MonitorGroups.Add(group);
            }
        }

        /// <summary>
        /// Gives a new GUID to each new monitor whose ID already appears among AllMonitors. IDs are
        /// compared only with the current project, not among the new monitors themselves, so it
        /// must be called before those monitors join the project's lists.
        /// </summary>
        private void CheckIDs<T>(System.Collections.Generic.IList<T> newMonitors) where T : Monitor
        {
            var allIDs = AllMonitors.Select(m => m.ID).ToList();
            newMonitors.Where(m => allIDs.Contains(m.ID)).ToList().ForEach(m => { m.SetNewGuid(); });
        }

        /// <summary>
        /// Clears the merge state so MergeProject and ImportOptions can't be read again, then fits
        /// the viewport and redraws the display objects. It runs on both the success and the error
        /// path.
        /// </summary>
        void FinalizeWorkCompleted()
        {
            ImportOptions = null;
            MergeProject = null;

            AppViewModel.Viewport.ZoomFit();
            AppViewModel.Viewport.ZoomFit();
            NotifyDisplayObjectsChanged(true);
            AppViewModel.InvalidateViewport(false);
        }

        #endregion
    }
}

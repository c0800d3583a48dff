/*
 * Event handlers for the main window's menus, context menus and 3D viewport, all acting on the
 * shared current project through Project.Current and CFDProject.CurrentCFDProject. Most analysis
 * handlers run an ordered chain of checks on simulations and monitors, report only the first one
 * that fails through InsightApp.IssueInfo, and open a non-modal window only when every check
 * passes. The sort handlers replace a project collection with a new name-ordered
 * ObservableCollection and then call NotifyDisplayObjectsChanged(true). The reset handlers build a
 * list of simulation wrappers, ask for confirmation, and hand the list to
 * CFDSimulationWrapper.Reset.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Export;
using Insight.Risk;
using Insight.UserInterface;
using Insight.UserInterface.RiskAnalysis;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using devDept.Eyeshot.Entities;
using Insight.AutoUpdating;
using Insight.CFD.UserInterface;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for InfluxUI.xaml
    /// </summary>
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region Ventilation Menu

        /// <summary>
        /// Event handler for when the selection of the AddItemViewModel combobox is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_AddItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on the very first selection, so there is then no preview to
            // hide. Both removed and added items are cast to KeyValuePair<AddItemType, string>, so
            // the combobox items must have exactly that type or the cast throws. The preview
            // checkbox stays checked only when the new selection is the Inflow type; an empty or
            // null selection, or any other type, clears it.
            if (e.RemovedItems.Count > 0)
            {
                // Remove the preview of the previous item to add if there is one
                ShowPreview(false, ((KeyValuePair<AddItemViewModel.AddItemType, string>)e.RemovedItems[0]).Key);

                // If the preview wasn't selected we should uncheck it
                if (e.AddedItems == null || e.AddedItems.Count == 0 || ((KeyValuePair<AddItemViewModel.AddItemType, string>)e.AddedItems[0]).Key != AddItemViewModel.AddItemType.Inflow)
                    checkBoxAddItemPreview.IsChecked = false;
            }
        }


        #endregion

        /// <summary>
        /// Hands straight to the geometry project's AddToProject, with no checks of project state
        /// here.
        /// </summary>
        private void addGeometryToProject_Click(object sender, RoutedEventArgs e)
        {
            Project.Current.GeometryProject.AddToProject();
        }


        #region Eyeshot Menu

        /// <summary>
        /// Handler for the mouse click on the viewport.
        /// Right mouse button to pop up the viewport context menu
        /// </summary>
        private void EyeshotViewport_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only the right button opens the context menu; every other button passes through this
            // handler with no effect.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
                EyeshotContextMenu.IsOpen = true;
        }

        /// <summary>
        /// WPF reports a pressed Alt as Key.System and puts the real key in SystemKey, which is why
        /// SystemKey is compared with LeftAlt here. A right Alt or an Alt released outside
        /// equipment selection is not handled, so it keeps its normal menu behaviour.
        /// </summary>
        private void influxUI_KeyUp(object sender, KeyEventArgs e)
        {
            // Only do this menu if using  the eyeshot viewport and if the menu has been activated by mouseover
            if (EyeshotViewport.InEquipmentSelection && e.SystemKey == Key.LeftAlt) // detect 'ALT' on key up
            {
                // Focus moves to the viewport before the key is forwarded, so the viewport and not
                // the menu owns keyboard focus when it processes the Alt release.
                EyeshotViewport.Focus();
                // The viewport takes Windows Forms key arguments, so a new Forms KeyEventArgs
                // carrying Keys.Alt is built instead of passing the WPF event on.
                EyeshotViewport.AltKeyUp(new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Alt));
                e.Handled = true;    // stop focus back to menu item
            }
        }
        #endregion

        #region Simulations Menu



        #endregion

        #region Analysis Menu

        #endregion


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged, so that bindings on this control can
        /// subscribe to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Closes whichever popup raised the mouse-up, so a click anywhere inside it dismisses it.
        /// The 'as' cast with a null check makes the handler do nothing for a sender that is not a
        /// Popup.
        /// </summary>
        private void popup_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Popup popup=sender as Popup;
            if(popup!=null)
            popup.IsOpen = false;
        }

        /// <summary>
        /// Clearing the selection after every mouse-up leaves the list with no selected item. A
        /// later click on the same item is then a new selection rather than a repeat of the current
        /// one.
        /// </summary>
        private void listbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).UnselectAll();
        }

        /// <summary>
        /// Opens the fluid database viewer non-modally; the constructor argument false is passed as
        /// it stands.
        /// </summary>
        private void buttonFluidsDatabase_Click(object sender, RoutedEventArgs e)
        {
            FluidDatabaseViewer db = new FluidDatabaseViewer(false);
            db.Show();
        }

        /// <summary>
        /// The checks run in a fixed order and only the first failure is reported. For example, a
        /// project with two ventilation simulations, neither complete and no monitor regions, gets
        /// only the "none complete" message. The window opens only when at least one simulation is
        /// complete and at least one monitor region exists.
        /// </summary>
        private void ventilationAnalysis_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.VentilationSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add ventilation simulations to view the ventilation analysis.", "Add Ventilation");
            }
            else if (!Project.Current.VentilationSimulations.Any(s => s.IsComplete))
            {
                InsightApp.IssueInfo("There are no ventilation simulations that are complete.", "Ventilation Analysis");
            }
            else if (Project.Current.MonitorRegions.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitor regions in the project", "Ventilation Analysis");
            }
            else
            {
                VentilationAnalysisWindow va = new VentilationAnalysisWindow();
                va.Show();
            }
        }

        /// <summary>
        /// Same order of checks as the ventilation analysis, but over the combined fire and
        /// dispersion collection of CFDProject.CurrentCFDProject. Monitor regions are still read
        /// from Project.Current.
        /// </summary>
        private void cloudAnalysis_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject.FireAndInflowSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add dispersion or fire simulations to view the cloud volume analysis.", "Volume Analysis");
            }
            else if (!CFDProject.CurrentCFDProject.FireAndInflowSimulations.Any(s => s.IsComplete))
            {
                InsightApp.IssueInfo("There are no dispersion or fire simulations that are complete.", "Volume Analysis");
            }
            else if (Project.Current.MonitorRegions.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitor regions in the project", "Volume Analysis");
            }
            else
            {
                GasCloudAnalysis gca = new GasCloudAnalysis();
                gca.Show();
            }
        }

        /// <summary>
        /// Restricted to fire simulations only, and it requires monitor surfaces rather than
        /// monitor regions before the surface window opens.
        /// </summary>
        private void surfaceHeatFluxAnalysis_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject.FireSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add fire simulations to view the surface heat flux analysis.", "Surface Analysis");
            }
            else if (!CFDProject.CurrentCFDProject.FireSimulations.Any(s => s.IsComplete))
            {
                InsightApp.IssueInfo("There are no fire simulations that are complete.", "Surface Analysis");
            }
            else if (Project.Current.MonitorSurfaces.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitor surfaces in the project", "Surface Analysis");
            }
            else
            {
                MonitorSurfaceWindow msw = new MonitorSurfaceWindow();
                msw.Show();
            }
        }

        /// <summary>
        /// Five checks in order: simulations exist, at least one is complete, monitors exist, at
        /// least one monitor has the DataCollection purpose, and at least one simulation has a
        /// frequency. The last check passes if any single simulation has ScenarioFrequency.Value
        /// above zero. With frequencies 0, 0 and 1e-4 the window opens.
        /// </summary>
        private void monitorExceedanceCurves_Click(object sender, RoutedEventArgs e)
        {
            if (CFDProject.CurrentCFDProject.FireAndInflowSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add fire and dispersion simulations to view the exceedance curves.", "Monitor Exceedance");
            }
            else if (CFDProject.CurrentCFDProject.FireAndInflowSimulations.Count(w => w.IsComplete) == 0)
            {
                InsightApp.IssueInfo("There are no fire and dispersion simulations that are complete.", "Monitor Exceedance");
            }
            else if (CFDProject.CurrentCFDProject.AllMonitors.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitors in the project.", "Monitor Exceedance");
            }
            else if (CFDProject.CurrentCFDProject.AllMonitors.Count(m => m.Purpose == MonitorPurpose.DataCollection) == 0)
            {
                InsightApp.IssueInfo("There are no monitors in the project that are set for data collection.", "Monitor Exceedance");
            }
            else if (!Project.Current.FireAndInflowSimulations.Any(w => w.ScenarioFrequency.Value > 0))
            {
                InsightApp.IssueInfo("The simulations do not have frequencies assigned to them." +
                    "\n\nPlease use the Risk Manager to assign frequencies.", "Monitor Exceedance");
            }
            else
            {
                MonitorExceedanceWindow me = new MonitorExceedanceWindow();
                me.Show();
            }
        }

        /// <summary>
        /// This handler and the next two differ only in the ColorStyle they pass to
        /// SetAllColorMethodsTo.
        /// </summary>
        private void menuItemSetDefaultColorMapForAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllColorMethodsTo(Insight.PostProcessing.ColorStyle.DefaultColorMap);
        }

        private void menuItemSetColorMapForAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllColorMethodsTo(Insight.PostProcessing.ColorStyle.ColorMap);
        }

        private void menuItemSetConstantColorForAll_Click(object sender, RoutedEventArgs e)
        {
            SetAllColorMethodsTo(Insight.PostProcessing.ColorStyle.Constant);
        }

        /// <summary>
        /// Sets the color style of all CFD visuals
        /// </summary>
        /// <param name="style"></param>
        private void SetAllColorMethodsTo(Insight.PostProcessing.ColorStyle style)
        {
            // Assigns the style to every visual in AllCFDVisuals, including those that already
            // have it; an empty collection makes this a no-op.
            foreach (CFDVisual visual in Project.Current.AllCFDVisuals)
                visual.ColorMethod = style;
        }

        /// <summary>
        /// Each failed check returns early, so the window is created only after simulations exist,
        /// at least one is complete and at least one monitor point exists.
        /// </summary>
        private void monitorPoint_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.AllSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add simulations to the project to view the monitor point data.", "Add Simulations");
                return;
            }
            else if (Project.Current.AllCompletedSimulations.Count == 0)
            {
                InsightApp.IssueInfo("There are no simulations that are complete." +
                    "\n\nPlease wait for the simulations to complete to view the monitor point data", "Monitor Point Analysis");
                return;
            }
            else if (Project.Current.MonitorPoints.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitor points in the project", "Monitor Point Analysis");
                return;
            }

            MonitorPointWindow mpw = new MonitorPointWindow();
            mpw.Show();
        }

        /// <summary>
        /// Mirrors the monitor point handler, but the final check is on monitor lines before
        /// MonitorLineWindow opens.
        /// </summary>
        private void monitorLine_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.AllSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add simulations to the project to view the monitor lnie data.", "Add Simulations");
                return;
            }
            else if (Project.Current.AllCompletedSimulations.Count == 0)
            {
                InsightApp.IssueInfo("There are no simulations that are complete." +
                    "\n\nPlease wait for the simulations to complete to view the monitor line data", "Monitor Line Analysis");
                return;
            }
            else if (Project.Current.MonitorLines.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitor lines in the project", "Monitor Line Analysis");
                return;
            }

            MonitorLineWindow mlw = new MonitorLineWindow();
            mlw.Show();
        }

        /// <summary>
        /// Requires at least one simulation. The early return guarantees that index 0 below exists.
        /// </summary>
        private void simulationMonitor_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.AllSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Please add simulations to the project to view the simulation monitor.", "Simulation Monitor");
                return;
            }

            // Picks the simulation to show by priority: the first one whose status has the Running
            // flag, otherwise the first with Initializing, otherwise the first in the list.
            // HasFlag means a status that combines Running with other flags still counts. Wrappers
            // without a Simulation are skipped in both searches.
            CFDSimulationWrapper runningSim = Project.Current.AllSimulations.FirstOrDefault(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Running));

            if (runningSim == null)
            {
                runningSim = Project.Current.AllSimulations.FirstOrDefault(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Initializing));
            }

            if (runningSim == null)
            {
                // Last fallback, taken regardless of the simulation's status; the count check at
                // the top keeps this index in range.
                runningSim = Project.Current.AllSimulations[0];
            }

            // Opens the chosen simulation in the controller, passing null as the argument.
            runningSim.ViewInController(null);
        }
        #region Global Site Settings

        /// <summary>
        /// Opens the ground level selector non-modally.
        /// </summary>
        private void setGroundLevel_Click(object sender, RoutedEventArgs e)
        {
            SiteGroundLevelSelector gls = new SiteGroundLevelSelector();
            gls.Show();
        }

        /// <summary>
        /// Opens the solar intensity selector non-modally.
        /// </summary>
        private void setSolarIntensity_Click(object sender, RoutedEventArgs e)
        {
            SolarIntensitySelector selector = new SolarIntensitySelector();
            selector.Show();
        }

        #endregion

        /// <summary>
        /// Opens the import window with a null constructor argument.
        /// </summary>
        private void menuItemImportDetect3D_Click(object sender, RoutedEventArgs e)
        {
            Detect3DImportWindow d3d = new Detect3DImportWindow(null);
            d3d.Show();
        }

        /// <summary>
        /// Batch output needs at least one completed simulation across the whole project; otherwise
        /// it reports this and the window does not open.
        /// </summary>
        private void batchImageOutput_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.AllCompletedSimulations.Count == 0)
            {
                InsightApp.IssueInfo("There are no completed simulations for batch image output.", "Batch Output");
                return;
            }

            BatchImageOutput bio = new BatchImageOutput();
            bio.Show();
        }

        /// <summary>
        /// Only a Yes answer proceeds; any other answer leaves the application running.
        /// </summary>
        private void buttonAppUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (InsightApp.IssueYesNoQuestion("Update in:Flux to the latest version now?", "Update") == MessageBoxResult.Yes)
            {
                // The install flag is set before ExitApplication is called, so it is already in
                // place while the application shuts down.
                Updater.Singleton.ShouldInstallUpdate = true;
                ExitApplication(null);
            }
        }
        /// <summary>
        /// OrderBy is deferred and runs when the new collection is built, using the default
        /// culture-sensitive string comparer. The sort is stable, so equal names keep their
        /// relative order. Because the property is given a new collection instead of being sorted
        /// in place, anything still holding the old instance keeps the old order, which is why the
        /// display is refreshed afterwards.
        /// </summary>
        private void ctxMenuInflowsSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.Inflows.OrderBy(d => d.Name);

            // Order the Boundary conditions alphabetically:
            Project.Current.Inflows = new ObservableCollection<Insight.CFD.Inflow>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Same pattern as the inflow sort; the HVAC items are rebuilt into an ObservableCollection
        /// of Inflow.
        /// </summary>
        private void ctxMenuHVACSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.HVAC.OrderBy(d => d.Name);

            // Order the Boundary conditions alphabetically:
            Project.Current.HVAC = new ObservableCollection<Insight.CFD.Inflow>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Same replace-and-refresh pattern, applied to the leak groups.
        /// </summary>
        private void ctxMenuLeakGroupsSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.LeakGroups.OrderBy(d => d.Name);

            // Order the Boundary conditions alphabetically:
            Project.Current.LeakGroups = new ObservableCollection<Insight.CFD.LeakGroup>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Same replace-and-refresh pattern, applied to the monitor groups.
        /// </summary>
        private void ctxMenuMonitorGroupsSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.MonitorGroups.OrderBy(d => d.Name);

            // Order the Boundary conditions alphabetically:
            Project.Current.MonitorGroups = new ObservableCollection<Insight.CFD.PostProcessing.MonitorGroup>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Simulations are ordered by SimulationName rather than Name; otherwise this is the same
        /// replace-and-refresh pattern.
        /// </summary>
        private void ctxMenuVentilationSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.VentilationSimulations.OrderBy(d => d.SimulationName);

            // Order the Boundary conditions alphabetically:
            Project.Current.VentilationSimulations = new ObservableCollection<Insight.CFD.CFDSimulationWrapper>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Orders dispersion simulations by SimulationName, then replaces the collection and
        /// refreshes.
        /// </summary>
        private void ctxMenuDispersionSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.InflowSimulations.OrderBy(d => d.SimulationName);

            // Order the Boundary conditions alphabetically:
            Project.Current.InflowSimulations = new ObservableCollection<Insight.CFD.InflowSimulation>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Orders fire simulations by SimulationName, then replaces the collection and refreshes.
        /// </summary>
        private void ctxMenuFireSortAlphabetically_Click(object sender, RoutedEventArgs e)
        {
            var orderedBC = Project.Current.FireSimulations.OrderBy(d => d.SimulationName);

            // Order the Boundary conditions alphabetically:
            Project.Current.FireSimulations = new ObservableCollection<Insight.CFD.FireSimulation>(orderedBC);

            // Redisplay everything
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        /// <summary>
        /// Opens a new RiskManager window non-modally, with no checks of project state.
        /// </summary>
        private void riskManager_Click(object sender, RoutedEventArgs e)
        {
            RiskManager rm = new RiskManager();

            rm.Show();
        }

        private void ctxMenuOpenGasDetectorOptimization_Click(object sender, RoutedEventArgs e)
        {
            // The risk analysis comes from the clicked menu item's DataContext. If that context is
            // not a RiskAnalysis, the handler does nothing and shows no message.
            Insight.Risk.RiskAnalysis riskAnalysis = (sender as MenuItem).DataContext as Insight.Risk.RiskAnalysis;

            if (riskAnalysis != null)
            {
                // Optimization windows that are already open are closed first, so only one remains
                // open, bound to the analysis just chosen.
                if (riskAnalysis.CanRunGasDetectorOptimization)
                {
                    // close all other windows of the same vein
                    foreach (var window in System.Windows.Application.Current.Windows.OfType<GasDetectorOptimization>())
                    {
                        window.Close();
                    }

                    // The new window is built for the clicked risk analysis.
                    GasDetectorOptimization gdo = new GasDetectorOptimization(riskAnalysis);

                    gdo.Show();
                }
                else
                {
                    InsightApp.IssueInfo("Gas detector optimization cannot be run on this risk analysis." +
                        "\n\nThis may be due to the variable for the analysis not being applicable to gas detection.",
                        "Gas Detector Optimization");
                }
            }
        }

        /// <summary>
        /// The prompt appears only when there are dispersion simulations and at least one has the
        /// Initialized flag; otherwise the click does nothing silently. Once confirmed, every
        /// dispersion simulation is passed to Reset, including ones that were never initialized.
        /// </summary>
        private void ctxMenuDispersionResetAll_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.InflowSimulations.Count > 0)
            {
                if (Project.Current.InflowSimulations.Any(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Initialized)))
                {
                    var result = InsightApp.IssueYesNoCancelWarning("This will reset all dispersion simulations in the current project.\n\nContinue?",
                        "Reset All warning");

                    // No and Cancel both leave the simulations untouched; only Yes resets them.
                    if (result == MessageBoxResult.Yes)
                    {
                        CFDSimulationWrapper.Reset(Project.Current.InflowSimulations.ToList<CFDSimulationWrapper>());
                    }
                }
            }
        }

        private void ctxMenuDispersionResetAllCrashed_Click(object sender, RoutedEventArgs e)
        {
            // Only wrappers that are both accessible to the project and crashed are collected. The
            // list is materialized so that its count and its contents match what is reset.
            var crashedSims = CFDProject.CurrentCFDProject.InflowSimulations.Where(w => w.AccessibleToProject && w.IsCrashed).ToList<CFDSimulationWrapper>();

            if (crashedSims.Count == 0)
            {
                InsightApp.IssueInfo("There are no crashed dispersion simulations in the current project", "Reset Simulations");
            }
            else
            {
                var result = InsightApp.IssueYesNoCancelWarning("This will reset all crashed dispersion simulations in the current project.\n\nContinue?",
                    "Reset All Crashed Warning");

                if (result == MessageBoxResult.Yes)
                {
                    CFDSimulationWrapper.Reset(crashedSims);
                }
            }

        }

        /// <summary>
        /// Fire counterpart of the dispersion reset: it prompts only if some fire simulation is
        /// initialized, then resets the whole fire list.
        /// </summary>
        private void ctxMenuFireResetAll_Click(object sender, RoutedEventArgs e)
        {
            if (Project.Current.FireSimulations.Count > 0)
            {
                if (Project.Current.FireSimulations.Any(w => w.Simulation != null && w.Simulation.Status.HasFlag(SimulationStatus.Initialized)))
                {
                    var result = InsightApp.IssueYesNoCancelWarning("This will reset all fire simulations in the current project.\n\nContinue?",
                        "Reset All warning");

                    if (result == MessageBoxResult.Yes)
                    {
                        CFDSimulationWrapper.Reset(Project.Current.FireSimulations.ToList<CFDSimulationWrapper>());
                    }
                }
            }
        }

        private void ctxMenuFireResetAllCrashed_Click(object sender, RoutedEventArgs e)
        {
            // Collects the fire simulations that are both accessible to the project and crashed;
            // an empty result is reported and nothing is reset.
            var crashedSims = CFDProject.CurrentCFDProject.FireSimulations.Where(w => w.AccessibleToProject && w.IsCrashed).ToList<CFDSimulationWrapper>();

            if (crashedSims.Count == 0)
            {
                InsightApp.IssueInfo("There are no crashed fire simulations in the current project", "Reset Simulations");
            }
            else
            {
                var result = InsightApp.IssueYesNoCancelWarning("This will reset all crashed fire simulations in the current project.\n\nContinue?",
                    "Reset All Crashed Warning");

                if (result == MessageBoxResult.Yes)
                {
                    CFDSimulationWrapper.Reset(crashedSims);
                }
            }
        }

        private void ctxMenuVentilationResetAll_Click(object sender, RoutedEventArgs e)
        {
            // Only ventilation simulations with a non-null Simulation that reports IsInitialized
            // are reset candidates.
            var sims = Project.Current.VentilationSimulations.Where(w => w.Simulation != null && w.Simulation.IsInitialized).ToList();

            if (sims.Count > 0)
            {
                // A candidate is held back if any initialized dispersion simulation names it as
                // its AssociatedVentilationSimulation. For example, three initialized ventilation
                // runs with one referenced this way produce the info message, and then a prompt to
                // reset 2.
                var depSims = sims.Where(w => Project.Current.InflowSimulations.Any(i => i.AssociatedVentilationSimulation == w && i.Simulation != null && i.Simulation.IsInitialized)).ToList();

                if (depSims.Count > 0)
                {
                    InsightApp.IssueInfo("Some ventilation simulations cannot be reset because some dispersion simulations depend on them.",
                        "Reset Ventilation");
                }

                // Removing the dependent ones can leave nothing to reset, and in that case no
                // confirmation is shown.
                sims = sims.Except(depSims).ToList();

                if (sims.Count > 0)
                {
                    var result = InsightApp.IssueYesNoCancelWarning("This will reset " + sims.Count + " ventilation simulations in the current project.\n\nContinue?",
                        "Reset All warning");

                    if (result == MessageBoxResult.Yes)
                    {
                        CFDSimulationWrapper.Reset(sims);
                    }
                }
            }
        }

        private void ctxMenuVentilationResetAllCrashed_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the reset-all handler, crashed ventilation simulations are reset without
            // checking for dependent dispersion simulations.
            var crashedSims = Project.Current.VentilationSimulations.Where(w => w.AccessibleToProject && w.IsCrashed).ToList();

            if (crashedSims.Count == 0)
            {
                InsightApp.IssueInfo("There are no crashed ventilation simulations in the current project", "Reset Simulations");
            }
            else
            {
                var result = InsightApp.IssueYesNoCancelWarning("This will reset all crashed ventilation simulations in the current project.\n\nContinue?",
                    "Reset All Crashed Warning");

                if (result == MessageBoxResult.Yes)
                {
                    CFDSimulationWrapper.Reset(crashedSims);
                }
            }
        }

        private void ctxMenuExportInflows_Click(object sender, RoutedEventArgs e)
        {
            // A null filename from the dialog skips the export entirely.
            string filename = Export.ExportDialog(ExportFileTypes.Excel);
            if (filename != null)
            {
                CFDExport.InflowsData(filename);
            }
        }

        private void ctxMenuMonitorRefreshAll_Click(object sender, RoutedEventArgs e)
        {
            // The list of simulations needing updates is built before the checks below, even when
            // one of them ends up reporting instead.
            List<CFDSimulationWrapper> simsToUpdate = Monitor.GetAllRequiringUpdates();

            // Checks run in order: monitors exist, completed simulations exist, then some
            // simulation needs an update. The post-processing data refresh runs only for that
            // computed list, with null and false as its other arguments.
            if (Project.Current.AllMonitors.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitors in the project.", "Monitor Update");
            }
            else if (CFDProject.CurrentCFDProject.AllCompletedSimulations.Count == 0)
            {
                InsightApp.IssueInfo("There are no completed simulations in the project.", "Monitor Update");
            }
            else if (simsToUpdate.Count == 0)
            {
                InsightApp.IssueInfo("There are no monitors requiring updates.", "Monitor Update");
            }
            else
            {
                CFDSimulationWrapper.UpdateAllPostData(simsToUpdate, null, false);
            }
        }
    }
}

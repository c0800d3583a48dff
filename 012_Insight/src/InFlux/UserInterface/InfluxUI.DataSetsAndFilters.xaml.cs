/*
 * Handles the context-menu commands of the control's data-set tree: adding, refreshing, cleaning,
 * copying to, consolidating, touching and removing data files; switching colour methods and
 * purposes for monitors and inflows; updating risk data sets; and opening manager and merge
 * windows. The handlers hold little logic of their own. They read the current project through
 * Project.Current or CFDProject.CurrentCFDProject, check preconditions, ask the user to confirm,
 * and then hand the work to static or project methods on the model types. The class also exposes
 * one filter-text property per tree category, and each raises PropertyChanged so bound filters can
 * react to typed text.
 */
using Insight;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.CFD.UserInterface;
using Insight.ViewModels;
using InFlux.ViewModels;
using AppViewModel = InFlux.ViewModels.AppViewModel;
using Monitor = Insight.CFD.PostProcessing.Monitor;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.ComponentModel;
using Insight.Risk;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for InfluxUI.xaml
    /// </summary>
    public partial class InfluxUI : UserControl, INotifyPropertyChanged
    {
        #region Data Sets

        #region Data Sets Context Menu

        /// <summary>
        /// Adds the files the user picks to the current project, then offers to refresh only those
        /// new files. Files whose Path already matches an existing entry are skipped. For example,
        /// picking three files where one is already in the project adds two and asks "Update from
        /// the data files now?".
        /// </summary>
        private void ctxMenuAddDataFile_Click(object sender, RoutedEventArgs e)
        {
            // Stops before the dialog opens when the project has no simulations, since data files
            // can't be added without them.
            if (Project.Current.AllSimulations.Count == 0)
            {
                InsightApp.IssueInfo("Data files can only be added to projects that have simulations.", "Data File");
                return;
            }

            // Multiselect lets several files be added in one pass, and CheckFileExists means the
            // dialog only returns paths that exist.
            var dlg = new OpenFileDialog() { Title = "Open Data File", Filter = "All Supported Files (*.ifxs, *.ifx)|*.ifxs;*.ifx|ifx:Solve Files (*.ifxs)|*.ifxs|in:Flux Files (*.ifx)|*.ifx", CheckFileExists = true, CheckPathExists = true, Multiselect = true };
            // ShowDialog returns a nullable bool, so both Cancel (false) and a closed dialog
            // (null) end the handler here.
            if (dlg.ShowDialog() != true)
                return;

            // Collects only the files actually added here, so the refresh offered below leaves the
            // files already in the project alone.
            var newFiles = new List<DataFile>();
            foreach (var file in dlg.FileNames)
            {
                if (!Project.Current.DataFiles.Any(f => { return f.Path == file; }))
                {
                    var dataFile = new DataFile(file, false, true);
                    Project.Current.DataFiles.Add(dataFile);
                    newFiles.Add(dataFile);
                }
            }

            // Raised once after the loop rather than once per file, and it is raised even when
            // every chosen file was already present.
            Project.Current.NotifyPropertyChanged(nameof(Project.DataFiles));
            
            // The question is skipped when every picked file was a duplicate.
            if(newFiles.Count > 0)
            {
                // Adds the plural "s" to the question only when more than one file was added.
                if (InsightApp.IssueYesNoQuestion("Update from the data file" + (newFiles.Count > 1 ? "s" : "") + " now?", "Data File Update") == MessageBoxResult.Yes)
                {
                    Project.Current.RefreshDataFiles(newFiles);
                }
            }
        }

        /// <summary>
        /// Uses the no-argument RefreshDataFiles, so every data file in the project is refreshed,
        /// not just a chosen list.
        /// </summary>
        private void ctxMenuDataFileRefreshAll_Click(object sender, RoutedEventArgs e)
        {
            Project.Current.RefreshDataFiles();
        }

        /// <summary>
        /// Checks only the files that exist on disk. The handler stops if none exist, or if none of
        /// them are up to date. If at least one is up to date, it goes ahead after a warning.
        /// CleanDataFiles is called without this list, so the filtered list only decides whether
        /// the warning is shown.
        /// </summary>
        private void ctxMenuDataFilesCleanAll_Click(object sender, RoutedEventArgs e)
        {
            var dataFiles = Project.Current.DataFiles.Where(f => { return f.Exists; }).ToList();
            
            if(dataFiles.Count == 0)
            {
                InsightApp.IssueInfo("There are no data files available project to clean.", "Clean Data Files");
                return;
            }

            if(dataFiles.All(d => { return !d.IsUpToDate; }))
            {
                InsightApp.IssueInfo("Data files can only be cleaned if they are up-to-date.\n\nUse 'Update All' to add the data to the project before cleaning.", "Clean Data Files");
                return;
            }

            if(InsightApp.IssueYesNoWarning("Cleaning data files removes duplicated and unnecessary data from the files, reducing file size.\n\nHowever, the files will no longer be able to run with ifx:Solve, or loaded into other projects.\n\nContinue?", "Clean Data Files") == MessageBoxResult.Yes)
            {
                Project.Current.CleanDataFiles();
            }
        }

        /// <summary>
        /// Copies project data into the existing data files. When some of them are stale, Yes drops
        /// the stale ones, No keeps all of them, and Cancel or closing the box aborts. For example,
        /// with three existing files and one stale, Yes copies to two, No to three, and Cancel to
        /// none.
        /// </summary>
        private void ctxMenuDataFilesCopyProjectDataAll_Click(object sender, RoutedEventArgs e)
        {
            var dataFiles = Project.Current.DataFiles.Where(f => { return f.Exists; }).ToList();

            if (dataFiles.Count == 0)
            {
                InsightApp.IssueInfo("There are no data files available for the data to be copied.", "Project Data Copy");
                return;
            }

            if(dataFiles.Any(d => { return !d.IsUpToDate; }))
            {
                var result = InsightApp.IssueYesNoCancelWarning("Some data files are not up-to-date. Data files that are not up-to-date can have data overwritten when the project data is copied to them.\n\nExclude data files that are not up-do-date?", "Data Copy Confirmation");
                if(result == MessageBoxResult.Yes)
                {
                    // Filters the already-filtered list again, so only files that both exist and
                    // are up to date stay.
                    dataFiles = dataFiles.Where(f => { return f.IsUpToDate; }).ToList();
                    // Happens when every existing file was stale, so nothing is left to copy to.
                    if (dataFiles.Count == 0)
                    {
                        InsightApp.IssueInfo("There are no data files available for the data to be copied.", "Project Data Copy");
                        return;
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    //All files
                }
                else
                    return;
            }

            // The second argument, false, is passed as shown. The list holds only files that exist
            // on disk.
            Project.Current.CopyProjectDataToDataFiles(dataFiles, false);
        }

        /// <summary>
        /// The count comes from Project.Current, but the files removed come from
        /// CFDProject.CurrentCFDProject. ToList hands DataFile.Remove a snapshot instead of the
        /// live collection.
        /// </summary>
        private void ctxMenuDataFileRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            var count = Project.Current.DataFiles.Count;
            // The hold flag is set around the removal and reset whether or not the user confirms.
            // It is followed by a single explicit InvalidateViewport(false) call.
            AppViewModel.HoldViewportInvalidate = true;
            // The count check short-circuits, so an empty project never shows the remove-all
            // confirmation.
            if (count > 0 && CheckRemoveAll("data files"))
            {
                DataFile.Remove(CFDProject.CurrentCFDProject.DataFiles.ToList());
            }
            AppViewModel.HoldViewportInvalidate = false;
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Show opens the window without blocking, so each click opens a new, separate manager
        /// window.
        /// </summary>
        private void monitorGroupManager_Click(object sender, RoutedEventArgs e)
        {
            var win = new MonitorGroupManager();
            win.Show();
        }

        private void leakGroupManager_Click(object sender, RoutedEventArgs e)
        {
            var win = new LeakGroupManager();
            win.Show();
        }

        /// <summary>
        /// Each Default/Group pair below sets the colour method for one kind of monitor.
        /// ToList&lt;Monitor&gt; turns the typed collection into a List&lt;Monitor&gt;, the form
        /// the shared Monitor.SetColorMethod takes.
        /// </summary>
        private void ctxMenuMonitorPointColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorPoints.ToList<Monitor>(), MonitorColorSystem.Default);
        }

        private void ctxMenuMonitorPointGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorPoints.ToList<Monitor>(), MonitorColorSystem.Group);
        }

        private void ctxMenuMonitorLineColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorLines.ToList<Monitor>(), MonitorColorSystem.Default);
        }

        private void ctxMenuMonitorLineGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorLines.ToList<Monitor>(), MonitorColorSystem.Group);
        }

        /// <summary>
        /// Same pattern for monitor surfaces, and below it for monitor regions.
        /// </summary>
        private void ctxMenuMonitorSurfaceColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorSurfaces.ToList<Monitor>(), MonitorColorSystem.Default);
        }

        private void ctxMenuMonitorSurfaceGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorSurfaces.ToList<Monitor>(), MonitorColorSystem.Group);
        }

        private void ctxMenuMonitorRegionColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorRegions.ToList<Monitor>(), MonitorColorSystem.Default);
        }

        private void ctxMenuMonitorRegionGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetColorMethod(Project.Current.MonitorRegions.ToList<Monitor>(), MonitorColorSystem.Group);
        }

        /// <summary>
        /// Switches to the Add Item tab, picks the risk-contour item type, and sets the contour's
        /// analysis from the clicked menu item's Tag. If the Tag is not a RiskAnalysis, the as-cast
        /// gives a null Analysis.
        /// </summary>
        private void addRiskContourToDataSet_Click(object sender, RoutedEventArgs e)
        {
            tabItemAddItem.IsSelected = true;
            comboBoxSelectItem.SelectedValue = AddItemViewModel.AddItemType.RiskContour;
            addRiskContourUserControl.RiskContour.Analysis = (sender as MenuItem).Tag as RiskAnalysis;
        }

        private void menuItemMergeProject_Click(object sender, RoutedEventArgs e)
        {
            // Browse to and get project file to merge
            string projectToMergePath = Project.Current.BrowseToProjectFile();
            // A null path means no project file was chosen, so no merge window opens.
            if (projectToMergePath == null)
                return;

            // Open Merge Window
            MergeWindow window = new MergeWindow(projectToMergePath);
            window.Show();
        }
        #endregion

        #region Inflows Context Menu

        /// <summary>
        /// Same Default/Group pattern as the monitors, but it uses Insight.Common.GroupColorSystem.
        /// The pairs work on the project's AllInflows, Inflows and HVAC collections in turn.
        /// </summary>
        private void ctxMenuAllInflowsColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.AllInflows.ToList(), Insight.Common.GroupColorSystem.Default);
        }

        private void ctxMenuAllInflowsGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.AllInflows.ToList(), Insight.Common.GroupColorSystem.Group);
        }

        private void ctxMenuInflowsNotHVACColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.Inflows.ToList(), Insight.Common.GroupColorSystem.Default);
        }

        private void ctxMenuInflowsNotHVACGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.Inflows.ToList(), Insight.Common.GroupColorSystem.Group);
        }

        private void ctxMenuHVACColorMethodDefault_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.HVAC.ToList(), Insight.Common.GroupColorSystem.Default);
        }

        private void ctxMenuHVACGroupColorMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Inflow.SetColorMethod(Project.Current.HVAC.ToList(), Insight.Common.GroupColorSystem.Group);
        }
        #endregion

        #region Data Sets Context Menu
        /// <summary>
        /// Updates the risk data sets, with three outcomes. With no analyses, or when every
        /// analysis reports IsUpToDate, it only informs the user. Otherwise it asks RiskAnalysis
        /// for the analyses needing an update. That list can be empty even when some analyses are
        /// stale, which is taken to mean the available project data is already loaded. A non-empty
        /// list goes to CFDSimulationWrapper.UpdateAllPostData.
        /// </summary>
        private void ctxMenuDataSetsUpdateAll_Click(object sender, RoutedEventArgs e)
        {
            if(Project.Current.RiskAnalyses.Count == 0)
            {
                InsightApp.IssueInfo("There are no data sets to update", "Update Data Set");
                return;
            }

            if(Project.Current.RiskAnalyses.All(r => { return r.IsUpToDate; }))
            {
                InsightApp.IssueInfo("All risk data sets are up to date", "Update Data Set");
            }
            else
            {
                var All = RiskAnalysis.GetAllRequiringUpdates();
                if (All.Count == 0)
                {
                    InsightApp.IssueInfo("All available project data is already loaded into the data sets.", "Update Data Set");
                    return;
                }

                // The null and false arguments are passed as shown.
                CFDSimulationWrapper.UpdateAllPostData(All, null, false);
            }
        }
        #endregion

        /// <summary>
        /// Forces a full garbage collection and then blocks the UI thread until pending finalizers
        /// have run.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #region Monitor Points Context Menu

        /// <summary>
        /// Each handler sets the purpose of every monitor point (or, below, every monitor line)
        /// returned by AllInProject to a single value through the shared Monitor.SetAllToPurpose.
        /// </summary>
        private void setAllMonitorPointsToDataCollection_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetAllToPurpose(MonitorPoint.AllInProject(), MonitorPurpose.DataCollection);
        }

        private void setAllMonitorPointsToDetectorOptimization_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetAllToPurpose(MonitorPoint.AllInProject(), MonitorPurpose.DetectorOptimization);
        }
        #endregion

        #region Monitor Lines Context Menu

        private void setAllMonitorLinesToDataCollection_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetAllToPurpose(MonitorLine.AllInProject(), MonitorPurpose.DataCollection);
        }

        private void setAllMonitorLinesToDetectorOptimization_Click(object sender, RoutedEventArgs e)
        {
            Monitor.SetAllToPurpose(MonitorLine.AllInProject(), MonitorPurpose.DetectorOptimization);
        }
        #endregion

        #endregion

        #region Data Files Context Menu event handlers

        /// <summary>
        /// Opens the consolidation window only after these checks: the handler stops when the
        /// project has no data files or none are up to date, and it asks first when only some are.
        /// For example, with four files and one stale the user is asked, while with all four up to
        /// date the window opens at once.
        /// </summary>
        private void ctxMenuDataFilesConsolidate_Click(object sender, RoutedEventArgs e)
        {
            if(CFDProject.CurrentCFDProject.DataFiles.Count == 0)
            {
                InsightApp.IssueInfo("There are no data files in the project to consolidate.", "Data Files");
                return;
            }

            if(CFDProject.CurrentCFDProject.DataFiles.All(d => { return !d.IsUpToDate; }))
            {
                InsightApp.IssueInfo("There are no data files that are up-to-date.\n\nOnly up-to-date data files can be consolidated.", "Data Files");
                return;
            }

            // The && short-circuits, so the question is only shown when at least one file is
            // stale, and any answer but Yes cancels.
            if(CFDProject.CurrentCFDProject.DataFiles.Any(d => { return !d.IsUpToDate; }) && InsightApp.IssueYesNoQuestion("Some data files are not up-to-date.\n\nOnly up-to-date data files will be consolidated.\n\nContinue anyway?", "Data Files") != MessageBoxResult.Yes)
            {
                return;
            }

            // The window is not given a file list, and Show opens it without blocking.
            var win = new ConsolidateSolverFilesWindow();
            win.Show();
        }

        private void ctxMenuDataFilesTouch_Click(object sender, RoutedEventArgs e)
        {
            // Calls Touch(null) on each data file that exists on disk. ToList is needed because
            // ForEach is a List<T> method, not a LINQ one.
            CFDProject.CurrentCFDProject.DataFiles.Where(f => { return f.Exists; }).ToList().ForEach(f => { f.Touch(null); });
        }
        #endregion

        #region Filter Property Changed
        /// <summary>
        /// Every filter field starts as an empty string rather than null. Each setter raises
        /// PropertyChanged even when the new value equals the old one.
        /// </summary>
        private string filterTextVentilation = "";
        public string FilterTextVentilation
        {
            get
            {
                return filterTextVentilation;
            }
            set
            {
                filterTextVentilation = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextVentilation));
            }
        }

        private string filterTextDispersion = "";
        public string FilterTextDispersion
        {
            get
            {
                return filterTextDispersion;
            }
            set
            {
                filterTextDispersion = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextDispersion));
            }
        }

        private string filterTextFire = "";
        public string FilterTextFire
        {
            get
            {
                return filterTextFire;
            }
            set
            {
                filterTextFire = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextFire));
            }
        }

        private string filterTextGeometry = "";
        public string FilterTextGeometry
        {
            get
            {
                return filterTextGeometry;
            }
            set
            {
                filterTextGeometry = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextGeometry));
            }
        }

        private string filterTextPorous = "";
        public string FilterTextPorous
        {
            get
            {
                return filterTextPorous;
            }
            set
            {
                filterTextPorous = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextPorous));
            }
        }

        private string filterTextInflow = "";
        public string FilterTextInflow
        {
            get
            {
                return filterTextInflow;
            }
            set
            {
                filterTextInflow = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextInflow));
            }
        }

        private string filterTextHVAC = "";
        public string FilterTextHVAC
        {
            get
            {
                return filterTextHVAC;
            }
            set
            {
                filterTextHVAC = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextHVAC));
            }
        }

        private string filterTextGroups = "";
        public string FilterTextGroups
        {
            get
            {
                return filterTextGroups;
            }
            set
            {
                filterTextGroups = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextGroups));
            }
        }

        private string filterTextMonitorPoints = "";
        public string FilterTextMonitorPoints
        {
            get
            {
                return filterTextMonitorPoints;
            }
            set
            {
                filterTextMonitorPoints = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextMonitorPoints));
            }
        }

        private string filterTextMonitorLines = "";
        public string FilterTextMonitorLines
        {
            get
            {
                return filterTextMonitorLines;
            }
            set
            {
                filterTextMonitorLines = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextMonitorLines));
            }
        }

        private string filterTextMonitorSurfaces = "";
        public string FilterTextMonitorSurfaces
        {
            get
            {
                return filterTextMonitorSurfaces;
            }
            set
            {
                filterTextMonitorSurfaces = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextMonitorSurfaces));
            }
        }

        private string filterTextMonitorRegions = "";
        public string FilterTextMonitorRegions
        {
            get
            {
                return filterTextMonitorRegions;
            }
            set
            {
                filterTextMonitorRegions = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(FilterTextMonitorRegions));
            }
        }
        #endregion

        /// <summary>
        /// Starts a project-wide radiation recalculation through the static FireSimulation method,
        /// with no precondition check or confirmation.
        /// </summary>
        private void menuItemRecalculateAllRadiation_Click(object sender, RoutedEventArgs e)
        {
            FireSimulation.RecalculateAllRadiation();
        }
    }
}

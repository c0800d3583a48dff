/*
 * Shows gas cloud monitor-region results for the current CFD project as two grids: a fixed table
 * of CloudAnalysis rows and a table of custom gas clouds whose columns are built at run time. When
 * the window loads, dataHeader generates the data, and its DataChanged event drives UpdateDataGrid
 * to rebuild the custom grid. Selecting a cell in either grid sets CurrentWrapper plus either
 * VariableIndex or SelectedCustomCloud, and HasNewGoodData fires only when a full selection
 * exists. Update actions pass stale or chosen simulations to
 * CFDSimulationWrapper.UpdateAllPostData, and export runs on a BackgroundWorker that shares the
 * chosen file through the exportPath field.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Insight.CFD.PostProcessing;
using Insight.Export;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using InFlux.ViewModels;
using System.IO;

namespace Insight.CFD.UserInterface
{
    public partial class GasCloudAnalysis : Window, INotifyPropertyChanged
    { 
        /// <summary>
        /// Set in ExportData before the worker starts and read by both worker handlers, because the
        /// path is not part of the worker argument array.
        /// </summary>
        private string exportPath;

        /// <summary>
        /// Raised after the custom grid is rebuilt, and after a cell selection that names both a
        /// simulation and a variable or custom cloud.
        /// </summary>
        public event EventHandler HasNewGoodData;
        public event PropertyChangedEventHandler PropertyChanged;

        public CFDSimulationWrapper CurrentWrapper { get; set; }
        /// <summary>
        /// Passes through dataHeader's collection, so the main grid rebinds only when
        /// UpdateDataGrid raises PropertyChanged for this name.
        /// </summary>
        public ObservableCollection<CloudAnalysis> AnalysisData => dataHeader.AnalysisData;
        /// <summary>
        /// Index into the CloudAnalysis indexer, from ConvertVariableIndex; -1 means no variable
        /// column is selected.
        /// </summary>
        public int VariableIndex { get; set; }
        public CustomGasCloud SelectedCustomCloud { get; set; }

        public GasCloudAnalysis()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // own properties.
            DataContext = this;
            Owner = Application.Current.MainWindow;

            InitializeComponent();

            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            // Warns the user when the monitor regions are not current for the fire and inflow
            // simulations; the window still opens either way.
            if (!Monitor.EvaluateAllStatus(MonitorRegion.AllInProject(), CFDProject.CurrentCFDProject.FireAndInflowSimulations.ToList<CFDSimulationWrapper>()))
            {
                InsightApp.IssueInfo("Some data for the monitor regions is not up to date.\n\nTo update the data, press 'Update'.", "Monitor Region Data");
            }

            if (AppViewModel.Current.InDemoMode)
            {
                // In demo mode, copying the main grid to the clipboard is turned off.
                dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            }

            // Data is generated on Loaded rather than here, once the named XAML elements exist.
            Loaded += MonitorRegionWindow_Loaded;
            var siteConditions = CFDProject.CurrentCFDProject.SiteConditions;
            siteConditions.SolarRadiationChanged += SiteConditions_SolarRadiationChanged;
            // Removing the handler on Closed keeps the project's site conditions from holding a
            // reference to this window and calling it after it closes.
            Closed += (s, args) => siteConditions.SolarRadiationChanged -= SiteConditions_SolarRadiationChanged;
        }

        private void UpdateDataGrid()
        {
            // While a post-data update is running, the grid is left as it is.
            if (CFDSimulationWrapper.UpdatingPostData)
            {
                return;
            }

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, nameof(AnalysisData));
            // Columns are rebuilt before the rows so each "[k]" binding matches the row arrays
            // made below.
            GenerateCustomColumns();

            int n = dataHeader.CustomData.GetLength(0);
            // CustomData is simulations by custom clouds; with no rows, m is 0 and the grid gets
            // an empty list.
            int m = n > 0 ? dataHeader.CustomData.GetLength(1) : 0;
            object[] row;
            List<object[]> rows = new List<object[]>();
            float? value;

            var sims = dataHeader.ReportingSimulations;
             if (n > 0 && m > 0)
            {                       
                for (int i = 0; i < n; i++)
                {
                    row = new object[m + 1];
                    // Cell 0 holds the simulation wrapper itself, which the template column shows
                    // and customDataGrid_SelectedCellsChanged reads back.
                    row[0] = sims[i];

                    for (int j = 0; j < m; j++)
                    {
                        value = dataHeader.CustomData[i, j];
                        // Values use four significant digits, so 1234.567 shows as "1235", and a
                        // missing value shows as "-".
                        row[j + 1] = value.HasValue ? value.Value.ToString(@"g4") : "-";
                    }
                    rows.Add(row);
                }
            }

            customDataGrid.ItemsSource = rows;

            HasNewGoodData?.Invoke(this, null);
        }

        private void MonitorRegionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            dataHeader.GenerateData();
        }

        private void NotificationWindow_Closed(object sender, EventArgs e)
        {
            // Detaches itself so the handler runs at most once for each subscription.
            InsightApp.Current.NotificationWindow.Closed -= NotificationWindow_Closed;
        }

        private void GenerateCustomColumns()
        {
            // Clearing first keeps repeated refreshes from stacking duplicate columns.
            customDataGrid.Columns.Clear();

            DataGridTextColumn textColumn;
            DataGridTemplateColumn templateColumn = new DataGridTemplateColumn()
            {
                Header = @"Simulation Name",
                CellStyle = (Style)mainGrid.Resources["cellStyleLeft"],
                CellTemplate = (DataTemplate)Resources["SimulationWrapperTemplate"]
            };
            customDataGrid.Columns.Add(templateColumn);

            CustomGasCloud customCloud;

            // One column per custom cloud, in list order; the k-th column reads row[k], so
            // CustomData's second dimension has to follow the same order as CustomGasClouds.
            for (int i = 0; i < CFDProject.CurrentCFDProject.CustomGasClouds.Count; i++)
            {
                customCloud = CFDProject.CurrentCFDProject.CustomGasClouds[i];
                textColumn = new DataGridTextColumn();

                // The header stacks three centred lines: variable name, inequality text, and the
                // unit in smaller type.
                StackPanel headerPanel = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Center };
                TextBlock headerText1 = new TextBlock();
                TextBlock headerText2 = new TextBlock();
                TextBlock headerText3 = new TextBlock();

                headerText1.Text = customCloud.Variable.Name;
                headerText2.Text = customCloud.InequalityText();
                headerText3.Text = @"[ m³ ]";
                headerText3.FontSize = 9;
                headerText3.Margin = new Thickness(0, 10, 0, 0);

                headerPanel.Children.Add(headerText1);
                headerPanel.Children.Add(headerText2);
                headerPanel.Children.Add(headerText3);
                headerText1.HorizontalAlignment = HorizontalAlignment.Center;
                headerText2.HorizontalAlignment = HorizontalAlignment.Center;
                headerText3.HorizontalAlignment = HorizontalAlignment.Center;

                textColumn.Header = headerPanel;
                // The indexer path offsets by one past the simulation column, so cloud 0 binds to
                // row[1] and cloud 2 to row[3].
                textColumn.Binding = new System.Windows.Data.Binding(@"[" + (i + 1).ToString() + @"]");

                customDataGrid.Columns.Add(textColumn);
            }
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.Popup p) p.IsOpen = false;
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            popupExportResults.IsOpen = true;
            popupExportResults.Closed += (senderClosed, eClosed) => buttonExport.IsChecked = false;
        }

        private void listboxExportOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection is cleared right away, so the options list never stays selected.
            if (listboxExportOptions.SelectedItem != null)
                listboxExportOptions.UnselectAll();
        }

        private void menuItemExportSelectedRegion_Click(object sender, RoutedEventArgs e)
        {
            // Only the selected-region export checks dataHeader.HasData.
            if(!dataHeader.HasData)
            {
                InsightApp.IssueInfo("There is no data to export.", "Export Information");
                return;
            }

            ExportData(new List<MonitorRegion>() { dataHeader.SelectedRegion });
            listboxExportOptions.UnselectAll();
        }

        private void menuItemExportAllRegions_Click(object sender, RoutedEventArgs e)
        {
            // Exports every monitor region in the project.
            ExportData(CFDProject.CurrentCFDProject.MonitorRegions.ToList());
            listboxExportOptions.UnselectAll();
        }

        private void ExportData(List<MonitorRegion> regions)
        {
            if (AppViewModel.Current.InDemoMode)
                InsightApp.IssueInfo("Data cannot be exported in demo mode.", "Demo Feature Limitation");
            else
            {
                // A null path means the dialog returned no file, and nothing further happens.
                string path = Export.Export.ExportDialog(new ExportFileTypes[] { ExportFileTypes.Excel, ExportFileTypes.CSV });

                if (path != null)
                {
                    // The notification window stays open with an indeterminate bar until
                    // ExportWorker_RunWorkerCompleted hides it.
                    InsightApp.Current.NewNotificationWindow("Data Export", "Exporting monitor region data...", this, false, true);
                    InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);

                    exportPath = path;
                    System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += ExportWorker_DoWork;
                    worker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;

                    // The argument order (regions, time, peak-transient flag) must match the index
                    // reads in ExportWorker_DoWork.
                    worker.RunWorkerAsync(new object[] { regions, dataHeader.RequestedTime, dataHeader.PeakTransientSelected });
                }
            }
        }

        private void ExportWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread, so it uses only the packed arguments and exportPath, not
            // the window's controls.
            object[] args = e.Argument as object[];

            List<MonitorRegion> regions = args[0] as List<MonitorRegion>;
            // Unboxing needs the exact boxed types, so RequestedTime must be a float and
            // PeakTransientSelected a bool, or the cast throws.
            float s = (float)args[1];
            bool pt = (bool)args[2];
                
            // The export's return value is stored as the result; RunWorkerCompleted treats it as a
            // failure if it is an Exception.
            e.Result = CFDExport.ExportGasCloudData(exportPath, regions, s, pt, true);
        }

        private void ExportWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A failure counts whether the export threw (e.Error) or returned an Exception as its
            // result.
            Exception exError = e.Error ?? (e.Result as Exception);

            //Close the notification window.
            InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();

            if (exError == null)
            {
                // Only a clean run reports the saved file; any error goes to the shared exception
                // handler.
                Export.Export.ShowFileSaveConfirmation(exportPath);
            }
            else
            {
                Export.Export.HandleFileSavingException(exError);
            }
        }

        /// <summary>
        /// Gets the included simulations that need to have the post data updated.
        /// </summary>
        internal List<CFDSimulationWrapper> GetSimulationsRequiringUpdates()
        {
            // Keeps only inflow simulations that are complete, not crashed and accessible to the
            // project, from those the monitor regions flag as needing updates.
            return MonitorRegion.GetAllRequiringRegionUpdates().Where(w => w is InflowSimulation && w.IsComplete && !w.IsCrashed && w.AccessibleToProject).ToList();
        }

        /// <summary>
        /// Updates a single wrapper's monitor region data.
        /// </summary>
        private void UpdateData(CFDSimulationWrapper simulationToUpdate)
        {
            // Wraps the single wrapper in a list so the shared overload's guards and empty check
            // apply.
            UpdateData(new List<CFDSimulationWrapper>(1) { simulationToUpdate });
        }

        /// <summary>
        /// Updates all of the wrappers' monitor region data that needs updating.
        /// </summary>
        /// <param name="simulationsToUpdate">All wrappers that need updating. If null, all wrappers that need updating are updated.</param>
        private void UpdateData(List<CFDSimulationWrapper> simulationsToUpdate = null)
        {
            // Only one post-data update runs at a time; a second request is dropped without a
            // message.
            if(CFDSimulationWrapper.UpdatingPostData)
            {
                return;
            }

            var wrappersToUpdate = simulationsToUpdate == null ? GetSimulationsRequiringUpdates() : simulationsToUpdate;

            // An empty list means nothing is stale, and the user is told why cells may still show
            // '-'.
            if (wrappersToUpdate.Count == 0)
            {
                InsightApp.IssueInfo("The monitor region data for all complete simulations is up to date.\n\nEmpty cells, or cells marked with '-', are usually caused by the requested data being unavailable for the simulation.", "Monitor Region Data");
                return;
            }

            // Passes this window to the shared updater, which refreshes post data for the listed
            // wrappers.
            CFDSimulationWrapper.UpdateAllPostData(wrappersToUpdate, this, false);
        }

        private int ConvertVariableIndex(int dataColumn)
        {
            // The column index is mapped to the CloudAnalysis indexer. The grid shows Q9 before the
            // masses, so column 5 maps to 6 (Q9) and columns 6 and 7 map to 4 and 5 (M0 and M1).
            // Column 0 and unknown columns map to -1.
            if (dataColumn == 1)
            {
                //V0
                return 0;
            }
            else if (dataColumn == 2)
            {
                //V1
                return 1;
            }
            else if (dataColumn == 3)
            {
                //V2
                return 2;
            }
            else if (dataColumn == 4)
            {
                //V3
                return 3;
            }
            else if (dataColumn == 5)
            {
                return 6;
            }
            else if (dataColumn == 6)
            {
                return 4;
            }
            else if (dataColumn == 7)
            {
                return 5;
            }

            return -1;
        }

        private void GasCloudAnalysis_Closing(object sender, CancelEventArgs e)
        {
            // Gives focus back to the main window as this one closes.
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        private void menuItemUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Updates only the simulation in the selected row; with no selection nothing happens.
            if (CurrentWrapper != null)
                UpdateData(CurrentWrapper);
        }

        private void buttonExceedance_Click(object sender, RoutedEventArgs e)
        {
            // The exceedance window opens non-modally, so both windows stay usable.
            MonitorExceedanceWindow window = new MonitorExceedanceWindow(3);
            window.Show();
        }

        private void dataHeader_DataChanged(object sender, EventArgs e)
        {
            // Each data change from the header rebuilds the custom grid and raises HasNewGoodData.
            UpdateDataGrid();
        }

        private void dataHeader_PlotClicked(object sender, EventArgs e)
        {
            // Opened non-modally with this window passed in, so it can read the current selection
            // from here.
            GasCloudAnalysisTransientDataWindow window = new GasCloudAnalysisTransientDataWindow(this);
            window.Show();
        }

        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Column 0 is the simulation name and has no variable.
            if (dataGrid.CurrentCell.Column != null && dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column) > 0)
            {
                // For example, a cell in column 6 gives VariableIndex 4, the M0 value.
                VariableIndex = ConvertVariableIndex(dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column));
            }
            else
            {
                VariableIndex = -1;
            }

            // The selected row's CloudAnalysis supplies the simulation; no current item clears it.
            if (dataGrid.CurrentItem is CloudAnalysis analysis)
            {
                CurrentWrapper = analysis.Wrapper;
            }
            else
            {
                CurrentWrapper = null;
            }
            // Listeners hear about the selection only when it names both a variable and a
            // simulation.
            if (VariableIndex >= 0 && CurrentWrapper != null)
            {
                HasNewGoodData?.Invoke(this, null);
            }
        }

        private void customDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (customDataGrid.CurrentCell.Column != null && customDataGrid.Columns.IndexOf(customDataGrid.CurrentCell.Column) > 0)
            {
                // Column k shows CustomGasClouds[k-1], the same offset used in
                // GenerateCustomColumns.
                SelectedCustomCloud = CFDProject.CurrentCFDProject.CustomGasClouds[customDataGrid.Columns.IndexOf(customDataGrid.CurrentCell.Column) - 1];
            }
            else
            {
                SelectedCustomCloud = null;
            }

            if (customDataGrid.CurrentItem is object[] row)
            {
                // Reads back the wrapper placed in cell 0 by UpdateDataGrid.
                CurrentWrapper = row[0] as CFDSimulationWrapper;
            }
            else
            {
                CurrentWrapper = null;
            }
            if (SelectedCustomCloud != null && CurrentWrapper != null)
            {
                HasNewGoodData?.Invoke(this, null);
            }
        }

        private void AddRemoveCustomGasCloud_CloudAdded(object sender, EventArgs e)
        {
            // Adding a cloud does not refresh any data unless the user answers Yes.
            if(InsightApp.IssueYesNoQuestion("Update data now?", "Custom Cloud Data") == MessageBoxResult.Yes)
                UpdateData();
        }

        private void SiteConditions_SolarRadiationChanged(object sender, EventArgs e)
        {
            // Asks only when some custom cloud's variable has Scalar.G as its base scalar;
            // otherwise the change is ignored.
            if (CFDProject.CurrentCFDProject.CustomGasClouds.Any(c => c.Variable.BaseScalar == Scalar.G) && InsightApp.IssueYesNoQuestion("Some data for the monitor regions is not up to date.\n\nUpdate the data now?", "Monitor Region Data") == MessageBoxResult.Yes)
            {
                UpdateData();
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click opens the plot only when a region, a simulation and a variable column
            // are all selected.
            if (dataHeader.SelectedRegion != null && CurrentWrapper != null && VariableIndex >= 0)
            {
                dataHeader_PlotClicked(sender, null);
            }
        }

        private void customDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The custom grid needs only a cloud and a simulation, since its columns carry no
            // variable index.
            if (SelectedCustomCloud != null && CurrentWrapper != null)
            {
                dataHeader_PlotClicked(sender, null);
            }
        }
    }

    /// <summary>
    /// One main-grid row: a simulation and its seven gas cloud values, addressed by name or by
    /// index.
    /// </summary>
    public class CloudAnalysis
    {
        public CFDSimulationWrapper Wrapper { get; set; }
        public double V0 { get; set; }
        public double V1 { get; set; }
        public double V2 { get; set; }
        public double V3 { get; set; }
        public double M0 { get; set; }
        public double M1 { get; set; }
        public double Q9 { get; set; }

        /// <summary>
        /// Indices 0–6 map to V0, V1, V2, V3, M0, M1, Q9; reading any other index gives 0, and
        /// writing to one does nothing.
        /// </summary>
        public double this[int n]
        {
            get
            {
                if (n == 0)
                    return V0;
                else if (n == 1)
                    return V1;
                else if (n == 2)
                    return V2;
                else if (n == 3)
                    return V3;
                else if (n == 4)
                    return M0;
                else if (n == 5)
                    return M1;
                else if (n == 6)
                    return Q9;
                return 0;
            }
            set
            {
                if (n == 0)
                    V0 = value;
                else if (n == 1)
                    V1 = value;
                else if (n == 2)
                    V2 = value;
                else if (n == 3)
                    V3 = value;
                else if (n == 4)
                    M0 = value;
                else if (n == 5)
                    M1 = value;
                else if (n == 6)
                    Q9 = value;
            }
        }

        internal CloudAnalysis(CFDSimulationWrapper wrapper)
        {
            Wrapper = wrapper;
        }

        /// <summary>
        /// Needs at least seven entries in indexer order; each null entry becomes 0, so a missing
        /// value and a real zero look the same.
        /// </summary>
        internal CloudAnalysis(CFDSimulationWrapper wrapper, float?[] values)
            : this(wrapper)
        {
            V0 = values[0].HasValue ? values[0].Value : 0;
            V1 = values[1].HasValue ? values[1].Value : 0;
            V2 = values[2].HasValue ? values[2].Value : 0;
            V3 = values[3].HasValue ? values[3].Value : 0;
            M0 = values[4].HasValue ? values[4].Value : 0;
            M1 = values[5].HasValue ? values[5].Value : 0;
            Q9 = values[6].HasValue ? values[6].Value : 0;
        }

        /// <summary>
        /// Uses the same index order as the indexer; any index outside 0–6 throws.
        /// </summary>
        internal static string VariableDbColumn(int index)
        {
            if (index == 0)
                return @"volumeLFL100";
            if (index == 1)
                return @"volumeLFLUFL";
            if (index == 2)
                return @"ESVLFL100";
            if (index == 3)
                return @"ESVLFLUFL";
            if (index == 4)
                return @"massLFL100";
            if (index == 5)
                return @"massLFLUFL";
            if (index == 6)
                return @"Q9";

            throw new Exception(@"Unrecognized Variable");
        }

        /// <summary>
        /// Display label for each indexer slot, in the same order as VariableDbColumn; an index
        /// outside 0–6 throws.
        /// </summary>
        internal static string VariableString(int index)
        {
            if (index == 0)
                return @"Volume LFL-100%, m³";
            if (index == 1)
                return @"Volume LFL-UFL, m³";
            if (index == 2)
                return @"Equivalent Stoichiometric Volume LFL-100%, m³";
            if (index == 3)
                return @"Equivalent Stoichiometric Volume LFL-UFL, m³";
            if (index == 4)
                return @"Mass LFL-100%, kg";
            if (index == 5)
                return @"Mass LFL-UFL, kg";
            if (index == 6)
                return @"Q9 Volume, m³";

            throw new Exception(@"Unrecognized Variable");
        }
    }
}

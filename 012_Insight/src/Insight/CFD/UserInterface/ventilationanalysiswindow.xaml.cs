using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Export;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Insight.CFD.UserInterface
{
    public partial class VentilationAnalysisWindow : Window, INotifyPropertyChanged
    {
        public CFDSimulationWrapper CurrentWrapper { get; set; }

        /// <summary>
        /// Creates a new ventilation analysis window.
        /// </summary>
        public VentilationAnalysisWindow()
        {
            this.DataContext = this;
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // The icon is loaded from a pack URI, using the icon path for the running product.
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            // Only wind simulations are checked. A false result from EvaluateAllStatus means at
            // least one region is stale.
            if (!Monitor.EvaluateAllStatus(MonitorRegion.AllInProject(), CFDProject.CurrentCFDProject.VentilationSimulations.Where(w => w is WindSimulation).ToList()))
            {
                InsightApp.IssueInfo("Some data for the monitor regions is not up to date.\n\nTo update the data, press 'Update'.", "Monitor Region Data");
            }

            if (AppViewModel.Current.InDemoMode)
            {
                // In demo mode, copying from the grid is blocked, matching the export refusal in
                // ExportData.
                dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            }

            this.Loaded += VentilationAnalysisWindow_Loaded;
        }

        /// <summary>
        /// Re-generates visible data columns to conform to selected regions.
        /// </summary>
        private void GenerateColumns()
        {
            // The columns follow SelectedMonitorRegions. The region at index i binds to row index
            // i + 1, because index 0 holds the simulation.
            dataGrid.Columns.Clear();

            // Simulation Name column
            DataGridTemplateColumn col1 = new DataGridTemplateColumn
            {
                Header = "Simulation Name",
                CellStyle = (Style)mainGrid.Resources["cellStyleLeft"],
                CellTemplate = (DataTemplate)this.Resources["SimulationWrapperTemplate"]
            };
            dataGrid.Columns.Add(col1);

            var currentlyDisplayedMonitorRegions = dataHeader.SelectedMonitorRegions;

            DataGridTextColumn col2 = new DataGridTextColumn();
            for (int i = 0; i < currentlyDisplayedMonitorRegions.Count; i++)
            {
                col2 = new DataGridTextColumn
                {
                    Header = currentlyDisplayedMonitorRegions[i].Name,
                    Binding = new Binding("[" + (i + 1).ToString() + "]")
                };

                dataGrid.Columns.Add(col2);
            }
        }

        /// <summary>
        /// Updates Datagrid to show monitor region data.
        /// </summary>
        private void UpdateDataGrid()
        {
            // The grid is not rebuilt while post data is being updated.
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                GenerateColumns();

                int rows = dataHeader.Data.GetLength(0);
                // With no rows, cols is taken as 0, and the grid shows only headers.
                int cols = rows > 0 ? dataHeader.Data.GetLength(1) : 0;

                var itemSource = new List<object[]>();

                if (rows > 0 && cols > 0)
                {
                    // Row r of Data belongs to ReportingSimulations[r], so both must be in the
                    // same order.
                    var reportingSims = dataHeader.ReportingSimulations;
                    for (int r = 0; r < rows; r++)
                    {
                        object[] arr = new object[cols + 1];
                        arr[0] = reportingSims[r];
                        for (int c = 0; c < cols; c++)
                        {
                            // Add 1 to all the columns since 0 is reserved for Simulation Name
                            float? currentVal = dataHeader.Data[r, c];
                            // "0.##" shows at most two decimals and drops trailing zeros. For
                            // example, 3.14159 becomes "3.14", 2.5 stays "2.5" and 4 shows as "4".
                            arr[c + 1] = currentVal.HasValue ? currentVal.Value.ToString("0.##") : "-";
                        }
                        itemSource.Add(arr);
                    }
                }

                // Display all the data in the rectangular array in the DataGrid
                // The first column will always be the simulation name
                // There will always be `Monitor Regions + 1` columns because of this
                dataGrid.ItemsSource = itemSource;
            }
        }

        /// <summary>
        /// Generates initial column headers and data once the window has loaded.
        /// </summary>
        private void VentilationAnalysisWindow_Loaded(object sender, RoutedEventArgs e)
        {
            dataHeader.GenerateData();
            // Data is generated once. The handler is removed because Loaded can fire again.
            this.Loaded -= VentilationAnalysisWindow_Loaded;
        }

        /// <summary>
        /// Closes a popup window when the X button is clicked.
        /// </summary>
        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Only a Popup sender is closed. Any other sender is ignored.
            var p = sender as Popup;
            if (p != null)
            {
                p.IsOpen = false;
            }
        }

        /// <summary>
        /// Maximizes the ribbon window when this window is closed.
        /// </summary>
        private void VentilationAnalysis_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        /// <summary>
        /// Updates monitor region data for a single simulation.
        /// </summary>
        /// <param name="simulationToUpdate">The simulation wrapper being updated.</param>
        private void UpdateData(CFDSimulationWrapper simulationToUpdate)
        {
            UpdateData(new List<CFDSimulationWrapper>(1) { simulationToUpdate });
        }

        /// <summary>
        /// Updates monitor region data.
        /// </summary>
        /// <param name="simulationsToUpdate">The simulation wrappers to update. Or, if null, all wrappers that need updates will be updated.</param>
        private void UpdateData(List<CFDSimulationWrapper> simulationsToUpdate = null)
        {
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                // Non-wind simulations are filtered out, even from an explicit list. Updating a
                // single non-wind simulation therefore shows the "up to date" message.
                List<CFDSimulationWrapper> wrappersBeingUpdated = (simulationsToUpdate == null ? MonitorRegion.GetAllRequiringRegionUpdates() : simulationsToUpdate).Where(w => w is WindSimulation).ToList();

                // An empty result only shows a message and starts no update.
                if (wrappersBeingUpdated.Count == 0)
                {
                    InsightApp.IssueInfo("The ventilation data for all complete simulations is up to date.", "Monitor Region Data");
                    return;
                }

                CFDSimulationWrapper.UpdateAllPostData(wrappersBeingUpdated, this);
            }
        }

        /// <summary>
        /// Updates all monitor region data.
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Updates datagrid when user selects a different result type to view.
        /// </summary>
        private void comboboxSelectedVariable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                UpdateDataGrid();
            }
        }

        /// <summary>
        /// Exports all data.
        /// </summary>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            ExportData();
        }

        /// <summary>
        /// Exports the monitor region data for the given types.
        /// </summary>
        private void ExportData()
        {
            // The no-data check comes before the demo-mode check.
            if (!dataHeader.HasData)
            {
                InsightApp.IssueInfo("There is no data to export.", "Export Information");
                return;
            }

            if (AppViewModel.Current.InDemoMode)
            {
                InsightApp.IssueInfo("Data cannot be exported in demo mode.", "Demo Feature Limitation");
                return;
            }

            var path = Export.Export.ExportDialog(new[] { ExportFileTypes.Excel });
            if (path != null)
            {
                // This export runs on the UI thread with no progress window. It covers the
                // selected regions and all reporting simulations.
                CFDExport.ExportVentilationData(path, dataHeader.SelectedMonitorRegions, dataHeader.ReportingSimulations);
            }
        }

        /// <summary>
        /// Updates data for the currently selected simulation in the datagrid.
        /// </summary>
        private void menuItemUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentWrapper != null)
            {
                UpdateData(CurrentWrapper);
            }
        }

        /// <summary>
        /// Sets CurrentWrapper when the selection cell is changed.
        /// </summary>
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (dataHeader.HasReportingSimulations && dataGrid.CurrentItem != null && dataGrid.Items.IndexOf(dataGrid.CurrentItem) >= 0)
            {
                // Slot 0 of the row holds its simulation, so sorting the grid does not matter.
                // IndexOf returns -1 for an item not in the list.
                CurrentWrapper = (dataGrid.CurrentItem as object[])?[0] as CFDSimulationWrapper;
            }
            else
            {
                CurrentWrapper = null;
            }
        }

        /// <summary>
        /// Updates datagrid when the header raises new data.
        /// </summary>
        private void dataHeader_DataChanged(object sender, EventArgs e)
        {
            UpdateDataGrid();
        }

        /// <summary>
        /// Generates exceedance data for monitor regions for the currently selected data.
        /// </summary>
        private void buttonExceedance_Click(object sender, RoutedEventArgs e)
        {
            // The exceedance window is given the header itself, so it shares the current
            // selection.
            new VentilationExceedanceWindow(dataHeader).Show();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

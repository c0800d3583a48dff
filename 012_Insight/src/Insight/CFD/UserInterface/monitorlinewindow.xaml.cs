using Insight.CFD;
using Insight.CFD.PostProcessing;
using Insight.Common;
using Insight.Export;
using InFlux;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    public partial class MonitorLineWindow : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Monitor line to which the data belongs (when double clicking a row)
        /// </summary>
        public MonitorLine CurrentMonitorLine { get; set; }

        /// <summary>
        /// Simulation to which the data belongs (when double clicking a row)
        /// </summary>
        public CFDSimulationWrapper CurrentWrapper { get; set; }

        /// <summary>
        /// Creates a new monitor line window.
        /// </summary>
        public MonitorLineWindow()
        {
            this.DataContext = this;
            this.InitializeComponent();
            // An owned window always stays above the main window and is minimized and closed along
            // with it.
            this.Owner = Application.Current.MainWindow;
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

            // Stale lines are reported once, when the window opens. The grid still shows the old
            // values until the user presses Update.
            if (CFDProject.CurrentCFDProject.MonitorLines.Any(m => !m.IsUpToDate))
            {
                InsightApp.IssueInfo("Some data for the monitor lines is not up to date.\n\nTo update the data, press 'Update'.", "Monitor Line Data");
            }

            // In demo mode, copying from the grid is blocked, just as export is refused in
            // ExportData.
            if (AppViewModel.Current.InDemoMode)
            {
                dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            }

            this.Loaded += MonitorLineWindow_Loaded;
        }

        /// <summary>
        /// Re-generates visible data columns to conform to selected lines.
        /// </summary>
        private void GenerateColumns()
        {
            // Columns are rebuilt from scratch, so their count and order always match
            // SelectedMonitorLines. Column 0 is the simulation name, and the line at index i binds
            // to row index i + 1. For example, lines A and B give the columns "Simulation Name", A
            // bound to [1] and B bound to [2].
            dataGrid.Columns.Clear();

            // Simulation Name column
            DataGridTemplateColumn col1 = new DataGridTemplateColumn
            {
                Header = "Simulation Name",
                CellStyle = (Style)mainGrid.Resources["cellStyleLeft"],
                CellTemplate = (DataTemplate)this.Resources["SimulationWrapperTemplate"]
            };
            dataGrid.Columns.Add(col1);

            var currentlyDisplayedMonitorLines = dataHeader.SelectedMonitorLines;

            DataGridTextColumn col2 = new DataGridTextColumn();
            for (int i = 0; i < currentlyDisplayedMonitorLines.Count; i++)
            {
                col2 = new DataGridTextColumn
                {
                    Header = currentlyDisplayedMonitorLines[i].Name,
                    Binding = new Binding("[" + (i + 1).ToString() + "]")
                };

                dataGrid.Columns.Add(col2);
            }
        }

        /// <summary>
        /// Updates Datagrid to show monitor line data.
        /// </summary>
        private void UpdateDataGrid()
        {
            // The grid is not rebuilt while post data is being updated, so it keeps its previous
            // contents until the next call.
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                GenerateColumns();

                int rows = dataHeader.Data.GetLength(0);
                // With no rows, cols is taken as 0. The item source then stays empty and the grid
                // shows only headers.
                int cols = rows > 0 ? dataHeader.Data.GetLength(1) : 0;

                var itemSource = new List<object[]>();

                if (rows > 0 && cols > 0)
                {
                    // Row r of Data belongs to ReportingSimulations[r]. Both must be in the same
                    // order, and there must be at least as many simulations as rows.
                    var reportingSims = dataHeader.ReportingSimulations;
                    for (int r = 0; r < rows; r++)
                    {
                        object[] arr = new object[cols + 1];
                        arr[0] = reportingSims[r];
                        for (int c = 0; c < cols; c++)
                        {
                            // Add 1 to all the columns since 0 is reserved for Simulation Name
                            float? currentVal = dataHeader.Data[r, c];
                            // "g4" keeps four significant digits, so 0.0123456 shows as "0.01235"
                            // and 123456 as "1.235E+05". A missing value shows as "-".
                            arr[c + 1] = currentVal.HasValue ? currentVal.Value.ToString("g4") : "-";
                        }
                        itemSource.Add(arr);
                    }
                }

                // Display all the data in the rectangular array in the DataGrid
                // The first column will always be the simulation name
                // There will always be `MonitorLines + 1` columns because of this
                dataGrid.ItemsSource = itemSource;

                // Listeners are notified after every rebuild, even when the grid ends up empty.
                HasNewGoodData?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Generates initial column headers and data once the window has loaded.
        /// </summary>
        private void MonitorLineWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Data is generated only once. The handler is removed because Loaded can fire again if
            // the window is reloaded.
            dataHeader.GenerateData();
            this.Loaded -= MonitorLineWindow_Loaded;
        }

        /// <summary>
        /// Unsubscribes shortcut events when the window is closed, and maximizes the ribbon window.
        /// </summary>
        private void MonitorLineData_Closing(object sender, CancelEventArgs e)
        {
            // Stops the header from raising events into this window after it closes. Focus then
            // goes back to the main window.
            dataHeader.UnsubscribeEvents();
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        /// <summary>
        /// Updates data for a single simulation wrapper.
        /// </summary>
        /// <param name="simulationToUpdate">The simulation being updated.</param>
        private void UpdateData(CFDSimulationWrapper simulationToUpdate)
        {
            UpdateData(new List<CFDSimulationWrapper>(1) { simulationToUpdate });
        }

        /// <summary>
        /// Updates monitor line data for the given simulation wrappers..
        /// </summary>
        /// <param name="simulationsToUpdate">The wrappers to update. If null, all wrappers needing updates will be updated.</param>
        private void UpdateData(List<CFDSimulationWrapper> simulationsToUpdate = null)
        {
            // A second update is never started while one is already running.
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                // A null list means every wrapper that MonitorLine reports as needing a line
                // update. An explicit list is used as given.
                List<CFDSimulationWrapper> wrappersBeingUpdated = simulationsToUpdate == null ? MonitorLine.GetAllRequiringLineUpdates() : simulationsToUpdate;

                // An empty list, whether given or found, only shows a message and starts no
                // update.
                if (wrappersBeingUpdated.Count == 0)
                {
                    InsightApp.IssueInfo("The monitor line data for all complete simulations is up to date.\n\nEmpty cells, or cells marked with '-', are usually caused by the requested data being unavailable for the simulation.", "Monitor Line Data");
                    return;
                }

                CFDSimulationWrapper.UpdateAllPostData(wrappersBeingUpdated, this);
            }
        }

        /// <summary>
        /// Updates all monitor line data.
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Displays export options for monitor line data.
        /// </summary>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            popupExportResults.IsOpen = true;

            // Clearing IsChecked when the popup closes returns the export toggle button to its
            // unpressed state.
            popupExportResults.Closed += (senderClosed, eClosed) =>
            {
                buttonExport.IsChecked = false;
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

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
        /// Exports currently selected variable data.
        /// </summary>
        private void menuItemExportSelectedVariable_Click(object sender, RoutedEventArgs e)
        {
            ExportData(new List<PostVariable>(1) { dataHeader.SelectedVariable });
            // Clearing the selection lets the same export option be picked again.
            listboxExportOptions.UnselectAll();
        }

        /// <summary>
        /// Exports all data.
        /// </summary>
        private void menuItemExportAllVariables_Click(object sender, RoutedEventArgs e)
        {
            ExportData(dataHeader.UniqueVariables.ToList());
            listboxExportOptions.UnselectAll();
        }

        /// <summary>
        /// Exports the monitor line data for the given types.
        /// </summary>
        /// <param name="variablesToExport">The types of data to export.</param>
        private void ExportData(List<PostVariable> variablesToExport)
        {
            // The no-data check comes before the demo-mode check, so an empty export always
            // reports missing data first.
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
                InsightApp.Current.NewNotificationWindow("Data Export", "Exporting monitor line data...", this, false, true);
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);

                // The path is kept in a field because both DoWork and RunWorkerCompleted read it.
                exportPath = path;

                // The export runs on a BackgroundWorker so the window stays responsive while the
                // indeterminate progress bar shows.
                BackgroundWorker exportWorker = new BackgroundWorker();
                exportWorker.DoWork += ExportWorker_DoWork;
                exportWorker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;
                // The selection is captured here, on the UI thread. DoWork unpacks it by position:
                // lines, variables, time, peak flag, database column. The order must match on both
                // sides.
                exportWorker.RunWorkerAsync(new object[] { dataHeader.SelectedMonitorLines, variablesToExport, dataHeader.RequestedTime, dataHeader.PeakTransientSelected, dataHeader.GetSelectedDbColumn() });
            }
        }

        #region Backgound Worker

        /// <summary>
        /// Exports monitor line data on a background thread.
        /// </summary>
        private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] parameters = (object[])e.Argument;

            var linesToExport = parameters[0] as List<MonitorLine>;
            var variablesToExport = parameters[1] as List<PostVariable>;
            // Unboxing needs the exact type, so RequestedTime must be a float and
            // PeakTransientSelected a bool.
            var time = (float)parameters[2];
            var peak = (bool)parameters[3];
            var dbColumn = (string)parameters[4];

            // Silent: this is the worker thread, where no window can be made; the completion
            // handler confirms on the UI thread.
            e.Result = CFDExport.ExportMonitorLineData(exportPath, linesToExport, variablesToExport, CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList(), time, dataHeader.AutoHide, peak, dbColumn, true);
        }

        /// <summary>
        /// Issues confirmation the exporting worker completed successfully.
        /// </summary>
        private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any result that is not an Exception, including null, is treated as success.
            var result = e.Error ?? (e.Result as Exception);

            // The progress notification is hidden before the confirmation or error dialog appears.
            InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();

            if (result == null)
            {
                Export.Export.ShowFileSaveConfirmation(exportPath);
            }
            else
            {
                Export.Export.HandleFileSavingException(result);
            }
        }

        private string exportPath;

        #endregion

        /// <summary>
        /// Deselects all export items when the selection changes so any can be selected again.
        /// </summary>
        private void listboxExportOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection straight away makes the list items behave like buttons. The
            // null check stops the SelectionChanged that UnselectAll raises from looping.
            if (listboxExportOptions.SelectedItem != null)
            {
                listboxExportOptions.UnselectAll();
            }
        }

        /// <summary>
        /// Opens the transient data window. 
        /// </summary>
        private void buttonPlot_Click(object sender, RoutedEventArgs e)
        {
            MonitorLineTransientDataWindow window = new MonitorLineTransientDataWindow(this);
            window.Show();
        }

        /// <summary>
        /// Sets CurrentMonitorLine and CurrentWrapper files when the selection cell is changed.
        /// </summary>
        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Column 0 is the simulation name, so data columns map to
            // SelectedMonitorLines[column index - 1], whatever order the user has dragged them into.
            if (dataGrid.CurrentCell.Column != null && dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column) > 0)
            {
                // Subtract 1 because the first column is always the simulation name.
                CurrentMonitorLine = dataHeader.SelectedMonitorLines[dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column) - 1];
            }
            else
            {
                CurrentMonitorLine = null;
            }

            // IndexOf returns -1 for an item not in the list. Slot 0 of the row holds its
            // simulation, so sorting the grid does not matter.
            if (dataHeader.HasReportingSimulations && dataGrid.CurrentItem != null && dataGrid.Items.IndexOf(dataGrid.CurrentItem) >= 0)
            {
                CurrentWrapper = (dataGrid.CurrentItem as object[])?[0] as CFDSimulationWrapper;
            }
            else
            {
                CurrentWrapper = null;
            }

            // Listeners are notified only when a line, a simulation and a variable are all
            // selected.
            if (CurrentMonitorLine != null && CurrentWrapper != null && dataHeader.SelectedVariable != null)
            {
                HasNewGoodData?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Opens the transient data window. (Only if a monitor line, wrapper, and post var have been selected)
        /// </summary>
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // These are the same three conditions the transient window needs, so other cells only
            // show a message.
            if (CurrentMonitorLine != null && CurrentWrapper != null && dataHeader.SelectedVariable != null)
            {
                buttonPlot_Click(sender, null);
            }
            else
            {
                InsightApp.IssueInfo("Transient monitor data for this line cannot be plotted.\n\nThis may be caused by the simulation being steady-state, or, if transient, no transient data was collected for the specified variable.", "Plot Transient");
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
        /// Generates exceedance data for monitor lines for the currently selected data.
        /// </summary>
        private void buttonExceedance_Click(object sender, RoutedEventArgs e)
        {
            // The exceedance window is given the header itself, so it shares the current
            // selection.
            MonitorExceedanceWindow window = new MonitorExceedanceWindow(dataHeader);
            window.Show();
        }

        /// <summary>
        /// Updates datagrid when the header raises new data.
        /// </summary>
        private void dataHeader_DataChanged(object sender, EventArgs e)
        {
            UpdateDataGrid();
        }

        /// <summary>
        /// Opens the transient data window when the plot button is clicked in the header.
        /// </summary>
        private void dataHeader_PlotClicked(object sender, EventArgs e)
        {
            MonitorLineTransientDataWindow window = new MonitorLineTransientDataWindow(this);
            window.Show();
        }

        public event EventHandler HasNewGoodData;
    }
}

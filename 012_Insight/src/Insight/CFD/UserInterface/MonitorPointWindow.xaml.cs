using Insight.CFD.PostProcessing;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Insight.Export;
using InFlux.ViewModels;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// A window for viewing important monitor data for a <see cref="CFDSimulation"/>.
    /// </summary>
    /// <remarks>
    /// <para>Since this window is bound to the parent CFD simulation selected at the time of window creation, if the user changes the selected CFD simulation and leaves the current one, this data window will not change.</para>
    /// <para>The window will show an informative message box reminding needed data updates if there is data missing from the DataGrid on load.</para>
    /// </remarks>
    public partial class MonitorPointWindow : Window, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Initializes all <see cref="MonitorPointWindow"/> objects.
        /// </summary>
        public MonitorPointWindow()
        {
            // The DataContext is set before InitializeComponent so that XAML bindings resolve
            // against this window from the moment they are created.
            DataContext = this;
            InitializeComponent();

            // The main window is the owner so that WindowStartupLocation="CenterOwner" in the XAML
            // has a window to centre on.
            Owner = Application.Current.MainWindow;
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(@"pack://application:,,," + InsightProductSettings.Icon[(InsightAppSetup.ThisProduct)]));

            // if there is data missing, throw message box
            if (CFDProject.CurrentCFDProject.MonitorPoints.Any(m => !m.IsUpToDate))
            {
                // This check covers every monitor point in the project, not only those selected in
                // the header, and it runs before the window is shown.
                InsightApp.IssueInfo("Some data for the monitor points is not up to date.\n\nTo update the data, press 'Update'.", "Monitor Point Data");
            }

            // disable the copy button in demo mode
            if (AppViewModel.Current.InDemoMode)
            {
                // This only turns off the DataGrid's built-in copy. The context menu Copy goes
                // through menuItemCopy_Click instead.
                dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.None;
            }

            // Data is generated on Loaded rather than here, so the header is built before it is
            // asked for data.
            Loaded += MonitorPointWindow_Loaded;
        }
        #endregion

        #region Properties
        string exportPath;

        public MonitorPoint CurrentMonitorPoint { get; set; }
        public CFDSimulationWrapper CurrentWrapper { get; set; }
        #endregion

        #region Events
        public event EventHandler HasNewGoodData;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        #region Main
        /// <summary>
        /// Generates all columns for the <see cref="dataGrid"/>.
        /// </summary>
        /// <remarks>This method will always generate columns according to the monitor points currently selected in the <see cref="dataHeader"/>.</remarks>
        private void GenerateColumns()
        {
            // Columns are rebuilt on every refresh so that they always match the current monitor
            // point selection.
            dataGrid.Columns.Clear();

            // Create row label column
            var rowLabelColumn = new DataGridTemplateColumn
            {
                Header = "Simulation Name",
                CellStyle = (Style)mainGrid.Resources["cellStyleLeft"],
                CellTemplate = (DataTemplate)Resources["SimulationWrapperTemplate"]
            };
            // The label column always sits at index 0. Monitor point columns therefore bind one
            // slot further on, and column index - 1 maps a column back to SelectedMonitorPoints.
            dataGrid.Columns.Add(rowLabelColumn);

            var mpList = dataHeader.SelectedMonitorPoints;

            for (int i = 0; i < mpList.Count; i++)
            {
                var mpColumn = new DataGridTextColumn
                {
                    Header = mpList[i].Name,
                    Binding = new Binding("[" + (i + 1).ToString() + "]"),
                };
                dataGrid.Columns.Add(mpColumn);
            }
        }

        /// <summary>
        /// Fills <see cref="dataGrid"/> with column and entry data.
        /// </summary>
        private void UpdateDataGrid()
        {
            // While post data is being updated, the grid is not rebuilt and keeps its previous
            // contents.
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                GenerateColumns();

                var rawData = dataHeader.Data;
                int rows = rawData.GetLength(0);
                // When there are no rows, the column count is taken as zero and the grid gets an
                // empty list.
                int cols = rows > 0 ? rawData.GetLength(1) : 0;

                List<object[]> dataList = new List<object[]>();
                var applicableSims = dataHeader.ReportingSimulations;

                // When rows or cols is zero, an empty list is still assigned, which clears any
                // earlier rows.
                if (rows > 0 && cols > 0)
                {
                    for (int i = 0; i < rows; i++)
                    {
                        // add extra slot for row label column
                        var row = new object[cols + 1];

                        // first set the row label
                        row[0] = applicableSims[i];

                        // now set the eval data
                        for (int j = 0; j < cols; j++)
                        {
                            var cell = rawData[i, j];
                            // "g4" keeps four significant digits, so 0.000123456 shows as
                            // "0.0001235" and 123456 as "1.235E+05". A null cell shows as "-".
                            row[j + 1] = cell.HasValue ? cell.Value.ToString("g4") : "-";
                        }

                        // add this row to holder list
                        dataList.Add(row);
                    }
                }

                // set the data source and bind each column to the eval data at the correct row index
                dataGrid.ItemsSource = dataList;

                // This is raised after every rebuild, including an empty one, and passes null as
                // the event args.
                HasNewGoodData?.Invoke(this, null);
            }
        }
        #endregion

        #region Closing and Refreshing
        /// <summary>
        /// Generates the monitor point data when the window is first loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonitorPointWindow_Loaded(object sender, RoutedEventArgs e)
        {
            dataHeader.GenerateData();

            // Detaching the handler means a later Loaded event does not generate the data again.
            Loaded -= MonitorPointWindow_Loaded;
        }

        /// <summary>
        /// Performs the post-closing cleanup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonitorPointData_Closing(object sender, CancelEventArgs e)
        {
            dataHeader.UnsubscribeEvents();
            // Focus goes back to the owner window that was set in the constructor.
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        private void UpdateData(CFDSimulationWrapper simulationToUpdate)
        {
            // An explicit list bypasses the project-wide search, so only this simulation is
            // updated.
            UpdateData(new List<CFDSimulationWrapper>(1) { simulationToUpdate });
        }

        private void UpdateData(List<CFDSimulationWrapper> simulationsToUpdate = null)
        {
            if (!CFDSimulationWrapper.UpdatingPostData)
            {
                // null means every simulation needing point updates. A caller's empty list also
                // leads to the up-to-date message.
                var sims = simulationsToUpdate == null ? MonitorPoint.GetAllRequiringPointUpdates() : simulationsToUpdate;
                if (sims.Count == 0)
                {
                    InsightApp.IssueInfo("The monitor point data for all complete simulations is up to date.\n\nEmpty cells, or cells marked with '-', are usually caused by the requested data being unavailable for the simulation.", "Monitor Point Data");
                    return;
                }
                // This is only reached when no post data update is already running.
                CFDSimulationWrapper.UpdateAllPostData(sims, this);
            }
        }
        #endregion
        #endregion

        #region GUI Interactions
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Shows the <see cref="popupExportResults"/> and performs cleanup operations after.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            popupExportResults.IsOpen = true;
            // The popup closes on an outside click (StaysOpen="False"), and the toggle is
            // unchecked then too.
            popupExportResults.Closed += (object senderClosed, EventArgs eClosed) =>
            {
                buttonExport.IsChecked = false;
            };
        }

        /// <summary>
        /// Forces an update of the <see cref="dataGrid"/> entries.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboboxSelectedVariable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the window has loaded are ignored, because the
            // header has no data yet.
            if (IsLoaded)
            {
                UpdateDataGrid();
            }
        }

        /// <summary>
        /// Exports and shows a notification window when the data export is complete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemExportSelectedVariable_Click(object sender, RoutedEventArgs e)
        {
            ExportData(new List<PostVariable>(1) { dataHeader.SelectedVariable });
            // Unselecting lets the same item be picked again, since Selected only fires on a
            // change to selected.
            listboxExportOptions.UnselectAll();
        }

        /// <summary>
        /// Exports all <see cref="PostVariable"/>s in the <see cref="dataGrid"/> to a file.
        /// </summary>
        private void menuItemExportAllVariables_Click(object sender, RoutedEventArgs e)
        {
            ExportData(dataHeader.UniqueVariables.ToList());
            listboxExportOptions.UnselectAll();
        }

        private void ExportData(List<PostVariable> variablesToExport)
        {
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

            var path = Export.Export.ExportDialog(new ExportFileTypes[] { ExportFileTypes.Excel });

            // A null path means the dialog was cancelled.
            if (path != null)
            {
                // BEGIN EXCEL FILE SAVE SECTION =================================================================
                // I/O operations are done in the background to keep UI thread responsive

                InsightApp.Current.NewNotificationWindow("Data Export", "Exporting monitor point data...", this, false, true);
                InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);
                // Both worker handlers read the path from this field.
                exportPath = path;

                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += ExportWorker_DoWork;
                worker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;
                // The argument order must match the indices read in ExportWorker_DoWork. The
                // values are captured on the UI thread when the export starts.
                worker.RunWorkerAsync(new object[] { dataHeader.SelectedMonitorPoints, variablesToExport, dataHeader.RequestedTime, dataHeader.PeakTransientSelected});

                // END EXCEL FILE SAVE SECTION ===================================================================
            }
        }

        private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // pull vars from list
            var obj = (object[])e.Argument;
            var mpList = obj[0] as List<MonitorPoint>;
            var vars = obj[1] as List<PostVariable>;
            // Unboxing needs a boxed float exactly; any other boxed type throws
            // InvalidCastException.
            var reqTime = (float)obj[2];
            var peakTransient = (bool)obj[3];

            // This runs on the worker thread. The export's return value becomes e.Result. It is
            // silent: a window cannot be made on this thread, so the completion handler confirms.
            e.Result = CFDExport.ExportMonitorPointData(exportPath, mpList, vars, CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList(), reqTime, dataHeader.AutoHide, peakTransient, true);
        }

        private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any result that is not an Exception, null included, counts as success.
            var ex = e.Error ?? (e.Result as Exception);

            InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();

            if (ex == null)
            {
                Export.Export.ShowFileSaveConfirmation(exportPath);
            }
            else
            {
                Export.Export.HandleFileSavingException(ex);
            }
        }

        private void listboxExportOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UnselectAll raises SelectionChanged again with nothing selected. This guard stops
            // that second call from recursing.
            if (listboxExportOptions.SelectedItem != null)
            {
                listboxExportOptions.UnselectAll();
            }
        }

        private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            var cell = dataGrid.CurrentCell;
            if (cell.Column != null)
            {
                // Column 0 is the simulation name column. Any later column maps to
                // SelectedMonitorPoints[column index - 1].
                if (dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column) > 0)
                {
                    CurrentMonitorPoint = dataHeader.SelectedMonitorPoints[dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column) - 1];
                }
                else
                {
                    CurrentMonitorPoint = null;
                }
            }
            else
            {
                CurrentMonitorPoint = null;
            }

            // IndexOf returns -1 for an item not in the grid. Otherwise slot 0 of the row holds
            // its simulation, so sorting the grid does not matter.
            if (dataHeader.HasReportingSimulations && dataGrid.CurrentItem != null && dataGrid.Items.IndexOf(dataGrid.CurrentItem) >= 0)
            {
                CurrentWrapper = (dataGrid.CurrentItem as object[])?[0] as CFDSimulationWrapper;
            }
            else
            {
                CurrentWrapper = null;
            }

            if (CurrentMonitorPoint != null && CurrentWrapper != null && dataHeader.SelectedVariable != null)
            {
                HasNewGoodData?.Invoke(this, null);
            }
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // The Popup style's EventSetter routes any button click inside a popup here, and that
            // click closes the popup.
            var popup = sender as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // MonitorPoint windows are always bound to the active simulation wrapper
            // No risk of changing
            if (CurrentMonitorPoint != null && CurrentWrapper != null && dataHeader.SelectedVariable != null)
            {
                dataHeader_PlotClicked(sender, null);
            }
            else
            {
                InsightApp.IssueInfo("Transient monitor data for this point cannot be plotted.\n\nThis may be caused by the simulation being steady-state, or, if transient, no transient data was collected for the specified variable.", "Plot Transient");
            }
        }

        private void menuItemUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentWrapper != null)
            {
                // Only this row's simulation is updated. The UpdatingPostData check in UpdateData
                // is not applied here.
                CurrentWrapper.UpdatePostData(this);
            }
        }

        private void menuItemCopy_Click(object sender, RoutedEventArgs e)
        {
            var returnString = new StringBuilder();
            object currentRow = null;
            foreach (DataGridCellInfo item in dataGrid.SelectedCells)
            {
                // A new line starts whenever the row changes, so the output assumes SelectedCells
                // are grouped by row.
                if (currentRow != null && currentRow != item.Item)
                {
                    // The comma left after the row's last cell is dropped, so two rows of two
                    // cells give "a,b" newline "c,d".
                    if (returnString.Length > 0)
                        returnString.Length--;
                    returnString.Append(Environment.NewLine);
                }

                currentRow = item.Item;
                // The column index indexes the row array directly. Index 0 is the simulation
                // wrapper, copied via ToString.
                var cellValue = (item.Item as object[])[dataGrid.Columns.IndexOf(item.Column)].ToString();
                double inum;
                // Numeric text is appended as a double, so "1.235E+05" is copied as 123500,
                // already rounded to four digits. Text such as "-" is copied as is.
                if (double.TryParse(cellValue.ToString(), out inum))
                {
                    returnString.Append(inum).Append(",");
                }
                else
                {
                    returnString.Append(cellValue.ToString()).Append(",");
                }
            }
            if (returnString.Length > 0)
                returnString.Length--;

            Clipboard.SetText(returnString.ToString(), TextDataFormat.CommaSeparatedValue);

            InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "Data copied successfully.");
        }

        private void buttonExceedance_Click(object sender, RoutedEventArgs e)
        {
            // The exceedance window shares this window's header instead of getting a copy.
            var win = new MonitorExceedanceWindow(dataHeader);
            win.Show();
        }

        private void dataHeader_DataChanged(object sender, EventArgs e)
        {
            UpdateDataGrid();
        }

        private void dataHeader_PlotClicked(object sender, EventArgs e)
        {
            var win = new MonitorPointTransientDataWindow(this);
            win.Show();
        }
        #endregion
    }
}

/*
 * Shows monitor-surface results as a grid with one row per reporting simulation and one column per
 * selected surface, with all values coming from the dataHeader control. When dataHeader reports
 * new data, UpdateDataGrid rebuilds the columns and turns its two-dimensional nullable Data array
 * into object arrays. Slot 0 of each array holds the simulation and slots 1..n hold formatted
 * values, matching the "[i+1]" column bindings. Cell selection resolves CurrentMonitorSurface and
 * CurrentWrapper, and the transient plot window is opened with this window. Post-data updates go
 * through CFDSimulationWrapper, and Excel export runs on a BackgroundWorker; demo mode turns off
 * the grid's built-in clipboard copy and blocks export.
 */
namespace Insight.CFD.UserInterface
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using InFlux.ViewModels;
	using Insight.CFD.PostProcessing;
	using Insight.Export;


	public partial class MonitorSurfaceWindow : Window, INotifyPropertyChanged
	{
		// data for plotting
		public MonitorSurface CurrentMonitorSurface { get; set; }
		/// <summary>
		/// Set by dataGrid_SelectedCellsChanged from slot 0 of the current row, and null when no
		/// row is current.
		/// </summary>
		public CFDSimulationWrapper CurrentWrapper { get; set; }

		/// <summary>
		/// Raised with null arguments after every grid rebuild, even an empty one, and when a
		/// selection resolves both a surface and a simulation.
		/// </summary>
		public event EventHandler HasNewGoodData;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Written on the UI thread before the worker starts, then read by ExportWorker_DoWork and
		/// the completion handler.
		/// </summary>
		private string exportPath;


		public MonitorSurfaceWindow() : base()
		{
			InitializeComponent();
			      Owner = Application.Current.MainWindow;

			// Builds a pack URI from the product-specific icon path, so each product shows its own
			// window icon.
			Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));

			// Checked once at construction and only informs the user; nothing is updated here.
			if (CFDProject.CurrentCFDProject.MonitorSurfaces.Any(m => !m.IsUpToDate)) //if not all are up to date
			{
				InsightApp.IssueInfo("Some data for the monitor Surfaces is not up to date.\n\nTo update the data, press 'Update'.", "Monitor Surface Data");
			}

			if (AppViewModel.Current.InDemoMode)
			{
				dataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.None;
			}

			// Data generation waits until the window has loaded; the handler detaches itself so it
			// runs only once.
			Loaded += MonitorSurfaceWindow_Loaded;
		}

		//For some reason doing this on the XAML level, lag was introduced to this app. No idea why.
		// Generate columns for each selected monitor surface

		private void GenerateColumns()
		{
			// Clearing first keeps repeated rebuilds from piling up columns.
			dataGrid.Columns.Clear();

			var col = new DataGridTemplateColumn()
			{
				Header = "Simulation Name",
				CellStyle = (Style)mainGrid.Resources["cellStyleLeft"],
				CellTemplate = (DataTemplate)Resources["SimulationWrapperTemplate"]
			};
			dataGrid.Columns.Add(col);


			List<MonitorSurface> list = dataHeader.SelectedMonitorSurfaces;
			// Each binding indexes into the row's object array. For example, the second selected
			// surface (i = 1) binds to "[2]", because slot 0 holds the simulation.
			for (int i = 0; i < list.Count; i++)
			{
				var f = new DataGridTextColumn()
				{
					Header = list[i].Name,
					Binding = new Binding("[" + (i + 1).ToString() + "]")
				};
				dataGrid.Columns.Add(f);
			}
		}

		private void UpdateDataGrid()
		{
			// Skipped entirely while a post-data update is running, so the grid keeps its previous
			// contents.
			if (!CFDSimulationWrapper.UpdatingPostData)
			{
        GenerateColumns();
        
        int rowCount = dataHeader.Data.GetLength(0);
				// GetLength(1) is read only when rows exist; zero rows or columns gives an empty
				// item list.
				int colCount = rowCount > 0 ? dataHeader.Data.GetLength(1) : 0;

				List<object[]> combinedData = new List<object[]>();
				if (rowCount > 0 && colCount > 0)
				{
					for (int i = 0; i < rowCount; i++)
					{
						var fullRow = new object[colCount + 1];

						// Assumes ReportingSimulations is in the same order as the rows of Data.
						fullRow[0] = dataHeader.ReportingSimulations[i]; //Header

						for (int j = 0; j < colCount; j++)
						{
							var val = dataHeader.Data[i, j];
							// "g4" keeps four significant digits: 1234.567 becomes "1235" and
							// 0.000123456 becomes "0.0001235".
							fullRow[j + 1] = val.HasValue ? val.Value.ToString("g4") : "-"; //fullrow shifted by one because of the naming header
						}
						combinedData.Add(fullRow);
					}
				}

				dataGrid.ItemsSource = combinedData;

				HasNewGoodData?.Invoke(this, null);
			}

		} 

		private void popup_Click(object sender, RoutedEventArgs e)
		{
			var popup = (sender as Popup);
			if (popup != null)
			{
				popup.IsOpen = false;
			}
		}

		private void MonitorSurfaceWindow_Loaded(object sender, RoutedEventArgs e)
		{
			dataHeader.GenerateData();

			// Detaching makes sure GenerateData runs on the first load only.
			Loaded -= MonitorSurfaceWindow_Loaded;
		}

		private void MonitorSurfaceData_Closing(object sender, CancelEventArgs e)
		{
			// Releases dataHeader's subscriptions before the window goes away, then hands focus
			// back to the main window.
			dataHeader.UnsubscribeEvents();

			Application.Current.MainWindow.Activate();
			Application.Current.MainWindow.Focus();
		}

		/// <summary>
		/// Calls the update data() function for the selected list of simulations.
		/// </summary>
		private void UpdateData (CFDSimulationWrapper simulationToUpdate)
		{
			UpdateData(new List<CFDSimulationWrapper>(1) { simulationToUpdate });
		}
		private void UpdateData(List<CFDSimulationWrapper> simulationsToUpdate = null)
    {
      if (!CFDSimulationWrapper.UpdatingPostData)
			{
        // A null argument means every simulation that Monitor reports as needing an update.
        List<CFDSimulationWrapper> simulations = simulationsToUpdate == null ? Monitor.GetAllRequiringUpdates() : simulationsToUpdate;

        // Only FireSimulation instances are kept. An explicit request for other simulation types
        // therefore ends in the "up to date" message below.
        simulations = simulations.Where (w=>w is FireSimulation).ToList();

        if (simulations.Count == 0)
				{
					InsightApp.IssueInfo("The monitor surface data for all complete simulations is up to date.\n\nEmpty cells, or cells marked with '-', are usually caused by the requested data being unavailable for the simulation.", "Monitor Surface Data");
					return;
				}

				CFDSimulationWrapper.UpdateAllPostData(simulations, this);
			}

		}

		private void buttonUpdate_Click(object sender, RoutedEventArgs e)
		{
			UpdateData();
		}

		private void buttonExport_Click(object sender, RoutedEventArgs e)
		{
			popupExportResults.IsOpen = true;
			// Closing the popup unchecks the export toggle button.
			popupExportResults.Closed += (senderClosed, eClosed) =>
			{
				buttonExport.IsChecked = false;
			};
		}

		private void menuItemExportSelectedVariable_Click(object sender, RoutedEventArgs e)
		{
			// Exports only the variable index currently selected in dataHeader.
			ExportData(new List<int>(1) { dataHeader.SelectedVariable });
			listboxExportOptions.UnselectAll();
		}

		private void menuItemExportAllVariables_Click(object sender, RoutedEventArgs e)
		{
			ExportData();
			listboxExportOptions.UnselectAll();
		}

		private void ExportData(List<int> variablesToExport = null)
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

			string path = Insight.Export.Export.ExportDialog(new[] { ExportFileTypes.Excel });
			if (path != null)
			{
				InsightApp.Current.NewNotificationWindow("Data Export", "Exporting monitor surface data...", this);
				InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate(true);

				exportPath = path;

				var worker = new System.ComponentModel.BackgroundWorker();
				worker.DoWork += ExportWorker_DoWork;
				worker.RunWorkerCompleted += ExportWorker_RunWorkerCompleted;

				if (variablesToExport == null)
				{
					// Null means all variable indices from 0 through 4.
					variablesToExport = Enumerable.Range(0, 5).ToList();
				}

				// Values are read on the UI thread and packed in the order ExportWorker_DoWork
				// unpacks them: surfaces, variables, time, peak flag.
				worker.RunWorkerAsync(new object[] { dataHeader.SelectedMonitorSurfaces, variablesToExport, dataHeader.RequestedTime, dataHeader.PeakTransientSelected });

			}
		}

		private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var args = e.Argument as object[];
			var surfaces = args[0] as List<MonitorSurface>;
			var variablesToExport = args[1] as List<int>;
			// These unboxing casts need RequestedTime to be a float and PeakTransientSelected to
			// be a bool exactly.
			var requestedTimeForSteady = (float)args[2];
			var peakTransientSelected = (bool)args[3];

			// Uses all completed simulations in the project, not only the rows shown in the grid.
			e.Result = CFDExport.ExportMonitorSurfaceData(exportPath, surfaces, variablesToExport, CFDProject.CurrentCFDProject.AllCompletedSimulations.ToList(), requestedTimeForSteady, peakTransientSelected, true);
		}

		private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Treats a thrown error and an Exception returned as the result the same way.
			var excepion = e.Error ?? (e.Result as Exception);

			// The progress notification is hidden before either the confirmation or the error
			// handling is shown.
			InsightApp.Current.NotificationWindow.HideWindowNowUnsafe();

			if (excepion == null)
			{
				Insight.Export.Export.ShowFileSaveConfirmation(exportPath);
			}
			else
			{
				Insight.Export.Export.HandleFileSavingException(excepion);
			}
		}

		private void listboxExportOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The list acts as a menu, so any selection is cleared at once and none lasts.
			if (listboxExportOptions.SelectedItem != null)
			{
				listboxExportOptions.UnselectAll();
			}
		}

		private void dataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			var cell = dataGrid.CurrentCell;

			// The first column is a simulation wrapper headers.
			// attempt to get the monitorsurface
			if (cell.Column != null) //so if not equals null
			{
				// Column 0 holds the simulation names and maps to no surface.
				if (dataGrid.Columns.IndexOf(cell.Column) > 0)
				{
					// Column index 1 maps to SelectedMonitorSurfaces[0], matching GenerateColumns.
					CurrentMonitorSurface = dataHeader.SelectedMonitorSurfaces[dataGrid.Columns.IndexOf(cell.Column) - 1]; //index shifted by one because of the naming header
				}
				else
				{
					CurrentMonitorSurface = null; //not interested in the naming column
				}
			}
			else
			{
				CurrentMonitorSurface = null;
			}

			//attempt to get the simulation wrapper
			if (dataHeader.HasReportingSimulations && (dataGrid.CurrentItem != null && (dataGrid.Items.IndexOf(dataGrid.CurrentItem) >= 0)))
			{
				// The as-casts leave CurrentWrapper null if the row is not an object array or slot
				// 0 is not a simulation.
				CurrentWrapper = (dataGrid.CurrentItem as object[])?[0] as CFDSimulationWrapper;
			}
			else
			{
				CurrentWrapper = null;
			}

			if (CurrentMonitorSurface != null && CurrentWrapper != null)
			{
				HasNewGoodData?.Invoke(this, null);
			}
		}

		private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (CurrentMonitorSurface != null && CurrentWrapper != null)
			{
				// Reuses the plot handler with null event arguments.
				dataHeader_PlotClicked(sender, null);
			}
			else
			{
				InsightApp.IssueInfo("Transient monitor data for this surface cannot be plotted.\n\n" +
					"This may be caused by the simulation being steady-state, or, " +
					"if transient, no transient data was collected for the specified variable.", "Plot Transient");
			}
		}

		private void menuItemUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (CurrentWrapper != null)
			{
				// Updates only the simulation of the current row.
				CurrentWrapper.UpdatePostData(this);
			}
		}

		private void menuItemCopy_Click(object sender, RoutedEventArgs e)
		{
			var sb = new System.Text.StringBuilder();

			object lastItem = null;
			// A change of cell.Item starts a new line, after the trailing comma is trimmed. Two
			// rows of two cells give "a,b", a newline, then "c,d".
			foreach (var cell in dataGrid.SelectedCells)
			{
				if (lastItem != null && lastItem != cell.Item) //if on new line
				{
					if (sb.Length > 0)
					{
						sb.Length--; //get rid of the last comma
					}
					sb.Append(Environment.NewLine);
				}
				lastItem = cell.Item;
				// The column index doubles as the slot index, so column 0 copies the simulation's
				// ToString text.
				var cellContent = ((object[])cell.Item)[dataGrid.Columns.IndexOf(cell.Column)].ToString();
				// Values were already rounded to "g4" text in UpdateDataGrid. Parsed numbers are
				// written back in the double's default form, while text such as "-" is kept as it
				// is.
				if (double.TryParse(cellContent.ToString(), out double val)) //the numbers get rounded here
				{
					sb.Append(val).Append(",");
				}
				else
				{
					sb.Append(cellContent.ToString()).Append(",");
				}

			}
			if (sb.Length > 0)
			{
				sb.Length--; //lastComma
			}

			// Placed on the clipboard in comma-separated-value format.
			Clipboard.SetText(sb.ToString(), TextDataFormat.CommaSeparatedValue);
			InsightApp.NewPunchyNotificationWindow("Copy to Clipboard", "Data copied successfully.");
		}

		private void buttonExceedance_Click(object sender, RoutedEventArgs e)
		{
			// Opens on the surfaces tab with this window's selection.
			var exceedanceWindow = new MonitorExceedanceWindow(dataHeader);
			// Receives the shared dataHeader, and a new window opens on every click.
			exceedanceWindow.Show();
		}

		private void dataHeader_DataChanged(object sender, EventArgs e)
		{
			UpdateDataGrid();
		}

		private void dataHeader_PlotClicked(object sender, EventArgs e)
		{
			// A new, separate plot window is created on every call.
			var transientDialog = new MonitorSurfaceTransientDataWindow(this);
			transientDialog.Show();
		}
	}
}

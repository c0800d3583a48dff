/*
 * Connects the Detect3D control's menu items to the project held in Project.Current, covering the
 * main menu, tutorial, calculation, pick-tool, calculator and context-menu entries, and to the
 * windows, exports and viewport flags that act on that project. Most handlers first check that the
 * project has what the action needs, such as detectors, targets, zones or geometry, and show an
 * information message instead of acting when it does not. Export handlers share one flow: ask for
 * a file through the export dialog, stop on a null result, then pick the exporter by the chosen
 * file's extension. The label and visibility context-menu handlers share one toggle rule that
 * brings a whole collection to a single state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using devDept.Eyeshot;
using devDept.Geometry;
using Insight;
using Insight.Export;
using Insight.Geometry;
using Insight.UserInterface;
using Insight.ViewModels;
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using MessageBox = Insight.UserInterface.MessageBox;

namespace Detect3D.UserInterface
{
	public partial class Detect3DUI : UserControl, INotifyPropertyChanged
	{
		#region Main Menu Handlers

		/// <summary>
		/// Handles the Click event of the menuItemZoomOut control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemZoomOut_Click(object sender, RoutedEventArgs e)
		{
			// Zooms the Eyeshot viewport out by the fixed amount 50, so every click steps by the
			// same amount.
			EyeshotViewport.ZoomOut(50);
		}

		/// <summary>
		/// Handles the Click event of the menuItemZoomFit control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemZoomFit_Click(object sender, RoutedEventArgs e)
		{
			// Fits the view through the class's ZoomFit helper rather than calling the viewport
			// directly.
			ZoomFit();
		}

		/// <summary>
		/// Handles the Click event of the menuItemResultsTable control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemResultsTable_Click(object sender, RoutedEventArgs e)
		{
			// Both flags are passed as true, the same call buttonShowCoverage_Click makes, so the
			// menu item and the button show the results table the same way.
			ShowResultsTable(true, true);
		}

		private void menuItemTargetTable_Click(object sender, RoutedEventArgs e)
		{
			// Same call as buttonShowTargetResults_Click, so the menu and the button open the
			// target table identically.
			ShowTargetTable();
		}

		private void buttonShowCoverage_Click(object sender, RoutedEventArgs e)
		{
			// Identical to the results-table menu handler, with both flags true.
			ShowResultsTable(true, true);
		}

		private void buttonShowTargetResults_Click(object sender, RoutedEventArgs e)
		{
			ShowTargetTable();
		}

		private void menuItemDetectorDatbase_Click(object sender, RoutedEventArgs e)
		{
			// Opens the detector model database table with no precondition on the project's
			// contents.
			ShowModelDatabaseTable();
		}

		private void menuItemProjectOptions_Click(object sender, RoutedEventArgs e)
		{
			// Switches to the project items tab first, then expands and selects the settings node,
			// so the settings entry is both visible and active in the tree.
			tabItemProjectItems.IsSelected = true;
			treeViewItemSettings.IsExpanded = true;
			treeViewItemSettings.IsSelected = true;
		}

		private void menuItemSetProjectDefaults_Click(object sender, RoutedEventArgs e)
		{
			// Resets the current project's settings to their defaults at once, with no
			// confirmation prompt before the values change.
			Project.Current.ProjectSettings.RevertToDefaults(null);
		}

		/// <summary>
		/// Handles the Click event of the menuItemAboutFireMapping control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemAboutFireMapping_Click(object sender, RoutedEventArgs e)
		{
			AboutUsWindow aboutUsWindow = new AboutUsWindow();
			// Show opens the window modeless, so the main window stays usable while it is open.
			aboutUsWindow.Show();
		}

		/// <summary>
		/// Handles the Click event of the menuItemReleaseNotes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemReleaseNotes_Click(object sender, RoutedEventArgs e)
		{
			ReleaseNotesWindow notesWindow = new ReleaseNotesWindow(true);
			// The true argument is passed to the release notes window as given, and the window
			// opens modeless.
			notesWindow.Show();
		}

		private void menuItemExportFlameDetectorLayout_Click(object sender, RoutedEventArgs e)
		{
			// Exporting needs at least one flame detector. With none, only an information message
			// is shown and no dialog opens.
			if (Project.Current.FireProject.FlameDetectors.Count == 0)
			{
				InsightApp.IssueInfo("There are currently no flame detectors defined in the project.\n\nTo export the layout, add some flame detectors (Project Menu > Add Item > Flame Detector).", "Export Information");
			}
			else
			{
				// The dialog offers Excel and PDF. A null result ends the handler with nothing
				// exported.
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel, ExportFileTypes.PDF });
				if (filename != null)
				{
					// The exporter is chosen by the file's extension: PDF goes to the flame layout
					// export, Excel to the shared detector layout workbook, and a name matching
					// neither does nothing.
					if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.PDF))
					{
						Export.ExportFlameDetectorLayout(filename);
					}
					else if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.Excel))
					{
						// The true second argument is what separates this call from the gas
						// handler's call to the same method, which passes false.
						Export.ExportDetectorLayoutExcel(filename, true, null);
					}
				}
			}
		}

		private void menuItemExportGasDetectorLayout_Click(object sender, RoutedEventArgs e)
		{
			// An empty AllGasDetectors collection stops the export with an information message
			// before any dialog is shown.
			if (Project.Current.GasProject.AllGasDetectors.Count == 0)
			{
				InsightApp.IssueInfo("There are currently no gas detectors defined in the project.\n\nTo export the layout, add some gas detectors (Project Menu > Add Item > Point Gas Detector, Open-Path Gas Detector or Acoustic Leak Detector).", "Export Information");
			}
			else
			{
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel, ExportFileTypes.PDF });
				if (filename != null)
				{
					if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.PDF))
					{
						// A PDF file name goes to the gas layout export, mirroring the flame
						// handler's dispatch.
						Export.ExportGasDetectorLayout(filename);
					}
					else if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.Excel))
					{
						// Passing false here, against true in the flame handler, is the only
						// difference between the two Excel layout calls.
						Export.ExportDetectorLayoutExcel(filename, false, null);
					}
				}
			}
		}

		private void menuItemExportZoneLayout_Click(object sender, RoutedEventArgs e)
		{
			// When there are no zones, the message depends on the application mode: in
			// ZoneLicensing mode the user is told to add and unlock zones, otherwise only to add
			// them.
			if (Project.Current.Zones.Count == 0)
			{
				if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
				{
					InsightApp.IssueInfo("There are currently no unlocked zones defined in the project.\n\nTo export the layout, add and unlock some zones.", "Export Information");
				}
				else
				{
					InsightApp.IssueInfo("There are currently no zones defined in the project.\n\nTo export the layout, add some zones.", "Export Information");
				}
			}
			else
			{
				// Only Excel is offered for the zone layout, so no extension dispatch follows.
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel });
				if (filename != null)
				{
					// Passes false. menuItemExportZoneLayoutWithCoverage_Click calls the same
					// method with true.
					Export.ExportZoneLayoutExcel(filename, false);
				}
			}
		}

		private void menuItemExportZoneCoverage_Click(object sender, RoutedEventArgs e)
		{
			// Emptiness is judged by the fire and gas zone counts added together. For example, 0
			// fire zones and 2 gas zones gives 2, and the export goes ahead.
			if (Project.Current.FireProject.FireZones.Count + Project.Current.GasProject.GasZones.Count == 0)
			{
				if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
				{
					InsightApp.IssueInfo("There are currently no unlocked zones defined in the project.\n\nTo export the coverage, add and unlock some zones.", "Export Information");
				}
				else
				{
					InsightApp.IssueInfo("There are currently no zones defined in the project.\n\nTo export the coverage, add some zones.", "Export Information");
				}
			}
			// otherwise find out if any zones are not UpToDate
			else if (Project.Current.FireAndGasZones.Any(z => !z.IsUpToDate))
			{
				// A zone that is not up to date only raises a warning. The export is dropped only
				// when the warning returns Cancel; any other answer continues to the same dialog
				// and export as the up-to-date branch.
				if (InsightApp.IssueWarning("Some zones are not up to date, which causes inaccurate coverage statistics. To update the project, click 'Update All' on results window.", "Zone coverage warning") == MessageBoxResult.Cancel)
				{
					return;
				}

				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel });
				if (filename != null)
				{
					// Null is passed as the second argument, the same as in the up-to-date branch,
					// so both paths produce the same export.
					Export.ExportZoneCoverageExcel(filename, null);
				}
			}
			else
			{
				// Reached when every zone in FireAndGasZones is up to date, so no warning is
				// shown.
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel });
				if (filename != null)
				{
					Export.ExportZoneCoverageExcel(filename, null);
				}
			}
		}

		private void menuItemTargetDataCoverage_Click(object sender, RoutedEventArgs arg)
		{
			// Both presence checks are computed up front so the three message cases below can name
			// exactly what is missing.
			bool hasFlameDetectors = Project.Current.FireProject.FlameDetectors.Count > 0;
			bool hasTargets = Project.Current.FireProject.Targets.Count > 0;

			// Case order matters. With both missing, each single check below would also be true
			// and the first of them would give an incomplete message, so the combined case must
			// come first.
			if (!hasFlameDetectors && !hasTargets)
			{
				string message = "Please add flame detectors and targets to the project in order to show the target results table.";
				MessageBoxResult result = MessageBox.Show(message, "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
			}
			else if (!hasFlameDetectors)
			{
				string message = "Please add flame detectors to the project in order to show the target results table.";
				MessageBoxResult result = MessageBox.Show(message, "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
			}
			else if (!hasTargets)
			{
				string message = "Please add targets to the project in order to show the target results table.";
				MessageBoxResult result = MessageBox.Show(message, "Target Results Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);
			}
			else
			{
				// Reached only with at least one flame detector and one target. The dialog offers
				// Excel and PDF, and the extension decides between the two static Target
				// exporters.
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel, ExportFileTypes.PDF });
				if (filename != null)
				{
					if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.PDF))
					{
						Target.ExportToPDF(filename);
					}
					else if (ExportFileInfo.CompareExtension(filename, ExportFileTypes.Excel))
					{
						// An extension that is neither PDF nor Excel falls through without
						// exporting anything.
						Target.ExportToExcel(filename);
					}
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the menuItemExportZoneLayoutWithCoverage control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemExportZoneLayoutWithCoverage_Click(object sender, RoutedEventArgs e)
		{
			// The emptiness test uses Project.Current.Zones, while the staleness test below uses
			// FireAndGasZones.
			if (Project.Current.Zones.Count == 0)
			{
				if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
				{
					InsightApp.IssueInfo("There are currently no unlocked zones defined in the project.\n\nTo export the layout and coverage, add and unlock some zones.", "Export Information");
				}
				else
				{
					InsightApp.IssueInfo("There are currently no zones defined in the project.\n\nTo export the layout and coverage, add some zones.", "Export Information");
				}
			}
			// otherwise find out if any zones are not UpToDate
			else if (Project.Current.FireAndGasZones.Any(z => !z.IsUpToDate))
			{
				// As in the coverage export, only Cancel stops the export. After the warning, the
				// stale-zone path exports exactly as the up-to-date path does.
				if (InsightApp.IssueWarning("Some zones are not up to date, which causes inaccurate coverage statistics. To update the project, click 'Update All' on results window.", "Zone coverage warning") == MessageBoxResult.Cancel)
				{
					return;
				}
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel});
				if (filename != null)
				{
					// Passes true, the flag that differs from the plain zone layout export, which
					// passes false to the same method.
					Export.ExportZoneLayoutExcel(filename, true);
				}
			}
			else
			{
				string filename = Insight.Export.Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel });
				if (filename != null)
				{
					Export.ExportZoneLayoutExcel(filename, true);
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the menuItemProjectInfo control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemProjectInfo_Click(object sender, RoutedEventArgs e)
		{
			// Opens the project information window through the class's shared helper.
			ShowProjectInfoWindow();
		}

		/// <summary>
		/// Handles the Click event of the menuItemInstallationNotes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemInstallationNotes_Click(object sender, RoutedEventArgs e)
		{
			// Installation notes need at least one detector of either kind. Flame and gas counts
			// are summed, so a single gas detector is enough.
			if (Project.Current.FireProject.FlameDetectors.Count + Project.Current.GasProject.AllGasDetectors.Count == 0)
			{
				InsightApp.IssueInfo("There are no detectors defined in the project.\n\nPlease add some fire or gas detectors to add installation notes.", "Installation Notes Warning");
			}
			else
			{
				InstallationNotesWindow installationNotesWindow = new InstallationNotesWindow();
				// Opened modeless, like most windows in this class.
				installationNotesWindow.Show();
			}
		}

		/// <summary>
		/// Handles the Click event of the menuItemMeasure control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemMeasure_Click(object sender, RoutedEventArgs e)
		{
			// Hands control to measurePickTool's ClickPick; this handler does nothing further.
			measurePickTool.ClickPick(); 
		}

		/// <summary>
		/// Handles the Click event of the menuItemAimDetector control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemAimDetector_Click(object sender, RoutedEventArgs e)
		{
			FlameDetectorAimingWindow window = new FlameDetectorAimingWindow();
			// Opens the aiming window without checking whether any flame detector exists.
			window.Show();
		}

		private void menuItemServerConnection_Click(object sender, RoutedEventArgs e)
		{
			// TestLicenseServerConnection reports failure by returning an exception rather than
			// throwing it, so a null return is read as success.
			Exception exception = Insight.Licensing.InsightLicense.TestLicenseServerConnection();
			if (exception == null)
			{
				MessageBox.Show("The connection to the license server was successful.", "Server Connection Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				// On failure, only the exception's Message is shown, appended after the fixed
				// explanatory text.
				MessageBox.Show("The connection to the license server was unsuccessful and returned the following exception:\n\n" + exception.Message, "Server Connection Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		private void tabItemAddItem_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// While the project is locked, the project items tab is forced back to visible
			// whenever it is not visible when this event fires. An unlocked project leaves the tab
			// alone.
			if (Project.Current.Locked && tabItemProjectItems.Visibility != Visibility.Visible)
			{
				tabItemProjectItems.Visibility = Visibility.Visible;
			}
		}

		#region Main Menu File

		/// <summary>
		/// Handles the Click event of the menuItemOpenRecent control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemOpenRecent_Click(object sender, RoutedEventArgs e)
		{
			// The clicked item's header text is used directly as the path to load, so the header
			// must hold the full file name. OriginalSource is used rather than sender to reach the
			// submenu entry that was clicked.
			string filename = (e.OriginalSource as MenuItem).Header.ToString();
			Project.Current.LoadProject(filename);
		}
		#endregion // File Menu


		#region Tutorial

		private void menuItemLoadTutorialHelp_Click(object sender, RoutedEventArgs e)
		{
			// The help file is named without a directory, and no parent control is passed.
			System.Windows.Forms.Help.ShowHelp(null, "TellaFen Documentation.chm");		
		}
		
		private void menuItemLoadGeometry_Click(object sender, RoutedEventArgs e)
		{
			// label menu items with Tag property as the actual file name
			string fileName = (sender as MenuItem).Tag.ToString();
			// The directory is read here but validated only in the check below. The file name
			// comes from the clicked item's Tag.
			string tutorialDirectory = Detect3DAppSetup.Singleton.TutorialDirectory;

			// checks that the tutorial directory is valid
			if (!Detect3DAppSetup.Singleton.CheckTutorialDirectory(true))
			{
				// Loading stops with an error when the tutorial directory fails validation. The
				// file-existence check runs only after this one passes.
				InsightApp.IssueError("The tutorial directory is not set correctly.", "Tutorial Load Error", false);
				return;
			}

			// checks that the file exists in the tutorial directory
			if (!Detect3DAppSetup.Singleton.CheckFileInTutorialDirectory(fileName))
			{
				// A file name in the Tag that is not found in the tutorial directory stops loading
				// with an error.
				InsightApp.IssueError("The geometry file does not exist in the tutorial directory.", "Geometry File Load Error", false);
				return;
			}

			// A blank project loads without asking. Otherwise the user must answer OK to load the
			// geometry into the current project, and any other answer cancels.
			if (!Project.Current.IsBlank)
			{
				string question = "The geometry file will be loaded into the current project.\n\nContinue?";
				if (InsightApp.IssueQuestion(question, "Load Tutorial Geometry") != MessageBoxResult.OK)
				{
					return;
				}
			}

			// The path is built by plain string concatenation, so no separator is inserted between
			// directory and file name. After loading, the project items tab is selected and the
			// geometry node expanded to show the result.
			Geometry.LoadGeometryFromFile(tutorialDirectory + fileName);
			tabItemProjectItems.IsSelected = true;
			treeViewItemGeometry.IsExpanded = true;
		}

		private void menuItemCropGeometry_Click(object sender, RoutedEventArgs e)
		{
			// Cropping needs existing geometry, so the crop window opens only when the project's
			// geometry collection has entries.
			if (Project.Current.Geometry.Count > 0)
			{
				CropGeometry cropWindow = new CropGeometry();
				cropWindow.Show();
			}
			else
			{
				InsightApp.IssueInfo("There is no geometry in the project to crop.", "Geometry Crop");
			}
		}

		private void menuItemSimplifyGeometry_Click(object sender, RoutedEventArgs e)
		{
			// Same rule as cropping: simplification opens only when there is geometry.
			if (Project.Current.Geometry.Count > 0)
			{
				GeometrySimplification geometrySimplification = new GeometrySimplification();
				geometrySimplification.Show();
			}
			else
			{
				InsightApp.IssueInfo("There is no geometry in the project to simplify.", "Geometry Simplification");
			}
		}
		#endregion // Tutorial

		#region Calculations

		private void menuItemMaintenanceData_Click(object sender, RoutedEventArgs e)
		{
			// There are three outcomes: no zones, every zone locked, or at least one unlocked
			// zone. All returns true on an empty collection, which is why the zero-count check
			// must come first to give the right message.
			if (Project.Current.AllZones.Count == 0)
			{
				InsightApp.IssueInfo("There are no zones currently defined in the project.\n\nTo output combinatoric data, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.AllZones.All(z => z.Locked))
			{
				InsightApp.IssueInfo("Results are not available for locked zones, and all zones in this project are locked.\n\nTo output combinatoric data, you must first define and unlock zones.", "Zone Information");
			}
			else
			{
				// With a mix of locked and unlocked zones, the user is told that only unlocked
				// zones produce data, and the window still opens afterwards. For example, 3 zones
				// with 1 locked shows the note and then the window.
				if (Project.Current.AllZones.Any(z => z.Locked))
				{
					InsightApp.IssueInfo("Data can be output for unlocked zones only.", "Zone Information");
				}

				CombinatoricAnalysisWindow window = new CombinatoricAnalysisWindow();
				window.Show();
			}
		}


		/// <summary>
		/// Handles the Click event of the menuItemDetectorRankings control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemDetectorRankings_Click(object sender, RoutedEventArgs e)
		{
			// Checks run in order: zones exist, not all are locked, and there is at least one
			// detector of any kind. Only then is the zone read from the clicked element.
			if (Project.Current.AllZones.Count == 0)
			{
				InsightApp.IssueInfo("There are no zones currently defined in the project.\n\nTo rank detectors, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.AllZones.All(z => z.Locked))
			{
				InsightApp.IssueInfo("Results are not available for locked zones, and all zones in this project are locked.\n\nTo rank detectors, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.FireProject.FlameDetectors.Count + Project.Current.GasProject.AllGasDetectors.Count == 0)
			{
				InsightApp.IssueInfo("There are no detectors currently defined in the project.\n\nTo rank detectors, you must first add detectors to the project.", "Detector Information");
			}
			else
			{
				// The zone comes from the DataContext of the element that raised the click, so the
				// command acts on the zone that menu item is bound to.
				CommonZone zone = (e.OriginalSource as Control).DataContext as CommonZone;
				// The detector type must match the zone: a fire zone needs flame detectors and any
				// other zone needs gas detectors, even though the earlier check accepted either
				// kind. For example, a fire zone in a project with only gas detectors gets this
				// message.
				if (zone.IsFireZone && Project.Current.FireProject.FlameDetectors.Count == 0)
				{
					InsightApp.IssueInfo("You have selected to rank a fire zone but there are no flame detectors in the project.\n\nTo rank flame detectors, you must first add flame detectors to the project.", "Detector Information");
				}
				else if (!zone.IsFireZone && Project.Current.GasProject.AllGasDetectors.Count == 0)
				{
					InsightApp.IssueInfo("You have selected to rank a gas zone but there are no gas detectors in the project.\n\nTo rank gas detectors, you must first add gas detectors to the project.", "Detector Information");
				}
				else
				{
					// The true argument is passed to the ranking window as given, and the window
					// opens modeless.
					DetectorRankingWindow window = new DetectorRankingWindow(zone, true);
					window.Show();
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the menuItemDetectorContributions control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemDetectorContributions_Click(object sender, RoutedEventArgs e)
		{
			// Same three checks, in the same order, as the ranking handler, with
			// contribution-specific messages.
			if (Project.Current.AllZones.Count == 0)
			{
				InsightApp.IssueInfo("There are no zones currently defined in the project.\n\nTo obtain the detector contributions, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.AllZones.All(z => z.Locked))
			{
				InsightApp.IssueInfo("Results are not available for locked zones, and all zones in this project are locked.\n\nTo obtain the detector contributions, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.FireProject.FlameDetectors.Count + Project.Current.GasProject.AllGasDetectors.Count == 0)
			{
				InsightApp.IssueInfo("There are no detectors currently defined in the project.\n\nTo obtain the detector contributions, you must first add detectors to the project.", "Detector Information");
			}
			else
			{
				CommonZone zone = (e.OriginalSource as Control).DataContext as CommonZone;
				// As in ranking, a fire zone needs flame detectors and a non-fire zone needs gas
				// detectors.
				if (zone.IsFireZone && Project.Current.FireProject.FlameDetectors.Count == 0)
				{
					InsightApp.IssueInfo("You have selected a fire zone but there are no flame detectors in the project.\n\nTo obtain flame detector contributions, you must first add flame detectors to the project.", "Detector Information");
				}
				else if (!zone.IsFireZone && Project.Current.GasProject.AllGasDetectors.Count == 0)
				{
					InsightApp.IssueInfo("You have selected a gas zone but there are no gas detectors in the project.\n\nTo obtain gas detector contributions, you must first add gas detectors to the project.", "Detector Information");
				}
				else
				{
					// The contributions window gets the clicked zone and true, and opens modeless.
					DetectorContributions window = new DetectorContributions(zone, true);
					window.Show();
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the menuItemOptimization control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void menuItemOptimization_Click(object sender, RoutedEventArgs e)
		{
			// Zone Licensing mode blocks optimization before any zone check, so the mode message
			// is shown even for a project with no zones.
			if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing)
			{
				InsightApp.IssueInfo("Optimization is not available in Zone Licensing mode.", "Licensing Restriction");
			}
			else if (Project.Current.AllZones.Count == 0)
			{
				InsightApp.IssueInfo("There are no zones currently defined in the project.\n\nTo optimize a detector layout, you must first define and unlock zones.", "Zone Information");
			}
			else if (Project.Current.AllZones.All(z => z.Locked))
			{
				InsightApp.IssueInfo("Optimization is available for locked zones, and all zones in this project are locked.\n\nTo optimize a detector layout, you must first define and unlock zones.", "Zone Information");
			}
			else
			{
				CommonZone zone = (e.OriginalSource as Control).DataContext as CommonZone;
				// A null zone DataContext opens nothing.
				if (zone != null)
				{
					Optimization.OptimizationController controller = new Optimization.OptimizationController(zone);
					// ShowDialog makes optimization modal, so this handler blocks until the
					// controller's dialog closes, unlike the Show calls used for the other
					// windows.
					controller.ShowDialog();
				}
			}
		}

		#endregion // Calculations

		#region Pick Tool

		private void menuItemPickSelectVertices_Checked(object sender, RoutedEventArgs e)
		{
			// Each pick-tool menu pair sets one viewport flag to the item's checked state: Checked
			// sets true and Unchecked sets false.
			this.EyeshotViewport.PickToolSelectPoints = true;
		}

		private void menuItemPickSelectVertices_Unchecked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSelectPoints = false;
		}

		private void menuItemPickSelectEdges_Checked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSelectEdges = true;
		}

		private void menuItemPickSelectEdges_Unchecked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSelectEdges = false;
		}

		private void menuItemPickSelectFaces_Checked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSelectSurfaces = true;
		}

		private void menuItemPickSelectFaces_Unchecked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSelectSurfaces = false;
		}

		private void menuItemPickTransparency_Checked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSeeThroughTransparency = true;
		}

		private void menuItemPickTransparency_Unchecked(object sender, RoutedEventArgs e)
		{
			this.EyeshotViewport.PickToolSeeThroughTransparency = false;
		}

		#endregion // Pick Tool

		#region Calculators

		private void menuItemExportDetectorsToCAD_Click(object sender, RoutedEventArgs e)
		{
			// A local function that opens the CAD export window modelessly. It is called only once
			// at least one detector exists.
			void exportToCAD()
			{
				ExportDetectorToCadWindow exportWindow = new ExportDetectorToCadWindow();
				exportWindow.Show();
			}

			// Flame and gas detector counts are summed, so a detector of either kind allows the
			// export.
			if (Project.Current.FireProject.FlameDetectors.Count + Project.Current.GasProject.AllGasDetectors.Count == 0)
			{
				InsightApp.IssueInfo("Please add some detectors to the project to export to CAD.", "No detectors found");
			}
			else
			{
				exportToCAD();
			}
		}

		private void menuItemLicenseManager_Click(object sender, RoutedEventArgs e)
		{
			// Opens the license manager through AppLicenseWindow.ShowNew, with false passed as
			// given.
			Insight.UserInterface.Licensing.AppLicenseWindow.ShowNew(false);
		}

		private void menuItemInverseSquare_Click(object sender, RoutedEventArgs e)
		{
			InverseSquareCalculator calculator = new InverseSquareCalculator();
			calculator.Show();
		}

		private void menuItemMergeProject_Click(object sender, RoutedEventArgs e)
		{
			// A null from BrowseToProjectFile ends the handler without creating the merge window.
			string filename = Project.Current.BrowseToProjectFile();
			if (filename == null)
			{
				return;
			}

			// The chosen project path is handed to MergeWindow, which opens modeless.
			MergeWindow mergeWindow = new MergeWindow(filename);
			mergeWindow.Show();
		}

		private void menuItemImportDetectorsFromExcel_Click(object sender, RoutedEventArgs e)
		{
			ExcelImport importWindow = new ExcelImport();
			importWindow.Show();
		}
		#endregion // Calculators

		#endregion // Main Menu Handlers

		#region Context Menu Handlers

		private void ctxMenuAddLocation_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemLocation();
		}

		private void ctxMenuAddRiskGrade_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemRiskGrades();
		}

		private void ctxMenuAddGroup_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemGroup();
		}

		private void ctxMenuAddZone_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemZone();
		}

		private void ctxMenuAddFlameDetector_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemFlameDetector();
		}

		private void ctxMenuAddContour_Click(object sender, RoutedEventArgs e)
		{
			// fireContours is true only when the clicked item is ctxMenuAddFireContour. Any other
			// item wired to this handler gets false.
			bool fireContours = (sender as MenuItem).Name == nameof(ctxMenuAddFireContour);
			SelectAddItemContour(fireContours);
		}

		private void ctxMenuAddIsovolume_Click(object sender, RoutedEventArgs e)
		{
			// The flag is true only when the sender is the item named ctxMenuAddIsovolume. Any
			// other item sharing this handler passes false.
			bool fireContours = (sender as MenuItem).Name == nameof(ctxMenuAddIsovolume);
			SelectAddItemIsovolume(fireContours);
		}

		private void ctxMenuAddTarget_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemTarget();
		}

		private void ctxMenuAddPointDetector_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemPointGasDetector();
		}

		private void ctxMenuAddAcousticLeakDetector_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemAcousticLeakDetector();
		}

		private void ctxMenuAddLineDetector_Click(object sender, RoutedEventArgs e)
		{
			SelectAddItemLineGasDetector();
		}

		private void ctxMenuFlameDetectorVisibility_Click(object sender, RoutedEventArgs e)
		{
			// The viewport hold is set before the loop and cleared after it, and a single
			// InvalidateViewport call follows once the hold is released.
			AppViewModel.HoldViewportInvalidate = true;
			// Toggle rule: if any detector is hidden, all become visible; only when all are
			// visible are all hidden. For example, 4 detectors with 1 hidden gives true and all 4
			// are shown, and a second click finds none hidden and hides all 4. An empty list gives
			// false and the loop does nothing.
			bool isAnyNotVisible = Project.Current.FireProject.FlameDetectors.Any(d => d.Visible == false);
			foreach (FlameDetector detector in Project.Current.FireProject.FlameDetectors)
			{
				// Only detectors whose value differs are assigned, so those already in the target
				// state are not set again.
				if (detector.Visible != isAnyNotVisible)
				{
					detector.Visible = isAnyNotVisible;
				}
			}
			AppViewModel.HoldViewportInvalidate = false;
			AppViewModel.InvalidateViewport(false);
		}

		private void ctxMenuFlameDetectorLabel_Click(object sender, RoutedEventArgs e)
		{
			// Applies the same any-hidden-means-show-all rule to labels. No viewport hold or
			// invalidate is done here.
			bool isAnyNotVisible = Project.Current.FireProject.FlameDetectors.Any(d => d.LabelVisible == false);
			foreach (FlameDetector detector in Project.Current.FireProject.FlameDetectors)
			{
				if (detector.LabelVisible != isAnyNotVisible)
				{
					detector.LabelVisible = isAnyNotVisible;
				}
			}
		}

		private void ctxMenuLineDetectorLabel_Click(object sender, RoutedEventArgs e)
		{
			// Same label toggle for line gas detectors, judged only within that collection.
			bool isAnyNotVisible = Project.Current.GasProject.LineGasDetectors.Any(d => d.LabelVisible == false);
			foreach (LineGasDetector detector in Project.Current.GasProject.LineGasDetectors)
			{
				if (detector.LabelVisible != isAnyNotVisible)
				{
					detector.LabelVisible = isAnyNotVisible;
				}
			}
		}

		private void ctxMenuPointDetectorLabel_Click(object sender, RoutedEventArgs e)
		{
			// Same label toggle for point gas detectors, independent of the other detector kinds.
			bool isAnyNotVisible = Project.Current.GasProject.PointGasDetectors.Any(d => d.LabelVisible == false);
			foreach (PointGasDetector detector in Project.Current.GasProject.PointGasDetectors)
			{
				if (detector.LabelVisible != isAnyNotVisible)
				{
					detector.LabelVisible = isAnyNotVisible;
				}
			}
		}

		private void ctxMenuAcousticLeakDetectorLabel_Click(object sender, RoutedEventArgs e)
		{
			// Same label toggle for acoustic leak detectors.
			bool isAnyNotVisible = Project.Current.GasProject.AcousticDetectors.Any(d => d.LabelVisible == false);
			foreach (AcousticLeakDetector detector in Project.Current.GasProject.AcousticDetectors)
			{
				if (detector.LabelVisible != isAnyNotVisible)
				{
					detector.LabelVisible = isAnyNotVisible;
				}
			}
		}

		private void ctxMenuTargetLabel_Click(object sender, RoutedEventArgs e)
		{
			// One target with a hidden label makes every target label shown. Only when all are
			// shown are all hidden.
			bool isAnyOff = Project.Current.FireProject.Targets.Any(t => t.LabelVisible == false);
			foreach (Target target in Project.Current.FireProject.Targets)
			{
				if (target.LabelVisible != isAnyOff)
				{
					target.LabelVisible = isAnyOff;
				}
			}
		}

		private void ctxMenuZoneLabel_Click(object sender, RoutedEventArgs e)
		{
			// Covers every zone in AllZones, including locked ones.
			bool isAnyOff = Project.Current.AllZones.Any(t => t.LabelVisible == false);
			foreach (Zone zone in Project.Current.AllZones)
			{
				if (zone.LabelVisible != isAnyOff)
				{
					zone.LabelVisible = isAnyOff;
				}
			}
		}

		private void ctxMenuLocationLabel_Click(object sender, RoutedEventArgs e)
		{
			// The same toggle for location labels; an empty location list leaves nothing to
			// change.
			bool isAnyOff = Project.Current.Locations.Any(loc => loc.LabelVisible == false);
			foreach (Location location in Project.Current.Locations)
			{
				if (location.LabelVisible != isAnyOff)
				{
					location.LabelVisible = isAnyOff;
				}
			}
		}

		private void ctxMenuGeometryLabel_Click(object sender, RoutedEventArgs e)
		{
			// Only enabled geometry takes part in both the check and the toggle, so disabled items
			// keep their label state. For example, two enabled items with labels shown and one
			// disabled item with its label hidden gives false, and the two enabled labels are
			// hidden.
			bool isAnyOff = Project.Current.Geometry.Where(g => g.Enabled).Any(g => g.LabelVisible == false);
			foreach (Geometry geometry in Project.Current.Geometry.Where(g => g.Enabled))
			{
				if (geometry.LabelVisible != isAnyOff)
				{
					geometry.LabelVisible = isAnyOff;
				}
			}
		}

		#endregion
	}
}

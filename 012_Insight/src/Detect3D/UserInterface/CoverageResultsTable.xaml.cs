/*
 * A window that shows fire and gas coverage results from a CoverageResultsViewModel, set as its
 * DataContext, and refreshes them whenever AppViewModel reports a coverage objects change, until
 * the window closes. Menu items export fire or gas zone coverage to a file type picked by its
 * extension, buttons recompute or refresh the results, and a filter combo sets the view model's
 * filter type. Clicking an overall row in either list expands or collapses it by adding it to or
 * removing it from the view model's risk grade and subzone sets, then refreshing both coverage
 * views. Checkboxes switch each list's grid row between a shared star height and a fixed strip of
 * 28.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Insight;
using Insight.UserInterface;
using Insight.Export;
using System.Windows.Input;
using Detect3D.ViewModels;
using System.ComponentModel;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for CoverageResultsTable.xaml
    /// </summary>
    public partial class CoverageResultsTable : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The window's DataContext is this first instance, assigned in the constructor.
        /// </summary>
        private CoverageResultsViewModel coverageViewModel = new CoverageResultsViewModel();
        public CoverageResultsViewModel CoverageViewModel
        {
            get
            {
                return coverageViewModel;
            }
            set
            {
                coverageViewModel = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CoverageViewModel");
            }
        }

        public CoverageResultsTable(bool showFire = true, bool showGas = true)
        {
            // Passing false for both flags still opens both groups, so at least one section always
            // starts expanded.
            if (!showFire && !showGas)
            {
                showFire = showGas = true;
            }

            InitializeComponent();
            DataContext = this.coverageViewModel;
            this.Owner = Application.Current.MainWindow;


            // The handler is removed in Window_Closing, so the application-wide event stops
            // calling into this window once it closes.
            AppViewModel.Current.CoverageObjectsChanged += CoverageChanged;

            groupboxFireCoverage.IsExpanded = showFire;
            groupboxGasCoverage.IsExpanded = showGas;

            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void CoverageChanged(object sender, EventArgs e)
        {
            this.coverageViewModel.Refresh();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
            AppViewModel.Current.CoverageObjectsChanged -= CoverageChanged;
        }

        #region MenuEvents
        private void menuItemExportFireZones_Click(object sender, RoutedEventArgs e)
        {
            // With no fire zones, a message is shown and no dialog opens.
            if (Project.Current.FireProject.FireZones.Count == 0)
            {
                InsightApp.IssueInfo("There are currently no fire zones defined in the project.", "Export Information");
                return;
            }

            string path = Export.ExportDialog(new List<ExportFileTypes> { ExportFileTypes.Excel, ExportFileTypes.PDF });
            
            if (path != null)
            {
                // The export is picked from the chosen file's extension. The bool passed to the
                // Excel export is true here and false in the gas handler.
                if (ExportFileInfo.CompareExtension(path, ExportFileTypes.Excel))
                    Export.ExportZoneCoverageExcel(path, true);
                else if (ExportFileInfo.CompareExtension(path, ExportFileTypes.PDF))
                    Export.ExportZoneCoverage(path, Project.Current.FireProject.FireZones.ToList<CommonZone>());
                else if (ExportFileInfo.CompareExtension(path, ExportFileTypes.CSV))
                    Export.ExportZoneCoverageCSV(path, Project.Current.FireProject.FireZones.ToList<CommonZone>());
            }
        }

        private void menuItemExportGasZones_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the fire export, but for the gas project's zones.
            if (Project.Current.GasProject.GasZones.Count == 0)
            {
                InsightApp.IssueInfo("There are currently no gas zones defined in the project.", "Export Information");
                return;
            }

            string path = Export.ExportDialog(new List<ExportFileTypes> { ExportFileTypes.Excel, ExportFileTypes.PDF });

            if (path != null)
            {
                if (ExportFileInfo.CompareExtension(path, ExportFileTypes.Excel))
                    Export.ExportZoneCoverageExcel(path, false);
                else if (ExportFileInfo.CompareExtension(path, ExportFileTypes.PDF))
                    Export.ExportZoneCoverage(path, Project.Current.GasProject.GasZones.ToList<CommonZone>());
                else if (ExportFileInfo.CompareExtension(path, ExportFileTypes.CSV))
                    Export.ExportZoneCoverageCSV(path, Project.Current.GasProject.GasZones.ToList<CommonZone>());
            }
        }

        /// <summary>
        /// Force an update of the project's zone coverage
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Unlike buttonRefresh_Click, which only calls the view model's Refresh, this calls
            // UpdateAll on the whole project.
            Project.Current.UpdateAll();
        }

        /// <summary>
        /// Close this window
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Export
        private void popup_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.Primitives.Popup)
            {
                var popup = sender as System.Windows.Controls.Primitives.Popup;
                // A mouse release on a Popup sender closes it; any other sender is ignored.
                popup.IsOpen = false;
            }
        }
        /// <summary>
        /// Clearing the selection after each click means that picking the same entry again still
        /// raises a selection change.
        /// </summary>
        private void listbox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as ListBox).UnselectAll();
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            popupExportResults.IsOpen = true;
            // Whenever the popup closes, by any means, the export toggle button is unchecked
            // again.
            popupExportResults.Closed += (senderClosed, eClosed) =>
            {
                buttonExport.IsChecked = false;
            };
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void comboboxSelectionFilter_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (comboboxSelectionFilter.SelectedIndex == 2)
            {
                // Filter index 2 is refused under zone licensing or while a fire zone project is
                // viewed. Setting the index back to 1 re-enters this handler with index 1, which
                // stores FilterType 1, so this outer call then returns without storing anything.
                if (Detect3DAppSetup.Singleton.AppMode == AppMode.ZoneLicensing || AppViewModel.Current.IsViewingFireZoneProject())
                {
                    InsightApp.IssueInfo("Subzone statistics can only be viewed for projects that use network licensing.\n\nRisk grade licensing will be selected instead.", "Subzone View Restriction");
                    comboboxSelectionFilter.SelectedIndex = 1;
                    return;
                }
            }
            coverageViewModel.FilterType = comboboxSelectionFilter.SelectedIndex;
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.coverageViewModel.Refresh();
        }

        private void gasCheckBoxCollapse_Unchecked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked can fire while the XAML is still loading, before the named
            // list views are assigned, so the row is left alone until then.
            if (gasDetectorListView != null)
            {
                GridLengthConverter gridLengthconverter = new GridLengthConverter();
                // An unchecked box gives the row a star height in shared group "A", so expanded
                // fire and gas rows size together.
                this.gasListViewRow.Height = (GridLength)gridLengthconverter.ConvertFrom("*");
                this.gasListViewRow.SharedSizeGroup = "A";
            }
        }

        private void fireCheckBoxCollapse_Unchecked(object sender, RoutedEventArgs e)
        {
            if (flameDetectorListView != null)
            {
                GridLengthConverter gridLengthconverter = new GridLengthConverter();
                this.fireListViewRow.Height = (GridLength)gridLengthconverter.ConvertFrom("*");
                this.fireListViewRow.SharedSizeGroup = "A";
            }
        }

        private void gasCheckBoxCollapse_Checked(object sender, RoutedEventArgs e)
        {
            if (gasDetectorListView != null)
            {
                GridLengthConverter gridLengthconverter = new GridLengthConverter();
                // A checked box shrinks the row to a fixed 28 and moves it to a group of its own
                // ("B" here, "C" for fire), so it no longer sizes with the rows in "A".
                this.gasListViewRow.Height = (GridLength)gridLengthconverter.ConvertFrom("28");
                this.gasListViewRow.SharedSizeGroup = "B";
            }
        }

        private void fireCheckBoxCollapse_Checked(object sender, RoutedEventArgs e)
        {
            if (flameDetectorListView != null)
            {
                GridLengthConverter gridLengthconverter = new GridLengthConverter();
                this.fireListViewRow.Height = (GridLength)gridLengthconverter.ConvertFrom("28");
                this.fireListViewRow.SharedSizeGroup = "C";
            }
        }

        private void fireCoverageListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click with no selection, or on an item that is not a CoverageResults, does
            // nothing.
            CoverageResults cov = (flameDetectorListView.SelectedItem as CoverageResults);
            if (cov != null)
            {
                HandleCycling(cov);
            }
        }

        private void gasCoverageListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CoverageResults cov = (gasDetectorListView.SelectedItem as CoverageResults);
            if (cov != null)
            {
                HandleCycling(cov);
            }
        }

        private void HandleCycling(CoverageResults selectedCoverage)
        {
            // Only rows of type Overall expand or collapse; other row types ignore clicks.
            if (selectedCoverage.Type == CoverageResultsType.Overall)
            {
                // Subzone rows are offered only outside zone licensing mode and when no fire zone
                // project is being viewed, the same test the filter handler uses.
                bool licensingSupportsSubzones = Detect3DAppSetup.Singleton.AppMode != AppMode.ZoneLicensing
                    && !AppViewModel.Current.IsViewingFireZoneProject();
                // With filter index 0, each click steps a row through three states. The first
                // click adds it to ExpandedToRiskGrade. The second removes it and, if subzones are
                // allowed and its zone's BaseZone has any, adds it to ExpandedToSubzone; otherwise
                // the row is left collapsed. A click while the row is in ExpandedToSubzone
                // collapses it.
                if (comboboxSelectionFilter.SelectedIndex == 0)
                {
                    if (CoverageViewModel.ExpandedToSubzone.Contains(selectedCoverage))
                    {
                        CoverageViewModel.ExpandedToSubzone.Remove(selectedCoverage);
                    }
                    else if (CoverageViewModel.ExpandedToRiskGrade.Contains(selectedCoverage))
                    {
                        CoverageViewModel.ExpandedToRiskGrade.Remove(selectedCoverage);
                        //Show Subzone when there are subzones
                        if (licensingSupportsSubzones
                            && ((selectedCoverage.AssociatedZone as CommonZone).BaseZone.Subzones.Count > 0))
                        {
                            CoverageViewModel.ExpandedToSubzone.Add(selectedCoverage);
                        }
                    }
                    //Show Risk Grade data
                    else
                    {
                        CoverageViewModel.ExpandedToRiskGrade.Add(selectedCoverage);
                    }
                }
                else if (comboboxSelectionFilter.SelectedIndex == 1)
                {
                    // Filter index 1 toggles the row in ExpandedToSubzone only, and index 2
                    // toggles it in ExpandedToRiskGrade only.
                    if (CoverageViewModel.ExpandedToSubzone.Contains(selectedCoverage))
                    {
                        CoverageViewModel.ExpandedToSubzone.Remove(selectedCoverage);
                    }
                    else
                    {
                        CoverageViewModel.ExpandedToSubzone.Add(selectedCoverage);
                    }
                }
                else if (comboboxSelectionFilter.SelectedIndex == 2)
                {
                    if (CoverageViewModel.ExpandedToRiskGrade.Contains(selectedCoverage))
                    {
                        CoverageViewModel.ExpandedToRiskGrade.Remove(selectedCoverage);
                    }
                    else
                    {
                        CoverageViewModel.ExpandedToRiskGrade.Add(selectedCoverage);
                    }
                }

                // Both views are refreshed whichever list was clicked, so the changed expansion
                // sets apply to fire and gas rows alike.
                CoverageViewModel.FireMappingCoverage.Refresh();
                CoverageViewModel.GasMappingCoverage.Refresh();
            }
        }
    }
}

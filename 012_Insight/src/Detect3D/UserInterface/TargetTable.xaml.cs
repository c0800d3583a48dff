/*
 * Shows the target results table in a window owned by the main window and tracks whether that
 * table is stale. Data is generated when the window loads. After that, any flame detector's
 * OnNotUpToDate event marks the table out of date, and the Update button regenerates it, asking
 * first when nothing has changed. Regeneration detaches from detector events, rebinds the table to
 * fresh Target data, resets the flag and reattaches. Export hands the chosen path to Target's
 * Excel, CSV or PDF exporter according to its extension.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.IO;
using Insight.Export;
using Insight;
using Insight.UserInterface;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Detect3D.FireMapping;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for TargetTable.xaml
    /// </summary>
    public partial class TargetTable : Window, INotifyPropertyChanged
    {
        public bool IsUpToDate
        {
            get { return isUpToDate; }
            set
            {
                isUpToDate = value;
                PropertyChanged.RaiseFromUI(this, "IsUpToDate");
            }
        }
        /// <summary>
        /// Starts true; detector notifications set it false and regeneration sets it back.
        /// </summary>
        private bool isUpToDate = true;

        public TargetTable()
        {
            InitializeComponent();

            Owner = System.Windows.Application.Current.MainWindow;

            this.Loaded += TargetDataWindow_Loaded;

            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + Insight.InsightProductSettings.Icon[Insight.InsightAppSetup.ThisProduct]));
        }

        private void TargetDataWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RegenerateData();
        }

        #region Event subscription

        /// <summary>
        /// Subscribes every detector in the project's current list; detectors added later are
        /// picked up at the next regeneration.
        /// </summary>
        private void SubscribeToDetectorEvents()
        {
            foreach (var d in Project.Current.FireProject.FlameDetectors)
            {
                d.OnNotUpToDate += detector_OnNotUpToDate;
            }
        }

        /// <summary>
        /// Removing a handler that was never attached does nothing, so calling this before the
        /// first subscription has no effect.
        /// </summary>
        private void UnsubscribeFromDetectorEvents()
        {
            foreach (var d in Project.Current.FireProject.FlameDetectors)
            {
                d.OnNotUpToDate -= detector_OnNotUpToDate;
            }
        }

        #endregion

        private void detector_OnNotUpToDate(object sender, EventArgs e)
        {
            this.IsUpToDate = false;
        }

        /// <summary>
        /// Stale data regenerates straight away; up-to-date data regenerates only if the user
        /// answers Yes.
        /// </summary>
        public void UpdateData()
        {
            if (!this.IsUpToDate)
            {
                this.RegenerateData();
            }
            else
            {
                if (InsightApp.IssueYesNoQuestion("The current data appears to be up to date.\n\nUpdate anyway?", "Target Data") == MessageBoxResult.Yes)
                {
                    this.RegenerateData();
                }
            }
        }

        private void RegenerateData()
        {
            // Unsubscribe from detector events while generating TargetTable, to prevent UI freezing
            // Detector events result in TabularResults values resetting with every single checkbox changed due to 
            // DetectorVisibility manipulation
            this.UnsubscribeFromDetectorEvents();
            // Clearing the data context first makes the table rebind even when the new value
            // equals the old one.
            this.ResultsTable.DataContext = null;
            this.ResultsTable.DataContext = Target.TargetData();
            // The flag is reset before resubscribing, and the unsubscribe/subscribe pair keeps
            // each detector attached once.
            IsUpToDate = true;
            this.SubscribeToDetectorEvents();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Activate();
        }

        #region Event handlers

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateData();
        }

        #endregion

        /// <summary>
        /// A path whose extension matches none of the three formats leads to no export.
        /// </summary>
        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            string savePath = Export.ExportDialog(new List<ExportFileTypes>() { ExportFileTypes.Excel, ExportFileTypes.CSV, ExportFileTypes.PDF });

            if (ExportFileInfo.CompareExtension(savePath, ExportFileTypes.Excel))
            {
                Target.ExportToExcel(savePath);
            }
            else if (ExportFileInfo.CompareExtension(savePath, ExportFileTypes.PDF))
            {
                Target.ExportToPDF(savePath);
            }
            else if (ExportFileInfo.CompareExtension(savePath, ExportFileTypes.CSV))
            {
                Target.ExportToCSV(savePath);
            }
        }

        #region Event invokers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}

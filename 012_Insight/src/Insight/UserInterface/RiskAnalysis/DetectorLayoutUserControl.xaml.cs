/*
 * Handles the actions of a control whose DataContext is a detector layout. These actions export
 * the layout, its detection matrix or coverage data, copy its detectors into the current CFD
 * project as monitor points, or open a DetectionMatrix window. The optimization settings come in
 * through a dependency property and are passed on to that window. The export, add and show actions
 * do nothing when the DataContext is not a DetectorSet.
 */
using System.Linq;
using Insight.Common;
using Insight.CFD.PostProcessing;
using Insight.Risk;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Insight.Risk.Optimization;

namespace Insight.UserInterface.RiskAnalysis
{
    /// <summary>
    /// Interaction logic for DetectorLayoutUserControl.xaml
    /// </summary>
    public partial class DetectorLayoutUserControl : UserControl
    {
        /// <summary>
        /// As a dependency property, the settings can be supplied by binding.
        /// showDetectionMatrix_Click hands the current value to each new matrix window.
        /// </summary>
        internal static readonly DependencyProperty OptmizationSettingsProperty =
            DependencyProperty.Register("OptmizationSettings", typeof(GasDetectorOptimizationSettings), typeof(DetectorLayoutUserControl));

        public GasDetectorOptimizationSettings OptmizationSettings
        {
            get { return (GasDetectorOptimizationSettings)this.GetValue(OptmizationSettingsProperty); }
            set { this.SetValue(OptmizationSettingsProperty, value); }
        }

        public DetectorLayoutUserControl()
        {
            InitializeComponent();
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            Popup p = sender as Popup;
            if (p != null)
                p.IsOpen = false;
        }

        /// <summary>
        /// Show monitors menu item was clicked.
        /// </summary>
        private void showDetectors_Click(object sender, RoutedEventArgs e)
        {
            popupShowDetectors.IsOpen = true;
        }

        private void exportLayout_Click(object sender, RoutedEventArgs e)
        {
            // Export actions are skipped when no DetectorSet is bound.
            if (DataContext is DetectorSet)
            {
                (DataContext as DetectorSet).Export();
            }
        }

        private void exportDetectionMatrix_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DetectorSet)
            {
                (DataContext as DetectorSet).ExportDetectionMatrix();
            }
        }

        private void exportCoverage_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DetectorSet)
            {
                (DataContext as DetectorSet).ExportCoverageData();
            }
        }

        /// <summary>
        /// Add selected points to project.
        /// </summary>
        private void addMonitorsToProject_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is DetectorSet)
            {
                // Each detector's ReferenceMonitor is cast to MonitorPoint, and any that is not
                // one becomes a null entry.
                var newMonitors = (DataContext as DetectorSet).Select(p => p.ReferenceMonitor as MonitorPoint).ToList();
                CFD.CFDProject.CurrentCFDProject.MonitorPoints.AddRange(newMonitors);
                // The points are added to the project list and the database before their status is
                // evaluated. After that, groups, plots and displayed objects are told to refresh.
                Monitor.AddToDb(newMonitors, null);

                /// Evaluate flags/cutlines on new monitor points, >1 iteration may be necessary
                Monitor.EvaluateAllStatus(newMonitors.ToList<Monitor>());

                // update monitor groups
                MonitorGroup.NotifyGroupChanged();

                // update plots, may not be necessary
                Monitor.UpdateActiveWindows(newMonitors.ToList<Monitor>(), true);

                Project.Current.NotifyDisplayObjectsChanged(true);
            }
            
        }

        private void showDetectionMatrix_Click(object sender, RoutedEventArgs e)
        {
            DetectorSet detectors = DataContext as DetectorSet;
            // An empty or missing layout opens no window.
            if (detectors != null && detectors.Count > 0)
            {
                // An open matrix window for this same layout is restored from minimized and
                // brought forward instead of a second window being opened.
                foreach (DetectionMatrix dm in System.Windows.Application.Current.Windows.OfType<DetectionMatrix>())
                {
                    if (dm.Layout == detectors)
                    {
                        dm.WindowState = WindowState.Normal;
                        dm.Activate();
                        dm.Focus();
                        return;
                    }
                }

                DetectionMatrix detectionMatrix = new DetectionMatrix(detectors, OptmizationSettings);
                detectionMatrix.Show();
            }
        }
    }
}

/*
 * A dialog owned by the application's main window that minimizes itself while a pick tool is
 * running and restores itself when the pick completes. On closing, it gives focus back to the main
 * window and recalculates risk for the current CFD project.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Insight.UserInterface.RiskAnalysis
{
    /// <summary>
    /// Interaction logic for RiskManager.xaml
    /// </summary>
    public partial class RiskManager : Window
    {
        /// <summary>
        /// This is true when the current project has at least one simulation of type
        /// CFD.VentilationSimulation, and it is re-evaluated on every read.
        /// </summary>
        public bool IsInternalVentilation { get { return CFD.CFDProject.CurrentCFDProject.VentilationSimulations.Any(s=>s is CFD.VentilationSimulation); } }

        public RiskManager()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // The icon comes from a pack URI built from the icon path registered for the running
            // product.
            this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void LeakManager_PickToolComplete(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        private void LeakManager_PickToolStarted(object sender, EventArgs e)
        {
            // The window stays minimized until LeakManager_PickToolComplete sets it back to
            // Normal.
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
            CFD.CFDProject.CurrentCFDProject.UpdateAllRisk(true);
        }
    }
}

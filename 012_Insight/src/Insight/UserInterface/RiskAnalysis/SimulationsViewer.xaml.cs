/*
 * A window that shows a given risk analysis and returns focus to the main window when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace Insight.UserInterface.RiskAnalysis
{
    /// <summary>
    /// Interaction logic for SimulationsViewer.xaml
    /// </summary>
    public partial class SimulationsViewer : Window
    {
        public Risk.RiskAnalysis Analysis { get; set; }

        public SimulationsViewer(Risk.RiskAnalysis analysis)
        {
            // Analysis is assigned before InitializeComponent, so it is already set while the
            // XAML-defined content is being built.
            Analysis = analysis;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // The icon is built as a pack URI from the product-specific icon path of the running
            // product.
            this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }
    }
}

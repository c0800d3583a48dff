/*
 * Shows one flame detector model with an expandable detail section. The view button, the menu item
 * and ViewModel all create a FlameDetectorModelViewer2D for the bound model.
 */
using Detect3D.FireMapping;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Detect3D.UserInterface
{
    public partial class FlameDetectorModelUC : UserControl
    {
        public FlameDetectorModelUC()
        {
            InitializeComponent();
        }

        public void ViewModel()
        {
            // Nothing is created when DataContext holds anything other than a FlameDetectorModel.
            if (DataContext is FlameDetectorModel)
                new FlameDetectorModelViewer2D(DataContext as FlameDetectorModel);
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking anywhere on the control toggles the detail expander.
            fullDetailExpander.IsExpanded = !fullDetailExpander.IsExpanded;
        }

        private void btnViewModel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel();
        }

        private void menuItemView_Click(object sender, RoutedEventArgs e)
        {
            ViewModel();
        }

        private void fullDetailExpander_Expanded(object sender, RoutedEventArgs e)
        {
            //STATISTIC RECORDING
            Detect3DAppSetup.Singleton.RecordFOVUsage("EXPANDED", (DataContext as FlameDetectorModel), true);
        }
    }
}

/*
 * A dialog that gathers merge choices into a MergeOptions object and passes them to the current
 * project's MergeWith. The options object is built first, optionally seeded with a path, and then
 * becomes the DataContext, so the XAML bindings read and write that same instance. The merge
 * handler checks the path and the selection before merging, and stays open with a message when a
 * check fails. The label handlers let a click on the text next to each check box toggle that box.
 */
using Detect3D.FireMapping;
using Insight;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for MergeWindow.xaml
    /// </summary>
    public partial class MergeWindow : Window
    {
        public MergeOptions MergeOptions { get; set; }

        /// <summary>
        /// When initialPath is null, the Path that MergeOptions starts with is kept.
        /// </summary>
        internal MergeWindow(string initialPath = null)
        {
            MergeOptions = new MergeOptions();
            if (initialPath != null)
            {
                MergeOptions.Path = initialPath;
            }
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // The DataContext keeps the instance created above, so assigning a new object to
            // MergeOptions later would not be picked up by the bindings.
            DataContext = MergeOptions;
            // The icon comes from a pack URI built from the icon entry for the running product.
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        /// <summary>
        /// Closing hands focus and activation back to the main window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Path is overwritten with whatever the browse call returns; buttonMerge_Click handles
            // blank results.
            MergeOptions.Path = Project.Current.BrowseToProjectFile();
        }

        /// <summary>
        /// The checks run in order and the first failure shows a message and returns with the
        /// window still open: a path of "   " fails the blank check, and a well-formed path to a
        /// missing file fails the existence check. Only when all three pass does the merge run and
        /// the window close.
        /// </summary>
        private void buttonMerge_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(MergeOptions.Path))
            {
                InsightApp.IssueInfo("The specified file is not valid.", "Merge Options");
                return;
            }
            if (!File.Exists(MergeOptions.Path))
            {
                InsightApp.IssueInfo("The specified file does not exist.", "Merge Options");
                return;
            }
            if (MergeOptions.IsEmpty)
            {
                InsightApp.IssueInfo("Please select items to merge from the specified .d3d project file", "Merge Options");
                return;
            }

            Project.Current.MergeWith(MergeOptions);
            Close();
        }

        private void textBlockGeometry_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a bool?, and negating null gives null, so an indeterminate box stays
            // indeterminate; true and false swap.
            checkBoxGeometry.IsChecked = !checkBoxGeometry.IsChecked;
        }

        private void textBlockLocations_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxLocations.IsChecked = !checkBoxLocations.IsChecked;
        }

        private void textBlockZones_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxZones.IsChecked = !checkBoxZones.IsChecked;
        }

        private void textBlockFlameDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxFlameDetectors.IsChecked = !checkBoxFlameDetectors.IsChecked;
        }

        private void textBlockPointGasDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxPointGasDetectors.IsChecked = !checkBoxPointGasDetectors.IsChecked;
        }

        private void textBlockAcousticLeakGasDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxAcousticLeakDetectors.IsChecked = !checkBoxAcousticLeakDetectors.IsChecked;
        }

        private void textBlockOpenPathGasDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxOpenPathGasDetectors.IsChecked = !checkBoxOpenPathGasDetectors.IsChecked;
        }

        private void textBlockTargets_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxTargets.IsChecked = !checkBoxTargets.IsChecked;
        }

        private void textBlockCameras_MouseUp(object sender, MouseButtonEventArgs e)
        {
            checkBoxCameras.IsChecked = !checkBoxCameras.IsChecked;
        }
    }
}

/*
 * Lets the user pick a .ifx project file and choose which items to merge into the current project.
 * These choices live in a MergeOptions object that the window binds to. Merge checks that the path
 * is non-blank, that the file exists and that something is selected, and only then calls
 * Project.Current.MergeWith and closes. Each failed check shows a message and leaves the window
 * open. Clicking a label's text toggles the matching checkbox.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for InFluxImportWindow.xaml
    /// </summary>
    public partial class InFluxImportWindow : Window, INotifyPropertyChanged
    {
        public MergeOptions MergeOptions { get; set; }
        internal InFluxImportWindow(string initialPath = null)
        {
            MergeOptions = new MergeOptions();
            if (initialPath != null)
            {
                // The path is set before the window binds to MergeOptions, so it appears as soon
                // as the binding is made.
                MergeOptions.Path = initialPath;
            }
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            DataContext = MergeOptions;

            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri($"pack://application:,,,{Insight.InsightProductSettings.Icon[Insight.InsightAppSetup.ThisProduct]}"));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //place the owner window (probably main window) in front
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites Path with whatever value the project browser returns.
            MergeOptions.Path = Project.Current.BrowseToProjectFile(new Insight.Products[] { Insight.Products.inFlux });           
        }

        private void buttonMerge_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(MergeOptions.Path))
            {
                Insight.InsightApp.IssueInfo("The specified file is not valid.", "Merge Options");
                return;
            }

            if (!File.Exists(MergeOptions.Path))
            {
                Insight.InsightApp.IssueInfo("The specified file does not exist.", "Merge Options");
                return;
            }

            if (MergeOptions.IsEmpty)
            {
                Insight.InsightApp.IssueInfo("Please select items to merge from the specified .ifx project file", "Merge Options");
                return;
            }

            // The merge runs only after every check above passes, and the window closes
            // afterwards.
            Project.Current.MergeWith(MergeOptions);
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void textBlockGeometry_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, and negating null stays null, so clicking the text
            // does not change an indeterminate box; the same holds for the handlers below.
            checkBoxGeometry.IsChecked = !checkBoxGeometry.IsChecked;
        }

        private void textBlockPointGasDetectors_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            checkBoxPointGasDetectors.IsChecked = !checkBoxPointGasDetectors.IsChecked;
        }

        private void textBlockOpenPathGasDetectors_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            checkBoxOpenPathGasDetectors.IsChecked = !checkBoxOpenPathGasDetectors.IsChecked;
        }

        private void textBlockZones_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            checkBoxZones.IsChecked = !checkBoxZones.IsChecked;
        }
    }
}

/*
 * Modal-style window that collects MergeOptions for merging another project file into the current
 * CFD project. The options object is created first, optionally given a starting path, and then
 * made the DataContext, so the XAML bindings edit it directly. The browse button writes its Path,
 * and the merge button validates it and hands the whole object to
 * CFDProject.CurrentCFDProject.MergeWith. Clicking a label text block flips its matching checkbox.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MIConvexHull;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for Detect3DImportWindow.xaml
    /// </summary>
    public partial class Detect3DImportWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The same instance is the window's DataContext, so the checkbox and path bindings and the
        /// code-behind share one state.
        /// </summary>
        public MergeOptions MergeOptions { get; set; }
              
        internal Detect3DImportWindow(string initialPath = null)
        {
            this.MergeOptions = new MergeOptions();
            // With no initial path, the path keeps whatever default the MergeOptions constructor
            // gives it.
            if (initialPath != null)
            {
                this.MergeOptions.Path = initialPath;
            }                        
            
            InitializeComponent();
            
            // Owned by the main window, so the dialog stays above it; Window_Closing hands focus
            // back to that same window.
            this.Owner = Application.Current.MainWindow;
            this.DataContext = this.MergeOptions;
            // Icon is loaded from a pack URI chosen per product through
            // InsightProductSettings.Icon.
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion //events

        #region ui

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }
        
        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Whatever the browse call returns overwrites Path, and the bound text box picks it up
            // from MergeOptions.
            this.MergeOptions.Path = Project.Current.BrowseToProjectFile(Products.Detect3D);
        }

        /// <summary>
        /// Three checks run in order (blank path, file missing on disk, nothing selected), and each
        /// shows a message and returns with the window left open; only when all pass does the merge
        /// run and the window close.
        /// </summary>
        private void buttonMerge_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.MergeOptions.Path))
            {
                InsightApp.IssueInfo("The specified file is not valid.", "Merge Options");                                                            
                return;
            }

            if (!File.Exists(this.MergeOptions.Path))
            {
                InsightApp.IssueInfo("The specified file does not exist.", "Merge Options");                                
                return;
            }

            if (this.MergeOptions.IsEmpty)
            {
                InsightApp.IssueInfo("Please select items to merge from the specified .d3d project file", "Merge Options");                                            
                return;
            }
            
            CFDProject.CurrentCFDProject.MergeWith(this.MergeOptions);
            this.Close();
        }
        
        /// <summary>
        ///     Handles the MouseUp event of the geometry text block.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        ///     The <see cref="MouseButtonEventArgs" /> instance containing the event data.
        /// </param>
        private void textBlockGeometry_MouseUp(object sender, MouseButtonEventArgs e)
        {            
            // Clicking the label toggles the checkbox: true becomes false and false becomes true,
            // while an indeterminate (null) state stays null.
            this.checkBoxGeometry.IsChecked = this.checkBoxGeometry.IsChecked == null ? null : !this.checkBoxGeometry.IsChecked;
        }

        /// <summary>
        ///     Handles the MouseUp event of the textBlockPointGasDetectors control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        ///     The <see cref="MouseButtonEventArgs" /> instance containing the event data.
        /// </param>
        private void textBlockPointGasDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {            
            // Same toggle rule as the geometry label, null stays null.
            this.checkBoxPointGasDetectors.IsChecked = this.checkBoxPointGasDetectors.IsChecked == null ? null : !this.checkBoxPointGasDetectors.IsChecked;
        }
                
        private void textBlockOpenPathGasDetectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same toggle rule for the open-path detector checkbox.
            this.checkBoxOpenPathGasDetectors.IsChecked = this.checkBoxOpenPathGasDetectors.IsChecked == null ? null : !this.checkBoxOpenPathGasDetectors.IsChecked;
        }
        
        #endregion //ui

    }
}

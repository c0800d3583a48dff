/*
 * Dialog that gathers options for merging another project file into the current one. It binds its
 * controls to a fresh MergeOptions, optionally prefilled with a path, and is owned by the main
 * window. Browse replaces the path with the user's pick. Merge requires a non-blank path to an
 * existing file and a non-empty selection. It reports the first check that fails and stays open;
 * only when all pass does it merge and close. Clicking a label toggles its matching checkbox.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Insight;
using Insight.CFD;

namespace InFlux.UserInterface;

/// <summary>
/// Interaction logic for MergeWindow.xaml
/// </summary>
public partial class MergeWindow : Window, INotifyPropertyChanged
{
    public MergeOptions MergeOptions { get; set; }

    internal MergeWindow(string initialPath = null)
    {
        MergeOptions = new MergeOptions();

        // The path is stored before DataContext is assigned, so the bound fields show it as soon
        // as the bindings resolve.
        if (initialPath != null)
            MergeOptions.Path = initialPath;
        InitializeComponent();
        this.Owner = Application.Current.MainWindow;
        DataContext = MergeOptions;

        // The icon is loaded from an application pack URI, using the resource path stored for the
        // running product.
        this.Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
    }

    /// <summary>
    /// Focus returns to the main window whenever this dialog closes; the close itself is never
    /// cancelled here.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        Application.Current.MainWindow.Focus();
        Application.Current.MainWindow.Activate();
    }

    private void buttonBrowse_Click(object sender, RoutedEventArgs e)
    {
        // The browse result replaces the current path without a check; a null or blank result is
        // rejected later by the first check in the Merge handler.
        MergeOptions.Path = Project.Current.BrowseToProjectFile();
    }

    private void buttonMerge_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(MergeOptions.Path))
        {
            InsightApp.IssueInfo("The specified file is not valid.", "Merge Options");
            return;
        }

        // This check runs only after the blank check, so File.Exists always receives a non-blank
        // path.
        if (!File.Exists(MergeOptions.Path))
        {
            InsightApp.IssueInfo("The specified file does not exist.", "Merge Options");
            return;
        }

        if (MergeOptions.IsEmpty)
        {
            InsightApp.IssueInfo("Please select items to merge from the specified .ifx project file", "Merge Options");
            return;
        }

        // Closing waits until MergeWith returns; any failed check above returns early and keeps
        // the dialog open for correction.
        Project.Current.MergeWith(MergeOptions);

        this.Close();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void textBlockGeometry_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxGeometry.IsChecked = !checkBoxGeometry.IsChecked;

    private void textBlockInflows_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxInflows.IsChecked = !checkBoxInflows.IsChecked;

    private void textBlockMonitorPoints_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxMonitorPoints.IsChecked = !checkBoxMonitorPoints.IsChecked;

    private void textBlockMonitorLines_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxMonitorLines.IsChecked = !checkBoxMonitorLines.IsChecked;

    private void textBlockMonitorRegions_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxMonitorRegions.IsChecked = !checkBoxMonitorRegions.IsChecked;

    private void textBlockPorousRegions_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxPorousRegions.IsChecked = !checkBoxPorousRegions.IsChecked;

    private void textBlockFluids_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxFluids.IsChecked = !checkBoxFluids.IsChecked;

    private void textBlockCameras_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxCameras.IsChecked = !checkBoxCameras.IsChecked;

    private void textBlockMonitorSurfaces_MouseUp(object sender, MouseButtonEventArgs e) => checkBoxMonitorSurfaces.IsChecked = !checkBoxMonitorSurfaces.IsChecked;
}

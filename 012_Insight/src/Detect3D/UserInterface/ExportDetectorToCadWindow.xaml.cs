/*
 * Builds a dialog that picks which kinds of enabled detectors, and which drawing extras, go into a
 * CAD export. The constructor sets the defaults from the current project. The export button
 * gathers the chosen detectors through GetDetectorsToExport, asks for a target file, closes the
 * dialog and passes everything to Export with the project's export multiplier. The checkbox
 * choices live in plain auto-properties that are bound through DataContext = this.
 */
using Detect3D.FireMapping;
using Detect3D.GasMapping;
using Insight;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Detect3D.UserInterface
{
    public partial class ExportDetectorToCadWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IncludeArrow { get; set; }
        public bool IncludeBeam { get; set; }
        public bool IncludeFOV { get; set; }
        public bool IncludeLabels { get; set; }

        public bool ExportFlameDetectors { get; set; }
        public bool ExportPointGasDetectors { get; set; }
        public bool ExportLineGasDetectors { get; set; }
        public bool ExportAcousticDetectors { get; set; }

        /// <summary>
        /// The defaults are set before InitializeComponent and the DataContext assignment because
        /// these properties raise no change notification, so bindings only see values that are
        /// already there when DataContext is set. A detector kind starts ticked only if at least
        /// one of its detectors is enabled; for example, three flame detectors that are all
        /// disabled give ExportFlameDetectors false.
        /// </summary>
        public ExportDetectorToCadWindow()
        {
            //Defaults
            ExportFlameDetectors = Project.Current.FireProject.FlameDetectors.Count(d => d.Enabled) > 0;
            ExportPointGasDetectors = Project.Current.GasProject.PointGasDetectors.Count(d => d.Enabled) > 0;
            ExportLineGasDetectors = Project.Current.GasProject.LineGasDetectors.Count(d => d.Enabled) > 0;
            ExportAcousticDetectors = Project.Current.GasProject.AcousticDetectors.Count(d => d.Enabled) > 0;

            // Arrows follow the flame choice and beams follow the line gas choice, so these extras
            // start on only for detector kinds that will be exported.
            IncludeArrow = ExportFlameDetectors;
            IncludeFOV = false;
            IncludeLabels = true;
            IncludeBeam = ExportLineGasDetectors;

            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.DataContext = this;

            // Panels for kinds with no enabled detectors are disabled, so the user cannot tick a
            // kind that would add nothing.
            flameDetectorsStackPanel.IsEnabled = ExportFlameDetectors;
            pointDetectorsStackPanel.IsEnabled = ExportPointGasDetectors;
            lineDetectorsStackPanel.IsEnabled = ExportLineGasDetectors;
            acousticDetectorsStackPanel.IsEnabled = ExportAcousticDetectors;

            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private List<Detector> GetDetectorsToExport()
        {
            // AddRange takes every detector of each ticked kind, and the final Where drops the
            // disabled ones. The result holds only enabled detectors, in flame, point gas, line
            // gas, acoustic order.
            List<Detector> allDetectors = new List<Detector>();
            if (ExportFlameDetectors)
                allDetectors.AddRange(Project.Current.FireProject.FlameDetectors);
            if (ExportPointGasDetectors)
                allDetectors.AddRange(Project.Current.GasProject.PointGasDetectors);
            if (ExportLineGasDetectors)
                allDetectors.AddRange(Project.Current.GasProject.LineGasDetectors);
            if (ExportAcousticDetectors)
                allDetectors.AddRange(Project.Current.GasProject.AcousticDetectors);

            return allDetectors.Where(d => d.Enabled).ToList();
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            List<Detector> allDetectors = GetDetectorsToExport();
            // An empty list, whether from nothing ticked or nothing enabled, stops the export
            // before the file dialog opens.
            if (allDetectors.Count == 0)
            {
                InsightApp.IssueInfo("There are no detectors to export.", "Export");
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog()
            {
                DefaultExt = "dwg",
                Filter = "DWG File (*.dwg)|*.dwg",
                Title = "Save Detectors"
            };

            bool? result = saveDialog.ShowDialog();
            // ShowDialog returns null or false when the user cancels, and either one ends the
            // click with nothing written.
            if (result == null || !result.Value)
                return;

            // The dialog closes before the export runs, so its Closing handler reactivates the
            // main window first.
            Close();

            // The extension is lowercased so that "Plan.DWG" still matches. Any extension other
            // than .dgn or .dwg exports nothing.
            string extension = System.IO.Path.GetExtension(saveDialog.FileName).ToLowerInvariant();
            if (extension == ".dgn")
                Export.ExportToDGN(saveDialog.FileName, allDetectors, IncludeLabels, IncludeFOV, IncludeArrow, IncludeBeam, Project.Current.ProjectSettings.ExportMultiplier);
            else if (extension == ".dwg")
                Export.ExportToDWG(saveDialog.FileName, allDetectors, IncludeLabels, IncludeFOV, IncludeArrow, IncludeBeam, Project.Current.ProjectSettings.ExportMultiplier);
        }

        private void ExportDetectorToCadWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }
    }
}

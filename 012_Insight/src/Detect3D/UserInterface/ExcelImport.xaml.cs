/*
 * Imports detector definitions from the first worksheet of an Excel workbook, lets the user scale,
 * offset and retype them, previews them in the 3D viewport and adds them to the current project. A
 * browse handler asks for a file, and a Read method turns each well-formed row into a raw
 * detector. The Read method also counts good and partial rows in the shared valid and invalid
 * fields, which the handler then reports. Each Adjust method builds fresh copies of the raw
 * detectors with the current unit, offset and type settings, which Preview draws and
 * addToProject_Click adds to the project. Only the detector type selected in the window is
 * previewed or imported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Insight.ViewModels;
using Detect3D.ViewModels;
using Insight.Maths;
using Detect3D.GasMapping;
using OfficeOpenXml;
using System.Windows.Controls;
using Insight;
using Detect3D.FireMapping;
using Insight.Common.Units;
using devDept.Eyeshot;
using System.IO;
using MoreLinq;

namespace Detect3D.UserInterface
{
    public partial class ExcelImport : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound visibilities for the per-type settings panels; bindings only re-read them when
        /// NotifyChanged raises their names after the type selection changes.
        /// </summary>
        public Visibility FlameDetectorControlVisibility => flameDetectorType.IsSelected ? Visibility.Visible : Visibility.Collapsed;
        public Visibility PointGasDetectorVisibility => pointGasDetectorType.IsSelected ? Visibility.Visible : Visibility.Collapsed;
        public Visibility OpenPathGasDetectorVisibility => openPathGasDetectorType.IsSelected ? Visibility.Visible : Visibility.Collapsed;
        public Visibility AcousticLeakDetectorVisibility => acousticLeakDetectorType.IsSelected ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Unlike the other paths, setting this one raises change notification itself. When the
        /// value actually differs, it also turns the preview off, so preview labels are hidden and
        /// the preview layer is cleared.
        /// </summary>
        public string FlameDetectorPath
        {
            get { return flameDetectorPath; }
            set
            {
                // The old value is kept so the preview is cleared only on a real change; assigning
                // the same path again leaves the preview as it is.
                var pathBefore = flameDetectorPath;
                flameDetectorPath = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlameDetectorPath");
                if(pathBefore != flameDetectorPath) Preview(false);
            }
        }
        /// <summary>
        /// Plain auto-properties; the browse handlers raise their change notifications by hand
        /// after assigning them.
        /// </summary>
        public string PointDetectorPath { get; set; }
        public string OpenPathDetectorPath { get; set; }
        public string AcousticLeakDetectorPath { get; set; }

        /// <summary>
        /// Offsets added to every detector position after the file coordinates have been scaled by
        /// the matching unit, so the offsets themselves are not multiplied by the unit factor.
        /// </summary>
        public LengthPoint3D FlameDetectorOffset { get; set; }
        public LengthPoint3D PointDetectorOffset { get; set; }
        public LengthPoint3D OpenPathDetectorOffset { get; set; }
        public LengthPoint3D AcousticLeakDetectorOffset { get; set; }
        /// <summary>
        /// Horizontal range given to every imported acoustic leak detector; each detector receives
        /// its own copy during adjustment, so later edits here do not reach detectors already added
        /// to the project.
        /// </summary>
        public LengthPoint AcousticLeakDetectorRange
        {
            get
            {
                return acousticLeakDetectorRange;
            }
            set
            {
                acousticLeakDetectorRange = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AcousticLeakDetectorRange");
            }
        }
        /// <summary>
        /// Upward range for acoustic leak detectors, copied to each detector the same way as
        /// AcousticLeakDetectorRange.
        /// </summary>
        public LengthPoint AcousticLeakDetectorUpRange
        {
            get
            {
                return acousticLeakDetectorUpRange;
            }
            set
            {
                acousticLeakDetectorUpRange = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AcousticLeakDetectorUpRange");
            }
        }
        /// <summary>
        /// Degrees added to each flame detector's display azimuth during adjustment; no wrapping
        /// into a 0 to 360 range is done here.
        /// </summary>
        public double AzimuthOffset { get; set; }

        /// <summary>
        /// When true, the sign of each flame detector's Declination is flipped during adjustment.
        /// </summary>
        public bool InvertDeclination { get; set; }
        /// <summary>
        /// Units in which the file's coordinates are interpreted. Each starts at the project's
        /// default length unit and is turned into a scale factor with Units.ConvertToStandard(1,
        /// unit).
        /// </summary>
        public LengthUnit FlameDetectorUnit { get; set; }
        public LengthUnit PointDetectorUnit { get; set; }
        public LengthUnit OpenPathDetectorUnit { get; set; }
        public LengthUnit AcousticLeakDetectorUnit { get; set; }
        /// <summary>
        /// Model applied to flame detectors both when a row is read and again in every adjustment,
        /// so changing it before preview or import takes effect without rereading the file.
        /// </summary>
        public FlameDetectorModel SelectedModel { get; set; }

        /// <summary>
        /// Detectors as read from the file, with coordinates still holding the raw cell numbers;
        /// the Adjust methods build copies from these rather than editing them, so repeated
        /// previews do not add offsets twice.
        /// </summary>
        public List<FlameDetector> FlameDetectorsInFile { get; set; }
        public List<PointGasDetector> PointDetectorsInFile { get; set; }
        public List<LineGasDetector> OpenPathDetectorsInFile { get; set; }
        public List<AcousticLeakDetector> AcousticLeakDetectorsInFile { get; set; }

        /// <summary>
        /// Adjusted copies rebuilt on every preview and import; these are the objects drawn in the
        /// viewport and handed to the project.
        /// </summary>
        public List<FlameDetector> FlameDetectors { get; set; }
        public List<PointGasDetector> PointDetectors { get; set; }
        public List<LineGasDetector> OpenPathDetectors { get; set; }
        public List<AcousticLeakDetector> AcousticLeakDetectors { get; set; }

        /// <summary>
        /// Expected runtime types of the leading cells of a flame detector row: name, X, Y, Z,
        /// azimuth and declination in degrees. The list length sets how many columns ValidRow and
        /// CompletelyInvalidRow check, and any later columns are ignored.
        /// </summary>
        List<Type> flameDetectorRowFormat = new List<Type>(6) { typeof(string), typeof(double), typeof(double), typeof(double), typeof(double), typeof(double) };
        /// <summary>
        /// Point gas row layout: name, X, Y, Z.
        /// </summary>
        List<Type> pointDetectorRowFormat = new List<Type>(6) { typeof(string), typeof(double), typeof(double), typeof(double) };
        /// <summary>
        /// Acoustic leak row layout: name, X, Y, Z.
        /// </summary>
        List<Type> acousticLeakRowFormat = new List<Type>(6) { typeof(string), typeof(double), typeof(double), typeof(double) };
        /// <summary>
        /// Open-path row layout: name, then X, Y, Z of the first end and X, Y, Z of the second end.
        /// </summary>
        List<Type> openPathDetectorRowFormat = new List<Type>(6) { typeof(string), typeof(double), typeof(double), typeof(double), typeof(double), typeof(double), typeof(double) };
        string flameDetectorPath = "";
        /// <summary>
        /// Default ranges of 10 m and 5 m, expressed in meters regardless of the project's default
        /// unit.
        /// </summary>
        LengthPoint acousticLeakDetectorRange= new LengthPoint(10, LengthUnit.meters);
        LengthPoint acousticLeakDetectorUpRange= new LengthPoint(5, LengthUnit.meters);
        /// <summary>
        /// Counts written by whichever Read method ran last and read by the browse handler
        /// immediately afterwards. Each Read resets both to zero first, so the counts describe one
        /// file only.
        /// </summary>
        int valid;
        int invalid;
        /// <summary>
        /// Sets all four units to the project default and gives each offset a fresh LengthPoint3D.
        /// It also creates all eight lists empty, so Preview, the Adjust methods and the close
        /// handler can iterate them before any file is chosen.
        /// </summary>
        internal ExcelImport()
        {
            this.FlameDetectorUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
            this.PointDetectorUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
            this.OpenPathDetectorUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
            this.AcousticLeakDetectorUnit = Project.Current.ProjectSettings.DefaultLengthUnit;


            this.FlameDetectorOffset = new LengthPoint3D();
            this.PointDetectorOffset = new LengthPoint3D();
            this.OpenPathDetectorOffset = new LengthPoint3D();
            this.AcousticLeakDetectorOffset = new LengthPoint3D();

            this.FlameDetectors = new List<FlameDetector>();
            this.PointDetectors = new List<PointGasDetector>();
            this.OpenPathDetectors = new List<LineGasDetector>();
            this.AcousticLeakDetectors = new List<AcousticLeakDetector>();

            this.FlameDetectorsInFile = new List<FlameDetector>();
            this.PointDetectorsInFile = new List<PointGasDetector>();
            this.OpenPathDetectorsInFile = new List<LineGasDetector>();
            this.AcousticLeakDetectorsInFile = new List<AcousticLeakDetector>();
            this.SelectedModel = Project.Current.ProjectSettings.DefaultFlameDetectorModel;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // The window is its own DataContext, so XAML bindings resolve to the properties above
            // and listen to its PropertyChanged event.
            DataContext = this;
            // The icon path comes from the product settings table for the running product and is
            // resolved as a pack URI into the application's resources.
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        /// <summary>
        /// Closing by any route, including after an import or a cancel, clears the preview layer
        /// and hides preview labels before focus returns to the main window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Preview(false);
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }
        /// <summary>
        /// Raises change notification for the four visibility properties, so the panel for the
        /// newly selected detector type is shown and the others collapse.
        /// </summary>
        void NotifyChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlameDetectorControlVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PointGasDetectorVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "OpenPathGasDetectorVisibility");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AcousticLeakDetectorVisibility");
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A type change swaps the visible panels and clears any preview, since the preview on
        /// screen belongs to the previously selected type.
        /// </summary>
        private void detectorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyChanged();
            Preview(false);
        }
        /// <summary>
        /// Called with false to hide and with true to rebuild and draw, and either way the
        /// viewport's preview layer is emptied first. Turning off hides the preview labels of the
        /// current adjusted copies in all four lists. Turning on re-runs the selected type's Adjust
        /// method, which replaces its list, and passes the new copies to Detector.PreviewMany.
        /// </summary>
        void Preview(bool on = true)
        {
            Detect3D.ViewModels.AppViewModel.Viewport.Layers.Empty(Detect3D.ViewModels.AppViewModel.Viewport.PreviewLayer.Name);
            if (!on)
            {
                // Labels belong to the adjusted copies, so they must be hidden before a later
                // Adjust call replaces those lists; otherwise the old labels would stay visible.
                FlameDetectors.ForEach(d => d.PreviewLabel.Visible = false);
                PointDetectors.ForEach(d => d.PreviewLabel.Visible = false);
                OpenPathDetectors.ForEach(d => d.PreviewLabel.Visible = false);
                AcousticLeakDetectors.ForEach(d => d.PreviewLabel.Visible = false);
            }
            else
            {
                // Only the first selected type in this order is drawn; if no type is selected,
                // nothing is previewed after the layer is emptied.
                if(flameDetectorType.IsSelected)
                {
                    AdjustFlameDetectors();                  
                    Detector.PreviewMany(FlameDetectors.ToList<Detector>());
                }
                else if (pointGasDetectorType.IsSelected)
                {
                    AdjustPointDetectors();
                    Detector.PreviewMany(PointDetectors.ToList<Detector>());
                }
                else if (openPathGasDetectorType.IsSelected)
                {
                    AdjustOpenPathDetectors();
                    Detector.PreviewMany(OpenPathDetectors.ToList<Detector>());
                }
                else if (acousticLeakDetectorType.IsSelected)
                {
                    AdjustAcousticLeakDetectors();
                    Detector.PreviewMany(AcousticLeakDetectors.ToList<Detector>());
                }
            }
            // The redraw runs after both branches, so hiding and drawing both show up in the
            // viewport straight away.
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        /// <summary>
        /// Opens the workbook at FlameDetectorPath and reads its first worksheet into new flame
        /// detectors. A blank path or a workbook with no sheets yields an empty list. Exceptions
        /// from opening or reading the file are not caught here; the browse handler catches them.
        /// </summary>
        private List<FlameDetector> ReadFlameDetectors()
        {            
            List<FlameDetector> flameDetectors = new List<FlameDetector>();
            this.valid = 0;
            this.invalid = 0;
            if (!String.IsNullOrWhiteSpace(FlameDetectorPath))
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(FlameDetectorPath)))
                {
                    if (package.Workbook != null)
                    {
                        if (package.Workbook.Worksheets.Count > 0)
                        {
                            // Only the first worksheet is read; any other sheets are ignored.
                            var worksheet = package.Workbook.Worksheets.First();
                            int startRow = 1;
                            // Header detection: if row 1 does not match the row format, it is
                            // taken as a header and skipped without being counted. If it matches,
                            // it is imported as data.
                            if (!this.ValidRow(worksheet, this.flameDetectorRowFormat, 1)) startRow = 2;
                            // Rows run up to the last used row of the sheet, so blank rows in
                            // between are visited too.
                            for (int rowNum = startRow; rowNum <= worksheet.Dimension.End.Row; rowNum++)
                            {
                                if (this.ValidRow(worksheet, this.flameDetectorRowFormat, rowNum))
                                {
                                    // Coordinates are stored as the raw cell numbers, and the
                                    // chosen unit and offset are applied only later in
                                    // AdjustFlameDetectors. For example, cells FD-1, 12, 4, 3, 90,
                                    // -10 give a detector at (12, 4, 3) with azimuth 90 and
                                    // declination -10 before adjustment.
                                    FlameDetector flameDetector = new FlameDetector(false)
                                    {
                                        Name = worksheet.Cells[rowNum, 1].GetValue<string>(),
                                        Origin = new LengthPoint3D(
                                            worksheet.Cells[rowNum, 2].GetValue<double>(),
                                            worksheet.Cells[rowNum, 3].GetValue<double>(),
                                            worksheet.Cells[rowNum, 4].GetValue<double>(),
                                            LengthUnit.meters,
                                            2
                                        ),
                                        DisplayAzimuthInDegrees = worksheet.Cells[rowNum, 5].GetValue<double>(),
                                        DisplayDeclinationInDegrees = worksheet.Cells[rowNum, 6].GetValue<double>(),
                                        Model = this.SelectedModel
                                    };
                                    flameDetectors.Add(flameDetector);
                                    this.valid++;                                    
                                }
                                else if(!CompletelyInvalidRow(worksheet, this.flameDetectorRowFormat, rowNum))
                                {
                                    // A row that fails ValidRow but has at least one cell of the
                                    // right type counts as potentially invalid. Fully blank or
                                    // entirely mistyped rows are skipped silently.
                                    this.invalid++;
                                }
                            }
                        }
                    }
                }
            }
            return flameDetectors;
        }
        /// <summary>
        /// Same reading scheme as ReadFlameDetectors, here for point gas detectors, taking the name
        /// and X, Y, Z from the first four columns.
        /// </summary>
        private List<PointGasDetector> ReadPointGasDetectors()
        {
            List<PointGasDetector> pointGasDetectors = new List<PointGasDetector>();
            this.valid = 0;
            this.invalid = 0;
            if (!String.IsNullOrWhiteSpace(PointDetectorPath))
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(PointDetectorPath)))
                {
                    if (package.Workbook != null)
                    {
                        if (package.Workbook.Worksheets.Count > 0)
                        {
                            var worksheet = package.Workbook.Worksheets.First();
                            int startRow = 1;
                            if (!this.ValidRow(worksheet, this.pointDetectorRowFormat, 1)) startRow = 2;
                            for (int rowNum = startRow; rowNum <= worksheet.Dimension.End.Row; rowNum++)
                            {
                                if (this.ValidRow(worksheet, this.pointDetectorRowFormat, rowNum))
                                {
                                    PointGasDetector pointGasDetector = new PointGasDetector()
                                    {
                                        Name = worksheet.Cells[rowNum, 1].GetValue<string>(),
                                        Origin = new LengthPoint3D(
                                            worksheet.Cells[rowNum, 2].GetValue<double>(),
                                            worksheet.Cells[rowNum, 3].GetValue<double>(),
                                            worksheet.Cells[rowNum, 4].GetValue<double>(),                                            
                                            LengthUnit.meters,
                                            2
                                        ),
                                    };
                                    pointGasDetectors.Add(pointGasDetector);
                                    this.valid++;
                                    
                                }
                                else if (!CompletelyInvalidRow(worksheet, this.pointDetectorRowFormat, rowNum))
                                {
                                    this.invalid++;
                                }
                            }
                        }
                    }
                }
            }
            return pointGasDetectors;
        }
        /// <summary>
        /// Same reading scheme for acoustic leak detectors. Ranges are not read from the file; they
        /// are set later from the window's range properties.
        /// </summary>
        private List<AcousticLeakDetector> ReadAcousticLeakDetectors()
        {
            List<AcousticLeakDetector> pointGasDetectors = new List<AcousticLeakDetector>();
            this.valid = 0;
            this.invalid = 0;
            if (!String.IsNullOrWhiteSpace(AcousticLeakDetectorPath))
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(AcousticLeakDetectorPath)))
                {
                    if (package.Workbook != null)
                    {
                        if (package.Workbook.Worksheets.Count > 0)
                        {
                            var worksheet = package.Workbook.Worksheets.First();
                            int startRow = 1;
                            // Rows are checked against pointDetectorRowFormat, whose four types (a
                            // string and three doubles) match the acoustic row layout.
                            if (!this.ValidRow(worksheet, this.pointDetectorRowFormat, 1)) startRow = 2;
                            for (int rowNum = startRow; rowNum <= worksheet.Dimension.End.Row; rowNum++)
                            {
                                if (this.ValidRow(worksheet, this.pointDetectorRowFormat, rowNum))
                                {
                                    AcousticLeakDetector acousticLeakDetector = new AcousticLeakDetector()
                                    {
                                        Name = worksheet.Cells[rowNum, 1].GetValue<string>(),
                                        Origin = new LengthPoint3D(
                                            worksheet.Cells[rowNum, 2].GetValue<double>(),
                                            worksheet.Cells[rowNum, 3].GetValue<double>(),
                                            worksheet.Cells[rowNum, 4].GetValue<double>(),
                                            LengthUnit.meters,
                                            2
                                        ),
                                    };
                                    pointGasDetectors.Add(acousticLeakDetector);
                                    this.valid++;

                                }
                                else if (!CompletelyInvalidRow(worksheet, this.pointDetectorRowFormat, rowNum))
                                {
                                    this.invalid++;
                                }
                            }
                        }
                    }
                }
            }
            return pointGasDetectors;
        }

        /// <summary>
        /// Reads open-path detectors, whose seven-column rows give a name and two end points; both
        /// ends are stored raw and are later scaled and offset alike.
        /// </summary>
        private List<LineGasDetector> ReadOpenPathGasDetectors()
        {
            List<LineGasDetector> openPathDetectors = new List<LineGasDetector>();
            this.valid = 0;
            this.invalid = 0;
            if (!String.IsNullOrWhiteSpace(OpenPathDetectorPath))
            {
                using (ExcelPackage package = new ExcelPackage(new FileInfo(OpenPathDetectorPath)))
                {
                    if (package.Workbook != null)
                    {
                        if (package.Workbook.Worksheets.Count > 0)
                        {
                            var worksheet = package.Workbook.Worksheets.First();
                            int startRow = 1;
                            if (!this.ValidRow(worksheet, this.openPathDetectorRowFormat, 1)) startRow = 2;                            
                            for (int rowNum = startRow; rowNum <= worksheet.Dimension.End.Row; rowNum++)
                            {
                                if (this.ValidRow(worksheet, this.openPathDetectorRowFormat, rowNum))
                                {
                                    LineGasDetector openPathDetector = new LineGasDetector()
                                    {
                                        Name = worksheet.Cells[rowNum, 1].GetValue<string>(),
                                        Point1 = new LengthPoint3D(
                                            worksheet.Cells[rowNum, 2].GetValue<double>(),
                                            worksheet.Cells[rowNum, 3].GetValue<double>(),
                                            worksheet.Cells[rowNum, 4].GetValue<double>(),
                                            LengthUnit.meters,
                                            2
                                        ),
                                        Point2 = new LengthPoint3D(
                                            worksheet.Cells[rowNum, 5].GetValue<double>(),
                                            worksheet.Cells[rowNum, 6].GetValue<double>(),
                                            worksheet.Cells[rowNum, 7].GetValue<double>(),
                                            LengthUnit.meters,
                                            2
                                        ),
                                    };
                                    openPathDetectors.Add(openPathDetector);
                                    this.valid++;
                                    
                                }
                                else if (!CompletelyInvalidRow(worksheet, this.openPathDetectorRowFormat, rowNum))
                                {
                                    this.invalid++;
                                }
                            }
                        }
                    }
                }
            }
            return openPathDetectors;
        }
        /// <summary>
        /// True only when every checked column holds a non-null value whose runtime type exactly
        /// equals the expected one; the check stops at the first mismatch. A number entered into a
        /// cell as text is a string and fails a double column, and an empty name cell fails the
        /// string column.
        /// </summary>
        bool ValidRow(ExcelWorksheet worksheet, List<Type> types, int row)
        {
            bool ret = true;
            for (int i = 1; i <= types.Count; i++)
            {
                if (worksheet.Cells[row, i].Value == null || worksheet.Cells[row, i].Value.GetType() != types[i - 1])
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// True when no checked column holds a value of its expected type, which covers blank rows.
        /// For example, the row D1, 1.0, x, 3.0 fails ValidRow but is not completely invalid
        /// because the name matches, so it is counted as invalid. A row of four empty cells is
        /// completely invalid and is ignored.
        /// </summary>
        bool CompletelyInvalidRow(ExcelWorksheet worksheet, List<Type> types, int row)
        {
            bool ret = true;
            for (int i = 1; i <= types.Count; i++)
            {
                if (worksheet.Cells[row, i].Value != null && worksheet.Cells[row, i].Value.GetType() == types[i - 1])
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Replaces FlameDetectors with new copies of the raw file detectors, so settings changed
        /// since the last call are applied exactly once to unadjusted values.
        /// </summary>
        private void AdjustFlameDetectors()
        {
            // The list is reset to empty first, so a null or empty raw list leaves no stale copies
            // from an earlier file.
            this.FlameDetectors = new List<FlameDetector>();
            if (this.FlameDetectorsInFile != null && this.FlameDetectorsInFile.Count > 0)
            {
                FlameDetectors = new List<FlameDetector>(this.FlameDetectorsInFile.Count);
                // Copies are built from the raw detectors, which keeps FlameDetectorsInFile
                // unchanged for the next adjustment.
                FlameDetectorsInFile.ForEach(d => FlameDetectors.Add(new FlameDetector(d, false, true)));
                FlameDetectors.ForEach(d =>
                {
                    // Scale factor for one unit of the selected unit. Each coordinate is
                    // multiplied by it and then the offset is added; with a factor of 0.001, X =
                    // 1500 and an X offset of 2, the new X is 1.5 + 2 = 3.5.
                    double factor = Units.ConvertToStandard(1, this.FlameDetectorUnit);
                    d.Origin = new LengthPoint3D(d.Origin.X * factor + this.FlameDetectorOffset.X,
                        d.Origin.Y * factor + this.FlameDetectorOffset.Y,
                        d.Origin.Z * factor + this.FlameDetectorOffset.Z);
                    // Azimuth shift from the window; for example, 90 read from the file with an
                    // AzimuthOffset of 15 becomes 105.
                    d.DisplayAzimuthInDegrees = d.DisplayAzimuthInDegrees + this.AzimuthOffset;
                    if (InvertDeclination) d.Declination = -d.Declination;
                    d.Model = this.SelectedModel;
                    // Resolution and refinement count are taken from the current project settings
                    // at the time of adjustment.
                    d.Resolution = Project.Current.ProjectSettings.Resolution;
                    d.NumRefinements = Project.Current.ProjectSettings.NumRefinements;
                });
            }
        }
        /// <summary>
        /// Builds adjusted copies of the raw point gas detectors, with scaled and offset origins
        /// and a gas type taken from the window.
        /// </summary>
        private void AdjustPointDetectors()
        {
            // Index 0 of the combo box means combustible; every other index, including -1 when
            // nothing is selected, gives toxic.
            GasType gasDetectorType = this.comboBoxPointGasDetectorType.SelectedIndex == 0 ? GasType.Combustible : GasType.Toxic;
            this.PointDetectors = new List<PointGasDetector>();
            if (this.PointDetectorsInFile != null && this.PointDetectorsInFile.Count > 0)
            {
                PointDetectors = new List<PointGasDetector>(this.PointDetectorsInFile.Count);
                PointDetectorsInFile.ForEach(d => PointDetectors.Add(new PointGasDetector(d)));
                PointDetectors.ForEach(d =>
                {
                    double factor = Units.ConvertToStandard(1, this.PointDetectorUnit);
                    d.Origin = new LengthPoint3D(d.Origin.X * factor + this.PointDetectorOffset.X,
                        d.Origin.Y * factor + this.PointDetectorOffset.Y,
                        d.Origin.Z * factor + this.PointDetectorOffset.Z);
                    d.GasDetectorType = gasDetectorType;
                });            
            }
        }
        /// <summary>
        /// Builds adjusted acoustic leak detector copies with scaled and offset origins and the
        /// window's range settings.
        /// </summary>
        private void AdjustAcousticLeakDetectors()
        {
            this.AcousticLeakDetectors = new List<AcousticLeakDetector>();
            if (this.AcousticLeakDetectorsInFile != null && this.AcousticLeakDetectorsInFile.Count > 0)
            {
                AcousticLeakDetectors = new List<AcousticLeakDetector>(this.AcousticLeakDetectorsInFile.Count);
                AcousticLeakDetectorsInFile.ForEach(d => AcousticLeakDetectors.Add(new AcousticLeakDetector(d)));
                AcousticLeakDetectors.ForEach(d =>
                {
                    double factor = Units.ConvertToStandard(1, this.AcousticLeakDetectorUnit);
                    d.Origin = new LengthPoint3D(d.Origin.X * factor + this.AcousticLeakDetectorOffset.X,
                        d.Origin.Y * factor + this.AcousticLeakDetectorOffset.Y,
                        d.Origin.Z * factor + this.AcousticLeakDetectorOffset.Z);
                    // A new LengthPoint is created for each detector, so detectors share a range
                    // object neither with the window nor with each other.
                    d.Range = new LengthPoint(AcousticLeakDetectorRange);
                    d.UpRange = new LengthPoint(AcousticLeakDetectorUpRange);
                });
            }
        }
        /// <summary>
        /// Builds adjusted open-path copies. Both end points use the same factor and offset, so the
        /// path keeps its direction and its length changes by the factor only.
        /// </summary>
        private void AdjustOpenPathDetectors()
        {
            // Same index rule as the point gas combo box: 0 is combustible and anything else is
            // toxic.
            GasType gasDetectorType = this.comboBoxOpenPathGasDetectorType.SelectedIndex == 0 ? GasType.Combustible : GasType.Toxic;
            this.OpenPathDetectors = new List<LineGasDetector>();
            if (this.OpenPathDetectorsInFile != null && this.OpenPathDetectorsInFile.Count > 0)
            {
                OpenPathDetectors = new List<LineGasDetector>(this.OpenPathDetectorsInFile.Count);
                OpenPathDetectorsInFile.ForEach(d => OpenPathDetectors.Add(new LineGasDetector(d)));
                OpenPathDetectors.ForEach(d =>
                {
                    double factor = Units.ConvertToStandard(1, this.OpenPathDetectorUnit);
                    d.Point1 = new LengthPoint3D(d.Point1.X * factor + this.OpenPathDetectorOffset.X,
                        d.Point1.Y * factor + this.OpenPathDetectorOffset.Y,
                        d.Point1.Z * factor + this.OpenPathDetectorOffset.Z);
                    d.Point2 = new LengthPoint3D(d.Point2.X * factor + this.OpenPathDetectorOffset.X,
                        d.Point2.Y * factor + this.OpenPathDetectorOffset.Y,
                        d.Point2.Z * factor + this.OpenPathDetectorOffset.Z);
                    d.GasDetectorType = gasDetectorType;
                });
            }
        }

        /// <summary>
        /// Hiding first clears the labels of the current copies before Preview(true) replaces those
        /// copies; the preview is then rebuilt with the latest unit, offset and type settings.
        /// </summary>
        private void buttonUpdatePreview_Click(object sender, RoutedEventArgs e)
        {
            Preview(false);
            Preview(true);
        }

        /// <summary>
        /// Draws the preview and zooms the viewport to fit, so the imported detectors are in view.
        /// </summary>
        private void checkBoxPreview_Checked(object sender, RoutedEventArgs e)
        {
            Preview(true);
            Detect3D.ViewModels.AppViewModel.Viewport.ZoomFit();
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Unchecking only hides the preview; the detectors already read stay in memory.
        /// </summary>
        private void checkBoxPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            Preview(false);
        }

        /// <summary>
        /// Adds the adjusted detectors of the selected type to the project and closes the window.
        /// The preview is hidden first and the Adjust method runs again, so the added objects
        /// reflect the settings at the moment of the click even if no preview was shown.
        /// </summary>
        private void addToProject_Click(object sender, RoutedEventArgs e)
        {
            Preview(false);
            if (flameDetectorType.IsSelected)
            {
                AdjustFlameDetectors();
                FlameDetectors.ForEach(d => Project.Current.FireProject.FlameDetectors.Add(d));
                // With automatic updates, recalculation of all flame detectors is queued as a work
                // unit. Either way, listeners are then notified that the collection changed.
                if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    InsightApp.Current.AddWorkUnit(() => FlameDetector.UpdateAll(), null, "Updating Flame Detectors");
                Project.Current.FireProject.NotifyFlameDetectorsChanged();
            }
            else if (pointGasDetectorType.IsSelected)
            {
                AdjustPointDetectors();
                PointDetectors.ForEach(d => Project.Current.GasProject.PointGasDetectors.Add(d));
                if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    InsightApp.Current.AddWorkUnit(() => PointGasDetector.UpdateAll(), null, "Updating Gas Detectors");
                Project.Current.GasProject.NotifyGasDetectorsChanged();
            }
            else if (openPathGasDetectorType.IsSelected)
            {
                AdjustOpenPathDetectors();
                OpenPathDetectors.ForEach(d => Project.Current.GasProject.LineGasDetectors.Add(d));
                if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    InsightApp.Current.AddWorkUnit(() => LineGasDetector.UpdateAll(), null, "Updating Gas Detectors");
                Project.Current.GasProject.NotifyGasDetectorsChanged();
            }
            else if (acousticLeakDetectorType.IsSelected)
            {
                AdjustAcousticLeakDetectors();
                AcousticLeakDetectors.ForEach(d => Project.Current.GasProject.AcousticDetectors.Add(d));
                if (Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                    InsightApp.Current.AddWorkUnit(() => AcousticLeakDetector.UpdateAll(), null, "Updating Acoustic Leak Detectors");
                Project.Current.GasProject.NotifyGasDetectorsChanged();
            }
            // Closing also triggers Window_Closing, which clears the preview once more.
            this.Close();
        }
        /// <summary>
        /// Lets the user pick a workbook, reads its flame detectors and reports how many rows were
        /// usable. Any exception during the pick or the read is shown as an error, and
        /// FlameDetectorsInFile keeps its previous contents.
        /// </summary>
        private void buttonBrowseToFlameDetectorExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = this.GetExcelFile();
                if (filePath != null)
                {
                    this.FlameDetectorPath = filePath;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "FlameDetectorPath");
                    // valid and invalid are read right after this call, before anything else can
                    // reset them.
                    this.FlameDetectorsInFile = this.ReadFlameDetectors();
                    // Three outcomes: all rows good, good rows alongside some partial ones, or no
                    // good rows at all. The last case gives a warning even when partial rows
                    // exist.
                    if (valid > 0 && invalid == 0)
                    {
                        InsightApp.IssueInfo(valid + " flame detectors found in file.", "Flame Detector Import Result");
                    }
                    else if (valid > 0 && invalid > 0)
                    {
                        InsightApp.IssueInfo(valid + " valid flame detectors found in file.\n\n" + invalid + " potentially invalid detector definitions were found. Please check the Excel file.", "Flame Detector Import Result");
                    }
                    else
                    {
                        InsightApp.IssueWarning("No detectors were found in the file.\n\nPlease check the Excel file format matches the required format.", "Flame Detector Import Result");
                    }
                    // Ticking the box raises Checked when it was previously unticked, which draws
                    // the preview and zooms to it.
                    checkBoxPreview.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                // Errors such as an unreadable file are reported to the user instead of escaping
                // the click handler.
                InsightApp.IssueError(ex, "File Import Error");
            }
        }

        /// <summary>
        /// Same flow for point gas detectors; unlike FlameDetectorPath, assigning PointDetectorPath
        /// does not clear the preview by itself.
        /// </summary>
        private void buttonBrowseToPointDetectorExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = this.GetExcelFile();
                if (filePath != null)
                {
                    this.PointDetectorPath = filePath;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "PointDetectorPath");
                    this.PointDetectorsInFile = this.ReadPointGasDetectors();
                    if (valid > 0 && invalid == 0)
                    {
                        InsightApp.IssueInfo(valid + " point gas detectors found in file.", "Gas Detector Import Result");
                    }
                    else if (valid > 0 && invalid > 0)
                    {
                        InsightApp.IssueInfo(valid.ToString() + " valid point gas detectors found in file.\n\n" + invalid.ToString() + " potentially invalid detector definitions were found. Please check the Excel file.", "Gas Detector Import Result");
                    }
                    else
                    {
                        InsightApp.IssueWarning("No detectors were found in the file.\n\nPlease check the Excel file format matches the required format.", "Gas Detector Import Result");
                    }
                    checkBoxPreview.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex, "File Import Error");
            }
        }
        /// <summary>
        /// Same flow for open-path detectors, with the same pick, read, report and preview steps.
        /// </summary>
        private void buttonBrowseToOpenPathDetectorExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = this.GetExcelFile();
                if (filePath != null)
                {
                    this.OpenPathDetectorPath = filePath;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "OpenPathDetectorPath");
                    this.OpenPathDetectorsInFile = this.ReadOpenPathGasDetectors();
                    if (valid > 0 && invalid == 0)
                    {
                        InsightApp.IssueInfo(valid + " open-path gas detectors found in file.", "Gas Detector Import Result");
                    }
                    else if (valid > 0 && invalid > 0)
                    {
                        InsightApp.IssueInfo(valid.ToString() + " valid open-path gas detectors found in file.\n\n" + invalid.ToString() + " potentially invalid detector definitions were found. Please check the Excel file.", "Gas Detector Import Result");
                    }
                    else
                    {
                        InsightApp.IssueWarning("No detectors were found in the file.\n\nPlease check the Excel file format matches the required format.", "Gas Detector Import Result");
                    }
                    checkBoxPreview.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex, "File Import Error");
            }
        }
        /// <summary>
        /// Same flow for acoustic leak detectors, with the same pick, read, report and preview
        /// steps.
        /// </summary>
        private void buttonBrowseToAcousticDetectorExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filePath = this.GetExcelFile();
                if (filePath != null)
                {
                    this.AcousticLeakDetectorPath = filePath;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "AcousticLeakDetectorPath");
                    this.AcousticLeakDetectorsInFile = this.ReadAcousticLeakDetectors();
                    if (valid > 0 && invalid == 0)
                    {
                        InsightApp.IssueInfo(valid + " acoustic leak detectors found in file.", "Acoustic Leak Detector Import Result");
                    }
                    else if (valid > 0 && invalid > 0)
                    {
                        InsightApp.IssueInfo(valid.ToString() + " valid acoustic leak detectors found in file.\n\n" + invalid.ToString() + " potentially invalid detector definitions were found. Please check the Excel file.", "Acoustic Leak Detector Import Result");
                    }
                    else
                    {
                        InsightApp.IssueWarning("No detectors were found in the file.\n\nPlease check the Excel file format matches the required format.", "Acoustic Leak Detector Import Result");
                    }
                    checkBoxPreview.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                InsightApp.IssueError(ex, "File Import Error");
            }
        }

        /// <summary>
        /// Shows a single-file open dialog for .xlsx and .xls files and returns the chosen path, or
        /// null when the user cancels.
        /// </summary>
        private string GetExcelFile()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                DefaultExt = ".xlsx",
                Title = "Open Excel",
                Filter = "Excel Files (.xlsx, .xls)|*.xlsx;*.xls",
                Multiselect = false
            };
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dlg.ShowDialog() != true) return null;
            return dlg.FileName;
        }

        /// <summary>
        /// Closing runs Window_Closing, so the preview is cleared without adding anything to the
        /// project.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Refits the viewport to its contents and redraws it; the preview itself is not rebuilt.
        /// </summary>
        private void buttonZoomFit_Click(object sender, RoutedEventArgs e)
        {
            Detect3D.ViewModels.AppViewModel.Viewport.ZoomFit();
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
    }
}

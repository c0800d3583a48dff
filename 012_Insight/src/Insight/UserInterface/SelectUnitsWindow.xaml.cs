/*
 * Dialog shown before geometry is imported. The user picks the length unit the geometry's bounding
 * box is measured in, a triangle-reduction level and an optional crop region. Each change to
 * SelectedUnit raises the bound range and scale texts again and reruns a size check. That check
 * turns the unit combo box red when any extent, converted to standard units, is between 0 and 1 or
 * above 1000. Confirming, by the button or by Enter in this window or in the main window, asks a
 * yes/no question in those same cases, then takes the unit from the combo box, sets DialogResult
 * and closes. The Closing handler detaches both key handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

using Insight.Common.Units;
using Insight.Maths;

namespace Insight.UserInterface
{
    public partial class SelectUnitsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Private copies of the bounding box corners in the geometry's own units; they are
        /// converted with SelectedUnit each time they are shown or checked.
        /// </summary>
        private Point3D minPoint;
        private Point3D maxPoint;
        private LengthUnit selectedUnit;
        private double chordError;

        public bool PerformCropping { get; set; }
        public LengthPoint3D CropPoint1 { get; set; }
        public LengthPoint3D CropPoint2 { get; set; }

        public Visibility CropPointVisibility
        {
            get
            {
                // A binding may read this before InitializeComponent has created the combo box
                // item; until then it reports Visible.
                if (comboBoxItem_CropNone == null)
                {
                    return Visibility.Visible;
                }
                return comboBoxItem_CropNone.IsSelected ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public bool CropCoordinateBoxesIsEnabled
        {
            get
            {
                // The coordinates are editable in every mode except crop-to-project when the
                // project has no boundary.
                return (!comboBoxItem_CropToProject.IsSelected) ? true : Project.Current.HasBoundary;
            }
        }

        public static Dictionary<string, double> SimplificationOptions
        {
            // A new dictionary is built on each read, so a caller that edits the result affects no
            // one else.
            get { return DefaultSimplificationOptions(); }
        }

        public LengthUnit SelectedUnit
        {
            get { return selectedUnit; }
            set
            {
                selectedUnit = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedUnit");
                // UpdateText also reruns the size check, so the red highlighting on the unit combo
                // box follows each change of unit.
                UpdateText();
            }
        }
        public double ChordError
        {
            get { return chordError; }
            set
            {
                chordError = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ChordError");
            }
        }
        public string XRangeText
        {
            // Axis index 0, 1 and 2 select X, Y and Z for the three range texts.
            get { return RangeString(minPoint, maxPoint, 0); }
        }
        public string YRangeText
        {
            get { return RangeString(minPoint, maxPoint, 1); }
        }
        public string ZRangeText
        {
            get { return RangeString(minPoint, maxPoint, 2); }
        }

        public bool UnitOverrideConfirmed { get; set; }

        public string ScaleFactor { get; set; }

        /// <summary>
        /// Compared against extents converted to standard units, the units these texts label as
        /// meters.
        /// </summary>
        double minDimension = 1;    // smaller individual dimensions trigger a warning
        double maxDimension = 1000; // larger individual dimensions trigger a warning
        internal SelectUnitsWindow(Point3D min, Point3D max, double numTriangles, bool forMulti = false, LengthUnit initialUnit = LengthUnit.meters, bool for2Dimport = false)
        {
            // New points are built so that the window keeps its own copies of the corners.
            minPoint = new Point3D(min.X, min.Y, min.Z);
            maxPoint = new Point3D(max.X, max.Y, max.Z);
            InitializeComponent();
            // Picks a reduction level from the triangle count; for example, 300,000 triangles
            // fails the 250000 test, passes the 500000 test and selects index 2. Multi imports
            // start at index 3 whatever the count.
            if (forMulti)
            {
                comboBoxSimplification.SelectedIndex = 3;
            }
            else if (numTriangles < 100000)
            {
                comboBoxSimplification.SelectedIndex = 0;
            }
            else if (numTriangles < 250000)
            {
                comboBoxSimplification.SelectedIndex = 1;
            }
            else if (numTriangles < 500000)
            {
                comboBoxSimplification.SelectedIndex = 2;
            }
            else if (numTriangles < 5000000)
            {
                comboBoxSimplification.SelectedIndex = 3;
            }
            else
            {
                comboBoxSimplification.SelectedIndex = 4;
            }

            // Make mixed not selectable: mixed is the value 2 that LengthUnit skips, no member of it.
            if (initialUnit == (LengthUnit)2)
            {
                initialUnit = LengthUnit.meters;
                // The exclamation image marks the fallback to meters; the tick image is shown
                // otherwise.
                this.image_Exclamation.Visibility = Visibility.Visible;
            }
            else
            {
                this.image_Tick.Visibility = Visibility.Visible;
            }
            // Set through the property so the range texts, scale factor and size highlighting are
            // ready before the window appears.
            SelectedUnit = initialUnit;
            // With the invariant culture, 1234567 shows as 1,234,567; a count of zero gives an
            // empty string because the pattern has no required digit.
            textBlockNumTriangles.Text = numTriangles.ToString("#,#", CultureInfo.InvariantCulture);
            stackPanel_multiOption.Visibility = forMulti ? Visibility.Visible : Visibility.Collapsed;
            // Enter released while the main window has focus also confirms this dialog. Both
            // subscriptions are removed in SelectUnitsWindow_Closing.
            Application.Current.MainWindow.KeyUp += SelectUnitsWindow_KeyUp;
            this.KeyUp += SelectUnitsWindow_KeyUp;
            Owner = Application.Current.MainWindow;
            // 2D imports hide the reduction and cropping groups, which leaves only the unit
            // choice.
            if (for2Dimport)
            {
                groupBoxTriangleReduction.Visibility = Visibility.Collapsed;
                groupBoxCropping.Visibility = Visibility.Collapsed;
                Title = "2D CAD Import Options";
            }

            // The product's icon path is appended directly after the pack application authority.
            Icon = BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
            
        }

        private void SelectUnitsWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Runs the same size checks and confirmation as a click on the button.
                buttonConfirmUnits_Click(sender, new RoutedEventArgs());
            }
        }

        private void UpdateText()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "XRangeText");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "YRangeText");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ZRangeText");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DeltaXString");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DeltaYString");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DeltaZString");

            // Standard-unit value of one selected unit, formatted with at most five significant
            // digits; for example, 0.3048 stays "0.3048".
            ScaleFactor = Units.ConvertToStandard(1, SelectedUnit).ToString("G5");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "ScaleFactor");

            CheckSizeIsReasonable();
        }

        private string DimString(int c, bool showUnit = true, string format = "G3")
        {
            // Extent along axis c in standard units, optionally followed by the meters label.
            return Units.ConvertToStandard((maxPoint - minPoint)[c], SelectedUnit ).ToString(format) + (showUnit ? " meters" : "");
        }
        private string DimString(string format = "G3")
        {
            // Produces text such as "0.12 x 0.5 x 0.03 meters", with the unit label only after the
            // last value.
            return DimString(0, false, format) + " x " + DimString(1, false, format) + " x " + DimString(2, true, format);
        }
        private string RangeString(Point3D minPoint, Point3D maxPoint, int c, string format = "G3")
        {
            // The parameters shadow the fields of the same name. For example, min X 2 and max X 5
            // in standard units give "3 [2 to 5] meters".
            return Units.ConvertToStandard((maxPoint - minPoint)[c],SelectedUnit).ToString(format) +
                " [" + Units.ConvertToStandard(minPoint[c], SelectedUnit).ToString(format) +
                " to " + Units.ConvertToStandard(maxPoint[c], SelectedUnit).ToString(format) + "] meters";
        }

        /// <summary>
        /// Keys are display labels; each value is the label's millimetre figure written in meters,
        /// and "None" maps to 0.
        /// </summary>
        internal static Dictionary<string, double> DefaultSimplificationOptions()
        {
            return new Dictionary<string, double>
            {
                { "None", 0 },
                { "Very Fine (2 mm)", 0.002 },
                { "Fine (5 mm)", 0.005 },
                { "Medium (10 mm)", 0.01 },
                { "Coarse (15 mm)", 0.015 },
                { "Very Coarse (20 mm)", 0.020 },
            };
        }
        private void buttonConfirmUnits_Click(object sender, RoutedEventArgs e)
        {
            Vector3D dims = GetActualSize();
            // The small-size test comes first: if one axis is too small and another too large,
            // only the small warning is shown.
            if (AnyLessThanMinimum(dims))
            {
                MessageBoxResult r = InsightApp.IssueYesNoQuestion("The dimensions of the geometry are " + DimString() + ", which appears small."
                    + "\n\n" + "Are you sure the selected units are correct?", "Unit Confirmation Required"); ;
                // Any answer other than Yes returns early, so the dialog stays open and nothing
                // changes.
                if (r != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            else if (AnyGreaterThanMaximum(dims))
            {
                // N0 prints whole numbers with group separators, for example 12,345 in an English
                // culture.
                MessageBoxResult r = InsightApp.IssueYesNoQuestion("The dimensions of the geometry are " + DimString("N0") + "."
                    + "\n\n" + "Are you sure the selected units are correct?", "Unit Confirmation Required"); ;
                if (r != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            // Assigning through the setter also raises the change notifications and reruns the
            // size check before the window closes.
            SelectedUnit = (LengthUnit)comboBoxUnits.SelectedValue;
            DialogResult = true;
            Close();
        }
        /// <summary>
        /// Event triggered when a property is changed
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonCancelUnits_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void scalingText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the flag, so two clicks restore its earlier value.
            UnitOverrideConfirmed = !UnitOverrideConfirmed;
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UnitOverrideConfirmed");
        }

        private void SelectUnitsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The main window outlives this dialog, so without this line Enter there would still
            // run the confirm handler of the closed window.
            Application.Current.MainWindow.KeyUp -= SelectUnitsWindow_KeyUp;
            this.KeyUp -= SelectUnitsWindow_KeyUp;
        }

        private void comboboxCropping_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For none:
            if (comboBoxItem_CropNone.IsSelected)
            {
                PerformCropping = false;
            }
            // For new boundary:
            else
            {
                PerformCropping = true;
                if (comboBoxItem_CropToNewBoundary.IsSelected)
                {
                    // Don't want to reset these if already there:
                    if (CropPoint1 == null)
                    {
                        // Starts from the project boundary when one exists, otherwise from the
                        // geometry's minimum corner in the selected unit.
                        CropPoint1 = new LengthPoint3D(Project.Current.HasBoundary ? Project.Current.BoundaryPoint1 : new LengthPoint3D(minPoint.X, minPoint.Y, minPoint.Z, SelectedUnit, 2));
                    }
                    if (CropPoint2 == null)
                    {
                        // Without a project boundary the second corner starts at the bounding box
                        // centre; for example, min (0,0,0) and max (10,4,2) give (5,2,1).
                        LengthPoint3D initP2 = new LengthPoint3D(0.5 * (minPoint.X + maxPoint.X), 0.5 * (minPoint.Y + maxPoint.Y), 0.5 * (minPoint.Z + maxPoint.Z), SelectedUnit, 2);
                        CropPoint2 = new LengthPoint3D(Project.Current.HasBoundary ? Project.Current.BoundaryPoint2 : initP2);
                    }
                }
                else if (comboBoxItem_CropToProject.IsSelected)
                {
                    // Unlike the new-boundary branch, this one replaces both corners on every
                    // selection, building them from the project boundary.
                    CropPoint1 = new LengthPoint3D(Project.Current.BoundaryPoint1);
                    CropPoint2 = new LengthPoint3D(Project.Current.BoundaryPoint2);
                }
            }
            // Raised for every choice, None included, so the visibility and enabled state of the
            // coordinate boxes are evaluated again.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CropPoint1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CropPoint2");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CropCoordinateBoxesIsEnabled");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CropPointVisibility");
        }


        private void HighlightComboboxUnits(bool on)
        {
            if (on)
            {
                comboBoxUnits.Foreground = Brushes.Red;
                comboBoxUnits.FontWeight = FontWeights.Bold;
            }
            else
            {
                comboBoxUnits.Foreground = Brushes.Black;
                comboBoxUnits.FontWeight = FontWeights.Normal;
            }
        }

        private void CheckSizeIsReasonable()
        {
            Vector3D dims = GetActualSize();
            // Uses the same tests as the confirm handler, so a red combo box means confirming will
            // ask a question.
            if (AnyLessThanMinimum(dims) || AnyGreaterThanMaximum(dims))
            {
                HighlightComboboxUnits(true);
            }
            else
            {
                HighlightComboboxUnits(false);
            }
        }


        private bool LessThanMininmum(double value)
        {
            // Zero extents are exempt, so geometry that is flat along one axis is not reported as
            // too small.
            return (value > 0 && value < minDimension);
        }

        private bool GreaterThanMaximum(double value)
        {
            return (value > maxDimension);
        }

        private bool AnyLessThanMinimum(Vector3D dims)
        {
            return LessThanMininmum(dims.X) || LessThanMininmum(dims.Y) || LessThanMininmum(dims.Z);
        }


        private bool AnyGreaterThanMaximum(Vector3D dims)
        {
            return GreaterThanMaximum(dims.X) || GreaterThanMaximum(dims.Y) || GreaterThanMaximum(dims.Z);
        }

        private Vector3D GetActualSize()
        {
            // Each extent is max minus min converted to standard units; it is non-negative
            // whenever max is at least min on that axis.
            return new Vector3D(Units.ConvertToStandard(maxPoint.X - minPoint.X, SelectedUnit),
                                            Units.ConvertToStandard(maxPoint.Y - minPoint.Y, SelectedUnit),
                                            Units.ConvertToStandard(maxPoint.Z - minPoint.Z, SelectedUnit));
        }
    }
}

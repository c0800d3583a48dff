/*
 * Edits a single 3D point through three numeric boxes, a unit selector and a pick tool, and
 * exposes it as the SelectedPoint dependency property. Data moves both ways. A new SelectedPoint
 * is pushed into the boxes and the unit selector, with the freeze flag set. Editing a box or
 * changing the unit builds a fresh LengthPoint3D from the box values, each converted from the
 * selected unit to standard units. The other dependency properties only set labels, visibility,
 * styles and widths. The pick tool's start, point-added and complete events are passed on as this
 * control's own events, and a picked point replaces SelectedPoint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Insight.Maths;
using Insight;
using Insight.Common.Units;
using Insight.Common;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for CoordinateInputGroup.xaml.
    /// </summary>
    public partial class CoordinateInputGroup : UserControl
    {
        public event EventHandler SelectedPointChanged;

        /// <summary>
        /// Runs on every SelectedPoint change, including the ones made by renewSelectedPoint.
        /// Setting freeze while the boxes are written stops their ValueChanged handlers from
        /// rebuilding the point again. A null point leaves the boxes as they were, but
        /// SelectedPointChanged is still raised.
        /// </summary>
        private static void OnSelectedPointChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CoordinateInputGroup uc = sender as CoordinateInputGroup;
            LengthPoint3D pt = e.NewValue as LengthPoint3D;
            if (pt != null)
            {
                uc.freeze = true;
                uc.nTextBoxXCoord.Value = pt.DisplayXExact;
                uc.nTextBoxYCoord.Value = pt.DisplayYExact;
                uc.nTextBoxZCoord.Value = pt.DisplayZExact;
                uc.unitSelector.SelectedUnit = pt.Unit;
                uc.freeze = false;
            }
            uc.SelectedPointChanged?.Invoke(uc, null);
        }

        /// <summary>
        /// The change callback is the only path by which an outside assignment reaches the boxes
        /// and the unit selector.
        /// </summary>
        public static readonly DependencyProperty SelectedPointProperty = DependencyProperty.Register("SelectedPoint", typeof(LengthPoint3D), typeof(CoordinateInputGroup), new PropertyMetadata(OnSelectedPointChanged));

        public LengthPoint3D SelectedPoint
        {
            get { return (LengthPoint3D)GetValue(SelectedPointProperty); }
            set { SetValue(SelectedPointProperty, value); } 
        }

        public static readonly DependencyProperty HidePickToolProperty = DependencyProperty.Register("HidePickTool", typeof(bool), typeof(CoordinateInputGroup));

        public bool HidePickTool
        {
            get { return (bool)GetValue(HidePickToolProperty); }
            set { SetValue(HidePickToolProperty, value); }
        }

        public static readonly DependencyProperty ShowPickToolHelpProperty = DependencyProperty.Register("ShowPickToolHelp", typeof(bool), typeof(CoordinateInputGroup));

        public bool ShowPickToolHelp
        {
            get { return (bool)GetValue(ShowPickToolHelpProperty); }
            set { SetValue(ShowPickToolHelpProperty, value); }
        }

        public static readonly DependencyProperty ConfirmVisibilityProperty = DependencyProperty.Register("ConfirmVisibility", typeof(Visibility), typeof(CoordinateInputGroup), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ConfirmVisibility
        {
            get { return (Visibility)GetValue(ConfirmVisibilityProperty); }
            set { SetValue(ConfirmVisibilityProperty, value); }
        }

        public static readonly DependencyProperty XVisibilityProperty = DependencyProperty.Register("XVisibility", typeof(Visibility), typeof(CoordinateInputGroup), new PropertyMetadata(Visibility.Visible));

        public Visibility XVisibility
        {
            get { return (Visibility)GetValue(XVisibilityProperty); }
            set { SetValue(XVisibilityProperty, value); }
        }

        public static readonly DependencyProperty YVisibilityProperty = DependencyProperty.Register("YVisibility", typeof(Visibility), typeof(CoordinateInputGroup), new PropertyMetadata(Visibility.Visible));

        public Visibility YVisibility
        {
            get { return (Visibility)GetValue(YVisibilityProperty); }
            set { SetValue(YVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ZVisibilityProperty = DependencyProperty.Register("ZVisibility", typeof(Visibility), typeof(CoordinateInputGroup), new PropertyMetadata(Visibility.Visible));

        public Visibility ZVisibility
        {
            get { return (Visibility)GetValue(ZVisibilityProperty); }
            set { SetValue(ZVisibilityProperty, value); }
        }

        public static readonly DependencyProperty EndVisibilityProperty = DependencyProperty.Register("EndVisibility", typeof(Visibility), typeof(CoordinateInputGroup), new PropertyMetadata(Visibility.Collapsed));

        public Visibility EndVisibility
        {
            get { return (Visibility)GetValue(EndVisibilityProperty); }
            set { SetValue(EndVisibilityProperty, value); }
        }

        /// <summary>
        /// The default style is looked up once, when the type's static fields are first
        /// initialized, from the application's resources. TryFindResource yields null if no TextBox
        /// style exists.
        /// </summary>
        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register("NumericTextBoxStyle", typeof(Style), typeof(CoordinateInputGroup), new PropertyMetadata(Application.Current.TryFindResource(typeof(TextBox)) as Style));

        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        public static readonly DependencyProperty PickToolStyleProperty = DependencyProperty.Register("PickToolStyle", typeof(Style), typeof(CoordinateInputGroup), new PropertyMetadata(Application.Current.TryFindResource(typeof(System.Windows.Controls.Primitives.ToggleButton)) as Style));

        public Style PickToolStyle
        {
            get { return (Style)GetValue(PickToolStyleProperty); }
            set { SetValue(PickToolStyleProperty, value); }
        }

        public static readonly DependencyProperty XTextProperty = DependencyProperty.Register("XText", typeof(string), typeof(CoordinateInputGroup), new PropertyMetadata("x:"));

        public string XText
        {
            get { return (string)GetValue(XTextProperty); }
            set { SetValue(XTextProperty, value); }
        }

        public static readonly DependencyProperty YTextProperty = DependencyProperty.Register("YText", typeof(string), typeof(CoordinateInputGroup), new PropertyMetadata("y:"));

        public string YText
        {
            get { return (string)GetValue(YTextProperty); }
            set { SetValue(YTextProperty, value); }
        }


        public static readonly DependencyProperty ZTextProperty = DependencyProperty.Register("ZText", typeof(string), typeof(CoordinateInputGroup), new PropertyMetadata("z:"));

        public string ZText
        {
            get { return (string)GetValue(ZTextProperty); }
            set { SetValue(ZTextProperty, value); }
        }
        public static readonly DependencyProperty EndTextProperty = DependencyProperty.Register("EndText", typeof(string), typeof(CoordinateInputGroup), new PropertyMetadata(""));

        public string EndText
        {
            get { return (string)GetValue(EndTextProperty); }
            set { SetValue(EndTextProperty, value); }
        }

        /// <summary>
        /// The default must be the double 40.0, because WPF rejects a default value whose type
        /// differs from the registered double.
        /// </summary>
        public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register("TextBoxWidth", typeof(double), typeof(CoordinateInputGroup), new PropertyMetadata(40.0));

        public double TextBoxWidth
        {
            get { return (double)GetValue(TextBoxWidthProperty); }
            set { SetValue(TextBoxWidthProperty, value); }
        }



        /// <summary>
        /// True while OnSelectedPointChanged writes into the boxes, so those writes are not taken
        /// as user edits.
        /// </summary>
        private bool freeze;

        
        public CoordinateInputGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates an empty point first, because renewSelectedPoint reads SelectedPoint.Unit.
        /// </summary>
        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!freeze)
            {
                if (SelectedPoint == null)
                    SelectedPoint = new LengthPoint3D();
                
                renewSelectedPoint();
            }
        }

        /// <summary>
        /// Unlike the box handler, this is not gated by freeze. The numbers in the boxes are kept
        /// and read in the new unit. For example, a box showing 1000 with millimetres, switched to
        /// metres, gives a point of 1000 m. The pick tool is given the same unit.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (SelectedPoint == null)
                SelectedPoint = new LengthPoint3D();

            SelectedPoint.Unit = unitSelector.SelectedUnit;
            pickTool.Unit = unitSelector.SelectedUnit;
            renewSelectedPoint();
        }

        /// <summary>
        /// A new object is assigned rather than the old one mutated, so the dependency property
        /// sees a change and runs OnSelectedPointChanged. That callback writes the point's display
        /// values back into the boxes while freeze is set.
        /// </summary>
        private void renewSelectedPoint()
        {
            SelectedPoint = new LengthPoint3D(
                Units.ConvertToStandard(ValidatedValue(nTextBoxXCoord.Value), SelectedPoint.Unit),
                Units.ConvertToStandard(ValidatedValue(nTextBoxYCoord.Value), SelectedPoint.Unit),
                Units.ConvertToStandard(ValidatedValue(nTextBoxZCoord.Value), SelectedPoint.Unit),
                SelectedPoint.Unit, 2);
        }

        /// <summary>
        /// A NaN, such as from an empty or invalid box, becomes 0, so a point is always built from
        /// three numbers.
        /// </summary>
        double ValidatedValue(double value)
        {
            if(!double.IsNaN(value))
                return value;
            return 0;
        }

        private void pickTool_Completed(object sender, EventArgs e)
        {
            // Picked coordinates are stored without unit conversion, and the unit is taken from
            // the current SelectedPoint, or from the unit selector when no point is set yet.
            if (pickTool.StartPoint != null && pickTool.StartPointConfirmed)
                SelectedPoint = new LengthPoint3D(pickTool.StartPoint.X, pickTool.StartPoint.Y, pickTool.StartPoint.Z, SelectedPoint?.Unit ?? unitSelector.SelectedUnit, 2);
            // Raised whether or not a point was confirmed and stored.
            PickToolComplete?.Invoke(this, new EventArgs());
        }

        private void pickTool_Started(object sender, EventArgs e)
        {
            PickToolStart?.Invoke(this, new EventArgs());
        }

        private void pickTool_PointAdded(object sender, EventArgs e)
        {
            PickToolPointAdded?.Invoke(this, new EventArgs());
        }

        public event EventHandler PickToolStart;
        public event EventHandler PickToolPointAdded;
        public event EventHandler PickToolComplete;
        public event EventHandler PointConfirmed;

        private void pickHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any error from opening the help page is shown to the user through
            // InsightApp.IssueError, not thrown.
            var err = Utilities.OpenURL(new Uri("https://help.example/point_pick_tool.html"));
            if (err != null)
                InsightApp.IssueError(err, "URL Error");
        }

        private void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            PointConfirmed?.Invoke(this, new EventArgs());
        }

        internal void Deactivate()
        {
            // Deactivates only when the viewport's active pick tool is this control's, so a tool
            // belonging to another control is left running.
            if (Insight.ViewModels.AppViewModel.Viewport.PickTool == this.pickTool)
                this.pickTool.Deactivate(true);
        }
    }
}

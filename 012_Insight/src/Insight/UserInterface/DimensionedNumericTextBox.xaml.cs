/*
 * Edits one length value: a numeric text box holds the number in the chosen unit, and a unit
 * selector picks that unit. SelectedPoint stores the value in standard units together with its
 * display unit. Outside changes to SelectedPoint are pushed into the two child controls. Edits in
 * either child build a new SelectedPoint and raise PointChanged. The Confirm button, hidden by
 * default through ConfirmVisibility, raises PointConfirmed.
 */
using Insight.Common.Units;
using Insight.Maths;
using System;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for DimensionedNumericTextBox.xaml
    /// </summary>
    public partial class DimensionedNumericTextBox : UserControl
    {
        internal event EventHandler PointChanged;
        internal event EventHandler PointConfirmed;

        /// <summary>
        /// The change callback is what copies an externally set point into the text box and unit
        /// selector.
        /// </summary>
        public static readonly DependencyProperty SelectedPointProperty = DependencyProperty.Register(
            "SelectedPoint",
            typeof(LengthPoint),
            typeof(DimensionedNumericTextBox),
            new PropertyMetadata(new PropertyChangedCallback(OnSelectedPointChanged)));

        public static readonly DependencyProperty ActiveIncrementProperty = DependencyProperty.Register(
            "ActiveIncrement",
            typeof(bool),
            typeof(DimensionedNumericTextBox));

        public static readonly DependencyProperty ConfirmVisibilityProperty = DependencyProperty.Register(
            "ConfirmVisibility",
            typeof(Visibility),
            typeof(DimensionedNumericTextBox),
            new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty NumericTextBoxStyleProperty = DependencyProperty.Register(
            "NumericTextBoxStyle",
            typeof(Style),
            typeof(DimensionedNumericTextBox),
            new PropertyMetadata(NumericTextBox.DefaultStyle));

        public Visibility ConfirmVisibility
        {
            get => (Visibility)GetValue(ConfirmVisibilityProperty);
            set => SetValue(ConfirmVisibilityProperty, value);
        }

        public LengthPoint SelectedPoint
        {
            get => (LengthPoint)GetValue(SelectedPointProperty);
            set => SetValue(SelectedPointProperty, value);
        }

        /// <summary>
        /// WPF bindings and XAML set the dependency property directly and skip this setter, so the
        /// value reaches nTextBoxXCoord only when code assigns it.
        /// </summary>
        public bool ActiveIncrement
        {
            get => (bool)GetValue(ActiveIncrementProperty);
            set
            {
                SetValue(ActiveIncrementProperty, value);
                nTextBoxXCoord.ActiveIncrement = value;
            }
        }

        public Style NumericTextBoxStyle
        {
            get => (Style)GetValue(NumericTextBoxStyleProperty);
            set => SetValue(NumericTextBoxStyleProperty, value);
        }

        public DimensionedNumericTextBox()
        {
            InitializeComponent();
            ActiveIncrement = true;
        }

        private static void OnSelectedPointChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as DimensionedNumericTextBox;

            // A null new value leaves the child controls as they were.
            if (e.NewValue is LengthPoint point)
            {
                // The text box shows DisplayValue, the value in the point's own unit rather than
                // the standard one.
                control.nTextBoxXCoord.Value = point.DisplayValue;
                control.unitSelector.SelectedUnit = point.Unit;
            }
        }

        /// <summary> When value is changed in any text box</summary>
        private void nTextBoxXCoord_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If there is no point yet, one is made from the typed value, so renewSelectedPoint
            // can read its Unit.
            if (SelectedPoint == null)
                SelectedPoint = new LengthPoint(Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedUnit), unitSelector.SelectedUnit);
            
            renewSelectedPoint();
        }

        /// <summary> When unit is changed in any drop down box</summary>
        private void unitSelector_UnitChanged(object sender, EventArgs e)
        {
            if (SelectedPoint == null)
                SelectedPoint = new LengthPoint(Units.ConvertToStandard(nTextBoxXCoord.Value, unitSelector.SelectedUnit), unitSelector.SelectedUnit);

            // The typed number is kept and read in the new unit. A box showing 5 gives a point of
            // 5 in the newly chosen unit, not the old length converted.
            SelectedPoint.Unit = unitSelector.SelectedUnit;
            renewSelectedPoint();
        }

        /// <summary>
        /// Called when the unit or value is changed.
        /// </summary>
        private void renewSelectedPoint()
        {
            // The point is replaced with a new instance, holding the typed value converted to
            // standard units, instead of being changed in place.
            SelectedPoint = new LengthPoint(
                Units.ConvertToStandard(nTextBoxXCoord.Value, SelectedPoint.Unit), SelectedPoint.Unit);
    
            PointChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Called when the 'Confirm' button is clicked.
        /// </summary>
        private void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            PointConfirmed?.Invoke(this, new EventArgs());
        }
    }
}

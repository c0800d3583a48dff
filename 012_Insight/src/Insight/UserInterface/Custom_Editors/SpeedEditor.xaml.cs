/*
 * Edits a Speed in the property grid while the user works in its display unit. The number box and
 * spinner take numbers in the current unit, convert them with Units.ConvertToStandard, and store a
 * new Speed built from the standard number, the existing Unit and the argument 2. ResolveEditor's
 * binding carries each new Speed back to the PropertyItem. Once loaded, the control also listens
 * to its unit selector and rebuilds Value whenever the unit changes.
 */
using Insight.Common.Units;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for SpeedEditor.xaml
    /// </summary>
    public partial class SpeedEditor : UserControl, ITypeEditor, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(Speed), typeof(SpeedEditor)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public Speed Value
        {
            get { return (Speed)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Reads and writes in the displayed unit, and both accessors dereference Value, so Value
        /// must be set first.
        /// </summary>
        public double DisplayValue
        {
            get { return Value.DisplayValue; }
            set
            {
                var standardValue = Units.ConvertToStandard(value, Value.Unit);
                Value = new Speed(standardValue, Value.Unit, 2);
            }
        }
        public SpeedEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compares the new number against the old one, or against Value.DisplayValue when the old
        /// one is null, before converting it. With DisplayValue 10 and old null, entering 10
        /// changes nothing, while entering 12 stores ConvertToStandard(12, Unit).
        /// </summary>
        private void doubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null && Value != null && ((double?)e.OldValue ?? Value.DisplayValue) != (double)e.NewValue)
            {
                var standardValue = Units.ConvertToStandard((double)e.NewValue, Value.Unit);
                Value = new Speed(standardValue, Value.Unit, 2);
            }
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
        /// <summary>
        /// Steps by 1 in the displayed unit, not in standard units, so DisplayValue 10 becomes
        /// ConvertToStandard(11, Unit) on Increase.
        /// </summary>
        private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
        {
            if (Value == null)
            {
                return;
            }
            if (e.Direction == SpinDirection.Increase)
            {
                Value = new Speed(Units.ConvertToStandard(Value.DisplayValue + 1, Value.Unit), Value.Unit, 2);
            }
            else
            {
                Value = new Speed(Units.ConvertToStandard(Value.DisplayValue - 1, Value.Unit), Value.Unit, 2);
            }
        }

        /// <summary>
        /// Assigns a fresh Speed built from the current stored number and Unit, so a new object is
        /// put into Value after the selector reports a unit change.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, System.EventArgs e)
        {
            if (Value != null)
            {
                Value = new Speed(Value.Value, Value.Unit, 2);
            }
        }
        /// <summary>
        /// unitSelector_UnitChanged runs only after this Loaded handler has subscribed it.
        /// </summary>
        private void SpeedEditorUC_Loaded(object sender, RoutedEventArgs e)
        {
            unitSelector.UnitChanged += unitSelector_UnitChanged;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

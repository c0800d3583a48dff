/*
 * Edits a Temperature in the property grid in its display unit. ResolveEditor binds Value to the
 * PropertyItem. The number box and spinner take numbers in the current unit, pass them through
 * Units.ConvertToStandard, and assign a new Temperature built from the result, the existing Unit
 * and the argument 2. After Loaded, the control also rebuilds Value whenever the unit selector
 * reports a change, and the binding carries every new Temperature back to the item.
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
    /// Interaction logic for TemperatureEditor.xaml
    /// </summary>
    public partial class TemperatureEditor : UserControl, ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(Temperature), typeof(TemperatureEditor)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public Temperature Value
        {
            get { return (Temperature)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Works in the displayed unit; the getter and setter both read Value, so it must not be
        /// null.
        /// </summary>
        public double DisplayValue
        {
            get { return Value.DisplayValue; }
            set {
                var standardValue = Units.ConvertToStandard(value, Value.Unit);
                Value = new Temperature(standardValue, Value.Unit, 2);
            }
        }
        public TemperatureEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ignores null values and numbers equal to the previous one, which falls back to
        /// Value.DisplayValue when the old value is null. Example: DisplayValue 20 and new 20 do
        /// nothing; new 25 stores ConvertToStandard(25, Unit).
        /// </summary>
        private void doubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null && Value != null && ((double?)e.OldValue ?? Value.DisplayValue) != (double)e.NewValue)
            {
                var standardValue = Units.ConvertToStandard((double)e.NewValue, Value.Unit);
                Value = new Temperature(standardValue, Value.Unit, 2);
            }
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
        /// <summary>
        /// The step of 1 is applied to DisplayValue before conversion, so 20 in the current unit
        /// becomes ConvertToStandard(21, Unit) on Increase and ConvertToStandard(19, Unit)
        /// otherwise.
        /// </summary>
        private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
        {
            if (Value == null)
            {
                return;
            }
            if (e.Direction == SpinDirection.Increase)
            {
                Value = new Temperature(Units.ConvertToStandard(Value.DisplayValue + 1, Value.Unit), Value.Unit, 2);
            }
            else
            {
                Value = new Temperature(Units.ConvertToStandard(Value.DisplayValue - 1, Value.Unit), Value.Unit, 2);
            }
        }

        /// <summary>
        /// Replaces Value with a new Temperature made from its own stored number and Unit once the
        /// selector signals a change.
        /// </summary>
        private void unitSelector_UnitChanged(object sender, System.EventArgs e)
        {
            if (Value != null)
            {
                Value = new Temperature(Value.Value, Value.Unit, 2);
            }
        }
        /// <summary>
        /// The selector's UnitChanged handler is attached only here, so it has no effect before
        /// Loaded.
        /// </summary>
        private void TemperatureEditorUC_Loaded(object sender, RoutedEventArgs e)
        {
            unitSelector.UnitChanged += unitSelector_UnitChanged;
        }
    }
}

/*
 * Edits a GasConcentration in the property grid while keeping its unit fixed. ResolveEditor binds
 * Value to the PropertyItem. The number box and spinner handlers then replace Value with a new
 * GasConcentration built from the edited number and the existing Unit, and the binding carries
 * that new object back to the item. The number is used exactly as stored, with no unit conversion.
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
    /// Interaction logic for ConcentrationEditorFixedUnit.xaml
    /// </summary>
    public partial class ConcentrationEditorFixedUnit : UserControl, ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(GasConcentration), typeof(ConcentrationEditorFixedUnit)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public GasConcentration Value
        {
            get { return (GasConcentration)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ConcentrationEditorFixedUnit()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs when the number box changes and skips null values and unchanged numbers, comparing
        /// against the old number or, if that is null, the current Value.Value. Example: with
        /// Value.Value 5 and old null, a new 5 gives no update, while a new 7 assigns
        /// GasConcentration(7, Unit).
        /// </summary>
        private void doubleUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null && Value != null && ((double?)e.OldValue ?? Value.Value) != (double)e.NewValue)
            {
                Value = new GasConcentration((double)e.NewValue, Value.Unit);
            }
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
        /// <summary>
        /// Steps the stored number by exactly 1 in the fixed unit, so 400 becomes 401 on Increase
        /// and 399 otherwise; does nothing while Value is null.
        /// </summary>
        private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
        {
            if (Value == null)
            {
                return;
            }
            if (e.Direction == SpinDirection.Increase)
            {
                Value = new GasConcentration(Value.Value + 1, Value.Unit);
            }
            else
            {
                Value = new GasConcentration(Value.Value - 1, Value.Unit);
            }
        }
    }
}

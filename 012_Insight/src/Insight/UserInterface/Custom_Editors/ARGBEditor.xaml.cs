/*
 * Supplies a property-grid editor control that holds an int Value; ResolveEditor binds it to the
 * PropertyItem's Value and returns the control itself, after which all exchange with the grid goes
 * through that binding.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for ARGBEditor.xaml
    /// </summary>
    public partial class ARGBEditor : UserControl, ITypeEditor
    {
        /// <summary>
        /// Defaults to 0 and binds two-way by default, though ResolveEditor always sets the mode
        /// explicitly.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(int), typeof(ARGBEditor)
            , new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public ARGBEditor()
        {
            InitializeComponent();
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // Read-only items get OneWay so the control never writes back to the property item;
            // all others get TwoWay.
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
    }
}

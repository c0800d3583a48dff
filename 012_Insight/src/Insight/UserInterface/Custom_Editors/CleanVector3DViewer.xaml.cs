/*
 * Shows a devDept Vector3D in the property grid. ResolveEditor binds the control's Value
 * dependency property to the PropertyItem's Value and returns the control itself, so Value follows
 * the item's vector from then on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for CleanVector3DViewer.xaml
    /// </summary>
    public partial class CleanVector3DViewer : UserControl, ITypeEditor
    {
        /// <summary>
        /// Null by default; a vector arrives only once ResolveEditor has set the binding.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(devDept.Geometry.Vector3D), typeof(CleanVector3DViewer)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public devDept.Geometry.Vector3D Value
        {
            get { return (devDept.Geometry.Vector3D)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public CleanVector3DViewer()
        {
            InitializeComponent();
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // Writes back to the item only when it is not read-only; read-only items get a OneWay
            // binding instead.
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
    }
}

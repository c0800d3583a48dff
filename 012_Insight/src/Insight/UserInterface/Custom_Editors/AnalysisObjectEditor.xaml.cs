/*
 * Supplies a property-grid editor for IAnalysisObject values. The control keeps the object in a
 * Value dependency property, and ResolveEditor ties that property to the PropertyItem being edited
 * and returns the control as the editor element. The control holds no other state of its own.
 */
using Insight.Common.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for AnalysisObjectEditor.xaml
    /// </summary>
    public partial class AnalysisObjectEditor : UserControl, ITypeEditor
    {
        /// <summary>
        /// Starts as null until ResolveEditor's binding supplies the item's object.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(IAnalysisObject), typeof(AnalysisObjectEditor)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IAnalysisObject Value
        {
            get { return (IAnalysisObject)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public AnalysisObjectEditor()
        {
            InitializeComponent();
        }
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // The explicit mode overrides BindsTwoWayByDefault: OneWay for read-only items so
            // nothing is written back, TwoWay otherwise.
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
    }
}

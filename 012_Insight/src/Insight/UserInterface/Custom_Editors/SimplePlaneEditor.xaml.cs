/*
 * Lets the property grid pick one of the SimplePlane values from a fixed list. PlaneOptions maps
 * each offered plane to its label, and ResolveEditor binds the control's Value to the
 * PropertyItem, so a choice made in the control flows back to the item unless the item is
 * read-only.
 */
using Insight.Common.Units;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for SimplePlaneEditor.xaml
    /// </summary>
    public partial class SimplePlaneEditor : UserControl, ITypeEditor
    {
        /// <summary>
        /// Uses default(SimplePlane) as its initial value rather than null.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value"
            , typeof(Insight.Maths.SimplePlane), typeof(SimplePlaneEditor)
            , new FrameworkPropertyMetadata(default(Insight.Maths.SimplePlane), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public Insight.Maths.SimplePlane Value
        {
            get { return (Insight.Maths.SimplePlane)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// A plain auto-property that raises no change notification, which is why it is filled in
        /// the constructor ahead of InitializeComponent; a later replacement would notify nothing.
        /// </summary>
        public Dictionary<Insight.Maths.SimplePlane, string> PlaneOptions { get; set; }

        public SimplePlaneEditor()
        {
            // Three entries, XY, YZ and ZX, each with its display label; a plane not listed here
            // has no label in this control.
            PlaneOptions = new Dictionary<Maths.SimplePlane, string>
            {
                { Insight.Maths.SimplePlane.XY, "XY Plane" },
                { Insight.Maths.SimplePlane.YZ, "YZ Plane" },
                { Insight.Maths.SimplePlane.ZX, "ZX Plane" }
            };

            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new System.Windows.Data.Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay };
            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
    }
}

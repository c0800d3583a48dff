/*
 * Picks a VelocityUnit, starting at metersPerSecond, and raises UnitChanged on each combo box
 * selection change. It can also act as an Xceed PropertyGrid editor for a property holding that
 * unit.
 */
namespace Insight.UserInterface
{
    using Insight.Common.Units;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

    public partial class VelocityUnitSelector : UserControl, ITypeEditor
    {
        // Dependency properties
        public static readonly DependencyProperty SelectedVelocityUnitProperty = DependencyProperty.Register(
           "SelectedVelocityUnit", 
           typeof(VelocityUnit), 
           typeof(VelocityUnitSelector));
        internal event EventHandler UnitChanged;

        // Properties
        public VelocityUnit SelectedVelocityUnit
        {
            get { return (VelocityUnit)GetValue(SelectedVelocityUnitProperty); }
            set { SetValue(SelectedVelocityUnitProperty, value); }
        }

        // Constructors
        public VelocityUnitSelector()
        {
            InitializeComponent();
            this.SelectedVelocityUnit = VelocityUnit.metersPerSecond;
        }

        // Events handlers
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnitChanged?.Invoke(this, new EventArgs());
        }

        // Methods
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // The binding is two-way unless the grid item is read-only, so picking a unit writes
            // back to the edited object only where that is allowed.
            Binding binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
            };
            // The binding replaces the constructor's default and any earlier binding, so one
            // instance serves a single PropertyItem. The control returns itself as the editor.
            BindingOperations.SetBinding(this, SelectedVelocityUnitProperty, binding);
            return this;
        }
    }
}

/*
 * User control for choosing a length unit that also serves as an Xceed property grid editor.
 * SelectedUnit is a dependency property. At run time it starts from the current project's default
 * unit, and in the designer it starts at meters. ResolveEditor binds SelectedUnit to the value of
 * the grid item, and each change of combo box selection raises UnitChanged.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using Insight.Common.Units;
using Insight.Maths;


namespace Insight.UserInterface
{
    public partial class UnitSelector : UserControl, ITypeEditor
    {
        public static readonly DependencyProperty SelectedUnitProperty = DependencyProperty.Register(
            "SelectedUnit", typeof(LengthUnit), typeof(UnitSelector), new PropertyMetadata());

        public UnitSelector()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // With no current project, the property keeps its metadata default, which for an
                // enum is the zero value.
                if (Project.Current != null)
                {
                    SelectedUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
                }
            }
            else
            {
                SelectedUnit = LengthUnit.meters;
            }
        }

        public LengthUnit SelectedUnit
        {
            get { return (LengthUnit)GetValue(SelectedUnitProperty); }
            set { SetValue(SelectedUnitProperty, value); }
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnitChanged?.Invoke(this, new EventArgs());
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // The binding is two-way unless the grid item is read-only, so a unit chosen in the
            // control is written back to the item's value.
            Binding binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };

            BindingOperations.SetBinding(this, SelectedUnitProperty, binding);
            // Returns this same instance, so one control edits one property item.
            return this;
        }

        internal event EventHandler UnitChanged;
    }
}

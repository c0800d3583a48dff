/*
 * Edits a double-valued percentage in a text box bound to the grid item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Property-grid editor of a percentage held as a double (90 is 90 %).
    /// </summary>
    public class PercentEditor : TextBox, ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // No converter is applied, so the number shows as stored, for example 90 for 90 %. A
            // TextBox pushes Text back on losing focus.
            var binding = new Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            BindingOperations.SetBinding(this, TextProperty, binding);
            IsReadOnly = propertyItem.IsReadOnly;
            return this;
        }
    }
}

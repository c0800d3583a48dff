using Insight.CFD;
using Insight.Common.Interfaces;
using Insight.PostProcessing;
using Insight.Risk;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Property-grid editor of a list of analysis objects (inflows, geometry, porous regions, simulations):
    /// a drop-down that shows the names of the list's members.
    /// </summary>
    public class AnalysisObjectListEditor : ComboBox, ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            ItemsSource = (propertyItem.Value as IEnumerable)?.OfType<IAnalysisObject>().ToList();
            DisplayMemberPath = nameof(IAnalysisObject.Name);
            SelectedIndex = Items.Count > 0 ? 0 : -1;
            return this;
        }
    }

    /// <summary>
    /// Property-grid editor of a Probability: its percentage value in a text box.
    /// </summary>
    public class ProbabilityEditor : TextBox, ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value." + nameof(Probability.PercentValue)) { Source = propertyItem, Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            BindingOperations.SetBinding(this, TextProperty, binding);
            IsReadOnly = propertyItem.IsReadOnly;
            return this;
        }
    }
}

namespace Insight.UserInterface
{
    /// <summary>
    /// Property-grid editor that picks one of the current project's visuals (contours, vectors, ...).
    /// </summary>
    public class CFDVisualSelector : ComboBox, ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            ItemsSource = CFDProject.CurrentCFDProject?.AllVisuals;
            DisplayMemberPath = "Name";
            var binding = new Binding("Value") { Source = propertyItem, Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            BindingOperations.SetBinding(this, SelectedItemProperty, binding);
            return this;
        }
    }
}

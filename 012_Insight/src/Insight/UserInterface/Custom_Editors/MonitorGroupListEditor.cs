/*
 * Edits a property holding a list of monitor groups as a column of check boxes, one for each group
 * of the current CFD project. ResolveEditor binds Value to the grid's property item. Every change
 * of Value rebuilds the boxes, and each box click writes back a fresh list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Insight.CFD;
using Insight.CFD.PostProcessing;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.UserInterface.Custom_Editors
{
    /// <summary>
    /// Property-grid editor of a list of monitor groups: one check box per group of the current
    /// CFD project; ticking or clearing a box sets Value to the new list.
    /// </summary>
    public class MonitorGroupListEditor : ListBox, ITypeEditor
    {
        /// <summary>
        /// The change callback rebuilds the boxes whenever Value is replaced, including by this
        /// editor's own clicks.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(List<MonitorGroup>), typeof(MonitorGroupListEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MonitorGroupListEditor)d).ShowGroups()));

        public List<MonitorGroup> Value
        {
            get { return (List<MonitorGroup>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);
            // A read-only property gets a one-way binding and disabled boxes, so clicks cannot
            // write back.
            IsEnabled = !propertyItem.IsReadOnly;
            return this;
        }

        void ShowGroups()
        {
            Items.Clear();
            // With no current project, the list simply shows no boxes.
            var groups = CFDProject.CurrentCFDProject?.MonitorGroups ?? Enumerable.Empty<MonitorGroup>();
            foreach (MonitorGroup group in groups)
            {
                var box = new CheckBox { Content = group.Name, IsChecked = Value != null && Value.Contains(group) };
                box.Click += (s, e) =>
                {
                    // A new list is built so that the dependency property sees a different
                    // reference; changing the existing list in place would raise no change and
                    // push nothing back to the grid.
                    var list = Value == null ? new List<MonitorGroup>() : new List<MonitorGroup>(Value);
                    if (box.IsChecked == true)
                    {
                        // This guard keeps a group from appearing twice in the list.
                        if (!list.Contains(group))
                            list.Add(group);
                    }
                    else
                        list.Remove(group);
                    Value = list;
                };
                Items.Add(box);
            }
        }
    }
}

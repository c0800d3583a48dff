using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for LeakGroupListEditor.xaml
    /// </summary>
    public partial class LeakGroupListEditor : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the set of leak groups considered for this simulation.
        /// </summary>
        public List<LeakGroup> LeakSet
        {
            get
            {
                // Read through the summary TextBlock's Tag, which XAML binds to Value, so this is
                // null until a list has been bound.
                return summaryString.Tag as List<LeakGroup>;
            }
        }

        /// <summary>
        /// Creates a new <see cref="LeakGroupListEditor"/>
        /// </summary>
        public LeakGroupListEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolves the editor for a property.
        /// </summary>
        /// <param name="propertyItem">The property item.</param>
        /// <returns>The created editor.</returns>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // bind our custom control to the "Value" property of our
            // property item
            var binding = new Binding("Value");
            // Read-only property items get a one-way binding so the editor never writes back to
            // them.
            binding.Source = propertyItem;
            binding.Mode = (propertyItem.IsReadOnly == true) ? BindingMode.OneWay : BindingMode.TwoWay;
            // Returns this same instance, so each editor object serves a single property item.
            BindingOperations.SetBinding(this, ValueProperty, binding);

            // return our control instance to the PropertyGrid
            return this;
        }

        /// <summary>
        /// The dependency property associated with the edited leak group list.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(List<LeakGroup>), typeof(LeakGroupListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null));

        /// <summary>
        /// Returns the string to be shown in the LeakGroupListEditor
        /// </summary>
        public string TextString
        {
            get
            {
                // An empty project list takes precedence over the selection state;
                // CurrentCFDProject must be non-null when this is read.
                if (Insight.CFD.CFDProject.CurrentCFDProject.LeakGroups.Count == 0)
                {
                    return "No Groups in Project";
                }
                if (LeakSet == null)
                {
                    return "(Leak Group Selector)";
                }
                // Counts the selected list: three groups show "3 Leak Groups".
                return LeakSet.Count.ToString() + " Leak Groups";
            }
        }

        private void Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            // TextString is computed, not stored, so it is re-raised wherever the list may have
            // changed: popup focus loss and visibility changes.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void LeakSet_ValueChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        /// <summary>
        /// The class property event for <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void LeakGroupListEditorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }
    }
}

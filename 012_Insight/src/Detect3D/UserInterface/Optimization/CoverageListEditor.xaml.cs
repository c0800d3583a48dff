/*
 * Lets a property grid edit a coverage set through a popup, showing its size as a summary line.
 * ResolveEditor binds Value to the grid's item and returns this same control as the editor.
 * TextString has no backing field and is worked out from Value on every read. The control raises
 * PropertyChanged for it when the popup loses focus or the control's visibility changes, so bound
 * text reads the count again.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Insight;
using Detect3D.Optimization;

using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Detect3D.UserInterface.Optimization
{
    /// <summary>
    /// Property-grid editor of an optimization's coverage targets: a summary line, and a popup
    /// table in which the 1ooN and 2ooN target of the zone and of each sub-zone are typed.
    /// </summary>
    public partial class CoverageListEditor : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a binding without an explicit mode write edits back to its
        /// source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(CoverageSet), typeof(CoverageListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public CoverageSet Value
        {
            get { return (CoverageSet)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public CoverageListEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // A read-only grid item gets a one-way binding, so the editor never writes into it.
            Binding valueBinding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, CoverageListEditor.ValueProperty, valueBinding);
            return this;
        }

        /// <summary>
        /// e.g. "3 Targets".
        /// </summary>
        public string TextString
        {
            get
            {
                if (Value == null) return "(Coverage Targets)";
                // Count 1 gives "1 Target"; counts 0 and 3 give "0 Targets" and "3 Targets".
                return Value.Count.ToString() + (Value.Count == 1 ? " Target" : " Targets");
            }
        }

        private void Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            // The summary is computed, not stored, so raising here is the only way bound text
            // picks up a changed count.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void coverageListEditorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

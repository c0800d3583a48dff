/*
 * A property-grid editor for DoubleSet values. The grid calls ResolveEditor, which binds the
 * editor's Value dependency property to the property item's Value and returns the control itself.
 * The summary text comes from whatever DoubleSet sits in the summaryString element's Tag. Three
 * handlers re-announce TextString so the shown count catches up after the popup loses focus, the
 * set changes or visibility flips.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

using Insight;
using Insight.Common;
using Insight.Optimization;
using Detect3D;
using Detect3D.UserInterface;

using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Detect3D.UserInterface.Optimization
{
	/// <summary>
	/// Interaction logic for DoubleListEditor.xaml
	/// </summary>
	public partial class DoubleListEditor : ITypeEditor, INotifyPropertyChanged
	{
        /// <summary>
        /// Two-way by default, so edits flow back to the source unless ResolveEditor installs a
        /// one-way binding.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DoubleSet), typeof(DoubleListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Null when the Tag is empty or holds another type.
        /// </summary>
        public DoubleSet DoubleSet { get { return summaryString.Tag as DoubleSet; } }

        public DoubleListEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // Read-only items get OneWay, so the grid's value still reaches the editor but edits
            // never flow back.
            Binding valueBinding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };

            BindingOperations.SetBinding(this, DoubleListEditor.ValueProperty, valueBinding);

            return this;
        }

        public string TextString
        {
            get
            {
                if (DoubleSet == null) return "(Value Selector)";
                // A set of 4 doubles shows "4 Values".
                return DoubleSet.Count.ToString() + " Values";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void doubleSet_ValueChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void doubleListEditorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }
    }
}

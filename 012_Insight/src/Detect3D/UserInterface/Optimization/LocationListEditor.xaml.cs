/*
 * A property-grid editor for LocationSet values. The grid calls ResolveEditor, which binds the
 * editor's Value dependency property to the property item's Value and returns this control.
 * TextString summarises whatever LocationSet is held in the summaryString element's Tag. The
 * handlers re-raise TextString when the popup loses focus, the set changes or visibility changes,
 * so the displayed count stays current.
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
	/// Interaction logic for LocationListEditor.xaml
	/// </summary>
	public partial class LocationListEditor : ITypeEditor, INotifyPropertyChanged
	{
        /// <summary>
        /// Binds two-way unless ResolveEditor gives a one-way binding for read-only items.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(LocationSet), typeof(LocationListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Null when the Tag is empty or not a LocationSet, which makes TextString show the
        /// placeholder.
        /// </summary>
        public LocationSet LocationSet { get { return summaryString.Tag as LocationSet; } }

        public LocationListEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // Read-only property items get OneWay, so edits in the editor never write back to the
            // grid.
            Binding valueBinding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };

            BindingOperations.SetBinding(this, LocationListEditor.ValueProperty, valueBinding);

            return this;
        }

        public string TextString
        {
            get
            {
                if (LocationSet == null) return "(Location Selector)";
                // A set of 7 locations reads "7 Locations".
                return LocationSet.Count.ToString() + " Locations";
            }
        }

        private void Popup_LostFocus(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void locationSet_ValueChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void locationListEditorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}

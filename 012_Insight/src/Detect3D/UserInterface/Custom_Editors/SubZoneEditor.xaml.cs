/*
 * Property grid editor for SubZone values. The constructor builds NullCollection holding a single
 * SubZone whose Name is empty. It does this before InitializeComponent, so the collection already
 * exists when the markup loads. ResolveEditor binds the Value dependency property to the grid
 * item's Value. The binding is OneWay when the item is read-only and TwoWay otherwise, and the
 * method returns the control itself.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight;

namespace Detect3D.UserInterface.Custom_Editors
{
    /// <summary>
    /// Interaction logic for SubZoneEditor.xaml
    /// </summary>
    public partial class SubZoneEditor : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<SubZone> NullCollection { get; set; }

        public SubZone Value
        {
            get
            {
                return (SubZone)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to null and binds two-way by default, so a binding without an explicit mode
        /// also writes edits back.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(SubZone), typeof(SubZoneEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SubZoneEditor()
        {
            NullCollection = new ObservableCollection<SubZone>();
            // A single entry with an empty name.
            SubZone nullSubZone = new SubZone();
            nullSubZone.Name = "";
            NullCollection.Add(nullSubZone);
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);

            // The same instance serves as the editor for each item it resolves, its binding
            // replaced each time.
            return this;
        }
    }
}

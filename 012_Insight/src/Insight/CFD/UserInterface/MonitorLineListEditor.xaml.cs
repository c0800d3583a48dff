using Insight.CFD.PostProcessing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Interaction logic for MonitorLineListEditor.xaml
    /// </summary>
    public partial class MonitorLineListEditor : System.Windows.Controls.UserControl, ITypeEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the monitor line list
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(List<MonitorLine>), typeof(MonitorLineListEditor), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #region Constructors and Destructor

        /// <summary>
        /// The constructor for this class
        /// </summary>
        public MonitorLineListEditor()
        {
            // Each instance acts as its own editor. ResolveEditor binds Value to the property
            // item's Value, one-way for read-only items so edits never write back, and returns
            // this instance. Value binds two-way by default, so edits made here reach a writable
            // property.
            InitializeComponent();
        }
        #endregion Constructors and Destructor

        #region ITypeEditor implementation
        /// <summary>
        /// Resolve the editor
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            //Make a binding and set it to the location for the value
            Binding binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            //Set the binding
            BindingOperations.SetBinding(this, ValueProperty, binding);

            //Return the editor
            return (this);
        }
        #endregion ITypeEditor implementation

        /// <summary>
        /// Events fired for UI changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

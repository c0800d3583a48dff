/*
 * Property grid editor for RiskGrade values. ResolveEditor binds the control's Value dependency
 * property to the grid item's Value, two-way unless the item is read-only. It copies editability
 * into Editable, then returns itself as the control the grid shows.
 */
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
    /// Interaction logic for RiskGradeEditor.xaml
    /// </summary>
    public partial class RiskGradeEditor : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RiskGrade Value
        {
            get
            {
                return (RiskGrade)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Defaults to null and binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(RiskGrade), typeof(RiskGradeEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool Editable { get; set; }

        public RiskGradeEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            Editable = !propertyItem.IsReadOnly;
            // Editable is a plain auto-property, so its change has to be announced by hand for
            // bindings on it to refresh.
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Editable");
            // Binding mode follows IsReadOnly: a read-only item gets OneWay, so edits in the
            // control never write back.
            BindingOperations.SetBinding(this, ValueProperty, binding);


            return this;
        }

    }
}

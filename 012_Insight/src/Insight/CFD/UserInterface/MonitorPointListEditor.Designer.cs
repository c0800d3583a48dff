namespace Insight.CFD.UserInterface
{
    using System.Windows;
    using System.Windows.Controls;
    using Insight.CFD.PostProcessing;
    using System.Collections.Generic;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
    
    
    public partial class MonitorPointListEditor : UserControl, ITypeEditor, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(List<MonitorPoint>), typeof(MonitorPointListEditor), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));



        public MonitorPointListEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Resolves the editor.
        /// </summary>
        /// <param name="propertyItem">The property item.</param>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new System.Windows.Data.Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay
            };

            System.Windows.Data.BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }



        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

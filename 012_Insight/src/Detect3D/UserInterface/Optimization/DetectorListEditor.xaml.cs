using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Insight;
using Detect3D.FireMapping;
using Detect3D.Optimization;

using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Detect3D.UserInterface.Optimization
{
    /// <summary>
    /// Property-grid editor of an optimization's initial layout: a summary line, and a popup list
    /// of the project's flame detectors in which the detectors of the layout are ticked.
    /// </summary>
    public partial class DetectorListEditor : UserControl, ITypeEditor, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(FlameDetectorSet), typeof(DetectorListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public FlameDetectorSet Value
        {
            get { return (FlameDetectorSet)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// True while the list is filled from Value, so its selection events write nothing back.
        /// </summary>
        private bool filling;

        public DetectorListEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Binding valueBinding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, DetectorListEditor.ValueProperty, valueBinding);
            return this;
        }

        /// <summary>
        /// e.g. "4 Detectors".
        /// </summary>
        public string TextString
        {
            get
            {
                if (Value == null) return "(Detector Selector)";
                return Value.Count.ToString() + (Value.Count == 1 ? " Detector" : " Detectors");
            }
        }

        private void openEditorButton_Checked(object sender, RoutedEventArgs e)
        {
            filling = true;
            detectorsListbox.ItemsSource = Project.Current.FireProject.FlameDetectors;
            detectorsListbox.SelectedItems.Clear();
            if (Value != null)
            {
                foreach (FlameDetector detector in Value.Where(d => Project.Current.FireProject.FlameDetectors.Contains(d)))
                    detectorsListbox.SelectedItems.Add(detector);
            }
            filling = false;
        }

        /// <summary>
        /// A new set replaces the old one, so the settings' setter runs and rebuilds the locations
        /// that the initial layout adds.
        /// </summary>
        private void detectorsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filling) return;
            Value = new FlameDetectorSet(detectorsListbox.SelectedItems.Cast<FlameDetector>().ToList());
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        private void detectorListEditorUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "TextString");
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

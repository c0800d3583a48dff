/*
 * A user control that exposes the chosen flame detector model as the dependency property
 * SelectedModel, so a parent can bind to it in XAML. Its CLR wrapper only reads and writes the
 * registered value.
 */
using Detect3D.FireMapping;
using System.Windows;
using System.Windows.Controls;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for SelectFlameDetectorModel.xaml
    /// </summary>
    public partial class SelectFlameDetectorModel : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The registered default is null, so SelectedModel stays null until a value is set or
        /// bound.
        /// </summary>
        public static readonly DependencyProperty SelectedModelProperty = DependencyProperty.Register(
            "SelectedModel",
             typeof(FlameDetectorModel),
             typeof(SelectFlameDetectorModel), 
             new PropertyMetadata(null));

        public FlameDetectorModel SelectedModel
        {
            get
            {
                return (FlameDetectorModel)GetValue(SelectedModelProperty);
            }
            set
            {
                SetValue(SelectedModelProperty, value);
            }
        }

        public SelectFlameDetectorModel()
        {
            InitializeComponent();
        }

        private void openDatabase_Click(object sender, RoutedEventArgs e)
        {
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}

/*
 * Switches between an import view and a create view of geometry, and exposes each view's
 * visibility as a property that raises change notifications for data binding against the control
 * itself. The two selection handlers set the pair of properties so that only one view shows at a
 * time. CreateVisibilityBinding also hides the create view whenever the control is not visible,
 * and a visibility-change handler re-announces all three properties so bindings see that. The
 * internal methods let outside code pick a combo box entry or pass a selection on to the nested
 * create-geometry control.
 */
using Insight.CreateGeometry;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for AddGeometry.xaml
    /// </summary>
    public partial class AddGeometry : UserControl, INotifyPropertyChanged
    {

        public Visibility ImportVisiblity
        {
            get
            {
                return importVisibility;
            }
            set
            {

                importVisibility = value;
                // The name passed here must match the property name exactly, including its
                // spelling, or bindings to it are not refreshed.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ImportVisiblity");



            }
        }
        /// <summary>
        /// Left at the enum's zero value, Visibility.Visible, so the import view starts shown while
        /// the create view starts collapsed.
        /// </summary>
        Visibility importVisibility;


        public Visibility CreateVisibility
        {
            get
            {
                return createVisibility;
            }
            set
            {
                createVisibility = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CreateVisibility");
                // CreateVisibilityBinding is derived from this value, so its binding must be told
                // to refresh as well.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CreateVisibilityBinding");

            }
        }
        Visibility createVisibility = Visibility.Collapsed;

        /// <summary>
        /// Reads IsVisible on every get. The control gives no notice of its own when IsVisible
        /// changes, so GeometryUC_IsVisibleChanged raises the notifications that keep this value
        /// current.
        /// </summary>
        public Visibility CreateVisibilityBinding
        {
            get
            {
                if (IsVisible == true)
                {
                    return CreateVisibility;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        public AddGeometry()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Skipped in the designer. At run time the control's own bindings resolve against
                // these properties.
                DataContext = this;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void importGeometrySelected(object sender, RoutedEventArgs e)
        {
            CreateVisibility = Visibility.Collapsed;
            ImportVisiblity = Visibility.Visible;




        }
        private void createGeometrySelected(object sender, RoutedEventArgs e)
        {
            CreateVisibility = Visibility.Visible;
            ImportVisiblity = Visibility.Collapsed;

        }

        private void GeometryUC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ImportVisiblity");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CreateVisibility");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CreateVisibilityBinding");
        }

        internal void SelectImageUC()
        {
            CreateGeometryUserControl.SelectImageUC();
        }
        internal void SelectLinesUC()
        {
            CreateGeometryUserControl.SelectLinesUC();
        }
        internal void SelectSurfacesUC()
        {
            CreateGeometryUserControl.SelectSurfacesUC();
        }

        internal void Select(int comboBoxIndex)
        {
            addTypeComboBox.SelectedIndex = comboBoxIndex;
        }
    }
}

/*
 * Provides the editor for a new detector group. Outside design mode, the constructor binds a fresh
 * DetectorGroup to LayoutRoot, named from the current project's group count. SelectedColor holds a
 * WPF colour and mirrors each change into the group's System.Drawing colour. CreateNewDataContext
 * seeds the backing field from the group's own colour, then raises the change notice itself.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using Insight;
using Insight.Common;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for AddGroup.xaml
    /// </summary>
    public partial class AddGroup : UserControl, INotifyPropertyChanged
    {
        private Color selectedcolor;

        public AddGroup()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                CreateNewDataContext();
        }

        /// <summary>
        /// Read from LayoutRoot's DataContext, so it is null whenever that context is not a
        /// DetectorGroup.
        /// </summary>
        public DetectorGroup Group { get { return LayoutRoot.DataContext as DetectorGroup; } }

        public Color SelectedColor
        {
            get { return this.selectedcolor; }
            set 
            { 
                this.selectedcolor = value;
                if (Group != null)
                    Group.Color = System.Drawing.Color.FromArgb(selectedcolor.A, selectedcolor.R, selectedcolor.G, selectedcolor.B); 
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedColor"); 
            }
        }

        internal void CreateNewDataContext()
        {
            LayoutRoot.DataContext = null;
            // The name uses the group count plus one, padded to two digits: four groups give
            // "Group 05". With 99 groups it gives "Group 100", because "00" only sets a minimum
            // width.
            LayoutRoot.DataContext = new DetectorGroup("Group " + (Project.Current.Groups.Count + 1).ToString("00"));
            // Writes the field rather than the property, so the group's colour is not written back
            // onto itself.
            selectedcolor = Color.FromArgb(Group.Color.A, Group.Color.R, Group.Color.G, Group.Color.B);
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedColor");
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

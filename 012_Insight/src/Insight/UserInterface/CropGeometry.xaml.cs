/*
 * Shows a dialog for choosing an axis-aligned box, previews it in the viewport and crops chosen
 * geometry against it. The two corner points are held in fields and exposed through properties
 * whose setters call NotifyPointChanged. That method tells bindings about the change, redraws the
 * translucent preview box and saves both corners to the project, so the next dialog opens with
 * them. On Crop, the click handler may save the box as the project boundary and works out which
 * geometry to use. It then closes the window, which removes the preview, and passes the box to
 * Geometry.CropGeometries.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Insight.Common;
using Insight.Geometry;
using Insight.Maths;
using devDept.Geometry;
using System.ComponentModel;
using Insight.ViewModels;

namespace Insight.UserInterface
{
    public partial class CropGeometry : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Assigning a new corner redraws the preview and saves the corner to the project right
        /// away.
        /// </summary>
        public LengthPoint3D Point1
        {
            get { return point1; }
            set
            {
                point1 = value;
                NotifyPointChanged();
            }
        }

        public LengthPoint3D Point2
        {
            get { return point2; }
            set
            {
                point2 = value;
                NotifyPointChanged();
            }
        }

        /// <summary>
        /// Backing fields that the constructor and the Crop handler also change directly, which
        /// skips the setters' side effects.
        /// </summary>
        LengthPoint3D point1 = new LengthPoint3D();
        LengthPoint3D point2 = new LengthPoint3D();
        #endregion

        /// <summary>
        /// Setting DataContext to this lets the XAML bind to Point1 and Point2 before
        /// InitializeComponent runs.
        /// </summary>
        internal CropGeometry()
        {
            Owner = Application.Current.MainWindow;
            DataContext = this;

            // Reopens with the last box used, rounded to two decimals, when both saved corners
            // exist.
            if (Project.Current.LastBoundaryPoint1 != null && Project.Current.LastBoundaryPoint2 != null)
            {
                point1 = new LengthPoint3D(Project.Current.LastBoundaryPoint1.Rounded(2));
                point2 = new LengthPoint3D(Project.Current.LastBoundaryPoint2.Rounded(2));
            }
            else
            {
                // With no saved box, the default is a cube at the minimum corner of all geometry,
                // with a side of one tenth of the smallest extent. For bounds (0,0,0) to
                // (20,10,40), v becomes (10,10,10) and point2 is (1,1,1).
                Geometry.Geometry.AllGeometryBoundingBox(out Point3D a, out Point3D b);
                Vector3D v = Vector3D.Subtract(b, a);
                v.X = Utilities.Min3(v.X, v.Y, v.Z);
                v.Y = v.X;
                v.Z = v.X;

                point1 = new LengthPoint3D(a.Rounded(2));
                point2 = new LengthPoint3D((a + 0.1 * v).Rounded(2));
            }
    
            // The fields were set directly, so the preview and the saved corners are updated here
            // by hand.
            NotifyPointChanged();

            InitializeComponent();

            Icon = BitmapFrame.Create(new System.Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        devDept.Eyeshot.Entities.Solid box;
        ///<summary> Draws the active selection box when adjusting the values </summary>
        internal void DrawBox()
        {
            // Removes the previous preview first, so only one box stays on the preview layer.
            if (box != null)
                AppViewModel.Viewport.AddRemoveEntities(box, AppViewModel.Viewport.PreviewLayer, false, false);
            
            // Min and max corners are rebuilt from both points, so the box is right whichever
            // corner the user typed as larger.
            Point3D boxMin = Utilities.GetMinPoint(Point1, Point2);
            Vector3D boxCompVec = Vector3D.Subtract(Utilities.GetMaxPoint(Point1, Point2), boxMin);
            box = Utilities.SharpBox(boxMin, boxCompVec);
            box.Color = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Yellow);
            box.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;

            AppViewModel.Viewport.AddRemoveEntities(box, AppViewModel.Viewport.PreviewLayer, true, true);
        }


        internal void NotifyPointChanged()
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Point2");

            DrawBox();

            Project.Current.LastBoundaryPoint1 = new LengthPoint3D(Point1);
            Project.Current.LastBoundaryPoint2 = new LengthPoint3D(Point2);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void buttonCrop_Click(object sender, RoutedEventArgs e)
        {
            // Saving project boundaries is allowed only for the "outside the box" mode. In inside
            // mode the user may still crop without saving.
            if (checkBox_SetAsProjectBoundaries.IsChecked == true)
            {
                if (comboboxItem_InsideBox.IsSelected)
                {
                    if(InsightApp.IssueYesNoQuestion("Project boundaries can only be saved when an 'outside the box' is selected. The project boundaries will not be saved.\n" +
                        "\nContinue with cropping anyway?", "Project Boundary") != MessageBoxResult.Yes)
                        return;
                }
                else
                {
                    if(Project.Current.HasBoundary && InsightApp.IssueYesNoWarning("This action will over-write the prevoius project boundary.\n\nContinue anyway?",
                        "Project Boundary Overwrite") != MessageBoxResult.Yes)
                        return;

                    // The boundary is stored before the padding below, so it keeps the values the
                    // user entered.
                    Project.Current.BoundaryPoint1 = new LengthPoint3D(point1);
                    Project.Current.BoundaryPoint2 = new LengthPoint3D(point2);
                }
            }

            // Prevents crop errors due to the values being equal to the exact edge of the geometry bounding box
            Vector3D pad = 0.000001 * new Vector3D(1, 1, 1);
            // Moves point1 down and point2 up by 1e-6 on each axis. These are the fields
            // themselves, so the padding stays in them after the crop.
            point1.X -= pad.X; point1.Y -= pad.Y; point1.Z -= pad.Z;
            point2.X += pad.X; point2.Y += pad.Y; point2.Z += pad.Z;

            var useGeometry = new System.Collections.Generic.List<Geometry.Geometry>();

            if (checkBox_AllGeometry.IsChecked == true) // If the all geometry checkbox is checked, select all the geometry.
                useGeometry = Project.Current.Geometry.ToList();
            else
            {
                // With nothing selected, a single geometry is used automatically, and several
                // geometries need an explicit choice. With no geometry at all, an empty list goes
                // on to the crop.
                if (listBox_Geometry.SelectedItems.Count == 0)
                {
                    if (Project.Current.Geometry.Count > 1)
                    {
                        InsightApp.IssueInfo("Please select a geometry item to crop from the list.", "Geometry Cropping");
                        return;
                    }
                    else if (Project.Current.Geometry.Count == 1)
                        useGeometry.Add(Project.Current.Geometry[0]);
                }
                else
                {
                    for (int i = 0; i < listBox_Geometry.SelectedItems.Count; i++)
                        useGeometry.Add(listBox_Geometry.SelectedItems[i] as Geometry.Geometry);
                }
            }

            // Closing first fires CropWindow_Closing, which takes the preview box off the viewport
            // before cropping starts.
            Close();

            // The box is passed as its point1 corner plus an extent vector. The flags choose
            // outside versus inside cropping and whether emptied geometry is removed.
            Geometry.Geometry.CropGeometries(useGeometry, point1, Vector3D.Subtract(point2, point1), comboboxItem_OutsideBox.IsSelected, checkBox_RemoveEmpty.IsChecked == true);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CropWindow_Closing(object sender, CancelEventArgs e)
        {
            // Removes the preview box, whether the window closes through Crop, Cancel or the title
            // bar.
            if (box != null)
                AppViewModel.Viewport.AddRemoveEntities(box, AppViewModel.Viewport.PreviewLayer, false, true);

            Application.Current.MainWindow.Focus();
            Application.Current.MainWindow.Activate();
        }
  
        private void discardText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label text toggles its checkbox. A null (indeterminate) state stays
            // null when negated.
            checkBox_RemoveEmpty.IsChecked = !checkBox_RemoveEmpty.IsChecked;
        }
        
        private void listBoxGeometry_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the "all geometry" checkbox in step with the list, so it is checked only when
            // every item is selected.
            var allSelected = listBox_Geometry.Items.Count == listBox_Geometry.SelectedItems.Count;
            checkBox_AllGeometry.IsChecked = allSelected;
        }

        private void checkBox_AllGeometry_Checked(object sender, RoutedEventArgs e)
        {
            // listBox_Geometry might not be initialized when this function is called the first time.
            if (listBox_Geometry != null) 
                listBox_Geometry.SelectAll();
        }

        private void setAsProjectText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label toggles the project-boundary checkbox, as with discardText.
            checkBox_SetAsProjectBoundaries.IsChecked = !checkBox_SetAsProjectBoundaries.IsChecked;
        }
    }
}

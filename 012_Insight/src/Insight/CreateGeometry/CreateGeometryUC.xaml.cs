/*
 * Code-behind for the geometry-creation panel. It binds to the shared GeometryProject and
 * initializes that project when constructed. When the panel's visibility changes, it shows or
 * hides the active canvas, the grid and the geometry in progress. While the panel is visible, a
 * KeyUp handler on the main window lets Tab and Shift+Tab cycle the active canvas.
 */
using devDept.Eyeshot.Entities;
using Insight.Geometry;
using Insight.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace Insight.CreateGeometry
{
    public partial class CreateGeometryUC
    {
        #region Internal Fields
        internal Canvas ActiveCanvas { get { return Project.Current.GeometryProject.ActiveCanvas; } }
        internal Grid ActiveGrid { get { return Project.Current.GeometryProject.ActiveGrid; } }
        public ObservableCollection<Entity> Lines
        {
            get { return lines; }
            set { lines = value; }
        }
        private ObservableCollection<Entity> lines = new ObservableCollection<Entity>();
        public ObservableCollection<Entity> Surfaces
        {
            get { return surfaces; }
            set { surfaces = value; }
        }
        private ObservableCollection<Entity> surfaces = new ObservableCollection<Entity>();
        internal Insight.Geometry.Geometry AddToGeometry { get; set; }
        internal LayerViewModel AddToLayer { get; set; }
        #endregion

        #region Internal Constructors
        public CreateGeometryUC()
        {
            InitializeComponent();

            // DataContext is set before InitializeProject, so bindings see the project both before
            // and after it is filled in.
            DataContext = StaticBindingsContainer.Instance.Project.GeometryProject;
            StaticBindingsContainer.Instance.Project.GeometryProject.InitializeProject(null);
        }
        #endregion

        #region Private Methods
        private void windowVisibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue)
            {
                // The plane is defined before anything is shown. The key handler is attached here
                // and detached on hide, so it is live only while the panel is visible.
                ActiveCanvas.DefinePlane();
                if(ActiveCanvas.Visible == false) ActiveCanvas.Visible = true;
                if(ActiveGrid.Visible == false) ActiveGrid.Visible = true;
                Project.Current.GeometryProject.AddEntities();
                tabItemSurfaces.IsSelected = true;
                Application.Current.MainWindow.KeyUp += createGeometry_keyUp;
            }
            else
            {
                if(ActiveCanvas.Visible == true) ActiveCanvas.Visible = false;
                if(ActiveGrid.Visible == true) ActiveGrid.Visible = false;
                Project.Current.GeometryProject.RemoveEntities();
                Application.Current.MainWindow.KeyUp -= createGeometry_keyUp;
                // On hide, surfaces take the visibility of their viewport layer, looked up by
                // LayerIndex, and construction lines stay hidden. Entities is read here without a
                // null check.
                foreach(Entity surface in Project.Current.GeometryProject.Geometry.Entities)
                    surface.Visible = AppViewModel.Viewport.Layers[surface.LayerIndex].Visible;
                foreach(CGLine line in Project.Current.GeometryProject.Geometry.Lines)
                    line.Visible = false;
                Project.Current.GeometryProject.Geometry.ColorMethod = Project.Current.GeometryProject.Geometry.ColorMethod; //Force show original entities.
                AppViewModel.InvalidateViewport(false);
            }
        }

        private void createGeometry_keyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(Project.Current != null && Project.Current.GeometryProject != null)
            {
                if(e.Key == System.Windows.Input.Key.Tab)
                {
                    IInputElement el = System.Windows.Input.FocusManager.GetFocusedElement(App.Current.MainWindow);
                    // Tab pressed inside the numeric text boxes or a pick tool is left alone. The
                    // text boxes are matched by exact type, so subclasses are not caught, while
                    // any IPickTool is.
                    if(el != null && (el.GetType() == typeof(Insight.UserInterface.NumericTextBox) || el.GetType() == typeof(Insight.UserInterface.DimensionedNumericTextBox) || el is Insight.UserInterface.IPickTool)) return;
                    // The index wraps around. With 3 canvases, Tab from index 2 goes to 3 and then
                    // to 0, and Shift+Tab from 0 goes to -1 and then to 2. Only Shift alone counts
                    // as backward, so Ctrl+Shift+Tab moves forward.
                    int i = Project.Current.GeometryProject.Canvases.IndexOf(Project.Current.GeometryProject.ActiveCanvas);
                    if(e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                    {
                        i--;
                        if(i < 0) i = Project.Current.GeometryProject.Canvases.Count - 1;
                    }
                    else
                    {
                        i++;
                        if(i == Project.Current.GeometryProject.Canvases.Count) i = 0;
                    }
                    Project.Current.GeometryProject.ActiveCanvas = Project.Current.GeometryProject.Canvases[i];
                    // The event is marked handled once the canvas has moved.
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region Internal Methods
        internal void SelectImageUC()
        {
            tabItemImages.IsSelected = true;
        }
        internal void SelectLinesUC()
        {
            tabItemLines.IsSelected = true;
        }
        internal void SelectSurfacesUC()
        {
            tabItemSurfaces.IsSelected = true;
        }
        #endregion
    }
}

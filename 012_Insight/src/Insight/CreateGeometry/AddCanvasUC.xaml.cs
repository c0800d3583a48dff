/*
 * Lets the user define a new drawing canvas in one of three ways: offset from an existing canvas,
 * through three points, or from a point and normal. It shows a translucent red preview of the
 * canvas in the viewport and adds the canvas to the current geometry project on request. Each
 * bound setter raises PropertyChanged and then calls RedrawPreview. RedrawPreview asks
 * GeneratePlane for a plane, has GenerateEntities mesh a rectangle of the chosen extents on it,
 * and swaps that mesh into the viewport's preview layer. The previous preview list is kept in
 * PreviewEntites so it can be removed before the next one is added. ResetPoints restores defaults
 * on each visibility change and holds preview updates until every field is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Insight.Common.Units;
using Insight.ViewModels;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Insight.Common;

namespace Insight.CreateGeometry
{
    public partial class AddCanvasUC : UserControl, INotifyPropertyChanged
    {
        public Canvas Canvas
        {
            get { return this.LayoutRoot.DataContext as Canvas; }
        }

        public enum createType { offset, threePoints, pointAndNormal }

        /// <summary>
        /// When true, RedrawPreview returns at once. ResetPoints sets it so that its many setter
        /// calls produce one preview rebuild at the end instead of one per property.
        /// </summary>
        private bool holdPreviewUpdates = false;

        private Dictionary<createType, string> createTypes;
        public Dictionary<createType, string> CreateTypes
        {
            get { return createTypes; }
            set { createTypes = value; this.PropertyChanged.Raise(this, "CreateTypes"); RedrawPreview(); }
        }

        private createType selectedCreateType;
        /// <summary>
        /// Changing the mode raises the three visibility properties through
        /// NotifyCreateTypeChanged, so only the input panel for the new mode shows, and then
        /// rebuilds the preview for that mode.
        /// </summary>
        public createType SelectedCreateType {
            get { return selectedCreateType; }
            set {
                selectedCreateType = value;
                this.PropertyChanged.Raise(this, "SelectedCreateType");
                NotifyCreateTypeChanged();
                RedrawPreview();
            } 
        }

        /// <summary>
        /// The extents of the canvas rectangle are in the plane's own 2D coordinates, expressed in
        /// ExtentsUnit. GenerateEntities converts them to the standard unit before meshing, while
        /// buttonAddCanvasClick passes them unconverted together with the unit.
        /// </summary>
        private double minX;
        public double MinX {
            get { return minX; }
            set { minX = value; this.PropertyChanged.Raise(this, "MinX"); RedrawPreview(); }
        }

        private double minY;
        public double MinY {
            get { return minY; }
            set { minY = value; this.PropertyChanged.Raise(this, "MinY"); RedrawPreview(); }
        }

        private double maxX;
        public double MaxX {
            get { return maxX; }
            set { maxX = value; this.PropertyChanged.Raise(this, "MaxX"); RedrawPreview(); }
        }

        private double maxY;
        public double MaxY {
            get { return maxY; }
            set { maxY = value; this.PropertyChanged.Raise(this, "MaxY"); RedrawPreview(); }
        }

        /// <summary>
        /// Initialized from the project's default length unit when the control is created, so
        /// Project.Current must already exist at that point.
        /// </summary>
        private LengthUnit extentsUnit = Project.Current.ProjectSettings.DefaultLengthUnit;
        public LengthUnit ExtentsUnit {
            get { return extentsUnit; }
            set { extentsUnit = value; this.PropertyChanged.Raise(this, "ExtentsUnit"); RedrawPreview(); }
        }

		/// <summary>
		/// Inputs for the three-point mode. ResetPoints starts them at the origin, (1,0,0) and
		/// (0,1,0), which span the XY plane.
		/// </summary>
		private CanvasPoint3D point0;
		public CanvasPoint3D Point0 {
			get { return point0;  }
			set { point0 = value; this.PropertyChanged.Raise(this, "Point0"); RedrawPreview(); }
		}

		private CanvasPoint3D point1;
		public CanvasPoint3D Point1 {
			get { return point1; }
			set { point1 = value; this.PropertyChanged.Raise(this, "Point1"); RedrawPreview(); }
		}

		private CanvasPoint3D point2;
		public CanvasPoint3D Point2 {
			get { return point2; }
			set { point2 = value; this.PropertyChanged.Raise(this, "Point2"); RedrawPreview(); }
		}

        private Canvas selectedCanvas;
        public Canvas SelectedCanvas {
            get { return selectedCanvas; }
            set { 
                selectedCanvas = value;
                this.PropertyChanged.Raise(this, "SelectedCanvas");
                // The offset vector is rebuilt with the same display components and unit but bound
                // to the new canvas. It is null until ResetPoints first assigns it, and
                // ResetPoints sets SelectedCanvas before OffsetVector, so that case is skipped.
                // Assigning through the OffsetVector property triggers its own preview rebuild
                // before the one below.
                if (this.OffsetVector != null)
                {
                    this.OffsetVector = new CanvasVector3D(this.OffsetVector.DisplayCanvasX, this.OffsetVector.DisplayCanvasY, this.OffsetVector.DisplayCanvasZ, this.OffsetVector.Unit, this.SelectedCanvas, false, false);
                }
                RedrawPreview();
            }
        }

        private CanvasVector3D offsetVector;
        public CanvasVector3D OffsetVector {
            get { return offsetVector; }
            set { offsetVector = value; this.PropertyChanged.Raise(this, "OffsetVector"); RedrawPreview(); }
        }

        /// <summary>
        /// Inputs for the point-and-normal mode. GeneratePlane rejects a zero-length Normal, so no
        /// preview appears until the normal is nonzero.
        /// </summary>
        private CanvasPoint3D point;
        public CanvasPoint3D Point {
            get { return point; }
            set { point = value; this.PropertyChanged.Raise(this, "Point"); RedrawPreview(); }
        }

        private CanvasVector3D normal;
        public CanvasVector3D Normal {
            get { return normal; }
            set { normal = value; this.PropertyChanged.Raise(this, "Normal"); RedrawPreview(); }
        }

        /// <summary>
        /// Bound visibility for the offset input panel: Visible only while that mode is selected,
        /// Collapsed otherwise. The other two properties follow the same rule for their own modes.
        /// </summary>
        public System.Windows.Visibility CreateByOffset { 
            get { 
                if(this.SelectedCreateType != createType.offset)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;            
            } 
        }

		public System.Windows.Visibility CreateByThreePoints {
			get {
				if (this.SelectedCreateType != createType.threePoints) {
					return System.Windows.Visibility.Collapsed;
				}
				return System.Windows.Visibility.Visible;
			}
		}

		public System.Windows.Visibility CreateByPointAndNormal {
			get {
				if (this.SelectedCreateType != createType.pointAndNormal) {
					return System.Windows.Visibility.Collapsed;
				}
				return System.Windows.Visibility.Visible;
			}
		}

        /// <summary>
        /// Unlike the other setters, this one does not rebuild the preview, since the name has no
        /// effect on the geometry.
        /// </summary>
        private string canvasName;
        public string CanvasName {
            get { return canvasName; }
            set { canvasName = value; this.PropertyChanged.Raise(this, "CanvasName"); }
        }

        public AddCanvasUC()
        {
            InitializeComponent();
            
            // In the designer the data context and mode list are left unset, so design-time
            // rendering skips the CreateTypes setter and its preview rebuild.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                this.LayoutRoot.DataContext = this;

                // Assigning CreateTypes calls RedrawPreview, which does nothing unless the control
                // is already visible.
                this.CreateTypes = new Dictionary<createType, string>()
                {
                    {createType.offset, "Offset from Current"},
                    {createType.pointAndNormal, "From Point and Normal"},
                    {createType.threePoints, "From Three Points"},
                };
            }
        }

		/// <summary>
		/// Defaults are restored on every visibility change, so reopening the control starts from a
		/// fresh name, extents and points. When the control is hidden, the current preview mesh is
		/// also taken out of the viewport.
		/// </summary>
		private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
		{
            ResetPoints();

            if ((bool)e.NewValue == false)
            {
                this.RemoveEntities();
            }            
		}

        

        private void RedrawPreview()
        {
            // The rebuild is skipped while ResetPoints is assigning fields, and also while the
            // control is not visible.
            if (this.holdPreviewUpdates)
            {
                return;
            }

            if(this.Visibility != Visibility.Visible)
            {
                return;
            }

            // Old preview entities are removed first so only one preview exists at a time. If
            // GenerateEntities returns null, the list becomes null and the next call only adds.
            if (this.PreviewEntites != null)
            {
                this.RemoveEntities();
                this.AddEntities();
            }
            else
            {
                this.AddEntities();
            }

            AppViewModel.InvalidateViewport(false);            
        }

        /// <summary>
        /// Returns the plane for the selected mode, or null when an input is missing or invalid or
        /// the Plane constructor throws; thrown errors are reported with IssueError. Because
        /// RedrawPreview calls this on every property change, such errors appear while the user is
        /// still editing.
        /// </summary>
        private Plane GeneratePlane()
        {
            Plane plane;

            if (this.SelectedCreateType == createType.offset)
            {
                if (this.SelectedCanvas == null || this.OffsetVector == null || ((Point2D)this.OffsetVector).IsValid() == false)
                {
                    return null;
                }
                try
                {
                    // The new plane keeps the selected canvas's normal and moves its origin by the
                    // offset vector, so it is parallel to that canvas. Example: origin (0,0,0),
                    // AxisZ (0,0,1) and offset (0,0,1) give a plane through (0,0,1) facing the
                    // same way.
                    plane = new Plane(this.SelectedCanvas.Plane.Origin + this.OffsetVector, this.SelectedCanvas.Plane.AxisZ);
                }
                catch (System.Exception ex)
                {
                    InsightApp.IssueError(ex.Message, "Plane Error", false);
                    plane = null;
                }                
            }
            else if (this.SelectedCreateType == createType.pointAndNormal)
            {
                // A zero-length normal is rejected here rather than passed to the Plane
                // constructor.
                if (this.Point == null || this.Normal == null || ((Point2D)this.Point).IsValid() == false || ((Point2D)this.Normal).IsValid() == false || this.Normal.Length == 0.0)
                {
                    return null;
                }
                try
                {
                    plane = new Plane(this.Point, this.Normal);
                }
                catch (System.Exception ex)
                {
                    InsightApp.IssueError(ex.Message, "Plane Error", false);
                    plane = null;
                }
            }
            else if (this.SelectedCreateType == createType.threePoints)
            {
                if (this.Point0 == null || this.Point1 == null || this.Point2 == null)
                {
                    return null;
                }

                if (((Point2D)this.Point0).IsValid() == false || ((Point2D)this.Point1).IsValid() == false || ((Point2D)this.Point2).IsValid() == false)
                {
                    return null;
                }
                try
                {
                    plane = new Plane(this.Point0, this.Point1, this.Point2);
                }
                catch (System.Exception ex)
                {
                    InsightApp.IssueError(ex.Message, "Plane Error", false);
                    plane = null;
                }
            }
            else
            {
                return null;
            }

            return plane;
        }

        /// <summary>
        /// Builds the preview mesh. Returns null when there is no plane or the outline cannot be
        /// meshed, and otherwise a list holding one mesh.
        /// </summary>
        private List<Entity> GenerateEntities()
        {
            List<Entity> entities = new List<Entity>();

            Plane drawPlane = this.GeneratePlane();
            if (drawPlane == null)
            {
                return null;
            }

			// Five vertices trace the rectangle's corners counter-clockwise from (minX,minY),
			// repeating the first to close the loop. With the defaults of -20 to 20 on both axes,
			// the outline is a 40 by 40 square centred on the plane origin, measured in
			// ExtentsUnit before conversion.
			List<Point2D> vertices = new List<Point2D>()
			{										  
                new Point2D(Insight.Common.Units.Units.ConvertToStandard(this.minX, ExtentsUnit), Insight.Common.Units.Units.ConvertToStandard(this.minY, ExtentsUnit)),
                new Point2D(Insight.Common.Units.Units.ConvertToStandard(this.maxX, ExtentsUnit), Insight.Common.Units.Units.ConvertToStandard(this.minY, ExtentsUnit)),
                new Point2D(Insight.Common.Units.Units.ConvertToStandard(this.maxX, ExtentsUnit), Insight.Common.Units.Units.ConvertToStandard(this.maxY, ExtentsUnit)),
                new Point2D(Insight.Common.Units.Units.ConvertToStandard(this.minX, ExtentsUnit), Insight.Common.Units.Units.ConvertToStandard(this.maxY, ExtentsUnit)),
                new Point2D(Insight.Common.Units.Units.ConvertToStandard(this.minX, ExtentsUnit), Insight.Common.Units.Units.ConvertToStandard(this.minY, ExtentsUnit))
			};

            // LinearPath places the 2D points on drawPlane, and Mesh.CreatePlanar fills the
            // outline formed by its 3D Vertices.
            LinearPath outline = new LinearPath(drawPlane, vertices);
            Mesh mesh = null;
            try
            {
                mesh = Mesh.CreatePlanar(outline.Vertices, meshNatureType.NURBSSurface);
            }
            catch(System.Exception)
            {
                // Do not render if invalid geometry.
                return null;
            }            
            entities.Add(mesh);            

            foreach (Entity entity in entities)
            {
                // Alpha 120 of 255 makes the red preview translucent. byEntity makes these
                // per-entity color and line weight settings take precedence over the preview
                // layer's own.
                entity.Color = System.Drawing.Color.FromArgb(120, System.Drawing.Color.Red);
                entity.ColorMethod = colorMethodType.byEntity;
				entity.LineWeight = 3;
				entity.LineWeightMethod = colorMethodType.byEntity;
            }

            return entities;
        }

        /// <summary>
        /// Holds exactly the entities currently added to the preview layer, so RemoveEntities can
        /// take them out; AddEntities replaces it on each rebuild.
        /// </summary>
        private List<Entity> PreviewEntites;

        private void AddEntities()
        {
            this.PreviewEntites = this.GenerateEntities();

            if (this.PreviewEntites != null)
            {
                AppViewModel.Viewport.AddRemoveEntities(this.PreviewEntites, AppViewModel.Viewport.PreviewLayer, true, true);
            }
        }

        private void RemoveEntities()
        {
            if (this.PreviewEntites != null)
            {                
                AppViewModel.Viewport.AddRemoveEntities(this.PreviewEntites, AppViewModel.Viewport.PreviewLayer, false, true);
            }
        }

        private void ResetPoints()
        {
            this.holdPreviewUpdates = true;

            // The default name uses the canvas count minus two, padded to two digits: with five
            // canvases in the project the name is Canvas 03.
            this.CanvasName = "Canvas " + (Project.Current.GeometryProject.Canvases.Count - 2).ToString("00");

            this.MinX = -20;
            this.MaxX = 20; 
            this.MinY = -20;
            this.MaxY = 20;
            this.ExtentsUnit = Project.Current.ProjectSettings.DefaultLengthUnit;

			this.Point0 = new CanvasPoint3D();
			this.Point1 = new CanvasPoint3D(1.0, 0.0, 0.0);
			this.Point2 = new CanvasPoint3D(0.0, 1.0, 0.0);

			this.Point = new CanvasPoint3D();
			this.Normal = new CanvasVector3D(0.0, 0.0, 1.0);

            // SelectedCanvas is set before OffsetVector so the new offset vector is built against
            // the active canvas. The earlier setters skipped their redraws because
            // holdPreviewUpdates is true, so the flag is cleared and one redraw is done at the
            // end.
            this.SelectedCanvas = Project.Current.GeometryProject.ActiveCanvas;
            this.OffsetVector = new CanvasVector3D(0.0, 0.0, 1.0, this.ExtentsUnit, this.SelectedCanvas, false, false);

            this.holdPreviewUpdates = false;

            this.RedrawPreview();
        }

		/// <summary>
		/// Does nothing when the inputs give no plane. Otherwise it builds the canvas from the raw
		/// extents and their unit, adds it to the project, shows a confirmation, removes the
		/// preview, and refreshes the default name from the new count.
		/// </summary>
		private void buttonAddCanvasClick(object sender, System.Windows.RoutedEventArgs e)
		{
            Plane drawPlane = this.GeneratePlane();
            if (drawPlane == null)
            {
                return;
            }                        

            Canvas canvas = new Canvas(drawPlane, this.MinX, this.MaxX, this.MinY, this.MaxY, ExtentsUnit, CanvasName, true);
            Project.Current.GeometryProject.Canvases.Add(canvas);
            this.ShowConfirmation(canvas);
            this.RemoveEntities();
            this.CanvasName = "Canvas " + (Project.Current.GeometryProject.Canvases.Count - 2).ToString("00");            
        }

        /// <summary>
        /// The storyboard must exist in LayoutRoot.Resources under this key, otherwise the cast
        /// yields null and Begin throws.
        /// </summary>
        internal void ShowConfirmation(Canvas canvas)
        {
            this.imageAddCanvasFeeback.Visibility = Visibility.Visible;
            this.textBlockAddCanvasFeedback.Text = canvas.Name + " successfully added to geometry project.";
            (this.LayoutRoot.Resources["canvasAddedConfirmationStoryboard"] as System.Windows.Media.Animation.Storyboard).Begin();
        }

        /// <summary>
        /// These properties have no setters, so bindings re-read them only when these notifications
        /// fire.
        /// </summary>
        private void NotifyCreateTypeChanged()
        {
            this.PropertyChanged.Raise(this, "CreateByOffset");
            this.PropertyChanged.Raise(this, "CreateByThreePoints");
            this.PropertyChanged.Raise(this, "CreateByPointAndNormal");  
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

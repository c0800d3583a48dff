/*
 * Shows one flame detector model in a window owned by the main window. Its field-of-view mesh and
 * model entities are placed on separate layers of an isometric viewport. The constructor builds
 * the scene in a fixed order: XAML components, entities, view direction, zoom fit, model-layer
 * visibility, then repaint. This order matters because the viewport and its layers exist only
 * after InitializeComponent. The model is also the data context for the window's bindings.
 */
using Insight;
using Insight.UserInterface;
using System;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Insight.Maths;

namespace Detect3D.UserInterface
{
    /// <summary>
    /// Interaction logic for FlameDetectorModelViewer.xaml
    /// </summary>
    public partial class FlameDetectorModelViewer : Window
    {
        #region Properties

        public FireMapping.FlameDetectorModel Model { get; set; }
        public devDept.Eyeshot.Entities.Mesh FOVMesh { get; set; }
        public List<Entity> IsoEntities { get; set; }
        public SingleViewportWithTitle IsoViewport
        {
            get { return this.ModelUserControlIsoView.ViewportLayout; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// With no argument, the window shows the project's default flame detector model.
        /// </summary>
        internal FlameDetectorModelViewer() : this(Project.Current.ProjectSettings.DefaultFlameDetectorModel)
        {
        }

        internal FlameDetectorModelViewer(FireMapping.FlameDetectorModel model)
        {
            InitializeComponent();

            this.Model = model;
            this.DataContext = this.Model;

            this.Owner = System.Windows.Application.Current.MainWindow;

            // The FOV mesh and the model entities go onto different layers, so the model layer can
            // be hidden while the field of view stays visible.
            this.IsoViewport.Entities.Add(this.NewFOVMeshEntity(), this.IsoViewport.FOVMeshLayer.Name);

            this.IsoViewport.Entities.AddRange(this.Model.ModelEntities(), this.IsoViewport.DetectorModelLayer.Name);
            this.IsoViewport.OriginSymbol.Visible = false;

            // Initialize views
            this.SetDefaultViews();
            // Fitting follows SetDefaultViews so the zoom is computed for the isometric
            // orthographic camera.
            this.ZoomFitAll();

            // Any ShowModel value other than true hides the model layer.
            ShowModelLayers(Detect3DAppSetup.ShowModel == true);

            this.InvalidateAll();

            // The window icon is a pack URI built from the current product's icon path.
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + Insight.InsightProductSettings.Icon[Insight.InsightAppSetup.ThisProduct]));
        }

        #endregion

        private devDept.Eyeshot.Entities.Mesh NewFOVMeshEntity()
        {
            InsightMesh fovMesh = this.Model.GetFOVMesh(0.0, 0.0, 1.0);

            fovMesh.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
            // Copies the configured FOV colour's alpha, red, green and blue into a
            // System.Drawing.Color, the colour type the mesh's Color property takes.
            fovMesh.Color = System.Drawing.Color.FromArgb(Detect3DAppSetup.FOVColor.A, Detect3DAppSetup.FOVColor.R, Detect3DAppSetup.FOVColor.G, Detect3DAppSetup.FOVColor.B);

            return fovMesh;
        }

        /// <summary>
        /// Repaints all viewports 
        /// </summary>
        private void InvalidateAll()
        {
            this.IsoViewport.Invalidate();
        }

        /// <summary>
        /// Fits all viewports
        /// </summary>
        private void ZoomFitAll()
        {
            this.IsoViewport.ZoomFit();
        }

        /// <summary>
        /// Sets the views of viewportLayout to the standard values and adjusts the near and far planes
        /// </summary>
        private void SetDefaultViews()
        {
            // Set view direction
            this.IsoViewport.SetView(devDept.Eyeshot.viewType.Isometric);
            this.IsoViewport.Camera.ProjectionMode = devDept.Eyeshot.projectionType.Orthographic;
            // Near and far planes are recomputed after the view and projection change, so clipping
            // matches the new camera.
            this.IsoViewport.AdjustNearAndFarPlanes();
        }

        private void ShowModelLayers(bool visible)
        {
            // The layer is found by the index of the DetectorModelLayer object, then everything is
            // repainted so the change shows at once.
            this.IsoViewport.Layers[this.IsoViewport.Layers.IndexOf(this.IsoViewport.DetectorModelLayer)].Visible = visible;

            InvalidateAll();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Insight.Maths;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.ComponentModel;
using Insight.Common;
using Insight.Common.Units;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for SurfaceCreateCopyUC.xaml
    /// </summary>
    public partial class SurfaceCreateCopyUC : BaseSurfaceUC, INotifyPropertyChanged
    {

        /// <summary>
        /// Used by the constructor to create the CGSurface this panel fills, so it must return a
        /// fixed value that is ready before any instance state exists.
        /// </summary>
        protected override AddSurfaceViewModel.SurfaceType Type
        {
            get { return AddSurfaceViewModel.SurfaceType.Copy; }
        }

        public enum copyType { byVector, byPlane2Plane }

        public Dictionary<copyType, string> copytypes;
        private bool holdPreviewUpdates;
        private Canvas copyFromCanvas;
        private Canvas copyToCanvas;
        private CanvasVector3D copyVector;
        private copyType selectedCopyType;
        
        private CreateGeometryProject GeometryProject { get { return Project.Current.GeometryProject; } }

        public SurfaceCreateCopyUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            // The keys must be the enum values themselves, because the combo box binds
            // SelectedValue to Key and writes it straight into SelectedCopyType.
            CopyTypes = new Dictionary<copyType, string>() { { copyType.byVector, "Vector" }, { copyType.byPlane2Plane, "From Plane to Plane" } };
            Surface = new CGSurface(Type);
        }


        //Triggered for both list boxes - they trigger the preview update
        private void listBoxSurfaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RedrawPreview();
        }

        #region Edit Properties

        #region Properties

        /// <summary>
        /// Returns a dictionary of the copy types and their string representations
        /// </summary>
        public Dictionary<copyType, string> CopyTypes
        {
            get { return copytypes; }
            set
            {
                copytypes = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyTypes");
                RedrawPreview();
            }
        }

        #region Polymorphic Redefinitions

        public override SystemType SelectedSystemType
        {
            get { return selectedSystemType; }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            }
        }     
        
        #endregion

        /// <summary>
        /// Returns the canvas selected as the copy from canvas
        /// </summary>
        public Canvas CopyFromCanvas
        {
            // While UseActiveCanvas is true the stored choice is ignored but kept, so unticking
            // the box brings back the canvas picked earlier.
            get { return (UseActiveCanvas ? ActiveCanvas : copyFromCanvas); }
            set
            {
                copyFromCanvas = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyFromCanvas");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the selected canvas to copy to
        /// </summary>
        public Canvas CopyToCanvas
        {
            get { return copyToCanvas; }
            set
            {
                copyToCanvas = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyToCanvas");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the selected copy vector
        /// </summary>
        public CanvasVector3D CopyVector
        {
            get { return copyVector; }
            set
            {
                copyVector = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyVector");
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns the new surface
        /// </summary>
        public override CGSurface Surface
        {
            get { return surface; }
            set
            {
                surface = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface");
                // This notification is raised with the geometry project as the sender, so
                // listeners to that object refresh their "Surfaces" binding.
                NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Surfaces");
            }
        }

        /// <summary>
        /// Returns the selected copy type
        /// </summary>
        public copyType SelectedCopyType
        {
            get { return selectedCopyType; }
            set
            {
                selectedCopyType = value;
                NotifyCopyTypeChanged();
                RedrawPreview();
            }
        }

        /// <summary>
        /// Returns if the copy by vector grid should be visible
        /// </summary>
        public Visibility CopyByVectorVisibility
        {
            get
            {
                if (SelectedCopyType == copyType.byVector) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns if the plane to plane copy gird should be visible
        /// </summary>
        public Visibility CopyByPlanesVisibility
        {
            get
            {
                if (SelectedCopyType == copyType.byPlane2Plane) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns if a surface is in the project
        /// </summary>
        public bool SurfacesInProject
        {
            // This has no setter and is only re-read when NotifyCopyTypeChanged raises it.
            get { return GeometryProject.Geometry.Surfaces.Count > 0; }
        }

        /// <summary>
        /// If use active canvas is checked, the copy from canvas is updated with each change of active canvas
        /// </summary>
        public bool UseActiveCanvas
        {
            get { return useActiveCanvas; }
            set
            {
                useActiveCanvas = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "UseActiveCanvas");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NotUseActiveCanvas");
                RedrawPreview();
            }
        }
        public bool NotUseActiveCanvas
        {
            get { return !UseActiveCanvas; }
        }

        #endregion

        private bool useActiveCanvas = true;

        #region Methods

        /// <summary>
        /// Creates a copy of the given surface
        /// May or may not be in the project
        /// </summary>
        /// <returns>A copy of the original with the new points and all the attributes</returns>
        protected override InsightMesh GenerateEntity()
        {
            InsightMesh globalCreatedEntity = new  InsightMesh(meshNatureType.Plain);
            InsightMesh localCreatedEntity = new  InsightMesh(meshNatureType.Plain);

            // The flag is set while ResetPoints assigns several properties, each of which asks for
            // a redraw, so no mesh is built from a half-reset state.
            if (holdPreviewUpdates) return null;

            if (surfacesListBox.SelectedItems.Count == 0) return null;

            Transformation transfo = new Transformation();

            //Copy from plane to plane
            if (selectedCopyType == copyType.byPlane2Plane)
            {
                // CopyToCanvas is null when the project has only one canvas, because
                // GetNextValidCanvas then finds no other canvas.
                if (CopyFromCanvas == null || CopyToCanvas == null) return null;
                // Because CopyFromCanvas goes through its getter, the source plane follows the
                // active canvas while the box is ticked.
                transfo.ChangeBasis(CopyToCanvas.Plane, CopyFromCanvas.Plane);
            }

            //Copy by vector
            else if (selectedCopyType == copyType.byVector)
            {
                if (copyVector == null) return null;
                transfo.Translation(copyVector);
            }

            foreach (CGSurface surface in surfacesListBox.SelectedItems)
            {
                // The clone is transformed rather than the selected surface, so the original mesh
                // in the project never moves.
                localCreatedEntity = Utilities.DeepClone(surface.Entity as InsightMesh);
                localCreatedEntity.TransformBy(transfo);
                // The first selected surface seeds the arrays directly and later ones are merged
                // in. With one selection the result is just that transformed clone.
                if (globalCreatedEntity.Vertices == null)
                {
                    globalCreatedEntity.Vertices = localCreatedEntity.Vertices;
                    globalCreatedEntity.Triangles = localCreatedEntity.Triangles;
                }
                else globalCreatedEntity.MergeWith(localCreatedEntity, false);
            }

            if (globalCreatedEntity == null) return null;
            // An alpha of 180 out of 255 gives a red preview that is about 70% opaque. byEntity
            // makes this colour win over the layer colour.
            globalCreatedEntity.Color = Color.FromArgb(180, Color.Red);
            globalCreatedEntity.ColorMethod = colorMethodType.byEntity;

            return globalCreatedEntity;
        }        

        /// <summary>
        /// Fills the points with their initial values
        /// </summary>
        protected override void ResetPoints()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            NotifyCopyTypeChanged();

            // To prevent unnecessary redraws
            holdPreviewUpdates = true;

            // Canvases[0] is read without a count check, so at least one canvas must exist when
            // the panel resets.
            if (GeometryProject.Geometry.Surfaces.Count > 0)
            {
                surfacesListBox.SelectedItem = GeometryProject.Geometry.Surfaces[0];
                CopyFromCanvas = (GeometryProject.Geometry.Surfaces[0].ParentCanvas != null ? GeometryProject.Geometry.Surfaces[0].ParentCanvas : Project.Current.GeometryProject.Canvases[0]);
            }
            else
                CopyFromCanvas = Project.Current.GeometryProject.Canvases[0];
            // This runs after the source canvas is set so that source and target differ whenever a
            // second canvas exists.
            CopyToCanvas = GetNextValidCanvas(CopyFromCanvas);
            // The default vector is one unit along z. A vector that already exists keeps its unit,
            // and a new one uses the project default, or meters when there are no settings.
            if (CopyVector == null)
                CopyVector = new CanvasVector3D(new Vector3D(0, 0, 1), Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            else
                CopyVector = new CanvasVector3D(new Vector3D(0, 0, 1), CopyVector.Unit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            
            // The flag is released before the redraw so that a single preview is built from the
            // final values.
            holdPreviewUpdates = false;
            RedrawPreview();
        }

        protected override void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            // This requires ResetPoints to have run first, because CopyVector is null until then.
            // The global coordinates are recomputed so the same local vector applies on the new
            // canvas.
            CopyVector.Canvas = ActiveCanvas;
            CopyVector.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CopyVector");
            RedrawPreview();
        }

        /// <summary>
        /// Returns a canvas that is currently in the project that is not the current canvas
        /// </summary>
        /// <param name="inCanvas">Canvas to compare to</param>
        /// <returns>Canvas that is currently in the project that is not the current canvas</returns>
        private Canvas GetNextValidCanvas(Canvas inCanvas)
        {
            Canvas returnCanvas = null;
            foreach (Canvas canvas in Project.Current.GeometryProject.Canvases)
            {
                // The first canvas in project order that is not equal to inCanvas wins. The result
                // is null if every canvas matches.
                if (!canvas.Equals(inCanvas))
                {
                    returnCanvas = canvas;
                    break;
                }
            }

            return returnCanvas;
        }

        /// <summary>
        /// Updates the SurfaceInProject and type of copy visibility
        /// </summary>
        private void NotifyCopyTypeChanged()
        {
            // SurfacesInProject is raised here as well so the list box enable state refreshes on
            // every reset.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SurfacesInProject");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedCopyType");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyByVectorVisibility");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyByPlanesVisibility");
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}

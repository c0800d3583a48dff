/*
 * Builds a copy of an existing project line, moved either by a vector or by a change of basis
 * between a source and a target canvas plane, and keeps a red preview of it in the viewport. Every
 * property setter and the active-canvas handler lead to RedrawPreview, which takes the previous
 * preview entities off the preview layer and adds those from GenerateEntities, a transformed deep
 * clone of LineToCopy. While ResetPoints reassigns several properties in a row, the
 * holdPreviewUpdates flag makes GenerateEntities return null, so only the final redraw builds a
 * preview. The add button commits the clone to the project, raises LineAdded and resets the inputs
 * for the next copy.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight;
using Insight.Common;
using Insight.Geometry;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
namespace Insight.CreateGeometry
{
    public partial class CreateCopyUC : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses the transformation GenerateEntities builds: a translation by CopyVector, or a
        /// basis change between the planes of CopyFromCanvas and CopyToCanvas.
        /// </summary>
        public enum copyType { byVector, byPlane2Plane }
        private Dictionary<copyType, string> copytypes;
        private Canvas copyFromCanvas;
        private Canvas copyToCanvas;
        private CanvasVector3D copyVector;
        private copyType selectedCopyType;

        public CreateCopyUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            CopyTypes = new Dictionary<copyType, string>()
            {
                { copyType.byVector, "Vector" },
                { copyType.byPlane2Plane, "From Canvas to Canvas" }
            };

            // Line holds the pending copy's record; its name is carried into every generated
            // clone, and the add button replaces it with the committed clone.
            Line = new CGLine(Type);
        }

        public Canvas ActiveCanvas { get { return Project.Current.GeometryProject.ActiveCanvas; } }
        protected virtual AddLineViewModel.LineType Type { get { return AddLineViewModel.LineType.Copy; } }

        /// <summary>
        /// Either way a fresh Line is started and the inputs are reset. On hide the preview is
        /// cleared and the active-canvas subscription dropped; on show the subscription is added so
        /// CopyVector follows the active canvas.
        /// </summary>
        private void visibility_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            Line = new CGLine(Type);
            ResetPoints();
            if (!(bool)e.NewValue)
            {
                RemoveEntities();
                AppViewModel.CurrentBase.ActiveCanvasChanged -= GeometryProject_ActiveCanvasChanged;
            }
            else
                AppViewModel.CurrentBase.ActiveCanvasChanged += GeometryProject_ActiveCanvasChanged;
        }

        /// <summary>
        /// Rebinds CopyVector to the newly active canvas and recomputes its global points before
        /// the binding is refreshed and the preview rebuilt.
        /// </summary>
        private void GeometryProject_ActiveCanvasChanged(object sender, EventArgs e)
        {
            CopyVector.Canvas = ActiveCanvas;
            CopyVector.SetGlobalPoints();
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "CopyVector");
            RedrawPreview();
        }

        private void RedrawPreview()
        {
            // Nothing is drawn while the control is hidden, so property changes made then add no
            // preview entities.
            if (Visibility != Visibility.Visible) return;
            if (PreviewEntites != null)
            {
                RemoveEntities();
                AddEntities();
            }
            else
                AddEntities();
            AppViewModel.InvalidateViewport();
        }

        private List<Entity> PreviewEntites { get; set; }
        private CGLine PreviewLine { get; set; }
        private CGLine GenerateEntities()
        {
            // Null means nothing to draw or add: previews are on hold during ResetPoints, or no
            // source line is chosen.
            if (holdPreviewUpdates) return null;
            if (LineToCopy == null) return null;
            Transformation t = new Transformation();

            if (selectedCopyType == copyType.byPlane2Plane)
            {
                if (CopyFromCanvas == null || CopyToCanvas == null) return null;
                // With either canvas missing no copy is made, for example when the project has a
                // single canvas and GetNextValidCanvas found no target.
                t.ChangeBasis(CopyToCanvas.Plane, CopyFromCanvas.Plane);
            }
            else if (selectedCopyType == copyType.byVector)
            {
                if (CopyVector == null || !CopyVector.IsValid())
                    return null;
                t.Translation(CopyVector);
            }

            // The deep clone brings the source's name along, so the name prepared on Line ("Copy
            // of " plus the source name, set when LineToCopy is assigned) is put back on the
            // clone.
            var backupName = Line.Name;
            var copiedLine = Common.Utilities.DeepClone(LineToCopy);
            copiedLine.Name = backupName;

            // Only the geometry of the listed line types is transformed here; for any other type
            // only the display entities below are moved.
            switch (copiedLine.Type)
            {
                case AddLineViewModel.LineType.PolyLine:
                    (copiedLine.Line as LinearPath).TransformBy(t);
                    break;
                case AddLineViewModel.LineType.Curve:
                    (copiedLine.Line as Curve).TransformBy(t);
                    break;
                case AddLineViewModel.LineType.Circle:
                    (copiedLine.Line as Circle).TransformBy(t);
                    break;
                case AddLineViewModel.LineType.Arc:
                    (copiedLine.Line as Arc).TransformBy(t);
                    break;
                case AddLineViewModel.LineType.Composite:
                    (copiedLine.Line as CompositeCurve).TransformBy(t);
                    break;
            }
            // Display entities are moved separately from the line geometry and painted red to mark
            // them as preview; addCopy_Click recolors the committed line green.
            foreach (var e in copiedLine.Entities)
            {
                e.TransformBy(t);
                e.Color = System.Drawing.Color.Red;
                e.ColorMethod = colorMethodType.byEntity;
            }
            return copiedLine;
        }

        private void AddEntities()
        {
            // PreviewEntites remembers the list that was added so RemoveEntities can take exactly
            // those off the preview layer; when generation returns null the previous list stays in
            // place.
            PreviewLine = GenerateEntities();
            if (PreviewLine != null)
            {
                PreviewEntites = PreviewLine.Entities;
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, true);
            }
        }

        private void RemoveEntities()
        {
            if (PreviewEntites != null)
                AppViewModel.Viewport.AddRemoveEntities(PreviewEntites, AppViewModel.Viewport.PreviewLayer, false);
        }

        private void ResetPoints()
        {
            NotifyCopyTypeChanged();
            // Every setter below calls RedrawPreview, so previews are held until all inputs are
            // set and the single redraw at the end sees the final values.
            holdPreviewUpdates = true;
            // A project line is chosen automatically only when none is selected; once one is, the
            // source canvas falls back to the first canvas, so the project needs at least one
            // canvas.
            if (LineToCopy == null && GeometryProject.Geometry.Lines.Count > 0)
            {
                LineToCopy = GeometryProject.Geometry.Lines[0];
                CopyFromCanvas = LineToCopy.ParentCanvas != null ? LineToCopy.ParentCanvas : Project.Current.GeometryProject.Canvases[0];
            }
            else
                CopyFromCanvas = Project.Current.GeometryProject.Canvases[0];

            // The target is the first canvas, in project order, that differs from the source, or
            // null when no such canvas exists.
            CopyToCanvas = GetNextValidCanvas(CopyFromCanvas);
            // The vector defaults to one unit along Z, in the project's default length unit or
            // meters when there are no settings; a later reset keeps the existing vector's unit.
            if (CopyVector == null)
                CopyVector = new CanvasVector3D(new Vector3D(0, 0, 1), Project.Current.ProjectSettings == null ? Common.Units.LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            else
                CopyVector = new CanvasVector3D(new Vector3D(0, 0, 1), CopyVector.Unit, SelectedSystemType == SystemType.Global, SelectedSystemType == SystemType.Global);
            holdPreviewUpdates = false;
            RedrawPreview();
        }

        private Canvas GetNextValidCanvas(Canvas inCanvas)
        {
            Canvas outCanvas = null;
            foreach (var cnv in Project.Current.GeometryProject.Canvases)
                if (!cnv.Equals(inCanvas))
                {
                    outCanvas = cnv;
                    break;
                }
            return outCanvas;
        }

        /// <summary>
        /// The clone replaces Line, is shown green on the active layer, is handed to the project
        /// and announced through LineAdded. First throws when the active layer is not among the
        /// layer view models.
        /// </summary>
        private void addCopy_Click(object sender, RoutedEventArgs e)
        {
            var copiedLine = GenerateEntities();
            if (copiedLine == null) return;
            Line.Visible = false;
            Line = copiedLine;

            Line.EntityColor = System.Drawing.Color.Green;
            Line.Visible = true;
            Line.GeomLayer = Project.Current.GeometryProject.Geometry.LayerViewModels.First(lvm => lvm == Project.Current.GeometryProject.ActiveLayer);
            Project.Current.GeometryProject.Geometry.HandleNewCGLine(Line);
            LineAdded?.Invoke(this, new LineEventArgs(Line));

            // Resetting restores the default canvases and vector and redraws the preview; Line
            // then gets a fresh record, so the committed clone is no longer changed through this
            // control.
            ResetPoints();
            Line = null;
            Line = new CGLine(Type);

            NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GeometryProject, "Lines");
        }

        private void NotifyCopyTypeChanged()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "LinesInProject");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedCopyType");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyByVectorVisibility");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyByPlanesVisibility");
        }

        private CreateGeometryProject GeometryProject { get { return Project.Current.GeometryProject; } }

        #region Properties

        private bool holdPreviewUpdates = true;
        private SystemType selectedSystemType = SystemType.Global;
        public Dictionary<copyType, string> CopyTypes { get { return copytypes; } set { copytypes = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyTypes"); RedrawPreview(); } }
        public SystemType SelectedSystemType
        {
            get
            {
                return selectedSystemType;
            }
            set
            {
                selectedSystemType = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectedSystemType");
            }
        }

        /// <summary>
        /// While UseActiveCanvas is true the getter returns the active canvas and ignores the
        /// stored value, so assignments made by ResetPoints take effect only once the option is
        /// turned off.
        /// </summary>
        public Canvas CopyFromCanvas { get { return UseActiveCanvas ? ActiveCanvas : copyFromCanvas; } set { copyFromCanvas = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyFromCanvas"); RedrawPreview(); } }
        public Canvas CopyToCanvas { get { return copyToCanvas; } set { copyToCanvas = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyToCanvas"); RedrawPreview(); } }
        public CanvasVector3D CopyVector { get { return copyVector; } set { copyVector = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CopyVector"); RedrawPreview(); } }
        public copyType SelectedCopyType { get { return selectedCopyType; } set { selectedCopyType = value; NotifyCopyTypeChanged(); RedrawPreview(); } }
        public Visibility CopyByVectorVisibility { get { return SelectedCopyType == copyType.byVector ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility CopyByPlanesVisibility { get { return SelectedCopyType != copyType.byPlane2Plane ? Visibility.Collapsed : Visibility.Visible; } }
        public bool LinesInProject { get { return GeometryProject.Geometry.Lines.Count > 0; } }
        private CGLine lineToCopy { get; set; }
        public CGLine LineToCopy
        {
            get
            {
                return lineToCopy;
            }
            set
            {
                lineToCopy = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LineToCopy");
                if (lineToCopy != null)
                {
                    // Names the pending copy after its source, e.g. a line named "Beam" gives
                    // "Copy of Beam"; GenerateEntities copies this name onto the clone.
                    Line.Name = "Copy of " + lineToCopy.Name;
                    NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Line");
                }
                RedrawPreview();
            }
        }

        private CGLine line { get; set; }
        public CGLine Line { get { return line; } set { line = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Line"); } }
        private bool useActiveCanvas = true;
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
        public bool NotUseActiveCanvas { get { return !UseActiveCanvas; } }

        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<LineEventArgs> LineAdded;
    }
}

/*
 * Holds the working state of the geometry-creation tool. That state is a list of canvases, the
 * active canvas, grid and layer, and one Geometry being built, and changes are raised through
 * PropertyChanged so bound UIs follow them. InitializeProject fills in whatever is missing: a
 * geometry, the three default canvases, a first layer and a grid. ClearProject and ResetProject
 * tear this state down first. AddToProject hands a non-blank geometry to Project.Current.Geometry,
 * triggers its regeneration and then starts a fresh geometry. AddEntities and RemoveEntities show
 * or hide a geometry that is not yet in the project, and each ends by invalidating the viewport.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Project used for construction and mapping of geometry.
    /// </summary>
    [Serializable]
    public class CreateGeometryProject : INotifyPropertyChanged
    {
        #region Public Fields
        /// <summary>
        /// All SystemType possibilities.
        /// </summary>
        public static Array SystemTypeOptions { get { return Enum.GetValues(typeof(SystemType)); } }
        /// <summary>
        /// Canvasses available in this project.
        /// </summary>
        public ObservableCollection<Canvas> Canvases
        {
            get { return canvases; }
            set { canvases = value; }
        }
        private ObservableCollection<Canvas> canvases = new ObservableCollection<Canvas>();
        /// <summary>
        /// Active canvas for all UIs.
        /// </summary>
        public Canvas ActiveCanvas
        {
            get { return activeCanvas; }
            set
            {
                activeCanvas = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveCanvas");
                // The grid object is kept and only regenerated after the canvas changes, so
                // ActiveGrid is raised again even though its reference is unchanged.
                if(this.ActiveGrid != null)
                {
                    this.ActiveGrid.Regen();
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveGrid");
                }
                // Fires with null sender and arguments, so AppViewModel.CurrentBase must already
                // exist whenever a canvas is assigned, including from ClearProject and
                // InitializeProject.
                AppViewModel.CurrentBase.FireActiveCanvasChanged(null, null);
            }
        }
        /// <summary>
        /// Active grid for all UIs.
        /// </summary>
        public Grid ActiveGrid
        {
            get { return activeGrid; }
            set
            {
                activeGrid = value;
                // Null is accepted, which skips Regen, but the change is still raised.
                if(value != null) activeGrid.Regen();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveGrid");
            }
        }
        /// <summary>
        /// Gets layer used for any geometry creation UIs.
        /// </summary>
        public Layer UtilityLayer { get { return Insight.ViewModels.AppViewModel.Viewport.CreateLayer; } }
        /// <summary>
        /// Gets and sets the Active Layer.
        /// </summary>
        public LayerViewModel ActiveLayer
        {
            get { return activeLayer; }
            set
            {
                activeLayer = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveLayer");
                // DefaultEntityColor reads the active layer's color while LinkDefaultColorToLayer
                // is true, so it is raised again whenever the layer changes.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DefaultEntityColor");
            }
        }

        /// <summary>
        /// Whether the active geometry is blank.
        /// </summary>
        public bool IsBlank
        {
            // Blank when there is no geometry, or when the counts of lines, surfaces, entities (a
            // null list counts as zero) and images sum to zero. For example, 2 lines and nothing
            // else sum to 2, so the geometry is not blank. Lines, Surfaces and Images are read
            // without null checks.
            get { return Geometry != null ? Geometry.Lines.Count + Geometry.Surfaces.Count + (Geometry.Entities == null ? 0 : Geometry.Entities.Count) + Geometry.Images.Count == 0 : true; }
        }

        public Insight.Geometry.Geometry Geometry
        {
            get { return geometry; }
            set { geometry = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Geometry"); }
        }
        #endregion

        #region Private Fields
        private Canvas activeCanvas;
        private Grid activeGrid;
        private LayerViewModel activeLayer;
        private Insight.Geometry.Geometry geometry;
        #endregion

        #region Internal Constructors
        internal CreateGeometryProject()
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Ensures the provided layer name is unique in context. Provides unique name silently.
        /// </summary>
        /// <param name="initialName">Layer name to check.</param>
        /// <returns>Unique layer name.</returns>
        internal string ValidateLayerName(string initialName)
        {
            // Two passes: the name is made unique among this geometry's layers, then that result
            // among the viewport's layers, which is skipped when there is no viewport. Geometry
            // must be set before this is called.
            string proposedName = Common.Utilities.MakeNameUnique(initialName, Geometry.LayerViewModels.Select(l => l.Name).ToList(), true);
            if(AppViewModel.Viewport == null) return proposedName;
            return Common.Utilities.MakeNameUnique(proposedName, AppViewModel.Viewport.Layers.Select(l => l.Name).ToList(), true);
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Notifies that the project's collections and active items have changed.
        /// </summary>
        internal void NotifyChanged()
        {
            // Raises Canvases, the four Geometry collections, ActiveCanvas and ActiveLayer, but
            // not ActiveGrid or Geometry itself.
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Canvases");
            if(Geometry != null)
            {
                Geometry.NotifyPropertyChanged("Lines");
                Geometry.NotifyPropertyChanged("Surfaces");
                Geometry.NotifyPropertyChanged("Layers");
                Geometry.NotifyPropertyChanged("Images");
            }
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveCanvas");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "ActiveLayer");
        }
        /// <summary>
        /// Clear the user created items in the option.
        /// </summary>
        internal void ClearProjectExceptCanvases()
        {
            // Nothing is deleted from the Geometry's collections; RemoveEntities only hides a
            // geometry that is not already in the project.
            RemoveEntities();
            NotifyChanged();
        }
        /// <summary>
        /// Clear all the user created items for this project.
        /// </summary>
        internal void ClearProject()
        {
            ClearProjectExceptCanvases();
            // Default canvases are added first when the list is empty, so that Canvases[0] can be
            // read further down.
            if(Canvases == null || Canvases.Count == 0)
            {
                AddDefaultCanvasses();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Canvases");
            }
            // Walks from the last index down, so that if Remove takes a canvas out of Canvases,
            // the indices still to be visited stay valid. Canvases whose CanDelete is false are
            // kept.
            for(int i = Canvases.Count - 1; i >= 0; i--) if(Canvases[i].CanDelete) Canvases[i].Remove(null);
            // Setting this also regenerates the grid and fires the app-wide canvas-changed event.
            ActiveCanvas = Canvases[0];
            if(ActiveGrid != null && ActiveGrid.Visible == true) ActiveGrid.Visible = false;
            NotifyChanged();
        }
        /// <summary>
        /// Clears project and creates new.
        /// </summary>
        internal void ResetProject()
        {
            ClearProject();
            // Clearing Geometry first makes InitializeProject build a new, numbered geometry
            // instead of keeping the old one.
            Geometry = null;
            InitializeProject();
        }

        /// <summary>
        /// Initialize the project. Should only be called after clear project.
        /// </summary>
        public void InitializeProject(Insight.Geometry.Geometry linkedGeometry = null)
        {
            // With no linked geometry and none held, a new one is named from the project's
            // geometry count plus one, padded to two digits; 4 existing geometries give "Geometry
            // 05". Any other case adopts linkedGeometry.
            if(linkedGeometry == null && Geometry == null)
            {
                Geometry = new Insight.Geometry.Geometry(true) { Name = "Geometry " + (Project.Current.Geometry.Count + 1).ToString("D2") };
            }
            else
            {
                Geometry = linkedGeometry;
            }

            if(Canvases == null || Canvases.Count == 0)
            {
                AddDefaultCanvasses();
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Canvases");
            }
            // Each remaining piece is created only when missing, so a repeat call keeps the
            // current canvas, layer and grid.
            if(ActiveCanvas == null) ActiveCanvas = Canvases[0];
            if(ActiveLayer == null)
            {
                // A geometry without layers gets "Layer 01", renamed by ValidateLayerName if that
                // name is taken, and it becomes the active layer.
                if(Geometry.LayerViewModels.Count == 0) CreateNewLayer("Layer 01");
                ActiveLayer = Geometry.LayerViewModels[0];
            }
            if(ActiveGrid == null) ActiveGrid = new Grid();
        }
        internal void AddEntities()
        {
            //Add new entities to viewport if not already. Set entity visibility.
            if(!Project.Current.Geometry.Contains(Geometry)) Geometry.Visible = true;
            foreach(CGLine line in Geometry.Lines)
                line.Visible = line.Layer.Visible;
            AppViewModel.InvalidateViewport(false);
        }
        internal void RemoveEntities()
        {
            // A geometry that already belongs to the project stays visible, because the project
            // itself shows it.
            if(Geometry != null && !Project.Current.Geometry.Contains(Geometry)) Geometry.Visible = false;
            AppViewModel.InvalidateViewport(false);
        }
        internal void AddToProject()
        {
            if(IsBlank)
            {
                InsightApp.IssueError("There is no geometry to add to the project.", "Add Geometry Error.", false);
                return;
            }
            // No entities means nothing takes part in mapping, so the user must confirm with OK or
            // the add is abandoned.
            if(Geometry.Entities == null || Geometry.Entities.Count == 0)
            {
                if(InsightApp.IssueWarning("There are no surfaces defined in the geometry.\n\nThe geometry will have no effect on the mapping simulation." +
                    "\n\nProceed anyway?", "Add Geometry Warning.") != MessageBoxResult.OK) return;
            }
            // Construction lines are hidden before the geometry is handed over, so only its
            // surfaces show in the project view.
            foreach(CGLine line in Geometry.Lines)
                line.Visible = false;
            if(!Project.Current.Geometry.Contains(Geometry))
            {
                Project.Current.Geometry.Add(Geometry);
                // The color method is fixed from LinkDefaultColorToLayer only on the first add; a
                // geometry added again keeps its method.
                Geometry.ColorMethod = LinkDefaultColorToLayer ? GeometryColorMethod.Layer : GeometryColorMethod.Entity;
                Project.Current.NotifyPropertyChanged("Geometry");
                InsightApp.NewPunchyNotificationWindow("Create Geometry", "The Geometry has been successfully added to the project.");
            }
            else Geometry.ColorMethod = Geometry.ColorMethod; //Force entity regen to regard new canvasses.
            // With automatic updates, the geometry of Project.Current.GeometryProject is
            // regenerated in the background; otherwise the project is only notified that this
            // Geometry changed.
            if(Project.Current.ProjectSettings.UpdateSetting == UpdateOptions.Automatic)
                Project.Current.GeometryProject.Geometry.RegenInBackground(null);
            else Project.Current.NotifyGeometryChanged(Geometry, false);
            // After the handover the geometry is hidden if needed and released, and
            // InitializeProject creates a fresh one. ActiveLayer is not reset here.
            ClearProjectExceptCanvases();
            Geometry = null;
            InitializeProject();
            AppViewModel.CurrentBase.FireGeometryChanged(null, null);
        }
        /// <summary>
        /// Creates new layer. Makes the initial name unique if it is not.
        /// </summary>
        /// <param name="proposedName"></param>
        /// <returns>The new layer.</returns>
        internal LayerViewModel CreateNewLayer(string proposedName)
        {
            // The layer is linked to the geometry before being added to the geometry's
            // LayerViewModels.
            LayerViewModel layer = new LayerViewModel(ValidateLayerName(proposedName));
            layer.SetGeometry(Geometry);
            Geometry.LayerViewModels.Add(layer);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Layers");
            return layer;
        }

        internal void AddDefaultCanvasses()
        {
            // Adds nothing when ProjectSettings is null. Otherwise it adds XY, XZ and YZ planes,
            // in that order, each spanning -20 to 40 on both axes in the default length unit, so
            // the XY plane lands first.
            if(Project.Current.ProjectSettings != null)
            {
                double rangeStart = -20;
                double rangeEnd = 40;
                Canvas canvasXY = new Canvas(Plane.XY, rangeStart, rangeEnd, rangeStart, rangeEnd, (Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit), "Global XY Plane", false);
                Canvas canvasXZ = new Canvas(Plane.ZX, rangeStart, rangeEnd, rangeStart, rangeEnd, (Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit), "Global XZ Plane", false);
                Canvas canvasYZ = new Canvas(Plane.YZ, rangeStart, rangeEnd, rangeStart, rangeEnd, (Project.Current.ProjectSettings == null ? LengthUnit.meters : Project.Current.ProjectSettings.DefaultLengthUnit), "Global YZ Plane", false);
                Canvases.Add(canvasXY);
                Canvases.Add(canvasXZ);
                Canvases.Add(canvasYZ);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Canvases");
            }
        }

        // Visual style settings.
        public Color DefaultEntityColor
        {
            get
            {
                // Falls back to the stored color when linking is off or no layer is active.
                if(LinkDefaultColorToLayer && ActiveLayer != null) return ActiveLayer.Color; //Link to layer color.
                return defaultEntityColor; //Custom default color.
            }
            set
            {
                defaultEntityColor = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DefaultEntityColor"); //Use DeferedUpdate to avoid infinite loop raising and regenning.
            }
        }
        /// <summary>
        /// Used only while linking is off or no layer is active; the default is SlateGray.
        /// </summary>
        public Color defaultEntityColor = Color.SlateGray;

        public bool LinkDefaultColorToLayer
        {
            get { return linkDefaultColorToLayer; }
            // Both properties are raised, because the DefaultEntityColor getter depends on this
            // flag.
            set { linkDefaultColorToLayer = value; NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinkDefaultColorToLayer"); NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "DefaultEntityColor"); }
        }
        private bool linkDefaultColorToLayer = true;
        #endregion

        /// <summary>
        /// The event backing fields are excluded from serialization, so subscribers are not
        /// serialized with the project.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event EventHandler GeometryAddedToProject;
    }
}

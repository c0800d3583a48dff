/*
 * Builds a closed 3D surface around the grid points of a zone whose coverage value equals a chosen
 * level, or reaches at least that level when the extended option is on, and keeps that surface in
 * step with the viewport and the fire or gas project lists. Building always runs
 * SetVisibilityField, then GenerateEntities, then optionally CalculateVolume. SetVisibilityField
 * loads the per-point visibility and null arrays. GenerateEntities runs MarchingCubes, adds six
 * boundary contours, colours every mesh, then cuts the meshes by enabled null zones and the
 * subzone mesh. MarchingCubes walks the cells one k slab at a time and records each interpolated
 * vertex so that neighbouring cells reuse it. Setters that change an input mark the isovolume out
 * of date, which greys the displayed meshes until RegenInBackground queues DoWork and
 * WorkCompleted.
 */
using Insight;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Detect3D.UserInterface.Custom_Editors;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Detect3D.FireMapping;
using Detect3D.GasMapping;

namespace Detect3D
{
    /// <summary>
    /// Serializable so the isovolume is saved with the project; the fields marked NonSerialized are
    /// the working arrays of the mesh build, and they must be rebuilt after loading by
    /// AddEntitiesAfterDeserialization.
    /// </summary>
    [Serializable, System.Reflection.Obfuscation(Feature = "encryptmethod", Exclude = false)]
    public class Isovolume : IAnalysisObject, IUpToDate, IViewModel, INotifyPropertyChanged, IDataErrorInfo,
        System.Runtime.Serialization.IDeserializationCallback
    {
        #region Private Fields

        private Color entityColor = Color.FromArgb(200, Color.Black);

        /// <summary>
        /// While autoName is true, SetName overwrites this default whenever the zone, level or
        /// extended flag changes.
        /// </summary>
        private string name = "Isovolume";
        private bool autoName = true;

        private bool visible = true;
        /// <summary>
        /// Alpha applied to the mesh colours; the Opacity setter keeps it within 0..255.
        /// </summary>
        private int opacity = 180;
        private int isoVisibility = 0;

        /// <summary>
        /// Cached by DoWork from CalculateVolume; the Volume property rounds it when read.
        /// </summary>
        double volume = 0;

        private bool isUpToDate = false;
        /// <summary>
        /// True only from the start of DoWork until WorkCompleted or the IsUpToDate setter clears
        /// it; while it is set, Visible and Remove refuse changes and ReportProgress forwards
        /// percentages.
        /// </summary>
        private bool isReportingProgress = false;

        /// <summary>
        /// Last percentage sent, so MarchingCubes reports only when the integer value changes.
        /// </summary>
        private int currentProgress;

        /// <summary>
        /// Filled by MarchingCubes; each vertex index stored in the recording arrays and triangles
        /// is a position in this list.
        /// </summary>
        [NonSerialized]
        private List<Point3D> vertices;
        [NonSerialized]
        private List<InsightTriangle> triangles;

        private List<InsightMesh> entities = new List<InsightMesh>();

        /// <summary>
        /// One signed value per grid point, indexed i + j*ni + k*ni*nj; when internal points are
        /// excluded they hold -1.
        /// </summary>
        [NonSerialized]
        private sbyte[] visibilityField;
        /// <summary>
        /// Per-point null flags taken by reference from the base zone; a cube whose eight corners
        /// are all null only takes part in the null-edge pass.
        /// </summary>
        [NonSerialized]
        private bool[] nullField;
        /// <summary>
        /// Vertex index per [cell slot, edge slot, level], or -1 when none has been made yet; the
        /// first ni*nj slots belong to the previous k slab and the second ni*nj slots to the
        /// current one.
        /// </summary>
        [NonSerialized]
        private int[,,] recordedVisibilityInterps;
        /// <summary>
        /// Same two-slab layout as recordedVisibilityInterps, without the level dimension.
        /// </summary>
        [NonSerialized]
        private int[,] recordedNullInterps;//recording for null edges
        private bool ignoreNullPoints;

        /// <summary>
        /// Chains to the main constructor with a null zone, so the CommonZone setter skips loading
        /// the field and GenerateEntities returns an empty list.
        /// </summary>
        internal Isovolume() : this(null, 0, 0, true, "", false) { }

        /// <summary>
        /// Same as the main constructor with a range of 0.
        /// </summary>
        internal Isovolume(CommonZone zone, int isoVisibility, bool zeroIncludesInternal = true, string name = "", bool _ignoreNulls = false)
            : this(zone, isoVisibility, 0.0, zeroIncludesInternal, name, _ignoreNulls) { }

        /// <summary>
        /// Sets each input through its property, so the setter side effects (renaming, loading the
        /// field, flagging stale) run before the mesh is built here synchronously.
        /// </summary>
        internal Isovolume(CommonZone zone, int isoVisibility, double range, bool zeroIncludesInternal = true, string name = "", bool _ignoreNulls = false)
        {
            ignoreNullPoints = _ignoreNulls;
            // With an empty name the default is kept and AutoName stays on.
            if (name != "")
            {
                // Assigning a name through the setter turns AutoName off, so the setters below no
                // longer rename the isovolume.
                this.Name = name;
            }
            // This must come before CommonZone, because the CommonZone setter calls
            // SetVisibilityField, which reads this flag.
            this.ZeroIncludesInternal = zeroIncludesInternal;
            this.CommonZone = zone;
            this.IsoVisibility = isoVisibility;
            this.visibilityRange = range;

            // The mesh is built synchronously on the calling thread; the isovolume is then marked
            // up to date so the new meshes are not greyed.
            Entities = GenerateEntities();

            IsUpToDate = true;

            Validation.Validate(this);

            AppViewModel.InvalidateViewport(false);
        }

        #endregion

        #region Properties
        [Category("Information"), Description("The name of the isovolume."), PropertyOrderAttribute(0)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                // Any assignment made outside SetName counts as a user name and clears AutoName;
                // isAutoNaming exempts the assignment that SetName itself makes.
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Name");
                if (AutoName && !isAutoNaming)
                {
                    AutoName = false;
                }
                AppViewModel.InvalidateViewport(false);
            }
        }

        /// <summary>
        /// True only while SetName runs, so that its own Name assignment does not switch AutoName
        /// off.
        /// </summary>
        bool isAutoNaming;

        [Category("Information"), DisplayName("Auto-Name"),
        Description("Sets whether the name automatically updates."), PropertyOrderAttribute(1)]
        public bool AutoName
        {
            get { return autoName; }
            set
            {
                autoName = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "AutoName");
                // Turning AutoName back on regenerates the name at once.
                if (AutoName)
                    SetName();
            }
        }

        /// <summary>
        /// this Isovolume is up to date.
        /// </summary>
        [Browsable(false)]
        public bool IsUpToDate
        {
            get
            {
                return this.isUpToDate;
            }
            set
            {
                // Despite its name, this is true whenever the flag is changing value.
                bool wasUpToDate = isUpToDate != value;
                this.isUpToDate = value;

                // Becoming up to date during background work resets the progress display and
                // leaves reporting mode.
                if (isUpToDate && isReportingProgress)
                {
                    ReportProgress(0);
                    currentProgress = 0;
                    isReportingProgress = false;
                }

                bool isAGhostZone = CommonZone is GhostZone;

                // Only the change to out of date greys and pales the current meshes; ghost zones
                // are left in colour. The recolouring is posted to the UI thread because this
                // setter can run from background work.
                if (wasUpToDate &&
                    !isUpToDate &&
                    !isAGhostZone && 
                    Entities != null
                    )
                {
                    InsightApp.InUIThread(new Action(() =>
                    {
                        Entities.ForEach(e => e.Color = Utilities.MakeGrayscale(Utilities.MakePaler(e.Color, 0.5)));
                        AppViewModel.InvalidateViewport(false);
                    }));
                }

                NotifyPropertyChanged.Raise(PropertyChanged, this, "IsUpToDate");
            }
        }

        private double visibilityRange = 0;
        /// <summary>
        /// When true, the surface encloses every point at or above IsoVisibility rather than only
        /// the points equal to it.
        /// </summary>
        private bool upperVisibiltyExtended = false;
        /// <summary>
        /// The level of visibility that defines the enclosure of the Isovolume. For example, 
        /// A value of 3 in a 3 plane project would define the volume of the coverage 
        /// to all 3 planes.
        /// </summary>
        [Category("Information"), DisplayName("At Coverage"), 
        Description("The coverage level that the isovolume describes. For example, a setting of 1 indicates coverage to 1 detector."), PropertyOrderAttribute(2)]
        public int IsoVisibility
        {
            get
            {
                return isoVisibility;
            }
            set
            {
                // Setting the same level again is ignored, so the isovolume is not marked stale
                // and not renamed.
                if (isoVisibility == value)
                    return;

                isoVisibility = value;
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "IsoVisibility");
                // The displayed surface no longer matches the level, so it is greyed until it is
                // regenerated.
                IsUpToDate = false;

                if (AutoName)
                    SetName();
            }
        }

        [Category("Information"), PropertyOrderAttribute(3), 
        DisplayName("Coverage Extended"), 
        Description("If this is selected, the isovolume encloses values at *and above* the coverage.")]
        public bool UpperVisibiltyExtended
        {
            get
            {
                return upperVisibiltyExtended;
            }
            set
            {
                if (upperVisibiltyExtended == value)
                    return;

                upperVisibiltyExtended = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "UpperVisibiltyExtended");
                IsUpToDate = false;

                if (AutoName)
                    SetName();
            }
        }
        /// <summary>
        /// When false and the zone computes internal points, SetVisibilityField sets non-external
        /// points to -1. That puts them below the -0.5 threshold of level 0, so they fall outside
        /// even a zero-coverage isovolume.
        /// </summary>
        [Browsable(false)]
        internal bool ZeroIncludesInternal { get; private set; }

        [Category("Information"), DisplayName("Sub-Zone"), 
        Description("The sub-zone associated with the contour."), PropertyOrderAttribute(6),
        Editor(typeof(SubZoneEditor), typeof(SubZoneEditor))]
        public SubZone Subzone
        {
            get
            {
                return subzone;
            }
            set
            {
                subzone = value;

                // A subzone that is not part of the project is replaced by null.
                if (subzone != null && !subzone.InProject)
                    subzone = null;

                IsUpToDate = false;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Subzone");
                // RiskGrade prefers the subzone's grade, so it may have changed too.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");
            }
        }

        /// <summary>
        /// Base zone of CommonZone, cached in the setter; it supplies the grid sizes, spacing,
        /// bounds and null zones used to build the mesh.
        /// </summary>
        Zone Zone;

        [Category("Information"), DisplayName("Zone"),
        Description("The zone associated with the isovolume."), PropertyOrderAttribute(5)]
        public CommonZone CommonZone
        {
            get
            {
                return commonZone;
            }
            set
            {
                // Switching between a fire zone and a gas zone moves this isovolume to the other
                // project's list, but only if it is in the list that matches the old zone.
                if (value != null && commonZone != null
                    && value.IsFireZone != commonZone.IsFireZone)
                {
                    if (commonZone.IsFireZone)
                    {
                        if (Project.Current.FireProject.Isovolumes.Contains(this))
                        {
                            Project.Current.FireProject.Isovolumes.Remove(this);
                            Project.Current.GasProject.Isovolumes.Add(this);
                        }
                    }
                    else
                    {
                        if (Project.Current.GasProject.Isovolumes.Contains(this))
                        {
                            Project.Current.GasProject.Isovolumes.Remove(this);
                            Project.Current.FireProject.Isovolumes.Add(this);
                        }
                    }

                    NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.FireProject, "Isovolumes");
                    NotifyPropertyChanged.Raise(PropertyChanged, Project.Current.GasProject, "Isovolumes");
                }
                // Assigned only after the move, because the move reads the old zone's IsFireZone.
                commonZone = value;

                NotifyPropertyChanged.Raise(PropertyChanged, this, "CommonZone");
                NotifyPropertyChanged.Raise(PropertyChanged, this, "RiskGrade");

                // With a null zone, Zone and the visibility arrays keep their previous contents.
                if (commonZone != null)
                {
                    this.Zone = commonZone.BaseZone;

                    SetVisibilityField();//the foundational visibility information, for all contours
                }

                IsUpToDate = false;

                if (AutoName)
                    SetName();
            }
        }

        /// <summary>
        /// Builds the name from the level, the extended marker and the base zone name; for example,
        /// level 2 with the extended flag in zone "Deck" gives "≥2ooN Isovolume (Deck)".
        /// </summary>
        private void SetName()
        {
            // Raised during the assignment below so the Name setter keeps AutoName on.
            isAutoNaming = AutoName;
            Name = (UpperVisibiltyExtended ? "≥" : "") + IsoVisibility.ToString() + "ooN "
                + "Isovolume" + (CommonZone == null || CommonZone.BaseZone == null ? "" :" (" + CommonZone.BaseZone.Name + ")");
            isAutoNaming = false;
        }

        [Category("Information"), DisplayName("Risk Grade"),
        Description("The current risk grade being shown on the contour.")
        , PropertyOrderAttribute(4), ReadOnly(true)]
        public RiskGrade RiskGrade
        {
            // The subzone's grade wins, then the base zone's grade, and otherwise the default
            // grade.
            get
            {
                if (Subzone != null)
                    return subzone.RiskGrade;
                if (CommonZone != null)
                    return CommonZone.BaseZone.RiskGrade;
                return RiskGrade.Default;
            }
        }

        [Browsable(false)]
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Locked");
            }
        }

        /// <summary>
        /// The visibility of the contour in the main window.
        /// </summary>
        [Category("Appearance"), Description("The visibility of the isovolume in the main window.")]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // Changes are ignored while a background rebuild owns the meshes.
                if (isReportingProgress)
                    return;

                visible = value;
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, Visible, true);
                NotifyPropertyChanged.RaiseAndValidate(PropertyChanged, this, "Visible");

                // The legend is hidden only when no isovolume and no contour in either the fire
                // project or the gas project remains visible; showing any isovolume turns it back
                // on.
                if (!visible)
                {
                    if (Project.Current.FireProject.Isovolumes.Count == 0 ||
                        Project.Current.FireProject.Isovolumes.All(i => !i.Visible))
                    {
                        if (Project.Current.GasProject.Isovolumes.Count == 0 ||
                            Project.Current.GasProject.Isovolumes.All(i => !i.Visible))
                        {
                            if (Project.Current.FireProject.Contours.Count == 0 ||
                                Project.Current.FireProject.Contours.All(c => !c.Visible))
                            {
                                if (Project.Current.GasProject.Contours.Count == 0 ||
                                    Project.Current.GasProject.Contours.All(c => !c.Visible))
                                {
                                    Project.Current.ProjectSettings.LegendVisible = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Project.Current.ProjectSettings.LegendVisible = true;
                }
            }
        }

        [Category("Appearance"), Description("The opacity of the isovolume, from 0 (fully transparent) to 255 (fully opaque)")]
        public int Opacity
        {
            get
            { return opacity; }

            set
            {
                // The value is clamped first, so 300 becomes 255 and -5 becomes 0; each mesh then
                // keeps its RGB and takes the new alpha.
                value = Math.Min(value, 255);
                value = Math.Max(value, 0);
                if (opacity != value)
                {
                    opacity = value;
                    foreach (var e in this.Entities)
                        e.Color = Color.FromArgb(opacity, e.Color);
                    NotifyPropertyChanged.Raise(PropertyChanged, this, "Opacity");
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Information"), DisplayName("Volume (cubic meters)")
        , Description("The volume of the isovolume in cubic meters")
        , PropertyOrderAttribute(7)
        , Browsable(false)]
        public double Volume
        {
            // Rounded to two decimals, so 12.3456 reads as 12.35.
            get
            {
                return Math.Round(volume, 2);
            }
        }

        [Category("Information"), DisplayName("Volume (% of Fire Zone Volume)")
        , Description("The volume of the isovolume as a percentage "
            + "of the volume of the associated fire zone.")
        , PropertyOrderAttribute(8)
        , Browsable(false)]
        public double VolumeOFFireZoneAsPercent
        {
            get
            {
                // Guards against a zone volume of zero; for example, an isovolume of 5 in a zone
                // of 200 gives 2.5.
                if (!(Zone.Volume > 0))
                {
                    return 0;
                }
                return Math.Round((100 * this.Volume) / Zone.Volume, 2);
            }
        }

        [Category("Information"), DisplayName("Number of Triangles")
        , Description("The number of triangles used to represent the isovolume.")
        , PropertyOrderAttribute(9)
        , Browsable(false)]
        public int NumTriangles
        {
            // Sums the triangle counts of every mesh, skipping null entries.
            get
            {
                int num = 0;
                foreach (var e in Entities)
                {
                    if (e != null)
                        num += e.Triangles.Length;
                }
                return num;
            }
        }

        [Browsable(false)]
        internal Layer Layer
        {
            // Every isovolume shares the viewport's single isovolume layer.
            get
            {
                return Detect3D.ViewModels.AppViewModel.Viewport.IsovolumeLayer;
            }
        }
        [Browsable(false)]
        internal List<InsightMesh> Entities
        {
            get
            {
                return entities;
            }
            set
            {
                entities = value;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event to notify of changes to public properties.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Commands

        /// <summary>
        /// Each read creates a new command bound to this instance.
        /// </summary>
        [Browsable(false)]
        public ICommand RemoveCommand { get { return new DelegateCommand(Remove); } }
        [Browsable(false)]
        public ICommand RegenCommand { get { return new DelegateCommand(RegenInBackground); } }

        #endregion

        #region Methods

        /// <summary>
        /// Deliberately empty; the rebuild after loading is done by
        /// AddEntitiesAfterDeserialization.
        /// </summary>
        public void OnDeserialization(object sender)
        {
        }

        /// <summary>
        /// When no zone is attached, it takes the first fire zone or gas zone whose base zone
        /// equals the stored Zone, depending on which project list holds this isovolume; First
        /// throws if there is no match. It then reloads the non-serialized visibility and null
        /// arrays, and it rebuilds meshes only if none were restored.
        /// </summary>
        internal void AddEntitiesAfterDeserialization()
        { 
            if (CommonZone == null)
            {
                if (Project.Current.FireProject.Isovolumes.Contains(this))
                    CommonZone = Project.Current.FireProject.FireZones.First(fz => fz.BaseZone.Equals(this.Zone));
                else if (Project.Current.GasProject.Isovolumes.Contains(this))
                    CommonZone = Project.Current.GasProject.GasZones.First(gz => gz.BaseZone.Equals(this.Zone));
            }

            SetVisibilityField();


            if (Entities == null || Entities.Count == 0)
                Entities = GenerateEntities();

            // The meshes are added to the viewport only if the isovolume is visible.
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, false);
        }

        /// <summary>
        /// Deletes the isovolume from the project.
        /// </summary>
        /// <param name="param"></param>
        public void Remove(object param = null)
        {
            // Removal is refused while DoWork or WorkCompleted is still using the meshes.
            if (isReportingProgress)
            {
                InsightApp.IssueInfo("This item cannot be removed as it is currently updating. " +
                    "Please wait until the update is complete, and then remove the item.", "Remove Info");
                return;
            }

            // Anything that is not a FireZone is removed from the gas list.
            if (CommonZone is FireZone)
            {
                Project.Current.FireProject.Isovolumes.Remove(this);
            }
            else
            {
                Project.Current.GasProject.Isovolumes.Remove(this);
            }

            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);


            // The legend is hidden once no isovolume and no contour remains visible.
            if (Project.Current.AllIsovolumes.Count == 0 ||
                Project.Current.AllIsovolumes.All(i => !i.Visible))
            {
                if (Project.Current.AllContours.Count == 0
                    || Project.Current.AllContours.All(c => !c.Visible))
                {
                    Project.Current.ProjectSettings.LegendVisible = false;
                }
            }
            AppViewModel.InvalidateViewport(false);
            Project.Current.NotifyDisplayObjectsChanged(true);
        }

        [Browsable(false)]
        public bool IsValid
        {
            get { return isvalid; }
            set
            {
                isvalid = value;

                // Raised through the UI thread, so it can be set from background validation.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this,
                    "IsValid");
            }
        }

        /// <summary>
        /// Rebuilds synchronously and adds the result to the preview layer rather than the
        /// isovolume layer; it also replaces Entities.
        /// </summary>
        public void Preview()
        {
            if (CommonZone == null)
                return;

            Layer preview = AppViewModel.Viewport.PreviewLayer;

            SetVisibilityField();
            Entities = GenerateEntities();
            AppViewModel.Viewport.Entities.AddRange(Entities, preview.Name);
            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// A null or true argument first refreshes stale detectors of the zone's kind, then the
        /// base zone and the common zone, so their updates are requested before this work unit is
        /// added; false skips those steps. Work is queued only while the isovolume is out of date.
        /// </summary>
        internal void RegenInBackground(object param)
        {
            if (param == null || (param is bool && (bool)param))
            {
                if (CommonZone.IsFireZone && Project.Current.FireProject.FlameDetectors.Count > 0 &&
                    Project.Current.FireProject.FlameDetectors.Any(d => !d.IsUpToDate))
                {
                    FlameDetector.UpdateAll();
                }
                if (!CommonZone.IsFireZone && Project.Current.GasProject.AllGasDetectors.Count > 0 &&
                    Project.Current.GasProject.AllGasDetectors.Any(d => !d.IsUpToDate))
                {
                    GasMapping.PointGasDetector.UpdateAll();
                    GasMapping.LineGasDetector.UpdateAll();
                    GasMapping.AcousticLeakDetector.UpdateAll();
                }
                if (!this.Zone.IsUpToDate) this.Zone.RegenInBackground(null);
                if (!this.CommonZone.IsUpToDate) this.CommonZone.RegenInBackground(null);
            }
            if (!IsUpToDate)
            {
                InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating Isovolume '" + Name + "'");
            }
        }

        /// <summary>
        /// Runs as the queued work unit; it sets reporting mode first so Visible and Remove are
        /// locked, then takes the old meshes off the viewport before replacing Entities.
        /// </summary>
        private void DoWork()
        {
            currentProgress = 0;
            isReportingProgress = true;
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, true);

            SetVisibilityField();

            Entities = GenerateEntities();

            volume = CalculateVolume();
        }

        /// <summary>
        /// Runs after DoWork; it shows the new meshes and tells bindings that Volume and
        /// NumTriangles changed. It copies the zone's state, so if the zone went stale during the
        /// work the isovolume stays stale.
        /// </summary>
        private void WorkCompleted()
        {
            if (Visible)
                AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, true);

            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "Volume");
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumTriangles");

            IsUpToDate = CommonZone.IsUpToDate;
            ReportProgress(0);
            currentProgress = 0;
            isReportingProgress = false;
        }

        /// <summary>
        /// Gives every mesh the same colour from getEntityColor.
        /// </summary>
        internal void ReColor()
        {
            if (Entities == null)
                return;
            Color c = getEntityColor();

            for (int ix = 0; ix < Entities.Count(); ix++)
            {
                Entities[ix].Color = c;
            }
        }

        /// <summary>
        /// Negative levels use the internal colour unchanged; levels at or beyond NumDefinedColors
        /// use the undefined colour; otherwise the colour comes from CoverageColors at the level.
        /// Both of the last two take Opacity as alpha, so with 4 defined colours, level 5 gets the
        /// undefined colour.
        /// </summary>
        private Color getEntityColor()
        {
            if (IsoVisibility < 0)
            {
                return Project.Current.ProjectSettings.InternalColor;
            }

            if (IsoVisibility >= Project.Current.ProjectSettings.NumDefinedColors)
            {
                return Color.FromArgb(Opacity, Project.Current.ProjectSettings.UndefVisibilityColor);
            }

            return Color.FromArgb(Opacity,
                Project.Current.ProjectSettings.CoverageColors[Math.Max(IsoVisibility, 0)]);
        }

        /// <summary>
        /// Returns an empty list when there is no zone, or when the zone is stale and not a ghost
        /// zone. Otherwise it returns the marching-cubes surface plus contours on the six faces of
        /// the in-zone box, which cap the region where it meets the box edge.
        /// </summary>
        internal List<InsightMesh> GenerateEntities()
        {
            List<InsightMesh> toReturn = new List<InsightMesh>(8);

            Color col = getEntityColor();

            if (Zone != null)
            {
                if (CommonZone is GhostZone || Zone.IsUpToDate)
                {
                    toReturn.Add(MarchingCubes());
                    Contour contour;
                    // Box corners come from the in-zone index bounds; for example, MinPoint.X 10,
                    // Dx 0.5 and MinInZonei 2 give min.X 11.
                    Point3D min = new Point3D(Zone.MinPoint.X + Zone.MinInZonei * Zone.Dx,
                        Zone.MinPoint.Y + Zone.MinInZonej * Zone.Dy, Zone.MinPoint.Z + Zone.MinInZonek * Zone.Dz);
                    Point3D max = new Point3D(Zone.MinPoint.X + Zone.MaxInZonei * Zone.Dx,
                        Zone.MinPoint.Y + Zone.MaxInZonej * Zone.Dy, Zone.MinPoint.Z + Zone.MaxInZonek * Zone.Dz);

                    contour = new Contour(CommonZone, SimplePlane.YZ, max.X, IsoVisibility, IsoVisibility,
                        UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);
                    contour = new Contour(CommonZone, SimplePlane.YZ, min.X, IsoVisibility, IsoVisibility,
                        UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);

                    contour = new Contour(CommonZone, SimplePlane.ZX, max.Y, IsoVisibility, IsoVisibility,
                        UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);
                    contour = new Contour(CommonZone, SimplePlane.ZX, min.Y, IsoVisibility, IsoVisibility,
                        UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);

                    contour = new Contour(CommonZone, SimplePlane.XY, max.Z, IsoVisibility, IsoVisibility,
                       UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);
                    contour = new Contour(CommonZone, SimplePlane.XY, min.Z, IsoVisibility, IsoVisibility,
                        UpperVisibiltyExtended, ZeroIncludesInternal, "", OffsetSystem.Global, true);
                    toReturn.AddRange(contour.Entities);


                    // MarchingCubes returns null when no triangles cross, and contours can be
                    // empty, so these are dropped before colouring.
                    toReturn.RemoveAll(e => e == null || e.Triangles == null || e.Triangles.Length == 0);

                    foreach (var m in toReturn)
                    {
                        Entity e = m;
                        // Colouring by entity makes the single colour from getEntityColor apply to
                        // the whole mesh.
                        e.ColorMethod = colorMethodType.byEntity;
                        e.Color = col;
                    }

                    InsightMeshOctree subMeshOctree = null;
                    InsightMesh subMesh = null;
                    // The subzone is cut against only when it has a bounding mesh.
                    if (Subzone != null)
                    {
                        subMesh = Subzone.boundingMesh;
                        if (subMesh != null)
                        {
                            subMeshOctree = new InsightMeshOctree(subMesh, 3, 1);
                        }
                    }

                    foreach (var meso in toReturn)
                    {
                        // Each enabled null-zone box is removed from every mesh, and each mesh is
                        // then cut against the subzone mesh.
                        foreach (var nz in Zone.Nullzones)
                        {
                            if (nz.Enabled)
                            {
                                meso.CutBy(Utilities.SharpBox(nz.Origin, nz.Extents), false);
                            }
                        }

                        if (Subzone != null && subMeshOctree != null)
                        {
                            meso.CutBy(subMesh, true, subMeshOctree);
                        }
                    }

                    // Cutting can leave meshes with no triangles, so the list is filtered again.
                    toReturn.RemoveAll(e => e == null || e.Triangles == null || e.Triangles.Length == 0);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Uses the visibility computed for the reference risk grade. If the zone is stale or lacks
        /// that grade, it falls back to the first array the zone holds, or to a zero-filled array
        /// of numPoints entries when the zone holds none.
        /// </summary>
        private void SetVisibilityField()
        {
            var rg = RiskGrade.GetReference(this.CommonZone.IsFireZone);

            if (!this.CommonZone.IsUpToDate || !this.CommonZone.PointVisibility.ContainsKey(rg))
            {
                this.visibilityField = this.CommonZone.PointVisibility.Count > 0 ? this.CommonZone.PointVisibility.Values.First() : new sbyte[this.CommonZone.BaseZone.numPoints];
            }
            else
            {
                this.visibilityField = this.CommonZone.PointVisibility[rg];
            }

            if (!Zone.IgnoreInternalCalcs && !ZeroIncludesInternal)
            {
                //the isovolume should not consider points at or above isovolume as internal (they should be other points, and not actually internal)
                this.visibilityField = (sbyte[])this.visibilityField.Clone();
                for (int i = 0; i < Zone.numPoints; i++)
                {
                    if (!Zone.External[i])
                    {
                        visibilityField[i] = -1;
                    }
                }
            }

            SetNullField();
        }

        /// <summary>
        /// Shares the base zone's array rather than copying it.
        /// </summary>
        private void SetNullField()
        {
            this.nullField = this.CommonZone.BaseZone.NullPoints;
        }


        #region Marching Cubes

        /// <summary>
        /// Each cube spans corners 0..3 at k and 4..7 at k+1. Corners 1, 2, 5 and 6 are at i+1, and
        /// corners 2, 3, 6 and 7 are at j+1, matching GetCornerSubs. A j step is ni points and a k
        /// step is ni*nj points.
        /// </summary>
        internal InsightMesh MarchingCubes()
        {
            if (Zone == null)
            {
                return new InsightMesh();
            }

            int ni = Zone.InZoneNi;
            int nj = Zone.InZoneNj;
            int nk = Zone.InZoneNk;
            int[] cubes = new int[8];
            int incrx = 1;
            int incrxy = Zone.ni;
            int incrxyz = Zone.ni * Zone.nj;
            int index, k;
            bool allNullCube, shouldCut;
            int[] edges = new int[12];
            var edgeTable = Insight.Common.Utilities.MarchingCubesEdgeTable;
            var triTable = Insight.Common.Utilities.MarchingCubesTriangleTable;
            // Sized for two k slabs of ni*nj cells; vertices for the current slab are written to
            // the upper half and read back from the lower half by the next slab.
            recordedVisibilityInterps = new int[Zone.ni * Zone.nj * 2, 12, 2];//k easily goes from 0 to 1
            recordedNullInterps = new int[Zone.ni * Zone.nj * 2, 12];

            // -1 marks edges that have no vertex yet in both halves.
            for (int i = 0; i < incrxyz; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    recordedVisibilityInterps[i, j, 0] = -1;
                    recordedVisibilityInterps[i + incrxyz, j, 0] = -1;
                    recordedVisibilityInterps[i, j, 1] = -1;
                    recordedVisibilityInterps[i + incrxyz, j, 1] = -1;
                    recordedNullInterps[i, j] = -1;
                    recordedNullInterps[i + incrxyz, j] = -1;
                }
            }

            vertices = new List<Point3D>();
            triangles = new List<InsightTriangle>();

            // Used only to turn the loop position into a percentage for the progress display.
            double progressScale = 1.0 / ((ni - 1) * (nj - 1) * (nk - 1));

            // One bit per corner; only the first eight entries feed the 256-entry case index.
            int[] cube_vals = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };

            bool forNull = false;

            // Values are integers, so the code draws two surfaces at half steps. The threshold
            // L-0.5 separates values below L from values at or above L, and L+0.5 separates values
            // at or below L from values above L. For L=2, corners of 1 and 2 are split by the
            // first surface and corners of 2 and 3 by the second.
            double isolevel = IsoVisibility;

            List<InsightTriangle> triss = new List<InsightTriangle>();
            for (k = Zone.MinInZonek; k < Zone.MaxInZonek; k++)
            {
                //constant k
                int konstant = k * Zone.ni * Zone.nj;
                for (int j = Zone.MinInZonej; j < Zone.MaxInZonej; j++)
                {
                    //constant j
                    int jonstant = j * Zone.ni;
                    int progress = (int)((konstant + jonstant) * progressScale * 100);
                    if (progress != currentProgress)
                    {
                        ReportProgress(progress);
                        currentProgress = progress;
                    }

                    for (int i = Zone.MinInZonei; i < Zone.MaxInZonei; i++)
                    {
                        cubes[0] = i + jonstant + konstant;
                        cubes[1] = cubes[0] + incrx;
                        cubes[2] = cubes[0] + incrx + incrxy;
                        cubes[3] = cubes[0] + incrxy;
                        cubes[4] = cubes[0] + incrxyz;
                        cubes[5] = cubes[0] + incrx + incrxyz;
                        cubes[6] = cubes[0] + incrx + incrxy + incrxyz;
                        cubes[7] = cubes[0] + incrxy + incrxyz;

                        // allNullCube is true only when all eight corners are null; shouldCut is
                        // true when any corner sits at the level, or at or above it when extended.
                        allNullCube = true;
                        shouldCut = false;
                        for (int m = 0; m < 8; m++)
                        {
                            allNullCube = allNullCube && nullField[cubes[m]];
                            if (UpperVisibiltyExtended)
                                shouldCut = shouldCut || (visibilityField[cubes[m]] >= IsoVisibility);
                            else
                                shouldCut = shouldCut || (visibilityField[cubes[m]] == IsoVisibility);
                        }

                        for (int q = 0; q < 3; q++)
                        {
                            // Fully null cubes skip both level surfaces and can produce only
                            // null-edge faces.
                            if (allNullCube && q < 2) continue;

                            // q: 0 = below the level, 1 = above the level (reversed winding), 2 = null edges
                            index = 0;
                            triss.Clear();

                            bool reverseWinding = q == 1;

                            double isolevelQ = q == 0 ? isolevel - 0.5 : isolevel + 0.5;
                            forNull = q == 2;
                            // The null pass, which uses the L+0.5 threshold, only runs for cubes
                            // that touch the level.
                            if (forNull && !shouldCut)
                            {
                                continue;
                            }

                            // The extended option has no upper bound, so the surface at L+0.5 is
                            // not drawn.
                            if (UpperVisibiltyExtended && reverseWinding)
                            {
                                continue;
                            }

                            // Bit n is set when corner n lies below the threshold; the edge table
                            // then tells which of the 12 edges the surface crosses.
                            for (int n = 0; n < 8; n++)
                                if (visibilityField[cubes[n]] < isolevelQ)

                                    index |= cube_vals[n];

                            if (edgeTable[index] != 0)
                            {
                                // Each crossed edge gets a vertex index, either reused from a
                                // neighbour cell or newly interpolated.
                                if ((edgeTable[index] & 1) != 0)
                                    edges[0] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 0, 1,
                                    ref cubes[0], ref cubes[1], forNull);

                                if ((edgeTable[index] & 2) != 0)
                                    edges[1] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 1, 2,
                                    ref cubes[1], ref cubes[2], forNull);

                                if ((edgeTable[index] & 4) != 0)
                                    edges[2] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 2, 3,
                                    ref cubes[2], ref cubes[3], forNull);

                                if ((edgeTable[index] & 8) != 0)
                                    edges[3] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 3, 0,
                                    ref cubes[3], ref cubes[0], forNull);

                                if ((edgeTable[index] & 16) != 0)
                                    edges[4] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 4, 5,
                                    ref cubes[4], ref cubes[5], forNull);

                                if ((edgeTable[index] & 32) != 0)
                                    edges[5] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 5, 6,
                                    ref cubes[5], ref cubes[6], forNull);

                                if ((edgeTable[index] & 64) != 0)
                                    edges[6] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 6, 7,
                                    ref cubes[6], ref cubes[7], forNull);

                                if ((edgeTable[index] & 128) != 0)
                                    edges[7] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 7, 4,
                                    ref cubes[7], ref cubes[4], forNull);

                                if ((edgeTable[index] & 256) != 0)
                                    edges[8] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 0, 4,
                                    ref cubes[0], ref cubes[4], forNull);

                                if ((edgeTable[index] & 512) != 0)
                                    edges[9] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 1, 5,
                                    ref cubes[1], ref cubes[5], forNull);

                                if ((edgeTable[index] & 1024) != 0)
                                    edges[10] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 2, 6,
                                    ref cubes[2], ref cubes[6], forNull);

                                if ((edgeTable[index] & 2048) != 0)
                                    edges[11] = VertexInterpolation3D(ref isolevelQ, ref i, ref j, ref k, 3, 7,
                                    ref cubes[3], ref cubes[7], forNull);

                                // Triangle rows list edge numbers in triples and end at -1. The
                                // upper surface reverses each triple, so its faces turn the
                                // opposite way from the lower surface's.
                                for (int x = 0; triTable[index, x] != -1; x += 3)
                                {
                                    if (forNull || !reverseWinding)
                                    {

                                        triss.Add(new InsightTriangle(edges[triTable[index, x]],
                                            edges[triTable[index, x + 1]], edges[triTable[index, x + 2]]));

                                    }
                                    else
                                    {
                                        triss.Add(new InsightTriangle(edges[triTable[index, x + 2]],
                                        edges[triTable[index, x + 1]], edges[triTable[index, x]]));
                                    }
                                }
                                triangles.AddRange(triss);
                            }
                        }
                    }
                }

                // After each k slab, the current slab's records move into the lower half and the
                // upper half is cleared for the next slab.
                for (int i = 0; i < incrxyz; i++)
                {
                    for (int j = 0; j < 12; j++)
                    {
                        recordedVisibilityInterps[i, j, 0] = recordedVisibilityInterps[i + incrxyz, j, 0];
                        recordedVisibilityInterps[i + incrxyz, j, 0] = -1;
                        recordedVisibilityInterps[i, j, 1] = recordedVisibilityInterps[i + incrxyz, j, 1];
                        recordedVisibilityInterps[i + incrxyz, j, 1] = -1;

                        recordedNullInterps[i, j] = recordedNullInterps[i + incrxyz, j];
                        recordedNullInterps[i + incrxyz, j] = -1;
                    }
                }
            }

            // Null when nothing crossed the level; GenerateEntities drops null meshes.
            if (triangles.Count > 0)
            {
                InsightMesh mesh = new InsightMesh(meshNatureType.MulticolorSmooth);
                mesh.Vertices = vertices.ToArray();
                mesh.Triangles = triangles.ToArray();
                mesh.Index();

                return mesh;
            }
            return null;
        }

        /// <summary>
        /// Offsets the cube origin to the given corner; for example, vertex 6 gives (i+1, j+1,
        /// k+1).
        /// </summary>
        private void GetCornerSubs(int i, int j, int k, int vertex, out int ii, out int jj, out int kk)
        {
            ii = i;
            jj = j;
            kk = k;
            if (vertex == 1 || vertex == 2 || vertex == 5 || vertex == 6)
            { ii = ii + 1; }
            if (vertex == 2 || vertex == 3 || vertex == 6 || vertex == 7)
            { jj = jj + 1; }
            if (vertex == 4 || vertex == 5 || vertex == 6 || vertex == 7)
            { kk = kk + 1; }
        }

        /// <summary>
        /// Maps an unordered pair of corners to a record slot from the sum of their numbers,
        /// checking which corner is present when two pairs share a sum. For example, (0,1) gives 0,
        /// (0,3) gives 3 and (1,2) gives 1; the result is the same whichever corner comes first.
        /// </summary>
        private int GetEdgeIndex(int vertex0, int vertex1)
        {
            int toReturn = -1;
            int vertexLow = vertex0 + vertex1;

            switch (vertexLow)
            {
                case 1: toReturn = 0;
                    break;
                case 3: toReturn = (vertex0 == 0 || vertex1 == 0) ? 3 : 1;
                    break;
                case 4: toReturn = 4;
                    break;
                case 5: toReturn = 2;
                    break;
                case 6: toReturn = 5;
                    break;
                case 8: toReturn = 6;
                    break;
                case 9: toReturn = 8;
                    break;
                case 10: toReturn = 7;
                    break;
                case 11: toReturn = (vertex0 == 4 || vertex1 == 4) ? 11 : 9;
                    break;
                case 12:
                case 13: toReturn = 10;
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Gives the slot under which the neighbour cell at lower x (dir 1), lower y (dir 2) or
        /// lower z (dir 3) recorded the same physical edge. MatchPreviousInterpolation only passes
        /// the edges listed for each direction.
        /// </summary>
        private int GetMatchingEdge(int dir, int edge)
        {
            int toReturn = 0;
            switch (dir)
            {
                case 1: // look in x-1 direction
                    if (edge == 3)
                        toReturn = 1;
                    else if (edge == 4)
                        toReturn = 5;
                    else if (edge == 7)
                        toReturn = 6;
                    else if (edge == 11)
                        toReturn = 9;

                    break;
                case 2: // look in y-1 direction
                    if (edge == 0)
                        toReturn = 2;
                    else if (edge == 4)
                        toReturn = 7;
                    else if (edge == 5)
                        toReturn = 6;
                    else if (edge == 8)
                        toReturn = 10;

                    break;
                case 3: //look in z-1 direction
                    toReturn = edge + 8;
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Looks up a vertex already made for this edge by one neighbour, preferring x, then y,
        /// then z, and returns -1 when none applies. The current cell is addressed in the upper
        /// slab half, so subtracting ni*nj reaches the same i and j in the previous slab.
        /// </summary>
        private int MatchPreviousInterpolation(int i, int j, int k, int edge, bool forNull, int level = 0)
        {
            int toReturn = -1;
            int consItem = i + j * Zone.ni + Zone.ni * Zone.nj;

            int prevItemx = consItem - 1;
            int prevItemy = consItem - Zone.ni;
            int prevItemz = consItem - Zone.ni * Zone.nj;

            int whereToSearch = -1;

            int dirToLookAt = 0;
            bool tryX = i > 0 && (edge == 3 || edge == 4 || edge == 7 || edge == 11),
                tryY = j > 0 && (edge == 0 || edge == 4 || edge == 5 || edge == 8),
                tryZ = k > 0 && edge < 4;

            if (tryX)
            {
                dirToLookAt = 1;
                whereToSearch = prevItemx;
            }
            else if (tryY)
            {
                dirToLookAt = 2;
                whereToSearch = prevItemy;
            }
            else if (tryZ)
            {
                dirToLookAt = 3;
                whereToSearch = prevItemz;
            }

            if (whereToSearch != -1)
            {
                int dirSpecificEdge = GetMatchingEdge(dirToLookAt, edge);
                toReturn = (forNull) ? recordedNullInterps[whereToSearch, dirSpecificEdge] :
                    recordedVisibilityInterps[whereToSearch, dirSpecificEdge, level];
            }

            return toReturn;
        }

        /// <summary>
        /// Returns a vertex index for the edge between corners v1 and v2. A new vertex is made only
        /// when MatchPreviousInterpolation finds none. Level 1 covers the upper threshold and the
        /// null pass, so their vertices are kept apart from the lower threshold's vertices.
        /// </summary>
        internal int VertexInterpolation3D(ref double isolevel, ref int i, ref int j, ref int k,
                            int v1, int v2, ref int n0, ref int n1, bool forNullEdges = false)
        {
            int level = isolevel > IsoVisibility ? 1 : 0;

            int subByV1_i, subByV1_j, subByV1_k,
                subByV2_i, subByV2_j, subByV2_k;
            int edgeIndex = GetEdgeIndex(v1, v2);
            int wrapperItem = i + j * Zone.ni + Zone.ni * Zone.nj;
            int returnValue;

            returnValue = MatchPreviousInterpolation(i, j, k, edgeIndex, forNullEdges, level);

            if (returnValue == -1)
            {
                GetCornerSubs(i, j, k, v1, out subByV1_i, out subByV1_j, out subByV1_k);
                GetCornerSubs(i, j, k, v2, out subByV2_i, out subByV2_j, out subByV2_k);

                // Corner positions in world coordinates; for example, i=3, Dx 0.5 and MinPoint.X
                // 10 give x 11.5.
                Point3DLite p0 = new Point3DLite(subByV1_i * Zone.Dx + Zone.MinPoint.X,
                    subByV1_j * Zone.Dy + Zone.MinPoint.Y, subByV1_k * Zone.Dz + Zone.MinPoint.Z);
                Point3DLite p1 = new Point3DLite(subByV2_i * Zone.Dx + Zone.MinPoint.X,
                    subByV2_j * Zone.Dy + Zone.MinPoint.Y, subByV2_k * Zone.Dz + Zone.MinPoint.Z);

                int vis1 = this.visibilityField[n0], vis2 = this.visibilityField[n1];

                Point3D newP = new Point3D();

                // Null edges place the vertex at the zone's external intersection when there is
                // one, and otherwise interpolate by visibility.
                if (forNullEdges)
                {
                    newP = CommonZone.BaseZone.ExternalIntersection(n0, n1, p0, p1, forNullEdges)
                        ?? CommonZone.IterateToVertexForAll(isolevel, p0, p1, vis1, vis2);
                }
                else
                {
                    // When the zone computes internal points and either end of the edge is
                    // internal, the external intersection is tried first; edges with both ends
                    // external are interpolated directly.
                    if ((!CommonZone.BaseZone.IgnoreInternalCalcs) && !(CommonZone.BaseZone.External[n0] && CommonZone.BaseZone.External[n1]))
                    {
                        newP = CommonZone.BaseZone.ExternalIntersection(n0, n1, p0, p1, false) ?? CommonZone.IterateToVertexForAll(isolevel, p0, p1, vis1, vis2);
                    }
                    else
                    {
                        newP = new Point3D();
                        newP = CommonZone.IterateToVertexForAll(isolevel, p0, p1, vis1, vis2);
                    }
                }

                vertices.Add(new Point3D(newP.X, newP.Y, newP.Z));
                returnValue = vertices.Count - 1;
            }
            // Recorded even when reused, so later cells that look at this cell find the index.
            if (!forNullEdges) recordedVisibilityInterps[wrapperItem, edgeIndex, level] = returnValue;
            else recordedNullInterps[wrapperItem, edgeIndex] = returnValue;
            return returnValue;
        }


        /// <summary>
        /// Forwards only during background work, so builds from the constructor or Preview do not
        /// move the progress display.
        /// </summary>
        private void ReportProgress(int percentComplete)
        {
            if (isReportingProgress)
            {
                InsightApp.Current.ReportProgress(percentComplete);
            }
        }
        #endregion

        /// <summary>
        /// Returns 0 whenever the zone has any null zones, enabled or not, or a subzone is set.
        /// Otherwise it sums the volumes of all non-null meshes, including the boundary caps.
        /// </summary>
        internal double CalculateVolume()
        {
            if (Zone != null && Zone.Nullzones.Count > 0)
                return 0;
            if (Subzone == null)
                return Entities.Where(e => e != null).Sum(m => m.CalcVolume());
            else
                return 0;
        }
        #endregion

        #region Overrides

        public override string ToString()
        {
            return Name;
        }

        [Browsable(false)]
        public string Error
        {
            // No object-level error message is reported through IDataErrorInfo.
            get { return null; }
        }

        public string this[string columnName]
        {
            // Returns null for every property name, so no per-column error is shown.
            get { return null; }
        }
        private bool isvalid;
        private CommonZone commonZone;
        private SubZone subzone;
        private bool locked;
        #endregion
    }
}

/*
 * Models a porous zone of a CFD project as a closed mesh (Boundary) with one volume porosity and a
 * per-axis area porosity. It turns these into cached per-direction loss coefficients for the
 * chosen drag model, and answers containment and stencil-overlap queries for octree nodes. It also
 * keeps the mesh and its labels in the viewport in step with visibility, colour, highlight,
 * removal and transforms. Changes to the porosity inputs, Regen and deserialization all recompute
 * the coefficient caches. Transform goes through HandleChangeToBoundary, which rebuilds entities,
 * re-anchors the labels and raises BoundaryChanged.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.ViewModels;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Insight.CFD
{
    [Serializable]
    [DisplayName("Porous Region")]
    public class PorousRegion : INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback, ITranslate, ICopy, IHighlight
    {
        /// <summary>
        /// Event fields are excluded from serialization, so subscribers are never carried into a
        /// saved or deep-cloned region.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event EventHandler BoundaryChanged;

        private bool visible = true;
        /// <summary>
        /// Per-axis caches, each indexed 0 to 2 by direction and filled together by
        /// CalcLossCoefficientParameters: plate and ergun are model factors, e is the clamped
        /// effective porosity.
        /// </summary>
        private float[] plate;
        private float[] ergun;
        private float[] e;
        /// <summary>
        /// Not serialized, so after deserialization this is null until CompleteDeserialization
        /// rebuilds it; the Color and Highlighted setters test for null for that reason.
        /// </summary>
        [NonSerialized]
        private List<Entity> entities = new List<Entity>();
        protected string name;
        private Color color = Color.FromArgb(150, Color.Yellow);
        private PorosityDragModel porosityModel;
        protected bool labelVisible;
        private bool highlighted;
        private StickyNoteCollection stickyNotes = new StickyNoteCollection();

        /// <summary>
        /// 1 means fully open, so a new region starts with no loss until porosities are set.
        /// </summary>
        private double porosity = 1.0;
        private Vector3F areaPorosity = new Vector3F(1f, 1f, 1f);
        private bool overrideGeometry = true;

        /// <summary>
        /// Lower clamp on effective porosity; it keeps the divisions by e in
        /// CalcLossCoefficientParameters finite.
        /// </summary>
        private static float minPorosity = 0.001f;

        #region Methods

        internal PorousRegion()
        {
            // The default name numbers from the current region count, so with three regions
            // already in the project this gives "Porous Region 04"; it needs a current CFD project
            // to exist.
            Name = name == null ? "Porous Region " + (CFDProject.CurrentCFDProject.PorousRegions.Count + 1).ToString("00") : name;
            // Boundary is not yet set here, so the labels are anchored at the origin.
            InstantiateLabels();
        }

        internal PorousRegion(double porosity, Vector3F areaPorosity) : this()
        {
            // The Porosity setter ignores values while InUse, but a region under construction is
            // not yet in the project, so InUse is false and the value applies.
            Porosity = porosity;
            AreaPorosity = areaPorosity;
        }

        internal PorousRegion(double porosity, Vector3F areaPorosity, string name, LiteEntity entity) : this(porosity, areaPorosity)
        {
            Name = name;
            // Boundary is set after this() has already created the labels, and the constructor
            // does not move their anchors.
            Boundary = entity.ToInsightMesh(meshNatureType.ColorSmooth, true);
        }

        internal PorousRegion(double porosity, Vector3F areaPorosity, string name, List<LiteEntity> entities) : this(porosity, areaPorosity)
        {
            Name = name;
            Boundary = LiteEntity.Merge(entities).ToInsightMesh(meshNatureType.ColorSmooth, true);
        }

        /// <summary>
        /// Returns the loss coefficient for one axis (direction 0 to 2) of the node's overlap with
        /// this region. Missing caches are built on first use. A zero or negative overlap gives 0
        /// for every model, as does a model not handled below.
        /// </summary>
        internal float GetLossCoefficient(float overlapLength, int direction)
        {
            if (e == null || ergun == null || plate == null)
            {
                CalcLossCoefficientParameters();
            }

            if (overlapLength <= 0)
            {
                return 0;
            }

            switch (PorosityModel)
            {
                case PorosityDragModel.PerforatedPlate:
                    return plate[direction];
                case PorosityDragModel.Ergun:
                    float g = 1; // graininess factor - assumed to be 1
                    // Unlike the other two models, Ergun scales with the overlap length; with e =
                    // 0.5 (ergun = 4) and an overlap of 0.2 this gives 3.5 × 0.2 × 4 = 2.8.
                    return 3.5f * overlapLength / g * ergun[direction];
                case PorosityDragModel.KFX:
                    // e is already clamped when the caches are built, so this second clamp only
                    // guards values set outside that method; with e = 0.5 the result is 1.
                    return 2 * (1 - Utilities.Limit(e[direction], minPorosity, 1));
            }

            return 0;
        }

        /// <summary>
        /// Rebuilds all three caches from Porosity and AreaPorosity, so it must run after either
        /// changes.
        /// </summary>
        private void CalcLossCoefficientParameters()
        {
            e = new float[3];
            ergun = new float[3];
            plate = new float[3];

            for (int i = 0; i < 3; i++)
            {
                // The effective porosity per axis is the lower of the volume porosity and that
                // axis's area porosity: Porosity 0.5 with AreaPorosity.X 1 gives e[0] = 0.5.
                e[i] = Math.Min((float)Porosity, AreaPorosity[i]);
                e[i] = Utilities.Limit(e[i], minPorosity, 1f);
                // (1 − e)/e³: e = 0.5 gives 0.5/0.125 = 4, while e = 0 is clamped to 0.001 and
                // gives about 1e9, so a nearly closed region produces a very large but finite
                // coefficient.
                ergun[i] = (float)((1 - e[i]) / Math.Pow(e[i], 3));
                // Squared ratio ((0.707·√(1 − e) + 1 − e)/e)²: for e = 0.5 this is (0.49992 +
                // 0.5)/0.5 = 1.99984, squared about 4.0; for e = 1 it is 0.
                plate[i] = (float)((0.707 * (Math.Sqrt(1 - e[i])) + 1 - e[i]) / e[i]).Squared();
            }
        }

        private void InstantiateLabels()
        {
            // Falls back to the origin when no boundary exists, so the labels always have an
            // anchor.
            LabelAnchorPoint = Boundary != null ? Boundary.GetCentroid() : new Point3D();

            RegionLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(LabelAnchorPoint), Name, true, false);
            PreviewLabel = ProjectOptions.DefaultLabel(LabelAnchorPoint, "Preview: Porous Region", true, false);
        }

        /// <summary>
        /// Draws a semi-transparent red copy on the preview layer and shows the preview label;
        /// Regen hides that label again.
        /// </summary>
        public void Preview()
        {
            List<Entity> previewEntities = GenerateEntities(Color.FromArgb(128, Color.Red));
            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(previewEntities, InFlux.ViewModels.AppViewModel.Viewport.PreviewLayer, true, false);

            if (PreviewLabel != null)
            {
                // LabelAnchorPoint can be null after deserialization, since only
                // CompleteDeserialization and HandleChangeToBoundary set it then.
                if (LabelAnchorPoint == null) {
                    LabelAnchorPoint = new Point3D();
                }
                PreviewLabel.AnchorPoint = LabelAnchorPoint;
                PreviewLabel.Visible = true;
            }

            AppViewModel.InvalidateViewport();
        }

        public void Remove(object param)
        {
            // Removal is refused while any linked simulation has started; a region not in the
            // project is left untouched.
            if (InUse)
            {
                InsightApp.IssueInfo("The item cannot be removed as some simulations depend on it.", "Remove Restriction");
            }
            else
            {
                if (InProject)
                {
                    CFDProject.CurrentCFDProject.PorousRegions.Remove(this);
                    RemoveEntities(false);
                    InFlux.ViewModels.AppViewModel.Viewport.RemoveLabel(RegionLabel, false);
                    // Each simulation rechecks its geometry and porous regions after removal, so
                    // none keeps a reference to the removed region.
                    CFDProject.CurrentCFDProject.AllSimulations.ToList().ForEach(w => w.CheckGeometryAndPorousRegions());
                    AppViewModel.InvalidateViewport();
                    InFlux.Project.Current.NotifyDisplayObjectsChanged();
                }
            }
        }

        /// <summary>
        /// Re-renders the region and rebuilds the loss caches, then hides the preview label left by
        /// Preview.
        /// </summary>
        internal void Regen(object param)
        {
            RefreshEntities();
            CalcLossCoefficientParameters();

            if (PreviewLabel != null)
            {
                PreviewLabel.Visible = false;
            }
        }

        internal void RefreshEntities()
        {
            // The viewport is changed only on the UI thread. Old entities must be removed before
            // the list is replaced, otherwise the previous list would stay in the viewport.
            InsightApp.InUIThread(() =>
            {
                RemoveEntities(false);
                Entities = GenerateEntities(Color);
                AddEntities();
            });

        }

        internal void AddEntities(bool invalidate = true)
        {
            // Hidden regions keep no entities in the viewport, so adding or removing them is
            // skipped; Visible adds or removes them itself when toggled.
            if (Visible)
            {
                InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, true, invalidate);
            }
        }

        internal void RemoveEntities(bool invalidate = true)
        {
            if (Visible)
            {
                InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, false, invalidate);
            }
        }

        /// <summary>
        /// The list holds the Boundary mesh itself, not a copy, so the colour and colour method are
        /// set on the shared mesh; without a boundary the list is empty.
        /// </summary>
        internal List<Entity> GenerateEntities(Color color)
        {
            List<Entity> entities = new List<Entity>();

            if (Boundary != null)
            {
                entities.Add(Boundary);
            }

            entities.ForEach(e =>
            {
                e.ColorMethod = colorMethodType.byLayer;
                e.Color = color;
            });

            return entities;
        }

        [Browsable(false)]
        internal Layer Layer
        {
            // Region entities are placed on the viewport's monitors layer.
            get { return InFlux.ViewModels.AppViewModel.Viewport.MonitorsLayer; }
        }

        internal InsightMesh Boundary { get; set; }

        internal Point3D LabelAnchorPoint { get; set; }

        [Category("Information")]
        [DisplayName("Volume Porosity")]
        [Description("The volume porosity of the region (1 = fully open, 0 = fully blocked).")]
        [ReadOnly(true)]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        public double Porosity
        {
            get { return porosity; }
            set
            {
                // Ignored while a started simulation depends on the region, so running results
                // stay consistent with their inputs.
                if (!InUse)
                {
                    porosity = value;
                    NotifyChanged("Porosity");
                    CalcLossCoefficientParameters();
                }
            }
        }

        [Category("Information")]
        [DisplayName("Area Porosity")]
        [Description("The area porosity of the region (1 = fully open, 0 = fully blocked).")]
        [ReadOnly(true)]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public Vector3F AreaPorosity
        {
            get { return areaPorosity; }
            set
            {
                // Unlike Porosity, this setter applies even while the region is in use.
                areaPorosity = value;
                NotifyChanged("AreaPorosity");
                CalcLossCoefficientParameters();
            }
        }
        [Category("Information")]
        [DisplayName("Override Geometry")]
        [Description("If true, the geometry contained in the porous region is disregarded.")]
        [ReadOnly(true)]
        public bool OverrideGeometry
        {
            get { return overrideGeometry; }
            set
            {
                overrideGeometry = value;
                NotifyChanged("OverrideGeometry");
            }
        }

        #endregion

        #region IAnalysisObject

        [Category("Information")]
        [Description("The name of the porous region.")]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyChanged("Name");
                // The region label's text follows the name; during construction the label does not
                // exist yet, so only the field changes.
                if (RegionLabel != null)
                {
                    RegionLabel.Text = Name;
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Appearance")]
        [Description("The visibility of the region in the main window.")]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Skips only when the region is hidden and is set hidden again; setting it visible
                // always adds the entities and refreshes the label.
                if (!(!visible & !value))
                {
                    visible = value;

                    if (InFlux.ViewModels.AppViewModel.Viewport != null)
                    {
                        InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(Entities, Layer, visible);
                    }

                    if (!visible)
                    {
                        if (RegionLabel != null)
                        {
                            RegionLabel.Visible = false;
                        }
                    }
                    else
                    {
                        if (RegionLabel != null)
                        {
                            // When shown, the label's visibility follows LabelVisible rather than
                            // being forced on.
                            RegionLabel.Visible = LabelVisible;
                        }
                    }

                    NotifyChanged("Visible");
                    AppViewModel.InvalidateViewport(false);
                }
            }
        }

        [Category("Solution")]
        [DisplayName("Porosity Model")]
        [ReadOnly(true)]
        public PorosityDragModel PorosityModel
        {
            get { return porosityModel; }
            set { porosityModel = value; }
        }

        [Browsable(false)]
        internal List<Entity> Entities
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

        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("The color of the porous region.")]
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                // Entities can be null after deserialization, so recolouring is skipped until they
                // are rebuilt.
                if (Entities != null)
                {
                    foreach (Entity e in Entities)
                    {
                        e.Color = color;
                    }
                }
                AppViewModel.InvalidateViewport(false);
                NotifyChanged("Color");
            }
        }

        [Browsable(false)]
        internal LeaderAndText RegionLabel { get; set; }

        [Browsable(false)]
        internal LeaderAndText PreviewLabel { get; set; }

        [Category("Appearance")]
        [DisplayName("Show Label")]
        [Description("Sets whether the label is shown for the region. Visible must be set to True for this to have an effect.")]
        public bool LabelVisible
        {
            get { return labelVisible; }
            set
            {
                labelVisible = value;
                if (InFlux.ViewModels.AppViewModel.Viewport != null)
                {
                    // The label is displayed only when both this flag and the region's visibility
                    // are true.
                    InFlux.ViewModels.AppViewModel.Viewport.SetLabelVisibility(RegionLabel, value && visible);
                }
                NotifyChanged("LabelVisible");
            }
        }

        [Browsable(false)]
        public bool Highlighted
        {
            get { return highlighted; }
            set
            {
                highlighted = value;
                if (Entities != null)
                {
                    // A highlight keeps the region colour's alpha but takes its RGB from the
                    // project's auto-highlight colour; turning it off restores Color.
                    Entities.ForEach(e => e.Color = highlighted ? Color.FromArgb(Color.A, CFDProject.CurrentCFDProject.ProjectSettings.AutoHighlightColor) : Color);
                }
                NotifyChanged("Highlighted");
                AppViewModel.InvalidateViewport(false);
            }
        }

        [Browsable(false)]
        public StickyNoteCollection StickyNotes
        {
            get { return stickyNotes; }
            set
            {
                stickyNotes = value;
                NotifyChanged("StickyNotes");
            }
        }

        #endregion


        #region IUpToDate
        [Browsable(false)]
        public bool IsUpToDate { get { return true; } set { } }
        #endregion

        [Browsable(false)]
        internal bool InProject
        {
            get
            {
                // Membership is judged by reference in the current project's region list.
                return CFDProject.CurrentCFDProject.PorousRegions != null &&
                       CFDProject.CurrentCFDProject.PorousRegions.Contains(this);
            }
        }

        [Browsable(false)]
        public System.Windows.Input.ICommand RemoveCommand
        {
            // A new command object is created on each access; the same holds for the commands
            // below.
            get { return new DelegateCommand(Remove); }
        }

        [Browsable(false)]
        public System.Windows.Input.ICommand RegenCommand
        {
            get { return new DelegateCommand(Regen); }
        }

        [Browsable(false)]
        public System.Windows.Input.ICommand LookAtCommand
        {
            get { return new DelegateCommand(LookAt); }
        }

        [Browsable(false)]
        public System.Windows.Input.ICommand ToggleLabelCommand
        {
            get { return new DelegateCommand(ToggleLabel); }
        }

        [Browsable(false)]
        public bool InUse
        {
            get
            {
                if (InProject)
                {
                    // In use means at least one linked simulation has started; a region outside
                    // the project is never in use.
                    return LinkedSimulations.Count(w => w.HasStarted) > 0;
                }
                return false;
            }
        }

        [Browsable(false)]
        internal List<CFDSimulationWrapper> LinkedSimulations
        {
            get
            {
                // Recomputed on every access by scanning all simulations of the current project.
                return CFDProject.CurrentCFDProject.AllSimulations.Where(s => s.ContainsPorousRegion(this)).ToList();
            }
        }

        #region Called by Fields

        /// <summary>
        /// Runs after the formatter restores fields. The label is created from the boundary's
        /// centroid if none was saved, so Boundary must be non-null then. Null sticky notes and
        /// area porosity are reset to defaults before the caches are rebuilt.
        /// </summary>
        public virtual void OnDeserialization(object sender)
        {
            // The label work is queued on the UI thread, so it may finish after the lines below.
            InsightApp.InUIThread(() =>
            {
                if (RegionLabel == null)
                {
                    RegionLabel = ProjectOptions.DefaultLabel(Boundary.GetCentroid(), Name, true, false);
                }

                RegionLabel.Fill = true;
                RegionLabel.FillColor = Color.FromArgb(220, Color.White);
            });

            if (StickyNotes == null) {
                StickyNotes = new StickyNoteCollection();
            }

            if (AreaPorosity == null)
            {
                AreaPorosity = new Vector3F(1f, 1f, 1f);
            }

            CalcLossCoefficientParameters();
        }

        #endregion

        #region Called by Commands

        private void ToggleLabel(object obj)
        {
            LabelVisible = !LabelVisible;
        }

        #endregion

        #region In Interfaces

        /// <summary>
        /// Translation and rotation both go through Transform, which updates the boundary,
        /// entities, labels and caches.
        /// </summary>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            Translation tran = new Translation(dx, dy, dz);
            this.Transform(tran, update);
        }

        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            Rotation rot = new Rotation(angle, axis, center);
            this.Transform(rot, update);
        }

        public object AddDeepCloneToProject()
        {
            // The clone gets a name unique among the project's regions. CompleteDeserialization
            // then rebuilds the entities and label, which a deep clone does not carry.
            PorousRegion c = Utilities.DeepClone(this);
            c.Name = Utilities.MakeNameUnique(c.Name, CFDProject.CurrentCFDProject.PorousRegions.Select(mp => mp.Name).ToList(), true);
            c.CompleteDeserialization();
            CFDProject.CurrentCFDProject.PorousRegions.Add(c);
            // The change is raised through this region's PropertyChanged handlers, with the
            // project as sender and "PorousRegions" as the property.
            NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "PorousRegions");
            return c;
        }

        #endregion

        /// <summary>
        /// Order matters: the mesh is moved first, then entities and label anchors follow it, then
        /// the property grid is refreshed, then Regen rebuilds entities and caches.
        /// </summary>
        internal virtual void Transform(Transformation xform, bool fullUpdate = false)
        {
            if (Boundary != null) {
                Boundary.TransformBy(xform);
            }

            HandleChangeToBoundary();

            RenderingViewModel.Current.ReassertItemInPropertyGrid(this);

            Regen(null);
        }

        public void Highlight(bool on, bool othersOff = true)
        {
            // Other objects are unhighlighted only when switching this one on with othersOff set.
            if (on && othersOff)
            {
                CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);
            }
            Highlighted = on;
        }

        private void LookAt(object obj)
        {
            // The camera targets the label anchor, the boundary's centroid, and copies the current
            // camera's rotation, projection mode, focal length and zoom.
            ViewCamera cam = new ViewCamera(this.Name + " cam", false, LabelAnchorPoint, 10, InFlux.ViewModels.AppViewModel.Viewport.Camera.Rotation,
                                            InFlux.ViewModels.AppViewModel.Viewport.Camera.ProjectionMode, InFlux.ViewModels.AppViewModel.Viewport.Camera.FocalLength,
                                            InFlux.ViewModels.AppViewModel.Viewport.Camera.ZoomFactor, true);
            InFlux.Project.Current.SelectedCamera = cam;
        }

        internal virtual List<Point3D> GetPickPoints()
        {
            return new List<Point3D>();
        }

        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Uses the simulation's own octree unless another is given; with externalOnly, only nodes
        /// flagged IsExternal are tested.
        /// </summary>
        internal List<CFDNode> GetContainedNodes(CFDSimulationWrapper wrapper, CFDOctree dataOctree = null, bool externalOnly = true)
        {
            if (dataOctree == null) {
                dataOctree = wrapper.Simulation.Octree;
            }

            return dataOctree.AllNodes.Where(n => (!externalOnly || n.IsExternal) && ContainsNode(n, wrapper.DomainAngleFromX)).ToList();
        }

        internal bool ContainsNode(CFDNode n, double angleFromX)
        {
            return ContainsPoint(n.Position, angleFromX);
        }

        /// <summary>
        /// Takes octree coordinates and an angle in degrees, converts the angle to radians and maps
        /// the point to global coordinates before the mesh test.
        /// </summary>
        internal bool ContainsPoint(Point3F pOctree, double angleFromX)
        {
            // With no boundary, or a boundary with no triangles, nothing is contained.
            if (Boundary != null && Boundary.Triangles.Length > 0)
            {
                (double xGlobal, double yGlobal, double zGlobal) = Utilities.FromOctreeToGlobalT(pOctree.X, pOctree.Y, pOctree.Z, Utilities.deg2rad(angleFromX));

                return ContainsPoint(xGlobal, yGlobal, zGlobal);
            }
            else
            {
                return false;
            }
        }

        internal bool ContainsPoint(Point3F pGlobal)
        {
            return ContainsPoint(pGlobal.X, pGlobal.Y, pGlobal.Z);
        }

        internal virtual bool ContainsPoint(double x, double y, double z)
        {
            if (Boundary != null && Boundary.Triangles.Length > 0)
            {
                return Boundary.IsPointInside(new Point3D(x, y, z));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Total overlap along one axis is the sum of the overlaps toward the minus and plus
        /// neighbours.
        /// </summary>
        internal float StencilOverlapLength(CFDNode n, int direction, CFDOctree octree)
        {
            return StencilOverlapLength(n, direction, true, octree) + StencilOverlapLength(n, direction, false, octree);
        }

        /// <summary>
        /// When the neighbour is inside the region, the whole stencil length counts. Otherwise a
        /// segment is cast from this node to the neighbour, and the first intersection value is
        /// used as a fraction of it: a stencil length of 0.4 hit at 0.25 gives 0.1. No hit gives 0.
        /// </summary>
        internal virtual float StencilOverlapLength(CFDNode n, int direction, bool plus, CFDOctree octree)
        {
            float olLength = 0;

            CFDNode neighbour = n.Stencil.GetNode(direction, plus);

            if (ContainsNode(neighbour, octree.Settings.AngleFromX))
            {
                olLength = n.Stencil.GetLength(direction, plus);
            }
            else
            {
                Point3D origin = octree.FromOctreeToGlobal(n.X, n.Y, n.Z);
                Vector3D dir = octree.FromOctreeToGlobal(neighbour.X, neighbour.Y, neighbour.Z) - origin;
                var intersections = Boundary.LineTriangleIntersection(origin, dir, 1, false, true, false, false, false);

                if (intersections.Count > 0)
                {
                    olLength = (float)intersections[0] * n.Stencil.GetLength(direction, plus);
                }
            }
            return olLength;
        }

        internal virtual BoundingBox GetBoundingBox(CFDOctree octree)
        {
            // The bounding box is built from the boundary vertices mapped into octree coordinates.
            return new BoundingBox(Boundary.Vertices.Select(v => octree.FromGlobalToOctree(v)).ToList());
        }

        /// <summary>
        /// The base region expands to itself; the method is virtual, so a derived type can return
        /// several regions instead.
        /// </summary>
        internal virtual List<PorousRegion> Expand()
        {
            return new List<PorousRegion>() { this };
        }

        /// <summary>
        /// Flattens each region's expansion; a null list gives an empty result.
        /// </summary>
        internal static List<PorousRegion> ExpandAll(List<PorousRegion> regions)
        {
            if (regions == null)
            {
                return new List<PorousRegion>();
            }
            return regions.SelectMany(r => r.Expand()).ToList();
        }

        #region Helpers

        internal virtual void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        /// <summary>
        /// Rebuilds the unserialized viewport entities and re-anchors the label at the boundary
        /// centroid. The existing label's text and offset are reused, so RegionLabel must already
        /// exist; the label shows only if Visible and LabelVisible are both true.
        /// </summary>
        internal virtual void CompleteDeserialization()
        {
            Entities = GenerateEntities(Color);
            AddEntities();
            LabelAnchorPoint = Boundary != null ? Boundary.GetCentroid() : new Point3D();
            RegionLabel = ProjectOptions.DefaultLabel(LabelAnchorPoint, RegionLabel.Text, RegionLabel.Offset, true, Visible && LabelVisible);
        }

        internal void HandleChangeToBoundary()
        {
            // Regions in the project get their viewport entities swapped; others only regenerate
            // the list without touching the viewport.
            if (InProject)
            {
                RefreshEntities();
            }
            else
            {
                Entities = GenerateEntities(Color);
            }
            LabelAnchorPoint = Boundary != null ? Boundary.GetCentroid() : new Point3D();
            if (RegionLabel != null)
            {
                RegionLabel.AnchorPoint = LabelAnchorPoint;
            }
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = LabelAnchorPoint;
            }

            // Raised after the labels have moved, with null event arguments.
            BoundaryChanged?.Invoke(this, null);
        }
        #endregion
    }
}

/*
 * Represents a triangle mesh in the CFD project that collects heat data, and keeps its viewport
 * entities and three labels (monitor, preview, info) anchored to the mesh's first point. Labels
 * are re-anchored when the mesh is assigned or transformed, and retexted when the name changes.
 * GetSurfaceData searches a geometry octree for wall boundary nodes lying within a tolerance of
 * the mesh. For fire simulations it then casts radiation from voxel centres onto overlapping
 * triangles; for all simulations it adds convection from each triangle's nodes and returns six
 * totals. Solar load is computed separately from upward-facing normals. After deserialization,
 * CompleteDeserialization or AddAllEntitiesAfterDeserialization must rebuild entities and labels,
 * because the info label is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using InFlux;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.CFD;
using Insight.Maths;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.ViewModels;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using System.ComponentModel;
using System.Drawing;

namespace Insight.CFD.PostProcessing
{
    [Serializable]
    [DisplayName("MonitorSurface")]
    public class MonitorSurface : Monitor, INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback, ITranslate, IRotate, ICopy, IHighlight, IInfoLabel
    {
        /// <summary>
        /// Event subscribers are kept out of the serialized state.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static, so one handler sees every surface; HandleChangeToPoint raises it with the
        /// surface as sender and null args, and only for surfaces already in the project.
        /// </summary>
        [field: NonSerialized]
        public static event EventHandler SurfaceChanged;

        private InsightMesh surface;
        /// <summary>
        /// Read once by the constructor to set the initial Color.
        /// </summary>
        private Color color = Color.Chartreuse;

        /// <summary>
        /// Matches the constructor's default; it scales both the radiation intensity in
        /// GetSurfaceData and the solar load.
        /// </summary>
        private double emissivity = 0.8;

        [NonSerialized]
        internal bool infoLabelVisible = false;

        [NonSerialized]
        private devDept.Eyeshot.Labels.LeaderAndText infoLabel;

        // Properties:
        #region Properties

        // This is the name property as visible to the user.
        [Category("Information")]
        [Description("The name of the monitor surface.")]
        public override string Name
        {
            get => name;
            set
            {
                // The backing field is written first so that the notification, the monitor label
                // text and the info text all read the new name.
                name = value;

                NotifyChanged("Name");
                if (MonitorLabel != null)
                {
                    MonitorLabel.Text = Name;
                    AppViewModel.InvalidateViewport();
                }
                UpdateInfoText();
            }
        }

        [Category("Information")]
        [Description("The surface area of the monitor surface.")]
        [DisplayName("Surface Area")]
        public Area SurfaceArea => new Area(Surface == null ? 0 : Surface.TotalArea());

        [Category("Information")]
        [Description("The emissivity of the material associated with the monitor surface.")]
        [DisplayName("Emissivity")]
        [ReadOnly(true)]
        public double Emissivity
        {
            get => emissivity;
            set
            {
                emissivity = value;
                NotifyChanged("Emissivity");
            }
        }

        [Browsable(false)]
        public InsightMesh Surface
        {
            get => surface;
            set
            {
                // Assigning a new mesh moves every label to the new anchor point and raises
                // SurfaceArea and SurfaceChanged notifications through HandleChangeToPoint.
                surface = value;
                HandleChangeToPoint();
            }
        }

        [Browsable(false)]
        public override MonitorPurpose Purpose { get => MonitorPurpose.DataCollection; set { } }

        [Browsable(false)]
        public bool InfoLabelVisible
        {
            get => infoLabelVisible;
            set
            {
                infoLabelVisible = value;
                // The label is shown only if the surface itself is also Visible; without a
                // viewport the flag is stored but nothing is drawn.
                if (InFlux.ViewModels.AppViewModel.Viewport != null)
                    InFlux.ViewModels.AppViewModel.Viewport.SetLabelVisibility(InfoLabel, value && Visible, true);
            }
        }

        [Browsable(false)]
        public devDept.Eyeshot.Labels.LeaderAndText InfoLabel
        {
            get => infoLabel;
            set => infoLabel = value;
        }

        [Browsable(false)]
        public List<LengthPoint3D> HoverPoints
        {
            get
            {
                // Returns an empty list rather than null when there is no mesh.
                if (Surface == null || Surface.Vertices == null)
                    return new List<LengthPoint3D>();

                return Surface.Vertices.Select(v => new LengthPoint3D(v)).ToList();
            }
        }

        [Browsable(false)]
        public Point3D AnchorPoint => (Surface == null) ? Point3D.Origin : Surface.FirstPoint();

        /// <summary>
        /// Depends on membership in the current project's list; Remove and the SurfaceChanged event
        /// both check it.
        /// </summary>
        [Browsable(false)]
        internal override bool InProject => CFDProject.CurrentCFDProject.MonitorSurfaces != null && CFDProject.CurrentCFDProject.MonitorSurfaces.Contains(this);

        #endregion // Monitor properties

        #region Constructors
        internal MonitorSurface() { }

        /// <summary>
        /// Passes another.Surface itself, so the copy stores the same mesh reference as the
        /// original.
        /// </summary>
        internal MonitorSurface(MonitorSurface another)
            : this(another.Surface, another.Emissivity, another.Name, another.Group) { }

        internal MonitorSurface(InsightMesh surface, double e = .8, string name = null, MonitorGroup group = null)
        {
            // Initializations
            Color = color;
            // The default name numbers from the current count plus one in two digits: with 4
            // surfaces the new one is "Monitor Surface 05". At this point Surface is still null,
            // so any label created here starts at the origin until Surface is assigned below.
            Name = name == null ? "Monitor Surface " + (CFDProject.CurrentCFDProject.MonitorSurfaces.Count + 1).ToString("00") : name;
            InstantiateLabels();
            HandleChangeToPoint();

            // Setup
            this.Surface = surface;
            this.Emissivity = e;
            this.Group = group;
            // Entities are generated only after Surface is set, because GenerateEntities returns
            // an empty list without a valid mesh.
            Entities = GenerateEntities(EntityColor);
            Visible = false;
            IsUpToDate = true;
            // Replaces any info label the Name setter may have created while Surface was still
            // null.
            CreateInfoLabel();
            AppViewModel.InvalidateViewport();
        }

        #endregion // Constructors

        #region Methods

        #region Abstracts

        internal override void AddToContainer()
        {
            // Unlike RemoveFromContainer, this also writes to the database; Remove calls
            // DeleteFromDb separately.
            CFDProject.CurrentCFDProject.MonitorSurfaces.Add(this);
            AddToDb();
        }

        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.MonitorSurfaces.Remove(this);
        }

        #endregion // Abstracts

        internal override void InstantiateLabels()
        {
            MonitorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(AnchorPoint), Name);
        }

        internal override void CreatePreviewLabel()
        {
            PreviewLabel = ProjectOptions.DefaultLabel(AnchorPoint, "Preview: Monitor Surface");
        }

        public void Preview()
        {
            // Preview entities are drawn red on the preview layer; the preview label exists only
            // after CreatePreviewLabel has run.
            var previewEntities = GenerateEntities(Color.Red);
            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(previewEntities, InFlux.ViewModels.AppViewModel.Viewport.PreviewLayer, true);

            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = AnchorPoint;
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport();
        }

        // IAnalysisObject interface:
        public override void Remove(object param)
        {
            // Does nothing for a surface that is not in the current project. Otherwise it removes
            // the surface from the list and database, then clears its entities and label and
            // refreshes the displays.
            if (InProject)
            {
                RemoveFromContainer();
                DeleteFromDb();
                RemoveEntities();
                MonitorGroup.NotifyGroupChanged();
                InFlux.ViewModels.AppViewModel.Viewport.RemoveLabel(MonitorLabel);
                Monitor.UpdateActiveWindows(this, false);
                AppViewModel.InvalidateViewport();
                InFlux.Project.Current.NotifyDisplayObjectsChanged();
            }
        }

        internal bool HasValidSurface()
        {
            // All five checks must pass; GetPickPoints, GenerateEntities and GetNodesOnSurface
            // return empty results when they fail.
            return Surface != null && Surface.Vertices != null && Surface.Triangles != null && Surface.Vertices.Length > 0 && Surface.Triangles.Length > 0;
        }

        internal override List<Point3D> GetPickPoints()
        {
            if (!HasValidSurface())
                return new List<Point3D>();

            return Surface.Vertices.ToList();
        }

        internal override List<Entity> GenerateEntities(Color color)
        {
            var entityList = new List<Entity>();
            if (HasValidSurface())
            {
                // A deep clone is drawn so that the expansion and colour change never alter
                // Surface itself.
                var clone = surface.DeepClone();
                clone.Expand(0.003);
                entityList.Add(clone);
                clone.Color = color;
                clone.ColorMethod = colorMethodType.byLayer;
            }
            return entityList;
        }

        // When the monitor's anchor point gets changed by other methods -> update it here.
        public override void HandleChangeToPoint()
        {
            // Each label is re-anchored only if it exists, so this is safe to call from the
            // constructor before any label is created.
            base.HandleChangeToPoint();

            if (MonitorLabel != null)
                MonitorLabel.AnchorPoint = AnchorPoint;

            if (PreviewLabel != null)
                PreviewLabel.AnchorPoint = AnchorPoint;

            if (InfoLabel != null)
            {
                InfoLabel.AnchorPoint = AnchorPoint;
                UpdateInfoText();
            }

            NotifyPropertyChanged.Raise(PropertyChanged, this, "SurfaceArea");

            if (InProject)
                SurfaceChanged?.Invoke(this, null);
        }

        internal GeometryOctree GetOctree(CFDSimulationWrapper wrapper, double eps = double.PositiveInfinity)
        {
            var (minPoint, maxPoint) = GetBoundingPoints(wrapper, eps);
            // The octree is bounded by the mesh's box padded by eps on every side.
            return new GeometryOctree(Surface, 5, 10, int.MaxValue, 0.1, minPoint, maxPoint);
        }

        internal (Point3D minPoint, Point3D maxPoint) GetBoundingPoints(CFDSimulationWrapper wrapper, double eps = double.PositiveInfinity)
        {
            // PositiveInfinity means no eps was given, so 1% of the neck tolerance is used; with a
            // tolerance of 0.5 the box grows by 0.005 on each side.
            if (eps == double.PositiveInfinity)
                eps = wrapper.OctreeSettings.NeckTolerance * 0.01;

            var scaleFactor = new Vector3D(1.0, 1.0, 1.0) * eps;
            var minPoint = Surface.BoxMin - scaleFactor;
            var maxPoint = Surface.BoxMax + scaleFactor;

            return (minPoint, maxPoint);
        }

        internal List<BoundaryNode> GetNodesOnSurface(CFDSimulationWrapper wrapper, CFDOctree dataOctree, double eps)
        {
            var nodesOnSurface = new List<BoundaryNode>();

            if (HasValidSurface())
            {
                var surfaceOctree = GetOctree(wrapper, eps);

                // Passed as is to the octree's own transform, whereas GetNodesOnTriangle first
                // converts it with deg2rad for the utility version.
                var angle = wrapper.DomainAngleFromX;
                // Boundary conditions come from the simulation when dataOctree is its main octree,
                // otherwise from the octree itself; with none, the result is an empty list.
                var bcs = dataOctree == wrapper.Simulation.Octree ? wrapper.Simulation.BoundaryConditions : dataOctree.BoundaryConditions;
                if (bcs == null) return nodesOnSurface;

                // Only nodes of Wall boundary conditions are candidates.
                var walls = bcs.Where(b => b is Wall);
                var allNodes = walls.SelectMany(w => w.BoundaryNodes);

                foreach (var boundaryNode in allNodes)
                {
                    // Get global coordinates of the boundary node
                    var (xb, yb, zb) = dataOctree.FromOctreeToGlobalTF(boundaryNode.Node.Position.X, boundaryNode.Node.Position.Y, boundaryNode.Node.Position.Z, angle);
                    var xg = (float)xb;
                    var yg = (float)yb;
                    var zg = (float)zb;
                    // The lookup uses float coordinates; nodes outside the surface octree or in
                    // voxels holding no triangles are skipped.
                    var voxel = surfaceOctree.GetContainingVoxel(xg, yg, zg);

                    if (voxel == null || voxel.ContainedObjects.Count <= 0)
                        continue;

                    // A node is kept if any triangle in its voxel lies within eps, so each node is
                    // added at most once.
                    if (voxel.ContainedObjects.Any(t => t.DistanceToPoint((double)xg, (double)yg, (double)zg) < eps))
                        nodesOnSurface.Add(boundaryNode);
                }
            }

            return nodesOnSurface;
        }

        internal List<BoundaryNode> GetNodesOnTriangle(CFDSimulationWrapper wrapper, InsightTriangle t, List<BoundaryNode> surfaceNodes, double eps)
        {
            // Filters nodes already found on the surface down to those near one triangle; a node
            // near a shared edge can match several triangles.
            var angle = Common.Utilities.deg2rad(wrapper.DomainAngleFromX);

            return surfaceNodes.Where(bn =>
            {
                var (xg, yg, zg) = Common.Utilities.FromOctreeToGlobalTF(bn.Node.Position.X, bn.Node.Position.Y, bn.Node.Position.Z, angle);
                return t.DistanceToPoint((double)xg, (double)yg, (double)zg) < eps;
            }).ToList();
        }

        internal double[] GetSurfaceData(CFDSimulationWrapper wrapper, CFDOctree dataOctree, float time)
        {
            var totalHeatFlow = 0.0;
            var radiationHeatFlow = 0.0;
            var convectionHeatFlow = 0.0;
            var averageHeatFlux = 0.0;
            var maxHeatFlux = 0.0;
            var averageTemp = 0.0;
            // 10% of the neck tolerance; the same eps both pads the octree bounds and sets the
            // distance test.
            var eps = wrapper.OctreeSettings.NeckTolerance * 0.1;

            var boundaryNodes = GetNodesOnSurface(wrapper, dataOctree, eps);

            // Takes the highest node temperature, not a mean; with no nodes it falls back to the
            // ambient temperature.
            averageTemp = boundaryNodes.Count > 0 ? boundaryNodes.Max(n => n.Node.T.Value) : wrapper.AmbientTemperature.Value;

            // For non-fire simulations this block is skipped and radiation stays zero.
            var fireWrapper = wrapper as FireSimulation; // could be null for SteadySimulation
            if (fireWrapper != null)
            {
                // Degrees to radians for FromGlobalToOctree below.
                var angle = wrapper.DomainAngleFromX * Math.PI / 180;

                // Create copy of geometry with rotated coordinates to compare to the octree
                var radOctree = fireWrapper.GetRadiationOctree(dataOctree, time);
                var undividedVoxels = radOctree.GetUndividedVoxels();
                // The vertices are moved into the octree frame so that the triangles can be
                // compared directly with radiation voxels; RegenMesh follows because the vertices
                // were edited in place.
                var clone = Surface.DeepClone();
                for (int i = 0; i < clone.Vertices.Length; i++)
                    clone.Vertices[i] = Common.Utilities.FromGlobalToOctree(Surface.Vertices[i], angle);
                clone.RegenMesh();
                var surfaceOctree = new InsightMeshOctree(clone, 4, 4);
                var surfaceUndividedVoxels = surfaceOctree.GetUndividedVoxels();

                // Calc the RE intensity on the clone surface.
                var (xf, yf, zf) = radOctree.GetFocalPoint();
                var nRays = 256;
                var sphere = new RadiationSphere(new Point3F(0, 0, 0), wrapper.Simulation, radOctree, nRays, 1000) { IgnoreWallInHostVoxel = true };

                // Cycle through the voxels that contain part of the geometry
                var overlap = 0.0;
                // Only radiation voxels that overlap the surface octree's root box are visited.
                foreach (var voxel in undividedVoxels.Where(v => surfaceOctree.Voxel.OverlappingBoxVolume(v.MinPoint, v.MaxPoint) > 0).ToList())
                {
                    var minPoint = voxel.MinPoint;
                    var maxPoint = voxel.MaxPoint;
                    // A triangle can sit in several surface voxels, so Distinct removes repeats
                    // before the exact overlap test on the next line.
                    var nearbyTriangles = surfaceUndividedVoxels.Where(v => v.OverlappingBoxVolume(minPoint, maxPoint) > 0) // get voxels that overlap the current octree voxel
                                                                .ToList()
                                                                .SelectMany(v => v.ContainedObjects) // select the triangles in those voxels
                                                                .Distinct() // remove duplicates
                                                                .ToList();
                    nearbyTriangles = nearbyTriangles.Where(t => voxel.OctreeTriangleOverlap(t)).ToList();

                    if (nearbyTriangles.Count > 0)
                    {
                        // The sphere is placed at the voxel centre and aimed at the focal point,
                        // and its intensity is computed once per voxel and reused for every
                        // triangle in that voxel.
                        var (XX, YY, ZZ) = voxel.GetCenterPointF();
                        sphere.SetLocation(XX, YY, ZZ);
                        sphere.SetFocalPoint(xf, yf, zf);
                        sphere.CalcIntensity(true);
                        // Node positions are compared in the octree frame, the same frame as the
                        // cloned triangles.
                        var nodesInVoxel = boundaryNodes.Where(bn => voxel.ContainsPoint(bn.Node.Position)).ToList();
                        foreach (var t in nearbyTriangles)
                        {
                            // Each triangle uses its own normal, so faces within one voxel can
                            // receive different intensities.
                            var intensity = Emissivity * sphere.CalcSurfaceIntensity(t.GetNormalT(true));
                            overlap = voxel.OverlappingArea(t);
                            // Only the part of the triangle inside this voxel counts: an overlap
                            // of 2 with intensity 5000 adds 2 × 0.001 × 5000 = 10.
                            radiationHeatFlow += overlap * 0.001 * intensity; // [kW] = [kW/m2] * [m2]
                            var nodesOnTriangle = nodesInVoxel.Where(bn => t.DistanceToPoint(bn.Node.Position) < eps).ToList();
                            // Gin is overwritten per triangle, so a node near two triangles keeps
                            // the last triangle's intensity; maxHeatFlux below reads Gin.
                            nodesOnTriangle.ForEach(n => n.Gin = (float)intensity);
                        }
                    }
                }
            }

            // Need to make sure the wall files are saved for reporting elsewhere.
            var walls = (dataOctree == wrapper.Simulation.Octree ? wrapper.Simulation.BoundaryConditions : dataOctree.BoundaryConditions).Where(bc => bc is Wall).ToList();
            walls.ForEach(bc => (bc as Wall).SetWallValues());

            List<BoundaryNode> nodesOnT;
            // Adds area × 0.001 × the mean of -qWall clamped at zero: with area 3 and node qWall
            // values -200 and 100, the clamped values are 200 and 0, so 3 × 0.001 × 100 = 0.3 is
            // added.
            foreach (InsightTriangle t in Surface.Triangles)
            {
                nodesOnT = GetNodesOnTriangle(wrapper, t, boundaryNodes, eps);
                if (nodesOnT.Count > 0)
                    convectionHeatFlow += t.Area() * 0.001 * nodesOnT.Average(bn => Math.Max(-bn.qWall, 0)); // in kW
            }

            // answers
            totalHeatFlow = radiationHeatFlow + convectionHeatFlow;
            // With zero surface area, double division gives infinity or NaN rather than throwing.
            averageHeatFlux = totalHeatFlow / SurfaceArea.Value; // this is in kW/m2
            // The node maximum of clamped convective flux plus Gin, scaled by 0.001; Gin only
            // changes here for fire simulations.
            maxHeatFlux = boundaryNodes.Count > 0 ? 0.001 * boundaryNodes.Max(bn => Math.Max(-bn.qWall, 0) + bn.Gin) : 0.0;

            // Exit and return variables
            return new double[6] { totalHeatFlow, radiationHeatFlow, convectionHeatFlow, averageHeatFlux, maxHeatFlux, averageTemp };
        }

        internal double SolarTotalHeatFlux()
        {
            var solarIntensity = CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity;
            var totalSolarHeatFlow = 0.0;
            // Zero or negative intensity gives zero load.
            if (solarIntensity > 0)
            {
                foreach (var t in Surface.Triangles)
                {
                    var (xBar, yBar, zBar) = ((InsightTriangle)t).GetNormalT(false);
                    // Only triangles whose normal points upward take solar load. The unscaled normal
                    // is twice the triangle's area, so half its z part is the area seen from above.
                    if (zBar > 0) // only the direct beam that is facing the sun, not the entire building to avoid r^2 errors
                        totalSolarHeatFlow += 0.5 * zBar * Emissivity * 0.001 * solarIntensity; // [kW/m2] * [m2]
                }
            }

            return totalSolarHeatFlow;
        }


        internal double SolarAverageHeatFlux()
        {
            // Returns 0 instead of dividing by zero or a negative area.
            if (SurfaceArea.Value <= 0) return 0;
            return SolarTotalHeatFlux() / SurfaceArea.Value;
        }

        internal void CreateInfoLabel()
        {
            // Always builds a new label, replacing any existing one; it sits at offset (-30, 0),
            // aligned top-right, in bold white on translucent black, and cannot be selected.
            InfoLabel = ProjectOptions.DefaultLabel(AnchorPoint, GetInfoString(), new Vector2D(-30, 0));
            InfoLabel.Color = Color.White;
            InfoLabel.FillColor = Color.FromArgb(150, Color.Black);
            InfoLabel.Font = new Font(InfoLabel.Font, FontStyle.Bold);
            InfoLabel.Alignment = System.Drawing.ContentAlignment.TopRight;
            InfoLabel.Selectable = false;
        }

        internal void UpdateInfoText()
        {
            // Creates the label lazily, so callers need not know whether it exists yet.
            if (InfoLabel == null)
                CreateInfoLabel();
            else
                InfoLabel.Text = GetInfoString();
        }

        internal void SetName(string newName)
        {
            // Writes the field directly, skipping the Name setter's notification and label
            // updates.
            name = newName; // DO NOT remove this
        }

        internal string GetInfoString()
        {
            // The info text is the name alone.
            return Name;
        }

        internal override void CompleteDeserialization()
        {
            // Also used for deep clones in AddDeepCloneToProject.
            Entities = GenerateEntities(EntityColor);
            AddEntities();
            // A label is created first if none exists, because its text and offset are copied into
            // the fresh label below.
            if (MonitorLabel == null)
                InstantiateLabels();
            CreateInfoLabel();
            // The label is rebuilt so that it sits at the current anchor and is visible only when
            // both the surface and its label are visible.
            MonitorLabel = ProjectOptions.DefaultLabel(AnchorPoint, MonitorLabel.Text, MonitorLabel.Offset,
                visible: Visible && LabelVisible);
        }

        // For deserialization: adds all entities for each monitor surface before calls to UpdateAppearance or HandleChangeToPoint
        internal static void AddAllEntitiesAfterDeserialization(List<MonitorSurface> surfaces)
        {
            // The batch form of CompleteDeserialization: entities of visible surfaces and every
            // monitor label are gathered and handed to the viewport in one call each; info labels
            // are created but not added to the viewport's labels here.
            var entitiesToAdd = new List<Entity>();
            var labelsToAdd = new List<Label>();
            foreach (var surface in surfaces)
            {
                surface.Entities = surface.GenerateEntities(surface.EntityColor);
                if (surface.Visible)
                    entitiesToAdd.AddRange(surface.Entities);
                if (surface.MonitorLabel == null)
                    surface.InstantiateLabels();
                surface.MonitorLabel = ProjectOptions.DefaultLabel(surface.AnchorPoint, surface.MonitorLabel.Text, surface.MonitorLabel.Offset,
                    visible: surface.Visible && surface.LabelVisible);
                surface.CreateInfoLabel();
                labelsToAdd.Add(surface.MonitorLabel);
            }

            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(entitiesToAdd, InFlux.ViewModels.AppViewModel.Viewport.MonitorsLayer, true, true);
            InFlux.ViewModels.AppViewModel.Viewport.Labels.AddRange(labelsToAdd);
        }
        #endregion // Methods

        #region Commands

        public override void ToggleLabel(object obj)
        {
            LabelVisible = !LabelVisible;
        }

        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            // Translate and Rotate both go through Transform with the same update flag.
            var xform = new Translation(dx, dy, dz);
            Transform(xform, update);
        }

        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            var xform = new Rotation(angle, axis, center);
            Transform(xform, update);
        }

        public object AddDeepCloneToProject()
        {
            // The clone gets a new id and a name unique among the current surfaces before its
            // entities and labels are rebuilt. It is then added to the list and database, and the
            // change is raised with the project as sender.
            var clone = this.DeepClone();
            clone.id = Guid.NewGuid();
            clone.Name = Common.Utilities.MakeNameUnique(clone.Name, CFDProject.CurrentCFDProject.MonitorSurfaces.Select(mp => mp.Name).ToList());
            clone.CompleteDeserialization();
            CFDProject.CurrentCFDProject.MonitorSurfaces.Add(clone);
            clone.AddToDb();
            NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "MonitorSurfaces");

            return clone;
        }

        internal void Transform(Transformation xform, bool fullUpdate = false)
        {
            // The mesh is changed in place, then the labels follow the new anchor point.
            Surface.TransformBy(xform);

            if (MonitorLabel != null)
                MonitorLabel.AnchorPoint = AnchorPoint;

            if (PreviewLabel != null)
                PreviewLabel.AnchorPoint = AnchorPoint;

            try
            {
                // Any exception here, such as a missing info label, is swallowed so that the
                // transform still completes.
                InfoLabel.AnchorPoint = AnchorPoint;
            }
            catch (Exception) { }

            // Regen
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Surface");
            RenderingViewModel.Current.ReassertItemInPropertyGrid(this);
            // Only a full update marks the data as out of date.
            if (fullUpdate)
                SetDataOutOfDate();

            Regen(null);
        }

        public void Highlight(bool on, bool othersOff = true)
        {
            // The bitwise & evaluates both flags but gives the same result as &&; other objects
            // are unhighlighted only when turning highlight on.
            if (on & othersOff)
                CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);
            Highlighted = on;
        }

        public override void LookAt(object obj)
        {
            // The camera is centred on the anchor point and keeps the current viewport camera's
            // rotation, projection, focal length and zoom.
            var cam = new ViewCamera(Name + " cam", false, AnchorPoint, 10, InFlux.ViewModels.AppViewModel.Viewport.Camera.Rotation,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.ProjectionMode,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.FocalLength,
                InFlux.ViewModels.AppViewModel.Viewport.Camera.ZoomFactor, true);
            InFlux.Project.Current.SelectedCamera = cam;
        }

        public override string ToString()
        {
            return Name;
        }
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion // Commands

        #region Static

        internal static List<Monitor> AllInProject()
        {
            // Returns a new list typed as Monitor for the shared Monitor helpers.
            return CFDProject.CurrentCFDProject.MonitorSurfaces.ToList<Monitor>();
        }

        internal static List<CFDSimulationWrapper> GetAllRequiringSurfaceUpdates()
        {
            // Delegates to Monitor.GetAllRequiringUpdates using every surface in the current
            // project.
            return Monitor.GetAllRequiringUpdates(AllInProject()).ToList();
        }

        #endregion // Static
    }
}

/*
 * Models a monitor region: a box given by two corner points and an anti-clockwise rotation in
 * degrees about the vertical axis, registered in the current CFD project as a data-collection
 * monitor. Any change to a point or the angle recomputes the cached min, max and mid points and
 * moves the labels. It also marks congestion stale, so the next Regen with a true parameter queues
 * CalculateCongestion. That method meshes the project geometry inside the box with an octree and
 * stores the open volume. Post-processing methods then select simulation nodes inside the box to
 * compute volume averages, flammable-cloud figures, custom gas cloud volumes and air changes per
 * hour. Static helpers map each dispersion array index to its database column, label and unit.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Common.Units;
using Insight.Geometry;
using Insight.Maths;
using Insight.Octrees;
using InFlux;
using InFlux.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// Data-collection monitor shown in the property grid as "Monitor Region"; it raises its own
    /// PropertyChanged events and can be translated, copied and highlighted.
    /// </summary>
    [Serializable, DisplayName("Monitor Region")]
    public class MonitorRegion : Monitor, INotifyPropertyChanged, IAnalysisObject, IUpToDate, IDeserializationCallback, ITranslate, ICopy, IHighlight
    {
        /// <summary>
        /// Default corners give a 10 x 10 x 10 box until the points are set.
        /// </summary>
        private LengthPoint3D point1 = new LengthPoint3D(0, 0, 0);
        private LengthPoint3D point2 = new LengthPoint3D(10, 10, 10);
        internal static bool IsUpdating;
        /// <summary>
        /// Cleared by HandleChangeToPoint and set at the start of CalculateCongestion; Regen and
        /// RequiringCongestionCalculation only pick regions where it is false.
        /// </summary>
        internal bool congestionUpToDate;
        /// <summary>
        /// True while CalculateCongestion runs, so Regen does not queue a second calculation for
        /// the same region.
        /// </summary>
        internal bool isCalculatingCongestion;
        /// <summary>
        /// Rotation in degrees; it is converted with deg2rad wherever a radian value is needed.
        /// </summary>
        private double angle;
        /// <summary>
        /// Min and max are held in the region's local frame, reached by rotating by -Angle about
        /// the global origin, not in global coordinates.
        /// </summary>
        private LengthPoint3D minPoint;
        private LengthPoint3D maxPoint;
        /// <summary>
        /// Unlike min and max, the midpoint is the plain average of the two defining points in
        /// global coordinates.
        /// </summary>
        private LengthPoint3D midPoint;
        /// <summary>
        /// Null until CalculateCongestion has run with a non-zero volume; OpenVolume and
        /// CongestionRatio report null until then.
        /// </summary>
        private double? openVolume;
        
        internal MonitorRegion() : base()
        {
            // Reassigns the current colour through the Color property.
            Color = color;
            // Default names number regions from the current count plus one, zero-padded: with two
            // regions already present the name is "Monitor Region 03".
            Name = name == null ? "Monitor Region " + (CFDProject.CurrentCFDProject.MonitorRegions.Count + 1).ToString("00") : name;
            // Labels are created before HandleChangeToPoint so that it can move the new label to
            // the midpoint.
            InstantiateLabels();
            HandleChangeToPoint();
        }

        /// <summary>
        /// The points are assigned as new instances built from the arguments, so the region does
        /// not share the caller's objects.
        /// </summary>
        internal MonitorRegion(LengthPoint3D p0, LengthPoint3D p1, double angle = 0) : this()
        {
            Point1 = new LengthPoint3D(p0);
            Point2 = new LengthPoint3D(p1);
            // Angle is set after both points; its setter only reruns HandleChangeToPoint when the
            // value actually changes.
            Angle = angle;
            // Entities are built once all three placement values are final.
            Entities = GenerateEntities(EntityColor);
            IsUpToDate = true;
        }
        
        #region Creation properties
        /// <summary>
        /// The first defining point.
        /// </summary>
        [Category("Placement and Size"), DisplayName("Defining Point 1"), Description("The first point of the region."), PropertyOrder(1)]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))
        ] public LengthPoint3D Point1
        {
            get => point1;
            set
            {
                // A point for which IsValid returns false is ignored silently and the old point
                // stays.
                if (!value.IsValid()) return;
                point1 = value;
                NotifyChanged("Point1");
                // Recomputes the cached points and marks congestion stale after each accepted
                // change.
                HandleChangeToPoint();
            }
        }
        /// <summary>
        /// The second defining point.
        /// </summary>
        [Category("Placement and Size"), DisplayName("Defining Point 2"), Description("The second point of the region."), PropertyOrder(2)]
        [Editor(typeof(LengthPoint3DEditor), typeof(LengthPoint3DEditor))]
        public LengthPoint3D Point2
        {
            get => point2;
            set
            {
                if (!value.IsValid()) return;
                point2 = value;
                NotifyChanged("Point2");
                HandleChangeToPoint();
            }
        }
        
        /// <summary>
        /// Shown read-only in the property grid; the value can still be set in code.
        /// </summary>
        [Category("Placement and Size"), DisplayName("Rotation"), Description("The anti-clockwise rotation of the montior region relative to the x-axis.")
            , ReadOnly(true)
            , PropertyOrder(3)
        ] public double Angle
        {
            get => angle;

            set
            {
                // NaN is ignored; other values always raise a notification.
                if (double.IsNaN(value)) return;
                bool changed = angle != value;
                angle = value;
                NotifyChanged("Angle");
                // Setting the same angle again does not mark congestion stale.
                if (changed) HandleChangeToPoint();
            }
        }

        [Browsable(false)]
        public LengthPoint3D MinPoint
        {
            get => minPoint;
        }
        [Browsable(false)]
        public LengthPoint3D MaxPoint
        {
            get => maxPoint;
        }
        [Browsable(false)]
        public LengthPoint3D MidPoint
        {
            get => midPoint;
        }
        [Category("Placement and Size"), DisplayName("Volume"), Description("The total volume of the region.")
            , PropertyOrder(4)
        ] public Volume Volume
        {
            get
            {
                double vol = 0;
                if (Point1 != null && Point2!=null)
                {
                    // Rotating Point2 by -Angle about Point1 gives the opposite corner in a frame
                    // where the box edges are axis-aligned, so the volume is a product of extents;
                    // with Angle 0 and corners (0,0,0) and (10,10,10) it is 1000.
                    var (x, y) = Utilities.RotatePoint(Point2.X, Point2.Y, -Angle, Point1.X, Point1.Y);
                    vol = Math.Abs(Point1.X - x) * Math.Abs(Point1.Y - y) * Math.Abs(Point1.Z - Point2.Z);
                }
                return new Volume(vol);
            }
        }
        [Category("Placement and Size"), DisplayName("Open Volume"), Description("The open volume of the region.")
            , PropertyOrder(5)
        ] public Volume OpenVolume
        {
            get
            {
                // The value comes from the last CalculateCongestion run.
                if (openVolume.HasValue)
                {
                    return new Volume(openVolume.Value);
                }
                return null;
            }
        }
        [Category("Placement and Size"), DisplayName("Congestion Ratio"), Description("The ratio of equipment volume to total volume.")
            , PropertyOrder(6)
        ] public double? CongestionRatio
        {
            get
            {
                if (openVolume.HasValue)
                {
                    // One minus open over total, rounded to three places: an open volume of 750 in
                    // a 1000 box gives 0.25.
                    return Math.Round(1 - OpenVolume.Value / Volume.Value, 3);
                }
                return null;
            }
        }

        [Browsable(false)]
        public override MonitorPurpose Purpose
        {
            // Always DataCollection; the setter discards any value.
            get => MonitorPurpose.DataCollection;
            set { }
        }
        #endregion

        #region INotifyProperty implementation
        /// <summary>
        /// The backing field is not serialized, so subscribers are not saved or cloned with the
        /// region.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Reports false when the project's region list is null.
        /// </summary>
        internal override bool InProject => CFDProject.CurrentCFDProject.MonitorRegions?.Contains(this) ?? false;

        #region Methods
        internal override void AddToContainer()
        {
            // Registers the region in the project list and then in the database.
            CFDProject.CurrentCFDProject.MonitorRegions.Add(this);
            this.AddToDb();
        }
        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.MonitorRegions.Remove(this);
        }
        internal override void InstantiateLabels()
        {
            // The label is created at a copy of Point1; HandleChangeToPoint later moves it to the
            // midpoint.
            MonitorLabel = ProjectOptions.DefaultLabel(new LengthPoint3D(Point1), Name, true, false);
        }
        internal override void CreatePreviewLabel()
        {
            PreviewLabel = ProjectOptions.DefaultLabel(Point1, "Preview: Monitor Region", true, false);
        }
        public void Preview()
        {
            // The preview uses semi-transparent red entities on the viewport's preview layer.
            var entities = GenerateEntities(System.Drawing.Color.FromArgb(128, System.Drawing.Color.Red));
            InFlux.ViewModels.AppViewModel.Viewport.AddRemoveEntities(entities, InFlux.ViewModels.AppViewModel.Viewport.PreviewLayer, true, false);
            // The preview label is created on first use and then anchored at the midpoint.
            if (PreviewLabel == null)
            {
                CreatePreviewLabel();
            }
            if (PreviewLabel != null)
            {
                PreviewLabel.AnchorPoint = MidPoint;
                PreviewLabel.Visible = true;
            }
            Insight.ViewModels.AppViewModel.InvalidateViewport(false);
        }
        internal override void Regen(object param)
        {
            base.Regen(param);
            // Congestion is queued only when the region is in the project, the parameter is a
            // boxed true, the result is stale and no calculation is running; Transform calls
            // Regen(null) and so never queues it.
            if (InProject && param is bool && ((bool)param) && !congestionUpToDate && !isCalculatingCongestion)
            {
                InsightApp.Current.AddWorkUnit(CalculateCongestion, null, "Updating " + name);
            }
        }
        internal override List<Entity> GenerateEntities(System.Drawing.Color color)
        {
            var newEntities = new List<Entity>();
            // The opposite corner in the box's local frame, found by rotating about Point1.
            var (x, y) = Utilities.RotatePoint(Point2.X, Point2.Y, -Angle, Point1.X, Point1.Y);

            // The box is built axis-aligned from Point1 with signed extents, so a corner below or
            // behind Point1 gives negative lengths.
            Solid box = Utilities.SharpBox(Point1.X, Point1.Y, Point1.Z, x - Point1.X, y - Point1.Y, Point2.Z - Point1.Z);
            // Rotating about the vertical axis through Point1 returns the box to its global
            // placement.
            box.Rotate(Utilities.deg2rad(Angle), Point1, Point1 + Vector3D.AxisZ);

            // Colour per entity, so the given colour overrides any layer colour.
            box.ColorMethod = colorMethodType.byEntity;
            box.Color = color;
            newEntities.Add(box);
            return newEntities;
        }
        public override void HandleChangeToPoint()
        {
            // Both points are rotated about the origin into the local frame. Example with Angle 0:
            // (0,0,0) and (10,-5,3) give min (0,-5,0), max (10,0,3) and midpoint (5,-2.5,1.5).
            var (x0, y0) = Utilities.RotatePoint(point1.X, point1.Y, -Angle, 0, 0);
            var (x1, y1) = Utilities.RotatePoint(point2.X, point2.Y, -Angle, 0, 0);
            minPoint = new LengthPoint3D(
                Math.Min(x0, x1),
                Math.Min(y0, y1),
                Math.Min(Point1.Z, Point2.Z)
                );
            maxPoint = new LengthPoint3D(
                Math.Max(x0, x1),
                Math.Max(y0, y1),
                Math.Max(Point1.Z, Point2.Z)
                );
            midPoint = 0.5 * (point1 + point2);
            base.HandleChangeToPoint();
            // Labels follow the global midpoint, not the local-frame centre.
            if (MonitorLabel != null) MonitorLabel.AnchorPoint = midPoint;
            if (PreviewLabel != null) PreviewLabel.AnchorPoint = midPoint;
            NotifyChanged("Volume");
            // Any placement change invalidates the congestion result, so the next qualifying Regen
            // recomputes it.
            congestionUpToDate = false;
        }
        internal static bool AnyRequireCongestionCalculation()
        {
            return RequiringCongestionCalculation().Count > 0;
        }
        internal static List<MonitorRegion> RequiringCongestionCalculation()
        {
            // Picks regions whose congestion is stale and not already being calculated.
            return CFDProject.CurrentCFDProject.MonitorRegions.Where(m => !m.congestionUpToDate && !m.isCalculatingCongestion).ToList();
        }
        internal void CalculateCongestion()
        {
            // Marked up to date before the work starts. A region with zero volume is therefore
            // also marked done, and keeps any previous open volume.
            congestionUpToDate = true;
            if (Volume.Value > 0)
            {
                isCalculatingCongestion = true;
                try
                {
                    // The octree bounds are the local-frame min and max, with the region's
                    // rotation passed as AngleFromX.
                    var settings = new CFDOctreeSettings
                    {
                        MinPoint = new Point3D(MinPoint.X, MinPoint.Y, MinPoint.Z),
                        MaxPoint = new Point3D(MaxPoint.X, MaxPoint.Y, MaxPoint.Z),
                        VoxelMaxSize = 16f,
                        AngleFromX = Angle,
                        AutoAdjustVoxelMaxSize = true
                    };
                    // AdjustToNmin may change VoxelMaxSize, so the edge lengths below are derived
                    // afterwards. If it stays 16, the minimum edge is 16/8 - 0.001 = 1.999.
                    settings.AdjustToNmin(10);
                    settings.MinimumInitialEdgeLength = settings.VoxelMaxSize / 8f - 0.001f;
                    settings.MinimumEdgeLength = settings.MinimumInitialEdgeLength;
                    settings.NeckTolerance = 0.4f;
                    // Auto-adjustment is turned off once the sizes are fixed, so the octree uses
                    // them as set.
                    settings.AutoAdjustVoxelMaxSize = false;
                    settings.AutoAdjustVoxelMinSize = false;
                    settings.BoundaryLayerGrading = false;
                    settings.MaxLevel = 10;
                    // The mesh uses all project geometry plus the porous regions whose
                    // OverrideGeometry is set.
                    CFDOctree octree2 = new CFDOctree(settings, Project.Current.Geometry.ToList(), CFDProject.CurrentCFDProject.PorousRegions.Where(p => p.OverrideGeometry).ToList(),
                        null
                        );
                    var allExternalNodes = octree2.AllNodes.Where(n => n.IsExternal).ToList();
                    // Open volume is the summed stencil volume of the nodes flagged IsExternal,
                    // clamped to lie between zero and the region volume.
                    openVolume = Utilities.Limit(allExternalNodes.Sum(n => n.Stencil.GetVolume()), 0, Volume.Value);
                }
                catch (Exception)
                {
                    // If the octree build or summation throws, the whole region counts as open,
                    // giving a congestion ratio of 0.
                    openVolume = Volume.Value;
                }
                NotifyChanged("OpenVolume");
                NotifyChanged("CongestionRatio");
            }
            // Cleared in every case, including zero volume and after a caught exception.
            isCalculatingCongestion = false;
        }
        internal override void CompleteDeserialization()
        {
            // Rebuilds the display entities from the stored points and angle.
            Entities = GenerateEntities(EntityColor);
            AddEntities(true);
            if (MonitorLabel == null) InstantiateLabels();
            // The label is rebuilt at the midpoint, keeping its text and offset; it is visible
            // only if both the region and its label are visible.
            MonitorLabel = ProjectOptions.DefaultLabel(MidPoint, MonitorLabel.Text, MonitorLabel.Offset, true, Visible && LabelVisible);
        }
        public override void OnDeserialization(object sender)
        {
            // A region saved with one particular stored colour is given a semi-transparent
            // chartreuse instead.
            if (Color == System.Drawing.Color.FromArgb(150, 42, 81, 112))
            {
                color = System.Drawing.Color.FromArgb(120, Colors.Chartreuse.R, Colors.Chartreuse.G, Colors.Chartreuse.B);
            }
            base.OnDeserialization(sender);
            // A region saved mid-calculation would otherwise never be queued again, because Regen
            // skips regions with this flag set.
            isCalculatingCongestion = false;
        }
        internal float CalcAirChanges(CFDSimulationWrapper wrapper)
        {
            // Without a region volume or a computed, non-zero open volume there is nothing to
            // divide by, so the result is 0.
            if (Volume.Value == 0 || OpenVolume == null || OpenVolume.Value == 0) return 0;

            // Box dimensions in the local frame, where the faces are axis-aligned.
            double L = MaxPoint.X - MinPoint.X;
            double W = MaxPoint.Y - MinPoint.Y;
            double H = MaxPoint.Z - MinPoint.Z;
            double area1 = L * W;
            double area2 = L * H;
            double area3 = W * H;
            double surfArea = 2 * (area1 + area2 + area3);
            // About 5000 samples are spread over the surface in proportion to area. Each xPoints
            // value is the count for a pair of opposite faces, and each face's grid is sized from
            // it.
            int numPoints = 5000;
            double incrementArea = surfArea / numPoints;
            double xPoints1 = 2 * area1 / incrementArea;
            double xPoints2 = 2 * area2 / incrementArea;
            double xPoints3 = 2 * area3 / incrementArea;

            int xCount;
            int yCount;
            int zCount;
            double volAC = 0;

            var varFuncs = new List<Func<CFDNode, float>> {
                CFDSimulation.GetScalarValue[Scalar.U],
                CFDSimulation.GetScalarValue[Scalar.V],
                CFDSimulation.GetScalarValue[Scalar.W]
            };
            Point3F testPt = new Point3F();
            CFDOctree dataOctree = wrapper.Simulation.Octree;
            // All node flags are cleared, then set only on the contained external nodes while the
            // faces are sampled, and cleared again before returning.
            dataOctree.SetAllNodeFlags(false, false);
            GetContainedNodes(wrapper).ForEach(n => n.Flag = true);
            if (area1 > 0)
            {
                // Grid counts keep the cell aspect near the face's aspect with about xPoints1
                // cells per face. For a 10 m cube: surface 600, 0.12 per point, xPoints1 of about
                // 1667, giving 40 x 40 cells of 0.25 m; each direction has at least 3.
                xCount = (int)Math.Sqrt(xPoints1 * L / W);
                yCount = (int)Math.Sqrt(xPoints1 * W / L);
                if (xCount < 3) xCount = 3;
                if (yCount < 3) yCount = 3;
                double dx = L / xCount;
                double dy = W / yCount;
                for (int i = 0; i < 2; i++)
                {
                    // Bottom face first, then top. Inward normals are +Z and -Z, and a rotation
                    // about Z does not change the vertical velocity, so W is used directly.
                    testPt.Z = (float)(i == 0 ? MinPoint.Z : MaxPoint.Z);
                    int normalCoef = i == 0 ? 1 : -1;
                    double areaTemp = 0;
                    for (int iy = 0; iy < yCount; iy++)
                    {
                        double gy = MinPoint.Y + 0.5 * dy + iy * dy;
                        for (int ix = 0; ix < xCount; ix++)
                        {
                            double gx = MinPoint.X + 0.5 * dx + ix * dx;
                            // Rotating the local-frame sample by Angle about the origin undoes the
                            // -Angle used for min and max, giving the global sample location.
                            var (x, y) = Utilities.RotatePoint(gx, gy, Angle, 0, 0);
                            testPt.X = (float)x;
                            testPt.Y = (float)y;
                            double wVal = wrapper.Simulation.Octree.InterpolateValueFromGlobalLocation(testPt, Scalar.W, true);
                            double dirVel = normalCoef * wVal;
                            // Only inward flow is summed: the inward velocity times the cell area
                            // is a volumetric inflow.
                            if (dirVel > 0)
                            {
                                areaTemp += dirVel * dx * dy;
                            }
                        }
                    }
                    volAC += areaTemp;
                }
            }
            if (area2 > 0)
            {
                xCount = (int)Math.Sqrt(xPoints2 * L / H);
                zCount = (int)Math.Sqrt(xPoints2 * H / L);
                if (xCount < 3) xCount = 3;
                if (zCount < 3) zCount = 3;
                double dx = L / xCount;
                double dz = H / zCount;
                for (int i = 0; i < 2; i++)
                {
                    double gy = i == 0 ? MinPoint.Y : MaxPoint.Y;
                    // The inward normal of the side face is (0,1) on the min side and (0,-1) on
                    // the max side, rotated by Angle into global coordinates.
                    var (normalX, normalY) = Utilities.RotatePoint(0, i == 0 ? 1 : -1, Angle, 0, 0);
                    double areaTemp = 0;
                    for (int iz = 0; iz < zCount; iz++)
                    {
                        testPt.Z = (float)(MinPoint.Z + 0.5 * dz + iz * dz);
                        for (int ix = 0; ix < xCount; ix++)
                        {
                            double gx = MinPoint.X + 0.5 * dx + ix * dx;
                            var (x, y) = Utilities.RotatePoint(gx, gy, Angle, 0, 0);
                            testPt.X = (float)x;
                            testPt.Y = (float)y;
                            // Samples where interpolation returns null are skipped.
                            var vels = wrapper.Simulation.Octree.InterpolateValuesFromGlobalLocation(testPt, varFuncs, true);
                            if (vels != null)
                            {
                                // Velocities are converted from the octree frame to global before
                                // taking the dot product with the global normal.
                                var (uOct, vOct, wOct) = wrapper.Simulation.Octree.FromOctreeToGlobalT(vels[0], vels[1], vels[2]);
                                double dirVel = normalX * uOct + normalY * vOct;

                                if (dirVel > 0)
                                {
                                    areaTemp += dirVel * dx * dz;
                                }
                            }
                        }
                    }
                    volAC += areaTemp;
                }
            }
            if (area3 > 0)
            {
                yCount = (int)Math.Sqrt(xPoints3 * W / H);
                zCount = (int)Math.Sqrt(xPoints3 * H / W);
                if (yCount < 3) yCount = 3;
                if (zCount < 3) zCount = 3;
                double dy = W / yCount;
                double dz = H / zCount;
                for (int i = 0; i < 2; i++)
                {
                    double gx = i == 0 ? MinPoint.X : MaxPoint.X;
                    // These faces have inward normals along local x, rotated to global as for the
                    // y faces.
                    var (normalX, normalY) = Utilities.RotatePoint(i == 0 ? 1 : -1, 0, Angle, 0, 0);
                    double areaTemp = 0;
                    for (int iz = 0; iz < zCount; iz++)
                    {
                        testPt.Z = (float)(MinPoint.Z + 0.5 * dz + iz * dz);
                        for (int iy = 0; iy < yCount; iy++)
                        {
                            double gy = MinPoint.Y + 0.5 * dy + iy * dy;
                            var (x, y) = Utilities.RotatePoint(gx, gy, Angle, 0, 0);
                            testPt.X = (float)x;
                            testPt.Y = (float)y;
                            var vels = wrapper.Simulation.Octree.InterpolateValuesFromGlobalLocation(testPt, varFuncs, true);
                            if (vels != null)
                            {
                                var (uOct, vOct, wOct) = wrapper.Simulation.Octree.FromOctreeToGlobalT(vels[0], vels[1], vels[2]);
                                double dirVel = normalX * uOct + normalY * vOct;

                                if (dirVel > 0)
                                {
                                    areaTemp += dirVel * dy * dz;
                                }
                            }
                        }
                    }
                    volAC += areaTemp;
                }
            }

            dataOctree.SetAllNodeFlags(false, false);
            // Total inflow per second times 3600, divided by the open volume, gives changes per
            // hour: an inflow of 2 m³/s into an open volume of 720 m³ gives 10.
            return (float)(3600d*volAC / OpenVolume.Value);
        }
        internal List<CFDNode> GetContainedNodes(CFDSimulationWrapper wrapper, CFDOctree dataOctree = null, bool externalOnly = true)
        {
            if (dataOctree == null) dataOctree = wrapper.Simulation.Octree;
            // By default the simulation's own octree is used and only nodes flagged IsExternal are
            // kept. Node coordinates are turned into global ones with the domain angle before the
            // containment test.
            return dataOctree.AllNodes.Where(n => (!externalOnly || n.IsExternal) && ContainsPoint(n.X, n.Y, n.Z, wrapper.DomainAngleFromX)).ToList();
        }
        internal float VolumeAverage(CFDSimulationWrapper wrapper, CFDOctree dataOctree, Func<CFDNode,float> getValue, List<CFDNode> nodesInRegion = null)
        {
            float totalVol = 0;
            float w;
            float totalW = 0;

            // When no node list is given, the contained external nodes are looked up here.
            if (nodesInRegion == null) nodesInRegion = GetContainedNodes(wrapper, dataOctree);

            foreach (CFDNode node in nodesInRegion)
            {
                w = node.Stencil.GetVolume();
                totalVol += w;
                totalW += getValue(node) * w;
            }
            // Stencil-volume-weighted mean, for example a node of volume 1 with value 2 and a node
            // of volume 3 with value 6 give 5. An empty selection returns 0.
            return totalVol > 0 ? totalW / totalVol : 0;
        }
        internal double[] GetDispersionData(CFDSimulationWrapper wrapper, CFDOctree dataOctree, List<CFDNode> nodesInRegion = null)
        {
            if (nodesInRegion == null) nodesInRegion = GetContainedNodes(wrapper, dataOctree);
            // Fluids other than a variable-composition mixture yield seven zeros. The array order
            // matches GetDispersionDataDbColumn, DispersionDataString and DispersionDataUnit.
            if (!(wrapper.Settings.Fluid is VariableCompositionFluidMixture mix)) return new double[7];

            if (nodesInRegion == null) nodesInRegion = GetContainedNodes(wrapper, dataOctree);
            float ambPressure = wrapper.Simulation.AmbientPressure;
            var flammableComponents = mix.Components.Where(f => f.IsCombustible).ToList();

            float S = 0;
            float V_100 = 0;
            float Sst_100 = 0;
            float V_dflc = 0;
            float m_dflc = 0;
            float m_dflc_100 = 0;
            float Q_9 = 0;

            if (flammableComponents.Count > 0)
            {
                // Total combustible volume and mass fractions, averaged over each node's stencil
                // below.
                Func<CFDNode, float> phi_t_func = n => flammableComponents.Sum(f => mix.GetVolumeFraction(n, f));
                Func<CFDNode, float> y_func = n => flammableComponents.Sum(f => mix.GetMassFraction(n, f));

                float LFL, UFL, StoichiometricConcentration;
                float volNodeI, rho_i;
                float phig_ti;
                float y_i;
                float ESV_i;

                foreach (CFDNode node in nodesInRegion)
                {
                    phig_ti = node.Stencil.GetAverageValue(phi_t_func);
                    // Nodes without flammable gas are skipped.
                    if (phig_ti <= 0)
                        continue;
                    if (flammableComponents.Count == 1)
                    {
                        LFL = flammableComponents[0].LFL.Value;
                        UFL = flammableComponents[0].UFL.Value;
                        StoichiometricConcentration = flammableComponents[0].StoichiometricConcentration.Value;
                    }
                    else
                    {
                        LFL = 0;
                        UFL = 0;
                        StoichiometricConcentration = 0;

                        float phiVolFrac;
                        float phit = 0;
                        // For mixtures each limit is combined from the node's own component
                        // fractions by Le Chatelier's rule. For example, fractions of 0.03 and
                        // 0.03 with LFLs of 0.05 and 0.02 give 0.06 / (0.6 + 1.5), about 0.029.
                        // Each combined limit is capped at 1.
                        for (int i = 0; i < flammableComponents.Count; i++)
                        {
                            phiVolFrac = mix.GetVolumeFraction(node, flammableComponents[i]);
                            phit += phiVolFrac;
                            LFL += phiVolFrac / flammableComponents[i].LFL.Value;
                            UFL += phiVolFrac / flammableComponents[i].UFL.Value;
                            StoichiometricConcentration += phiVolFrac / flammableComponents[i].StoichiometricConcentration.Value;
                        }
                        LFL = LFL > 0 ? phit / LFL : 0;
                        UFL = UFL > 0 ? phit / UFL : 0;
                        StoichiometricConcentration = StoichiometricConcentration > 0 ? phit / StoichiometricConcentration : 0;
                        if (LFL > 1)
                            LFL = 1;
                        if (UFL > 1)
                            UFL = 1;
                        if (StoichiometricConcentration > 1)
                            StoichiometricConcentration = 1;
                    }
                    // Nodes at or above the lower limit count towards the LFL-100% totals. Those
                    // also at or below the upper limit count towards the LFL-UFL totals as well.
                    if (phig_ti >= LFL)
                    {
                        volNodeI = node.Stencil.GetVolume();
                        // Despite its name, this holds the node's density times its volume, a
                        // mass; times the combustible mass fraction it gives the flammable gas
                        // mass.
                        rho_i = mix.GetDensity(node, ambPressure) * volNodeI;
                        y_i = node.Stencil.GetAverageValue(y_func);
                        S += volNodeI;
                        if (StoichiometricConcentration > 0)
                        {
                            // Equivalent stoichiometric volume weights the node volume by
                            // concentration over stoichiometric concentration. With stoichiometric
                            // 0.095, a 2 m³ node at 0.1 adds about 2.1.
                            Sst_100 += volNodeI * phig_ti / StoichiometricConcentration;
                        }
                        m_dflc_100 += rho_i * y_i;
                        if (phig_ti <= UFL)
                        {
                            V_dflc += volNodeI;
                            if (StoichiometricConcentration > 0)
                            {
                                V_100 += volNodeI * phig_ti / StoichiometricConcentration;
                            }
                            m_dflc += rho_i * y_i;
                        }

                        ESV_i = phig_ti / StoichiometricConcentration;
                        // Each node above LFL adds its volume times the Q9 factor for its
                        // stoichiometric ratio.
                        Q_9 += Fluid.GetQ9Factor(ESV_i) * volNodeI;
                    }
                }
            }
            return new double[] { S, V_dflc, Sst_100, V_100, m_dflc_100, m_dflc, Q_9 };
        }
        internal Dictionary<CustomGasCloud, double> GetCustomCloudData(CFDSimulationWrapper wrapper, CFDOctree dataOctree, bool isTransient, List<CFDNode> nodesInRegion = null)
        {
            var dict = new Dictionary<CustomGasCloud, double>();
            foreach (var custcloud in CFDProject.CurrentCFDProject.CustomGasClouds)
            {
                float val;
                float vol = 0f;
                // A cloud with no data for this steady or transient run still gets an entry, with
                // volume 0.
                if (wrapper.HasDataFor(custcloud.Variable, isTransient))
                {
                    var getValue = custcloud.GetValueFunc(wrapper);
                    // Contained nodes are looked up at most once and reused for every cloud.
                    if (nodesInRegion == null) nodesInRegion = GetContainedNodes(wrapper, dataOctree);

                    foreach (var node in nodesInRegion)
                    {
                        val = node.Stencil.GetAverageValue(getValue);
                        // Each node's stencil-averaged value is compared with strict inequalities;
                        // Between excludes both bounds, and EqualTo needs exact float equality
                        // with LowerValue.
                        if (custcloud.Inequality == Common.Inequalities.GreaterThan)
                        {
                            if (val > custcloud.LowerValue)
                                vol += node.Stencil.GetVolume();
                        }
                        else if (custcloud.Inequality == Common.Inequalities.LessThan)
                        {
                            if (val < custcloud.LowerValue)
                                vol += node.Stencil.GetVolume();
                        }
                        else if (custcloud.Inequality == Common.Inequalities.Between)
                        {
                            if (val > custcloud.LowerValue && val < custcloud.UpperValue)
                                vol += node.Stencil.GetVolume();
                        }
                        else if (custcloud.Inequality == Common.Inequalities.EqualTo)
                        {
                            if (val == custcloud.LowerValue)
                                vol += node.Stencil.GetVolume();
                        }
                    }
                }
                dict.Add(custcloud, vol);
            }
            return dict;
        }
        internal bool ContainsPoint(double gx, double gy, double gz)
        {
            // With no rotation the local frame is the global frame, so the cached min and max
            // bound the box directly.
            if (Angle == 0) return Utilities.IsPointInBox(MinPoint, MaxPoint, gx, gy, gz);
            if (Utilities.InRange(gz, Point1.Z, Point2.Z))
            {
                // Otherwise the point and the opposite corner are both rotated about Point1 into
                // the box frame and each horizontal coordinate is range-checked against Point1.
                var (x, y) = Utilities.RotatePoint(gx, gy, -Angle, Point1.X, Point1.Y);
                var (ochX, ochY) = Utilities.RotatePoint(Point2.X, Point2.Y, -Angle, Point1.X, Point1.Y);
                return Utilities.InRange(x, Point1.X, ochX) && Utilities.InRange(y, Point1.Y, ochY);
            }
            return false;
        }
        internal bool ContainsPoint(float x, float y, float z, double domainAngleFromX)
        {
            // Rotates octree-frame coordinates anti-clockwise by the domain angle to get global
            // coordinates for the test.
            var sin = Math.Sin(Utilities.deg2rad(domainAngleFromX));
            var cos = Math.Cos(Utilities.deg2rad(domainAngleFromX));
            var gx = x * cos - y * sin;
            var gy = x * sin + y * cos;
            var gz = z;
            return ContainsPoint(gx, gy, gz);
        }
        internal override List<Point3D> GetPickPoints()
        {
            // The 26 snap points are built in the box frame with Point1 as one corner and rotated
            // back about Point1.
            var (oppX, oppY) = Utilities.RotatePoint(Point2.X, Point2.Y, -Angle, Point1.X, Point1.Y);
            double minX, minY, minZ, midX, midY, midZ, maxX, maxY, maxZ;

            minX = Point1.X; minY = Point1.Y; minZ = Point1.Z;
            maxX = oppX; maxY = oppY; maxZ = Point2.Z;
            midX = 0.5 * (minX + maxX);
            midY = 0.5 * (minY + maxY);
            midZ = 0.5 * (minZ + maxZ);

            // Order: 8 corners, 12 edge midpoints, then 6 face centres.
            var points = new (double, double, double)[] {
                (minX, minY, minZ),
                (maxX, minY, minZ),
                (minX, maxY, minZ),
                (maxX, maxY, minZ),
                (minX, minY, maxZ),
                (maxX, minY, maxZ),
                (minX, maxY, maxZ),
                (maxX, maxY, maxZ),
                (midX, minY, minZ),
                (midX, maxY, minZ),
                (midX, minY, maxZ),
                (midX, maxY, maxZ),
                (minX, midY, minZ),
                (maxX, midY, minZ),
                (minX, midY, maxZ),
                (maxX, midY, maxZ),
                (minX, minY, midZ),
                (maxX, minY, midZ),
                (minX, maxY, midZ),
                (maxX, maxY, midZ),
                (midX, midY, minZ),
                (midX, midY, maxZ),
                (midX, minY, midZ),
                (midX, maxY, midZ),
                (minX, midY, midZ),
                (maxX, midY, midZ),
            };

            for (int i = 0; i < 26; i++)
            {
                var (x, y) = Utilities.RotatePoint(points[i].Item1, points[i].Item2, Angle, Point1.X, Point1.Y);
                // Writing through the array index updates the stored tuple in place.
                points[i].Item1 = x;
                points[i].Item2 = y;
            }

            return points.Select(p => new Point3D(p.Item1, p.Item2, p.Item3)).ToList();
        }
        public override void ToggleLabel(object obj)
        {
            // The argument is not used.
            LabelVisible = !LabelVisible;
        }
        /// <summary>
        /// Moves only the defining points through Transform.
        /// </summary>
        public void Translate(double dx, double dy, double dz, bool update = false)
        {
            var xform = new Translation(dx, dy, dz);
            Transform(xform, update);
        }
        /// <summary>
        /// Only the two defining points are rotated; the Angle property keeps its value.
        /// </summary>
        public void Rotate(double angle, Vector3D axis, Point3D center, bool update = false)
        {
            var xform = new Rotation(angle, axis, center);
            Transform(xform, update);
        }
        public object AddDeepCloneToProject()
        {
            var clone = Utilities.DeepClone(this);
            // A new id keeps the clone distinct from the region it was copied from.
            clone.id = Guid.NewGuid();
            clone.Name = Utilities.MakeNameUnique(clone.Name, CFDProject.CurrentCFDProject.MonitorRegions.Select(mp => mp.Name).ToList(), true);
            // Rebuilds the clone's entities and label as after loading from a file.
            clone.CompleteDeserialization();
            CFDProject.CurrentCFDProject.MonitorRegions.Add(clone);
            clone.AddToDb();
            NotifyPropertyChanged.Raise(PropertyChanged, InFlux.Project.Current, "MonitorRegions");
            return clone;
        }
        internal void Transform(Transformation xform, bool fullUpdate = false)
        {
            // Points are transformed in place, bypassing the setters' validity check and per-point
            // notifications. Both changes are announced after the cached points are recomputed.
            point1.TransformBy(xform);
            point2.TransformBy(xform);
            HandleChangeToPoint();
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Point1");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Point2");
            RenderingViewModel.Current.ReassertItemInPropertyGrid(this);
            // Only a full update marks the results as out of date.
            if (fullUpdate) this.SetDataOutOfDate();
            // A null parameter redraws without queuing a congestion calculation.
            Regen(null);
        }

        public void Highlight(bool on, bool othersOff = true)
        {
            // Turning the highlight on with othersOff first clears every other highlight in the
            // project.
            if (on && othersOff) CFDProject.CurrentCFDProject.UnhighlightAllExcept(this);
            Highlighted = on;
        }

        public override void LookAt(object obj)
        {
            // The new camera targets the midpoint and keeps the viewport's current rotation,
            // projection, focal length and zoom.
            var camera = new ViewCamera(Name + " cam", false, MidPoint, 10, InFlux.ViewModels.AppViewModel.Viewport.Camera.Rotation, InFlux.ViewModels.AppViewModel.Viewport.Camera.ProjectionMode, InFlux.ViewModels.AppViewModel.Viewport.Camera.FocalLength, InFlux.ViewModels.AppViewModel.Viewport.Camera.ZoomFactor, true);
            Project.Current.SelectedCamera = camera;
        }
        public override string ToString()
        {
            return Name;
        }
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #region Static methods
        internal static List<Monitor> AllInProject()
        {
            // Upcasts the project's regions to the base Monitor type for the shared update check.
            return CFDProject.CurrentCFDProject.MonitorRegions.ToList<Monitor>();
        }
        internal static List<CFDSimulationWrapper> GetAllRequiringRegionUpdates()
        {
            return Monitor.GetAllRequiringUpdates(AllInProject()).ToList<CFDSimulationWrapper>();
        }
        internal static string GetDispersionDataDbColumn(int index)
        {
            // Column names follow the order of the array from GetDispersionData; an unknown index
            // returns null.
            switch (index)
            {
                case 0:
                    return "volumeLFL100";
                case 1:
                    return "volumeLFLUFL";
                case 2:
                    return "ESVLFL100";
                case 3:
                    return "ESVLFLUFL";
                case 4:
                    return "massLFL100";
                case 5:
                    return "massLFLUFL";
                case 6:
                    return "Q9";
                default:
                    return null;
            }
        }
        internal static string DispersionDataString(int index)
        {
            // Display names for the same indices; an unknown index returns null.
            switch (index)
            {
                case 0:
                    return "Volume LFL-100%";
                case 1:
                    return "Volume LFL-UFL";
                case 2:
                    return "Equivalent Stoichiometric Volume LFL-100%";
                case 3:
                    return "Equivalent Stoichiometric Volume LFL-UFL";
                case 4:
                    return "Gas Mass LFL-100%";
                case 5:
                    return "Gas Mass LFL-UFL";
                case 6:
                    return "Q9 Volume";
                default:
                    return null;
            }
        }
        internal static string DispersionDataUnit(int index)
        {
            // Volumes and Q9 are in cubic metres. The two masses, and any index not listed, fall
            // through to kilograms.
            switch (index)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 6:
                    return "m\u00b3";
                default:
                    return "kg";
            }
        }
        #endregion

        #endregion
    }
}

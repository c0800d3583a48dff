/*
 * Defines the shared base for risk visuals and a plane-based variant of it. RiskVisual ties a
 * visual to a RiskAnalysis, exposes its variable and octree, and turns each octree node's
 * per-simulation values into one number through GetNodeValue. That number depends on the data type
 * and on the exceedance threshold and direction, and derived visuals build their meshes from it.
 * RiskVisual also wakes a sleeping analysis before preview or regeneration, and runs regeneration
 * either as a queued work unit or inline. RiskPlaneVisual adds a plane and an offset, converts the
 * offset into domain coordinates, and previews either the generated entities or a translucent
 * marker quad.
 */
using Insight.CFD;
using Insight.Common;
using Insight.Common.Interfaces;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using Insight.UserInterface;
using Insight.UserInterface.Custom_Editors;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Insight.Risk.PostProcessing
{
    /// <summary>
    /// Base for risk visuals drawn on an axis-aligned cut plane; the plane and offset setters mark
    /// the visual stale and refresh the auto-name.
    /// </summary>
    [Serializable]
    public abstract class RiskPlaneVisual : RiskVisual
    {
        /// <summary>
        /// The co-ordinate system in which the plane offset is defined.
        /// </summary>
        OffsetSystem offsetCoordinateSystem = OffsetSystem.Global;
        /// <summary>
        /// Together with the offset this fixes where the cut lies. NormalCoordinate selects the
        /// axis the offset moves along: 0 for x, 1 for y, 2 for z, as used below.
        /// </summary>
        Maths.SimplePlane plane = SimplePlane.XY;

        [Category("Information")]
        [DisplayName("Plane")]
        [Description("The plane of the entity.")]
        [Editor(typeof(SimplePlaneEditor), typeof(SimplePlaneEditor))]
        public SimplePlane Plane
        {
            get
            {
                return plane;
            }
            set
            {
                plane = value;
                IsUpToDate = false;
                NotifyChanged(nameof(Plane));
                if (AutoName) SetAutoName();
            }
        }
        /// <summary>
        /// Offset along the plane normal, read in the system given by OffsetCoordinateSystem.
        /// </summary>
        protected LengthPoint planeOffset = new LengthPoint();
        [Category("Information"), DisplayName("Plane Offset"), Description("The offset of the contour from the base plane.")]
        [Editor(typeof(LengthPointEditor), typeof(LengthPointEditor))]
        public LengthPoint PlaneOffset
        {
            get { return planeOffset; }
            set
            {
                planeOffset = value;
                IsUpToDate = false;
                NotifyChanged(nameof(PlaneOffset));
                if (AutoName) SetAutoName();
            }
        }

        /// <summary>
        /// Converts PlaneOffset into a global coordinate. In the global system it is used as is;
        /// otherwise it is measured from the domain minimum in z or x, or from the domain centre in
        /// y. Example: non-global system, normal along y, domain y from -10 to 30 and offset 5 give
        /// 5 + 10 = 15.
        /// </summary>
        internal double WrapperDomainPlaneOffset => offsetCoordinateSystem == OffsetSystem.Global ? PlaneOffset.Value :
            Plane.NormalCoordinate == 2 ? PlaneOffset.Value + Analysis.Domain.MinPoint.Z
            : Plane.NormalCoordinate == 1 ? PlaneOffset.Value + 0.5 * (Analysis.Domain.MinPoint.Y + Analysis.Domain.MaxPoint.Y)
            : PlaneOffset.Value + Analysis.Domain.MinPoint.X;

        internal Plane GetPlaneWithWrapperOffset
        {
            get
            {
                // Only the normal-axis coordinate of the origin is set; the other two stay at
                // zero, which does not move an axis-aligned plane.
                Point3D origin = new Point3D();
                var normal = Plane.NormalCoordinate;
                if (normal == 0) origin.X = WrapperDomainPlaneOffset;
                else if (normal == 1) origin.Y = WrapperDomainPlaneOffset;
                else if (normal == 2) origin.Z = WrapperDomainPlaneOffset;
                // Uses the plane's AxisZ as the normal, so the result passes through the converted
                // offset on that axis.
                return new Plane(origin, Plane.AxisZ);
            }
        }

        [Category("Information"), DisplayName("Plane Offset System"), Description("The co-ordinate system used for the plane offset.")]
        public OffsetSystem OffsetCoordinateSystem
        {
            get { return offsetCoordinateSystem; }
            set
            {
                // Returns early on an unchanged value, so no stale flag or notifications fire.
                if (value == offsetCoordinateSystem) return;
                offsetCoordinateSystem = value;
                IsUpToDate = false;
                NotifyChanged(nameof(OffsetCoordinateSystem));
                // Also raises a change for OffsetSystemDescription by name, so any binding to that
                // property refreshes.
                NotifyChanged("OffsetSystemDescription");
            }
        }

        [Browsable(false)]
        internal bool WithinLimits
        {
            get
            {
                var minPoint = Analysis.Domain.MinPoint;
                var maxPoint = Analysis.Domain.MaxPoint;

                double planeOffset = WrapperDomainPlaneOffset;
                var knownCoordinateIndex = Plane.NormalCoordinate;

                // Inclusive bounds: a plane lying exactly on a domain face counts as within
                // limits. Analysis must be set.
                return planeOffset >= minPoint[knownCoordinateIndex] && planeOffset <= maxPoint[knownCoordinateIndex];
            }
        }

        /// <summary>
        /// Overrides the base preview so that a plane outside the domain still shows something.
        /// </summary>
        internal override void PreviewVisual()
        {
            if (Analysis == null) return;
            Layer layer = AppViewModel.Viewport.PreviewLayer;
            Point3D p1, p2, p3, p4;
            double offset = WrapperDomainPlaneOffset;
            var minPoint = Analysis.Domain.MinPoint;
            var maxPoint = Analysis.Domain.MaxPoint;
            bool isWithinDomain;

            // Each branch spans the domain rectangle in the two in-plane axes at the converted
            // offset. It tests the offset against the normal-axis bounds, the same test as
            // WithinLimits.
            if (Plane.IsXYPlane)
            {
                p1 = new Point3D(minPoint.X, minPoint.Y, offset);
                p2 = new Point3D(maxPoint.X, minPoint.Y, offset);
                p3 = new Point3D(maxPoint.X, maxPoint.Y, offset);
                p4 = new Point3D(minPoint.X, maxPoint.Y, offset);
                isWithinDomain = offset >= minPoint.Z && offset <= maxPoint.Z;

            }
            else if (Plane.IsYZPlane)
            {
                p1 = new Point3D(offset, minPoint.Y, minPoint.Z);
                p2 = new Point3D(offset, minPoint.Y, maxPoint.Z);
                p3 = new Point3D(offset, maxPoint.Y, maxPoint.Z);
                p4 = new Point3D(offset, maxPoint.Y, minPoint.Z);
                isWithinDomain = offset >= minPoint.X && offset <= maxPoint.X;

            }
            else if (Plane.IsZXPlane)
            {
                p1 = new Point3D(minPoint.X, offset, minPoint.Z);
                p2 = new Point3D(maxPoint.X, offset, minPoint.Z);
                p3 = new Point3D(maxPoint.X, offset, maxPoint.Z);
                p4 = new Point3D(minPoint.X, offset, maxPoint.Z);
                isWithinDomain = offset >= minPoint.Y && offset <= maxPoint.Y;
            }
            else
            {
                // An unrecognised plane gives degenerate points at the origin and counts as
                // outside the domain, so only the marker quad is shown.
                p1 = new Point3D();
                p2 = new Point3D();
                p3 = new Point3D();
                p4 = new Point3D();
                isWithinDomain = false;
            }

            // Inside the domain the real entities are previewed. Outside it, a half-transparent
            // red quad (alpha 128) marks where the plane sits.
            if (isWithinDomain)
            {
                Entities = GenerateEntities();
                AppViewModel.Viewport.AddRemoveEntities(Entities, layer, true, true);
            }
            else
            {
                Quad quad = new Quad(p1, p2, p3, p4) { ColorMethod = colorMethodType.byLayer, Color = Color.FromArgb(128, Color.Red) };
                AppViewModel.Viewport.AddRemoveEntities(quad, layer, true, true);
            }

            if (PreviewLabel != null)
            {
                // The label sits on the first corner, which is the minimum corner of the rectangle
                // for the three axis planes.
                PreviewLabel.AnchorPoint = p1;
                PreviewLabel.Visible = true;
            }

            AppViewModel.InvalidateViewport(false);
        }

        /// <summary>
        /// Replaces Entities with one half-transparent grey quad spanning the domain at the plane
        /// offset, with the same corner layout as PreviewVisual. Analysis must be set before
        /// calling.
        /// </summary>
        internal void AddQuadEntity()
        {
            Point3D p1, p2, p3, p4;
            double offset = WrapperDomainPlaneOffset;
            var minPoint = Analysis.Domain.MinPoint;
            var maxPoint = Analysis.Domain.MaxPoint;

            if (Plane.IsXYPlane)
            {
                p1 = new Point3D(minPoint.X, minPoint.Y, offset);
                p2 = new Point3D(maxPoint.X, minPoint.Y, offset);
                p3 = new Point3D(maxPoint.X, maxPoint.Y, offset);
                p4 = new Point3D(minPoint.X, maxPoint.Y, offset);
            }
            else if (Plane.IsYZPlane)
            {
                p1 = new Point3D(offset, minPoint.Y, minPoint.Z);
                p2 = new Point3D(offset, minPoint.Y, maxPoint.Z);
                p3 = new Point3D(offset, maxPoint.Y, maxPoint.Z);
                p4 = new Point3D(offset, maxPoint.Y, minPoint.Z);
            }
            else if (Plane.IsZXPlane)
            {
                p1 = new Point3D(minPoint.X, offset, minPoint.Z);
                p2 = new Point3D(maxPoint.X, offset, minPoint.Z);
                p3 = new Point3D(maxPoint.X, offset, maxPoint.Z);
                p4 = new Point3D(minPoint.X, offset, maxPoint.Z);
            }
            else
            {
                p1 = new Point3D();
                p2 = new Point3D();
                p3 = new Point3D();
                p4 = new Point3D();
            }

            InsightMesh quad = new InsightMesh(new Quad(p1, p2, p3, p4)) { ColorMethod = colorMethodType.byLayer, Color = Color.FromArgb(128, Color.Gray) };
            Entities = new List<InsightMesh>(1) { quad };
        }

        internal RiskNode[] GetAllNodes(int d, bool plus, RiskVoxel voxel)
        {
            // Chooses the plus or minus node table from NodeVoxel; row d of that table lists four
            // voxel node indices.
            int[,] cycleEdges = plus ? NodeVoxel<RiskNode, RiskEdge, RiskFace, RiskVoxel, CFDNode, RiskOctree>.plusNodes : NodeVoxel<RiskNode, RiskEdge, RiskFace, RiskVoxel, CFDNode, RiskOctree>.minusNodes;

            // Returns the four voxel nodes named by that row, in table order.
            return new RiskNode[4] { voxel.Nodes[cycleEdges[d, 0]], voxel.Nodes[cycleEdges[d, 1]], voxel.Nodes[cycleEdges[d, 2]], voxel.Nodes[cycleEdges[d, 3]] };
        }

        /// <summary>
        /// Get a string representing the plane cut used by this visual.
        /// </summary>
        protected string GetPlaneString()
        {
            string planeStr = "";
            // Chooses the axis by an exact dot product of 1 with the z or y axis; any other normal
            // is labelled x. The result looks like "z = " followed by the offset's neat string.
            if (Vector3D.Dot(plane.AxisZ, Vector3D.AxisZ) == 1) planeStr = "z";
            else if (Vector3D.Dot(plane.AxisZ, Vector3D.AxisY) == 1) planeStr = "y";
            else planeStr = "x";

            return planeStr + " = " + PlaneOffset.ToNeatString();
        }
    }

    /// <summary>
    /// Fills the exceedance-type dropdown in the property grid with the two enum values and their
    /// display text.
    /// </summary>
    public class ExceedanceTypeItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
    {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
            return new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection
            {
                { ExceedanceType.GreaterThan, "Greater than value" },
                { ExceedanceType.LessThan, "Less than value" },
            };
        }
    }

    /// <summary>
    /// Base class of all risk visuals; subclasses supply GenerateEntities. The settings here feed
    /// GetNodeValue, which is why each of their setters marks the visual stale.
    /// </summary>
    [Serializable]
    public abstract class RiskVisual : InsightVisual, IAnalysisObject, IUpToDate
    {
        [Category("Risk Parameters"), Description("The variable shown by the visual entity."), PropertyOrder(0)]
        public override PostVariable Variable
        {
            // The analysis's variable, or null when there is no analysis.
            get
            {
                if (Analysis != null) return Analysis.Variable;
                else return null;
            }
            set { }
        }

        private RiskDataType dataType = RiskDataType.Scenario;
        [Category("Risk Parameters"), DisplayName("Data Type"), Description("The data type of the visual.")]
        [PropertyOrder(2)]
        public RiskDataType DataType
        {
            get { return dataType; }
            set
            {
                dataType = value;
                NotifyChanged(nameof(DataType));
                IsUpToDate = false;
                // The colour map range is reset because data types give values on different
                // scales, from simulation counts to percentages.
                Map.SetVariableRange(this);
                if (AutoName) SetAutoName();
            }
        }

        private RiskAnalysis analysis;
        [Category("Risk Parameters"), DisplayName("Analysis"), Description("The simulation that provides data to the visual entity.")]
        [PropertyOrder(1)]
        public virtual RiskAnalysis Analysis
        {
            get { return analysis; }
            set
            {
                // An unchanged reference returns early, so HandleAnalysisChanged only runs on a
                // real change.
                if (analysis == value) return;
                this.analysis = value;

                HandleAnalysisChanged();
                NotifyChanged(nameof(Analysis));
            }
        }       

        private double exceedance = 0.0;
        [Category("Risk Parameters"), DisplayName("Exceedance"), Description("Exceedance value of the risk data variable.")]
        [PropertyOrder(3)]
        public virtual double Exceedance
        {
            get => exceedance;
            set
            {
                exceedance = value;
                IsUpToDate = false;
                NotifyChanged(nameof(Exceedance));
                if (AutoName) SetAutoName();
            }
        }

        ExceedanceType exceedanceType = ExceedanceType.GreaterThan;
        [Category("Risk Parameters"), DisplayName("Exceedance Type"), Description("Sets whether exceedance is considered to be greater than, or less than, the exceedance value.")]
        [PropertyOrder(4)]
        public ExceedanceType ExceedanceType
        {
            get => exceedanceType;
            set
            {
                exceedanceType = value;
                IsUpToDate = false;
                NotifyChanged(nameof(ExceedanceType));
                if (AutoName) SetAutoName();
            }
        }

        [Browsable(false)]
        internal override bool VariableIsValid => Variable != null && Analysis != null && Analysis.Variable == Variable;

        [Browsable(false)]
        internal RiskOctree DataOctree
        {
            get
            {
                if (Analysis == null) return null;
                return Analysis.Octree;
            }
        }

        [Browsable(false)]
        public override bool AutoRegen
        {
            // Automatic regeneration applies only when an analysis is set, the visual is
            // registered in the project and the analysis is already awake; assignments are
            // ignored.
            get => Analysis != null && InProject && Analysis.IsAwake;
            set { }
        }

        public override void Preview()
        {
            if (Analysis == null) return;
            // A sleeping analysis is woken first, and a one-shot WakeComplete handler resumes the
            // preview once waking finishes.
            if (!Analysis.IsAwake)
            {
                Analysis.WakeComplete += Analysis_WakeCompletePreview;
                Analysis.Wake(false, true);
            }
            else
            {
                PreviewVisual();
            }
        }

        private void Analysis_WakeCompletePreview(object sender, EventArgs e)
        {
            (sender as RiskAnalysis).WakeComplete -= Analysis_WakeCompletePreview;
            Map.SetVariableRange(this);
            Preview();
        }

        /// <summary>
        /// Default preview: builds entities directly and shows the label. Analysis must already be
        /// awake, which Preview ensures.
        /// </summary>
        internal virtual void PreviewVisual()
        {
            if (Analysis == null) return;
            Entities = GenerateEntities();
            if (PreviewLabel != null)
            {
                // The label is anchored at the first vertex of the first mesh only when one
                // exists; otherwise it keeps its previous position.
                if (Entities.Count > 0 && Entities[0] != null && Entities[0].Vertices.Length > 0)
                    PreviewLabel.AnchorPoint = Entities[0].Vertices[0];
                PreviewLabel.Visible = true;
            }
            AppViewModel.InvalidateViewport(false);
        }

        internal virtual void HandleAnalysisChanged()
        {
            // Entities built from the old analysis no longer match, so the visual is marked stale
            // before the variable and colour range are refreshed.
            IsUpToDate = false;
            PostVariable newScalar = Analysis != null ? Analysis.Variable : null;
            if (newScalar != null) Variable = newScalar;
            Map.SetVariableRange(this);
            if (AutoName && Analysis != null) SetAutoName();
        }

        internal override void RegenInBackground(object param)
        {
            // A true bool parameter marks an explicit update: if the analysis itself is out of
            // date, the user is told and nothing is rebuilt. Other parameters, including null,
            // skip this check.
            if (param is bool && (bool)param && Analysis != null && !Analysis.IsUpToDate)
            {
                InsightApp.IssueInfo(Name + " cannot be updated as the analysis is not up to date.", "Update Error");
                return;
            }
            if (!IsUpToDate && Analysis != null)
            {
                // If a regeneration is already running, this call waits for its RegenComplete and
                // then runs again, so a change made during that run is still rebuilt.
                if (IsRegenActive)
                {
                    RegenComplete += RiskVisual_RegenCompleteRegen;
                    return;
                }
                // Set before any work starts, so Map_PropertyChanged and further calls see the
                // regeneration as active.
                IsRegenActive = true;
                if (Visible) RemoveEntities(false);

                // On the UI thread the work is queued as a work unit with WorkCompleted as its
                // completion. On any other thread it runs inline, in the same order.
                if (InsightApp.ThisIsUIThread())
                {
                    InsightApp.Current.AddWorkUnit(DoWork, WorkCompleted, "Updating '" + Name + "'");
                }
                else
                {
                    DoWork();
                    WorkCompleted();
                }
            }
        }

        private void RiskVisual_RegenCompleteRegen(object sender, EventArgs e)
        {
            RegenComplete -= RiskVisual_RegenCompleteRegen;
            // Passes null, so the re-run skips the analysis-up-to-date check and rebuilds only if
            // the visual is still stale.
            RegenInBackground(null);
        }

        protected override void DoWork()
        {
            // A sleeping analysis is woken here and the colour range refreshed before generating,
            // since GenerateEntities reads the analysis octree.
            if (!Analysis.IsAwake)
            {
                Analysis.Wake(false, false);
                Map.SetVariableRange(this);
            }
            // An invalid variable yields an empty list rather than null, so later Count checks on
            // Entities still work.
            Entities = VariableIsValid ? GenerateEntities() : new List<InsightMesh>();
        }

        internal bool AnalysisIsValid(RiskAnalysis analysis)
        {
            return Variable != null && Analysis != null && Analysis.Variable == Variable;
        }

        /// <summary>
        /// Collapses a node's per-simulation values into one scalar for the chosen data type. A
        /// value exceeds only if it is strictly beyond Exceedance in the chosen direction, so a
        /// value equal to the threshold never counts. SimulationValues are indexed in the same
        /// order as Analysis.OctreeSimulations.
        /// </summary>
        internal float GetNodeValue(RiskNode node)
        {
            bool isGreaterThan = ExceedanceType == ExceedanceType.GreaterThan;

            // For variables based on Scalar.G, Multiplier times the site's solar radiation
            // intensity is added to every simulation value before comparison; other variables add
            // 0.
            double add = Analysis.Variable.BaseScalar == Scalar.G ? Analysis.Variable.Multiplier * CFDProject.CurrentCFDProject.SiteConditions.SolarRadiationIntensity : 0.0;
            double val;
            var simulations = Analysis.OctreeSimulations;
            switch (DataType)
            {
                case RiskDataType.Scenario:
                    // Number of simulations past the threshold, over all stored values. Example:
                    // values 2, 5 and 8 with Exceedance 4, greater-than and no offset give 2.
                    return node.SimulationValues.Count(v => isGreaterThan ? ((v + add) > Exceedance) : ((v + add) < Exceedance));
                case RiskDataType.Frequency:
                    // Sums the scenario frequency of exceeding inflow simulations and the
                    // probability of exceeding wind simulations; other simulation types add
                    // nothing.
                    double freq = 0.0;
                    for (int n = 0; n < simulations.Count; n++)
                    {
                        val = node.SimulationValues[n] + add;
                        if (isGreaterThan ? val > Exceedance : (val < Exceedance))
                        {
                            if (simulations[n] is InflowSimulation)
                                freq += (simulations[n] as InflowSimulation).ScenarioFrequency.Value;
                            else if (simulations[n] is WindSimulation)
                                freq += (simulations[n] as WindSimulation).Probability.Value;
                        }
                    }
                    return (float)freq;
                case RiskDataType.Risk:
                    // Like Frequency, except that inflow simulations add their Risk value; wind
                    // simulations still add their Probability.
                    double risk = 0.0;
                    for (int n = 0; n < simulations.Count; n++)
                    {
                        val = node.SimulationValues[n] + add;
                        if (isGreaterThan ? val > Exceedance : val < Exceedance)
                        {
                            if (simulations[n] is InflowSimulation)
                                risk += (simulations[n] as InflowSimulation).Risk.Value;
                            else if (simulations[n] is WindSimulation)
                                risk += (simulations[n] as WindSimulation).Probability.Value;
                        }
                    }
                    return (float)risk;
                case RiskDataType.Probability:
                    // Sums wind probabilities and ventilation HVAC probabilities times 100, giving
                    // a percentage. Example: two exceeding wind simulations with probabilities 0.1
                    // and 0.25 give 35.
                    double probability = 0.0;
                    for (int n = 0; n < simulations.Count; n++)
                    {
                        val = node.SimulationValues[n] + add;
                        if (isGreaterThan ? val > Exceedance : val < Exceedance)
                        {
                            if (simulations[n] is WindSimulation)
                                probability += (simulations[n] as WindSimulation).Probability.Value * 100.0;
                            else if (simulations[n] is VentilationSimulation)
                                probability += (simulations[n] as VentilationSimulation).HVACProbability.Value * 100.0;
                        }
                    }
                    return (float)probability;
                // An unknown data type gives 0 at every node.
                default: return 0;
            }
        }
    }
}

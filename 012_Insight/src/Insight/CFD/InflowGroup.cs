/*
 * Treats a list of child inflows as one inflow. Most overrides forward to each child and combine
 * the results: flow rates are summed, entities and fluids are concatenated, and voxel size, divide
 * factor and timestep take the minimum while octree level takes the maximum. The group's surface
 * is its first child's surface, and assigning a non-empty list moves the label anchor to that
 * surface's centre. Fluid, boundary temperature and boundary velocity are hidden or null because
 * the conditions belong to the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common.Units;
using Entity = devDept.Eyeshot.Entities.Entity;
using Insight.UserInterface.Custom_Editors;
using System.ComponentModel;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Runtime.Serialization;
using System.Windows;
using devDept.Eyeshot.Labels;
using System.Drawing;
using Insight.Octrees;
using Insight.UserInterface;
using Insight.Maths;

namespace Insight.CFD
{
    [Serializable]
    [DisplayName("Inflow Group")]
    public class InflowGroup : Inflow, INotifyPropertyChanged, IDeserializationCallback
    {
        [Browsable(false)]
        public override Fluid Fluid { get; set; }

        [Browsable(false)]
        internal override Temperature BoundaryConditionTemperature => null;
        [Browsable(false)]
        internal override Speed BoundaryConditionVelocity => null;
        [Browsable(false)]
        public List<Inflow> Inflows { get { return inflows; } set { inflows = value; if (inflows != null && inflows.Count > 0) { flowSurface = Inflows[0].FlowSurface; Label.AnchorPoint = new Point3D(FlowSurface.Center.X, FlowSurface.Center.Y, FlowSurface.Center.Z); } } }
        [Browsable(false)]
        public override InflowShape FlowSurface
        {
            get
            {
                // If no surface is cached, the first child's surface is used; with no children the
                // result stays null.
                if (flowSurface == null && Inflows.Count > 0) { flowSurface = Inflows[0].FlowSurface; }
                return flowSurface;
            }
            set
            {
                base.FlowSurface = value;
            }
        }
        [Browsable(false)]
        public override bool BelowGroundLevel
        {
            get
            {
                List<Inflow> inflows = ExpandList(Inflows);
                // This applies only once the ground level is confirmed: the result is true if any
                // listed inflow's surface centre lies below it, and it is always false before
                // confirmation.
                if (CFDProject.CurrentCFDProject.SiteConditions.GroundLevelConfirmed) { return inflows.Any(inf => inf.FlowSurface.Center.Z < CFDProject.CurrentCFDProject.SiteConditions.GroundLevel.Value); }
                else { return false; }
            }
        }
        [Browsable(false)]
        public override List<LengthPoint3D> HoverPoints => new List<LengthPoint3D>();
        [Browsable(false)]
        public override String ToolTipSummary => "Inflow Group\n" + Inflows.Count().ToString() + " inflows";

        public InflowGroup(List<Inflow> inflows = null)
            : base()
        {
            // Numbering counts the groups already in the current project and adds one, padded to
            // two digits, so with two existing groups the name ends in "03".
            Name = "Inflow Group " + (CFDProject.CurrentCFDProject.Inflows.Count(inf => inf is InflowGroup) + 1).ToString("00");
            // A null argument becomes an empty list, so later Count and ForEach calls do not meet
            // null.
            Inflows = inflows == null ? new List<Inflow>() : inflows;
            InstantiateLabels("Preview: Inflow Group");
            EntityColor = Color.Purple;
        }

        internal override List<Entity> GetEntities(Color color)
        {
            List<Entity> ents = new List<Entity>();
            if (Inflows != null)
            {
                foreach (Inflow i in Inflows)
                {
                    ents.AddRange(i.GetEntities(color));
                }
            }
            return ents;
        }

        internal override void Transform(devDept.Geometry.Transformation xform)
        {
            Inflows.ForEach(i =>
            {
                i.Transform(xform);
            });
        }

        internal override void GenerateInflowEntity(bool force = false)
        {
            if (Inflows != null)
            {
                Inflows.ForEach(inf => inf.GenerateInflowEntity(force));
            }
        }

        internal override void CalcProperties()
        {
            if (Inflows != null && Inflows.Count > 0)
            {
                // Child values are added raw and tagged with the first child's unit, so children
                // of 2 and 3 give 5 in that unit.
                VolumeFlowRate = new VolumeFlowRate(Inflows.Sum(inf => inf.VolumeFlowRate.Value), Inflows[0].VolumeFlowRate.Unit, 3);
                MassFlowRate = new MassFlowRate(Inflows.Sum(inf => inf.MassFlowRate.Value), Inflows[0].MassFlowRate.Unit, 3);
            }
            else
            {
                // An empty group gets default-constructed rates instead of a sum.
                VolumeFlowRate = new VolumeFlowRate();
                MassFlowRate = new MassFlowRate();
            }
        }

        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }

        /// <summary>
        /// This hides the base event with `new`, and NotifyChanged raises only this one;
        /// NonSerialized keeps subscribers out of serialized data.
        /// </summary>
        [field: NonSerialized]
        public new event PropertyChangedEventHandler PropertyChanged;

        internal override List<Inflow> ExpandInflows()
        {
            // Each child expands itself, so nested groups are flattened recursively into a single
            // list.
            return Inflows.SelectMany(i => i.ExpandInflows()).ToList();
        }

        internal override List<Fluid> GetAllFluids(bool includeComponents = true)
        {
            List<Fluid> fluids = new List<Fluid>();
            Inflows.ForEach(inf => fluids.AddRange(inf.GetAllFluids(includeComponents)));
            return fluids;
        }

        internal override double GetRadiationVoxelSize()
        {
            // LINQ Min throws on an empty sequence, so this needs at least one expanded inflow.
            return ExpandInflows().Min(i => i.GetRadiationVoxelSize());
        }

        internal override int GetMaxLevel(CFDOctreeSettings settings, bool limitBySettings = true)
        {
            // The deepest refinement level requested by any child wins; an empty list throws.
            return Inflows.Max(inf => inf.GetMaxLevel(settings, limitBySettings));
        }

        internal override double GetEquivalentDivideFactor(CFDOctree octree, Scalar s, double factor)
        {
            double newFactor = Inflows.Min(inf => inf.GetEquivalentDivideFactor(octree, s, factor));
            // The result never exceeds the incoming factor: with factor 4, children giving 2 and 6
            // yield 2, while children giving 5 and 6 yield 4.
            return newFactor < factor ? newFactor : factor;
        }

        internal override Action<List<CFDVoxel>> CustomDivideFunction(CFDOctree octree)
        {
            // Each child's divide function is collected and merged into one action by
            // OctreeDivideFunctions.CombinedFunctions.
            return OctreeDivideFunctions.CombinedFunctions(Inflows.Select(inf => inf.CustomDivideFunction(octree)).ToList());
        }

        internal override bool FluidIsAir()
        {
            if (Inflows != null)
            {
                return Inflows.Any(inf => inf.FluidIsAir());
            }
            return false;
        }

        internal override float GetTimestepFromCourantNumber(double Co = 1, double lengthMultiplier = 0.1)
        {
            // The smallest child timestep is chosen, so the most restrictive child sets the step.
            return Inflows.Min(inf => inf.GetTimestepFromCourantNumber(Co, lengthMultiplier));
        }


        internal override void CreateInfoLabel()
        {
            // A group shows an empty info label at the origin and has no info text of its own.
            InfoLabel = ProjectOptions.DefaultLabel(Point3D.Origin, "", true, false);
        }

        internal override string GetInfoString()
        {
            return "";
        }

        internal override bool HasSameConditionsAs(Inflow another)
        {
            if (another is InflowGroup other)
            {
                // Order is ignored, and matches are not paired one-to-one: [A, A] against [A, B]
                // passes because each A finds some match.
                return other.Inflows.Count == Inflows.Count && other.Inflows.All(i => Inflows.Any(ii => ii.HasSameConditionsAs(i)));
            }
            else
            {
                return false;
            }
        }

        private List<Inflow> inflows;
    }
}

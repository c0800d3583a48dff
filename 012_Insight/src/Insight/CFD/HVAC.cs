/*
 * Models an HVAC device as a flow boundary in a CFD project, covering its property-grid display,
 * its viewport drawing and its part in meshing and solving. The type (active inlet, active outlet,
 * passive opening, passive outlet or through-flow fan) selects the behaviour in every stage.
 * Active and passive types become boundary conditions in CreateBoundaryConditions. A through-flow
 * fan creates no boundary condition. Instead, CustomNodeInclusion collects the octree nodes whose
 * axis links cross its surface into octree.InflowNodes, and AddSources then adds momentum and
 * passive-scalar sources on those nodes. CustomDivideFunction refines the octree near the surface
 * before any of this runs.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Linq;
using Insight.Octrees;
using Insight.Maths;
using Insight.Common;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Insight.Common.Units;
using Insight.Risk;

namespace Insight.CFD
{
    /// <summary>
    /// Class to handle ItemsSource of HVAC Types to Property Grid
    /// </summary>
    public class HVACTypeItemsSource : IItemsSource
    {
        /// <summary>
        /// Function to get the items from the type of the HVAC
        /// </summary>
        public ItemCollection GetValues()
        {
            // Gives the property grid a dropdown of the HVAC types, pairing each enum value with
            // the label shown to the user.
            return new ItemCollection
            {
                { HVACType.ActiveInlet, "Active HVAC Inlet" },
                { HVACType.ActiveOutlet, "Active HVAC Outlet" },
                { HVACType.PassiveOpening, "Passive HVAC Opening" },
                { HVACType.PassiveOutlet, "Passive HVAC Outlet" },
                { HVACType.Throughflow, "Through-Flow Fan" }
            };
        }
    }

    /// <summary>
    /// Item source for the temperature options of HVACs
    /// </summary>
    public class TemperatureOptionsItemsSource : IItemsSource
    {
        /// <summary>
        /// Function to get the temperature options of the HVAC
        /// </summary>
        public ItemCollection GetValues()
        {
            // Pairs each temperature option with its display label, so the grid can switch between
            // ambient air and a fixed set value.
            return new ItemCollection
            {
                { TemperatureOptions.Ambient, "Ambient" },
                { TemperatureOptions.SetValue, "Set Value" }
            };
        }
    }

    /// <summary>
    /// HVAC class
    /// </summary>
    [Serializable]
    public class HVAC : Inflow, INotifyPropertyChanged
    {
        /// <summary>
        /// The event field is excluded from binary serialization, so UI subscribers are not written
        /// out with the [Serializable] object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shared by all instances. It is read each time Type is set and in the constructor, so
        /// every type that is assigned needs an entry here or the lookup throws.
        /// </summary>
        private static Dictionary<HVACType, Color> DefaultColors = new Dictionary<HVACType, Color>
        {
            { HVACType.ActiveInlet,     Color.Fuchsia },
            { HVACType.ActiveOutlet,    Color.Green },
            { HVACType.Throughflow,     Color.FromArgb(100,Color.LightSkyBlue) },
            { HVACType.PassiveOutlet,   Color.LightGreen },
            { HVACType.PassiveOpening,  Color.LightCoral },
        };
        private HVACType type;
        private Temperature temperature;
        private TemperatureOptions temperatureType;

        #region Public Variables
        /// <summary>
        /// Setting the type also resets the entity colour to that type's default, which discards
        /// any custom colour set earlier.
        /// </summary>
        [Browsable(false)]
        public HVACType Type { get { return type; } set { type = value; NotifyChanged(nameof(Type)); EntityColor = DefaultColors[Type]; } }
        /// <summary>
        /// Both return null because HVAC builds its boundary conditions itself, taking the
        /// temperature from its own Temperature and TemperatureType fields.
        /// </summary>
        internal override Temperature BoundaryConditionTemperature => null;
        internal override Speed BoundaryConditionVelocity => null;
        [Browsable(false)]
        internal bool IsActiveType => Type == HVACType.ActiveInlet || Type == HVACType.ActiveOutlet || Type == HVACType.Throughflow;
        [Browsable(false)]
        public bool IsInlet => Type == HVACType.ActiveInlet;
        /// <summary>
        /// A passive opening counts as an outlet, so the tooltip labels it "HVAC Outlet" and it
        /// takes this branch wherever IsOutlet is tested.
        /// </summary>
        [Browsable(false)]
        public bool IsOutlet => Type == HVACType.ActiveOutlet || Type == HVACType.PassiveOutlet || Type == HVACType.PassiveOpening;
        [Browsable(false)]
        public bool IsThroughflow => Type == HVACType.Throughflow;
        [Category("Information"), DisplayName("Mass Flow Rate"), Description("The mass flow rate of the HVAC at NTP.")]
        [ReadOnly(true)]
        [PropertyOrder(4)]
        public override MassFlowRate MassFlowRate
        {
            get
            {
                // Derived from volume flow with a fixed factor of 1.225, the NTP density named in
                // the description. For example, 2 gives 2.45. The setter ignores assigned values,
                // so the mass flow always follows the volume flow.
                return new MassFlowRate(1.225f * VolumeFlowRate.Value);
            }
            set
            {
            }
        }
        [Category("Information"), DisplayName("Average Velocity"), Description("The average velocity through the HVAC.")]
        [ReadOnly(true)]
        [PropertyOrder(5)]
        public Speed AverageVelocity
        {
            get
            {
                // Returns zero when the flow rate is missing or not strictly positive, which also
                // excludes NaN, or when the surface is invalid. This avoids dividing by a missing
                // or unusable area.
                if (VolumeFlowRate == null || !(VolumeFlowRate.Value > 0) || !FlowSurface.IsValid())
                    return new Speed(0);
                // Mean speed is volume flow over surface area, so 3 over an area of 1.5 gives 2.
                return new Speed(this.VolumeFlowRate.Value / this.FlowSurface.Area.Value);
            }
        }
        [Browsable(false)]
        public override Frequency LeakFrequency { get => base.LeakFrequency; set => base.LeakFrequency = value; }
        private LengthPoint diameter = new LengthPoint(1);
        [Browsable(false)]
        [ReadOnly(true)]
        public LengthPoint Diameter
        {
            // The default diameter of 1 is applied only to the field and does not build a surface.
            // FlowSurface is replaced only through the setter.
            get { return this.diameter; }
            set
            {
                this.diameter = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Diameter));
                // Each assignment rebuilds the flow surface as a new circular shape from the
                // diameter, replacing whatever shape was there before.
                FlowSurface = new CircularInflow(this.diameter);
            }
        }
        [Category("Information"), DisplayName("Air Temperature"), Description("The temperature of the air through the HVAC.")]
        [PropertyOrder(6)]
        [ReadOnly(true)]
        public string TemperatureString { get { return TemperatureType == TemperatureOptions.Ambient ? "Ambient" : Temperature.ToString(); } }
        /// <summary>
        /// Also raises a change for TemperatureString, because that display string is derived from
        /// this value.
        /// </summary>
        internal Temperature Temperature { get { return temperature; } set { temperature = value; NotifyChanged(nameof(Temperature)); NotifyChanged(nameof(TemperatureString)); } }
        /// <summary>
        /// Switching between ambient and set value changes the displayed string, so both properties
        /// are notified.
        /// </summary>
        internal TemperatureOptions TemperatureType { get { return temperatureType; } set { temperatureType = value; NotifyChanged(nameof(TemperatureType)); NotifyChanged(nameof(TemperatureString)); } }
        [Browsable(false)]
        public override bool HasShutdown => base.HasShutdown;
        [Browsable(false)]
        public override Time ShutdownTime { get => base.ShutdownTime; set => base.ShutdownTime = value; }
        /// <summary>
        /// Points at the HVAC collection of the static current project, so this only resolves while
        /// a project is loaded.
        /// </summary>
        [Browsable(false)]
        internal override ObservableCollection<Inflow> Container => CFDProject.CurrentCFDProject.HVAC;
        [Browsable(false)]
        public override string ToolTipSummary
        {
            get
            {
                string tooltiptext = "";
                if (IsInlet)
                    tooltiptext += "HVAC Inlet";
                else if (IsOutlet)
                    tooltiptext += "HVAC Outlet";
                else if (IsThroughflow)
                    tooltiptext += "Through-Flow Fan";
                // The flow rate is always appended on a new line. A type that matches no branch
                // would show only the flow rate.
                return tooltiptext + $"\n{VolumeFlowRate.ToStringWithoutBrackets()}";
            }
        }
        #endregion

        #region Constructors
        internal HVAC()
        {
            // The field is written directly rather than through EntityColor, so construction
            // raises no colour change. The default enum value of Type must be a key in
            // DefaultColors.
            InstantiateLabels("Preview: HVAC");
            this.Fluid = Fluid.Air;
            entityColor = DefaultColors[this.Type];
        }
        internal HVAC(string name) : this()
        {
            Name = name;
        }
        /// <summary>
        /// A copy is named "Copy of " plus the source's name, then goes through the full-copy
        /// constructor below.
        /// </summary>
        internal HVAC(HVAC another) : this($"Copy of {another.Name}", another) { }
        /// <summary>
        /// Copies type, surface and flow rate. Other settings, such as temperature, diameter or
        /// shutdown, are not passed on.
        /// </summary>
        internal HVAC(string name, HVAC another) : this(name, another.Type, another.FlowSurface, another.VolumeFlowRate) { }
        internal HVAC(string name, HVACType type, InflowShape surface, VolumeFlowRate flowRate) : this()
        {
            Name = name;
            Type = type;
            // The surface is deep-cloned and the flow rate copied, so editing the copy does not
            // change the source. Regen then rebuilds the derived geometry.
            FlowSurface = Utilities.DeepClone(surface);
            VolumeFlowRate = new VolumeFlowRate(flowRate);
            Regen(false);
        }
        #endregion

        internal override List<BoundaryCondition> CreateBoundaryConditions(CFDSimulation simulation)
        {
            List<BoundaryCondition> boundaryConditions = new List<BoundaryCondition>();
            // One reference that points back to this inflow is shared by whichever boundary
            // condition is created below.
            BoundaryNodeReference reference = new BoundaryNodeReference(simulation, BoundaryNodeReferenceType.Inflow, new List<object> { this });
            // The normal is rotated by the domain's angle from X so the velocity direction is
            // expressed in the octree frame, not the global frame.
            float angle = (float)Utilities.deg2rad(simulation.AssociatedWrapper.DomainAngleFromX);
            Vector3F normal = Utilities.FromGlobalToOctree((Vector3F)FlowSurface.Normal, angle);
            if (Type == HVACType.ActiveInlet || Type == HVACType.ActiveOutlet)
            {
                // Velocity magnitude is flow over area, and outlets reverse it to point into the
                // surface. For example, 0.5 over 0.25 gives 2 for an inlet and −2 for an outlet.
                double flowSpeed = VolumeFlowRate.Value / FlowSurface.Area.Value;
                if (Type == HVACType.ActiveOutlet)
                    flowSpeed = -flowSpeed;
                // The inlet temperature is the simulation's ambient value in ambient mode and the
                // stored set value otherwise.
                boundaryConditions.Add(new Inlet(simulation, reference, $"{Name} {GetTypeString()} Boundary", normal * (float)flowSpeed, temperatureType == TemperatureOptions.Ambient ? simulation.AmbientTemperature : (float)Temperature.Value, simulation.Settings.Fluid));
            }
            else if (Type == HVACType.PassiveOpening || Type == HVACType.PassiveOutlet)
            {
                // A passive outlet blocks inflow so air can only leave, while a passive opening
                // allows both directions. Both use an opening static far-field pressure.
                BlockageType blockage = Type == HVACType.PassiveOutlet ? BlockageType.FlowOnlyOut : BlockageType.None;
                boundaryConditions.Add(new Pressure(simulation, reference, FarFieldPressureType.OpeningStatic, $"{Name} {GetTypeString()} Boundary", BoundaryNormalDirection.Unset, true, blockage));
            }
            // A through-flow fan takes neither branch and returns an empty list. It acts through
            // node inclusion and sources instead.
            return boundaryConditions;
        }
        internal override List<Entity> GetEntities(Color color)
        {
            if (this.FlowSurface.IsValid())
            {
                InsightMesh surfaceMesh = FlowSurface.CreateSurface();
                // Vertices are welded first so shared corners get one index, which lets the edge
                // walk below chain edges through equal vertex indices.
                surfaceMesh.Weld(1e-6, true);
                surfaceMesh.Color = color;
                surfaceMesh.ColorMethod = colorMethodType.byEntity;
                // Arrow length is twice the characteristic length, capped at 1.
                double maxArrowLength = Math.Min(2 * FlowSurface.CharacteristicLength, 1);
                // The central arrow points inward for both outlet types and outward otherwise.
                Entity arrow = GetArrow(color, maxArrowLength, this.Type == HVACType.ActiveOutlet || Type == HVACType.PassiveOutlet);
                List<Entity> extraArrows = new List<Entity>();
                if (surfaceMesh.Edges != null)
                {
                    // Starts a vertex chain from the first boundary edge. Each pass appends the
                    // far end of one unused edge that starts, or failing that ends, at the chain's
                    // last vertex.
                    List<int> edgeLoop = new List<int> { surfaceMesh.Edges[0].V1, surfaceMesh.Edges[0].V2 };
                    bool[] flag = new bool[surfaceMesh.Edges.Length];
                    flag[0] = true;
                    // Despite its name, this flag means "the chain grew this pass". The walk stops
                    // once no unused edge touches the current end.
                    bool loopIsClosed = true;
                    while (loopIsClosed)
                    {
                        loopIsClosed = false;
                        for (int e = 1; e < surfaceMesh.Edges.Length; e++)
                        {
                            if (!flag[e] && surfaceMesh.Edges[e].V1 == edgeLoop.Last())
                            {
                                edgeLoop.Add(surfaceMesh.Edges[e].V2);
                                flag[e] = true;
                                loopIsClosed = true;
                                break;
                            }
                        }
                        if (!loopIsClosed)
                        {
                            for (int e = 1; e < surfaceMesh.Edges.Length; e++)
                            {
                                if (!flag[e] && surfaceMesh.Edges[e].V2 == edgeLoop.Last())
                                {
                                    edgeLoop.Add(surfaceMesh.Edges[e].V1);
                                    flag[e] = true;
                                    loopIsClosed = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Closes the polyline by repeating the first vertex if the walk did not return
                    // to it.
                    if (edgeLoop.First() != edgeLoop.Last())
                        edgeLoop.Add(edgeLoop[0]);
                    LinearPath edgeCurve = new LinearPath(edgeLoop.Select(j => surfaceMesh.Vertices[j]).ToList());
                    int totalArrows = 10;
                    // Ten points equally spaced along the outline each get an arrow parallel to
                    // the surface normal.
                    Point3D[] points = edgeCurve.GetEquallySpacedPoints(totalArrows);
                    for (int j = 0; j < totalArrows; j++)
                    {
                        extraArrows.Add(GetArrow(color, points[j], FlowSurface.Normal, maxArrowLength, Type == HVACType.ActiveOutlet || Type == HVACType.PassiveOutlet));
                    }
                    // A passive opening lets flow both ways, so it gets a second, reversed arrow
                    // at each outline point.
                    if (this.Type == HVACType.PassiveOpening)
                    {
                        for (int j = 0; j < totalArrows; j++)
                        {
                            extraArrows.Add(GetArrow(color, points[j], FlowSurface.Normal.Reversed(), maxArrowLength, false));
                        }
                    }
                }
                List<Entity> entities = new List<Entity> { surfaceMesh, arrow };
                entities.AddRange(extraArrows);
                return entities;
            }
            // An invalid surface draws nothing at all, not even the mesh.
            return new List<Entity>();
        }
        internal override bool TestForInclusion(CFDNode node, Point3D originInOctree, Vector3D normalInOctree, bool testNodeStacks = false)
        {
            // For a through-flow fan that already has its mesh, every tested node is accepted
            // here. The actual node selection happens in CustomNodeInclusion.
            if (Type == HVACType.Throughflow)
            {
                if (InflowEntity != null)
                {
                    return true;
                }
            }
            return base.TestForInclusion(node, originInOctree, normalInOctree, testNodeStacks);
        }
        internal override void CustomNodeInclusion(CFDOctree octree)
        {
            if (Type == HVACType.Throughflow)
            {
                var origin = octree.FromGlobalToOctree(FlowSurface.Center);
                var normal = octree.FromGlobalToOctree(FlowSurface.Normal);
                new Plane(origin, normal);
                List<CFDNode> nodesToAdd = new List<CFDNode>();
                // For each axis, records whether the normal points toward the positive side, so
                // the stencil neighbour is taken on the side the normal faces.
                bool[] plus = new bool[] { normal.X >= 0, normal.Y >= 0, normal.Z >= 0 };
                List<InsightTriangle> triangles = InflowEntity.Triangles.Select(t => t as InsightTriangle).ToList();
                for (int i = 0; i < 3; i++)
                {
                    // Axes nearly perpendicular to the normal are skipped, since links along them
                    // barely cross the plane.
                    if (Math.Abs(normal[i]) > 1E-6)
                    {
                        // Node flags are shared octree state. They are cleared before each axis
                        // pass and again after the flagged nodes are collected, so passes do not
                        // mix.
                        octree.SetAllNodeFlags(false, false);
                        Parallel.ForEach(octree.AllNodes.CreatePartitioner(), partRange =>
                        {
                            // Each partition reuses its own delta vector, and each node index is
                            // visited by exactly one partition, so each node's flag is written by
                            // one thread.
                            Vector3D delta = new Vector3D();
                            for (int n = partRange.Item1; n < partRange.Item2; n++)
                            {
                                CFDNode node = octree.AllNodes[n];
                                if (!node.IsBoundaryNode && !node.IsInternalBoundary)
                                {
                                    var nei = node.Stencil.GetNode(i, plus[i]);
                                    // Selects links that cross the plane: the node lies on or
                                    // behind the plane (signed distance ≤ 0) and its neighbour
                                    // lies strictly in front (> 0).
                                    if (nei != null && !nei.IsInternalBoundary
                                        && (normal.X * (node.X - origin.X) + normal.Y * (node.Y - origin.Y) + normal.Z * (node.Z - origin.Z) <= 0)
                                        && (normal.X * (nei.X - origin.X) + normal.Y * (nei.Y - origin.Y) + normal.Z * (nei.Z - origin.Z) > 0))
                                    {
                                        delta.X = nei.X - node.X;
                                        delta.Y = nei.Y - node.Y;
                                        delta.Z = nei.Z - node.Z;
                                        Point3D pointInGlobal = octree.FromOctreeToGlobal((Point3D)node.Position);
                                        delta = octree.FromOctreeToGlobal(delta);
                                        // A link that crosses the infinite plane counts only if
                                        // the link, converted to global coordinates, hits one of
                                        // the surface triangles.
                                        if (InsightTriangle.RayIntersectsTriangles(pointInGlobal, delta, triangles))
                                        {
                                            node.Flag = true;
                                        }
                                    }
                                }
                            }
                        });
                        nodesToAdd.AddRange(octree.AllNodes.Where(n => n.Flag));
                        octree.SetAllNodeFlags(false, false);
                    }
                }
                // A node can be flagged on more than one axis pass, so duplicates are removed
                // before appending. The list for this key in InflowNodes must already exist.
                nodesToAdd = nodesToAdd.Distinct().ToList();
                octree.InflowNodes[this].AddRange(nodesToAdd);
            }
        }
        internal override void AddSources(CFDSimulation simulation, TransportEquation e)
        {
            Scalar scalar = e.ThisScalar;
            if (Type == HVACType.Throughflow)
            {
                if (InflowEntity != null)
                {
                    if (simulation.Octree.InflowNodes.ContainsKey(this))
                    {
                        List<CFDNode> nodes = simulation.Octree.InflowNodes[this];
                        // Duplicates are removed again here because other code may also append to
                        // this node list.
                        nodes = nodes.Distinct().ToList();
                        if (scalar == Scalar.U || scalar == Scalar.V || scalar == Scalar.W)
                        {
                            // Picks the unit axis of the momentum component being solved.
                            Vector3F dir = new Vector3F(scalar == Scalar.U ? 1 : 0, scalar == Scalar.V ? 1 : 0, scalar == Scalar.W ? 1 : 0);
                            Vector3F normal = simulation.Octree.FromGlobalToOctree((Vector3F)FlowSurface.Normal);
                            // The component of the face velocity along this axis. For example,
                            // flow 2 over area 1 gives speed 2, and with normal (0.6, 0.8, 0) the
                            // U value is 1.2.
                            float value = Vector3F.Dot((float)(VolumeFlowRate.Value / FlowSurface.Area.Value) * normal, dir);
                            int tdof = scalar == Scalar.U ? 0 : scalar == Scalar.V ? 1 : 2;
                            foreach (CFDNode node in nodes)
                            {
                                if (node.isSolverNode)
                                    node.Stencil.su += node.rho.Value * Math.Abs(value) * value / node.Stencil.Length[tdof];
                            }
                        }
                        else if (scalar == Scalar.Passive)
                        {
                            // The passive scalar is held at 1 on the fan nodes, which marks the
                            // air passing through.
                            e.SetValueViaSources(nodes, 1);
                        }
                    }
                }
            }
        }
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        internal override Action<List<CFDVoxel>> CustomDivideFunction(CFDOctree octree)
        {
            // The finest level is found first and shared by both refinement strategies.
            int maxLevel = GetMaxLevel(octree.Settings, true);
            if (Type == HVACType.Throughflow)
            {
                // A through-flow fan uses the jet-profile refinement, always with the final
                // argument −0.2, since the ternary is always true inside this branch.
                return OctreeDivideFunctions.JetProfileDivide(this, maxLevel, 1, Type == HVACType.Throughflow ? -0.2 : 0.0);
            }
            else
            {
                return voxels =>
                {
                    if (voxels.Count > 0)
                    {
                        Parallel.ForEach(Utilities.CreatePartitioner(voxels.Count), (part, loopState) =>
                        {
                            double x, y, z, equivCellFracX, equivCellFracY, equivCellFracZ, distanceInPlane, perpDistanceFromPlane;
                            // Fixed growth rate: the divisor used below is 1 + 0.5·distance, so a
                            // voxel two lengths away gets divisor 2.
                            double expansionFrac = 0.5;
                            for (int i = part.Item1; i < part.Item2; i++)
                            {
                                var voxel = voxels[i];
                                if (voxel.EdgeLevel != null)
                                {
                                    // Voxels already at the finest level on every edge are left
                                    // alone.
                                    if (voxel.EdgeLevel.Any(level => level < maxLevel))
                                    {
                                        bool placeOctreeNodes = false;
                                        // If the voxel contains the source, assign the adaption levels
                                        if (voxel.Contains(this))
                                        {
                                            OctreeDivideFunctions.SetAdaptionIfEdgesOK(voxel, maxLevel, this);
                                        }
                                        else
                                        {
                                            (x, y, z) = voxel.GetCenterPoint();
                                            (x, y, z) = octree.FromOctreeToGlobalT(x, y, z);
                                            equivCellFracX = x - FlowSurface.Center.X;
                                            equivCellFracY = y - FlowSurface.Center.Y;
                                            equivCellFracZ = z - FlowSurface.Center.Z;
                                            // Signed distance of the voxel centre from the surface
                                            // plane along the normal. Only positive distances, on
                                            // the side the normal faces, are refined.
                                            perpDistanceFromPlane = equivCellFracX * FlowSurface.Normal.X + equivCellFracY * FlowSurface.Normal.Y + equivCellFracZ * FlowSurface.Normal.Z;
                                            // check if the voxel is in behind the source, wrt the inflow direction
                                            double distance = perpDistanceFromPlane / FlowSurface.CharacteristicLength;
                                            if (distance > 0)
                                            {
                                                double multiplier = 1 + expansionFrac * distance;
                                                // distance in the normal plane in the direction of the source normal
                                                distanceInPlane = perpDistanceFromPlane * FlowSurface.Normal.X - equivCellFracX;
                                                // maximum y distance in the normal plane in the direction of the source normal
                                                x = x - distanceInPlane / multiplier;
                                                // Each coordinate is moved by the in-plane part of
                                                // the offset from the centre, divided by the growth
                                                // divisor. The normal part of the offset is removed
                                                // afterwards.
                                                distanceInPlane = perpDistanceFromPlane * FlowSurface.Normal.Y - equivCellFracY;
                                                y = y - distanceInPlane / multiplier;
                                                // maximum z distance in the normal plane in the direction of the source normal
                                                distanceInPlane = perpDistanceFromPlane * FlowSurface.Normal.Z - equivCellFracZ;
                                                z = z - distanceInPlane / multiplier;

                                                if (InflowEntity == null)
                                                {
                                                    // The surface mesh is built lazily on the first
                                                    // voxel that needs a hit test.
                                                    GenerateInflowEntity();
                                                }
                                                placeOctreeNodes = false;
                                                double perpC = perpDistanceFromPlane;
                                                // Drops the perpendicular component so the point
                                                // lies on the surface plane before the hit test.
                                                x = x - FlowSurface.Normal.X * perpC;
                                                y = y - FlowSurface.Normal.Y * perpC;
                                                z = z - FlowSurface.Normal.Z * perpC;
                                                if (IsInlet)
                                                {
                                                    // Active inlets are refined in tiers. Below 1 length
                                                    // any level refines. Up to 3, 10 and 20 lengths, the
                                                    // voxel must be at least 2, 3 and 4 levels coarser
                                                    // than the maximum.
                                                    if (distance < 1)
                                                    {
                                                        placeOctreeNodes = InflowEntity.PointOnMeshSurface(x, y, z, 1e-3);
                                                    }
                                                    else if (distance < 3
                                                        && voxel.Level.NumLevel < maxLevel - 1)
                                                    {
                                                        placeOctreeNodes = InflowEntity.PointOnMeshSurface(x, y, z, 1e-3);
                                                    }
                                                    else if (distance < 10
                                                        && voxel.Level.NumLevel < maxLevel - 2)
                                                    {
                                                        placeOctreeNodes = InflowEntity.PointOnMeshSurface(x, y, z, 1e-3);
                                                    }
                                                    else if (distance < 20
                                                        && voxel.Level.NumLevel < maxLevel - 3)
                                                    {
                                                        placeOctreeNodes = InflowEntity.PointOnMeshSurface(x, y, z, 1e-3);
                                                    }
                                                }
                                                else
                                                {
                                                    // Other types refine only within one length of the
                                                    // surface, and only voxels at least two levels
                                                    // coarser than the maximum.
                                                    if (distance < 1 && voxel.Level.NumLevel < maxLevel - 1)
                                                    {
                                                        placeOctreeNodes = InflowEntity.PointOnMeshSurface(x, y, z, 1e-3);
                                                    }
                                                }
                                                if (placeOctreeNodes)
                                                {
                                                    OctreeDivideFunctions.SetAdaptionIfEdgesOK(voxel, maxLevel, this);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                };
            }
        }
        internal override float GetTimestepFromCourantNumber(double Co = 1, double lengthMultiplier = 0.1)
        {
            // Timestep is Co × multiplier × characteristic length ÷ average speed. With the
            // defaults, a length of 1 at speed 2 gives 0.05.
            return (float)(Co * lengthMultiplier * CharacteristicLength / AverageVelocity.Value);
        }
        internal string GetTypeString()
        {
            // Builds the label used in boundary-condition names. Any value not listed here gives
            // an empty string.
            if (Type == HVACType.ActiveInlet)
            {
                return "HVAC Active Inlet";
            }
            else if (Type == HVACType.ActiveOutlet)
            {
                return "HVAC Active Outlet";
            }
            else if (Type == HVACType.PassiveOpening)
            {
                return "HVAC Passive Opening";
            }
            else if (Type == HVACType.PassiveOutlet)
            {
                return "HVAC Passive Outlet";
            }
            else if (Type == HVACType.Throughflow)
            {
                return "HVAC Through Flow";
            }
            return "";
        }
        internal override bool HasSameConditionsAs(Inflow another)
        {
            // Mass flow is a fixed multiple of volume flow, so comparing it amounts to comparing
            // volume flows. Any non-HVAC inflow is never equal.
            return another is HVAC hvac ? hvac.Type == Type && hvac.FlowSurface.IsSameAs(FlowSurface) && hvac.MassFlowRate.Value == MassFlowRate.Value : false;
        }
    }
}

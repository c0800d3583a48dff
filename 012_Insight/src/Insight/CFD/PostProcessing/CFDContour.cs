using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Insight.Common;
using Insight.Maths;
using Insight.Octrees;
using Insight.PostProcessing;
using Insight.UserInterface;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    /// <summary>
    /// A class containing a contour.
    /// </summary>
    [Serializable()]
    [DisplayName("Contour")]
    public class CFDContour : CFDPlaneVisual, INotifyPropertyChanged, IDeserializationCallback
    {
        #region Events

        /// <summary>
        /// The propety change event is overridden so that we can use the serializer to create a deep copy of the item.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Fields

        private bool clipped;
        // Prototype setup
        private int numIntervals = 20; // Number of intervals of the contour.
        #endregion // Fields
        #region Properties

        /// <summary>
        /// Gets or sets the number of intervals to use for the contour.
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Number of Intervals")]
        [Description("The number of intervals shown on the contour.")]
        public int NumIntervals
        {
            // No range check is made. The value sizes the entity list and the per-interval arrays
            // in GenerateEntities.
            get { return numIntervals; }
            set
            {
                numIntervals = value;
                IsUpToDate = false;
                PropertyChanged.Raise(this, "NumIntervals");
            }
        }

        [Category("Appearance")]
        [DisplayName("Clipped")]
        [Description("Sets whether the contour is clipped by the min and max values.")]
        public bool Clipped
        {
            get { return clipped; }
            set
            {
                clipped = value;
                IsUpToDate = false;
                PropertyChanged.Raise(this, "Clipped");
            }
        }

        /// <summary>
        /// Gets or sets the appearance method of the contour. The options are to use the entity color or 
        /// the color map stored in the contour. 
        /// </summary>
        [Category("Appearance")]
        [DisplayName("Color Method")]
        [Description("The method used to color the visual entity. 'Constant' uses the entity color while 'ColorMap' uses the color map.")]
        [PropertyOrder(1)]
        public override ColorStyle ColorMethod
        {
            get { return this.colorMethod; }
            set
            {
                colorMethod = value;
                NotifyChanged("ColorMethod");
                IsUpToDate = false;
            }
        }

        [Browsable(false)]
        internal override bool InProject
        {
            // A null contour list counts as not in the project. Membership is tested with Contains
            // on the project list.
            get { return (CFDProject.CurrentCFDProject.Contours != null && CFDProject.CurrentCFDProject.Contours.Contains(this)); }
        }

        internal override devDept.Eyeshot.Layer Layer
        {
            get {  return AppViewModel.Viewport.ContourLayer; }
        }

        [Browsable(false)]
        internal GeometryOctree Octree { get => octree; set => octree = value; }
        #endregion // Properties

        #region Octree
        [NonSerialized]
        private GeometryOctree octree;
        #endregion // Octree

        #region Methods

        /// <summary>
        /// Prototype constructor.
        /// </summary>
        internal CFDContour()
        {
            InstantiatePreviewLabel("Preview: Contour");
        }

        /// <summary>
        /// Constructs a contour based on another contour.
        /// </summary>
        /// <param name="another"></param>
        internal CFDContour(CFDContour another) : this(another.SimulationWrapper, new SimplePlane(another.Plane), another.PlaneOffset.Value, another.Variable, another.NumIntervals, (float)another.Map.MinValue, (float)another.Map.MaxValue, another.Map.AutoLimit)
        {}

        /// <summary>
        /// Constructs a contour within reference to a wrapper.
        /// </summary>
        /// <param name="wrapper"></param>
        /// <param name="p"></param>
        /// <param name="offset"></param>
        /// <param name="s"></param>
        /// <param name="intervals"></param>
        internal CFDContour(CFDSimulationWrapper wrapper, SimplePlane p, double offset, Scalar s, int intervals = 20) : this(wrapper, p, offset, s, intervals, wrapper.Simulation.GetMinValue(s), wrapper.Simulation.GetMaxValue(s), true)
        {}

        internal CFDContour(CFDSimulationWrapper wrapper, SimplePlane p, double offset, Scalar s, int intervals, float mininmum, float maximum, bool useAutoRange = true) : this(wrapper, p, offset, new PostVariable(s), intervals, mininmum, maximum, useAutoRange) { }

        /// <summary>
        /// Entities are generated only once every input is set. IsUpToDate is set true afterwards
        /// because the setters above clear it.
        /// </summary>
        internal CFDContour(CFDSimulationWrapper wrapper, SimplePlane p, double offset, PostVariable variable, int intervals, float mininmum, float maximum, bool useAutoRange = true) : this()
        {
            SimulationWrapper = wrapper;
            // Only the normal of p is kept. The position along it comes from PlaneOffset, and the
            // new plane is built from copied components rather than sharing p.
            Plane = new SimplePlane(new Vector3D(p.AxisZ.X, p.AxisZ.Y, p.AxisZ.Z));
            Variable = variable;
            PlaneOffset = new LengthPoint(offset);
            NumIntervals = intervals;
            Map.MinValue = mininmum;
            Map.MaxValue = maximum;
            Map.AutoLimit = useAutoRange;
            Entities = GenerateEntities();
            IsUpToDate = true;
            AutoRegen = true;
        }

        /// <summary>
        /// Adds the current contour to the containing list of contours held by the CFDProject.
        /// </summary>
        internal override void AddToContainer()
        {
            CFDProject.CurrentCFDProject.Contours.Add(this);
        }

        /// <summary>
        /// Removes the current contour from the containing list of contours held by the CFDProject.
        /// </summary>
        internal override void RemoveFromContainer()
        {
            // Dropping the octree keeps a removed contour from being picked.
            CFDProject.CurrentCFDProject.Contours.Remove(this);
            Octree = null;
        }

        /// <summary>
        /// Generates the triangles comprising the contour based on the number of intervals.
        /// </summary>
        /// <returns></returns>
        internal override List<InsightMesh> GenerateEntities()
        {
            // Initialize the entity list
            List<InsightMesh> entities = new List<InsightMesh>(NumIntervals);

            // With no plane the list is empty rather than NumIntervals nulls, so ColorByColorMap's
            // count check skips it.
            if (Plane == null)
            {
                return entities;
            }

            // Setup the colormap and levels
            ColorMap map = new ColorMap((ColorMethod == ColorStyle.DefaultColorMap) ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map, NumIntervals);
            // levels must hold NumIntervals + 1 bounds, since interval i spans levels[i] to
            // levels[i + 1]. For example, 20 intervals need 21 bounds.
            double[] levels = map.GetValues(NumIntervals);
            // When not clipped, the first bound becomes float.MinValue so values below the map
            // minimum fall into the first band. Only this local array changes; the map keeps its
            // limits.
            if (!Clipped)
            {
                // We're not saving these updates because they are temporary and only affect the contour generation.
                levels[0] = float.MinValue;
            }

            // Set the last interval to float.MaxValue or colors won't apply correctly
            levels[levels.Length - 1] = float.MaxValue;

            // Starts as all nulls. If MarchingSquares is skipped or throws, every interval gets a
            // null placeholder below.
            InsightMesh[] meshForInterval = new InsightMesh[NumIntervals];

            try
            {
                if (Variable != null && DataOctree != null)
                    meshForInterval = MarchingSquares(levels);
            }
            catch (Exception)
            {
            }

            // Loop through each item in the meshForInterval array
            for (int i = 0; i < NumIntervals; i++)
            {
                InsightMesh mesh = meshForInterval[i];

                // Add the mesh if is not null
                if (mesh != null && mesh.Triangles != null && mesh.Triangles.Length > 0)
                {
                    entities.Add(mesh);

                    mesh.ColorMethod = colorMethodType.byEntity;
                    mesh.Color = (this.ColorMethod == ColorStyle.Constant) ? this.Color : map.Colors[i];
                }
                else
                {
                    // The null placeholder keeps Entities[i] aligned with interval i and
                    // map.Colors[i]. ColorByColorMap depends on this alignment.
                    entities.Add(null);
                }
            }

            // This will change the local physics coordinates into global ones for the viewport
            SimulationWrapper.TransformEntitiesToGlobalSystem(entities);

            return entities;
        }

        /// <summary>
        /// Set this visual on the Octree container in a seperate thread (as the base model is likely to be a larger VTK model).
        /// </summary>
        /// <returns></returns>
        protected override void DoWork()
        {
            // The base work produces Entities first, and the octree is built from them.
            base.DoWork();

            RegenerateOctree();
        }
        private void RegenerateOctree()
        {
            // When there are no usable meshes, the octree is cleared rather than built empty.
            if (Entities == null || Entities.Count == 0 || Entities.All(e => e == null))
            {
                Octree = null;
                return;
            }

            // Null placeholders are left out of the octree, so an index into the octree does not
            // match an interval index.
            Octree = new GeometryOctree(Entities.Where(e => e != null).ToList<Mesh>(), 5, 10);
        }

        /// <summary>
        /// Uses the color map to set the entity colors.
        /// </summary>
        internal override void ColorByColorMap()
        {
            // Entity colours and the viewport are changed on the UI thread.
            InsightApp.InUIThread(() =>
            {
                ColorMap map = new ColorMap((ColorMethod == ColorStyle.DefaultColorMap) ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map, NumIntervals);

                // If NumIntervals has changed since the last generation, the count differs and
                // recolouring waits for regeneration.
                if (Entities != null && Entities.Count == NumIntervals)
                {
                    for (int i = 0; i < NumIntervals; i++)
                    {
                        if (Entities[i] != null)
                        {
                            Entities[i].Color = map.Colors[i];
                        }
                    }
                }

                AppViewModel.InvalidateViewport();
            });
        }

        internal override void AddEntitiesAfterDeserialization()
        {
            base.AddEntitiesAfterDeserialization();
        }

        /// <summary>
        /// Gets node value from selected variable
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private float GetNodeValue(CFDNode node)
        {
            // A missing variable reads as 0 for every node.
            float nodeValue = 0;
            if (Variable != null) 
            {
                nodeValue = Variable.GetValue(node);
            }
            return nodeValue;
        }

        /// <summary>
        /// Checks each quad element in the planecut octree (3D search domain) for contour lines,
        /// then lines are tessellated and returns a list of interval meshes corresponding to the specified
        /// contour levels.
        /// </summary>
        /// <param name="levels">Array of level values by which cuts/contours will be defined by</param>
        /// <returns>Returns sorted contour lines </returns>
        private InsightMesh[] MarchingSquares(double[] levels)
        {
            // This local shadows the field and follows the levels passed in, not NumIntervals.
            int numIntervals = levels.Length - 1;           
            double[] intervalMinValue = new double[numIntervals];
            double[] intervalMaxValue = new double[numIntervals];
            InsightMesh[] intervalMeshes = new InsightMesh[numIntervals]; // output meshes for each interval (only existing levels will return valid meshes)           
            List<InsightTriangle>[] triangles = new List<InsightTriangle>[numIntervals]; // Used to construct eyeshot meshes for the intervals
            List<Point3D>[] vertices = new List<Point3D>[numIntervals];

            for (int i = 0; i < numIntervals; i++)
            {
                // Every interval gets a mesh object even if it ends up empty. GenerateEntities
                // discards those without triangles.
                intervalMeshes[i] = new InsightMesh(meshNatureType.NonSmooth) { EdgeStyle = meshEdgeStyleType.Hidden };
                triangles[i] = new List<InsightTriangle>();
                vertices[i] = new List<Point3D>();
                intervalMinValue[i] = levels[i];
                intervalMaxValue[i] = levels[i + 1];
            }

            Vector3D normVector = Plane.AxisZ;

            // Capture offset as a point near a wrapper face at which plane will search through
            Plane wrapperOffsetPlane = GetPlaneWithWrapperOffset;
            wrapperOffsetPlane.Equation.D += 7.63e-07;

            // Generate a list of voxels that lie on the plane
            List<CFDVoxel> intersectingVoxels = DataOctree.GetVoxelsCutByPlane(wrapperOffsetPlane);
            // Only leaf voxels are kept, so a region is not contoured once by a parent and again
            // by its children.
            intersectingVoxels = intersectingVoxels.Where(v => !v.HasChildren).ToList();

            // Store intervals that need to be computed for each node
            int[] voxelMinInterval = new int[intersectingVoxels.Count];
            int[] voxelMaxInterval = new int[intersectingVoxels.Count];

            // Each slot is written only by the iteration for its own voxel index, so the parallel
            // loop needs no lock here.
            List<IntPolygon>[] contourPolygons = new List<IntPolygon>[intersectingVoxels.Count];
            // Iterate voxels concurrently
            Parallel.For(0, intersectingVoxels.Count, v =>
            {
                CFDVoxel voxel = intersectingVoxels[v];

                List<CFDNode> voxelNodes = voxel.GetAllExternalNodes();
                // A voxel with no external nodes gets the range 0 to 0.
                float voxelMin = voxelNodes.Count > 0 ? voxelNodes.Min(n => GetNodeValue(n)) : 0;
                float voxelMax = voxelNodes.Count > 0 ? voxelNodes.Max(n => GetNodeValue(n)) : 0;

                // Find min and max intervals
                voxelMinInterval[v] = 0;
                // The band range is the last interval whose lower bound is at or below voxelMin,
                // through the first interval, from the top down, whose upper bound is at or above
                // voxelMax. For example, with levels 0,10,20,30 and node values 15..25, the range
                // is intervals 1 to 2. A voxelMin below levels[0] stays at 0.
                voxelMaxInterval[v] = (numIntervals) - 1;

                for (int j = 0; j < (numIntervals); j++)
                {
                    if (voxelMin < intervalMinValue[j])
                    {
                        break;
                    }
                    voxelMinInterval[v] = j;
                }

                for (int j = (numIntervals) - 1; j >= 0; j--)
                {
                    if (voxelMax > intervalMaxValue[j])
                    {
                        break;
                    }
                    voxelMaxInterval[v] = j;
                }

                IntSquare intSquare = new IntSquare(voxel, wrapperOffsetPlane, GetNodeValue);               
                contourPolygons[v] = intSquare.MonotonicPolygons;             
            }
            );

            // Iterate over individual interval levels, meshing the vertices/triangles of each interval
            Parallel.For(0, numIntervals, i =>
            {
                List<int> randomVoxelIndices = Enumerable.Range(0, intersectingVoxels.Count).ToList();
                Utilities.Shuffle(randomVoxelIndices); // attempt to ward off lock contention

                foreach (int v in randomVoxelIndices) // Select a random voxel, excludes scenarios where stale/diving nodes add false count
                {
                    // Ignore Voxels that don't participate in that interval
                    if (i < voxelMinInterval[v] || i > voxelMaxInterval[v] || contourPolygons[v].Count == 0)
                        continue;

                    // Polygons of one voxel are tessellated by several interval tasks, so one lock
                    // object guards the whole list. The Count check above guarantees that element
                    // 0 exists.
                    lock (contourPolygons[v][0].lockObj)
                        foreach (IntPolygon itrPoly in contourPolygons[v])
                        {
                            // Manage and share counter for vertices --> only counts unprocessed vertices (as numPts in these indexes)
                            InsightMesh itrMesh = itrPoly.Tessellate((float)intervalMinValue[i], (float)intervalMaxValue[i]);

                            if (itrMesh.Triangles.Length > 0)
                            { // If valid mesh results from tessellation

                                // vertices[i] and triangles[i] are touched only by the task for
                                // interval i. The tessellated indices start at 0 and are shifted
                                // by the current count; with vt = 12, triangle (0,1,2) becomes
                                // (12,13,14).
                                int vt = vertices[i].Count; // get the current vertex count
                                vertices[i].AddRange(itrMesh.Vertices); // add mesh vertices

                                foreach (IndexTriangle indexTriangle in itrMesh.Triangles)
                                {
                                    // The offsets are added to the triangle objects in place
                                    // before they are appended below.
                                    InsightTriangle itrT = (InsightTriangle)indexTriangle;
                                    itrT.V1 += vt;
                                    itrT.V2 += vt;
                                    itrT.V3 += vt;
                                }
                                // Add to valid interval triangles
                                triangles[i].AddRange(itrMesh.Triangles.Select(t => t as InsightTriangle));
                            }
                        }
                }
            }
            );

            // Generate the InsightMeshes for each interval
            Parallel.For(0, numIntervals, i =>
            {
                // Vertices and triangles are assigned before Index and Regen, which work on them.
                intervalMeshes[i].Vertices = vertices[i].ToArray();
                intervalMeshes[i].Triangles = triangles[i].ToArray();
                intervalMeshes[i].Index();
                intervalMeshes[i].Regen(1.0);
            }
            );

            return intervalMeshes;
        }

        /// <summary>
        /// Finds a line element connecting startNode and endNode that contains the search node.
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        /// <param name="nodePosition"></param>
        /// <param name="direction"></param>
        /// <param name="minusNode"></param>
        /// <param name="plusNode"></param>
        /// <returns></returns>
        private bool FindStencilContainingPoint(CFDNode startPoint, CFDNode endPoint, Point3F nodePosition, int direction, out CFDNode minusNode, out CFDNode plusNode)
        {
            // Seek intersected stencil edge along these nodes
            CFDNode prevNode = startPoint;
            // The walk runs from startPoint along the plus direction of the stencil until it
            // reaches endPoint's position, and returns the first pair of nodes that brackets
            // nodePosition.
            CFDNode nextNode = prevNode.Stencil.GetPlusNode(direction);

            // Check against same-level diving nodes
            if (nextNode == null)
            {
                // startPoint has no plus neighbour here, so a neighbour is sought from the later
                // nodes of its stack.
                if (startPoint.NodeStack != null && startPoint.NodeStack.Count > 0)
                {
                    for (int i = 1; i < startPoint.NodeStack.Count; i++)
                    {
                        prevNode = startPoint.NodeStack[i];
                        nextNode = prevNode.Stencil.GetPlusNode(direction);
                        if (nextNode != null)
                            break;
                    }
                }
            }

            // If no adjacent node was found
            if (nextNode == null)
            {
                // No neighbour at all returns false. plusNode is null in that case.
                minusNode = prevNode;
                plusNode = nextNode;
                return false;
            }

            // If a connection is found, seek the edge that sits along the point of the node
            bool goodMinus = false;
            // goodMinus becomes true only when at least one pair has been tested. Pairs are
            // compared by position, not by identity.
            while (nextNode.Position != endPoint.Position)
            {
                goodMinus = true;
                if (IsPointBetweenOtherPoints(prevNode, nextNode, nodePosition, direction))
                {
                    minusNode = prevNode;
                    plusNode = nextNode;
                    return goodMinus;
                }

                // Evaluate next couplet
                prevNode = nextNode;
                nextNode = prevNode.Stencil.GetPlusNode(direction);
                // Check for same-level diving node scenario
                if ((nextNode == null) || (nextNode == prevNode))
                {
                    // A neighbour that points back to prevNode is replaced by its Sibling. Without
                    // a Sibling the walk gives up and returns the original end nodes.
                    if ((nextNode != null) && (nextNode.Sibling != null))
                    {
                        nextNode = nextNode.Sibling;

                    }
                    else
                    {
                        minusNode = startPoint;
                        plusNode = endPoint;
                        return goodMinus;
                    }
                }
            }

            minusNode = prevNode;
            plusNode = prevNode.Stencil.GetPlusNode(direction);
            return goodMinus;
        }

        private bool IsPointBetweenOtherPoints(CFDNode startPoint, CFDNode endPoint, Point3F nodePosition, int direction)
        {
            // Both ends are inclusive, so a point lying exactly on a node matches the first pair
            // that reaches it.
            return (startPoint.Position[direction] <= nodePosition[direction] && endPoint.Position[direction] >= nodePosition[direction]);
        }

        /// <summary>
        /// Adds a quad to the list of contour vertices.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="normalDirection"></param>
        /// <param name="vertices"></param>
        /// <param name="triangles"></param>
        private void AddQuad(CFDVoxel v, int normalDirection, List<Point3D> vertices, List<InsightTriangle> triangles)
        {
            // Face index is twice the axis (0, 2 or 4). The quad's corners are flattened onto
            // PlaneOffset along the normal axis.
            int face = normalDirection * 2;
            int start = vertices.Count;

            for (int i = 0; i < 4; i++)
            {
                vertices.Add((Point3D)v.GetFaceNode(face, i).Position);
                if (normalDirection == 0)
                    vertices[start + i].X = PlaneOffset.Value;
                if (normalDirection == 1)
                    vertices[start + i].Y = PlaneOffset.Value;
                if (normalDirection == 2)
                    vertices[start + i].Z = PlaneOffset.Value;
            }
            // The two triangles fan from corner 0, which requires the face nodes to be ordered
            // around the quad.
            triangles.Add(new InsightTriangle(start, start + 1, start + 2));
            triangles.Add(new InsightTriangle(start, start + 2, start + 3));
        }

        /// <summary>
        /// Traverses the connectivity pathway defined by the two input nodes and returns the closest external
        /// node which uses that edge as a connectivity pathway
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="endNode"></param>
        /// <param name="edgeDirection"></param>
        /// <param name="edgeSign"></param>
        /// <param name="edgeLevel"></param>
        /// <returns></returns>
        internal CFDNode GetClosestExternalAlongEdge(CFDNode startNode, CFDNode endNode, int edgeDirection, bool edgeSign, int edgeLevel)
        {
            CFDNode externalNode = null;
            // notDirectConnection is true when the nodes are not direct stencil neighbours.
            // Traversal runs only in that case.
            bool notDirectConnection = !DirectConnection(edgeSign ? startNode : endNode, edgeSign ? endNode : startNode, edgeDirection);

            if (startNode.IsExternal && endNode.IsExternal && notDirectConnection)
            {
                // Traverse to the next highest level and compare edge
                externalNode = startNode.Traverse(edgeLevel + 1, edgeDirection, edgeSign);
            }

            // Only operate if we found the next node
            if (externalNode != null)
            {
                // Ensure we've maintained the edge connectivity
                if (startNode.IsExternal)
                {
                    // externalNode is non-null here only after the traversal above, which required
                    // startNode to be external.
                    externalNode = startNode.Stencil.GetNode(edgeDirection, edgeSign);
                }
                else if (endNode.IsExternal)
                {
                    externalNode = endNode.Stencil.GetNode(edgeDirection, !edgeSign);
                }

                // A node on an internal boundary that is not external is swapped for its Sibling.
                externalNode = (externalNode != null && externalNode.IsInternalBoundary && !externalNode.IsExternal) ? externalNode.Sibling : externalNode;
            }

            // Terminating condition or failure to find will result in a null return
            if (externalNode == null)
            {
                return null;
            }
            else if ((externalNode.Position != startNode.Position) && (externalNode.Position != endNode.Position))
            {
                // Only a node strictly between the two ends is returned. A node sitting at either
                // end's position gives null.
                return externalNode;
            }

            return null;
        }

        /// <summary>
        /// Determines if the two nodes are connected along the specified direction 
        /// </summary>
        /// <param name="minusNode"></param>
        /// <param name="plusNode"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        internal bool DirectConnection(CFDNode minusNode, CFDNode plusNode, int direction)
        {
            CFDNode check = minusNode.Stencil.GetPlusNode(direction);
            // Connection is tested by position, so distinct node objects at the same point count
            // as connected.
            return (check == null) ? false : check.Position == plusNode.Position;
        }

        /// <summary>
        /// Sets the name of the CFD Plane Visual based on the parameters of the wrapper and the axis.
        /// </summary>
        protected override void SetAutoName()
        {
            if (SimulationWrapper != null && Variable != null) { Name = Variable.Name + " at " + GetPlaneString(); }
            else Name = "Contour";
        }

        /// <summary>
        /// Responds to changes in the map and invalidates the contour entities.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Map changes made during regeneration, or to a contour outside the project, are
            // ignored. Palette and Alpha only recolour. The map's own interval count is ignored
            // because the contour's NumIntervals governs.
            if (!IsRegenActive)
            {
                // Ignore certain properties
                if (!InProject) { return; }
                else if (e.PropertyName == "Name" || e.PropertyName == "NumIntervals") { return; }
                else if (e.PropertyName == "Palette" || e.PropertyName == "Alpha") { RecolorEntities(); }
                else IsUpToDate = false;
            }
        }

        /// <summary>
        /// This method is used to refresh any items belonging to this object.
        /// For example, if the cutting plane changes, the combo box in the propertygrid referenceing 
        /// the visuals collection must change accordingly. This method will iterate through the visuals
        /// to accomplish this.
        /// </summary>
        /// <param name="propertyName"></param>
        internal override void NotifyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, propertyName);
        }

        public void OnDeserialization(object sender)
        {
            // The octree is not serialized, so it is rebuilt from the restored entities.
            RegenerateOctree();
        }
        #endregion
    }
}

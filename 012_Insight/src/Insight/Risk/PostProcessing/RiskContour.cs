/*
 * Builds filled contour bands of a risk analysis value on a cutting plane, one mesh per interval
 * between colour-map levels. GenerateEntities rejects data types that don't suit the included
 * simulations, widens the outer levels and calls MarchingSquares. That method finds octree voxels
 * cut by the plane, works out in parallel which intervals each voxel can touch and builds its unit
 * squares, then tessellates each interval on its own thread into that interval's mesh. Most
 * property and map changes only mark the contour stale, while palette-only changes recolour the
 * existing meshes.
 */
namespace Insight.Risk.PostProcessing
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    using CFD;
    using ViewModels;
    using Maths;
    using Octrees;
    using Common;
    using Insight.PostProcessing;
    using UserInterface;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;

    using Point = System.Windows.Point;
    using System.Windows.Threading;

    [Serializable]
    public class RiskContour : RiskPlaneVisual, INotifyPropertyChanged
    {
        /// <summary>
        /// Default band count; the setters below only flag the contour stale and raise a change,
        /// they never rebuild meshes themselves.
        /// </summary>
        private int numIntervals = 20;
        private bool clipped;

        /// <summary>
        /// The number of intervals chosen when generating the contour.
        /// </summary>
        [Category("Appearance"), DisplayName("Number of Intervals"),
        Description("The number of intervals shown on the contour.")]
        public int NumIntervals
        {
            get { return numIntervals; }
            set
            {
                numIntervals = value;
                IsUpToDate = false;
                PropertyChanged.Raise(this, "NumIntervals");
            }
        }

        /// <summary>
        /// Whether both colors outside the range should be shown.
        /// </summary>
        [Category("Appearance"), DisplayName("Clipped"),
        Description("Sets whether the contour is clipped by the min and max values.")]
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
        /// True only while the current project's RiskContours list holds this instance;
        /// Map_PropertyChanged ignores map edits otherwise.
        /// </summary>
        internal override bool InProject
        {
            get
            {
                return CFDProject.CurrentCFDProject.RiskContours != null &&
                    CFDProject.CurrentCFDProject.RiskContours.Contains(this);
            }
        }

        internal override devDept.Eyeshot.Layer Layer { get { return AppViewModel.Viewport.ContourLayer; } }

        internal RiskContour()
        {
            this.InstantiatePreviewLabel("Preview: Risk Contour");
            this.HookUpEvents();
        }

        internal RiskContour(RiskAnalysis analysis, SimplePlane p, double offset, int intervals, float minimum, float maximum, bool useAutoRange = false)
            : this()
        {
            Analysis = analysis;
            // Only the normal of p is copied into a fresh plane; the offset is supplied separately
            // through PlaneOffset.
            Plane = new SimplePlane(new Vector3D(p.AxisZ.X, p.AxisZ.Y, p.AxisZ.Z));
            Variable = Analysis.Variable;
            PlaneOffset = new LengthPoint(offset + 7.63e-07);
            NumIntervals = intervals;
            Map.MinValue = minimum;
            Map.MaxValue = maximum;
            Map.AutoLimit = useAutoRange;
            // The setters above each cleared IsUpToDate, so it is set back to true only after the
            // meshes exist.
            Entities = GenerateEntities();
            IsUpToDate = true;
        }

        protected override void SetAutoName()
        {
            if (Analysis != null)
                Name = "Exceedance of " + (ExceedanceType == ExceedanceType.GreaterThan ? ">" : "<") + Exceedance.ToString() + " " +
                    Analysis.Variable.UnitString + " at " + GetPlaneString();
            else
                Name = "Contour";
        }

        internal override List<InsightMesh> GenerateEntities()
        {
            var meshes = new List<InsightMesh>(NumIntervals);
            if (Plane == null)
                return meshes;

            // All on an empty list is true, so no included simulations counts as
            // wind-or-ventilation only, while a null list counts as not.
            bool windOrVentilationOnly = Analysis.IncludedSimulations != null &&
                Analysis.IncludedSimulations.All(w => w is WindSimulation || w is VentilationSimulation);
            // Probability contours return nothing unless every simulation is wind or ventilation,
            // and frequency or risk contours return nothing when they all are.
            if (DataType == RiskDataType.Probability) { if (!windOrVentilationOnly) return meshes; }
            else if (DataType == RiskDataType.Frequency || DataType == RiskDataType.Risk) { if (windOrVentilationOnly) return meshes; }

            var colorMap = new ColorMap(ColorMethod == ColorStyle.ColorMap ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map, NumIntervals);
            // Outer levels are widened so the first band catches everything below the minimum
            // unless Clipped, and the last band always catches everything above the maximum.
            var levels = colorMap.GetValues(NumIntervals);
            if (!Clipped)
                levels[0] = -float.MaxValue;
            levels[levels.Length - 1] = float.MaxValue;

            // Starts as all nulls, so if the variable or octree is missing, or tessellation
            // throws, every slot below becomes a null entry.
            InsightMesh[] intervalMeshes = new InsightMesh[NumIntervals];
            
            try
            {
                if (Variable != null && Analysis.Octree != null)
                    intervalMeshes = MarchingSquares(levels);
            }
            catch (Exception)
            {
            }

            // One list entry per interval, null when empty, keeps index i matched to
            // colorMap.Colors[i]; ColorByColorMap relies on that count.
            for (int i = 0; i < NumIntervals; i++)
            {
                var m = intervalMeshes[i];
                if (m != null && m.Triangles != null && m.Triangles.Length > 0)
                {
                    meshes.Add(m);
                    m.ColorMethod = colorMethodType.byEntity;
                    m.Color = ColorMethod == ColorStyle.Constant ? Color : colorMap.Colors[i];
                }
                else meshes.Add(null);
            }

            return meshes;
        }

        private InsightMesh[] MarchingSquares(double[] levels)
        {
            // Levels are boundaries, so n+1 values give n intervals; e.g. [-Max, 0.2, 0.4, Max]
            // gives [-Max,0.2], [0.2,0.4] and [0.4,Max]. This local shadows the field.
            int numIntervals = levels.Length - 1;
            double[] intervalMinValue = new double[numIntervals];
            double[] intervalMaxValue = new double[numIntervals];

            InsightMesh[] intervalMeshes = new InsightMesh[numIntervals];
            var trianglesLists = new List<InsightTriangle>[numIntervals];
            var verticesLists = new List<Point3D>[numIntervals];
            // Each interval owns its own mesh and lists, so the per-interval threads later never
            // write to the same collection.
            for (int i = 0; i < numIntervals; i++)
            {
                intervalMeshes[i] = new InsightMesh(meshNatureType.NoSmoothWithAngleThreshold)
                { EdgeStyle = meshEdgeStyleType.HiddenSharp };
                trianglesLists[i] = new List<InsightTriangle>();
                verticesLists[i] = new List<Point3D>();
                intervalMinValue[i] = levels[i];
                intervalMaxValue[i] = levels[i + 1];
            }
            var normalDirection = Plane.NormalCoordinate;
            var wrapperOffsetPlane = GetPlaneWithWrapperOffset;

            // Only iterate over voxels with nodes on either side of this plane in the normal direction.
            var intersectingVoxels = DataOctree.GetVoxelsCutByPlane(wrapperOffsetPlane);

            var voxelMinInterval = new int[intersectingVoxels.Count];
            var voxelMaxInterval = new int[intersectingVoxels.Count];
            var contourSquares = new List<ContourSquare<RiskNode, RiskEdge>>[intersectingVoxels.Count];

            Parallel.For(0, intersectingVoxels.Count, v =>
            {
                var voxel = intersectingVoxels[v];
                var minValue = voxel.GetMinValue(GetNodeValue);
                var maxValue = voxel.GetMaxValue(GetNodeValue);

                voxelMinInterval[v] = 0;
                voxelMaxInterval[v] = numIntervals - 1;

                // The lowest interval a voxel can touch is the last one whose lower bound is at or
                // below the voxel minimum; with the levels above and a minimum of 0.3 this is
                // interval 1.
                for (int m = 0; m < numIntervals; m++)
                {
                    double min = intervalMinValue[m];

                    if (minValue >= min)
                        voxelMinInterval[v] = m;
                    else break;
                }

                // Symmetrically from the top: a maximum of 0.35 gives interval 1, so only that
                // band is tessellated. A NaN value fails every comparison and leaves the full
                // range 0 to n-1.
                for (int m = numIntervals - 1; m >= 0; m--)
                {
                    double max = intervalMaxValue[m];

                    if (maxValue <= max)
                        voxelMaxInterval[v] = m;
                    else break;
                }

                // A flat voxel on a boundary, min = max = 0.4, yields min interval 2 and max
                // interval 1; the clamp makes it interval 2 alone.
                if (voxelMaxInterval[v] < voxelMinInterval[v])
                    voxelMaxInterval[v] = voxelMinInterval[v];

                // Each of the four corners, taken anticlockwise about the plane normal, is paired
                // with its shifted counterpart, and the pair is narrowed to bracket the plane
                // before the voxel's unit squares are built.
                var antiClockwiseNodes = voxel.GetAntiClockwiseNodes(normalDirection, false);
                var antiClockwiseNodesShifted = voxel.GetAntiClockwiseNodes(normalDirection, true);
                var interpolatedNodes = new InterpolatedNode[4];
                var interpolatedNodesShifted = new InterpolatedNode[4];
                for (int i = 0; i < 4; i++)
                    interpolatedNodes[i] = new InterpolatedNode(antiClockwiseNodes[i], antiClockwiseNodesShifted[i], wrapperOffsetPlane, normalDirection, GetNodeValue);
                contourSquares[v] = ContourSquare<RiskNode, RiskEdge>.GetUnitSquares(interpolatedNodes, interpolatedNodesShifted, GetNodeValue);
            });

            Parallel.For(0, numIntervals, i =>
            {
                // Every interval visits the voxels in its own random order, so threads working on
                // different intervals tend to be at different voxels and contend less for the
                // per-voxel lock.
                var shuffled = Enumerable.Range(0, intersectingVoxels.Count).ToList();
                shuffled.Shuffle();
                foreach (var index in shuffled)
                {
                    // Intervals outside the voxel's precomputed range are skipped; the lock on the
                    // first square's lockObj stops two interval threads tessellating the same
                    // voxel's squares at once.
                    if (i >= voxelMinInterval[index] && i <= voxelMaxInterval[index])
                        lock (contourSquares[index][0].lockObj)
                            foreach (var square in contourSquares[index])
                            {
                                var intervalMesh = square.Tessellate((float)intervalMinValue[i], (float)intervalMaxValue[i]);
                                if (intervalMesh.Triangles.Length > 0)
                                {
                                    // Tessellated triangles index their own vertex array, so
                                    // indices are shifted by the vertices already collected; with
                                    // 12 present, triangle (0,1,2) becomes (12,13,14).
                                    int vertexCount = verticesLists[i].Count;
                                    verticesLists[i].AddRange(intervalMesh.Vertices);
                                    foreach (var triangle in intervalMesh.Triangles)
                                    {
                                        triangle.V1 += vertexCount;
                                        triangle.V2 += vertexCount;
                                        triangle.V3 += vertexCount;
                                    }
                                    trianglesLists[i].AddRange(intervalMesh.Triangles.Select(t => t as InsightTriangle));
                                }
                            }
                }
            });

            Parallel.For(0, numIntervals, i =>
            {
                // Each mesh is filled only from its own lists, so these iterations share no data.
                intervalMeshes[i].Vertices = verticesLists[i].ToArray();
                intervalMeshes[i].Triangles = trianglesLists[i].ToArray();
                intervalMeshes[i].Index();
                intervalMeshes[i].Regen(1);
            });

            return intervalMeshes;
        }

        internal override void ColorByColorMap()
        {
            // Runs on the UI thread; recolouring is skipped when the entity count no longer
            // matches NumIntervals, but the viewport is invalidated either way.
            InsightApp.InUIThread(() =>
            {
                ColorMap colorMap = new ColorMap(ColorMethod == ColorStyle.ColorMap ? CFDProject.CurrentCFDProject.ProjectSettings.DefaultColorMap : Map, NumIntervals);
                if (Entities != null && Entities.Count == NumIntervals)
                {
                    for (int i = 0; i < NumIntervals; i++)
                        if (Entities[i] != null)
                            Entities[i].Color = colorMap.Colors[i];
                }
                AppViewModel.InvalidateViewport(false);
            });
        }
        
        internal override void NotifyChanged(string propertyName)
        {
            PropertyChanged.Raise(this, propertyName);
        }

        internal override void AddToContainer()
        {
            CFDProject.CurrentCFDProject.RiskContours.Add(this);
        }

        internal override void RemoveFromContainer()
        {
            CFDProject.CurrentCFDProject.RiskContours.Remove(this);
        }

        protected override void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Map edits are ignored during regeneration, for contours not in the project, and for
            // Name or NumIntervals; palette, alpha and reversal only recolour, and any other
            // change, such as the range, marks the contour for regeneration.
            if (IsRegenActive) { return; }
            if (!InProject) { return; }

            if (e.PropertyName == "Name" || e.PropertyName == "NumIntervals") { return; }

            if (e.PropertyName == "Palette" || e.PropertyName == "Alpha" || e.PropertyName == "Reversed")
                RecolorEntities();
            else
                IsUpToDate = false;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

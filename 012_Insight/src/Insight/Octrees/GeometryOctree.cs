/*
 * Builds an octree of triangles in one of three ways: from a single geometry, from several
 * geometries' existing octrees clipped to a box, or from Eyeshot meshes. Each constructor sets
 * Settings, creates a root voxel whose Root points back at this tree, fills that voxel's
 * ContainedObjects with candidate triangles, and then calls Create with the bounds. DivideLevel
 * runs before each level is split. It works out AdjustedMaxTriangles, which the voxels'
 * DivideCondition compares against, so that the predicted voxel count stays near MaxVoxels. The
 * other methods query the built tree for distinct triangles, ray intersection parameters, or
 * viewport highlight meshes.
 */
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Drawing;
using System.Collections.Concurrent;

namespace Insight.Octrees
{
  internal class GeometryOctree : NodeOctree<GeometryNode, GeometryEdge, GeometryFace, GeometryVoxel, InsightTriangle, GeometryOctree>
  {
    private GeometryOctreeSettings settings;
    /// <summary>
    /// The setter writes the same object to this typed field and to base.Settings. Assigning only
    /// one of them would leave the base class and this class reading different settings.
    /// </summary>
    internal GeometryOctreeSettings Settings
    {
      get { return settings; }
      set
      {
        settings = value;
        base.Settings = value;
      }
    }
    internal Geometry.Geometry Geometry { get; set; }
    /// <summary>
    /// Defaults to 3. Only the single-geometry constructor overwrites it, from its accurateLevel
    /// argument.
    /// </summary>
    int accurateCalcLevel = 3;
    internal int AccurateCalcLevel { get { return accurateCalcLevel; } set { accurateCalcLevel = value; } }


    /// <summary>
    /// Creates default settings only, with no root voxel, geometry or triangles, and never calls
    /// Create.
    /// </summary>
    public GeometryOctree()
    {
      Settings = new GeometryOctreeSettings();
    }

    /// <param name="minPoint">optional parameter - min point of box of geometry to be fully contained within created octree (assumes that min/maxPoints were also specified from external get traversed object call so that it's easier to filter the triangles used to set up the tree, then hit intersections found later.</param>
    /// <param name="maxPoint">optional parameter - max point of box of geometry to be fully contained within created octree</param>
    internal GeometryOctree(Geometry.Geometry geometry, int maxLevel, int maxTriangles, int maxVoxels = int.MaxValue, double minEdgeLength = 0, Point3D minPoint = null, Point3D maxPoint = null, int accurateLevel = 3)
    {
      Geometry = geometry;
      Settings = new GeometryOctreeSettings()
      {
        MaxLevel = maxLevel,
        MaxTriangles = maxTriangles,
        MaxVoxels = maxVoxels,
        MinEdgeLength = minEdgeLength
      };
      // The root voxel is created before its triangles are chosen, because the bounded branch
      // below filters triangles through this voxel.
      Voxel = new GeometryVoxel { Root = this };

      if (geometry.isReportingProgress)
        InsightApp.Current.ReportProgress(99.0);

      AccurateCalcLevel = accurateLevel;

      // Only minPoint decides whether bounds were given. When it is null, both corners come from
      // the geometry instead.
      bool boundsSpecified = minPoint != null;
      if (!boundsSpecified)
      {
        minPoint = geometry.MinPoint;
        maxPoint = geometry.MaxPoint;

        // Pads each corner by 0.001 on every axis, so geometry min (0,0,0) becomes
        // (-0.001,-0.001,-0.001) and triangles on the geometry's outer faces lie strictly inside
        // the root box.
        Vector3D diag = 0.001 * new Vector3D(1, 1, 1);
        minPoint -= diag;
        maxPoint += diag;
      }
      if (!boundsSpecified)
      {
        // The padded box encloses the whole geometry, so every triangle is kept without an
        // intersection test.
        Voxel.ContainedObjects = geometry.GetAllTriangles();
      }
      else
      {
        // Corner nodes 0 and 7 get the given min and max before filtering, so the root voxel has
        // its extent when each triangle is tested against it.
        Voxel.Nodes[0] = new GeometryNode();
        Voxel.Nodes[7] = new GeometryNode();
        Voxel.Nodes[0].Position = (Point3F)minPoint;
        Voxel.Nodes[7].Position = (Point3F)maxPoint;
        Voxel.ContainedObjects = geometry.GetAllTriangles(t => Voxel.VoxelTriangleIntersection(t, false));
      }
      Create(minPoint, maxPoint);

      if (geometry.isReportingProgress)
        InsightApp.Current.ResetProgress();
    }

    /// <summary>
    /// No fallback computes the bounds here, so minPoint and maxPoint must both be given, and every
    /// geometry in the list must already have an Octree to query.
    /// </summary>
    internal GeometryOctree(List<Geometry.Geometry> geometries, int maxLevel, int maxTriangles, int maxVoxels = int.MaxValue, double minEdgeLength = 0, Point3D minPoint = null, Point3D maxPoint = null, bool inParallel = true, Func<Level<GeometryVoxel, GeometryFace, InsightTriangle, GeometryOctree>, bool> levelDivideCondition = null)
    {
      this.Geometry = null;
      Settings = new GeometryOctreeSettings()
      {
        MaxLevel = maxLevel,
        MaxTriangles = maxTriangles,
        MaxVoxels = maxVoxels,
        MinEdgeLength = minEdgeLength
      };

      Voxel = new GeometryVoxel { Root = this };

      LevelDivideCondition = levelDivideCondition;

      Voxel.Nodes[0] = new GeometryNode();
      Voxel.Nodes[7] = new GeometryNode();
      Voxel.Nodes[0].Position = (Point3F)minPoint;
      Voxel.Nodes[7].Position = (Point3F)maxPoint;

      List<InsightTriangle> triangles = new List<InsightTriangle>();
      for (int g = 0; g < geometries.Count; g++)
      {
        List<GeometryVoxel> containedOverlap = new List<GeometryVoxel>();
        List<GeometryVoxel> overlapping = new List<GeometryVoxel>();
        List<InsightTriangle> trianglesOverlapVoxel = new List<InsightTriangle>();
        List<InsightTriangle> trianglesContained = new List<InsightTriangle>();

        // Splits the source octree's voxels into those lying wholly inside the box, whose
        // triangles are kept as they are, and those only overlapping it, whose triangles need an
        // exact test.
        geometries[g].Octree.Voxel.GetAllInOrIntersectingBox(minPoint, maxPoint, containedOverlap, overlapping);
        foreach (GeometryVoxel v in containedOverlap)
          trianglesContained.AddRange(v.ContainedObjects);

        foreach (GeometryVoxel v in overlapping)
          trianglesOverlapVoxel.AddRange(v.ContainedObjects);
        // A triangle held by several overlapping voxels appears once per voxel, so duplicates are
        // removed before the costlier intersection test.
        trianglesOverlapVoxel = trianglesOverlapVoxel.Distinct().ToList();

        foreach (InsightTriangle t in trianglesOverlapVoxel)
          if (Voxel.VoxelTriangleIntersection(t, false))
            trianglesContained.Add(t);

        // A triangle can come both from a contained voxel and from passing the overlap test, so
        // the list is made distinct again before it joins the combined list.
        triangles.AddRange(trianglesContained.Distinct().ToList());
      }

      Voxel.ContainedObjects = new List<InsightTriangle>(triangles.Count);
      Voxel.ContainedObjects.AddRange(triangles);

      // Only this constructor passes inParallel through to Create.
      Create(minPoint, maxPoint, inParallel);
    }

    internal GeometryOctree(Mesh m, int maxLevel, int maxTriangles, int maxVoxels = int.MaxValue, double minEdgeLength = 0, Point3D minPoint = null, Point3D maxPoint = null) :
      this(new List<Mesh>(1) { m}, maxLevel, maxTriangles, maxVoxels, minEdgeLength, minPoint, maxPoint)
    {

    }

    internal GeometryOctree(List<Mesh> entities, int maxLevel, int maxTriangles, int maxVoxels = int.MaxValue, double minEdgeLength = 0, Point3D minPoint = null, Point3D maxPoint = null)
    {
      Geometry = null;
      Settings = new GeometryOctreeSettings()
      {
        MaxLevel = maxLevel,
        MaxTriangles = maxTriangles,
        MaxVoxels = maxVoxels,
        MinEdgeLength = minEdgeLength
      };

      Voxel = new GeometryVoxel { Root = this };

      bool boundsSpecified = minPoint != null;
      if (!boundsSpecified)
      {
        // Bounding boxes are refreshed first so that BoxMin and BoxMax are current before they are
        // combined.
        entities.ForEach(m => m.UpdateBoundingBox(null, null));

        List<Point3D> mins = entities.Select(m => m.BoxMin).ToList();
        List<Point3D> maxs = entities.Select(m => m.BoxMax).ToList();
        // Takes the minimum of each component separately: mins (0,5,2) and (1,3,4) give (0,3,2),
        // which may match neither mesh's corner.
        minPoint = new Point3D(mins.Min(p => p.X), mins.Min(p => p.Y), mins.Min(p => p.Z));
        maxPoint = new Point3D(maxs.Max(p => p.X), maxs.Max(p => p.Y), maxs.Max(p => p.Z));

        Vector3D diag = .001 * new Vector3D(1, 1, 1);
        minPoint -= diag;
        maxPoint += diag;
      }

      List<InsightTriangle> triangles = new List<InsightTriangle>(entities.Sum(m => m.Triangles.Length));
      for (int i = 0; i < entities.Count; i++)
        triangles.AddRange(entities[i].Triangles.Select(t => t as InsightTriangle));

      if (!boundsSpecified)
      {
        Voxel.ContainedObjects = new List<InsightTriangle>(triangles.Count);
        Voxel.ContainedObjects.AddRange(triangles);
      }
      else
      {
        Point3F min = (Point3F)minPoint;
        Point3F max = (Point3F)maxPoint;
        // This constructor never sets the root's corner nodes, so the overload that takes explicit
        // min and max is used to clip the triangles to the given box.
        Voxel.ContainedObjects = new List<InsightTriangle>(triangles.Where(t => Voxel.VoxelTriangleIntersection(t, min, max, false)).ToList());
      }

      Create(minPoint, maxPoint);
    }

    internal override void DivideLevel(Level<GeometryVoxel, GeometryFace, InsightTriangle, GeometryOctree> currentLevel, Level<GeometryVoxel, GeometryFace, InsightTriangle, GeometryOctree> newLevel, bool inParallel = true)
    {
      // Assumes the level has at least one voxel, because Max over an empty sequence throws.
      int maxNumThisLevel = currentLevel.Voxels.Max(v => v.ContainedObjects.Count);
      if (currentLevel.NumLevel == 0)
        Settings.AdjustedMaxTriangles = settings.MaxTriangles;
      else
      {
        // Scales the fullest voxel's count by 0.5 for each level left, with MaxTriangles as the
        // floor. For example, MaxLevel 8 at level 6 with 4000 triangles gives 4000*0.25=1000
        // against a floor of 200.
        int gAdjustedMaxTriangles = (int)Math.Max(Settings.MaxTriangles, maxNumThisLevel * Math.Pow(.5, Settings.MaxLevel - (double)currentLevel.NumLevel));

        if (Settings.MaxVoxels > 0 && Settings.MaxVoxels < int.MaxValue)
        {
          //number of voxels to use must be greater than current created voxels = current descendents
          double aim = (double)Settings.MaxVoxels - GetNumVoxelsUndivided();
          // Once the voxel budget is used up, the threshold becomes int.MaxValue, so
          // DivideCondition fails for every voxel and splitting stops.
          if (aim <= 0.0)
            gAdjustedMaxTriangles = int.MaxValue;
          else
          {
            int min = Settings.MaxTriangles;
            int max = Math.Max(maxNumThisLevel, settings.MaxTriangles);
            int currentNumTriangles = (int)Math.Round((min + max) * .5);

            // Bisects the threshold. Too many predicted voxels raise min, because a higher
            // threshold means fewer splits. The loop ends when max-min is 2 or less. For example,
            // min 200 and max 4000 start at 2100. This result replaces the scaled value from
            // above.
            while ((max - min >2))
            {
              double numVoxelsPredicted = currentLevel.Voxels.Sum(v => v.PredictDescendents(currentNumTriangles));
              if (numVoxelsPredicted > aim)
                min = currentNumTriangles;
              else if (numVoxelsPredicted <= aim)
                max = currentNumTriangles;
              currentNumTriangles = (int)Math.Round((min + max) * .5);
            }
            gAdjustedMaxTriangles = currentNumTriangles;
          }
        }

        Settings.AdjustedMaxTriangles = gAdjustedMaxTriangles;
      }

      base.DivideLevel(currentLevel, newLevel, inParallel);
    }

    /// <summary>
    /// Each triangle gets three vertices of its own, with no sharing, and its IndexTriangle points
    /// at the last three added. The red mesh at alpha 50 is added straight to the viewport.
    /// </summary>
    public void HighlightContainedTriangles(GeometryVoxel v)
    {
      List<Point3D> pts = new List<Point3D>();
      List<IndexTriangle> tris = new List<IndexTriangle>();
      foreach (InsightTriangle t in v.ContainedObjects)
      {
        var pts3d = t.GetPoints();
        pts.Add(pts3d.Item1);
        pts.Add(pts3d.Item2);
        pts.Add(pts3d.Item3);
        tris.Add(new IndexTriangle(pts.Count - 3, pts.Count - 2, pts.Count - 1));
      }
      Mesh mesh = new Mesh(meshNatureType.Smooth) { Vertices = pts.ToArray(), Triangles = tris.ToArray(), ColorMethod = colorMethodType.byEntity, Color = Color.FromArgb(50, Color.Red) };
      AppViewModel.Viewport.AddEntity(mesh);
    }

    public void HighlightUniqueContainedTriangles(List<GeometryVoxel> voxels)
    {
      InsightTriangle.Show(UniqueContainedTriangles(voxels), Color.FromArgb(50, Color.Red));
    }

    public void HighlightTraversedTriangles(Point3D P0, Vector3D D)
    {

      // The third argument is the flag that RayUniqueTraversedTrianglesAll passes as infiniteRay,
      // so here only the traversal for a finite ray is shown.
      List<InsightTriangle> trianglesTraversed = GetTraversedObjects(P0, D, false);
      List<Point3D> pts = new List<Point3D>();
      List<IndexTriangle> tris = new List<IndexTriangle>();
      foreach (InsightTriangle t in trianglesTraversed)
      {
        var pts3d = t.GetPoints();
        var v1 = pts3d.Item1;
        var v2 = pts3d.Item2;
        var v3 = pts3d.Item3;

        pts.Add(v1);
        pts.Add(v2);
        pts.Add(v3);
        tris.Add(new IndexTriangle(pts.Count - 3, pts.Count - 2, pts.Count - 1));
      }
      Mesh mesh = new Mesh(meshNatureType.Smooth) { Vertices = pts.ToArray(), Triangles = tris.ToArray(), ColorMethod = colorMethodType.byEntity, Color = Color.FromArgb(50, Color.Red) };
      // Unlike HighlightContainedTriangles, this mesh and the ray line go on the preview layer.
      AppViewModel.Viewport.AddRemoveEntities(mesh, AppViewModel.Viewport.PreviewLayer, add: true);

      // The blue line runs from P0 to P0+D, so the length of D sets how long the drawn ray is.
      Line traversalVector = new Line(new Point3D(P0.X, P0.Y, P0.Z), P0 + D) { ColorMethod = colorMethodType.byEntity, Color = Color.Blue, LineWeightMethod = colorMethodType.byEntity, LineWeight = 2 };
      AppViewModel.Viewport.AddRemoveEntities(traversalVector, AppViewModel.Viewport.PreviewLayer, add: true);
    }

    internal List<InsightTriangle> UniqueContainedTriangles(List<GeometryVoxel> voxels)
    {
      // Voxels whose ContainedObjects is null add nothing to the capacity and are skipped in the
      // loop.
      List<InsightTriangle> containedTriangles = new List<InsightTriangle>(voxels.Sum(v => v.ContainedObjects == null ? 0 : v.ContainedObjects.Count));
      foreach (GeometryVoxel v in voxels)
      {
        if (v.ContainedObjects != null)
          containedTriangles.AddRange(v.ContainedObjects);
      }

      containedTriangles = containedTriangles.Distinct().ToList(); 

      // When the geometry is not up to date, the voxels may still hold triangles it no longer has.
      // Intersecting with its current triangles drops those and keeps the result distinct.
      if (Geometry != null && !Geometry.IsUpToDate)
        containedTriangles = containedTriangles.Intersect(Geometry.GetAllTriangles()).ToList();

      return containedTriangles;
    }

    internal List<double> getTList(Point3D P0, Vector3D D, bool includeEdges = false, bool distinct = false)
    {
      List<InsightTriangle> trianglesTraversed = GetTraversedObjects(P0, D, false);

      // Returns the ray parameters from RayTriangleIntersections, computed only over the triangles
      // the octree traversal reached.
      return InsightTriangle.RayTriangleIntersections(P0, D, trianglesTraversed, includeEdges, distinct);
    }

    internal static List<InsightTriangle> RayUniqueTraversedTrianglesAll(Point3D P0, Vector3D D, bool infiniteRay = false)
    {
      List<InsightTriangle> allTraversedTriangles = new List<InsightTriangle>();
      // Only enabled geometries that have an octree in the current project are searched. Their
      // results are appended one geometry after another.
      foreach (Geometry.Geometry geo in Project.Current.Geometry.Where(g=>g.Enabled && g.Octree != null))
      {
        allTraversedTriangles.AddRange(geo.Octree.GetTraversedObjects(P0, D, infiniteRay));
      }
      return allTraversedTriangles;
    }
  }
}

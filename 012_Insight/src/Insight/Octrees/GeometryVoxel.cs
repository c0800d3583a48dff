/*
 * Spreads a voxel's triangles among its child voxels, decides whether the voxel should be divided,
 * and estimates how many descendants a triangle threshold would produce.
 * GeometryOctree.DivideLevel uses that estimate in its threshold search.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Insight.Common;
using static Insight.Common.Utilities;
using Insight.Geometry;
using Insight.Maths;
using Insight.ViewModels;

namespace Insight.Octrees
{
  internal class GeometryVoxel : NodeVoxel<GeometryNode, GeometryEdge, GeometryFace, GeometryVoxel, InsightTriangle, GeometryOctree>
  {
    public GeometryVoxel() { }
    internal override void PopulateContainedObjects()
    {
      // Along an axis split into exactly two children, the child range is found by comparing
      // against the centre. Other axes compute indices from StandardStep.
      bool ni2 = Level.ni == 2;
      bool nj2 = Level.nj == 2;
      bool nk2 = Level.nk == 2;

      var (cx,cy,cz) = GetCenterPoint();

      // The exact triangle-box test runs only at odd levels or when MinEdgeLength is positive, and
      // never at the root. Elsewhere a child receives every triangle whose bounding box reaches
      // its cell.
      bool useExactTriangleBox = Root.Settings.MinEdgeLength > 0 || Level.NumLevel%2 != 0;
      if (Level.NumLevel == 0)
        useExactTriangleBox = false;

      // Only the root splits its triangle list across several partitions. Deeper voxels use a
      // single partition.
      int numPartitions = Level.NumLevel == 0 ? ProjectOptions.parallelOptions.MaxDegreeOfParallelism : 1;
      var rangePartitioner = CreatePartitioner(ContainedObjects, numPartitions);

      if (ContainedObjects.Count > 0)
      {
        // Locks exist only when more than one partition runs, because concurrent Adds to the same
        // child list would race. A single partition adds without locking.
        object[] childLocks = numPartitions > 1 ? Children.Select(c=> new object()).ToArray() : null;
        Parallel.ForEach(rangePartitioner, part =>
        {
          for (int iTri = part.Item1; iTri < part.Item2; iTri++)
          {
            InsightTriangle t = ContainedObjects[iTri];
            int iMin = 0, jMin = 0, kMin = 0, iMax = Level.ni - 1, jMax = Level.nj - 1, kMax = Level.nk - 1;

            var (minTx, maxTx, minTy, maxTy, minTz, maxTz) = t.GetBoundingBox();


            if (ni2)
            {
              // A triangle wholly above the centre goes only to the upper child, and one wholly
              // below goes only to the lower child. One that straddles the centre keeps both.
              if (minTx > cx) { iMin = 1; }
              else if (maxTx< cx) iMax = 0;
            }
            else
            {
              if (minTx > MinPoint.X)
                iMin = Math.Min((int)((minTx - MinPoint.X) / Level.StandardStep.X), iMax);
              if (maxTx < MaxPoint.X)
                iMax = Math.Min((int)((maxTx - MinPoint.X) / Level.StandardStep.X), iMax);
            }
            if (nj2)
            {
              if (minTy > cy) { jMin = 1; }
              else if (maxTy< cy) jMax = 0;
            }
            else
            {
              if (minTy > MinPoint.Y)
                jMin = Math.Min((int)((minTy - MinPoint.Y) / Level.StandardStep.Y), jMax);
              if (maxTy < MaxPoint.Y)
                jMax = Math.Min((int)((maxTy - MinPoint.Y) / Level.StandardStep.Y), jMax);
            }
            if (nk2)
            {
              if (minTz > cz) { kMin = 1; }
              else if (maxTz< cz) kMax = 0;
            }
            else
            {
              if (minTz > MinPoint.Z)
                kMin = Math.Min((int)((minTz - MinPoint.Z) / Level.StandardStep.Z), kMax);
              if (maxTz < MaxPoint.Z)
                kMax = Math.Min((int)((maxTz - MinPoint.Z) / Level.StandardStep.Z), kMax);
            }

            for (int k = kMin; k <= kMax; k++)
            {
              int kNinj = k * Level.ninj;
              for (int j = jMin; j <= jMax; j++)
              {
                int jNi = j * Level.ni;
                for (int i = iMin; i <= iMax; i++)
                {
                  // Child index i + j*ni + k*ni*nj means i varies fastest.
                  int child = (i + jNi + kNinj);
                  if (!useExactTriangleBox || Children[child].TriangleOverlap(t))
                    if (numPartitions > 1)
                    {
                      lock (childLocks[child])
                        Children[child].ContainedObjects.Add(t);
                    }
                    else
                      Children[child].ContainedObjects.Add(t);
                }
              }
            }
          }
        });
      }
    }

    internal override bool DivideCondition()
    {
      // Requiring the shortest edge to be at least twice MinEdgeLength keeps halved children no
      // shorter than MinEdgeLength. With MinEdgeLength 0, only the triangle count and the level
      // limit matter.
      return ContainedObjects.Count > (double)Root.Settings.AdjustedMaxTriangles && Level.NumLevel < Root.Settings.MaxLevel && MinEdgeLength() >= 2 * Root.Settings.MinEdgeLength;
    }

    internal double PredictDescendents(int maxTriangles)
    {
      if (ContainedObjects.Count <= maxTriangles)
        return 0.0;

      // log(max/count)/log(0.125) equals log base 8 of count/max, clamped to at least 1 and at
      // most the remaining levels. For example, 6400 triangles with max 100 give 2 levels and a
      // result of 64. For 150 triangles, 0.195 is raised to 1, giving 8. Fractional levels are not
      // rounded.
      double levelsBelow = Math.Min(Math.Max(Math.Log((double)maxTriangles / ContainedObjects.Count) / Math.Log(.125), 1), Root.Settings.MaxLevel - Level.NumLevel);

      if (ContainedObjects.Count > maxTriangles)
        return Math.Pow(8.0, levelsBelow);
      else
        return 0.0;
    }
  }

}

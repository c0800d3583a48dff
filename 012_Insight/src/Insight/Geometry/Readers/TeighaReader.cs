/*
 * Shared base for geometry readers built on the Teigha libraries; Read is left to derived classes,
 * and the helpers here work on Entities, Layers and the cone fields. FinalizeEntities merges
 * entities that share a layer and a group index into batches of roughly 250,000 triangles, with
 * layers processed in parallel. GenerateUnitCone builds a 16-point unit ring plus triangle
 * templates for the cone sides and both end caps. ConvertTransformation turns a Teigha matrix into
 * an Eyeshot Transformation, and ConvertUnits maps drawing units.
 */
using Insight.Common;
using Insight.Maths;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Teigha.Core;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.Geometry.Readers
{
    internal abstract class TeighaReader : IGeometryReader
    {
        public string Path { get; set; } // Path to the file
        public bool Result { get; set; } // True indicates that the file was successfully read
        public List<LiteEntity> Entities { get; set; }
        public List<Entity> Entities2D { get; set; }
        public List<Layer> Layers { get; set; }
        public unitSystemType Units { get; set; }
        public Point3D MinBoundingPoint { get; set; }
        public Point3D MaxBoundingPoint { get; set; }
        /// <summary>
        /// Angular step between ring points; 360 / 22.5 gives the 16 points GenerateUnitCone places
        /// around the circle.
        /// </summary>
        private double coneNormalTolerance = 22.5; // In degrees
        protected int numSlices = 16;
        /// <summary>
        /// Filled by GenerateUnitCone: conePoints holds the ring built there, while the triangle
        /// lists index two rings of numPoints points each, at 0..n-1 and n..2n-1.
        /// </summary>
        protected List<OdGePoint3d> conePoints = new List<OdGePoint3d>();
        protected List<TriangleLite> coneSideTriangles = new List<TriangleLite>();
        protected List<TriangleLite> coneBottomEnd = new List<TriangleLite>();
        protected List<TriangleLite> coneTopEnd = new List<TriangleLite>();
        internal string Message { get; set; } // Processing message (in case there's an issue)
        public abstract bool Read(bool serial = false);

        /// <summary>
        /// Finalize entities converted from a file
        /// </summary>
        protected virtual void FinalizeEntities()
        {
            InsightApp.Current.NotificationWindow.UpdateText("Finalizing processing...");
            InsightApp.Current.NotificationWindow.SetProgressBarIndeterminate();
            // Batch size limit. A batch is closed after the entity that pushes it past this count,
            // so it can exceed the limit by up to one entity's triangles.
            int maxTriangles = 250000;
            List<LiteEntity> newEntities = new List<LiteEntity>();
            List<int> layerIndexes = Entities.Select(e => e.LayerIndex).Distinct().ToList();
            object lockObj = new object();
            // One parallel task per distinct layer, at most four at once. Each task changes only
            // the entities on its own layer and adds its batches to newEntities under lockObj.
            Parallel.ForEach(layerIndexes, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, (i) =>
            {
                var group = Entities.Where(e => e.LayerIndex == i).GroupBy(e => e.GroupIndex).ToList();
                List<LiteEntity> groups = new List<LiteEntity>();
                LiteEntity template;
                List<Point3DLite> allVertices;
                List<TriangleLite> allTriangles;
                int v1, t1;
                LiteEntity firstInGroup;
                System.Drawing.Color col;
                foreach (var g in group)
                {
                    // A group with only one entity is left as it is; only groups of two or more
                    // are merged.
                    if (g.Count() > 1)
                    {
                        template = new LiteEntity();
                        allVertices = new List<Point3DLite>(g.Sum(e => e.Vertices.Count)); ;
                        allTriangles = new List<TriangleLite>(g.Sum(e => e.Triangles.Count));
                        // Every batch takes the color of the group's first entity. firstInGroup is
                        // set to the group's last entity, and reaching it closes the final batch.
                        col = g.First().Color;
                        firstInGroup = g.Last();
                        foreach (var e in g)
                        {
                            if (e.Vertices.Count > 0 && e.Triangles.Count > 0)
                            {
                                // Each added entity's triangles are shifted by v1, the number of
                                // vertices already merged, so they point into the combined list;
                                // after a first entity with 10 vertices, the next entity's
                                // triangles are offset by 10.
                                v1 = allVertices.Count;
                                t1 = allTriangles.Count;
                                allVertices.AddRange(e.Vertices);
                                allTriangles.AddRange(e.Triangles);
                                if (v1 > 0)
                                {
                                    for (int k = t1; k < allTriangles.Count; k++)
                                    {
                                        allTriangles[k].OffsetBy(v1);
                                    }
                                }
                            }
                            // Setting Vertices to null marks the source entity for removal once
                            // merging ends.
                            e.Vertices = null;
                            if (allTriangles.Count > maxTriangles || e == firstInGroup)
                            {
                                template.Vertices = allVertices;
                                template.Triangles = allTriangles;
                                template.LayerIndex = i;
                                template.Color = col;
                                groups.Add(template);
                                // After a mid-group flush, fresh lists start the next batch; at
                                // the last entity the lists are kept, since nothing follows.
                                if (e != firstInGroup)
                                {
                                    allVertices = new List<Point3DLite>();
                                    allTriangles = new List<TriangleLite>();
                                    template = new LiteEntity();
                                }
                            }
                            e.Clear();
                        }
                    }
                }
                if (groups.Count > 0)
                {
                    lock (lockObj)
                    {
                        newEntities.AddRange(groups);
                    }
                }
            });

            // Removes every merged source entity; entities from single-entity groups keep their
            // Vertices and stay.
            Entities.RemoveAll(e => e == null || e.Vertices == null);
            Entities.AddRange(newEntities);
            // Group indexes are cleared on all entities, the new batches included.
            Entities.ForEach(e => { e.GroupIndex = -1; });
            Parallel.ForEach(Entities, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, (e1) =>
            {
                e1.RemoveSmallTriangles();
            });
        }

        /// <summary>
        /// Generates a unit cone mesh that can be scaled and transformed 
        /// to generate sphere or cone batches
        /// </summary>
        protected void GenerateUnitCone()
        {
            // numPoints = round(360 / 22.5) = 16. Each end cap gets numPoints - 2 = 14 triangles,
            // and the side gets 2 * 16 = 32.
            int numPoints = (int)Math.Round(360.0 / coneNormalTolerance, 0);
            conePoints = new List<OdGePoint3d>(numPoints * 2);
            coneSideTriangles = new List<TriangleLite>(numPoints * 2);
            coneBottomEnd = new List<TriangleLite>(numPoints - 2);
            coneTopEnd = new List<TriangleLite>(numPoints - 2);
            double xPoint1 = 1.0, yPoint1 = 0.0;
            double xPoint2 = 0.0;
            double theta = 2 * Math.PI / numPoints;
            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);
            int second;
            for (int i = 0; i < numPoints; i++) // Start point
            {
                conePoints.Add(new OdGePoint3d(xPoint1, yPoint1, 0.0));
                xPoint2 = xPoint1;
                // Rotates the previous point by theta (22.5° here) instead of calling Cos and Sin
                // for each point; xPoint2 keeps the old x for the y update.
                xPoint1 = cosTheta * xPoint1 - sinTheta * yPoint1;
                yPoint1 = sinTheta * xPoint2 + cosTheta * yPoint1;
            }
            for (int i = 1; i < numPoints - 1; i++)
            {
                // Each cap is a fan from the first point of its ring: (0,1,2), (0,2,3) ...
                // (0,14,15) at the bottom, and the same indices shifted by numPoints at the top.
                coneBottomEnd.Add(new TriangleLite(0, i, i + 1));
                coneTopEnd.Add(new TriangleLite(numPoints, i + numPoints, i + numPoints + 1));
            }
            for (int i = 0; i < numPoints; i++)
            {
                // The last segment wraps around: for i = 15, second is 0, which closes the side.
                // Each segment is split into two triangles between the two rings.
                second = i < numPoints - 1 ? i + 1 : i + 1 - numPoints;
                coneSideTriangles.Add(new TriangleLite(i, second, numPoints + i));
                coneSideTriangles.Add(new TriangleLite(second, numPoints + second, numPoints + i));
            }
        }

        /// <summary>
        /// Convert transformation from Teigha to Eyeshot
        /// </summary>
        /// <param name="transformation"> Teigha transformation </param>
        protected Transformation ConvertTransformation(OdGeMatrix3d transformation)
        {
            double[,] matrixElements = new double[4, 4];
            for (int j = 0; j < 4; j++)
            {
                for (int k = 0; k < 3; k++)
                {
                    // The upper three rows, including the translation column, are copied
                    // without transposing.
                    matrixElements[k, j] = transformation.GetItem(k, j);
                }
            }
            // The bottom row stays 0, 0, 0 with 1 in the corner, whatever the source matrix holds
            // there.
            matrixElements[3, 3] = 1;
            return new Transformation(matrixElements);
        }

        /// <summary>
        /// Convert units (defaults to meters, but other enums can be added)
        /// </summary>
        /// <param name="tUnits"> Teigha UnitsValue </param>
        internal static unitSystemType ConvertUnits(UnitsValue tUnits)
        {
            // Only the five units below are recognised; any other UnitsValue comes back as meters,
            // and Feet maps to feet-and-inches.
            unitSystemType output = unitSystemType.unitMeters; // Current implementation assumes meters
            if (tUnits == UnitsValue.Feet)
            {
                output = unitSystemType.unitFeetInches;
            }
            else if (tUnits == UnitsValue.Inch)
            {
                output = unitSystemType.unitInches;
            }
            else if (tUnits == UnitsValue.Yard)
            {
                output = unitSystemType.unitYards;
            }
            else if (tUnits == UnitsValue.Millimeter)
            {
                output = unitSystemType.unitMillimeters;
            }
            else if (tUnits == UnitsValue.Centimeter)
            {
                output = unitSystemType.unitCentimeters;
            }
            return output;
        }
    }
}

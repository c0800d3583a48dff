/*
 * Geometry helpers for detector coverage: vector angles, component-wise bounds, a bisection search
 * for where the count of detectors seeing a point crosses a threshold along a segment,
 * world-to-detector transforms, and convex hull meshes around point sets. GenerateConvexHull
 * builds a triangle mesh from the MIConvexHull result and, for a positive expansion radius, hands
 * it to ExpandConvexHull. That method fans offset points along blended vertex normals and calls
 * GenerateConvexHull again with a zero radius, so expansion happens only once. VertexInterp reads
 * coverage references and group limits from RiskGrade.Default and Project.Current on every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using devDept.Eyeshot;
using System.Windows.Input;
using System.IO;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Insight.Maths;
using System.Windows.Controls;
using System.Windows.Media;
using MIConvexHull;
using Insight.Maths.ConvexHull;
using Insight.Common;
using Detect3D.FireMapping;
using System.Windows;

namespace Detect3D
{
    internal class Utilities : Insight.Common.Utilities
    {
        /// <summary>
        /// Tolerance of the convex hulls built around equipment.
        /// </summary>
        internal const double SmallNumber = 1e-10;

        /// <summary>
        /// The angle in radians, 0 to π, between two vectors; NaN when either has zero length.
        /// </summary>
        internal static double Angle3D(Vector3D v1, Vector3D v2)
        {
            // The ratio should lie in [-1, 1], but rounding can push it slightly past, and
            // Math.Acos of such a value is NaN; the clamp avoids that for nonzero vectors.
            return Math.Acos(Math.Max(-1, Math.Min(1, Vector3D.Dot(v1, v2) / (v1.Length * v2.Length))));
        }

        /// <summary>
        /// Together with GetMaxPoint, this clamps a vertex into an axis-aligned box.
        /// </summary>
        internal static Vertex GetMinPoint(Vertex a, Vertex b)
        {
            return new Vertex(Math.Min(a.Position[0], b.Position[0]), Math.Min(a.Position[1], b.Position[1]), Math.Min(a.Position[2], b.Position[2]));
        }

        internal static Vertex GetMaxPoint(Vertex a, Vertex b)
        {
            return new Vertex(Math.Max(a.Position[0], b.Position[0]), Math.Max(a.Position[1], b.Position[1]), Math.Max(a.Position[2], b.Position[2]));
        }

        #region Prioritization Algorithm

        /// <summary>
        /// Bisects the segment from p1 to p2 to find where the detector count crosses isolevel.
        /// valp1 and valp2 are the counts already known at the two ends and are only read here;
        /// working copies track the current sub-interval. Each pass counts the detectors that see
        /// the midpoint and keeps the half whose end counts still bracket isolevel.
        /// </summary>
        internal static Point3D VertexInterp(CommonZone zone, List<Detector> detectors, double isolevel, Point3DLite p1, Point3DLite p2, ref int valp1, ref int valp2)
        {
            
            Point3D p = new Point3D();
           
            int val;
            Point3DLite p1lite = new Point3DLite();
            Point3DLite p2lite = new Point3DLite();
            int workingValp1 = valp1;
            int workingValp2 = valp2;

            // step is the interval length as a fraction of the whole segment and is halved each
            // pass. With maxDim 1, step reaches 0.5^10 ≈ 0.00098 < minStep on the tenth pass, so
            // at most nine midpoints are tested. When p1 equals p2, maxDim is 0 and p1 is returned
            // at once.
            double step = 1.0;
            double minStep = 0.001;

            int minVisibility = Math.Min(valp1,valp2);
            int maxVisibility = Math.Max(valp1, valp2);

            int maxNumIterations = 10;

            p1lite.X = p1.X;
            p1lite.Y = p1.Y;
            p1lite.Z = p1.Z;

            p2lite.X = p2.X;
            p2lite.Y = p2.Y;
            p2lite.Z = p2.Z;

            double px;
            double py;
            double pz;


            CoverageReference primaryReference = RiskGrade.Default.GetReference(zone.IsFireZone);
            // A gas reference whose Value3 differs from Value turns on a second counting pass. Its
            // reference puts Value3 in place of Value, keeps Value2, and passes 0 as the last
            // argument.
            bool isGasWithHeavinessProperty = (primaryReference.Type == CoverageType.CombustibleGas || primaryReference.Type == CoverageType.ToxicGas) && primaryReference.Value3 != primaryReference.Value;

            CoverageReference secondaryReference = isGasWithHeavinessProperty ? new CoverageReference(primaryReference.Type, primaryReference.Value3, primaryReference.Value2, 0) : primaryReference;

            

            double maxDim = new double[] { Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y), Math.Abs(p1.Z - p2.Z) }.Max();

            //Identify all groups used
            //Add unassigned group
            List<IGrouping<DetectorGroup, Detector>> allGroups = detectors.GroupBy(dd => dd.Group).ToList();
            // One limit applies to every named group, taken from the flame or the gas group
            // setting depending on whether the zone is a fire zone.
            int localGroupLimit = Project.Current.ProjectSettings.GetGroupLimit(zone.IsFireZone ? Project.Current.ProjectSettings.FlameGroupCoverageLimit : Project.Current.ProjectSettings.GasGroupCoverageLimit);



            for (int i = 0; i < maxNumIterations; i++)
            {
                


                step *= 0.5;

                if (step * maxDim < minStep)
                {
                    break;
                }

                px = p1lite.X + 0.5 * (p2lite.X - p1lite.X);
                py = p1lite.Y + 0.5 * (p2lite.Y - p1lite.Y);
                pz = p1lite.Z + 0.5 * (p2lite.Z - p1lite.Z);

                val = 0;
                int groupsExamined;
                int groupLimit;
                foreach (IGrouping<DetectorGroup, Detector> detectorGroup in allGroups)
                {
                    
                    groupsExamined = 0;
                    // Detectors with no group (null key) are effectively unlimited. In a named
                    // group, adding stops once the running total reaches the limit.
                    groupLimit = detectorGroup.Key == null ? int.MaxValue : localGroupLimit;

                    foreach (Detector det in detectorGroup)
                    {
                        groupsExamined += det.CalcVisibilityOfPoint(ref px, ref py, ref pz, ref primaryReference);
                        if (groupsExamined >= groupLimit)
                        {
                            break;
                        }
                    }
                    // The recount starts at 1 instead of 0 and uses the secondary reference. A
                    // group that reached 2 under the primary reference therefore ends with 1 plus
                    // what the secondary pass adds, again stopping at the group limit.
                    if (isGasWithHeavinessProperty && groupsExamined >= 2) //Heaviness calculation only needs to be performed if result is 2 or more
                    {
                        groupsExamined = 1;
                        {
                            foreach (Detector det in detectorGroup)
                            {
                                groupsExamined += det.CalcVisibilityOfPoint(ref px, ref py, ref pz, ref secondaryReference);
                                if (groupsExamined >= groupLimit)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    val += groupsExamined;
                }

                // The midpoint count is clamped into the range spanned by the end counts, so it
                // never falls outside the bracket being searched.
                val = Math.Min(val, maxVisibility);
                val = Math.Max(val, minVisibility);

                // If isolevel lies between the midpoint count and the p2-end count, the crossing
                // is in the upper half and p1 moves to the midpoint; otherwise p2 moves. Example:
                // end counts 0 and 2, isolevel 1 and a midpoint count of 1 satisfy 1 ≤ 1 ≤ 2, so
                // p1 moves and workingValp1 becomes 1.
                if ((isolevel >= val && isolevel <= workingValp2) || (isolevel >= workingValp2 && isolevel <= val))
                {
                    p1lite.X = px;
                    p1lite.Y = py;
                    p1lite.Z = pz;

                    workingValp1 = val;
                }
                else
                {
                    p2lite.X = px;
                    p2lite.Y = py;
                    p2lite.Z = pz;
                    workingValp2 = val;
                }

                // Equal counts at both ends leave no crossing to narrow down, so the search stops
                // early.
                if (workingValp1 == workingValp2)
                {
                    break;
                }
            }

            // The result is the middle of the last bracketing interval, not the last midpoint
            // tested.
            p.X = (0.5) * (p1lite.X) + (0.5) * (p2lite.X);
            p.Y = (0.5) * (p1lite.Y) + (0.5) * (p2lite.Y);
            p.Z = (0.5) * (p1lite.Z) + (0.5) * (p2lite.Z);

            return p;
        }

        /// <summary>
        /// Translates to the detector origin, rotates by azimuth about the world Z axis, then tilts
        /// by elevation. The output Z is the distance along the aim direction (cosAz·cosEl,
        /// sinAz·cosEl, sinEl), and X is the horizontal offset across it. Example: with azimuth 0,
        /// elevation 0 and the origin at zero, world (5, 2, 1) becomes X 2, Y 1, Z 5.
        /// </summary>
        internal static void fromWorldToDetector(FlameDetector detector, ref double X, ref double Y, ref double Z)
        {



            X = X - detector.Origin.X;
            Y = Y - detector.Origin.Y;
            Z = Z - detector.Origin.Z;

            // The temporaries hold the rotated values because X, Y and Z are both inputs and
            // outputs and are overwritten only at the end.
            double x1, y1, z1;

            x1 = X * detector.CosAz + Y * detector.SinAz;
            y1 = -X * detector.SinAz + Y * detector.CosAz;
            z1 = Z;

            Z = x1 * detector.CosEl + z1 * detector.SinEl;
            X = y1;
            Y = -x1 * detector.SinEl + z1 * detector.CosEl;

        }

        /// <summary>
        /// Same transform as the double overload, applied in place to a Point3D.
        /// </summary>
        internal static void fromWorldToDetector(FlameDetector detector, ref Point3D point)
        {
          
         
            point.X -= detector.Origin.X;
            point.Y -= detector.Origin.Y;
            point.Z -= detector.Origin.Z;

            double x1 = point.X * detector.CosAz + point.Y * detector.SinAz;
            double y1 = -point.X * detector.SinAz + point.Y * detector.CosAz;
            double z1 = point.Z;

            //points created in terms of ECEF where by ECEF.X is parallel to the horizon, ECEF.Z is aligned to the middle of the lens, and ECEF.Y is up;
            //recalculate to detector perspective where ECEF.X is parallel to the horizon;  ECEF.Z is aligned to the middle of the lens,  ECEF.Y is up

            point.Z = x1 * detector.CosEl + z1 * detector.SinEl;
            point.X = y1;
            point.Y = -x1 * detector.SinEl + z1 * detector.CosEl;

        }

        /// <summary>
        /// Same transform again, applied in place to a Point3DLite.
        /// </summary>
        internal static void fromWorldToDetector(FlameDetector detector, ref Point3DLite point)
        {


            point.X -= detector.Origin.X;
            point.Y -= detector.Origin.Y;
            point.Z -= detector.Origin.Z;

            double x1 = point.X * detector.CosAz + point.Y * detector.SinAz;
            double y1 = -point.X * detector.SinAz + point.Y * detector.CosAz;
            double z1 = point.Z;

            //points created in terms of ECEF where by ECEF.X is parallel to the horizon, ECEF.Z is aligned to the middle of the lens, and ECEF.Y is up;
            //recalculate to detector perspective where ECEF.X is parallel to the horizon;  ECEF.Z is aligned to the middle of the lens,  ECEF.Y is up

            point.Z = x1 * detector.CosEl + z1 * detector.SinEl;
            point.X = y1;
            point.Y = -x1 * detector.SinEl + z1 * detector.CosEl;

        }

        /// <summary>
        /// Passes the zone's grid (MinPoint, ni, nj, nk and a spacing vector built from Dx, Dy, Dz)
        /// to the seven-argument IsolatePoints together with the box from minPoint to maxPoint.
        /// </summary>
        internal static int[] IsolatePoints(Zone z, Point3D minPoint, Point3D maxPoint)
        {
            Vector3D baseVector = new Vector3D(z.Dx, z.Dy, z.Dz);
            return IsolatePoints(z.MinPoint, minPoint, maxPoint, z.ni, z.nj, z.nk, baseVector);
        }

        #endregion Prioritization Algorithm

        #region Bounding Mesh

        /// <summary>
        /// A null array or one with fewer than three points yields an empty mesh, not null.
        /// Otherwise the points are copied into new Vertex objects, so the clamping and jitter in
        /// the list overload never touch the caller's array.
        /// </summary>
        internal static InsightMesh GenerateConvexHull(Point3D[] initialpoints, double expansionRadius = 0.0, double chordError = 0.0, Zone boundingZone = null)
        {
            InsightMesh mesh = new InsightMesh();

            if (initialpoints != null && initialpoints.Length >= 3)
            {
                mesh = GenerateConvexHull(initialpoints.Select(p => new Vertex(p.X, p.Y, p.Z)).ToList(), expansionRadius, chordError, boundingZone);
            }
            return mesh;
        }

        /// <summary>
        /// Generates a convex hull using the set of initial points provided and then expands them an equal distance from the center of the hull.  This smoothes the bounding zone.
        /// </summary>
        /// <param name="initialpoints"></param>
        /// <param name="expansionRadius"></param>
        /// <param name="chordError"></param>
        /// <param name="boundingZone"></param>
        /// <returns></returns>
        internal static InsightMesh GenerateConvexHull(List<Vertex> initialpoints, double expansionRadius = 0.0, double chordError = 0.0, Zone boundingZone = null)
        {

            try
            {
                InsightMesh expandedMesh = new InsightMesh();
                if (initialpoints.Count >= 3)
                {
                    double offsetVal;
                    Vertex boundMin;
                    Vertex boundMax;
                    int j;
                    //Calculate the convex hull
                    if (boundingZone != null)
                    {
                        offsetVal = 0.01;

                        // The box is the bounding zone shrunk by 0.01 on every side; for example,
                        // origin 0 and extent 10 give 0.01 to 9.99 on each axis.
                        boundMin = new Vertex(boundingZone.Origin.X + offsetVal, boundingZone.Origin.Y + offsetVal, boundingZone.Origin.Z + offsetVal);
                        boundMax = new Vertex(boundingZone.Origin.X + boundingZone.Extents.X - offsetVal, boundingZone.Origin.Y + boundingZone.Extents.Y - offsetVal, boundingZone.Origin.Z + boundingZone.Extents.Z - offsetVal);

                        //Force all of the initial vertices to be within the bounding zone
                        for (j = 0; j < initialpoints.Count; j++)
                        {
                            // The clamped vertices are written back into the list that was passed
                            // in, so the caller's list changes.
                            initialpoints[j] = GetMaxPoint(initialpoints[j], boundMin);
                            initialpoints[j] = GetMinPoint(initialpoints[j], boundMax);
                        }
                    }

                    ConvexHullCreationResult<Vertex, Face> result;

                    result = MIConvexHull.ConvexHull.Create<Vertex, Face>(initialpoints, SmallNumber);
                    int counter;

                    // If the first attempt gives no hull, each coordinate gets a small random
                    // offset scaled by 0.001, changing the vertex objects in place, and creation
                    // is retried once.
                    if (result.Result == null)
                    {
                        //Handle the case where the points in a relatively flat plane and we need to allow a little extra space to actually create the overall hull;
                        offsetVal = 1e-3;
                        for (counter = 0; counter < initialpoints.Count; counter++)
                        {
                            initialpoints[counter].Position[0] += ThreadSafeRandom.NextDouble() * offsetVal;
                            initialpoints[counter].Position[1] += ThreadSafeRandom.NextDouble() * offsetVal;
                            initialpoints[counter].Position[2] += ThreadSafeRandom.NextDouble() * offsetVal;
                        }
                        result = MIConvexHull.ConvexHull.Create<Vertex, Face>(initialpoints, SmallNumber);
                    }




                    ConvexHull<Vertex, Face> hull;

                    hull = result.Result;

                    List<Face> faces = hull.Faces.ToList<Face>();



                    //Recreate Mesh
                    devDept.Geometry.Point3D[] vertices = new devDept.Geometry.Point3D[faces.Count * 3];
                    // Each face gets three vertices of its own, so no vertex is shared between
                    // triangles; triangle i uses indices 3i, 3i+1 and 3i+2.
                    InsightTriangle[] triangles = new InsightTriangle[faces.Count];

                    for (counter = 0; counter < triangles.Length; counter++)
                    {
                        vertices[3 * counter] = new devDept.Geometry.Point3D(faces[counter].Vertices[0].Position);
                        vertices[3 * counter + 1] = new devDept.Geometry.Point3D(faces[counter].Vertices[1].Position);
                        vertices[3 * counter + 2] = new devDept.Geometry.Point3D(faces[counter].Vertices[2].Position);
                        triangles[counter] = new InsightTriangle(3 * counter, 3 * counter + 1, 3 * counter + 2);
                    }

                    expandedMesh.Vertices = vertices;
                    expandedMesh.Triangles = triangles;

                    expandedMesh.Index();

                    //Expand Convex Hull
                    if (expansionRadius > 0.0)
                    {
                        // The expansion is run with a zero chord error, so simplification happens
                        // only once, below, on the final mesh.
                        expandedMesh = ExpandConvexHull(expandedMesh, expansionRadius, 0.0, boundingZone);
                    }

                }
                expandedMesh.IsWelded = true;
                //Do not surpass a chord error of 1ft since glb files do not use imperial distances
                if (chordError > 0.0)
                {
                    expandedMesh.Simplify(chordError);
                }
                return expandedMesh;

            }
            catch (Exception)
            {
                // Any exception returns null. This includes a retry that still gives no hull,
                // because hull is then null and hull.Faces throws. Callers must handle a null
                // mesh.
                return null;
            }
        }

        /// <summary>
        /// Inflates a mesh by expansionRadius. Each vertex adds itself plus copies pushed along a
        /// fan of normals blended from its adjacent faces. The convex hull of all these points is
        /// returned, clamped to boundingZone when one is given. It can be null if hull creation
        /// fails.
        /// </summary>
        internal static InsightMesh ExpandConvexHull(InsightMesh initialMesh, double expansionRadius = 0.0, double chordError = 0.0, Zone boundingZone = null)
        {
            // Only a radius of exactly zero returns early, and it returns the same mesh object.
            if (expansionRadius == 0)
            {
                return initialMesh;
            }

            List<Vertex> initialpoints = new List<Vertex>();
            if (!initialMesh.IsWelded)
            {
                // Welding merges vertices within 1e-6 of each other. Without it, each of
                // GenerateConvexHull's per-face vertices would have only one adjacent face in the
                // half-edge structure.
                initialMesh.Weld(1e-6, true);
            }
            HalfEdgeData halfEdge = new HalfEdgeData(initialMesh, true);

            halfEdge.Faces.ForEach(f => f.CalculateNormal());

            List<HalfEdgeFace> connectedFaces;
            List<Vector3D> connectedNormals;
            Vector3D avgNormal;

            foreach (HalfEdgeVertex p in halfEdge.Vertices)
            {
                connectedFaces = p.GetConnectedFaces();
                connectedNormals = new List<Vector3D>();

                connectedNormals.AddRange(connectedFaces.Select(f => f.Normal));

                // The normalized average of the adjacent face normals is added as one more
                // direction.
                avgNormal = new Vector3D(connectedNormals.Average(n => n.X), connectedNormals.Average(n => n.Y), connectedNormals.Average(n => n.Z));

                avgNormal.Normalize();

                connectedNormals.Add(avgNormal);



                // Two passes fill the gaps between directions. The number of blends for each pair
                // comes from their angle divided by 45 degrees in the first pass and by 10 in the
                // second, which also covers what the first pass added. Only normals present when a
                // pass starts are paired, and each pair is visited in both orders.
                for (int refineNormals = 0; refineNormals < 2; refineNormals++)
                {
                    int oldCount = connectedNormals.Count;
                    Vector3D newNormal;
                    double refineAngle = refineNormals == 0 ? 45 : 10;
                    for (int i = 0; i < oldCount; i++)
                    {
                        for (int j = 0; j < oldCount; j++)
                        {
                            //Calculate the angle between the two normals
                            if (i != j)
                            {


                                double angleInDegrees = rad2deg(Angle3D(connectedNormals[i], connectedNormals[j]));

                                // Zero-length normals give NaN and identical normals give 0; both
                                // cases are skipped.
                                if (double.IsNaN(angleInDegrees))
                                {
                                    continue;
                                }

                                double numberofPts = angleInDegrees / refineAngle;

                                if (numberofPts == 0)
                                {
                                    continue;
                                }



                                // The pair's angle divided by refineAngle and rounded up sets the
                                // linspace length; for example, 100 degrees at 45 gives ceil(2.22)
                                // = 3. Only the interior weights are used, and each blend is
                                // normalized.
                                double[] dFactors = linspace(0, 1, (int)Math.Ceiling(numberofPts), true);
                                for (int dFactorCounter = 1; dFactorCounter < dFactors.Length - 1; dFactorCounter++)
                                {
                                    newNormal = dFactors[dFactorCounter] * connectedNormals[i] + (1 - dFactors[dFactorCounter]) * connectedNormals[j];
                                    newNormal.Normalize();
                                    connectedNormals.Add(newNormal);
                                }

                            }
                        }


                    }
                }
                // Each direction yields one point offset from the vertex by expansionRadius times
                // that direction.
                foreach (Vector3D pt in connectedNormals)
                {
                    initialpoints.Add(new Vertex(p.X + expansionRadius * pt.X, p.Y + expansionRadius * pt.Y, p.Z + expansionRadius * pt.Z));

                }
                // The vertex itself is kept as well. The final call passes a zero radius, so
                // GenerateConvexHull does not expand again; chordError and boundingZone are passed
                // through from this call.
                initialpoints.Add(new Vertex(p.X, p.Y, p.Z));

            }

            //Expand Points
            return GenerateConvexHull(initialpoints, 0.0, chordError, boundingZone);
        }
        #endregion Bounding Mesh

    }
}

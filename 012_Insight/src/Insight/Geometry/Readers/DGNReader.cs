/*
 * Reads a DGN file through the Teigha DG API and turns its graphic elements into triangle meshes,
 * stored as LiteEntity items with a layer and a color. Read opens the database and records the
 * default model's extents. GetLayers then fills Layers from the level table, and only after that
 * does GetEntities walk each model's graphic elements, because AddToEntities looks up each
 * element's level by name in that list. ExplodeEntity picks an exploder by runtime type; most
 * exploders call explodeGeometry and recurse back into ExplodeEntity, merging the child meshes by
 * shifting triangle indices. Cones are built from shared templates made in the constructor.
 */
using Teigha.Core;
using Teigha.TG;
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Maths;
using System.Drawing;
using devDept.Eyeshot;
using Insight.Common;
using devDept.Geometry;
using System.Runtime.ExceptionServices;

namespace Insight.Geometry.Readers
{
    /// <summary>
    /// Holds the opened database only for the span of Read, because AddToEntities needs it for
    /// colour lookups while GetEntities runs.
    /// </summary>
    internal class DGNReader : TeighaReader
    {
        /// <summary>
        /// Set in Read and disposed in its finally block, so it is only usable during that call.
        /// </summary>
        OdDgDatabase database;
        /// <summary>
        /// Counts B-spline surfaces whose explodeGeometry threw; Read turns a non-zero count into a
        /// message for the user.
        /// </summary>
        internal int badBSplineSurfaces { get; set; }

        /// <summary>
        /// Scratch lists reassigned on each AddEntityToEntities call; the exploders build and
        /// return their own lists through out parameters.
        /// </summary>
        List<Point3DLite> points = new List<Point3DLite>();
        List<TriangleLite> triangles = new List<TriangleLite>();

        internal DGNReader(string path)
        {
            Path = path;
            // Builds the shared cone templates (conePoints, coneSideTriangles, coneBottomEnd,
            // coneTopEnd) that ExplodeCone copies and scales, so it must run before any file is
            // read.
            GenerateUnitCone();
            badBSplineSurfaces = 0;
            Message = "";
        }

        /// <summary>
        /// On the .NET Framework this attribute lets the catch block below also catch
        /// corrupted-state exceptions such as access violations raised inside the native library.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override bool Read(bool serial = false)
        {
            try
            {
                // The inner try/finally releases the native database however processing ends; the
                // outer catch rethrows, so callers still see the failure.
                database = TeighaServices.DGNHostApp.readFile(Path);
                try
                {
                    InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));

                    // Only the default model supplies the bounding box, while GetEntities later
                    // iterates every model in the model table.
                    using (OdDgModel model = (OdDgModel)database.getDefaultModelId().safeOpenObject())
                    {
                        OdGeExtents3d extents = new OdGeExtents3d();
                        model.getGeomExtents(extents);

                        // Each minPoint and maxPoint call is made per coordinate; the extents are
                        // copied into the Eyeshot Point3D values kept by the base reader.
                        MinBoundingPoint = new Point3D(extents.minPoint().x, extents.minPoint().y, extents.minPoint().z);
                        MaxBoundingPoint = new Point3D(extents.maxPoint().x, extents.maxPoint().y, extents.maxPoint().z);

                        OdDgModel.UnitDescription unit = new OdDgModel.UnitDescription();
                        OdDgModel.UnitDescription subUnit = new OdDgModel.UnitDescription();
                        OdDgModel.StorageUnitDescription storageUnit = new OdDgModel.StorageUnitDescription();

                        model.getMasterUnit(unit);
                        model.getSubUnit(subUnit);
                        model.getStorageUnit(storageUnit);
                        model.getWorkingUnit();
                        model.getGlobalOrigin();
                    }

                    // Layers must be filled before GetEntities, since AddToEntities resolves each
                    // element's layer index by searching this list by level name.
                    GetLayers(database);

                    GetEntities(database);
                }
                finally
                {
                    database?.Dispose();
                }
            }
            catch (Exception)
            {
                database?.Dispose();
                throw;
            }

            // Only set after the walk, because badBSplineSurfaces is incremented during explosion;
            // with no bad surfaces Message keeps the empty value set in the constructor.
            if (badBSplineSurfaces > 0)
                Message = "The DGN importer found " + badBSplineSurfaces + " bad surface(s) in the geometry file, that could not be triangulated.\n\nPlease check the geometry closely for any missing surfaces.";

            // Forces a full collection and waits for finalizers, so native wrappers that were not
            // explicitly disposed during the walk get finalized before Read returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Any failure leaves through the rethrow above, so a returned value is always true.
            Result = true; return Result;
        }

        #region LAYERS

        /// <summary>
        /// Adds one Layer per level-table record, in iteration order and all white; AddToEntities
        /// later overwrites a layer's colour with that of the entities placed on it.
        /// </summary>
        void GetLayers(OdDgDatabase database)
        {
            this.Layers = new List<Layer>();

            using (OdDgColorTable colorTable = database.getColorTable())
            {
                using (OdDgLevelTable table = database.getLevelTable())
                {
                    using (OdDgElementIterator iterator = table.createIterator())
                    {
                        iterator.start();
                        // Iteration uses start, done and step; a missing step would loop forever
                        // on the same record.
                        while (!iterator.done())
                        {
                            using (OdDgLevelTableRecord record = OdDgLevelTableRecord.cast(iterator.item().safeOpenObject()))
                            {
                                Layers.Add(new Layer(record.getName(), Color.White));
                            }

                            iterator.step();
                        }
                    }

                }
            }
        }
        #endregion

        #region ADD ENTITY TO ENTITIES
        /// <summary>
        /// Walks every model in the model table, explodes each graphic element into a mesh and
        /// reports progress as a percentage, then calls FinalizeEntities once after all models.
        /// </summary>
        void GetEntities(OdDgDatabase database)
        {
            Entities = new List<LiteEntity>();
            // Held as double so that counter / entityNumber is a floating-point division rather
            // than an integer one.
            double entityNumber = 0;
            double r = 0;
            double lastValue = 0;

            InsightApp.Current.NotificationWindow.SetProgressBar(0, includeText: true);

            using (OdDgModelTable table = database.getModelTable())
            {
                if (table != null)
                {
                    using (OdDgElementIterator modelTableIterator = table.createIterator())
                    {
                        while (!modelTableIterator.done())
                        {
                            using (OdDgModel pModel = OdDgModel.cast(modelTableIterator.item().safeOpenObject()))
                            {
                                if (pModel != null)
                                {
                                    // The first pass over the iterator only counts elements, so
                                    // the second pass can turn its position into a percentage.
                                    entityNumber = 0;

                                    using (OdDgElementIterator iterator = pModel.createGraphicsElementsIterator())
                                    {
                                        iterator.start();

                                        while (!iterator.done())
                                        {
                                            entityNumber++;
                                            iterator.step();
                                        }

                                        double counter = 0;

                                        // Restarts the same iterator for the real pass, after the
                                        // counting pass left it at the end.
                                        iterator.start();

                                        while (!iterator.done())
                                        {
                                            counter++;

                                            using (OdDgGraphicsElement entity = OdDgGraphicsElement.cast(iterator.item().safeOpenObject()))
                                            {
                                                AddEntityToEntities(entity);

                                                // The bar is only moved once the percentage has
                                                // grown by more than one point since the last
                                                // update. With 200 elements, element 3 gives r =
                                                // 1.5, which is above 0 + 1, so lastValue becomes
                                                // floor(1.5) = 1; the next update comes at element
                                                // 5, where r = 2.5 and lastValue becomes 2.
                                                r = 100 * (counter / entityNumber);

                                                if (r - lastValue > 1)
                                                {
                                                    lastValue = Math.Floor(r);
                                                    InsightApp.Current.NotificationWindow.SetProgressBar(lastValue, includeText: true);
                                                }
                                                    
                                            }
                                            // Stepping happens outside the using block, so the
                                            // element wrapper is disposed before the iterator
                                            // moves on.
                                            iterator.step();
                                        }
                                    }
                                }
                            }

                            modelTableIterator.step();
                        }
                    }

                    FinalizeEntities();
                }
            }
        }

        /// <summary>
        /// Explodes one element and adds it as an entity. A null argument, which can come from a
        /// failed cast in GetEntities or ExplodeCellHeader3d, is ignored.
        /// </summary>
        void AddEntityToEntities(OdDgGraphicsElement entity)
        {
            if (entity == null)
                return;

            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();
            // The lists created just above are replaced, since ExplodeEntity assigns new lists to
            // its out parameters.
            ExplodeEntity(entity, out points, out triangles);

            // A cell header is never added itself: ExplodeCellHeader3d has already added each of
            // its children through this method, and its own lists stay empty.
            if (!(entity is OdDgCellHeader3d) && points.Count > 0 && triangles.Count > 0)
                
                AddToEntities(entity, points, triangles);
        }
        #endregion

        #region EXPLODE 
        /// <summary>
        /// Dispatches on runtime type, and the order matters: the specific types are tested before
        /// the OdDgGraphicsElement catch-all. Lines, arcs and curves return empty lists, so they
        /// never become entities. Any object matching none of the branches also returns empty
        /// lists.
        /// </summary>
        void ExplodeEntity(OdRxObject entity, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            // Cell headers produce no mesh here; their children are added directly as separate
            // entities, each with its own layer and colour.
            if (entity is OdDgCellHeader3d)
                ExplodeCellHeader3d(entity as OdDgCellHeader3d);

            else if (entity is OdDgSolid)
                ExplodeSolid(entity as OdDgSolid, out points, out triangles);

            else if (entity is OdDgShape3d)
                ExplodeShape3d(entity as OdDgShape3d, out points, out triangles);

            else if (entity is OdDgComplexShape)
                ExplodeComplexShape(entity as OdDgComplexShape, out points, out triangles);

            else if (entity is OdDgMeshFaceLoops)
                ExplodeMeshFaceLoops(entity as OdDgMeshFaceLoops, out points, out triangles);

            else if (entity is OdDgBSplineSurface)
                ExplodeBSplineSurface(entity as OdDgBSplineSurface, out points, out triangles);

            else if (entity is OdDgCone)
                ExplodeCone(entity as OdDgCone, out points, out triangles);

            else if (entity is OdDgLine3d || entity is OdDgArc3d || entity is OdDgBSplineCurve3d || entity is OdDgCurve3d)
                return;

            else if (entity is OdDgGraphicsElement)
                ExplodeGenericElement(entity as OdDgGraphicsElement, out points, out triangles);
        }

        /// <summary>
        /// Explodes a cell into its parts and passes each one to AddEntityToEntities. A nested cell
        /// header goes through this method again, so nested cells are flattened. Parts that are not
        /// graphic elements become null and are skipped.
        /// </summary>
        void ExplodeCellHeader3d(OdDgCellHeader3d cellHeader)
        {
            using (OdRxObjectPtrArray arrayPtr = new OdRxObjectPtrArray())
            {
                if (cellHeader.explodeGeometry(arrayPtr) == OdResult.eOk)
                {
                    for (int i = 0; i < arrayPtr.Count; i++)
                    {
                        AddEntityToEntities(arrayPtr[i] as OdDgGraphicsElement);
                    }
                }
            }
        }

        /// <summary>
        /// The empty catch keeps any triangles gathered before an exception, including
        /// corrupted-state ones, and lets the walk go on with the next element.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        void ExplodeSolid(OdDgSolid solid, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            List<Point3DLite> xplodedPoints;
            List<TriangleLite> xplodedTriangles;

            // Created outside a using block so that the finally below can dispose it after the
            // catch has run.
            OdRxObjectPtrArray arrayPtr = new OdRxObjectPtrArray();
            try
            {
                if (solid.explodeGeometry(arrayPtr) == OdResult.eOk)
                {
                    for (int i = 0; i < arrayPtr.Count; i++)
                    {
                        // Each child's triangles index into the child's own point list, starting
                        // at zero. OffsetBy gets the number of points already gathered, so the
                        // child indices match where its points land. With 4 points already
                        // gathered, a child triangle (0,1,2) lines up with the points at 4, 5 and
                        // 6.
                        ExplodeEntity(arrayPtr[i], out xplodedPoints, out xplodedTriangles);
                        int offset = points.Count;
                        xplodedTriangles.ForEach(t => t.OffsetBy(offset));
                        triangles.AddRange(xplodedTriangles);
                        // Points are appended after the offset is taken, because the offset must
                        // be the count before this child's points are added.
                        points.AddRange(xplodedPoints);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                arrayPtr?.Dispose();
            }
        }

        /// <summary>
        /// Copies the mesh's shared vertex list as is, then turns each face's vertex indices into
        /// triangles that refer straight into that list, so no offsetting is needed.
        /// </summary>
        void ExplodeMeshFaceLoops(OdDgMeshFaceLoops meshFace, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            uint faces = meshFace.getFacesNumber();
            uint vertices = meshFace.getPointsNumber();

            points = new List<Point3DLite>((int)vertices);

            // The capacity of two triangles per face only sizes the list for quads; faces with
            // more indices make the list grow as needed.
            triangles = new List<TriangleLite>((int)faces*2);

            OdGePoint3d point = new OdGePoint3d();
            for (uint i = 0; i < vertices; i++)
            {
                point = meshFace.getPoint(i);
                points.Add(new Point3DLite(point.x, point.y, point.z));
            }

            using (VerticesArray facelist = new VerticesArray())
            {
                for (uint j = 0; j < faces; j++)
                {
                    meshFace.getFace(j, facelist);
                    // Every face gives at least its first three indices as one triangle, which is
                    // the whole result for a three-index face.
                    triangles.Add(new TriangleLite((int)facelist[0].m_pointIndex, (int)facelist[1].m_pointIndex, (int)facelist[2].m_pointIndex));
                    // Faces of four or more indices are fanned from the first index: a quad
                    // a,b,c,d gives (a,b,c),(a,c,d), and a,b,c,d,e adds (a,d,e).
                    if (facelist.Count >= 4)
                    {
                        for (int i = 3; i < facelist.Count; i++)
                            triangles.Add(new TriangleLite((int)facelist[0].m_pointIndex, (int)facelist[i -1].m_pointIndex, (int)facelist[i].m_pointIndex));                        
                    }
                    else
                    {
                        // A triangle needs nothing more.
                        for (int i = 4; i < facelist.Count; i += 2)
                            triangles.Add(new TriangleLite((int)facelist[i - 2].m_pointIndex, (int)facelist[i - 1].m_pointIndex, (int)facelist[i].m_pointIndex));
                    }
                }
            }
            // Only the last point returned by getPoint is disposed here; the Point3DLite copies
            // keep the coordinates.
            point.Dispose();
        }

        /// <summary>
        /// When explodeGeometry returns a single simple shape, its vertices are fanned from vertex
        /// 0. Five vertices give (0,1,2), (0,2,3) and (0,3,4). Any other result is exploded
        /// recursively and merged with index offsets.
        /// </summary>
        void ExplodeShape3d(OdDgShape3d shape, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            List<Point3DLite> xplodedPoints = new List<Point3DLite>();
            List<TriangleLite> xplodedTriangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (shape.explodeGeometry(exploded) == OdResult.eOk)
                {
                    if (exploded.Count == 1 && exploded[0] is OdDgShape3d)
                    {
                        using (OdDgShape3d smallShape = exploded[0] as OdDgShape3d)
                        {
                            OdGePoint3d point = new OdGePoint3d();
                            uint count = smallShape.getVerticesCount();
                            for (uint i = 0; i < count; i++)
                            {
                                point = smallShape.getVertexAt(i);
                                points.Add(new Point3DLite(point.x, point.y, point.z));
                                // The first two vertices only add points; each later vertex closes
                                // one fan triangle with vertex 0 and the vertex before it.
                                if (i > 1)
                                {
                                    triangles.Add(new TriangleLite(0, (int)i - 1, (int)i));
                                }
                            }
                            point.Dispose();
                            // Returns early so the recursive merge below is skipped for the
                            // single-shape case.
                            return;
                        }

                    }

                    // If explodeGeometry does not return eOk, both lists stay empty and the shape
                    // adds nothing.
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        ExplodeEntity(exploded[i], out xplodedPoints, out xplodedTriangles);
                        int offset = points.Count;
                        xplodedTriangles.ForEach(t => t.OffsetBy(offset));
                        triangles.AddRange(xplodedTriangles);
                        points.AddRange(xplodedPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Works like ExplodeShape3d, except that the single-child shortcut applies when the
        /// complex shape explodes into exactly one 3D line string, whose vertices are fanned from
        /// vertex 0.
        /// </summary>
        void ExplodeComplexShape(OdDgComplexShape shape, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            List<Point3DLite> xplodedPoints = new List<Point3DLite>();
            List<TriangleLite> xplodedTriangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (shape.explodeGeometry(exploded) == OdResult.eOk)
                {
                    if (exploded.Count == 1 && exploded[0] is OdDgLineString3d)
                    {
                        using (OdDgLineString3d lineString = exploded[0] as OdDgLineString3d)
                        {
                            OdGePoint3d point = new OdGePoint3d();
                            uint count = lineString.getVerticesCount();
                            for (uint i = 0; i < count; i++)
                            {
                                point = lineString.getVertexAt(i);
                                points.Add(new Point3DLite(point.x, point.y, point.z));
                                if (i > 1)
                                {
                                    // With count vertices this adds count - 2 triangles; a line
                                    // string of fewer than three vertices gives points but no
                                    // triangles, so AddToEntities drops it.
                                    triangles.Add(new TriangleLite(0, (int)i - 1, (int)i));
                                }
                            }
                            point.Dispose();
                            return;
                        }

                    }

                    for (int i = 0; i < exploded.Count; i++)
                    {
                        ExplodeEntity(exploded[i], out xplodedPoints, out xplodedTriangles);
                        int offset = points.Count;
                        xplodedTriangles.ForEach(t => t.OffsetBy(offset));
                        triangles.AddRange(xplodedTriangles);
                        points.AddRange(xplodedPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cone or cylinder from the shared templates. Points 0 to n-1 are the template
        /// scaled by radius1 in the plane z = 0, and points n to 2n-1 are it scaled by radius2 at z
        /// = distance, where n is conePoints.Count. Both rings are rotated by the cone's quaternion
        /// and then moved to a centre. The template triangles use these indices as they are.
        /// </summary>
        void ExplodeCone(OdDgCone cone, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>(coneSideTriangles.Count + coneBottomEnd.Count + coneTopEnd.Count);

            double radius1 = cone.getRadius1();
            double radius2 = cone.getRadius2();
            using (OdGePoint3d center1 = cone.getCenter1())
            using (OdGePoint3d center2 = cone.getCenter2())
            {
                double distance = Math.Sqrt(Insight.Common.Utilities.Squared(center1.x - center2.x) + Insight.Common.Utilities.Squared(center1.y - center2.y) + Insight.Common.Utilities.Squared(center1.z - center2.z));
                // Coincident centres give zero height, and the cone then yields no points or
                // triangles, so it is not added.
                if (distance > 0)
                {
                    for (int i = 0; i < coneSideTriangles.Count; i++)
                    {
                        triangles.Add(new TriangleLite(coneSideTriangles[i].V1, coneSideTriangles[i].V2, coneSideTriangles[i].V3));
                    }

                    // End caps are only added for solid cones, and only at an end whose radius is
                    // positive; a zero radius is a point apex that needs no cap.
                    if (cone.isSolid())
                    {
                        if (radius1 > 0)
                        {
                            for (int i = 0; i < coneBottomEnd.Count; i++)
                            {
                                triangles.Add(new TriangleLite(coneBottomEnd[i].V1, coneBottomEnd[i].V2, coneBottomEnd[i].V3));
                            }
                        }
                        if (radius2 > 0)
                        {
                            for (int i = 0; i < coneTopEnd.Count; i++)
                            {
                                triangles.Add(new TriangleLite(coneTopEnd[i].V1, coneTopEnd[i].V2, coneTopEnd[i].V3));
                            }
                        }
                    }

                    using (OdGeQuaternion quaternion = cone.getRotation())
                    {
                        OdGePoint3d point = new OdGePoint3d();
                        for (int i = 0; i < conePoints.Count; i++)
                        {
                            // Each loop assigns a new point and overwrites point again with the
                            // rotated result, and only the last one is disposed at the end.
                            point = new OdGePoint3d(conePoints[i].x * radius1, conePoints[i].y * radius1, 0);
                            point = quaternion.rotate(point);
                            points.Add(new Point3DLite(point.x, point.y, point.z));
                        }

                        for (int i = 0; i < conePoints.Count; i++)
                        {
                            point = new OdGePoint3d(conePoints[i].x * radius2, conePoints[i].y * radius2, distance);
                            point = quaternion.rotate(point);
                            points.Add(new Point3DLite(point.x, point.y, point.z));
                        }
                        point.Dispose();
                    }

                    // Rotates (0, 0, distance) to find where the local z axis points in the world.
                    // The dot product with center2 - center1 tells whether it runs from center1
                    // towards center2. Identity rotation with centres (0,0,0) and (0,0,5) gives
                    // zAxe (0,0,5) and a dot product of 25 > 0, so the points are moved by
                    // center1.
                    OdGePoint3d zAxe = cone.getRotation().rotate(new OdGePoint3d(0, 0, distance));
                    Vector3D vector1 = new Vector3D(center2.x - center1.x, center2.y - center1.y, center2.z - center1.z);

                    // When the dot product is zero or negative, the rings are placed at center2
                    // instead.
                    bool ABove = ((vector1.X * zAxe.x) + (vector1.Y * zAxe.y) + (vector1.Z * zAxe.z)) > 0;

                    zAxe.Dispose();
                    for (int i = 0; i < points.Count; i++)
                    {
                        if (ABove)
                        {
                            points[i].X += center1.x;
                            points[i].Y += center1.y;
                            points[i].Z += center1.z;
                        }
                        else
                        {
                            points[i].X += center2.x;
                            points[i].Y += center2.y;
                            points[i].Z += center2.z;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A throw from explodeGeometry or from recursing into its parts, including a
        /// corrupted-state exception, is counted in badBSplineSurfaces. Any triangles merged before
        /// the throw are kept.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        void ExplodeBSplineSurface(OdDgBSplineSurface bsplineSurface, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            List<Point3DLite> xplodedPoints = new List<Point3DLite>();
            List<TriangleLite> xplodedTriangles = new List<TriangleLite>();
            OdRxObjectPtrArray exploded = null;

            // The array is declared before the using so that it is in scope for the whole try
            // block, and it is disposed once the catch has finished.
            using (exploded = new OdRxObjectPtrArray())
            {
                try
                {
                    if (bsplineSurface.explodeGeometry(exploded) == OdResult.eOk)
                    {
                        for (int i = 0; i < exploded.Count; i++)
                        {
                            ExplodeEntity(exploded[i], out xplodedPoints, out xplodedTriangles);
                            int offset = points.Count;
                            xplodedTriangles.ForEach(t => t.OffsetBy(offset));
                            triangles.AddRange(xplodedTriangles);
                            points.AddRange(xplodedPoints);
                        }
                    }
                }
                catch (Exception)
                {
                    badBSplineSurfaces++;
                }
            }
        }

        /// <summary>
        /// Fallback for any graphic element without its own exploder. It explodes the element and
        /// recurses into the parts, merging only parts that produced points.
        /// </summary>
        void ExplodeGenericElement(OdDgGraphicsElement element, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            List<Point3DLite> xplodedPoints = new List<Point3DLite>();
            List<TriangleLite> xplodedTriangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                OdResult res = element.explodeGeometry(exploded);

                // A single part of the same runtime type as the element is treated as a failure.
                // Exploding it again would reach this method with an element of the same kind and
                // repeat the same explosion without end.
                if (exploded.Count == 1 && element.GetType() == exploded[0].GetType())
                    res = OdResult.eFail;

                if (res == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        // A cell header part is handled here instead of through ExplodeEntity, so
                        // its children are merged into this element's mesh rather than added as
                        // separate entities.
                        if (exploded[i] is OdDgCellHeader3d)
                            ExplodeGenericElement(exploded[i] as OdDgCellHeader3d, out xplodedPoints, out xplodedTriangles);
                        else
                            ExplodeEntity(exploded[i], out xplodedPoints, out xplodedTriangles);

                        // Parts with no points, such as lines, arcs and curves, are skipped, so
                        // empty lists never shift the offset.
                        if (xplodedPoints.Count > 0)
                        {
                            int offset = points.Count;
                            xplodedTriangles.ForEach(t => t.OffsetBy(offset));
                            triangles.AddRange(xplodedTriangles);
                            points.AddRange(xplodedPoints);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Turns one mesh into a LiteEntity carrying the element's layer index, true colour and
        /// graphics group, and appends it to Entities. An empty point or triangle list adds
        /// nothing.
        /// </summary>
        void AddToEntities(OdDgGraphicsElement entity, List<Point3DLite> points, List<TriangleLite> triangles)
        {
            if (points.Count == 0 || triangles.Count == 0)
                return;

            LiteEntity liteEntity = new LiteEntity();

            using (OdDgLevelTableRecord pLevel = OdDgLevelTableRecord.cast(entity.getLevelId().safeOpenObject()))
            {
                // The layer is found by level name, so if two levels share a name, the first
                // matching entry in Layers is used.
                liteEntity.LayerIndex = this.Layers.FindIndex(l => l.Name == pLevel.getName());
            }
            // Converts the element's colour-table index to RGB using the database kept in the
            // field, so this must run while Read still holds the database open.
            OdDgCmEntityColor col = OdDgColorTable.lookupTrueColor(this.database, entity.getColorIndex());

            liteEntity.Color = Color.FromArgb(col.red(), col.green(), col.blue());
            // The layer's colour is overwritten by each entity placed on it, so a layer ends up
            // with the colour of the last entity added to it.
            Layers[liteEntity.LayerIndex].Color = Color.FromArgb(col.red(), col.green(), col.blue());

            // The lists are stored by reference, and each explosion builds new lists, so no two
            // entities share a list.
            liteEntity.Vertices = points;
            liteEntity.Triangles = triangles;

            // The graphics-group entry id is cast to int, so an id above int.MaxValue wraps to a
            // negative value.
            liteEntity.GroupIndex = (int)entity.getGraphicsGroupEntryId();

            this.Entities.Add(liteEntity);
        }
    }
}

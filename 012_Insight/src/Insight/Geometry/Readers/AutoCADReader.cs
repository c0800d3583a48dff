/*
 * Reads DWG, DXF or DWF drawings through the Teigha libraries and turns model-space content into
 * lightweight triangle meshes carrying a layer index and a colour. Read opens a database, records
 * its extents, and loads layers before entities, because entities look up their layer index by
 * name in Layers. Model space is walked twice: first to count leaf entities for percentage
 * progress, then to tessellate them with type-specific explode methods, expanding block references
 * recursively with accumulated transforms. Consecutive 3D faces on one layer are merged into a
 * shared mesh held in the group fields, and the last open group is written back after the walk.
 * FinalizeEntities then reorients DWF output before the base class finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using devDept.Geometry;
using Teigha.Core;
using Teigha.TD;
using Insight.Maths;
using System.Runtime.ExceptionServices;
using devDept.Eyeshot;

namespace Insight.Geometry.Readers
{
    /// <summary>
    /// Tessellates drawing entities into LiteEntity meshes, using the layer, colour and bounds
    /// fields it shares with the base reader.
    /// </summary>
    internal class AutoCADReader : TeighaReader
    {
        /// <summary>
        /// Set from the file extension in the constructor; it decides both how the database is
        /// opened and whether the DWF-only layer and orientation steps run.
        /// </summary>
        internal AutoCADFileType FileType { get; set; }

        /// <summary>
        /// Vertices and triangles of the open group of 3D faces. groupMesh is added to Entities
        /// when the group starts, but these lists are only assigned to it when the group closes or
        /// the walk ends.
        /// </summary>
        private List<Point3DLite> groupVertices = new List<Point3DLite>();
        private List<TriangleLite> groupTriangles = new List<TriangleLite>();
        private LiteEntity groupMesh;

        private OdDbDictionary materialsDictionary;
        /// <summary>
        /// Leaf entities counted before the main walk; this is the progress denominator and is a
        /// double so the percentage division is not integer division.
        /// </summary>
        private double numElements;
        private double currentProgress;
        /// <summary>
        /// Last whole percentage sent to the progress bar, used to limit updates to steps of more
        /// than one point.
        /// </summary>
        private double progress;
        /// <summary>
        /// Entities handed to AddEntityToEntities so far, including those whose explosion later
        /// fails.
        /// </summary>
        private double elementCount;

        /// <summary>
        /// The extension is lower-cased first, so ".DWG" and ".dwg" are treated the same; any other
        /// extension leaves FileType at its default value.
        /// </summary>
        internal AutoCADReader(string path)
        {
            Path = path;

            string extension = System.IO.Path.GetExtension(path).ToLower();

            switch (extension)
            {
                case ".dwg":
                    FileType = AutoCADFileType.DWG;
                    break;
                case ".dxf":
                    FileType = AutoCADFileType.DXF;
                    break;
                case ".dwf":
                    FileType = AutoCADFileType.DWF;
                    break;
            }

            GenerateUnitCone();
            Message = "";
        }

        /// <summary>
        /// Reads from the Path property; the path argument does not affect which file is opened.
        /// </summary>
        public OdDbDatabase GetDatabase(string path)
        {
            // A DWF is not read directly: an empty database is created and handed to the importer
            // through its property dictionary, and import fills it from DwfPath.
            if (FileType == AutoCADFileType.DWF)
            {
                OdDbDatabase db = null;

                // The property dictionary is disposed once import returns, but the database is
                // returned and is disposed by the caller's using block in Read.
                using (OdRxDictionary properties = TeighaServices.DWFImporter.properties())
                {
                    db = TeighaServices.DWGHostApp.createDatabase();
                    db.disableUndoRecording(true);
                    properties.putAt("Database", db);
                    properties.putAt("DwfPath", new OdRxVariantValue(Path));
                    properties.putAt("PreserveColorIndices", new OdRxVariantValue(false));
                    TeighaServices.DWFImporter.import();
                }

                return db;
            }

            return TeighaServices.DWGHostApp.readFile(Path);
        }

        /// <summary>
        /// Always reports success; the database is disposed when the using block ends, so every
        /// native object must be read before then.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override bool Read(bool serial = false)
        {
            using (OdDbDatabase database = GetDatabase(Path))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));
                OdGePoint3d EXTMAX = database.getEXTMAX();
                OdGePoint3d EXTMIN = database.getEXTMIN();
                // The material dictionary is opened for read and kept in a field while the
                // database is open.
                materialsDictionary = (OdDbDictionary)database.getMaterialDictionaryId().safeOpenObject(OpenMode.kForRead);

                MinBoundingPoint = new Point3D(EXTMIN.x, EXTMIN.y, EXTMIN.z);
                MaxBoundingPoint = new Point3D(EXTMAX.x, EXTMAX.y, EXTMAX.z);
                // Units are always set to millimetres, whatever units the drawing itself declares.
                Units = unitSystemType.unitMillimeters;

                // Layers must be filled before GetEntities, because AddToEntities and the block
                // methods resolve layer indices by name from this list.
                GetLayers(database);
                GetEntities(database);
            }

            // Forces a collection and waits for finalizers so that wrapper objects created while
            // reading are finalized before Read returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Result = true;

            return true;
        }

        /// <summary>
        /// Rebuilds Layers in layer-table order; the position in this list is the value later
        /// stored in LiteEntity.LayerIndex.
        /// </summary>
        private void GetLayers(OdDbDatabase database)
        {
            Layers = new List<devDept.Eyeshot.Layer>();

            using (OdDbLayerTable layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject())
            {
                using (OdDbSymbolTableIterator iterator = layerTable.newIterator())
                {
                    iterator.start();
                    while (!iterator.done())
                    {
                        using (OdDbLayerTableRecord record = (OdDbLayerTableRecord)iterator.getRecordId().safeOpenObject())
                        {
                            using (OdCmColor cmColor = record.color())
                            {
                                // Layer colours are built fully opaque from the layer's RGB.
                                Color color = System.Drawing.Color.FromArgb(255, cmColor.red(), cmColor.green(), cmColor.blue());
                                Layers.Add(new devDept.Eyeshot.Layer(record.getName(), color));
                            }
                        }

                        iterator.step();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the progress counters, then walks model space once to count and once to convert,
        /// closing the last face group and adding DWF colour layers before finalizing.
        /// </summary>
        private void GetEntities(OdDbDatabase database)
        {
            Entities = new List<LiteEntity>();
            InsightApp.Current.NotificationWindow.SetProgressBar(0, true);
            elementCount = 0;
            currentProgress = 0;
            progress = 0;

            using (OdDbObjectId blockTableId = database.getBlockTableId())
            using (OdDbObject blockTableObject = blockTableId.safeOpenObject())
            using (OdDbBlockTable blockTable = blockTableObject as OdDbBlockTable)
            using (OdDbObjectId modelId = blockTable.getModelSpaceId())
            {
                // With a null model-space id nothing is added and FinalizeEntities is not called,
                // so Entities stays empty.
                if (!modelId.isNull())
                {
                    using (OdDbBlockTableRecord blockTableRecord = modelId.safeOpenObject() as OdDbBlockTableRecord)
                    using (OdDbObjectIterator iterator = blockTableRecord.newIterator())
                    {
                        // Counting runs the same iterator to its end; the start() call below
                        // rewinds it for the conversion pass.
                        CountElements(iterator);

                        iterator.start();
                        while (!iterator.done())
                        {
                            using (OdDbObjectId id = iterator.objectId())
                            {
                                using (OdDbHandle handle = id.getHandle())
                                using (OdDbEntity entity = id.safeOpenObject(OpenMode.kForRead) as OdDbEntity)
                                {
                                    // A non-entity object casts to null, fails this test and is
                                    // passed to AddEntityToEntities, which ignores null.
                                    if (entity is OdDbBlockReference)
                                    {
                                        AddBlockReferenceToEntities(entity as OdDbBlockReference);
                                    }
                                    else
                                    {
                                        AddEntityToEntities(entity);
                                    }
                                }
                            }

                            iterator.step();
                        }

                        //Adding last group
                        if (groupMesh != null)
                        {
                            // The last face group is still open here, so its accumulated lists
                            // must be assigned now or its mesh would keep whatever lists it was
                            // created with.
                            if (groupVertices.Count > 0 && groupTriangles.Count > 0)
                            {
                                groupMesh.Vertices = groupVertices;
                                groupMesh.Triangles = groupTriangles;
                            }
                        }

                        if (FileType == AutoCADFileType.DWF)
                        {
                            // A DWF with at most one layer gets one new layer per distinct entity
                            // colour, named "Level n". Example: with one existing layer and
                            // entities coloured red, blue, red, both reds get index 1 on "Level 1"
                            // and blue gets index 2 on "Level 2", in order of first appearance.
                            if (Layers.Count <= 1)
                            {
                                var grouping = Entities.GroupBy(e => e.Color);
                                int index = Layers.Count;

                                foreach (var g in grouping)
                                {
                                    foreach (var item in g)
                                    {
                                        item.LayerIndex = index;
                                    }

                                    Layers.Add(new devDept.Eyeshot.Layer("Level " + index.ToString(), g.Key));
                                    ++index;
                                }
                            }
                        }

                        FinalizeEntities();
                    }
                }
            }
        }

        /// <summary>
        /// For DWF, every entity is reoriented before the bounds are remapped, so entities and
        /// bounds use the same axes when the base class finishes.
        /// </summary>
        protected override void FinalizeEntities()
        {
            if (FileType == AutoCADFileType.DWF)
            {
                Entities.ForEach(e => e.ConvertOrientationForDWF());
                // DWF bounding points are remapped the same way as the entities, (x, y, z) to (x,
                // z, -y), with the Y extremes swapped between the corners. A point (1, 2, 3) becomes (1, 3, -2).
                Point3D oldMin = MinBoundingPoint;
                MinBoundingPoint = new Point3D(oldMin.X, oldMin.Z, -MaxBoundingPoint.Y);
                MaxBoundingPoint = new Point3D(MaxBoundingPoint.X, MaxBoundingPoint.Z, -oldMin.Y);
            }

            base.FinalizeEntities();
        }

        #region Element counting

        /// <summary>
        /// Counts each top-level object that is not a block reference, plus the leaves inside every
        /// block reference; a block inserted three times is counted three times, matching how often
        /// the conversion pass visits its contents.
        /// </summary>
        private void CountElements(OdDbObjectIterator iterator)
        {
            numElements = 0;

            iterator.start();
            while (!iterator.done())
            {
                using (OdDbObjectId id = iterator.objectId())
                using (OdDbHandle handle = id.getHandle())
                using (OdDbEntity entity = id.safeOpenObject(OpenMode.kForRead) as OdDbEntity)
                {
                    if (entity is OdDbBlockReference)
                    {
                        CountBlockReferenceElementsRecursive(entity as OdDbBlockReference);
                    }
                    else
                    {
                        ++numElements;
                    }
                }

                iterator.step();
            }
        }

        /// <summary>
        /// Descends through nested block references and counts only the entities at the leaves,
        /// mirroring ExplodeBlockRecursive.
        /// </summary>
        private void CountBlockReferenceElementsRecursive(OdDbBlockReference blockReference)
        {
            using (OdDbBlockTableRecord blockTableRecord = blockReference.blockTableRecord().safeOpenObject() as OdDbBlockTableRecord)
            using (OdDbObjectIterator iterator = blockTableRecord.newIterator())
            {
                iterator.start();
                while (!iterator.done())
                {
                    using (OdDbBlockReference innerBR = OdDbBlockReference.cast(iterator.objectId().safeOpenObject()))
                    {
                        if (innerBR != null)
                        {
                            CountBlockReferenceElementsRecursive(innerBR);
                        }
                        else
                        {
                            using (OdDbEntity entity = iterator.objectId().safeOpenObject() as OdDbEntity)
                            {
                                if (entity != null)
                                {
                                    ++numElements;
                                }
                            }
                        }
                    }

                    iterator.step();
                }
            }
        }

        /// <summary>
        /// Example: with numElements 200 and elementCount 5 the percentage is 2.5; 2.5 minus 0
        /// exceeds 1, so progress becomes 2 and the bar is set. At 6 elements the value is 3.0, and
        /// a difference of exactly 1 does not update; at 7 it is 3.5 and the bar moves to 3.
        /// </summary>
        private void UpdateProgress()
        {
            currentProgress = 100 * (elementCount / numElements);
            if (currentProgress - progress > 1)
            {
                progress = Math.Floor(currentProgress);
                InsightApp.Current.NotificationWindow.SetProgressBar(progress, true);
            }
        }

        #endregion

        #region Explode entities (convert to meshes)

        /// <summary>
        /// The element counts toward progress before it is exploded, so entities that fail still
        /// advance the bar. Any exception from exploding or adding is swallowed and that entity is
        /// skipped. A layer of -1 means no block layer override.
        /// </summary>
        private void AddEntityToEntities(OdDbEntity entity, OdGeMatrix3d transformation = null, int layer = -1)
        {
            if (entity != null)
            {
                List<Point3DLite> points;
                List<TriangleLite> triangles;
                ++elementCount;
                UpdateProgress();

                try
                {
                    ExplodeEntity(entity, out points, out triangles, transformation);
                    AddToEntities(entity, points, triangles, layer);
                }
                catch (Exception)
                {                    
                }
            }
        }

        /// <summary>
        /// With no transformation the entity is exploded as is. Otherwise a transformed copy is
        /// exploded and then disposed; if the copy cannot be made, the original is exploded and its
        /// points are moved by the equivalent Eyeshot transformation. Triangle indices are
        /// unaffected either way.
        /// </summary>
        private void ExplodeEntity(OdDbEntity entity, out List<Point3DLite> points, out List<TriangleLite> triangles, OdGeMatrix3d transformation)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            if (transformation == null)
            {
                ExplodeEntity(entity, out points, out triangles);
                return;
            }

            OdDbEntity tEntity;
            var conversionResult = entity.getTransformedCopy(transformation, out tEntity);
            if (conversionResult == OdResult.eOk)
            {
                ExplodeEntity(tEntity, out points, out triangles);
                tEntity.Dispose();
            }
            else
            {
                ExplodeEntity(entity, out points, out triangles);

                if (points.Count > 0)
                {
                    var xform = ConvertTransformation(transformation);
                    // The per-point transform is skipped for an identity matrix, since it would
                    // not change any point.
                    if (!xform.IsIdentity())
                    {
                        points.ForEach(p => p.TransformBy(xform));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a tessellator by runtime type; unmatched types, and a null entity, leave both
        /// lists empty, and AddToEntities then drops them.
        /// </summary>
        private void ExplodeEntity(OdDbEntity entity, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            if (entity is OdDbFace) { ExplodeFace(entity as OdDbFace, out points, out triangles); }
            else if (entity is OdDbPolyFaceMesh) { ExplodePolyFaceMesh(entity as OdDbPolyFaceMesh, out points, out triangles); }
            else if (entity is OdDb3dSolid) { ExplodeSolid(entity as OdDb3dSolid, out points, out triangles); }
            else if (entity is OdDbBody) { ExplodeBody(entity as OdDbBody, out points, out triangles); }
            else if (entity is OdDbRegion) { ExplodeRegion(entity as OdDbRegion, out points, out triangles); }
            else if (entity is OdDbSurface) { ExplodeSurface(entity as OdDbSurface, out points, out triangles); }
            else if (entity is OdDbPolygonMesh) { ExplodePolygonMesh(entity as OdDbPolygonMesh, out points, out triangles); }
            else if (entity is OdDbProxyEntity) { ExplodeProxyEntity(entity as OdDbProxyEntity, out points, out triangles); }
            else if (entity is OdDbCircle) { ExplodeCircle(entity as OdDbCircle, out points, out triangles); }
            else if (entity is OdDbSubDMesh) { ExplodeSubDMesh(entity as OdDbSubDMesh, out points, out triangles); }
        }

        /// <summary>
        /// Explodes the subdivision mesh and keeps only its polyface-mesh pieces, concatenating
        /// them into one list. Each piece's indices are shifted by the points already gathered: if
        /// the first piece has 8 points, the second piece's triangle (0, 1, 2) becomes (8, 9, 10).
        /// </summary>
        private void ExplodeSubDMesh(OdDbSubDMesh mesh, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (mesh.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        if (exploded[i] is OdDbPolyFaceMesh)
                        {
                            List<Point3DLite> tempPoints;
                            List<TriangleLite> tempTriangles;

                            ExplodePolyFaceMesh(exploded[i] as OdDbPolyFaceMesh, out tempPoints, out tempTriangles);

                            int offset = points.Count;

                            // The offset is taken and applied before the new points are appended;
                            // reversing the order would shift indices by the wrong amount.
                            tempTriangles.ForEach(t => t.OffsetBy(offset));

                            triangles.AddRange(tempTriangles);
                            points.AddRange(tempPoints);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a circle with positive thickness and radius yields geometry: an Eyeshot cylinder
        /// from the centre along the unit normal for the thickness, with numSlices segments.
        /// Otherwise it returns false with empty lists.
        /// </summary>
        private bool ExplodeCircle(OdDbCircle circle, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>(numSlices * 2);

            double radius = circle.radius();

            using (OdGePoint3d center = circle.center())
            {
                double thickness = circle.thickness();

                if (thickness > 0 && radius > 0)
                {
                    using (OdGeVector3d normal = circle.normal())
                    {
                        Vector3D vector = new Vector3D(normal.x, normal.y, normal.z);
                        vector.Normalize();

                        Point3D p = new Point3D(center.x, center.y, center.z);
                        Point3D q = p + vector * thickness;

                        var mesh = devDept.Eyeshot.Entities.Mesh.CreateCylinder(radius, p, q, numSlices);

                        points = mesh.Vertices.Select(v => new Point3DLite(v.X, v.Y, v.Z)).ToList();
                        triangles = mesh.Triangles.Select(t => new TriangleLite(t.V1, t.V2, t.V3)).ToList();

                        // Drops the final two vertices of the generated cylinder.
                        points.RemoveAt(points.Count - 1);
                        points.RemoveAt(points.Count - 1);

                        // Removes every odd index, walking down from the end so earlier indices
                        // stay valid. Example: with 6 triangles it removes indices 5, 3 and 1,
                        // keeping 0, 2 and 4.
                        for (var i = triangles.Count - 1; i > 0; i -= 2)
                        {
                            triangles.RemoveAt(i);
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A 3D face always yields four points and two triangles over corners 0-1-2 and 2-3-0; when
        /// the fourth corner equals the third, the second triangle is degenerate.
        /// </summary>
        private void ExplodeFace(OdDbFace face, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            OdGePoint3d vertex = null;
            points = new List<Point3DLite>(4);
            triangles = new List<TriangleLite>(2);

            if (face != null)
            {
                for (ushort idx = 0; idx < 4; idx++)
                {
                    vertex = new OdGePoint3d();
                    face.getVertexAt(idx, vertex);
                    points.Add(new Point3DLite(vertex.x, vertex.y, vertex.z));
                }

                triangles.Add(new TriangleLite(0, 1, 2));
                triangles.Add(new TriangleLite(2, 3, 0));
            }

            vertex.Dispose();
        }

        /// <summary>
        /// The vertex iterator returns vertex records and face records in one sequence. Vertices
        /// are appended in order, so a face's 1-based index n refers to points[n - 1]. Math.Abs
        /// removes the sign that marks an invisible edge. Example: face record (1, -2, 3, 4) gives
        /// triangles (0, 1, 2) and (2, 3, 0).
        /// </summary>
        private void ExplodePolyFaceMesh(OdDbPolyFaceMesh mesh, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            short numFaces = mesh.numFaces();
            short numVertices = mesh.numVertices();

            points = new List<Point3DLite>(numVertices);
            // The face count may be negative, so its absolute value is used for the initial
            // capacity.
            triangles = new List<TriangleLite>(Math.Abs(numFaces));

            OdGePoint3d vertex = null;
            using (OdDbObjectIterator iterator = mesh.vertexIterator())
            {
                while (!iterator.done())
                {
                    using (OdDbPolyFaceMeshVertex polyFaceVertex = OdDbPolyFaceMeshVertex.cast(iterator.entity()))
                    {
                        if (polyFaceVertex != null)
                        {
                            vertex = polyFaceVertex.position();
                            points.Add(new Point3DLite(vertex.x, vertex.y, vertex.z));
                        }
                        else
                        {
                            using (OdDbFaceRecord polyFaceFacet = OdDbFaceRecord.cast(iterator.entity()))
                            {
                                if (polyFaceFacet != null)
                                {
                                    triangles.Add(new TriangleLite(
                                        Math.Abs(polyFaceFacet.getVertexAt(0)) - 1,
                                        Math.Abs(polyFaceFacet.getVertexAt(1)) - 1,
                                        Math.Abs(polyFaceFacet.getVertexAt(2)) - 1));

                                    // A fourth index of zero marks a three-sided face. The second
                                    // triangle is added only when this index is nonzero.
                                    if (polyFaceFacet.getVertexAt(3) != 0)
                                    {
                                        triangles.Add(new TriangleLite(
                                            Math.Abs(polyFaceFacet.getVertexAt(2)) - 1,
                                            Math.Abs(polyFaceFacet.getVertexAt(3)) - 1,
                                            Math.Abs(polyFaceFacet.getVertexAt(0)) - 1));
                                    }
                                }
                            }
                        }
                    }

                    iterator.step();
                }
            }
        }

        /// <summary>
        /// Explodes the polygon mesh into 3D faces and gives each face its own four points, so no
        /// vertices are shared. Example: the second face has offset 4 and adds triangles (4, 5, 6)
        /// and (6, 7, 4).
        /// </summary>
        private void ExplodePolygonMesh(OdDbPolygonMesh mesh, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();
            OdGePoint3d vertex = null;

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (mesh.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        using (OdDbFace face = exploded[i] as OdDbFace)
                        {
                            if (face != null)
                            {
                                int offset = points.Count;

                                for (ushort idx = 0; idx < 4; idx++)
                                {
                                    vertex = new OdGePoint3d();
                                    face.getVertexAt(idx, vertex);
                                    points.Add(new Point3DLite(vertex.x, vertex.y, vertex.z));
                                }

                                triangles.Add(new TriangleLite(offset, offset + 1, offset + 2));
                                triangles.Add(new TriangleLite(offset + 2, offset + 3, offset));
                            }
                        }
                    }
                }
            }

            vertex.Dispose();
        }

        /// <summary>
        /// Each exploded piece goes back through the general type dispatch, so any supported type
        /// inside proxy graphics, including nested proxies, contributes; pieces that are not
        /// entities add nothing.
        /// </summary>
        private void ExplodeProxyEntity(OdDbProxyEntity proxy, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (proxy.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        List<Point3DLite> tempPoints;
                        List<TriangleLite> tempTriangles;

                        ExplodeEntity((exploded[i] as OdDbEntity), out tempPoints, out tempTriangles);

                        int offset = points.Count;

                        tempTriangles.ForEach(t => t.OffsetBy(offset));

                        triangles.AddRange(tempTriangles);
                        points.AddRange(tempPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only polyface-mesh pieces and offsets their indices as in ExplodeSubDMesh. Any
        /// exception is swallowed here, including corrupted-state ones because of the attribute,
        /// and the lists keep the pieces appended before the failure.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void ExplodeSurface(OdDbSurface surface, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            try
            {
                using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
                {
                    if (surface.explodeGeometry(exploded) == OdResult.eOk)
                    {
                        for (int i = 0; i < exploded.Count; i++)
                        {
                            if (exploded[i] is OdDbPolyFaceMesh)
                            {
                                List<Point3DLite> tempPoints;
                                List<TriangleLite> tempTriangles;

                                ExplodePolyFaceMesh(exploded[i] as OdDbPolyFaceMesh, out tempPoints, out tempTriangles);

                                int offset = points.Count;

                                tempTriangles.ForEach(t => t.OffsetBy(offset));

                                triangles.AddRange(tempTriangles);
                                points.AddRange(tempPoints);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same merging as ExplodeSurface but without a local catch, so an exception reaches
        /// AddEntityToEntities and the whole region is skipped.
        /// </summary>
        private void ExplodeRegion(OdDbRegion region, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (region.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        if (exploded[i] is OdDbPolyFaceMesh)
                        {
                            List<Point3DLite> tempPoints;
                            List<TriangleLite> tempTriangles;

                            ExplodePolyFaceMesh(exploded[i] as OdDbPolyFaceMesh, out tempPoints, out tempTriangles);

                            int offset = points.Count;

                            tempTriangles.ForEach(t => t.OffsetBy(offset));

                            triangles.AddRange(tempTriangles);
                            points.AddRange(tempPoints);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same merging as ExplodeSurface, with exceptions, including corrupted-state ones,
        /// swallowed so partial results are kept.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void ExplodeSolid(OdDb3dSolid solid, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            try
            {
                using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
                {
                    if (solid.explodeGeometry(exploded) == OdResult.eOk)
                    {
                        for (int i = 0; i < exploded.Count; i++)
                        {
                            if (exploded[i] is OdDbPolyFaceMesh)
                            {
                                List<Point3DLite> tempPoints;
                                List<TriangleLite> tempTriangles;

                                ExplodePolyFaceMesh(exploded[i] as OdDbPolyFaceMesh, out tempPoints, out tempTriangles);

                                int offset = points.Count;

                                tempTriangles.ForEach(t => t.OffsetBy(offset));

                                triangles.AddRange(tempTriangles);
                                points.AddRange(tempPoints);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same merging as ExplodeRegion; exceptions propagate to AddEntityToEntities.
        /// </summary>
        private void ExplodeBody(OdDbBody body, out List<Point3DLite> points, out List<TriangleLite> triangles)
        {
            points = new List<Point3DLite>();
            triangles = new List<TriangleLite>();

            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (body.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        if (exploded[i] is OdDbPolyFaceMesh)
                        {
                            List<Point3DLite> tempPoints;
                            List<TriangleLite> tempTriangles;

                            ExplodePolyFaceMesh(exploded[i] as OdDbPolyFaceMesh, out tempPoints, out tempTriangles);

                            int offset = points.Count;

                            tempTriangles.ForEach(t => t.OffsetBy(offset));

                            triangles.AddRange(tempTriangles);
                            points.AddRange(tempPoints);
                        }
                    }
                }
            }
        }

        #endregion

        #region Explode block references (recursive)

        /// <summary>
        /// Used when a block definition has no objects to iterate. The reference itself is
        /// exploded; plain pieces are added without a transform or layer override, and nested
        /// references return to AddBlockReferenceToEntities.
        /// </summary>
        private void ExplodeXRefBlockReference(OdDbBlockReference blockRef, OdGeMatrix3d transformation)
        {
            using (OdRxObjectPtrArray exploded = new OdRxObjectPtrArray())
            {
                if (blockRef.explodeGeometry(exploded) == OdResult.eOk)
                {
                    for (int i = 0; i < exploded.Count; i++)
                    {
                        if (!(exploded[i] is OdDbBlockReference))
                        {
                            AddEntityToEntities(exploded[i] as OdDbEntity);
                        }
                        else
                        {
                            AddBlockReferenceToEntities(exploded[i] as OdDbBlockReference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a model-space insertion. The reference's own layer index is passed down, so
        /// entities on layer "0" inside the block take the insert's layer, and its block transform
        /// becomes the base for nested references.
        /// </summary>
        private void AddBlockReferenceToEntities(OdDbBlockReference blockReference)
        {
            using (OdGeMatrix3d wcsTransformation = blockReference.blockTransform())
            using (OdDbBlockTableRecord blockTableRecord = blockReference.blockTableRecord().openObject() as OdDbBlockTableRecord)
            {
                if (blockTableRecord != null)
                {
                    // -1 when the reference's layer is not in Layers; AddToEntities treats -1 as
                    // no override.
                    int layerIndex = Layers.FindIndex(l => l.Name == blockReference.layer());

                    using (OdDbObjectIterator blockIterator = blockTableRecord.newIterator())
                    {
                        // Counts iterated objects; zero means the definition is empty, which
                        // triggers the explode fallback below.
                        int i = 0;
                        blockIterator.start();

                        while (!blockIterator.done())
                        {
                            ++i;

                            using (OdDbBlockReference innerBR = OdDbBlockReference.cast(blockIterator.objectId().safeOpenObject()))
                            {
                                if (innerBR != null)
                                {
                                    ExplodeBlockRecursive(innerBR, wcsTransformation, layerIndex);
                                }
                                else
                                {
                                    using (OdDbEntity entity = blockIterator.objectId().safeOpenObject() as OdDbEntity)
                                    {
                                        if (entity != null)
                                        {
                                            AddEntityToEntities(entity, wcsTransformation, layerIndex);
                                        }
                                    }
                                }
                            }

                            blockIterator.step();
                        }

                        if (i == 0)
                        {
                            ExplodeXRefBlockReference(blockReference, wcsTransformation);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Converts one exploded entity into a LiteEntity, or appends it to the open face group.
        /// Entities with no points or no triangles are dropped before any layer or colour work.
        /// </summary>
        private void AddToEntities(OdDbEntity entity, List<Point3DLite> points, List<TriangleLite> triangles, int layerZeroIndex = -1)
        {
            if (points.Count == 0 || triangles.Count == 0)
            {
                return;
            }

            entity.materialId().safeOpenObject(OpenMode.kForRead);

            LiteEntity tempEntity = new LiteEntity();
            bool isFace = entity is OdDbFace;

            tempEntity.LayerIndex = Layers.FindIndex(l => l.Name == entity.layer());

            // Entities on layer "0" take the enclosing block reference's layer when one was
            // supplied.
            if (layerZeroIndex != -1 && entity.layer() == "0")
            {
                tempEntity.LayerIndex = layerZeroIndex;
            }

            // A layer name not found in Layers falls back to index 0.
            if (tempEntity.LayerIndex < 0)
            {
                tempEntity.LayerIndex = 0;
            }

            using (OdCmColor cmColor = entity.color())
            using (OdCmTransparency trans = entity.transparency())
            {
                // Alpha comes from the entity's transparency and RGB from its colour.
                tempEntity.Color = Color.FromArgb(trans.alpha(), cmColor.red(), cmColor.green(), cmColor.blue());

                // Pure black, whatever its alpha, is replaced by opaque white.
                if (tempEntity.Color.R == 0 && tempEntity.Color.G == 0 && tempEntity.Color.B == 0)
                {
                    tempEntity.Color = Color.White;
                }
            }

            // Entities that are not 3D faces become separate meshes and never touch the face
            // group.
            if (!isFace)
            {
                tempEntity.Vertices = points;
                tempEntity.Triangles = triangles;
                Entities.Add(tempEntity);
                return;
            }

            // The first face opens a group; its LiteEntity is added to Entities at once and later
            // filled from the group lists.
            if (groupMesh == null)
            {
                groupMesh = tempEntity;
                groupVertices = points;
                groupTriangles = triangles;
                Entities.Add(groupMesh);
                return;
            }

            // A face on the group's layer is appended with its indices shifted. Example: faces on
            // layers 2, 2, 3 give one group for the first two, with the second face's indices
            // offset by 4, and a new group for the third. Non-face entities between faces do not
            // close a group.
            if (groupMesh.LayerIndex == tempEntity.LayerIndex)
            {
                int offset = groupVertices.Count;
                triangles.ForEach(t => t.OffsetBy(offset));
                groupVertices.AddRange(points);
                groupTriangles.AddRange(triangles);
            }
            else
            {
                // A layer change closes the current group by assigning its lists, then starts a
                // new group from this face.
                groupMesh.Vertices = groupVertices;
                groupMesh.Triangles = groupTriangles;
                groupMesh = tempEntity;
                groupVertices = points;
                groupTriangles = triangles;
                Entities.Add(groupMesh);
            }
        }

        /// <summary>
        /// Expands a nested block reference with the parent's accumulated transform and the
        /// top-level layer index; the nested reference's own layer does not change that index.
        /// </summary>
        private void ExplodeBlockRecursive(OdDbBlockReference blockReference, OdGeMatrix3d transformationMatrix, int layerIndex)
        {
            using (OdGeMatrix3d tempTransformationMatrix = new OdGeMatrix3d())
            {
                // The product is parent times child, so the child block transform is applied to
                // points first and the parent transform second. The combined matrix is disposed
                // when this call returns, after all children have used it.
                tempTransformationMatrix.setToProduct(transformationMatrix, blockReference.blockTransform());

                using (OdDbBlockTableRecord blockTableRecord = blockReference.blockTableRecord().safeOpenObject() as OdDbBlockTableRecord)
                using (OdDbObjectIterator iterator = blockTableRecord.newIterator())
                {
                    iterator.start();
                    while (!iterator.done())
                    {
                        using (OdDbBlockReference innerBR = OdDbBlockReference.cast(iterator.objectId().safeOpenObject()))
                        {
                            if (innerBR != null)
                            {
                                ExplodeBlockRecursive(innerBR, tempTransformationMatrix, layerIndex);
                            }
                            else
                            {
                                using (OdDbEntity entity = iterator.objectId().safeOpenObject() as OdDbEntity)
                                {
                                    if (entity != null)
                                    {
                                        AddEntityToEntities(entity, tempTransformationMatrix, layerIndex);
                                    }
                                }
                            }
                        }

                        iterator.step();
                    }
                }
            }
        }

        #endregion
    }
}

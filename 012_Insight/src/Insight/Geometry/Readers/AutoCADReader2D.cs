/*
 * Reads a DWG drawing through the Teigha database API and turns its model-space geometry into
 * Eyeshot entities gathered in OtherEntities. Read records the drawing extents and units, then
 * loads the layers, then walks model space; the layers must come first because every converter
 * finds its LayerIndex by matching the layer name in Layers. Plain entities pass through
 * AddEntityToEntities to ConvertToEyeshot, which picks a converter by Teigha type. Block
 * references are expanded recursively, with block transforms multiplied down the nesting and each
 * child converted from a transformed copy. Several kinds, including multiline text, points, solids
 * and hatches, produce no entity, and splines are exploded into pieces that are added directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text.RegularExpressions;
using Teigha.Core;
using Teigha.TD;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using Line = devDept.Eyeshot.Entities.Line;
using Plane = devDept.Geometry.Plane;

namespace Insight.Geometry.Readers
{
    /// <summary>
    /// Each instance handles the one file passed to its constructor, and Read fills Layers and
    /// OtherEntities from it.
    /// </summary>
    internal class AutoCADReader2D : TeighaReader
    {

        /// <summary>
        /// Only stores the path and clears Message; nothing is opened until Read runs.
        /// </summary>
        internal AutoCADReader2D(string path)
        {
            Path = path;
            GenerateUnitCone();
            Message = "";
        }

        /// <summary>
        /// Null until GetEntities runs, and replaced with a fresh list on each run, so a second
        /// Read does not add to the first one's results.
        /// </summary>
        List<Entity> otherEntities;
        internal List<Entity> OtherEntities
        {
            get { return otherEntities; }
            set { otherEntities = value; }
        }

        /// <summary>
        /// Runs the steps in a fixed order: extents, units, layers, then entities. It returns true
        /// whenever it reaches the end, and an exception from opening or walking the file
        /// propagates with Result left as it was.
        /// </summary>
        public override bool Read(bool serial = false)
        {
            // Every conversion has to finish inside this block, because the database and the
            // objects opened from it are disposed when it ends.
            using (OdDbDatabase database = TeighaServices.DWGHostApp.readFile(Path))
            {
                InsightApp.Current.NotificationWindow.UpdateText("Processing " + System.IO.Path.GetFileName(Path));

                // The extents come from the drawing header and are copied into plain Point3D
                // values so they stay usable after the database is closed.
                OdGePoint3d max = database.getEXTMAX();
                OdGePoint3d min = database.getEXTMIN();

                MinBoundingPoint = new Point3D(min.x, min.y, min.z);
                MaxBoundingPoint = new Point3D(max.x, max.y, max.z);

                Units = ConvertUnits(database.getINSUNITS());

                // Must run before GetEntities: the converters look up each entity's layer name in
                // Layers, and FindIndex gives -1 for a name that is not there.
                GetLayers(database);

                GetEntities(database);
            }

            // Collecting and then waiting for finalizers, after the database has closed, runs the
            // finalizers of any wrapper objects that were not disposed explicitly during the walk.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Result = true;
            return true;
        }

        /// <summary>
        /// Adds one Layer per record of the layer table, in table order, so a layer's position in
        /// Layers is the LayerIndex the converters later assign.
        /// </summary>
        private void GetLayers(OdDbDatabase database)
        {
            Layers = new List<Layer>();
            // The base of this tree-like database structure is the Layers Table. From there you
            // can recursively traverse the database and pick out what you want.
            using (var layerTable = (OdDbLayerTable)database.getLayerTableId().safeOpenObject())
            {
                // Create an iterator to access all the objects in this layer table.
                // From there you can drill down and access more and more stuff.
                using (var pIt = layerTable.newIterator())
                {
                    pIt.start();
                    while (!pIt.done())
                    {

                        // Get the current layer.
                        using (var ltr = (OdDbLayerTableRecord)pIt.getRecordId().safeOpenObject())
                        {
                            using (var col = ltr.color())
                            {
                                // The alpha is forced to 255 and the layer colour's red, green and
                                // blue components are used as they are.
                                Color layerColor = Color.FromArgb(255, col.red(), col.green(), col.blue());
                                Layers.Add(new Layer(ltr.getName(), layerColor));
                            }
                        }

                        // Step to the next entry.
                        pIt.step();
                    }
                }
            }

        }

        /// <summary>
        /// Walks model space twice. The first pass only counts records, so the second pass, which
        /// converts them, can report a percentage. An empty model space leaves the count at zero,
        /// and the second loop then never divides by it.
        /// </summary>
        private void GetEntities(OdDbDatabase database)
        {
            OtherEntities = new List<Entity>();

            double progress = 0;
            double currentValue = 0;
            double lastValue = 0;
            // Resets the progress bar before any counting, so a drawing with nothing in model
            // space still shows zero.
            InsightApp.Current.NotificationWindow.SetProgressBar(0, true);

            using (OdDbObjectId id = database.getBlockTableId())
            {
                using (var blockTable = id.safeOpenObject(OpenMode.kForRead) as OdDbBlockTable)
                {
                    // Open model space block
                    using (var modelSpaceId = blockTable.getModelSpaceId())
                    {
                        // A null model-space id skips the walk entirely, leaving OtherEntities
                        // empty.
                        if (!modelSpaceId.isNull())
                        {
                            using (var modelSpaceBlock = modelSpaceId.safeOpenObject() as OdDbBlockTableRecord)
                            {

                                // Iterate over every object in the model space block of the database
                                using (var blockTableIterator = modelSpaceBlock.newIterator())
                                {
                                    // Counting pass: progress ends up holding the number of
                                    // records in model space.
                                    blockTableIterator.start();
                                    while (!blockTableIterator.done())
                                    {
                                        progress++;
                                        blockTableIterator.step();
                                    }

                                    double currentSize = 0;
                                    blockTableIterator.start();
                                    while (!blockTableIterator.done())
                                    {
                                        currentSize++;
                                        using (var entityId = blockTableIterator.objectId())
                                        {
                                            using (var handle = entityId.getHandle())
                                            {
                                                using (var entity = entityId.safeOpenObject(OpenMode.kForRead) as OdDbEntity)
                                                {
                                                    // A record that does not open as an entity arrives
                                                    // here as null and goes to AddEntityToEntities,
                                                    // which ignores it. Block references take the
                                                    // recursive path.
                                                    if (!(entity is OdDbBlockReference))
                                                        AddEntityToEntities(entity, null);
                                                    else
                                                        AddBlockReferenceToEntities((OdDbBlockReference)entity);

                                                    // Both operands are doubles, so there is no integer
                                                    // division. With 250 records, the third gives 1.2,
                                                    // which is more than 1 above 0, so the bar moves to
                                                    // 1. The fifth gives 2.0, exactly 1 above, so
                                                    // nothing happens. The sixth gives 2.4 and moves it
                                                    // to 2. The bar therefore steps in whole percents.
                                                    currentValue = 100 * (currentSize / progress);
                                                    if (currentValue - lastValue > 1)
                                                    {
                                                        lastValue = System.Math.Floor(currentValue);
                                                        InsightApp.Current.NotificationWindow.SetProgressBar(lastValue, true);
                                                    }
                                                }
                                            }
                                        }
                                        blockTableIterator.step();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null entity is ignored. With no transformation the entity is converted as it is.
        /// Otherwise a transformed copy is converted and then disposed, and if the copy cannot be
        /// made, the entity is dropped without notice. Only a non-null conversion result is stored.
        /// </summary>
        private void AddEntityToEntities(OdDbEntity entity, OdGeMatrix3d transformation = null)
        {
            if (entity != null)
            {

                Entity e = null;

                if (transformation == null)
                {
                    e = ConvertToEyeshot(entity);
                }
                else
                {
                    // The copy keeps the database entity, which was opened read-only, unchanged,
                    // while the geometry is placed by the accumulated block transform.
                    if (entity.getTransformedCopy(transformation, out OdDbEntity ent) == OdResult.eOk)
                    {
                        e = ConvertToEyeshot(ent);
                        ent.Dispose();
                    }
                }

                if (e != null)
                {
                    // The source entity goes along with the converted one even when the copy was
                    // what got converted.
                    AddToEntities(entity, e);
                }

            }
        }

        /// <summary>
        /// General Conversion from AutoCAD to Eyeshot entity
        /// </summary>
        private Entity ConvertToEyeshot(OdDbEntity entity)
        {
            // The first matching type test wins. Every type without a converter returns null, so
            // its entity adds nothing to OtherEntities.
            if (entity is OdDbText) return ConvertText(entity);
            if (entity is OdDbMText) return null;
            if (entity is OdDbLine) return ConvertLine(entity);
            // Always yields null, because ConvertSpline adds the exploded pieces itself.
            if (entity is OdDbSpline) return ConvertSpline(entity);
            if (entity is OdDbPoint) return null;
            if (entity is OdDbArc) return ConvertArc(entity);
            if (entity is OdDbCircle) return ConvertCircle(entity);
            if (entity is OdDbEllipse) return ConvertEllipse(entity);
            if (entity is OdDbSolid) return null;
            if (entity is OdDbPolyline) return ConvertPolyline(entity);
            if (entity is OdDbHatch) return null;
            if (entity is OdDb2dPolyline) return Convert2DPolyline(entity);
            if (entity is OdDb3dPolyline) return Convert3DPolyline(entity);
            if (entity is OdDbLeader) return null;
            if (entity is OdDbRotatedDimension) return null;
            return null;
        }

        /// <summary>
        /// Collects each vertex position and bulge in order and skips iterator items that are not
        /// 2D vertices. It produces a LinearPath when every bulge is zero and a CompositeCurve of
        /// lines and arcs otherwise. If building the curve throws, the whole polyline is dropped.
        /// </summary>
        private Entity Convert2DPolyline(OdDbEntity entity)
        {
            Entity nurbsCurve = null;

            using (OdDb2dPolyline poly = entity as OdDb2dPolyline)
            {
                List<Point3D> lPoints = new List<Point3D>();
                List<double> bulges = new List<double>();

                OdGePoint3d startpoint = new OdGePoint3d();

                using (var pIt = poly.vertexIterator())
                {
                    int i = 0;
                    for (; !pIt.done(); pIt.step())
                    {
                        using (var vertx = pIt.entity() as OdDb2dVertex)
                        {
                            if (vertx != null)
                            {
                                startpoint = vertx.position();
                                lPoints.Add(ConvertPoint(startpoint));
                                bulges.Add(vertx.bulge());
                            }
                        }
                        i++;
                    }
                }

                startpoint.Dispose();

                // For a closed polyline the first point is appended unless the last already equals
                // it. The closing segment then runs from the last vertex back to the start and
                // uses the last vertex's bulge, because that bulge index is still in range.
                if (poly.isClosed())
                {
                    if (lPoints.Last() != lPoints.First())
                        lPoints.Add(new Point3D(lPoints.First().X, lPoints.First().Y, lPoints.First().Z));
                }

                // A vertex with a nonzero bulge starts an arc to the next vertex, as the arc
                // segments of a lightweight polyline do, and the polyline then becomes a composite
                // of lines and arcs. If the curves reject the collected points, the polyline is
                // skipped.
                try
                {
                    if (bulges.All(b => b == 0))
                        nurbsCurve = new devDept.Eyeshot.Entities.LinearPath(lPoints);
                    else
                    {
                        List<ICurve> curves = new List<ICurve>();
                        for (int k = 0; k + 1 < lPoints.Count; k++)
                        {
                            double b = bulges[k];
                            Vector3D chord = Vector3D.Subtract(lPoints[k + 1], lPoints[k]);
                            // A zero bulge, or two equal points, gives a straight segment, which
                            // keeps the arc formula from dividing by zero or working on an empty
                            // chord.
                            if (b == 0 || chord.Length == 0)
                                curves.Add(new Line(lPoints[k], lPoints[k + 1]));
                            else
                            {
                                // The bulge is the tangent of a quarter of the arc's angle,
                                // positive counter-clockwise: 1 gives a half circle on the chord.
                                Point3D center = lPoints[k] + 0.5 * chord + (1 - b * b) / (4 * b) * Vector3D.Cross(Vector3D.AxisZ, chord);
                                // For the chord from (0,0,0) to (2,0,0) with bulge 0.5, the centre
                                // is (1,0,0) plus 0.375 times (0,2,0), which is (1,0.75,0). The
                                // radius is 2·1.25/2 = 1.25, the distance from that centre to both
                                // ends. The plane normal is +Z or −Z according to the sign of the
                                // bulge.
                                curves.Add(new Arc(new Plane(center, new Vector3D(0, 0, System.Math.Sign(b))), center, chord.Length * (1 + b * b) / (4 * System.Math.Abs(b)), lPoints[k], lPoints[k + 1], false));
                            }
                        }
                        nurbsCurve = new CompositeCurve(curves);
                    }
                }
                catch (Exception)
                {
                    // Returning here skips the layer and colour assignment, so nothing partly
                    // built reaches the caller.
                    return null;
                }
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == poly.layer());
                using (var col = poly.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    // The code treats colour method 0xc0 as by-layer. Every other method is marked
                    // by-entity, with the RGB values read above.
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }
            }

            return nurbsCurve;
        }

        /// <summary>
        /// Produces only straight segments, because 3D polyline vertices carry no bulge. Items that
        /// are not 3D polyline vertices are skipped, and a LinearPath the constructor rejects drops
        /// the polyline.
        /// </summary>
        private Entity Convert3DPolyline(OdDbEntity entity)
        {
            LinearPath nurbsCurve = null;

            using (OdDb3dPolyline poly = entity as OdDb3dPolyline)
            {
                List<Point3D> lPoints = new List<Point3D>();

                OdGePoint3d startpoint = new OdGePoint3d();

                using (var pIt = poly.vertexIterator())
                {
                    int i = 0;
                    for (; !pIt.done(); pIt.step())
                    {
                        using (var vertx = pIt.entity() as OdDb3dPolylineVertex)
                        {
                            if (vertx != null)
                            {
                                startpoint = vertx.position();
                                lPoints.Add(ConvertPoint(startpoint));
                            }
                        }
                        i++;
                    }
                }

                startpoint.Dispose();

                try
                {
                    nurbsCurve = new devDept.Eyeshot.Entities.LinearPath(lPoints);
                }
                catch (Exception)
                {
                    return null;
                }
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == poly.layer());
                using (var col = poly.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }
            }

            return nurbsCurve;
        }

        /// <summary>
        /// Builds one curve per segment of the lightweight polyline. A closed polyline with 4
        /// vertices has 4 segments, the last running from vertex 3 back to vertex 0. An open one
        /// has 3. Point, coincident and empty segments, and any segment whose constructor throws,
        /// are left out one by one. The result is null when no segment survives.
        /// </summary>
        private Entity ConvertPolyline(OdDbEntity entity)
        {
            CompositeCurve nurbsCurve = null;
            using (OdDbPolyline poly = entity as OdDbPolyline)
            {
                uint nVerts = poly.numVerts();
                int capacity = poly.isClosed() ? (int)nVerts : (int)nVerts - 1;
                List<ICurve> curves = new List<ICurve>(capacity);
                for (uint i = 0; i < capacity; i++)
                {
                    ICurve curve = null;
                    OdDbPolyline.SegType segType = poly.segType(i);
                    switch (segType)
                    {
                        case OdDbPolyline.SegType.kArc:
                            // The arc's start point, end point, centre and normal are read from
                            // the segment geometry rather than rebuilt from a bulge, so the
                            // direction comes from the stored normal.
                            using (var arc = new OdGeCircArc3d())
                            {
                                poly.getArcSegAt(i, arc);
                                using (var endPoint = arc.endPoint())
                                {
                                    using (var startPoint = arc.startPoint())
                                    {
                                        using (var normal = arc.normal())
                                        {
                                            using (var center = arc.center())
                                            {
                                                Point3D end = ConvertPoint(endPoint);
                                                Point3D start = ConvertPoint(startPoint);
                                                Point3D centerAux = ConvertPoint(center);
                                                Vector3D axis = new Vector3D(normal.x, normal.y, normal.z);

                                                double radius = arc.radius();

                                                // The plane passes through the origin and serves for
                                                // its orientation along the arc normal. The centre,
                                                // radius and endpoints fix the arc itself.
                                                Plane p = new Plane(Point3D.Origin, axis);
                                                try
                                                {
                                                    curve = new Arc(p, centerAux, radius, start, end, false);
                                                }
                                                catch (Exception)
                                                {
                                                    curve = null;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case OdDbPolyline.SegType.kLine:
                            using (var line = new OdGeLineSeg3d())
                            {
                                poly.getLineSegAt(i, line);
                                using (var endPoint = line.endPoint())
                                {
                                    using (var startPoint = line.startPoint())
                                    {
                                        Point3D end = ConvertPoint(endPoint);
                                        Point3D start = ConvertPoint(startPoint);
                                        try
                                        {
                                            curve = new Line(start, end);
                                        }
                                        catch (Exception)
                                        {
                                            curve = null;
                                        }
                                    }
                                }
                            }
                            break;
                        case OdDbPolyline.SegType.kPoint:
                            break;
                        case OdDbPolyline.SegType.kCoincident:
                            break;
                        case OdDbPolyline.SegType.kEmpty:
                            break;
                    }

                    // A failed or skipped segment leaves a gap between its neighbours instead of
                    // dropping the whole polyline.
                    if (curve != null)
                        curves.Add(curve);
                }
                if (curves.Count > 0)
                {
                    nurbsCurve = new CompositeCurve(curves)
                    {
                        LayerIndex = Layers.FindIndex(l => l.Name == poly.layer())
                    };
                    using (var col = poly.color())
                    {
                        nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                        if (col.colorMethod() == 0xc0)
                            nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                        else
                            nurbsCurve.ColorMethod = colorMethodType.byEntity;
                    }
                }
            }
            return nurbsCurve;
        }

        /// <summary>
        /// The axis vectors give both the radii, through their lengths, and the plane the ellipse
        /// lies in. Their wrappers are disposed once the numbers have been copied out.
        /// </summary>
        private Entity ConvertEllipse(OdDbEntity entity)
        {
            Entity nurbsCurve = null;
            using (OdDbEllipse arc = entity as OdDbEllipse)
            {
                Point3D center = new Point3D();
                using (var c = arc.center())
                    center = ConvertPoint(c);

                var majorAxis = arc.majorAxis();
                var minorAxis = arc.minorAxis();

                double majorRadius = majorAxis.length();
                double minorRadius = minorAxis.length();

                Vector3D v1 = new Vector3D(majorAxis.x, majorAxis.y, majorAxis.z);
                Vector3D v2 = new Vector3D(minorAxis.x, minorAxis.y, minorAxis.z);

                majorAxis.Dispose();
                minorAxis.Dispose();

                double ang1 = arc.startAngle();
                double ang2 = arc.endAngle();

                Plane p = Plane.XY;

                // Keeps the sweep positive. For a start of 3π/2 and an end of π/2, the end becomes
                // 5π/2, a sweep of π. A full ellipse, from 0 to 2π, is left as it is.
                if (ang2 < ang1)
                    ang2 = ang2 + 2 * System.Math.PI;

                // The plane is spanned by the major and minor axis vectors, replacing the XY
                // default set above.
                p = new Plane(Point3D.Origin, v1, v2);

                // Create entity
                try
                {
                    nurbsCurve = new EllipticalArc(p, center, majorRadius, minorRadius, ang1, ang2);
                }
                catch (Exception)
                {
                    return null;
                }
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == arc.layer());
                using (var col = arc.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }

            }
            return nurbsCurve;
        }

        /// <summary>
        /// The centre, radius and normal are copied out of their Teigha wrappers. The circle lies
        /// on a plane through the origin, oriented along the normal.
        /// </summary>
        private Entity ConvertCircle(OdDbEntity entity)
        {
            Entity nurbsCurve = null;
            using (OdDbCircle arc = entity as OdDbCircle)
            {
                Point3D center = new Point3D();
                using (var c = arc.center())
                    center = ConvertPoint(c);

                double radius = arc.radius();

                Plane p = Plane.XY;

                Vector3D axis = new Vector3D();
                using (var normal = arc.normal())
                    axis = new Vector3D(normal.x, normal.y, normal.z);

                // Create entity
                p = new Plane(Point3D.Origin, axis);
                try
                {
                    nurbsCurve = new Circle(p, center, radius);
                }
                catch (Exception)
                {
                    return null;
                }
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == arc.layer());
                using (var col = arc.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }
            }
            return nurbsCurve;
        }

        /// <summary>
        /// The start and end angles are passed to the Eyeshot arc as they are, apart from the wrap
        /// below. The plane takes the arc's normal, as in ConvertCircle.
        /// </summary>
        private Entity ConvertArc(OdDbEntity entity)
        {
            Entity nurbsCurve = null;
            using (OdDbArc arc = entity as OdDbArc)
            {
                Point3D center = new Point3D();
                using (var c = arc.center())
                    center = ConvertPoint(c);

                double ang1 = arc.startAngle();
                double ang2 = arc.endAngle();
                double radius = arc.radius();

                Plane p = Plane.XY;

                Vector3D axis = new Vector3D();
                using (var normal = arc.normal())
                    axis = new Vector3D(normal.x, normal.y, normal.z);

                // An arc that crosses zero, say from 6.109 to 0.1745 (350° to 10°), gets an end of
                // 6.458, so the sweep is 20° rather than negative.
                if (ang2 < ang1)
                    ang2 = ang2 + 2 * System.Math.PI;

                p = new Plane(Point3D.Origin, axis);

                // Create entity
                try
                {
                    nurbsCurve = new Arc(p, center, radius, ang1, ang2);
                }
                catch (Exception)
                {
                    return null;
                }
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == arc.layer());
                using (var col = arc.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }
            }
            return nurbsCurve;
        }

        /// <summary>
        /// Copies both endpoints into an Eyeshot Line. The point wrappers are disposed on the
        /// success path and on the failure path alike.
        /// </summary>
        private Entity ConvertLine(OdDbEntity entity)
        {
            Entity nurbsCurve = null;
            using (OdDbLine line = entity as OdDbLine)
            {
                OdGePoint3d startPoint = new OdGePoint3d();
                OdGePoint3d endPoint = new OdGePoint3d();
                line.getStartPoint(startPoint);
                line.getEndPoint(endPoint);

                try
                {
                    nurbsCurve = new Line(startPoint.x, startPoint.y, startPoint.z, endPoint.x, endPoint.y, endPoint.z);
                }
                catch (Exception)
                {
                    startPoint.Dispose();
                    endPoint.Dispose();
                    return null;
                }
                startPoint.Dispose();
                endPoint.Dispose();
                nurbsCurve.LayerIndex = Layers.FindIndex(l => l.Name == line.layer());
                using (var col = line.color())
                {
                    nurbsCurve.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        nurbsCurve.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        nurbsCurve.ColorMethod = colorMethodType.byEntity;
                }
            }
            return nurbsCurve;
        }

        // Spline
        private Entity ConvertSpline(OdDbEntity entity)
        {
            Curve nurbsCurve = null;
            using (OdDbSpline spline = entity as OdDbSpline)
            {
                using (OdRxObjectPtrArray subEnts = new OdRxObjectPtrArray())
                {
                    if (spline.explodeGeometry(subEnts) == OdResult.eOk)
                    {
                        for (int i = 0; i < subEnts.Count; i++)
                        {
                            AddEntityToEntities(subEnts[i] as OdDbEntity);
                        }
                    }
                }
            }
            return nurbsCurve;
        }

        // Text
        private Text ConvertText(OdDbEntity entity)
        {
            Text text = null;
            using (OdDbText dText = entity as OdDbText)
            {
                Plane p = Plane.XY;

                text = new Text(p, GetInsertionPoint(dText), GetString(dText.textString()),
                    dText.height(), ConvertAlignment(dText.horizontalMode(), dText.verticalMode()));

                text.Rotate(dText.rotation(), p.AxisZ, text.InsertionPoint);

                text.LayerIndex = Layers.FindIndex(l => l.Name == dText.layer());
                using (var col = dText.color())
                {
                    text.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                    if (col.colorMethod() == 0xc0)
                        text.ColorMethod = colorMethodType.byLayer;  // value: 192
                    else
                        text.ColorMethod = colorMethodType.byEntity;
                }
            }
            return text;
        }

        /// <summary>
        /// Builds text only when the leader's annotation object is MText. It passes the
        /// annotation's database handle, as a string, as the content, and the leader's annotation
        /// height as the height. Otherwise it returns null.
        /// </summary>
        private Entity ConvertOdDbLeader(OdDbEntity entity)
        {
            Entity text = null;
            using (OdDbLeader leader = entity as OdDbLeader)
            {
                using (var leaderContent = leader.annotationObjId().openObject())
                {
                    if (leaderContent is Teigha.TD.OdDbMText)
                        text = ConvertMText(leaderContent as OdDbMText, leaderContent.getDbHandle().ToString(), leader.annoHeight());
                }
            }
            return text;
        }

        // MText
        private Entity ConvertMText(OdDbMText dText, string content, double height)
        {
            Text text = null;

            Plane p = Plane.XY;

            text = new Text(p, GetInsertionPoint(dText), content,
                height, ConvertAlignment(dText.horizontalMode(), dText.verticalMode()));

            text.Rotate(dText.rotation(), p.AxisZ, text.InsertionPoint);

            text.LayerIndex = Layers.FindIndex(l => l.Name == dText.layer());
            using (var col = dText.color())
            {
                text.Color = Color.FromArgb(255, col.red(), col.green(), col.blue());
                if (col.colorMethod() == 0xc0)
                    text.ColorMethod = colorMethodType.byLayer;  // value: 192
                else
                    text.ColorMethod = colorMethodType.byEntity;
            }
            return text;
        }

        /// <summary>
        /// Text with default alignment is anchored at its position. Every other alignment is
        /// anchored at its alignment point, which matches the justification ConvertAlignment
        /// computes.
        /// </summary>
        private Point3D GetInsertionPoint(OdDbText text)
        {
            Point3D insertPoint = new Point3D();
            if (text.isDefaultAlignment())
            {
                using (var pos = text.position())
                {
                    insertPoint = new Point3D(pos.x, pos.y, pos.z);
                }
            }
            else
            {
                using (var align = text.alignmentPoint())
                {
                    insertPoint = new Point3D(align.x, align.y, align.z);
                }
            }
            return insertPoint;
        }

        private Point3D GetInsertionPoint(OdDbMText text)
        {
            Point3D insertPoint = new Point3D();
            using (var align = text.location())
            {
                insertPoint = ConvertPoint(align);
            }
            return insertPoint;
        }

        private Point3D ConvertPoint(OdGePoint3d p)
        {
            return new Point3D(p.x, p.y, p.z);
        }

        /// <summary>
        /// Each match is "%%" followed by one word character. Known codes are compared in lower
        /// case, so "45%%D" becomes "45°". Any other code is deleted: "%%uNote" becomes "Note".
        /// Replace removes every copy of a match at once, so later duplicate matches find nothing
        /// left to change.
        /// </summary>
        private String GetString(String textString)
        {
            Regex reg = new Regex("%{2}\\w");
            Dictionary<string, string> dicChars = new Dictionary<string, string>(3) { { "%%d", "°" }, { "%%p", "±" }, { "%%c", "Ø" } };
            var matches = reg.Matches(textString);
            foreach (Match match in matches)
            {
                if (dicChars.Keys.Contains(match.Value.ToLower()))
                {
                    textString = textString.Replace(match.Value, dicChars[match.Value.ToLower()]);
                }
                else
                {
                    textString = textString.Replace(match.Value, "");
                }
            }
            return textString;
        }

        private textAlignment ConvertAlignment(TextHorzMode hmode, TextVertMode vmode)
        {
            Dictionary<TextVertMode, int> vModeDic = new Dictionary<TextVertMode, int>(4) {
                {TextVertMode.kTextBase, 1 },
                {TextVertMode.kTextBottom, 0 },
                {TextVertMode.kTextVertMid, 2 },
                {TextVertMode.kTextTop, 3 }
            };
            // Middle and Center both map to the centre column. The vertical index comes only from
            // vmode, so Middle's own vertical placement is not reflected.
            Dictionary<TextHorzMode, int> hModeDic = new Dictionary<TextHorzMode, int>(6) {
                { TextHorzMode.kTextAlign, 0 },
                { TextHorzMode.kTextCenter, 1 },
                { TextHorzMode.kTextFit, 0 },
                { TextHorzMode.kTextLeft, 0},
                { TextHorzMode.kTextMid, 1 },
                { TextHorzMode.kTextRight, 2 }
            };
            // Values are laid out row by row, three horizontal positions per vertical mode, and
            // the cast relies on textAlignment following that order. For example, top and right
            // give 3*3+2 = 11, and baseline and left give 3. Align and fit fall into the left
            // column, and middle into the centre one. A mode missing from either dictionary throws KeyNotFoundException.
            return (textAlignment)(vModeDic[vmode] * 3 + hModeDic[hmode]);
        }

        /// <summary>
        /// Explodes the reference's own geometry and routes each piece. Nested references in the
        /// output are expanded again, and all other pieces are added without the transformation
        /// argument.
        /// </summary>
        private void ExplodeXRefBlockReference(OdDbBlockReference blockRef, OdGeMatrix3d transformation)
        {
            using (OdRxObjectPtrArray xRefEnts = new OdRxObjectPtrArray())
            {
                if (blockRef.explodeGeometry(xRefEnts) == OdResult.eOk)
                {
                    for (int i = 0; i < xRefEnts.Count; i++)
                    {
                        if (!(xRefEnts[i] is OdDbBlockReference))
                            AddEntityToEntities(xRefEnts[i] as OdDbEntity);
                        else
                            AddBlockReferenceToEntities((OdDbBlockReference)xRefEnts[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the entities of the referenced block definition through this reference's
        /// transform, sending nested references to ExplodeBlockRecursive. numberOfBlocks counts
        /// every record in the definition, not only blocks, so the explode fallback runs only for
        /// an empty definition.
        /// </summary>
        private void AddBlockReferenceToEntities(OdDbBlockReference blockReference)
        {
            using (var matrix = blockReference.blockTransform())
            {

                // Loop through thisdrawing block table record to get at the definitions of the blocks used by this drawing.
                using (var thisDrawingBlockTableRecord = blockReference.blockTableRecord().openObject() as OdDbBlockTableRecord)
                {
                    if (thisDrawingBlockTableRecord != null)
                    {
                        using (var thisDrawingBlockEntityIterator = thisDrawingBlockTableRecord.newIterator())
                        {
                            int numberOfBlocks = 0;
                            thisDrawingBlockEntityIterator.start();
                            while (!thisDrawingBlockEntityIterator.done())
                            {
                                numberOfBlocks++;

                                // cast yields null for anything that is not a block reference. The
                                // same id is then opened again as a plain entity.
                                using (var nestedBlockReference = OdDbBlockReference.cast(thisDrawingBlockEntityIterator.objectId().safeOpenObject()))
                                {
                                    if (nestedBlockReference != null)
                                    {
                                        ExplodeBlockRecursive(nestedBlockReference, matrix);
                                    }
                                    else
                                    {
                                        using (var entity = thisDrawingBlockEntityIterator.objectId().safeOpenObject() as OdDbEntity)
                                        {
                                            if (entity != null)
                                            {
                                                AddEntityToEntities(entity, matrix);
                                            }
                                        }
                                    }

                                }

                                thisDrawingBlockEntityIterator.step();
                            }
                            if (numberOfBlocks == 0)
                            {
                                ExplodeXRefBlockReference(blockReference, matrix);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Every converted result is appended to OtherEntities through this method, in the order
        /// the walk reaches it.
        /// </summary>
        private void AddToEntities(OdDbEntity entity, Entity e)
        {
            OtherEntities.Add(e);
        }

        /// <summary>
        /// Multiplies the parent transform by this reference's own block transform and applies the
        /// product to every entity of the definition. Nested references recurse with that product,
        /// so any depth of nesting maps straight to world coordinates.
        /// </summary>
        private void ExplodeBlockRecursive(OdDbBlockReference blockReference, OdGeMatrix3d transformationMatrix)
        {

            using (var multipliedMatrix = new OdGeMatrix3d())
            {  // for representing transformations inside Blocks (e.g. scaling, rotation).

                // The child transform applies first. If the parent translates by (10,0,0) and the
                // child scales by 2, the point (1,0,0) maps to (2,0,0) and then to (12,0,0).
                multipliedMatrix.setToProduct(transformationMatrix, blockReference.blockTransform());

                using (var blockTableRecord = blockReference.blockTableRecord().safeOpenObject() as OdDbBlockTableRecord)
                {
                    using (var blockTableIterator = blockTableRecord.newIterator())
                    {
                        blockTableIterator.start();
                        while (!blockTableIterator.done())
                        {
                            using (var nestedBlockReference = OdDbBlockReference.cast(blockTableIterator.objectId().safeOpenObject()))
                            {

                                if (nestedBlockReference != null)
                                {
                                    ExplodeBlockRecursive(nestedBlockReference, multipliedMatrix);
                                }
                                else
                                {
                                    using (var entity = blockTableIterator.objectId().safeOpenObject() as OdDbEntity)
                                    {
                                        if (entity != null)
                                        {
                                            AddEntityToEntities(entity, multipliedMatrix);
                                        }
                                    }
                                }
                            }
                            blockTableIterator.step();
                        }
                    }
                }
            }
        }
    }
}

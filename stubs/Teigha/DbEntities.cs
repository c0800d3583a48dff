// Stand-in for the Teigha engine's .NET API (Teigha.TD drawing entities).
// The native engine is not available: entities hold what the program sets on them; nothing is
// read from drawing files, and no entity can be exploded or transformed into other entities.
using System;
using System.Collections.Generic;
using Teigha.Core;

namespace Teigha.TD
{
    public enum TextHorzMode { kTextLeft = 0, kTextCenter = 1, kTextRight = 2, kTextAlign = 3, kTextMid = 4, kTextFit = 5 }
    public enum TextVertMode { kTextBase = 0, kTextBottom = 1, kTextVertMid = 2, kTextTop = 3 }

    public class OdDbEntity : OdDbObject
    {
        string layerName = "0";
        OdCmColor col = new OdCmColor();
        OdCmTransparency trans = new OdCmTransparency();

        public static OdDbEntity cast(OdRxObject obj) => obj as OdDbEntity;
        public string layer() => layerName;
        public void setLayer(OdDbObjectId layerId) { layerName = (layerId.openObject() as OdDbSymbolTableRecord)?.getName() ?? layerName; }
        public OdCmColor color() => new OdCmColor(col);
        public void setColor(OdCmColor color) { col = new OdCmColor(color); }
        public void setColorIndex(short colorIndex) { col.setColorIndex(colorIndex); }
        public OdCmTransparency transparency() => new OdCmTransparency(trans);
        public void setTransparency(OdCmTransparency transparency) { trans = new OdCmTransparency(transparency); }
        /// <summary>
        /// Always the null id in this stub, while Teigha returns the id of the material set on the
        /// entity.
        /// </summary>
        public OdDbObjectId materialId() => OdDbObjectId.kNull;
        /// <summary>
        /// The database argument is ignored here: layer, color and transparency go back to fixed
        /// defaults ("0", a new OdCmColor, a new OdCmTransparency), whereas Teigha takes the
        /// entity's defaults from the database's current settings.
        /// </summary>
        public void setDatabaseDefaults(OdDbDatabase pDb) { layerName = "0"; col = new OdCmColor(); trans = new OdCmTransparency(); }
        /// <summary>
        /// In this stub the base entity reports no extents and leaves the argument untouched;
        /// Teigha computes the geometric extents of the entity. Only OdDbPolyFaceMesh overrides
        /// this here.
        /// </summary>
        public virtual OdResult getGeomExtents(OdGeExtents3d extents) => OdResult.eInvalidExtents;
        public OdResult explodeGeometry(OdRxObjectPtrArray entitySet) => OdResult.eNotApplicable;
        public OdResult getTransformedCopy(OdGeMatrix3d xform, out OdDbEntity pEnt) { pEnt = null; return OdResult.eNotApplicable; }
    }

    public class OdDbBlockReference : OdDbEntity
    {
        OdDbObjectId block = OdDbObjectId.kNull;
        public static new OdDbBlockReference cast(OdRxObject obj) => obj as OdDbBlockReference;
        public OdDbObjectId blockTableRecord() => block;
        /// <summary>
        /// Always a new default matrix here, with no position, scale, rotation or normal taken into
        /// account, unlike Teigha, which builds the reference's block-to-world transform from those
        /// values.
        /// </summary>
        public OdGeMatrix3d blockTransform() => new OdGeMatrix3d();
    }

    public class OdDbRasterImageDef : OdDbObject
    {
        string source = "";
        public string sourceFileName() => source;
    }

    public class OdDbRasterImage : OdDbEntity
    {
        OdDbObjectId def = OdDbObjectId.kNull;
        public OdDbObjectId imageDefId() => def;
    }

    public class OdDbFace : OdDbEntity
    {
        readonly OdGePoint3d[] vertices = { new OdGePoint3d(), new OdGePoint3d(), new OdGePoint3d(), new OdGePoint3d() };
        public OdResult getVertexAt(ushort vertexIndex, OdGePoint3d point)
        {
            if (vertexIndex > 3) return OdResult.eInvalidIndex;
            point.set(vertices[vertexIndex].x, vertices[vertexIndex].y, vertices[vertexIndex].z);
            return OdResult.eOk;
        }
    }

    public class OdDbPolyFaceMeshVertex : OdDbEntity
    {
        OdGePoint3d pos = new OdGePoint3d();
        public static OdDbPolyFaceMeshVertex createObject() => new OdDbPolyFaceMeshVertex();
        public static new OdDbPolyFaceMeshVertex cast(OdRxObject obj) => obj as OdDbPolyFaceMeshVertex;
        public OdGePoint3d position() => new OdGePoint3d(pos.x, pos.y, pos.z);
        public void setPosition(OdGePoint3d point) { pos = new OdGePoint3d(point.x, point.y, point.z); }
    }

    public class OdDbFaceRecord : OdDbEntity
    {
        readonly short[] indices = new short[4];
        public static OdDbFaceRecord createObject() => new OdDbFaceRecord();
        public static new OdDbFaceRecord cast(OdRxObject obj) => obj as OdDbFaceRecord;
        public short getVertexAt(ushort faceIndex) => indices[faceIndex];
        public void setVertexAt(ushort faceIndex, short vertexIndex) { indices[faceIndex] = vertexIndex; }
    }

    // Vertices first, then face records, as the mesh keeps them.
    public class OdDbPolyFaceMesh : OdDbEntity
    {
        readonly List<OdDbPolyFaceMeshVertex> vertices = new List<OdDbPolyFaceMeshVertex>();
        readonly List<OdDbFaceRecord> faces = new List<OdDbFaceRecord>();
        public static OdDbPolyFaceMesh createObject() => new OdDbPolyFaceMesh();
        public OdDbObjectId appendVertex(OdDbPolyFaceMeshVertex vertex) { vertices.Add(vertex); return vertex.objectId(); }
        public OdDbObjectId appendFaceRecord(OdDbFaceRecord face) { faces.Add(face); return face.objectId(); }
        public short numVertices() => (short)vertices.Count;
        public short numFaces() => (short)faces.Count;
        public OdDbObjectIterator vertexIterator()
        {
            var all = new List<OdDbObject>(vertices);
            all.AddRange(faces);
            return new OdDbObjectIterator(all);
        }
        /// <summary>
        /// Extents come only from the appended vertex entities, and an empty mesh gives
        /// eInvalidExtents.
        /// </summary>
        public override OdResult getGeomExtents(OdGeExtents3d extents)
        {
            if (vertices.Count == 0) return OdResult.eInvalidExtents;
            foreach (OdDbPolyFaceMeshVertex v in vertices) extents.addPoint(v.position());
            return OdResult.eOk;
        }
    }

    public class OdDbText : OdDbEntity
    {
        OdGePoint3d pos = new OdGePoint3d(), align = new OdGePoint3d();
        double h, rot;
        string text = "";
        TextHorzMode horz;
        TextVertMode vert;
        public static OdDbText createObject() => new OdDbText();
        public OdGePoint3d position() => new OdGePoint3d(pos.x, pos.y, pos.z);
        public void setPosition(OdGePoint3d position) { pos = new OdGePoint3d(position.x, position.y, position.z); }
        public OdGePoint3d alignmentPoint() => new OdGePoint3d(align.x, align.y, align.z);
        public double height() => h;
        public void setHeight(double height) { h = height; }
        public string textString() => text;
        public void setTextString(string textString) { text = textString ?? ""; }
        public double rotation() => rot;
        public TextHorzMode horizontalMode() => horz;
        public TextVertMode verticalMode() => vert;
        public bool isDefaultAlignment() => horz == TextHorzMode.kTextLeft && vert == TextVertMode.kTextBase;
    }

    public class OdDbMText : OdDbEntity
    {
        OdGePoint3d loc = new OdGePoint3d();
        double rot;
        TextHorzMode horz;
        TextVertMode vert;
        public OdGePoint3d location() => new OdGePoint3d(loc.x, loc.y, loc.z);
        public double rotation() => rot;
        public TextHorzMode horizontalMode() => horz;
        public TextVertMode verticalMode() => vert;
    }

    public class OdDbLeader : OdDbEntity
    {
        OdDbObjectId annotation = OdDbObjectId.kNull;
        double annotationHeight;
        public OdDbObjectId annotationObjId() => annotation;
        public double annoHeight() => annotationHeight;
    }

    public class OdDbCircle : OdDbEntity
    {
        OdGePoint3d c = new OdGePoint3d();
        OdGeVector3d n = OdGeVector3d.kZAxis;
        double r, t;
        public OdGePoint3d center() => new OdGePoint3d(c.x, c.y, c.z);
        public double radius() => r;
        public double thickness() => t;
        public OdGeVector3d normal() => new OdGeVector3d(n.x, n.y, n.z);
    }

    public class OdDbArc : OdDbEntity
    {
        OdGePoint3d c = new OdGePoint3d();
        OdGeVector3d n = OdGeVector3d.kZAxis;
        double r, start, end;
        public OdGePoint3d center() => new OdGePoint3d(c.x, c.y, c.z);
        public double radius() => r;
        public OdGeVector3d normal() => new OdGeVector3d(n.x, n.y, n.z);
        public double startAngle() => start;
        public double endAngle() => end;
    }

    public class OdDbEllipse : OdDbEntity
    {
        OdGePoint3d c = new OdGePoint3d();
        OdGeVector3d major = OdGeVector3d.kXAxis, minor = OdGeVector3d.kYAxis;
        double start, end = 2 * Math.PI;
        public OdGePoint3d center() => new OdGePoint3d(c.x, c.y, c.z);
        public OdGeVector3d majorAxis() => new OdGeVector3d(major.x, major.y, major.z);
        public OdGeVector3d minorAxis() => new OdGeVector3d(minor.x, minor.y, minor.z);
        public double startAngle() => start;
        public double endAngle() => end;
    }

    public class OdDbLine : OdDbEntity
    {
        OdGePoint3d start = new OdGePoint3d(), end = new OdGePoint3d();
        public OdResult getStartPoint(OdGePoint3d startPoint) { startPoint.set(start.x, start.y, start.z); return OdResult.eOk; }
        public OdResult getEndPoint(OdGePoint3d endPoint) { endPoint.set(end.x, end.y, end.z); return OdResult.eOk; }
    }

    // A lightweight polyline; this stand-in holds no vertices, so every index names no segment.
    public class OdDbPolyline : OdDbEntity
    {
        public enum SegType { kLine = 0, kArc = 1, kCoincident = 2, kPoint = 3, kEmpty = 4 }
        readonly List<OdGePoint3d> vertices = new List<OdGePoint3d>();
        bool closed;
        public uint numVerts() => (uint)vertices.Count;
        public bool isClosed() => closed;
        public SegType segType(uint index) => SegType.kEmpty;
        public OdResult getArcSegAt(uint index, OdGeCircArc3d arc) => OdResult.eInvalidIndex;
        public OdResult getLineSegAt(uint index, OdGeLineSeg3d line) => OdResult.eInvalidIndex;
    }

    public class OdDb2dVertex : OdDbEntity
    {
        OdGePoint3d pos = new OdGePoint3d();
        double bulgeValue;
        public static OdDb2dVertex createObject() => new OdDb2dVertex();
        public OdGePoint3d position() => new OdGePoint3d(pos.x, pos.y, pos.z);
        public void setPosition(OdGePoint3d point) { pos = new OdGePoint3d(point.x, point.y, point.z); }
        public double bulge() => bulgeValue;
        public void setBulge(double newVal) { bulgeValue = newVal; }
    }

    public class OdDb3dPolylineVertex : OdDbEntity
    {
        OdGePoint3d pos = new OdGePoint3d();
        public OdGePoint3d position() => new OdGePoint3d(pos.x, pos.y, pos.z);
    }

    public class OdDb2dPolyline : OdDbEntity
    {
        readonly List<OdDb2dVertex> vertices = new List<OdDb2dVertex>();
        bool closed;
        public static OdDb2dPolyline createObject() => new OdDb2dPolyline();
        public OdDbObjectId appendVertex(OdDb2dVertex vertex) { vertices.Add(vertex); return vertex.objectId(); }
        public OdDbObjectIterator vertexIterator() => new OdDbObjectIterator(vertices);
        public bool isClosed() => closed;
    }

    public class OdDb3dPolyline : OdDbEntity
    {
        readonly List<OdDb3dPolylineVertex> vertices = new List<OdDb3dPolylineVertex>();
        public OdDbObjectIterator vertexIterator() => new OdDbObjectIterator(vertices);
    }

    public class OdDbGroup : OdDbObject
    {
        readonly List<OdDbObjectId> members = new List<OdDbObjectId>();
        public static OdDbGroup createObject() => new OdDbGroup();
        public void append(OdDbObjectId id) { members.Add(id); }
    }

    public class OdDbSpline : OdDbEntity { }
    public class OdDbSurface : OdDbEntity { }
    public class OdDbSubDMesh : OdDbEntity { }
    public class OdDbRegion : OdDbEntity { }
    public class OdDbBody : OdDbEntity { }
    public class OdDb3dSolid : OdDbEntity { }
    public class OdDbProxyEntity : OdDbEntity { }
    public class OdDbPolygonMesh : OdDbEntity { }
    public class OdDbPoint : OdDbEntity { }
    public class OdDbSolid : OdDbEntity { }
    public class OdDbHatch : OdDbEntity { }
    public class OdDbRotatedDimension : OdDbEntity { }
}

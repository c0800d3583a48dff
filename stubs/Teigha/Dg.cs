// Stand-in for the Teigha engine's .NET API (Teigha.TG: DGN database, models, levels, elements).
// The native engine is not available: a database opened from a file keeps its name and holds one
// empty default model and empty level table; nothing is read from or written to DGN files.
using System;
using System.Collections.Generic;
using System.IO;
using Teigha.Core;
using Teigha.TD;

namespace Teigha.TG
{
    public class OdDgElementId : IDisposable
    {
        internal readonly OdDgElement element;
        public OdDgElementId() { }
        internal OdDgElementId(OdDgElement element) { this.element = element; }
        public bool isNull() => element == null;
        /// <summary>
        /// openMode is ignored and the same element comes back for any mode, whereas Teigha opens
        /// the element in the mode asked for.
        /// </summary>
        public OdDgElement safeOpenObject(OpenMode openMode = OpenMode.kForRead) => element ?? throw new OdEdException(OdResult.eNullObjectId);
        public void Dispose() { }
    }

    public class OdDgElementIterator : OdRxObject
    {
        readonly List<OdDgElement> items;
        int pos;
        internal OdDgElementIterator(IEnumerable<OdDgElement> items) { this.items = new List<OdDgElement>(items); }
        public void start(bool atBeginning = true) { pos = atBeginning ? 0 : items.Count - 1; }
        public bool done() => pos < 0 || pos >= items.Count;
        public void step(bool forward = true) { pos += forward ? 1 : -1; }
        public OdDgElementId item() => done() ? new OdDgElementId() : items[pos].elementId();
    }

    public class OdDgElement : OdRxObject
    {
        internal OdDgDatabase db;
        public OdDgElementId elementId() => new OdDgElementId(this);
        public OdDgDatabase database() => db;
    }

    public class OdDgGraphicsElement : OdDgElement
    {
        OdDgElementId level = new OdDgElementId();
        uint colorIndex, groupEntry;
        public static OdDgGraphicsElement cast(OdRxObject obj) => obj as OdDgGraphicsElement;
        public OdDgElementId getLevelId() => level;
        public void setLevelId(OdDgElementId levelId) { level = levelId; }
        public uint getColorIndex() => colorIndex;
        public void setColorIndex(uint index) { colorIndex = index; }
        public uint getGraphicsGroupEntryId() => groupEntry;
        /// <summary>
        /// Nothing is exploded here, whereas Teigha breaks cells and other complex elements into
        /// simpler ones.
        /// </summary>
        public OdResult explodeGeometry(OdRxObjectPtrArray entitySet) => OdResult.eNotApplicable;
        /// <summary>
        /// Only mesh face loops add points to a model's extents here; every other graphics element
        /// adds nothing, whereas Teigha's model extents take in the geometry of all graphics
        /// elements.
        /// </summary>
        internal virtual void AddExtents(OdGeExtents3d extents) { }
    }

    public class OdDgMeshFaceLoops : OdDgGraphicsElement
    {
        public class FacePoint
        {
            public uint m_pointIndex { get; set; }
            internal FacePoint Copy() => new FacePoint { m_pointIndex = m_pointIndex };
        }

        readonly List<OdGePoint3d> points = new List<OdGePoint3d>();
        readonly List<VerticesArray> faces = new List<VerticesArray>();
        bool colorTableIndexes;
        public static OdDgMeshFaceLoops createObject() => new OdDgMeshFaceLoops();
        public void setUseColorTableIndexesFlag(bool value) { colorTableIndexes = value; }
        /// <summary>
        /// A count above the present number removes nothing and adds no points, unlike Teigha,
        /// where this sets the number of points, so callers here must add points one at a time.
        /// </summary>
        public void setPointsNumber(uint count) { if (count < points.Count) points.RemoveRange((int)count, points.Count - (int)count); }
        public void setFacesNumber(uint count) { if (count < faces.Count) faces.RemoveRange((int)count, faces.Count - (int)count); }
        public uint getPointsNumber() => (uint)points.Count;
        public uint getFacesNumber() => (uint)faces.Count;
        public void addPoint(OdGePoint3d point) { points.Add(new OdGePoint3d(point.x, point.y, point.z)); }
        public OdGePoint3d getPoint(uint index) { OdGePoint3d p = points[(int)index]; return new OdGePoint3d(p.x, p.y, p.z); }
        public void addFace(VerticesArray face) { faces.Add(VerticesArray.CopyOf(face)); }
        public void getFace(uint index, VerticesArray face) { face.Clear(); face.AddRange(VerticesArray.CopyOf(faces[(int)index])); }
        internal override void AddExtents(OdGeExtents3d extents) { foreach (OdGePoint3d p in points) extents.addPoint(p); }
    }

    public class VerticesArray : List<OdDgMeshFaceLoops.FacePoint>, IDisposable
    {
        public static VerticesArray Repeat(OdDgMeshFaceLoops.FacePoint value, int count)
        {
            var a = new VerticesArray();
            for (int i = 0; i < count; i++) a.Add(value.Copy());
            return a;
        }
        internal static VerticesArray CopyOf(VerticesArray face)
        {
            var a = new VerticesArray();
            foreach (OdDgMeshFaceLoops.FacePoint p in face) a.Add(p.Copy());
            return a;
        }
        public void Dispose() { }
    }

    public class OdDgShape3d : OdDgGraphicsElement
    {
        readonly List<OdGePoint3d> vertices = new List<OdGePoint3d>();
        public uint getVerticesCount() => (uint)vertices.Count;
        public OdGePoint3d getVertexAt(uint index) { OdGePoint3d p = vertices[(int)index]; return new OdGePoint3d(p.x, p.y, p.z); }
    }

    public class OdDgLineString3d : OdDgGraphicsElement
    {
        readonly List<OdGePoint3d> vertices = new List<OdGePoint3d>();
        public uint getVerticesCount() => (uint)vertices.Count;
        public OdGePoint3d getVertexAt(uint index) { OdGePoint3d p = vertices[(int)index]; return new OdGePoint3d(p.x, p.y, p.z); }
    }

    public class OdDgCone : OdDgGraphicsElement
    {
        OdGePoint3d c1 = new OdGePoint3d(), c2 = new OdGePoint3d(0, 0, 1);
        double r1, r2;
        bool solid;
        OdGeQuaternion rotation = new OdGeQuaternion();
        public double getRadius1() => r1;
        public double getRadius2() => r2;
        public OdGePoint3d getCenter1() => new OdGePoint3d(c1.x, c1.y, c1.z);
        public OdGePoint3d getCenter2() => new OdGePoint3d(c2.x, c2.y, c2.z);
        public bool isSolid() => solid;
        public OdGeQuaternion getRotation() => new OdGeQuaternion(rotation.w, rotation.x, rotation.y, rotation.z);
    }

    public class OdDgCellHeader3d : OdDgGraphicsElement { }
    public class OdDgSolid : OdDgGraphicsElement { }
    public class OdDgComplexShape : OdDgGraphicsElement { }
    public class OdDgBSplineSurface : OdDgGraphicsElement { }
    public class OdDgLine3d : OdDgGraphicsElement { }
    public class OdDgArc3d : OdDgGraphicsElement { }
    public class OdDgBSplineCurve3d : OdDgGraphicsElement { }
    public class OdDgCurve3d : OdDgGraphicsElement { }

    public class OdDgModel : OdDgElement
    {
        public enum UnitMeasure { kMeasureMeters = 0, kMeasureInches = 1 }
        public enum WorkingUnit { kWuMasterUnit = 0, kWuSubUnit = 1 }

        // A unit as units per meter (numerator / denominator).
        public class UnitDescription : IDisposable
        {
            public double m_numerator { get; set; } = 1;
            public double m_denominator { get; set; } = 1;
            public string m_name { get; set; } = "m";
            internal void CopyTo(UnitDescription d) { d.m_numerator = m_numerator; d.m_denominator = m_denominator; d.m_name = m_name; }
            public void Dispose() { }
        }

        public class StorageUnitDescription : UnitDescription { }

        readonly List<OdDgGraphicsElement> elements = new List<OdDgGraphicsElement>();
        readonly UnitDescription master = new UnitDescription(), sub = new UnitDescription();
        readonly StorageUnitDescription storage = new StorageUnitDescription();
        WorkingUnit working;
        OdGePoint3d origin = new OdGePoint3d();

        public static OdDgModel cast(OdRxObject obj) => obj as OdDgModel;
        public static void fillUnitDescriptor(UnitMeasure measure, UnitDescription descr)
        {
            bool inches = measure == UnitMeasure.kMeasureInches;
            descr.m_numerator = inches ? 10000 : 1;
            descr.m_denominator = inches ? 254 : 1;
            descr.m_name = inches ? "in" : "m";
        }
        public void getMasterUnit(UnitDescription descr) { master.CopyTo(descr); }
        public void setMasterUnit(UnitDescription descr) { descr.CopyTo(master); }
        public void getSubUnit(UnitDescription descr) { sub.CopyTo(descr); }
        public void setSubUnit(UnitDescription descr) { descr.CopyTo(sub); }
        public void getStorageUnit(StorageUnitDescription descr) { storage.CopyTo(descr); }
        public WorkingUnit getWorkingUnit() => working;
        public void setWorkingUnit(WorkingUnit unit) { working = unit; }
        public OdGePoint3d getGlobalOrigin() => new OdGePoint3d(origin.x, origin.y, origin.z);
        public void addElement(OdDgGraphicsElement element) { element.db = db; elements.Add(element); }
        public OdDgElementIterator createGraphicsElementsIterator() => new OdDgElementIterator(elements);
        public OdResult getGeomExtents(OdGeExtents3d extents)
        {
            foreach (OdDgGraphicsElement e in elements) e.AddExtents(extents);
            return extents.isValidExtents() ? OdResult.eOk : OdResult.eInvalidExtents;
        }
    }

    public class OdDgLevelTableRecord : OdDgElement
    {
        string name = "";
        uint colorIndex, lineWeight;
        bool displayed = true;
        public static OdDgLevelTableRecord createObject() => new OdDgLevelTableRecord();
        public static OdDgLevelTableRecord cast(OdRxObject obj) => obj as OdDgLevelTableRecord;
        public string getName() => name;
        public void setName(string value) { name = value ?? ""; }
        public void setElementColorIndex(uint index) { colorIndex = index; }
        public void setElementLineWeight(uint weight) { lineWeight = weight; }
        public void setIsDisplayedFlag(bool value) { displayed = value; }
    }

    public class OdDgLevelTable : OdDgElement
    {
        internal readonly List<OdDgElement> records = new List<OdDgElement>();
        public void add(OdDgLevelTableRecord record) { record.db = db; records.Add(record); }
        public OdDgElementIterator createIterator() => new OdDgElementIterator(records);
    }

    public class OdDgModelTable : OdDgElement
    {
        internal readonly List<OdDgElement> models = new List<OdDgElement>();
        public OdDgElementIterator createIterator() => new OdDgElementIterator(models);
    }

    public class OdDgCmEntityColor
    {
        readonly uint rgb;
        internal OdDgCmEntityColor(uint rgb) { this.rgb = rgb; }
        public byte red() => (byte)rgb;
        public byte green() => (byte)(rgb >> 8);
        public byte blue() => (byte)(rgb >> 16);
    }

    // Colour table entries in 0x00BBGGRR form.
    public class OdDgColorTable : OdDgElement
    {
        public static uint[] DefaultPalette => AllPalettes.getDarkPalette();
        public uint[] Palette { get; set; } = DefaultPalette;
        public static OdDgCmEntityColor lookupTrueColor(OdDgDatabase database, uint colorIndex)
        {
            uint[] p = database.getColorTable().Palette;
            return new OdDgCmEntityColor(p[colorIndex % (uint)p.Length]);
        }
    }

    public class OdDgView : OdDgElement { }

    public class OdDgViewGroup : OdDgElement
    {
        internal readonly List<OdDgElement> views = new List<OdDgElement>();
        public OdDgElementIterator createIterator() => new OdDgElementIterator(views);
    }

    public class OdGiContextForDgDatabase : OdRxObject
    {
        OdDgDatabase db;
        OdDgView view;
        public static OdGiContextForDgDatabase createObject(OdDgDatabase pDb, OdDgView pView) => new OdGiContextForDgDatabase { db = pDb, view = pView };
    }

    // A device with the view of one DGN model, with the background and palette of the device it is set up on.
    public class OdGsDeviceForDgModel : OdGsDevice
    {
        public static OdGsDeviceForDgModel setupModelView(OdDgElementId modelId, OdDgElementId viewId, OdGsDevice pDevice, OdGiContextForDgDatabase pCtx)
        {
            var device = new OdGsDeviceForDgModel { props = pDevice.props, background = pDevice.background, palette = pDevice.palette };
            var model = (OdDgModel)modelId.safeOpenObject();
            device.setUserGiContext(pCtx);
            device.addView(new OdGsView { drawn = extents => model.getGeomExtents(extents) });
            return device;
        }
    }

    public class OdDgSummaryInformation : OdRxObject
    {
        internal OdDgDatabase db;
        public void setTitle(string title) { db.title = title ?? ""; }
    }

    public class OdDgDatabase : OdRxObject
    {
        readonly string fileName;
        readonly OdDgModel model = new OdDgModel();
        readonly OdDgModelTable models = new OdDgModelTable();
        readonly OdDgLevelTable levels = new OdDgLevelTable();
        readonly OdDgColorTable colors = new OdDgColorTable();
        readonly OdDgViewGroup viewGroup = new OdDgViewGroup();
        internal string title = "";

        // One default model, shown by the one view of the active view group.
        internal OdDgDatabase(string fileName)
        {
            this.fileName = fileName;
            var view = new OdDgView();
            model.db = models.db = levels.db = colors.db = viewGroup.db = view.db = this;
            models.models.Add(model);
            viewGroup.views.Add(view);
        }
        public string getFilename() => fileName;
        public OdDgElementId getDefaultModelId() => model.elementId();
        public OdDgElementId getActiveModelId() => model.elementId();
        public OdDgElementId getActiveViewGroupId() => viewGroup.elementId();
        public OdDgModelTable getModelTable(OpenMode openMode = OpenMode.kForRead) => models;
        public OdDgLevelTable getLevelTable(OpenMode openMode = OpenMode.kForRead) => levels;
        public OdDgColorTable getColorTable(OpenMode openMode = OpenMode.kForRead) => colors;

        // No DGN writer stands behind this: nothing is written.
        public void writeFile(string filename) { }
    }

    public class OdExDgnHostAppServices : OdDbBaseHostAppServices
    {
        public OdDgDatabase createDatabase() => new OdDgDatabase("");
        public OdDgDatabase readFile(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) throw new OdEdException(OdResult.eFileNotFound);
            return new OdDgDatabase(filename);
        }
    }

    public static class TG_Db
    {
        public static OdDgSummaryInformation oddgGetSummaryInformation(OdDgDatabase pDb) => new OdDgSummaryInformation { db = pDb };
    }
}

// Stand-in for the Teigha engine's .NET API (Teigha.TD: drawing database, objects, tables, host services).
// The native engine is not available: a database opened from a file keeps its name and holds
// empty tables and an empty model space; nothing is read from or written to drawing files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Teigha.Core;

namespace Teigha.TD
{
    public enum OpenMode { kNotOpen = -1, kForRead = 0, kForWrite = 1, kForNotify = 2 }
    public enum SaveType { kDwg = 0, kDxf = 1, kDxb = 2 }
    public enum DwgVersion { vAC14, vAC15, vAC18, vAC21, vAC24, vAC27, vAC32 }

    public class OdDbHandle
    {
        readonly ulong value;
        public OdDbHandle(ulong value) { this.value = value; }
        public ulong ToUInt64() => value;
        public override string ToString() => value.ToString("X");
    }

    public class OdDbObjectId
    {
        internal readonly OdDbDatabase db;
        internal readonly ulong handle;
        public OdDbObjectId() { }
        internal OdDbObjectId(OdDbDatabase db, ulong handle) { this.db = db; this.handle = handle; }
        public static OdDbObjectId kNull => new OdDbObjectId();
        public bool isNull() => db == null;
        public bool isValid() => db != null && db.objects.ContainsKey(handle);
        public bool isErased() => isValid() && db.objects[handle].isErased();
        public OdDbHandle getHandle() => new OdDbHandle(handle);
        public OdDbDatabase database() => db;
        public OdDbObject openObject(OpenMode openMode = OpenMode.kForRead, bool openErasedOne = false)
            => isValid() && (openErasedOne || !isErased()) ? db.objects[handle] : null;
        public OdDbObject safeOpenObject(OpenMode openMode = OpenMode.kForRead, bool openErasedOne = false)
        {
            if (!isValid()) throw new OdEdException(OdResult.eNullObjectId);
            return openObject(openMode, openErasedOne) ?? throw new OdEdException(OdResult.eWasErased);
        }
        public override bool Equals(object obj) => obj is OdDbObjectId o && o.db == db && o.handle == handle;
        public override int GetHashCode() => handle.GetHashCode();
    }

    public class OdDbObject : OdRxObject
    {
        internal OdDbObjectId id = OdDbObjectId.kNull;
        internal OdDbObjectId owner = OdDbObjectId.kNull;
        bool erased;
        public OdDbObjectId objectId() => id;
        public OdDbObjectId ownerId() => owner;
        public OdDbDatabase database() => id.database();
        public bool isErased() => erased;
        public OdResult erase(bool eraseIt = true) { erased = eraseIt; return OdResult.eOk; }
    }

    // Walks a snapshot of ids, skipping erased objects.
    public class OdDbObjectIterator : OdRxObject
    {
        readonly List<OdDbObjectId> ids;
        int pos;
        internal OdDbObjectIterator(IEnumerable<OdDbObjectId> ids) { this.ids = ids.ToList(); }
        public void start(bool atBeginning = true, bool skipErased = true) { pos = atBeginning ? 0 : ids.Count - 1; Skip(skipErased, 1); }
        public bool done() => pos < 0 || pos >= ids.Count;
        public void step(bool forward = true, bool skipErased = true) { pos += forward ? 1 : -1; Skip(skipErased, forward ? 1 : -1); }
        public OdDbObjectId objectId() => done() ? OdDbObjectId.kNull : ids[pos];
        public OdDbEntity entity(OpenMode openMode = OpenMode.kForRead, bool openErasedEntity = false) => objectId().openObject(openMode, openErasedEntity) as OdDbEntity;
        void Skip(bool skipErased, int dir) { while (skipErased && !done() && ids[pos].isErased()) pos += dir; }
    }

    public class OdDbSymbolTableIterator : OdDbObjectIterator
    {
        internal OdDbSymbolTableIterator(IEnumerable<OdDbObjectId> ids) : base(ids) { }
        public OdDbObjectId getRecordId() => objectId();
        public OdDbSymbolTableRecord getRecord(OpenMode openMode = OpenMode.kForRead, bool openErasedRecord = false) => objectId().openObject(openMode, openErasedRecord) as OdDbSymbolTableRecord;
    }

    public class OdDbSymbolTableRecord : OdDbObject
    {
        string name = "";
        public string getName() => name;
        public void setName(string value) { name = value ?? ""; }
    }

    public class OdDbSymbolTable : OdDbObject
    {
        internal readonly List<OdDbObjectId> records = new List<OdDbObjectId>();
        public OdDbSymbolTableIterator newIterator(bool atBeginning = true, bool skipDeleted = true)
        {
            var it = new OdDbSymbolTableIterator(records);
            it.start(atBeginning, skipDeleted);
            return it;
        }
        public OdDbObjectId getAt(string recordName, bool getErasedRecord = false)
            => records.FirstOrDefault(r => (getErasedRecord || !r.isErased()) && string.Equals(((OdDbSymbolTableRecord)r.openObject(OpenMode.kForRead, true)).getName(), recordName, StringComparison.OrdinalIgnoreCase)) ?? OdDbObjectId.kNull;
        public bool has(string recordName) => !getAt(recordName).isNull();
        public OdDbObjectId add(OdDbSymbolTableRecord record)
        {
            OdDbObjectId rid = record.objectId().isNull() ? database().addObject(record) : record.objectId();
            record.owner = id;
            records.Add(rid);
            return rid;
        }
    }

    public class OdDbBlockTable : OdDbSymbolTable { }
    public class OdDbTextStyleTable : OdDbSymbolTable { }
    public class OdDbLayerTable : OdDbSymbolTable { }

    public class OdDbViewportTable : OdDbSymbolTable
    {
        public OdDbObjectId getActiveViewportId() => getAt("*Active");
    }

    public class OdDbBlockTableRecord : OdDbSymbolTableRecord
    {
        internal readonly List<OdDbObjectId> entities = new List<OdDbObjectId>();
        internal OdDbObjectId layout = OdDbObjectId.kNull;
        string path = "";
        public string pathName() => path;
        public void setPathName(string pathName) { path = pathName ?? ""; }
        public bool isFromExternalReference() => path.Length > 0;
        public bool isLayout() => !layout.isNull();
        public OdDbObjectId getLayoutId() => layout;
        public OdDbObjectIterator newIterator(bool atBeginning = true, bool skipErased = true)
        {
            var it = new OdDbObjectIterator(entities);
            it.start(atBeginning, skipErased);
            return it;
        }
        public OdDbObjectId appendOdDbEntity(OdDbEntity entity)
        {
            OdDbObjectId eid = entity.objectId().isNull() ? database().addObject(entity) : entity.objectId();
            entity.owner = id;
            entities.Add(eid);
            return eid;
        }
    }

    public class OdDbTextStyleTableRecord : OdDbSymbolTableRecord
    {
        string file = "";
        public string fileName() => file;
        public void setFileName(string fileName) { file = fileName ?? ""; }
    }

    public class OdDbViewportTableRecord : OdDbSymbolTableRecord
    {
        OdGePoint2d center = new OdGePoint2d();
        double w = 1, h = 1;
        public OdGePoint2d centerPoint() => new OdGePoint2d(center.x, center.y);
        public void setCenterPoint(OdGePoint2d point) { center = new OdGePoint2d(point.x, point.y); }
        public double width() => w;
        public void setWidth(double width) { w = width; }
        public double height() => h;
        public void setHeight(double height) { h = height; }
    }

    public class OdDbLayerTableRecord : OdDbSymbolTableRecord { }

    public class OdDbPlotSettings : OdDbObject
    {
        public enum PlotPaperUnits { kInches = 0, kMillimeters = 1, kPixels = 2 }
        public enum PlotRotation { k0degrees = 0, k90degrees = 1, k180degrees = 2, k270degrees = 3 }

        bool centered, lineweights, plotStyles, scaleLw;
        internal bool useStandardScale;
        PlotPaperUnits units = PlotPaperUnits.kMillimeters;
        PlotRotation rotation = PlotRotation.k0degrees;
        double originX, originY, scaleNumerator = 1, scaleDenominator = 1;

        public bool plotCentered() => centered;
        public PlotPaperUnits plotPaperUnits() => units;
        public bool printLineweights() => lineweights;
        public void setPrintLineweights(bool value) { lineweights = value; }
        public bool scaleLineweights() => scaleLw;
        public void setScaleLineweights(bool value) { scaleLw = value; }
        public bool showPlotStyles() => plotStyles;
        public PlotRotation plotRotation() => rotation;
        public void getPlotOrigin(out double x, out double y) { x = originX; y = originY; }
        public void getCustomPrintScale(out double numerator, out double denominator) { numerator = scaleNumerator; denominator = scaleDenominator; }
    }

    public class OdDbLayout : OdDbPlotSettings
    {
        internal OdDbObjectId block = OdDbObjectId.kNull;
        string name = "";
        public string getLayoutName() => name;
        public void setLayoutName(string layoutName) { name = layoutName ?? ""; }
        public OdDbObjectId getBlockTableRecordId() => block;
        public OdDbObjectId activeViewportId() => OdDbObjectId.kNull;
    }

    public class OdDbPlotSettingsValidator : OdRxObject
    {
        public void refreshLists(OdDbPlotSettings plotSettings) { }
        public void setUseStandardScale(OdDbPlotSettings plotSettings, bool useStandard) { plotSettings.useStandardScale = useStandard; }
    }

    public class OdDbDatabase : OdRxObject
    {
        internal readonly Dictionary<ulong, OdDbObject> objects = new Dictionary<ulong, OdDbObject>();
        ulong nextHandle = 1;
        string fileName;
        readonly DwgVersion version;
        readonly OdDbObjectId blockTable, textStyleTable, viewportTable, layerTable, modelSpace;
        OdDbObjectId activeLayoutBtr;
        bool tileMode = true;
        byte xclipFrame;
        int transactions;

        internal OdDbDatabase(string fileName, DwgVersion version)
        {
            this.fileName = fileName;
            this.version = version;
            blockTable = addObject(new OdDbBlockTable());
            textStyleTable = addObject(new OdDbTextStyleTable());
            viewportTable = addObject(new OdDbViewportTable());
            layerTable = addObject(new OdDbLayerTable());
            var ms = new OdDbBlockTableRecord();
            ms.setName("*Model_Space");
            modelSpace = ((OdDbBlockTable)blockTable.openObject()).add(ms);
            var model = new OdDbLayout { block = modelSpace };
            model.setLayoutName("Model");
            ms.layout = addObject(model);
            activeLayoutBtr = modelSpace;
        }

        internal OdDbObjectId addObject(OdDbObject obj)
        {
            obj.id = new OdDbObjectId(this, nextHandle++);
            objects[obj.id.handle] = obj;
            return obj.id;
        }

        public string getFilename() => fileName;
        public DwgVersion originalFileVersion() => version;
        public OdDbObjectId getBlockTableId() => blockTable;
        public OdDbObjectId getTextStyleTableId() => textStyleTable;
        public OdDbObjectId getViewportTableId() => viewportTable;
        public OdDbObjectId getLayerTableId() => layerTable;
        public OdDbObjectId getModelSpaceId() => modelSpace;
        public OdDbObjectId getActiveLayoutBTRId() => activeLayoutBtr;
        public bool getTILEMODE() => tileMode;
        public byte getXCLIPFRAME() => xclipFrame;
        public void setXCLIPFRAME(byte value) { xclipFrame = value; }

        public void setCurrentLayout(string layoutName)
        {
            OdDbLayout layout = objects.Values.OfType<OdDbLayout>().FirstOrDefault(l => !l.isErased() && string.Equals(l.getLayoutName(), layoutName, StringComparison.OrdinalIgnoreCase));
            if (layout == null) throw new OdEdException(OdResult.eKeyNotFound);
            activeLayoutBtr = layout.getBlockTableRecordId();
            tileMode = activeLayoutBtr.Equals(modelSpace);
        }
        internal OdDbObjectId currentLayoutId() => ((OdDbBlockTableRecord)activeLayoutBtr.openObject()).getLayoutId();

        public void startTransaction() { transactions++; }
        public void endTransaction() { if (transactions > 0) transactions--; }
        public void abortTransaction() { if (transactions > 0) transactions--; }
        public int numActiveTransactions() => transactions;

        // No drawing writer stands behind this: saving renames the database and writes nothing.
        public void save(string fileName) { this.fileName = fileName; }
        public void writeFile(string fileName, SaveType fileType, DwgVersion outVer, bool saveThumbnailImage = false) { }
        public void closeInput() { }

        internal static DwgVersion ReadVersion(string fileName)
        {
            var head = new byte[6];
            using (FileStream f = File.OpenRead(fileName)) f.Read(head, 0, 6);
            string tag = Encoding.ASCII.GetString(head);
            return tag.StartsWith("AC10") && Enum.TryParse("vAC" + tag.Substring(4), out DwgVersion v) ? v : DwgVersion.vAC32;
        }
    }

    public class OdDbEntity : OdDbObject
    {
        public static OdDbEntity cast(OdRxObject obj) => obj as OdDbEntity;
        public virtual OdResult getGeomExtents(OdGeExtents3d extents) => OdResult.eInvalidExtents;
    }

    public class OdDbBlockReference : OdDbEntity
    {
        OdDbObjectId block = OdDbObjectId.kNull;
        OdGeMatrix3d transform = new OdGeMatrix3d();
        public OdDbObjectId blockTableRecord() => block;
        public void setBlockTableRecord(OdDbObjectId blockId) { block = blockId; }
        public OdGeMatrix3d blockTransform() => new OdGeMatrix3d().setToProduct(transform, new OdGeMatrix3d());
        public void setBlockTransform(OdGeMatrix3d xform) { transform = new OdGeMatrix3d().setToProduct(xform, new OdGeMatrix3d()); }
    }

    public class OdDbRasterImageDef : OdDbObject
    {
        string source = "";
        public string sourceFileName() => source;
        public void setSourceFileName(string pathName) { source = pathName ?? ""; }
    }

    public class OdDbRasterImage : OdDbEntity
    {
        OdDbObjectId def = OdDbObjectId.kNull;
        public OdDbObjectId imageDefId() => def;
        public void setImageDefId(OdDbObjectId imageId) { def = imageId; }
    }

    public class OdDbHostAppServices : OdDbBaseHostAppServices
    {
        OdDbPlotSettingsValidator validator;
        public OdDbDatabase readFile(string filename, bool allowCPConversion = false, bool partialLoad = false)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) throw new OdEdException(OdResult.eFileNotFound);
            return new OdDbDatabase(filename, OdDbDatabase.ReadVersion(filename));
        }
        public OdDbDatabase createDatabase(bool createDefaultDrawing = true) => new OdDbDatabase("", DwgVersion.vAC32);
        public OdDbPlotSettingsValidator plotSettingsValidator() => validator ?? (validator = new OdDbPlotSettingsValidator());
        public virtual string getSubstituteFontByChar(OdFont pFont, char unicodeChar, OdDbDatabase pDb) => "";
    }

    public class ExHostAppServices : OdDbHostAppServices { }

    public static class TD_Db
    {
        public static void odInitialize(OdRxSystemServices pSysServices) { Globals.systemServices = pSysServices; }
        public static void odUninitialize() { Globals.systemServices = null; }

        // Gives the device the views of the database's active layout: one view for the layout.
        public static OdGsLayoutHelper setupActiveLayoutViews(OdGsDevice pDevice, OdGiContextForDbDatabase pGiCtx)
        {
            OdDbDatabase db = pGiCtx.getDatabase();
            OdGsLayoutHelper helper = db.getTILEMODE() ? new OdGsModelLayoutHelper(pDevice, db.currentLayoutId()) : new OdGsLayoutHelper(pDevice, db.currentLayoutId());
            helper.setUserGiContext(pGiCtx);
            helper.addView(new OdGsView());
            return helper;
        }
    }
}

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
    public enum MeasurementValue { kEnglish = 0, kMetric = 1 }

    public class OdDbHandle : IDisposable
    {
        readonly ulong value;
        public OdDbHandle(ulong value) { this.value = value; }
        public ulong ToUInt64() => value;
        public override string ToString() => value.ToString("X");
        public void Dispose() { }
    }

    public class OdDbObjectId : IDisposable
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
        public void Dispose() { }
    }

    public class OdDbObject : OdRxObject
    {
        internal OdDbObjectId id = OdDbObjectId.kNull;
        bool erased;
        public OdDbObjectId objectId() => id;
        public OdDbDatabase database() => id.database();
        public OdDbHandle getDbHandle() => id.getHandle();
        public bool isErased() => erased;
        public OdResult erase(bool eraseIt = true) { erased = eraseIt; return OdResult.eOk; }
    }

    // Walks a snapshot of objects, skipping erased ones.
    public class OdDbObjectIterator : OdRxObject
    {
        readonly List<OdDbObject> items;
        int pos;
        internal OdDbObjectIterator(IEnumerable<OdDbObject> items) { this.items = items.ToList(); start(); }
        public void start(bool atBeginning = true, bool skipErased = true) { pos = atBeginning ? 0 : items.Count - 1; Skip(skipErased, atBeginning ? 1 : -1); }
        public bool done() => pos < 0 || pos >= items.Count;
        public void step(bool forward = true, bool skipErased = true) { pos += forward ? 1 : -1; Skip(skipErased, forward ? 1 : -1); }
        public OdDbObjectId objectId() => done() ? OdDbObjectId.kNull : items[pos].objectId();
        public OdDbEntity entity(OpenMode openMode = OpenMode.kForRead, bool openErasedEntity = false) => done() ? null : items[pos] as OdDbEntity;
        void Skip(bool skipErased, int dir) { while (skipErased && !done() && items[pos].isErased()) pos += dir; }
    }

    public class OdDbSymbolTableIterator : OdDbObjectIterator
    {
        internal OdDbSymbolTableIterator(IEnumerable<OdDbObject> items) : base(items) { }
        public OdDbObjectId getRecordId() => objectId();
    }

    public class OdDbSymbolTableRecord : OdDbObject
    {
        string name = "";
        public string getName() => name;
        public void setName(string value) { name = value ?? ""; }
    }

    public class OdDbSymbolTable : OdDbObject
    {
        readonly List<OdDbSymbolTableRecord> records = new List<OdDbSymbolTableRecord>();
        public OdDbSymbolTableIterator newIterator(bool atBeginning = true, bool skipDeleted = true)
        {
            var it = new OdDbSymbolTableIterator(records);
            it.start(atBeginning, skipDeleted);
            return it;
        }
        internal OdDbObjectId getAt(string recordName)
            => records.FirstOrDefault(r => !r.isErased() && string.Equals(r.getName(), recordName, StringComparison.OrdinalIgnoreCase))?.objectId() ?? OdDbObjectId.kNull;
        public OdDbObjectId add(OdDbSymbolTableRecord record)
        {
            database().addObject(record, id);
            records.Add(record);
            return record.objectId();
        }
    }

    public class OdDbBlockTable : OdDbSymbolTable
    {
        public OdDbObjectId getModelSpaceId() => database().getModelSpaceId();
    }
    public class OdDbTextStyleTable : OdDbSymbolTable { }
    public class OdDbLayerTable : OdDbSymbolTable { }

    public class OdDbViewportTable : OdDbSymbolTable
    {
        public OdDbObjectId getActiveViewportId() => getAt("*Active");
    }

    public class OdDbBlockTableRecord : OdDbSymbolTableRecord
    {
        readonly List<OdDbEntity> entities = new List<OdDbEntity>();
        internal OdDbObjectId layout = OdDbObjectId.kNull;
        string path = "";
        public string pathName() => path;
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
            database().addObject(entity, id);
            entities.Add(entity);
            return entity.objectId();
        }
    }

    public class OdDbTextStyleTableRecord : OdDbSymbolTableRecord
    {
        string file = "";
        public string fileName() => file;
    }

    public class OdDbViewportTableRecord : OdDbSymbolTableRecord
    {
        OdGePoint2d center = new OdGePoint2d();
        double w = 1, h = 1;
        public void setCenterPoint(OdGePoint2d point) { center = new OdGePoint2d(point.x, point.y); }
        public void setWidth(double width) { w = width; }
        public void setHeight(double height) { h = height; }
    }

    public class OdDbLayerTableRecord : OdDbSymbolTableRecord
    {
        OdCmColor col = new OdCmColor(OdCmEntityColor.Items_ColorMethod.kByColorIndex);
        public OdDbLayerTableRecord() { col.setColorIndex(7); }
        public static OdDbLayerTableRecord createObject() => new OdDbLayerTableRecord();
        public OdCmColor color() => new OdCmColor(col);
        public void setColorIndex(short colorIndex) { col.setColorIndex(colorIndex); }
    }

    public class OdDbDictionary : OdDbObject
    {
        readonly Dictionary<string, OdDbObject> entries = new Dictionary<string, OdDbObject>(StringComparer.OrdinalIgnoreCase);
        public OdDbObjectId setAt(string key, OdDbObject newValue)
        {
            database().addObject(newValue, id);
            entries[key] = newValue;
            return newValue.objectId();
        }
    }

    public class OdDbDatabaseSummaryInfo : OdRxObject
    {
        internal OdDbDatabase db;
        internal string title = "";
        public void setTitle(string value) { title = value ?? ""; }
    }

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
        internal string getLayoutName() => name;
        internal void setLayoutName(string layoutName) { name = layoutName ?? ""; }
        internal OdDbObjectId getBlockTableRecordId() => block;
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
        readonly OdDbObjectId blockTable, textStyleTable, viewportTable, layerTable, modelSpace, groups, materials;
        OdDbObjectId activeLayoutBtr;
        bool tileMode = true, undoDisabled;
        byte xclipFrame;
        int transactions;
        UnitsValue insUnits;
        OdGePoint3d extMin = new OdGePoint3d(1e20, 1e20, 1e20), extMax = new OdGePoint3d(-1e20, -1e20, -1e20);
        internal string title = "";

        internal OdDbDatabase(string fileName, DwgVersion version, UnitsValue units)
        {
            this.fileName = fileName;
            this.version = version;
            insUnits = units;
            blockTable = addObject(new OdDbBlockTable(), OdDbObjectId.kNull);
            textStyleTable = addObject(new OdDbTextStyleTable(), OdDbObjectId.kNull);
            viewportTable = addObject(new OdDbViewportTable(), OdDbObjectId.kNull);
            layerTable = addObject(new OdDbLayerTable(), OdDbObjectId.kNull);
            groups = addObject(new OdDbDictionary(), OdDbObjectId.kNull);
            materials = addObject(new OdDbDictionary(), OdDbObjectId.kNull);
            var ms = new OdDbBlockTableRecord();
            ms.setName("*Model_Space");
            modelSpace = ((OdDbBlockTable)blockTable.openObject()).add(ms);
            var model = new OdDbLayout { block = modelSpace };
            model.setLayoutName("Model");
            ms.layout = addObject(model, OdDbObjectId.kNull);
            activeLayoutBtr = modelSpace;
        }

        // Makes the object resident (once) and records its owner.
        internal OdDbObjectId addObject(OdDbObject obj, OdDbObjectId ownerId)
        {
            if (obj.id.isNull())
            {
                obj.id = new OdDbObjectId(this, nextHandle++);
                objects[obj.id.handle] = obj;
            }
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
        public OdDbObjectId getGroupDictionaryId() => groups;
        public OdDbObjectId getMaterialDictionaryId() => materials;
        public OdGePoint3d getEXTMIN() => new OdGePoint3d(extMin.x, extMin.y, extMin.z);
        public OdGePoint3d getEXTMAX() => new OdGePoint3d(extMax.x, extMax.y, extMax.z);
        public UnitsValue getINSUNITS() => insUnits;
        public void setINSUNITS(UnitsValue value) { insUnits = value; }
        public void disableUndoRecording(bool disable) { undoDisabled = disable; }
        public bool getTILEMODE() => tileMode;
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

    public class OdDbHostAppServices : OdDbBaseHostAppServices
    {
        OdDbPlotSettingsValidator validator;
        public OdDbDatabase readFile(string filename, bool allowCPConversion = false, bool partialLoad = false)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) throw new OdEdException(OdResult.eFileNotFound);
            return new OdDbDatabase(filename, OdDbDatabase.ReadVersion(filename), default(UnitsValue));
        }
        public OdDbDatabase createDatabase(bool createDefaultDrawing = true, MeasurementValue measurement = MeasurementValue.kEnglish)
            => new OdDbDatabase("", DwgVersion.vAC32, measurement == MeasurementValue.kMetric ? UnitsValue.Millimeter : UnitsValue.Inch);
        public OdDbPlotSettingsValidator plotSettingsValidator() => validator ?? (validator = new OdDbPlotSettingsValidator());
        public virtual string getSubstituteFontByChar(OdFont pFont, char unicodeChar, OdDbDatabase pDb) => "";
    }

    public class ExHostAppServices : OdDbHostAppServices { }

    public static class TD_Db
    {
        public static void odInitialize(OdRxSystemServices pSysServices) { Globals.systemServices = pSysServices; }
        public static void odUninitialize() { Globals.systemServices = null; }
        public static OdDbDatabaseSummaryInfo oddbGetSummaryInfo(OdDbDatabase pDb) => new OdDbDatabaseSummaryInfo { db = pDb, title = pDb.title };
        public static void oddbPutSummaryInfo(OdDbDatabaseSummaryInfo pInfo) { pInfo.db.title = pInfo.title; }

        // Gives the device the views of the database's active layout: one view showing the layout's entities.
        public static OdGsLayoutHelper setupActiveLayoutViews(OdGsDevice pDevice, OdGiContextForDbDatabase pGiCtx)
        {
            OdDbDatabase db = pGiCtx.getDatabase();
            OdGsLayoutHelper helper = db.getTILEMODE() ? new OdGsModelLayoutHelper(pDevice, db.currentLayoutId()) : new OdGsLayoutHelper(pDevice, db.currentLayoutId());
            helper.setUserGiContext(pGiCtx);
            var block = (OdDbBlockTableRecord)db.getActiveLayoutBTRId().openObject();
            helper.addView(new OdGsView { drawn = extents => { for (OdDbObjectIterator it = block.newIterator(); !it.done(); it.step()) it.entity().getGeomExtents(extents); } });
            return helper;
        }
    }
}

// Stand-in for the Teigha engine's .NET API (DWF export and import modules).
// The native engine is not available: export writes nothing and import reads no DWF data.
using System;
using System.IO;
using Teigha.Core;

namespace Teigha.TD
{
    /// <summary>
    /// Export parameters go into fields that nothing reads, and both modules build plain managed
    /// objects, whereas the library's objects wrap native ones that their Dispose frees.
    /// </summary>
    public enum DW_FORMAT { DW_COMPRESSED_BINARY = 0, DW_UNCOMPRESSED_BINARY = 1, DW_ASCII = 2 }

    public class DwExportParams : IDisposable
    {
        OdDbDatabase database;
        string dwfFileName;
        bool exportInvisibleLayers, exportInvisibleText, colorMapOptimize, inkedArea, skipNamedViewsInfo;
        uint background;
        DW_FORMAT format;
        public void setDatabase(OdDbDatabase value) { database = value; }
        public void setDwfFileName(string value) { dwfFileName = value; }
        public void setExportInvisibleLayers(bool value) { exportInvisibleLayers = value; }
        public void setExportInvisibleText(bool value) { exportInvisibleText = value; }
        public void setBackground(uint value) { background = value; }
        public void setColorMapOptimize(bool value) { colorMapOptimize = value; }
        public void setFormat(DW_FORMAT value) { format = value; }
        public void setInkedArea(bool value) { inkedArea = value; }
        public void setSkipNamedViewsInfo(bool value) { skipNamedViewsInfo = value; }
        public void Dispose() { }
    }

    public class OdDwfExport : OdRxObject
    {
        public void exportDwf(DwExportParams pParams) { }
    }

    public class DwfExportModule : OdRxModule
    {
        public DwfExportModule(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
        public OdDwfExport create() => new OdDwfExport();
    }

    public class OdDwfImport : OdRxObject
    {
        public enum ImportResult { success = 0, fail, bad_password, bad_file, bad_database, encrypted_file }
        readonly OdRxDictionary props = new OdRxDictionary();
        public OdRxDictionary properties() => props;

        // No DWF reader stands behind this: a missing or empty file is a bad file, any other fails.
        public ImportResult import()
        {
            string path = (props.getAt("DwfPath") as OdRxVariantValue)?.Value as string;
            bool hasData = !string.IsNullOrEmpty(path) && File.Exists(path) && new FileInfo(path).Length > 0;
            return hasData ? ImportResult.fail : ImportResult.bad_file;
        }
    }

    public class OdDwfImportModule : OdRxModule
    {
        public OdDwfImportModule(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
        public OdDwfImport create() => new OdDwfImport();
    }
}

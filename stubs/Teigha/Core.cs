// Stand-in for the Teigha engine's .NET API (Teigha.Core: objects, modules, services, errors).
// The native engine is not available; this plain replacement lets the callers run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Teigha.Core
{
    public enum OdResult { eOk = 0, eFail, eNotApplicable, eInvalidInput, eInvalidIndex, eInvalidExtents, eKeyNotFound, eFileNotFound, eNullObjectId, eWasErased }
    public enum UnitsValue { Inch = 1, Feet = 2, Millimeter = 4, Centimeter = 5, kUnitsMeters = 6, Yard = 10 }

    public class OdEdException : Exception
    {
        public OdEdException(OdResult code, string message = null) : base(message ?? code.ToString()) { Result = code; }
        public OdResult Result { get; }
    }

    public class OdRxClass
    {
        internal readonly Type type;
        internal OdRxClass(Type t) { type = t; }
    }

    public class OdRxObject : IDisposable
    {
        static long lastPtr;
        internal readonly IntPtr cPtr;
        protected bool swigCMemOwn;
        public OdRxObject() { cPtr = new IntPtr(Interlocked.Increment(ref lastPtr)); swigCMemOwn = true; }
        public OdRxObject(IntPtr cPtr, bool cMemoryOwn) { this.cPtr = cPtr; swigCMemOwn = cMemoryOwn; }
        public static HandleRef getCPtr(OdRxObject obj) => new HandleRef(obj, obj == null ? IntPtr.Zero : obj.cPtr);
        public bool isKindOf(OdRxClass c) => c != null && c.type.IsInstanceOfType(this);
        public virtual void Dispose() { swigCMemOwn = false; }
    }

    public class OdRxVariantValue : OdRxObject
    {
        public OdRxVariantValue(bool v) { Value = v; }
        public OdRxVariantValue(int v) { Value = v; }
        public OdRxVariantValue(string v) { Value = v; }
        internal object Value { get; }
    }

    public class OdRxDictionary : OdRxObject
    {
        readonly Dictionary<string, OdRxObject> items = new Dictionary<string, OdRxObject>();
        public bool has(string key) => items.ContainsKey(key);
        internal OdRxObject getAt(string key) => items.TryGetValue(key, out var v) ? v : null;
        public OdRxObject putAt(string key, OdRxObject value)
        {
            OdRxObject old = getAt(key);
            items[key] = value;
            return old;
        }
    }

    public class OdRxModule : OdRxObject
    {
        public OdRxModule() { }
        public OdRxModule(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
    }

    public class OdRxDynamicLinker : OdRxObject
    {
        readonly Dictionary<string, OdRxModule> loaded = new Dictionary<string, OdRxModule>(StringComparer.OrdinalIgnoreCase);

        // Vectorizer modules (".txv") are graphics modules; any other name gives a plain module.
        public OdRxModule loadModule(string moduleFileName, bool silent = true)
        {
            if (!loaded.TryGetValue(moduleFileName, out OdRxModule m))
            {
                m = moduleFileName.EndsWith(".txv", StringComparison.OrdinalIgnoreCase) ? new OdGsModule() : new OdRxModule();
                loaded[moduleFileName] = m;
            }
            return m;
        }
        public OdRxModule loadApp(string applicationName, bool silent = true) => loadModule(applicationName, silent);
    }

    public class OdRxObjectPtrArray : List<OdRxObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class MemoryTransaction { }

    public class MemoryManager
    {
        static readonly MemoryManager instance = new MemoryManager();
        readonly List<MemoryTransaction> open = new List<MemoryTransaction>();
        public static MemoryManager GetMemoryManager() => instance;
        public MemoryTransaction StartTransaction() { var t = new MemoryTransaction(); open.Add(t); return t; }
        public void StopTransaction(MemoryTransaction transaction) { open.Remove(transaction); }
        public void StopAll() { open.Clear(); }
    }

    public class wrTriangulationParams
    {
        public double normalTolerance { get; set; }
    }

    public class ModelerModule : OdRxModule
    {
        double normalTolerance;
        public ModelerModule(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
        public void getTriangulationParams(wrTriangulationParams p) { p.normalTolerance = normalTolerance; }
        public void setTriangulationParams(wrTriangulationParams p) { normalTolerance = p.normalTolerance; }
    }

    public class OdCmEntityColor
    {
        public enum Items_ColorMethod { kByLayer = 0xC0, kByBlock = 0xC1, kByColor = 0xC2, kByColorIndex = 0xC3 }
    }

    // A colour set by RGB or by colour index (index colours take their RGB from the dark-background palette).
    public class OdCmColor : IDisposable
    {
        OdCmEntityColor.Items_ColorMethod method;
        byte r, g, b;
        short index;
        public OdCmColor() : this(OdCmEntityColor.Items_ColorMethod.kByLayer) { }
        public OdCmColor(OdCmEntityColor.Items_ColorMethod cm) { method = cm; }
        public OdCmColor(OdCmColor c) { method = c.method; r = c.r; g = c.g; b = c.b; index = c.index; }
        public uint colorMethod() => (uint)method;
        public void setRGB(byte red, byte green, byte blue) { method = OdCmEntityColor.Items_ColorMethod.kByColor; r = red; g = green; b = blue; }
        public void setColorIndex(short colorIndex) { method = OdCmEntityColor.Items_ColorMethod.kByColorIndex; index = colorIndex; }
        uint Rgb => method == OdCmEntityColor.Items_ColorMethod.kByColorIndex ? AllPalettes.getDarkPalette()[index & 0xFF] : (uint)(r | g << 8 | b << 16);
        public byte red() => (byte)Rgb;
        public byte green() => (byte)(Rgb >> 8);
        public byte blue() => (byte)(Rgb >> 16);
        public void Dispose() { }
    }

    public class OdCmTransparency : IDisposable
    {
        public enum transparencyMethod { kByLayer = 0, kByBlock = 1, kByAlpha = 2 }
        transparencyMethod method;
        byte a = 255;
        public OdCmTransparency() { }
        public OdCmTransparency(byte alpha) { method = transparencyMethod.kByAlpha; a = alpha; }
        public OdCmTransparency(OdCmTransparency t) { method = t.method; a = t.a; }
        public void setMethod(transparencyMethod m) { method = m; }
        public byte alpha() => a;
        public void Dispose() { }
    }

    public class OdRxSystemServices : OdRxObject { }

    public class RxSystemServicesImpl : OdRxSystemServices { }

    public class ExSystemServices : RxSystemServicesImpl { }

    public class OdFont : OdRxObject { }

    public class OdDbBaseHostAppServices : OdRxObject
    {
        public enum FindFileHint { kDefault = 0, kFontFile, kCompiledShapeFile, kTrueTypeFontFile, kXRefDrawing }

        // Finds the file as given, or beside the drawing that asks for it; "" when it is nowhere.
        public virtual string findFile(string filename, OdRxObject pDb = null, FindFileHint hint = FindFileHint.kDefault)
        {
            if (string.IsNullOrEmpty(filename)) return "";
            if (File.Exists(filename)) return Path.GetFullPath(filename);
            string dbFile = (pDb as Teigha.TD.OdDbDatabase)?.getFilename();
            if (!string.IsNullOrEmpty(dbFile))
            {
                string beside = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dbFile)), Path.GetFileName(filename));
                if (File.Exists(beside)) return beside;
            }
            return "";
        }
    }

    public static class Globals
    {
        static OdRxDynamicLinker linker;
        internal static OdRxSystemServices systemServices;
        internal static bool gsInitialized;

        public static OdRxDynamicLinker odrxDynamicLinker() => linker ?? (linker = new OdRxDynamicLinker());
        public static void odgsInitialize() { gsInitialized = true; }
        public static void odgsUninitialize() { gsInitialized = false; }

        // No activation can be verified by this stand-in, so every activation is refused.
        public static void odActivate(string userInfo, string userSignature)
        {
            throw new OdEdException(OdResult.eInvalidInput, "Activation refused: this stand-in verifies no activation.");
        }
    }

    public static class Helpers
    {
        public static void odUninit() { Globals.systemServices = null; Globals.gsInitialized = false; }
    }
}

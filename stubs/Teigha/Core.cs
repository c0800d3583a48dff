// Stand-in for the Teigha engine's .NET API (Teigha.Core: objects, modules, services, errors).
// The native engine is not available; this plain replacement lets the callers run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Teigha.Core
{
    public enum OdResult { eOk = 0, eNotApplicable, eInvalidInput, eInvalidExtents, eKeyNotFound, eFileNotFound, eNullObjectId, eWasErased, eNotOpenForWrite }

    public class OdEdException : Exception
    {
        public OdEdException(OdResult code) : base(code.ToString()) { Result = code; }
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
        public OdRxVariantValue(double v) { Value = v; }
        public OdRxVariantValue(string v) { Value = v; }
        public object Value { get; }
    }

    public class OdRxDictionary : OdRxObject
    {
        readonly Dictionary<string, OdRxObject> items = new Dictionary<string, OdRxObject>();
        public bool has(string key) => items.ContainsKey(key);
        public OdRxObject getAt(string key) => items.TryGetValue(key, out var v) ? v : null;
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
    }
}

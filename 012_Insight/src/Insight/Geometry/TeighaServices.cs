using Teigha.TD;
using Teigha.TG;
using Teigha.Core;

namespace Insight.Geometry
{
    // DWG/DGN/DWF backend: its services start with the first read or write through the engine
    // (EnsureInitialized) and end with the program (UninitializeServices).
    internal static class TeighaServices
    {
        internal static OdRxModule DGNModule { get; set; }
        internal static Services SystemServices { get; set; }
        internal static ExHostAppServices DWGHostApp { get; set; }
        internal static OdExDgnHostAppServices DGNHostApp { get; set; }
        internal static OdDwfImportModule DWFImportModule { get; set; }
        internal static OdDwfImport DWFImporter { get; set; }
        internal static ModelerModule GeometryModelerModule { get; set; }

        internal static MemoryManager TeighaMemoryManager { get; set; }
        internal static MemoryTransaction TeighaMemoryTransaction { get; set; }

        /// <summary>
        /// True once InitializeServices has run to its end.
        /// </summary>
        internal static bool IsInitialized { get; private set; }

        /// <summary>
        /// Starts the services before the first read or write through the engine. A start that
        /// failed (at the engine's activation) is tried again by the next such job, which then
        /// ends with that failure.
        /// </summary>
        internal static void EnsureInitialized()
        {
            if (!IsInitialized)
                InitializeServices();
        }

        /// <summary>
        /// The order matters. The memory transaction opens first, system services exist before
        /// odInitialize, and TG_Db is loaded before the DGN host services are created.
        /// </summary>
        internal static void InitializeServices()
        {
            TeighaMemoryManager = MemoryManager.GetMemoryManager();
            TeighaMemoryTransaction = TeighaMemoryManager.StartTransaction();

            TeighaServices.SystemServices = new Services();

            TD_Db.odInitialize(SystemServices);
            Globals.odgsInitialize();
            
            Globals.odrxDynamicLinker().loadModule("TG_Db");

            TeighaServices.DWGHostApp = new ExHostAppServices();
            TeighaServices.DGNHostApp = new OdExDgnHostAppServices();

            TeighaServices.GeometryModelerModule = new ModelerModule(OdRxModule.getCPtr(Globals.odrxDynamicLinker().loadModule("ModelerGeometry", true)).Handle, false);
            wrTriangulationParams pars = new wrTriangulationParams();
            // The parameters are read, changed and written back so the other triangulation
            // settings keep their current values.
            TeighaServices.GeometryModelerModule.getTriangulationParams(pars);
            pars.normalTolerance = 22.5;
            TeighaServices.GeometryModelerModule.setTriangulationParams(pars);

            TeighaServices.DWFImportModule = new OdDwfImportModule(OdRxModule.getCPtr(Globals.odrxDynamicLinker().loadModule("TD_Dwf7Import")).Handle, false); //OdDwfImportModule
            TeighaServices.RefreshDWFImporter();
            IsInitialized = true;
        }

        /// <summary>
        /// Disposes any existing importer before creating a new one, so only one is held at a time.
        /// </summary>
        internal static void RefreshDWFImporter()
        {
            if(TeighaServices.DWFImporter != null)
            {
                TeighaServices.DWFImporter.Dispose();
            }

            TeighaServices.DWFImporter = TeighaServices.DWFImportModule.create();
        }

        /// <summary>
        /// Stops the memory transaction first, then shuts down roughly in reverse order of setup.
        /// Any exception is swallowed, so this method never throws.
        /// </summary>
        internal static void UninitializeServices()
        {
            try
            {
                TeighaServices.TeighaMemoryManager.StopTransaction(TeighaServices.TeighaMemoryTransaction);

                TeighaServices.TeighaMemoryManager.StopAll();
                Globals.odgsUninitialize();
                TD_Db.odUninitialize();
                Helpers.odUninit();
                IsInitialized = false;
            }
            catch (System.Exception)
            {

            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Insight.Common;

namespace Insight
{
    /// <summary>
    /// Application options shared by the products (Detect3DAppSetup, ifxSolveAppSetup,
    /// BaseAppSetup derive from it): the running product, its settings folder and file, start-up
    /// state, recent files, version strings and memory figures. Each product's setup serializes
    /// itself to AppSettingsPath in its Save and reads itself back with Deserialize.
    /// </summary>
    [Serializable]
    public partial class InsightAppSetup
    {
        /// <summary>
        /// The setup of the running product; the products' own Singleton setters assign it too.
        /// </summary>
        public static InsightAppSetup Singleton { get; set; }

        /// <summary>
        /// The running product: the application setting "Product" (Detect3D, Base, inFlux or
        /// ifxSolve), else the one its setup class belongs to (Detect3D, ifxSolve, Base); in:Flux
        /// otherwise.
        /// </summary>
        public static Products ThisProduct
        {
            get
            {
                if (Enum.TryParse(System.Configuration.ConfigurationManager.AppSettings["Product"], true, out Products product))
                    return product;
                switch (Singleton?.GetType().Namespace)
                {
                    case "Detect3D": return Products.Detect3D;
                    case "ifxSolve": return Products.ifxSolve;
                    case "Base": return Products.Base;
                    default: return Products.inFlux;
                }
            }
        }

        /// <summary>
        /// The product's folder under the user's application data, created when missing.
        /// </summary>
        public static string AppDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), InsightProductSettings.ProductFolders[ThisProduct]);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string AppSettingsPath { get { return Path.Combine(AppDirectory, InsightProductSettings.ProductAppSettingsFile[ThisProduct]); } }

        public static string UserLicenseKeyDatabasePath { get { return Path.Combine(AppDirectory, InsightProductSettings.ProductLicenseFile[ThisProduct]); } }

        /// <summary>
        /// Reads the product's setup from AppSettingsPath; a missing or unreadable file gives the
        /// defaults.
        /// </summary>
        internal static T Deserialize<T>() where T : InsightAppSetup, new()
        {
            try
            {
                if (File.Exists(AppSettingsPath))
                {
                    using (FileStream fs = File.OpenRead(AppSettingsPath))
                        return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
                }
            }
            catch (Exception)
            {
            }
            return new T();
        }

        [NonSerialized]
        protected BackgroundWorker savingWorker;

        [NonSerialized]
        bool savePending;

        /// <summary>
        /// Starts savingWorker, or, while it is busy, has Save run once more when it completes
        /// (savingWorker_RunWorkerCompleted).
        /// </summary>
        protected void RunSavingWorker()
        {
            lock (savingWorker)
            {
                if (savingWorker.IsBusy)
                    savePending = true;
                else
                    savingWorker.RunWorkerAsync();
            }
        }

        protected void savingWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (savingWorker)
            {
                if (savePending)
                {
                    savePending = false;
                    Save();
                }
            }
        }

        /// <summary>
        /// While true, property notifications are dropped and nothing is saved.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool InStartupMode { get; set; }

        /// <summary>
        /// The project file named on the command line, if any.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public string OpenPath { get; set; }

        [Browsable(false), XmlIgnore]
        internal Guid SessionID { get; } = Guid.NewGuid();

        private AppMode appMode = AppMode.Viewing;

        /// <summary>
        /// The licensing mode. A change is stored first, then announced to the screens' view model.
        /// </summary>
        [Browsable(false), XmlIgnore]
        internal AppMode AppMode
        {
            get => appMode;
            set
            {
                AppMode oldValue = appMode;
                appMode = value;
                if (oldValue != value) Insight.ViewModels.AppViewModel.CurrentBase?.NotifyModeChanged(oldValue);
            }
        }

        internal virtual void Save() { }

        /// <summary>
        /// What every product's start does last: tidies the app directory, reads the memory
        /// figures, has the CAD engine's services end with the program and, except for Base,
        /// which does not update, starts the update check.
        /// </summary>
        internal static void StartAppCommon(System.Windows.StartupEventArgs e)
        {
            Singleton.CleanAppDirectory();
            Singleton.UpdatePerformanceStats();
            System.Windows.Application.Current.Exit += (sender, args) => Geometry.TeighaServices.UninitializeServices();
            if (ThisProduct != Products.Base)
                AutoUpdating.Updater.Singleton.CheckForUpdates();
        }

        internal virtual void NotifyPropertyChanged(string property) { }

        #region Preferences
        bool showEdges = true;
        [Category("Preferences"), DisplayName("Show Edges"), Description("Set whether the edges of geometry meshes are shown.")]
        public bool ShowEdges
        {
            get { return showEdges; }
            set { SetAndSave(ref showEdges, value, "ShowEdges"); }
        }

        TimePreference timePreference = TimePreference.Local;
        [Category("Preferences"), DisplayName("Time"), Description("Show times in local time or in UTC.")]
        public TimePreference TimePreference
        {
            get { return timePreference; }
            set { SetAndSave(ref timePreference, value, "TimePreference"); }
        }

        bool dontShow2DCADInformationWindow;
        [Browsable(false)]
        public bool DontShow2DCADInformationWindow
        {
            get { return dontShow2DCADInformationWindow; }
            set { SetAndSave(ref dontShow2DCADInformationWindow, value, "DontShow2DCADInformationWindow"); }
        }

        /// <summary>
        /// Project files opened or saved, most recent first.
        /// </summary>
        [Browsable(false)]
        public List<string> RecentFiles { get; set; } = new List<string>();

        const int maxRecentFiles = 10;

        internal void AddToRecentFilesQueue(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;
            RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            RecentFiles.Insert(0, path);
            if (RecentFiles.Count > maxRecentFiles)
                RecentFiles.RemoveRange(maxRecentFiles, RecentFiles.Count - maxRecentFiles);
            NotifyPropertyChanged("RecentFiles");
            Save();
        }

        internal void RemoveFromRecentFilesQueue(string path)
        {
            if (RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                NotifyPropertyChanged("RecentFiles");
                Save();
            }
        }

        void SetAndSave<T>(ref T field, T value, string property)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(field, value);
            field = value;
            if (changed)
            {
                NotifyPropertyChanged(property);
                Save();
            }
        }
        #endregion

        #region Version
        [Browsable(false), XmlIgnore]
        public Version CurrentVersion { get { return Assembly.GetExecutingAssembly().GetName().Version; } }

        [Browsable(false), XmlIgnore]
        public string AppString { get { return InsightProductSettings.ProductNames[ThisProduct] + " " + CurrentVersion.ToShortString(); } }

        [Browsable(false), XmlIgnore]
        public string AppStringWithBuild { get { return InsightProductSettings.ProductNames[ThisProduct] + " " + CurrentVersion.ToString(); } }

        /// <summary>
        /// Set by the updater when it finds a newer version (NextUpdateVersion).
        /// </summary>
        [Browsable(false), XmlIgnore]
        public bool UpdateAvailable { get; set; }

        [Browsable(false), XmlIgnore]
        public string NextUpdateVersion { get; set; }

        [Browsable(false)]
        public bool HasInstalledUpdate { get; set; }
        #endregion

        #region Memory
        /// <summary>
        /// Physical memory free, in MB, as of the last UpdatePerformanceStats.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public float AvailableMemory { get; private set; } = float.MaxValue;

        /// <summary>
        /// This process's working set, in MB.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public float MemoryUsage { get; private set; }

        /// <summary>
        /// Managed heap in use, in MB.
        /// </summary>
        [Browsable(false), XmlIgnore]
        public float HeapedMemoryUsage { get; private set; }

        internal void UpdatePerformanceStats()
        {
            const float mb = 1024f * 1024f;
            try
            {
                AvailableMemory = new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / mb;
            }
            catch (Exception)
            {
            }
            MemoryUsage = Process.GetCurrentProcess().WorkingSet64 / mb;
            HeapedMemoryUsage = GC.GetTotalMemory(false) / mb;
        }
        #endregion

        #region App directory
        /// <summary>
        /// Removes what earlier runs left in the app directory: nothing here; products add their
        /// own files.
        /// </summary>
        internal virtual void CleanAppDirectory() { }

        /// <summary>
        /// Deletes the app directory's files ending in extension; files in use stay.
        /// </summary>
        internal void RemoveOldFilesFromAppDirectory(string extension)
        {
            foreach (string file in Directory.GetFiles(AppDirectory).Where(f => f.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}

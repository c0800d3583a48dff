/*
 * Keeps inFlux's settings in one object that is read at start and mirrored into the base
 * InsightAppSetup singleton, so shared code and product code see the same instance. Each
 * monitor-window setter calls Save, and Save writes the whole singleton to AppSettingsPath as XML
 * on a background worker. Save does nothing while the singleton is unset or in startup mode.
 * StartApp fixes the start order: view model, settings, licensing, file argument, fluid database,
 * project, then the common start.
 */
using Insight;
using Insight.CFD;
using InFlux.UserInterface;
using InFlux.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace InFlux
{
    /// <summary>
    /// The inFlux product's application options and start: settings kept between sessions (the
    /// monitor windows' last variables, the tutorial folder, display options), licensing, the fluid
    /// database and the first project.
    /// </summary>
    [Serializable]
    [DisplayName("Application Options")]
    public class CFDAppSetup : InsightAppSetup, INotifyPropertyChanged
    {
        static CFDAppSetup singleton;

        /// <summary>
        /// The setter writes both fields, so the product and base singletons can never point at
        /// different objects.
        /// </summary>
        internal new static CFDAppSetup Singleton
        {
            get => singleton;
            set
            {
                singleton = value;
                InsightAppSetup.Singleton = value;
            }
        }

        #region Settings

        /// <summary>
        /// Each change is written at once, but only when Save's conditions allow it.
        /// </summary>
        public int MonitorPointWindowSelectedVariableHashCode { get => monitorPointHash; set { monitorPointHash = value; Save(); } }
        public int MonitorLineWindowSelectedVariableHashCode { get => monitorLineHash; set { monitorLineHash = value; Save(); } }
        public int MonitorSurfaceWindowSelectedVariableHashCode { get => monitorSurfaceHash; set { monitorSurfaceHash = value; Save(); } }
        int monitorPointHash, monitorLineHash, monitorSurfaceHash;

        /// <summary>The viewport of the inFlux screen.</summary>
        [XmlIgnore]
        internal CFDViewport Viewport => AppViewModel.Viewport;

        #endregion

        #region StartApp

        /// <summary>
        /// Same order as the other products: settings load in startup mode, licensing, the file to
        /// open, then the fluid database and the first project.
        /// </summary>
        public static void StartApp(StartupEventArgs e)
        {
            // Created first because Viewport is read through AppViewModel.
            AppViewModel.Current = new AppViewModel();

            Singleton = Deserialize<CFDAppSetup>();
            // Startup mode stays on through licensing, so any setting changed there is not written
            // to disk.
            Singleton.InStartupMode = true;

            Singleton.RecordData("START", 0);

            Singleton.HandleStartUpLicensing();

            // Opens the first argument that names an existing file, or null if none does; with no
            // arguments the path is empty.
            Singleton.OpenPath = e.Args.Length > 0 ? e.Args.FirstOrDefault(p => File.Exists(p)) : "";
            Singleton.InStartupMode = false;

            // The fluid database is loaded before the first project is made.
            FluidDatabase.InitializeDIPPRDatabase();

            Project.Current = new Project();

            InsightAppSetup.StartAppCommon(e);
        }

        #endregion

        internal override void NotifyPropertyChanged(string property) => Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, property);

        internal override void CleanAppDirectory()
        {
            base.CleanAppDirectory();
            // Besides the base clean-up, old ".ifx.db" files are removed.
            RemoveOldFilesFromAppDirectory(".ifx.db");
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal override void Save()
        {
            // The worker is made on the first Save and reused afterwards.
            if (savingWorker == null)
            {
                savingWorker = new BackgroundWorker();
                savingWorker.DoWork += savingWorker_DoWork;
            }
            // A Save that arrives while a write is running is not queued; its change is written by
            // the next Save that finds the worker idle.
            if (InsightAppSetup.Singleton != null && Singleton != null && !Singleton.InStartupMode && !savingWorker.IsBusy)
                savingWorker.RunWorkerAsync();
        }

        private void savingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // FileMode.Create replaces the old file. Any exception is swallowed, so a failed
                // write leaves the program running and the old settings unsaved.
                using (FileStream fs = File.Open(AppSettingsPath, FileMode.Create))
                {
                    new XmlSerializer(typeof(CFDAppSetup)).Serialize(fs, Singleton);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

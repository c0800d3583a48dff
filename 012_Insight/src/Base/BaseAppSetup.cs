/*
 * Holds the Base product's application settings as a singleton that also fills the shared
 * InsightAppSetup singleton. StartApp builds the view model, loads the settings and runs licensing
 * while InStartupMode is true. It then picks a file to open from the arguments, makes a new
 * Project current and hands off to the common start. Save creates its BackgroundWorker once and
 * drops any request made during startup mode. The worker writes the whole singleton as XML to
 * AppSettingsPath.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Insight;

namespace Base
{
    [Serializable]
    [DisplayName("Application Options")]
    public class BaseAppSetup : InsightAppSetup, INotifyPropertyChanged
    {
        public static new BaseAppSetup Singleton { get => singleton;
            set
            {
                singleton = value; 
                // The base static gets the same instance, so base-class code reads these settings
                // too.
                InsightAppSetup.Singleton = Singleton;
            }
        }

        /// <summary>
        /// Starts the Base product as the other products start: settings load in startup mode,
        /// licensing chooses the mode, the first existing file argument is kept to open, then a new
        /// project is made current and the common start runs.
        /// </summary>
        public static void StartApp(StartupEventArgs e)
        {
            ViewModels.AppViewModel.Current = new ViewModels.AppViewModel();

            Singleton = Deserialize<BaseAppSetup>();
            Singleton.InStartupMode = true;

            // Recording and licensing run while startup mode is on, so a Save they trigger is
            // skipped.
            Singleton.RecordData("START", 0);
            Singleton.HandleStartUpLicensing();

            // With arguments, this is the first one that exists as a file, or null if none does.
            // For example, args {"a.prj" missing, "b.prj" present} give "b.prj". With no arguments
            // it is the empty string.
            Singleton.OpenPath = e.Args.Length > 0 ? e.Args.FirstOrDefault(p => File.Exists(p)) : "";
            // Cleared only after licensing and path selection, so later setting changes can be
            // saved.
            Singleton.InStartupMode = false;

            // The Project.Current setter also sets Insight.Project.Current, so common start code
            // sees this project.
            Project.Current = new Project();

            InsightAppSetup.StartAppCommon(e);
        }

        internal override void NotifyPropertyChanged(string property)
        {
            Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, property);
        }


        static BaseAppSetup singleton;

        #region Events

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        internal override void Save()
        {
            if (savingWorker == null)
            {
                savingWorker = new BackgroundWorker();
                savingWorker.DoWork += savingWorker_DoWork;
                savingWorker.RunWorkerCompleted += savingWorker_RunWorkerCompleted;
            }

            // A request made before both singletons exist, or during startup, is dropped rather
            // than queued.
            if (InsightAppSetup.Singleton != null && Singleton != null && !Singleton.InStartupMode) // if not in startup mode
            {
                RunSavingWorker();
            }
        }

        private void savingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // FileMode.Create replaces any existing file, and the static Singleton is written
                // rather than this instance. Any exception is ignored, so a failed write is
                // silent.
                using (var fileStream = File.Open(AppSettingsPath, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(BaseAppSetup));

                    serializer.Serialize(fileStream, Singleton);
                    fileStream.Close();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}

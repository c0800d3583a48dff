/*
 * Holds the solver application's settings as a singleton. The singleton is loaded from the
 * settings file at startup and written back as XML on a background worker. StartApp creates the
 * view model and loads the settings. It then handles licensing and the file to open, creates the
 * project, runs common startup and finally reads automation switches from the command line. While
 * InStartupMode is true, Save writes nothing, so values changed during loading are not written
 * back.
 */
using System;
using System.Linq;
using Insight;
using Insight.CFD;
using ifxSolve.ViewModels;
using InFlux;
using Project = InFlux.Project;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Windows;

namespace ifxSolve;

[Serializable]
[DisplayName("Application Options")]
public class ifxSolveAppSetup : InsightAppSetup, INotifyPropertyChanged
{
    #region Internal properties

    static ifxSolveAppSetup singleton;

    /// <summary>
    /// Setting this also replaces the base singleton, so code reading InsightAppSetup.Singleton
    /// sees the same instance.
    /// </summary>
    internal new static ifxSolveAppSetup Singleton // -- Static singleton -- //
    {
        get => singleton;
        set
        {
            singleton = value;
            InsightAppSetup.Singleton = Singleton;
        }
    }

    [XmlIgnore]
    internal bool AutoSave;

    [XmlIgnore]
    internal bool AutoRun;

    /// <summary>
    /// Becomes true on any assignment, including one made during deserialization, which lets
    /// startup tell a stored value from the default.
    /// </summary>
    bool autoAddManagersSet;
    bool autoAddManagers = true;
    #endregion

    #region Public properties

    public bool AutoAddManagers
    {
        get => autoAddManagers;
        set
        {
            bool notify = autoAddManagers != value;
            autoAddManagers = value;
            autoAddManagersSet = true;
            if (notify)
                Save();
        }
    }

    #endregion

    #region StartApp

    public new static void StartApp(StartupEventArgs e)
    {
        AppViewModel.Current = new AppViewModel();

        //app startup this backup was currated for
        bool existStartUp = File.Exists(AppSettingsPath);

        Singleton = Deserialize<ifxSolveAppSetup>();

        Singleton.InStartupMode = true;

        // If an existing settings file never stored this option, it is turned off; a first run
        // with no file keeps the default of true.
        if (existStartUp && !Singleton.autoAddManagersSet)
            Singleton.AutoAddManagers = false;

        Singleton.RecordData("START", 0);

        Singleton.HandleStartUpLicensing();

        // Takes the first argument that names an existing file, or null if none does; with no
        // arguments the path is empty.
        Singleton.OpenPath = e.Args.Length > 0 ? e.Args.FirstOrDefault(p => File.Exists(p)) : "";
        Singleton.InStartupMode = false;

        FluidDatabase.InitializeDIPPRDatabase();

        Project.Current = new Project();

        InsightAppSetup.StartAppCommon(e);

        if (e.Args.Length > 0)
        {
            // Flags match without regard to case, and -fullauto turns on both AutoSave and
            // AutoRun.
            Singleton.AutoSave = e.Args.Any(s => s.ToLower() == "-autosave") || e.Args.Any(s => s.ToLower() == "-fullauto");
            Singleton.AutoRun = e.Args.Any(s => s.ToLower() == "-autorun") || e.Args.Any(s => s.ToLower() == "-fullauto");
        }
    }

    #endregion

    internal override void NotifyPropertyChanged(string property) => Insight.NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, property);

    internal override void CleanAppDirectory()
    {
        base.CleanAppDirectory();

        RemoveOldFilesFromAppDirectory(".ifx.db");
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    internal override void Save()
    {
        if (savingWorker == null)
        {
            savingWorker = new BackgroundWorker();
            savingWorker.DoWork += savingWorker_DoWork;
            savingWorker.RunWorkerCompleted += savingWorker_RunWorkerCompleted;
        }

        // The worker is created once and reused; writing is skipped until both singletons exist
        // and startup mode has ended.
        if (InsightAppSetup.Singleton != null && Singleton != null && !Singleton.InStartupMode)
            RunSavingWorker();
    }

    private void savingWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            // FileMode.Create truncates any existing settings file before the whole singleton is
            // serialized into it.
            using (FileStream fs = File.Open(AppSettingsPath, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ifxSolveAppSetup));
                serializer.Serialize(fs, Singleton);
                fs.Close();
            }
        }
        catch (Exception)
        {
        }
    }
}

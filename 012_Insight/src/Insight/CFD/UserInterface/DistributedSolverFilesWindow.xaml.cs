using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Prompts user to choose the number of solver files to create, then creates a number of files
    /// that will be supplied to a third party cluster for simulation. These files will all be
    /// executed on a remote computer using the Standalone application.
    /// </summary>
    public partial class DistributedSolverFilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The number of files to be created, exclusive of the files linked to this simulation.
        /// </summary>
        public int NumFiles
        {
            get
            {
                return numFiles;
            }
            set
            {
                numFiles = value;
                // NumPerFile depends on NumFiles, so both changes are raised.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumFiles");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPerFile");
            }
        }

        int numFiles = 2;

        /// <summary>
        /// If true, this computer will be used to execute simulations when the simulation scheduler starts.
        /// </summary>
        public bool IncludeThis
        {
            get
            {
                return includeThis;
            }
            set
            {
                includeThis = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "IncludeThis");
                // IncludeThis counts this computer as one more share in NumPerFile.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPerFile");
            }
        }

        bool includeThis = false;

        /// <summary>
        /// If true, solver files are hard-linked to the CFD project data files. This may cause file access and synchronization issues
        /// as the solver files are executed remotely.
        /// </summary>
        public bool LinkDataFiles
        {
            get
            {
                return linkDataFiles;
            }
            set
            {
                linkDataFiles = value;
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "LinkDataFiles");
            }
        }

        bool linkDataFiles = true;

        internal int NumSimulations =>
            GetSimulations().Count();

        /// <summary>
        /// The number of simulations that will be executed per computer, based on the desired number of files.
        /// </summary>
        public int NumPerFile =>
            (int)((double)NumSimulations / Math.Max(NumFiles + (IncludeThis ? 1 : 0), 1));

        /// <summary>
        /// Creates a new <see cref="DistributedSolverFilesWindow"/>
        /// </summary>
        public DistributedSolverFilesWindow()
        {
            NumFiles = 2;
            DataContext = this;
            // Owner must be set before showing for CenterOwner placement over the main window.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The file count is checked without this computer: NumFiles must lie between one and
            // the number of pending simulations.
            if (NumFiles <= 0)
            {
                InsightApp.IssueInfo("Please enter one or more files.", "Solver Files");
                return;
            }
            else if (NumFiles > GetSimulations().Count)
            {
                InsightApp.IssueInfo("The number of files exceeds the number of simulations to be run.", "Solver Files");
                return;
            }

            // Files are not created while the scheduler runs; it is stopped first and creation is
            // deferred to QueueStopped, with the window left open until then.
            if (CFDProject.CurrentCFDProject.Scheduler.InProgress == true)
            {
                CFDProject.CurrentCFDProject.Scheduler.QueueStopped -= CreateSolverFiles_QueueStopped;
                CFDProject.CurrentCFDProject.Scheduler.QueueStopped += CreateSolverFiles_QueueStopped;
                CFDProject.CurrentCFDProject.StopSimulations();
                InsightApp.Current.NewNotificationWindow("Simulation Control", "Stopping simulations...", null, false, true);
            }
            else
            {
                CFDProject.CurrentCFDProject.CreateSolverFiles(GetSimulations(), NumFiles, IncludeThis, LinkDataFiles);
                Close();
            }
        }

        private void CreateSolverFiles_QueueStopped(object sender, EventArgs e)
        {
            // Unsubscribe first so creation happens only once, even if the queue stops again
            // later.
            CFDProject.CurrentCFDProject.Scheduler.QueueStopped -= CreateSolverFiles_QueueStopped;
            CFDProject.CurrentCFDProject.CreateSolverFiles(GetSimulations(), NumFiles, IncludeThis, LinkDataFiles);
            Close();
        }

        /// <summary>
        /// Before InitializeComponent has created cbox_Simulations, or with no current project,
        /// this returns an empty list and NumPerFile reads 0.
        /// </summary>
        private List<CFDSimulationWrapper> GetSimulations()
        {
            var sims = new List<CFDSimulationWrapper>();

            if (cbox_Simulations != null && CFDProject.CurrentCFDProject != null)
            {
                // Index 0 is "All Simulations"; any other index takes the scheduled simulations.
                if (cbox_Simulations.SelectedIndex == 0)
                {
                    sims = CFDProject.CurrentCFDProject.AllSimulations.ToList();
                }
                else
                {
                    sims = CFDProject.CurrentCFDProject.Scheduler.ObservableSimulationSchedule.Select(s => s.Wrapper).ToList();
                }
            }

            // Whichever source was chosen, only simulations that have neither started nor
            // completed are kept.
            return sims.Where(w => w.IsComplete == false && w.HasStarted == false).ToList();
        }

        /// <summary>
        /// The class property event for <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The source choice changes the simulation count, so the per-file figure is refreshed.
        /// </summary>
        private void Cbox_Simulations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPerFile");
        }
    }
}

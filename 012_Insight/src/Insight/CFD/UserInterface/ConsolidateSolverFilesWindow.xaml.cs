using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Prompts user to choose the number of solver files to create, then consolidates the simulations of
    /// the up-to-date data files of the current CFD project into that number of solver files.
    /// </summary>
    public partial class ConsolidateSolverFilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The number of files that are to be consolidated from the partial solver out files.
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
                // NumPerFile is derived from NumFiles, so its change is raised too or the
                // displayed count goes stale.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumFiles");
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPerFile");
            }
        }

        int numFiles = 2;

        /// <summary>
        /// Re-queries the project on every read, so the count follows the current set of up-to-date
        /// data files.
        /// </summary>
        internal int NumSimulations =>
            GetSimulations().Count();

        /// <summary>
        /// The number of simulations that will be executed per computer, based on the desired number of files.
        /// </summary>
        public int NumPerFile =>
            (int)((double)NumSimulations / Math.Max(NumFiles, 1));

        /// <summary>
        /// Creates a new <see cref="ConsolidateSolverFilesWindow"/>
        /// </summary>
        public ConsolidateSolverFilesWindow()
        {
            NumFiles = 2;
            DataContext = this;
            // Owner must be set before the window is shown for CenterOwner placement to use the
            // main window.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,," + InsightProductSettings.Icon[InsightAppSetup.ThisProduct]));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hands activation back to the main window so focus returns to it when this dialog
            // closes.
            Application.Current.MainWindow.Activate();
            Application.Current.MainWindow.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Files must number between one and the simulation count, so no file is left without a
            // simulation.
            if (NumFiles <= 0)
            {
                InsightApp.IssueInfo("Please enter one or more files.", "Solver Files");
                return;
            }
            else if (NumFiles > GetSimulations().Count())
            {
                InsightApp.IssueInfo("The number of files exceeds the number of simulations.", "Solver Files");
                return;
            }

            // Consolidation does not run while the scheduler is busy: it is stopped first and the
            // work is deferred to QueueStopped, with this window left open until then.
            if (CFDProject.CurrentCFDProject.Scheduler.InProgress == true)
            {
                CFDProject.CurrentCFDProject.Scheduler.QueueStopped -= CreateSolverFiles_QueueStopped;
                CFDProject.CurrentCFDProject.Scheduler.QueueStopped += CreateSolverFiles_QueueStopped;
                CFDProject.CurrentCFDProject.StopSimulations();
                InsightApp.Current.NewNotificationWindow("Simulation Control", "Stopping simulations...", null, false, true);
            }
            else
            {
                CFDProject.CurrentCFDProject.ConsolidateSolverFiles(GetSimulations(), NumFiles);
                Close();
            }
        }

        private void CreateSolverFiles_QueueStopped(object sender, EventArgs e)
        {
            // Unsubscribe first so this runs only once, even if the queue stops again later.
            CFDProject.CurrentCFDProject.Scheduler.QueueStopped -= CreateSolverFiles_QueueStopped;
            CFDProject.CurrentCFDProject.ConsolidateSolverFiles(GetSimulations(), NumFiles);
            Close();
        }

        private List<CFDSimulationWrapper> GetSimulations()
        {
            // Only up-to-date data files contribute, and every simulation they contain is
            // included.
            return CFDProject.CurrentCFDProject.DataFiles.Where(f => f.IsUpToDate).
                SelectMany(d => d.GetContainedSimulations(CFDProject.CurrentCFDProject, true)).ToList();
        }

        /// <summary>
        /// The class property event for <see cref="INotifyPropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void Cbox_Simulations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "NumPerFile");
        }
    }
}

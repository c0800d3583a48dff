using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Insight.Common;

namespace Insight.Optimization
{
    /// <summary>
    /// This class describes a genetic algorithm (GA), typically for use in building an automate facility layout (AFLP). The GA settings and problem are described separately.
    /// Note that the GA does not include any AFLP-specific features. These are included in the OptimizationProblem class which defines a specific optimization problem.
    /// </summary>
    [Serializable()]
    public class GeneticAlgorithm : System.ComponentModel.INotifyPropertyChanged, IDeserializationCallback
    {
        #region Class members and properties

        /// <summary>
        /// The static Random Generator, to be used in all algorithm elements that require random numbers
        /// </summary>
        internal static Random RandomGenerator = new Random();

        /// <summary>
        /// The global settings/parameters of the algorithm
        /// </summary>
        public GlobalSettings Settings { get; set; }

        /// <summary>
        /// The list of the algorithm's current populations
        /// </summary>
        internal List<Population> Populations { get; set; }

        /// <summary>
        /// The definition of the optimization problem that the GA is attempting to solve, e.g. to generate an optimized facility layout
        /// </summary>
        internal OptimizationProblem ProblemDefinition { get; set; }

        /// <summary>
        /// Whether the algorithm has already initialized its settings/parameters and created its starting population members
        /// </summary>
        internal bool HasInitialized { get; set; }

        /// <summary>
        /// Whether the algorithm is completely finished (all generations finished, OR an external trigger was fired)
        /// </summary>
        internal bool StopImmediately { get; set; }

        /// <summary>
        /// Whether the external trigger was fired, but it is better to wait for the current algorithm generation to complete before stopping
        /// </summary>
        internal bool StopWhenCurrentGenerationCompletes { get; set; }

        /// <summary>
        /// The current generation of the algorithm. In intra-generational checks, this is less than the actual completed number of generations in some cases
        /// </summary>
        internal int CurrentGeneration { get; set; }

        /// <summary>
        /// Tells Run whether to raise AlgorithmStarted or AlgorithmResumed. Only Reset clears it.
        /// </summary>
        private bool hasStarted;
        public bool HasStarted
        {
            get { return hasStarted; }
            set
            {
                hasStarted = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "HasStarted");
            }
        }

        private bool inProgress;
        public bool InProgress
        {
            get { return inProgress; }
            set
            {
                inProgress = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "InProgress");
            }
        }
        
        /// <summary>
        /// The time that the algorithm started running; used to determine approximate run times
        /// </summary>
        internal DateTime AlgorithmStartTime { get; set; }
        /// <summary>
        /// The time that the current generation started processing, used to determine approximate times remaining
        /// </summary>
        internal DateTime CurrentGenerationStarted { get; set; }
        /// <summary>
        /// The amount of time that the algorithm has been running
        /// </summary>
        internal TimeSpan RunTime { get; set; }
        /// <summary>
        /// Indicates whether the algorithm has ever started running, so its history and runtime can be maintained
        /// </summary>
        internal bool HasRunAtLeastOnce { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Event listener used to notify the parent of completed generations by the algorithm
        /// </summary>
        [field: NonSerialized()]
        internal event EventHandler GenerationComplete;

        /// <summary>
        /// Event listener used to notify the parent of algorithm completion
        /// </summary>
        [field: NonSerialized()]
        internal event EventHandler AlgorithmComplete;

        /// <summary>
        /// Event listener used to notify the parent when the algorithm starts
        /// </summary>
        [field: NonSerialized()]
        internal event EventHandler AlgorithmStarted;

        /// <summary>
        /// Event listener used to notify the parent when an existing algorithm progress resumes
        /// </summary>
        [field: NonSerialized()]
        internal event EventHandler AlgorithmResumed;

        /// <summary>
        /// Provides progress updates during phases of the algorithm
        /// </summary>
        [field: NonSerialized()]
        internal event EventHandler<GATaskEventArgs> TaskUpdated;
        #endregion

        #region Class constructors

        /// <summary>
        /// Class constructor variant
        /// </summary>
        internal GeneticAlgorithm() : this(null, new GlobalSettings()) { }

        /// <summary>
        /// Class constructor variant
        /// </summary>
        /// <param name="problemDefinition">The definition of the optimization problem</param>
        internal GeneticAlgorithm(OptimizationProblem problemDefinition) : this(problemDefinition, new GlobalSettings()) { }

        /// <summary>
        /// Not serialized. OnDeserialization creates a new worker and reattaches the handlers.
        /// </summary>
        [NonSerialized()]
        private System.ComponentModel.BackgroundWorker GAWorker = new BackgroundWorker();

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="problemDefinition">The definition of the optimization problem</param>
        /// <param name="settings">The global settings/parameters of the genetic algorithm (does not contain problem-specific settings)</param>
        internal GeneticAlgorithm(OptimizationProblem problemDefinition, GlobalSettings settings)
        {
            Settings = settings;
            if (problemDefinition != null)
            {
                ProblemDefinition = problemDefinition;
                // The problem is bound to the first GA that receives it, and its events are hooked
                // up only at that point.
                if (ProblemDefinition.HostGA == null)
                {
                    ProblemDefinition.HostGA = this;
                    ProblemDefinition.HookUpEvents();
                }
            }

            // Populations are created from Settings only here. Later changes to NumPopulations do
            // not add or remove populations.
            Populations = new List<Population>();
            for (int i = 0; i < Settings.NumPopulations; i++)
            {
                Populations.Add(new Population(this, Settings.NumIndividuals));
            }

            CurrentGeneration = 0;
            SetupBackgroundWorker();
            RunTime = new TimeSpan();
        }
        #endregion

        #region Class methods

        /// <summary>
        /// Configures the parallel backround worker and links it to the appropriate class methods
        /// </summary>
        private void SetupBackgroundWorker()
        {
            this.GAWorker.DoWork += new DoWorkEventHandler(this.GAWorker_DoWork);
            this.GAWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GAWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Called when the threaded worker completes - after all generations are complete
        /// </summary>
        private void GAWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork returns, whether all generations finished or a stop flag ended the
            // loop early. Clearing the stop flags keeps a pending request from carrying into the
            // next Run.
            InProgress = false;
            StopImmediately = false;
            StopWhenCurrentGenerationCompletes = false;
            if (e != null && e.Error != null)
            {
                InsightApp.IssueError(e.Error, "Optimization");
                return;
            }
            ProblemDefinition.AlgorithmComplete();
            Project.Current.ChangeSinceSaved = true;
            // Total run time is the time banked before this Run plus the time since it began.
            RunTime = baseRunTime + (DateTime.UtcNow - AlgorithmStartTime);
            if (AlgorithmComplete != null)
            {
                AlgorithmComplete(this, new EventArgs());
            }
            InsightAppSetup.Singleton.RecordData("OPTIMIZATION COMPLETE");
        }
        /// <summary>
        /// RunTime accumulated by earlier Run calls, snapshotted at the start of each Run.
        /// </summary>
        private TimeSpan baseRunTime;

        /// <summary>
        /// Called by the threaded worker - performs all generation iterations
        /// </summary>
        private void GAWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Nothing is left to do. RunWorkerCompleted still fires afterwards.
            if (CurrentGeneration >= Settings.MaxGenerations) { return; }
            
            // A fresh run starts at 0 and a resumed run at the generation after the last completed
            // one. The upper bound is inclusive, so with MaxGenerations 250 a fresh run makes
            // passes 0 through 250, and resuming after generation 40 runs 41 through 250.
            for (int generation = (CurrentGeneration == 0) ? 0 : CurrentGeneration + 1; generation <= Settings.MaxGenerations; generation++)
            {
                // Marshalled to the UI thread, because with RunWorkerAsync this loop runs on a
                // worker thread.
                InsightApp.InUIThread(() => { CurrentGenerationStarted = DateTime.UtcNow; });
                ProblemDefinition.GenerationBegin();
                foreach (Population pop in Populations)
                {
                    pop.NewGeneration(generation);
                }
                RunTime = baseRunTime + (DateTime.UtcNow - AlgorithmStartTime);
                // An interrupted generation does not update CurrentGeneration and raises no
                // GenerationComplete, so a later resume repeats it.
                if (StopImmediately)
                {
                    break;
                }
                
                CurrentGeneration = generation;
                ProblemDefinition.GenerationComplete();
                GenerationComplete?.Invoke(this, new EventArgs());
                // A deferred stop is checked only after the generation is recorded and announced,
                // so that generation always counts.
                if (StopWhenCurrentGenerationCompletes)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Starts or resumes the algorithm and performs remaining generations
        /// </summary>
        internal void Run(bool asBackgroundTask = true)
        {
            AlgorithmStartTime = DateTime.UtcNow;
            // Rebuilt from its components, which drops any ticks below one millisecond.
            baseRunTime = new TimeSpan(RunTime.Days, RunTime.Hours, RunTime.Minutes, RunTime.Seconds, RunTime.Milliseconds);
            // Populations are initialized only once; a resume keeps the individuals already
            // evolved.
            if (!HasInitialized)
            {
                foreach (Population pop in Populations)
                {
                    pop.Initialize();
                }
                HasInitialized = true;
            }
            HasRunAtLeastOnce = true;
            
            if (!HasStarted)
            {
                AlgorithmStarted?.Invoke(this, new EventArgs());
            }
            else
            {
                AlgorithmResumed?.Invoke(this, new EventArgs());
            }
            HasStarted = true;
            // Both stop flags are cleared before the worker starts, so a stop request left from an
            // earlier run cannot end this one at once.
            StopImmediately = false;
            StopWhenCurrentGenerationCompletes = false;
            InProgress = true;
            if (asBackgroundTask)
            {
                // BackgroundWorker throws InvalidOperationException if it is still busy, so Run
                // must not be called while InProgress is true.
                GAWorker.RunWorkerAsync();
            }
            else
            {
                // In this synchronous path both handlers get null arguments, which they do not
                // read, and the caller blocks until every generation is done. The start entry
                // below is then recorded after the completion entry.
                GAWorker_DoWork(null, null);
                GAWorker_RunWorkerCompleted(null, null);
            }

            InsightAppSetup.Singleton.RecordData("OPTIMIZATION STARTED");
        }
        
        /// <summary>
        /// Resets the algorithm, including populations, stored data, and various run-related toggles and settings
        /// </summary>
        internal void Reset(bool initializePopulation = true)
        {
            // CurrentGeneration 0 makes the next Run start from generation 0.
            this.CurrentGeneration = 0;
            ProblemDefinition.OnReset();
            foreach (Population pop in Populations)
            {
                pop.Individuals = new List<Individual>(Settings.NumIndividuals);
                pop.Statistics = new List<PopulationStatistics>(Settings.MaxGenerations);
                pop.BestIndividuals = new List<Individual>(Settings.MaxGenerations);
                if (initializePopulation)
                {
                    pop.Initialize();
                }
            }
            HasStarted = false;
            InProgress = false;
            // Cleared so the next Run initializes the populations again and raises
            // AlgorithmStarted rather than AlgorithmResumed.
            HasInitialized = false;
                        
            AlgorithmStartTime = new DateTime();
            RunTime = new TimeSpan();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Provides progress updates during phases of the algorithm
        /// </summary>
        internal void FireTaskUpdate(string description, double progress)
        {
            // Called from the worker thread and from parallel local-optimizer threads, so
            // subscribers run on those threads, not on the UI thread.
            TaskUpdated?.Invoke(this, new GATaskEventArgs(description, progress));
        }
        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// INotifyPropertyChanged event (used for binding) for algorithm progression
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Deserialization handlers

        /// <summary>
        /// Rebuilds everything that is not serialized: the worker and its handlers, each
        /// population's host and local optimizer, and the problem's host. InProgress is cleared
        /// because the new worker is idle.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            GAWorker = new BackgroundWorker();
            SetupBackgroundWorker();

            foreach (Population pop in Populations)
            {
                pop.HostGA = this;
                pop.LocalOptimizer = new LocalOptimizer(this, Settings);
            }
            ProblemDefinition.HostGA = this;
            InProgress = false;
        }
        #endregion
    }
    
    /// <summary>
    /// Contains information about the current task that is provided to the database building window during algorithm progress
    /// </summary>
    internal class GATaskEventArgs : EventArgs
    {
        /// <summary>
        /// A string description of the current algorithm task
        /// </summary>
        internal string TaskDescription { get; set; }
        /// <summary>
        /// The progress of the task and/or algorithm
        /// </summary>
        internal double Progress { get; set; }

        internal GATaskEventArgs(string description, double progress)
        {
            TaskDescription = description;
            Progress = progress;
        }
    }
}

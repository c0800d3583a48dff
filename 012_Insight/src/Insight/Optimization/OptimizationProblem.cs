/*
 * Defines the abstract contract a concrete problem implements so a GeneticAlgorithm can optimise
 * it: the population asks it to create individuals, score them as a group, check genes and record
 * extra statistics, and it reacts to the host's start, resume, generation and completion events.
 * HostGA must be assigned before HookUpEvents, UnhookEvents or the IsUpToDate setter run. Because
 * the host reference is not serialized, it has to be set again after deserialization. Changes to
 * SavedIndividuals and IsUpToDate are reported through NotifyChanged, which each subclass
 * implements.
 */
using System;
using System.Collections.ObjectModel;
using Insight.Common;

namespace Insight.Optimization
{
    [Serializable]
    public abstract class OptimizationProblem
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized problem has no host until HostGA is set
        /// again.
        /// </summary>
        [NonSerialized]
        protected GeneticAlgorithm hostGA;

        protected ObservableCollection<Individual> savedIndividuals = new ObservableCollection<Individual>();
        protected bool isUpToDate = true;

        internal int NumGenes { get; set; }

        internal GeneticAlgorithm HostGA
        {
            get => hostGA;

            set => hostGA = value;
        }

        public ObservableCollection<Individual> SavedIndividuals
        {
            get => savedIndividuals;
            set
            {
                savedIndividuals = value;
                NotifyChanged("SavedIndividuals");
            }
        }

        public bool IsUpToDate
        {
            get => isUpToDate;
            // A request to mark the problem out of date is ignored while the host algorithm has
            // not started, so only a running or finished run can become stale; setting true always
            // applies and notifies.
            set
            {
                if (!HostGA.HasStarted && !value) return;
                isUpToDate = value;
                NotifyChanged("IsUpToDate");
            }
        }


        #region Implementation

        internal abstract Individual CreateNewIndividual(Population host);

        internal abstract double CalcFitness(Individual individual);

        internal abstract void CalcGroupFitness(Population population);

        internal abstract void Decode(Individual individual);

        internal abstract void GenerationComplete();

        internal abstract void AlgorithmComplete();

        internal abstract bool CheckGenes(bool update = true);

        internal abstract void GenerationBegin();

        internal abstract void PostDeserializationActions();

        internal abstract void RecordCustomStatistics(Population population, bool forceReplacement = false);

        internal abstract void OnReset();

        internal abstract void OnDeepCloneIndividual(Individual individual, Individual clonedIndividual);

        internal abstract void NotifyChanged(string propertyName);

        #endregion

        #region Extension

        /// <summary>
        /// Subscribes the four abstract handlers; calling it twice without UnhookEvents would make
        /// each handler fire twice per event.
        /// </summary>
        internal virtual void HookUpEvents()
        {
            HostGA.AlgorithmStarted += new EventHandler(HostGA_AlgorithmStarted);
            HostGA.AlgorithmResumed += new EventHandler(HostGA_AlgorithmResumed);
            HostGA.GenerationComplete += new EventHandler(HostGA_GenerationComplete);
            HostGA.AlgorithmComplete += new EventHandler(HostGA_AlgorithmComplete);
        }

        internal virtual void UnhookEvents()
        {
            // Removal with a freshly created delegate works because delegate equality compares
            // target and method, so this matches the instance added in HookUpEvents.
            HostGA.AlgorithmStarted -= new EventHandler(HostGA_AlgorithmStarted);
            HostGA.AlgorithmResumed -= new EventHandler(HostGA_AlgorithmResumed);
            HostGA.GenerationComplete -= new EventHandler(HostGA_GenerationComplete);
            HostGA.AlgorithmComplete -= HostGA_AlgorithmComplete;
        }

        /// <summary>
        /// By default a mutated gene value is accepted only within 0 to g.MaxValue inclusive; for
        /// example MaxValue 7 allows 0 through 7 and rejects 8 or -1.
        /// </summary>
        internal virtual bool ValidateMutation(Individual ind, Gene g, int newValue)
        {
            return newValue >= 0 && newValue <= g.MaxValue;
        }

        /// <summary>
        /// By default every crossover result is accepted; subclasses override to reject children.
        /// </summary>
        internal virtual bool ValidateCrossover(Individual ind)
        {
            return true;
        }

        #endregion

        #region Events
        protected abstract void HostGA_GenerationComplete(object sender, EventArgs e);
        protected abstract void HostGA_AlgorithmComplete(object sender, EventArgs e);
        protected abstract void HostGA_AlgorithmResumed(object sender, EventArgs e);
        protected abstract void HostGA_AlgorithmStarted(object sender, EventArgs e);
        #endregion
    }
}

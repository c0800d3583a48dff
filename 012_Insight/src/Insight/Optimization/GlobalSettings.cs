/*
 * Holds the user-editable parameters of the genetic algorithm and lists the option labels for its
 * two enum settings. Most setters bound the incoming value before storing it, and every setter
 * then raises PropertyChanged with its property's name, so a property grid or binding sees the
 * stored value. The class is serializable with its event excluded, so saved settings come back
 * with their values but no subscribers. GeneticAlgorithm reads NumPopulations and NumIndividuals
 * when it builds populations, genes read MutationRate per bit, crossover reads NumCrossoverPoints,
 * and LocalOptimizer reads the method and evaluation count.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Insight.Common;

namespace Insight.Optimization
{
    /// <summary>
    /// Defines an itemsource providing selection method options for use in the GA settings
    /// </summary>
    public class SelectionMethodItemsSource : IItemsSource
    {
        /// <summary>
        /// Builds a fresh collection on each call, pairing each SelectionMethod value with the
        /// label shown in a dropdown editor; these three entries are the choices offered.
        /// </summary>
        public ItemCollection GetValues()
        {
            return new ItemCollection()
            {
                    {SelectionMethod.RouletteWheel, "Roulette Wheel"},
                    {SelectionMethod.Tournament, "Tournament"},
                    {SelectionMethod.Rank, "Rank"}
                };
        }
    }

    /// <summary>
    /// Defines an itemsource providing local optimization options for use in the GA settings
    /// </summary>
    public class LocalOptimizationItemsSource : IItemsSource
    {
        /// <summary>
        /// Lists the four LocalOptimizerType choices; LocalOptimizer.Optimize has a case for each,
        /// and any other value leaves an individual unchanged.
        /// </summary>
        public ItemCollection GetValues()
        {
            return new ItemCollection()
            {
                    {LocalOptimizerType.SteepestAscent, "Steepest Ascent"},
                    {LocalOptimizerType.NextAscent, "Next Ascent"},
                    {LocalOptimizerType.RandomMutation, "Random Mutation"},
                    {LocalOptimizerType.Adaptive, "Adaptive" }
                };
        }
    }

    /// <summary>
    /// This class describes the global parameters of the genetic algorithm (GA) that can be modified by the user
    /// </summary>
    [Serializable()]
    public class GlobalSettings : INotifyPropertyChanged
    {
        #region Class members and properties

        /// <summary>
        /// The run loop counts generations from 0 up to and including this value, so the default
        /// 250 gives 251 generations on a fresh start.
        /// </summary>
        private int maxGenerations = 250;
        [Category("Algorithm"), DisplayName("Max. Generations"), Description("The maximum number of generations to consider. Typically this should be greater than 100.")]
        public int MaxGenerations
        {
            get { return maxGenerations; }
            set
            {
                // Math.Max sets a floor of 1, so setting 0 or -5 stores 1.
                maxGenerations = Math.Max(value, 1);
                // Raised after the field is stored, so a handler reading MaxGenerations sees the
                // clamped value rather than the one requested.
                NotifyPropertyChanged.Raise(PropertyChanged, this, "MaxGenerations");
            }
        }

        private int numPopulations = 1;
        /// <summary>
        /// ReadOnly and Browsable(false) keep this out of the property grid; the GeneticAlgorithm
        /// constructor adds one Population per count, so a change made after construction adds no
        /// populations.
        /// </summary>
        [Category("Algorithm"), DisplayName("Populations")
            , ReadOnly(true), Description("The number of populations in the algorithm (currently read-only)."), Browsable(false)]
        public int NumPopulations
        {
            get { return numPopulations; }
            set
            {
                numPopulations = Math.Max(value, 1);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "NumPopulations");
            }
        }
        
        private int numIndividuals = 30;
        [Category("Algorithm"), DisplayName("Individuals (Layouts)"), Description("The total number of individuals in the generation. Each individual is one layout. Recommended range is 30-50. For testing purposes only, 10 or fewer is acceptable.")]
        public int NumIndividuals
        {
            get { return numIndividuals; }
            set
            {
                // Utilities.Limit is given bounds 4 and 100; the stored count is passed to each
                // new Population and used as list capacity on Reset.
                numIndividuals = Utilities.Limit(value, 4, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "NumIndividuals");
            }
        }

        /// <summary>
        /// Gene.Mutate draws one random number per bit and flips the bit when it is below this
        /// rate: at 0.01 a 4-bit gene expects 0.04 flips per call, at 0 no bit flips and at 1 every
        /// bit flips.
        /// </summary>
        private double mutationRate = 0.01;
        [Category("Evolution Operators"), DisplayName("Mutation Rate"), Description("The likelihood of mutation (random change) of each gene in the individual. Typical range is 0.001 - 0.1.")]
        public double MutationRate
        {
            get { return mutationRate; }
            set
            {
                mutationRate = Utilities.Limit(value, 0.0, 1.0);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "MutationRate");
            }
        }

        /// <summary>
        /// No bound is applied here; any SelectionMethod value is stored as given.
        /// </summary>
        private SelectionMethod selectionMethod = SelectionMethod.Tournament;
        [Category("Evolution Operators"), DisplayName("Selection Method"), Description("The method for selecting parents to populate the next generation. 'Tournament' is recommended.")]
        public SelectionMethod SelectionMethod
        {
            get { return selectionMethod; }
            set
            {
                selectionMethod = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SelectionMethod");
            }
        }

        private int numElite = 1;
        [Category("Evolution Operators"), DisplayName("Elite Individuals"), Description("The number of elite individuals. Elites are not subject to mutation. At least 1 individual should be Elite.")]
        public int NumElite
        {
            get { return numElite; }
            set
            {
                // Only a floor of 1 is applied; nothing here ties this count to NumIndividuals.
                numElite = Math.Max(value, 1);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "NumElite");
            }
        }

        /// <summary>
        /// Individual.MateWith uses the smaller of this and the number of enabled genes: with 2
        /// points at indices 1 and 3, genes 1 and 2 come from the partner and the rest from the
        /// individual itself.
        /// </summary>
        private int numCrossoverPoints = 2;
        [Category("Evolution Operators"), DisplayName("Crossover Points"), Description("The number of crossover points. Must be at least 1.")]
        public int NumCrossoverPoints
        {
            get { return numCrossoverPoints; }
            set
            {
                numCrossoverPoints = Math.Max(value, 1);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "NumCrossoverPoints");
            }
        }

        /// <summary>
        /// This field is public, so assigning it directly stores the value without the 0.0 to 1.0
        /// bound and without a PropertyChanged notification; the property applies both.
        /// </summary>
        public double steadyStateFactor = 0.1;
        [Category("Evolution Operators"), DisplayName("Steady State Factor"), Description("The proportion of the old generation that are carried forward into the new generation. Recommended range is 0.1 - 0.5.")]
        public double SteadyStateFactor
        {
            get { return steadyStateFactor; }
            set
            {
                steadyStateFactor = Utilities.Limit(value, 0.0, 1.0);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "SteadyStateFactor");
            }
        }

        public int localOptimizerWaitingTime = 5;
        [Category("Local Optimization"), DisplayName("Waiting Time"), Description("The number of un-improved generations to pass before using the local optimizer. Recommended value is 5.")]
        public int LocalOptimizerWaitingTime
        {
            get { return localOptimizerWaitingTime; }
            set
            {
                // A floor of 1; as with the public field above it, only assignments made through
                // this setter are bounded.
                localOptimizerWaitingTime = Math.Max(value, 1);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LocalOptimizerWaitingTime");
            }
        }

        /// <summary>
        /// Declared with no modifier, so private; the notification below names the property rather
        /// than this field, since that is the name bindings listen for.
        /// </summary>
        LocalOptimizerType localOptimizerMethod = LocalOptimizerType.RandomMutation;
        [Category("Local Optimization"), DisplayName("Method"), Description("The local optimization method. 'Random Mutation' is recommended.")]
        public LocalOptimizerType LocalOptimizationMethod
        {
            get { return localOptimizerMethod; }
            set
            {
                localOptimizerMethod = value;
                NotifyPropertyChanged.Raise(PropertyChanged, this, "LocalOptimizationMethod");
            }
        }

        /// <summary>
        /// LocalOptimizer divides progress by this count in integer arithmetic, so the floor of 1
        /// keeps the divisor nonzero. Steepest and next ascent loop until the counter exceeds it,
        /// so the default 30 runs 31 evaluations, random mutation runs at most 30 and adaptive
        /// makes 30 attempts.
        /// </summary>
        private int numLocalOptimizationEvaluations = 30;
        [Category("Local Optimization"), DisplayName("Fitness Evaluations"), Description("The number of fitness evaluations for the local optimizer. Recommended range is 20 - 40.")]
        public int NumLocalOptimizationEvaluations
        {
            get { return numLocalOptimizationEvaluations; }
            set
            {
                numLocalOptimizationEvaluations = Math.Max(value, 1);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "NumLocalOptimizationEvaluations");
            }
        }
        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// INotifyPropertyChanged used for binding and control updates
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}

/*
 * Holds the individuals of a genetic run and advances them one generation at a time. NewGeneration
 * either only rescores when the problem's CheckGenes fails, or resizes the population, then breeds
 * through selection, crossover and mutation, or, once the best fitness has stalled, runs the local
 * optimizer on the top individual. CalcFitness leaves Individuals sorted best first, and elitism,
 * rank selection and the best-individual history all rely on index 0 being the fittest. Each
 * generation appends one statistics snapshot and one best-individual entry, and OnDeserialization
 * restores the comparer and back-references that serialization drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Common;
using System.Runtime.Serialization;

namespace Insight.Optimization
{
    [Serializable]
    internal class Population : IDeserializationCallback
    {
        /// <summary>
        /// Host and local optimizer are not serialized and must be assigned again after loading.
        /// </summary>
        [NonSerialized]
        GeneticAlgorithm hostGA;
        [NonSerialized]
        LocalOptimizer localOptimizer;
        [NonSerialized]
        IndividualGenesEqualityComparer individualComparer = new IndividualGenesEqualityComparer();

        #region Properties

        internal GeneticAlgorithm HostGA
        {
            get => hostGA;

            set => hostGA = value;
        }

        internal int NumIndividuals { get; set; }

        internal List<Individual> Individuals { get; set; }

        internal List<PopulationStatistics> Statistics { get; set; }

        internal GlobalSettings Settings
        {
            get { return HostGA.Settings; }
        }

        internal int NumOffspring
        {
            // Slots filled by children each generation, rounded to even on ties: with 50
            // individuals, NumElite 2 and SteadyStateFactor 0.2, (50 - 2) * 0.8 = 38.4 gives 38
            // children and 12 survivors.
            get { return (int)Math.Round((this.Individuals.Count - Settings.NumElite) * (1 - Settings.SteadyStateFactor), 0); }
        }

        internal int LastLocalGeneration { get; set; }

        internal LocalOptimizer LocalOptimizer { get => localOptimizer; set => localOptimizer = value; }

        /// <summary>
        /// The latest entry in the per-generation history of best individuals.
        /// </summary>
        internal Individual BestIndividual { get => BestIndividuals.Last(); }

        internal List<Individual> BestIndividuals { get; set; }

        #endregion

        #region Constructors

        internal Population(GeneticAlgorithm host, int numIndividuals)
        {
            HostGA = host;
            NumIndividuals = numIndividuals;
            Individuals = new List<Individual>(NumIndividuals);
            Statistics = new List<PopulationStatistics>(HostGA.Settings.MaxGenerations);
            BestIndividuals = new List<Individual>(HostGA.Settings.MaxGenerations);
        }
        #endregion

        internal void Initialize()
        {
            // Rebuilds the population from the current settings, discarding any existing
            // individuals.
            this.NumIndividuals = Settings.NumIndividuals;
            this.Individuals = new List<Individual>(NumIndividuals);
            for (int i = 0; i < Settings.NumIndividuals; i++)
            {
                this.Individuals.Add(HostGA.ProblemDefinition.CreateNewIndividual(this));
            }
            LocalOptimizer = new LocalOptimizer(HostGA, Settings);
            LastLocalGeneration = 0;
        }

        internal void NewGeneration(int generation)
        {
            if (HostGA.StopImmediately)
                return;
            // When the problem's gene check fails, the existing individuals are only rescored and
            // no breeding or resizing happens this generation.
            if (!HostGA.ProblemDefinition.CheckGenes(true))
            {
                CalcFitness();
            }
            else
            {
                if (NumIndividuals != HostGA.Settings.NumIndividuals)
                {
                    ChangeNumberOfIndividuals(HostGA.Settings.NumIndividuals);
                }

                if (generation > 0)
                {
                    bool localOptimize = false;
                    // check convergence and begin local optimization
                    if (generation - LastLocalGeneration > Settings.LocalOptimizerWaitingTime)
                    {
                        localOptimize = Statistics[Statistics.Count - 1].MaxFitness - Statistics[Statistics.Count - 1 - Settings.LocalOptimizerWaitingTime].MaxFitness < 1e-6;
                    }
                    if (localOptimize)
                    {
                        LocalOptimizer.HostGA = HostGA;
                        LocalOptimizer.Settings = Settings;
                        // Individuals[0] is the fittest because CalcFitness sorts descending; only
                        // this one individual is refined.
                        Individuals[0] = LocalOptimizer.Optimize(Individuals[0]);
                        if (HostGA.StopImmediately)
                            return;
                        // Only the weights are recomputed here; the problem's group fitness is not
                        // called again on this path.
                        CalcWeightedFitness();
                        LastLocalGeneration = generation;
                    }
                    else
                    {
                        List<Individual[]> parentSet = Selection();
                        Individuals = Crossover(parentSet);
                        Mutate();
                        CalcFitness();
                    }
                }
                else
                {
                    CalcFitness();
                }
                if (HostGA.StopImmediately)
                    return;
                foreach (Individual individ in Individuals)
                    individ.Generation = generation;
            }

            if (HostGA.StopImmediately)
                return;
            RecordStatistics(generation);
            // Identical genes reuse the clone already stored, so repeated bests share one object
            // and GetAgeOfBestIndividual can find where they first appeared.
            if (!BestIndividuals.Contains(Individuals[0], individualComparer))
                BestIndividuals.Add(Individual.DeepClone(Individuals[0]));
            else
                BestIndividuals.Add(BestIndividuals.First(i => individualComparer.Equals(i, Individuals[0])));
        }

        private void RecordStatistics(int generation)
        {
            Statistics.Add(new PopulationStatistics(this.Individuals, generation));
            HostGA.ProblemDefinition.RecordCustomStatistics(this);
        }

        /// <summary>
        /// Growing appends fresh individuals from the problem; shrinking drops the tail, which
        /// after sorting holds the weakest.
        /// </summary>
        private void ChangeNumberOfIndividuals(int newCount)
        {
            if (this.NumIndividuals < newCount)
            {
                int numNew = newCount - NumIndividuals;
                for (int i = 0; i < numNew; i++)
                {
                    Individuals.Add(HostGA.ProblemDefinition.CreateNewIndividual(this));
                }
            }
            else if (this.NumIndividuals > newCount)
            {
                int numRemove = this.NumIndividuals - newCount;
                this.Individuals.RemoveRange(NumIndividuals - numRemove, numRemove);
            }
            NumIndividuals = newCount;
        }

        internal int GetAgeOfBestIndividual()
        {
            // Generations since the current best first appeared: with history [A, B, B, B] the
            // best B is first found at index 1, giving 4 - 1 = 3.
            return BestIndividuals.Count - BestIndividuals.FindIndex(i => individualComparer.Equals(i, BestIndividual));
        }

        #region Selection
        private List<Individual[]> Selection()
        {
            int numParents = this.NumOffspring;
            List<Individual[]> parentSet = new List<Individual[]>(numParents);

            switch (Settings.SelectionMethod)
            {
                case SelectionMethod.RouletteWheel:
                    {
                        parentSet = RouletteWheelSelection(numParents);
                        break;
                    }
                case SelectionMethod.Tournament:
                    {
                        parentSet = TournamentSelection(numParents);
                        break;
                    }
                case SelectionMethod.Rank:
                    {
                        parentSet = RankSelection(numParents);
                        break;
                    }
            }
            return parentSet;
        }


        /// <summary>
        /// Pairs are drawn so each pair yields two children: 38 offspring need 19 pairs, and 37
        /// also need 19.
        /// </summary>
        private List<Individual[]> RouletteWheelSelection(int numOffspring, List<double> CumulativeExpVal = null)
        {
            double randFrac;
            int numPairs = (int)Math.Ceiling(0.5 * numOffspring);
            List<Individual[]> parents = new List<Individual[]>(numPairs);

            if (CumulativeExpVal == null)
                CumulativeExpVal = GetCumulativeValueSet(Individuals.Select(i => i.WeightedFitness).ToList());
            
            for (int i = 0; i < numPairs; i++)
            {
                parents.Add(new Individual[2]);
                randFrac = GeneticAlgorithm.RandomGenerator.NextDouble();
                // The chosen individual is the first whose cumulative share exceeds the random
                // fraction, so larger shares cover wider intervals of [0, 1).
                parents[i][0] = Individuals[CumulativeExpVal.FindIndex(f => randFrac < f)];
                // The second parent is redrawn until it differs by reference from the first, so a
                // pair never mates an individual with itself.
                while (parents[i][1] == null || parents[i][0] == parents[i][1])
                {
                    randFrac = GeneticAlgorithm.RandomGenerator.NextDouble();
                    parents[i][1] = Individuals[CumulativeExpVal.FindIndex(f => randFrac < f)];
                }
            }
            return parents;
        }

        /// <summary>
        /// Each parent comes from a two-way tournament: two distinct random individuals are
        /// compared and the fitter one wins with probability k, otherwise the weaker one.
        /// </summary>
        private List<Individual[]> TournamentSelection(int numOffspring, double k = 0.75)
        {
            int numPairs = (int)Math.Ceiling(0.5 * numOffspring);
            List<Individual[]> parents = new List<Individual[]>(numPairs);
            List<Individual> candidates = new List<Individual>(2);
            double randFrac;

            for (int i = 0; i < numPairs; i++)
            {
                parents.Add(new Individual[2]);
                for (int j = 0; j < 2; j++)
                {
                    candidates.Clear();
                    candidates.Add(Individuals.GetRandomElement()); //Create first candidate
                    if (j == 0) // Create second candidate
                        candidates.Add(Individuals.Where(indv => indv != candidates[0]).ToList().GetRandomElement());
                    else
                        candidates.Add(Individuals.Where(indv => indv != candidates[0] && indv != parents[i][0]).ToList().GetRandomElement());
                    candidates = candidates.OrderByDescending(indv => indv.Fitness).ToList();
                    randFrac = GeneticAlgorithm.RandomGenerator.NextDouble(); 
                    parents[i][j] = randFrac < k ? candidates[0] : candidates[1];
                }
            }
            return parents;
        }

        /// <summary>
        /// Linear rank weights run from 1.1 for the best down to 0.9 for the worst; with 5
        /// individuals they are 1.1, 1.05, 1.0, 0.95, 0.9, which normalize to cumulative values
        /// 0.22, 0.43, 0.63, 0.82, 1.0 for the roulette wheel.
        /// </summary>
        private List<Individual[]> RankSelection (int numOffspring)
        {
            List<double> set = new List<double>(NumIndividuals);
            double max = 1.1;
            double min = 2 - max;
            for (int i = 0; i < NumIndividuals; i++)
                set.Add(min + (max - min) * (NumIndividuals - i - 1) / (NumIndividuals - 1));
            return RouletteWheelSelection(numOffspring, GetCumulativeValueSet(set, true));
        }

        /// <summary>
        /// Builds running sums over the first NumIndividuals inputs; with normalize set, each sum
        /// is divided by the total so the last value is exactly 1.
        /// </summary>
        private List<double> GetCumulativeValueSet(List<double> inputValues, bool normalize = false)
        {
            List<double> output;
            double sum;

            output = new List<double>(NumIndividuals) { inputValues[0] };
            for (int i = 1; i < NumIndividuals; i++)
            {
                output.Add(inputValues[i] + output[i - 1]);
            }
            if (normalize)
            {
                sum = output[NumIndividuals - 1];
                for (int i = 0; i < NumIndividuals; i++)
                    output[i] = output[i] / sum;
            }
            return output;
        }
        #endregion

        #region Crossover
        private List<Individual> Crossover(List<Individual[]> parentSet)
        {
            int numParentSets;
            Individual Child1, Child2;
            List<Individual> newIndividuals = new List<Individual>(NumIndividuals);
            int numOffspring = NumOffspring; ;

            numParentSets = parentSet.Count;
            for (int i = 0; i < numParentSets; i++)
            {
                parentSet[i][0].MateWith(parentSet[i][1], out Child1, out Child2);
                newIndividuals.Add(Child1);
                // Stops as soon as the offspring quota is reached, so with an odd quota the last
                // pair contributes only its first child.
                if (newIndividuals.Count >= numOffspring)
                    break;
                newIndividuals.Add(Child2);
                if (newIndividuals.Count >= numOffspring)
                    break;
            }

            //preserve elite individual
            for (int i = 0; i < Settings.NumElite; i++)
            {
                // The first NumElite individuals are the fittest because the list is sorted, and
                // the flag makes Mutate skip them.
                if (i < Individuals.Count)
                    Individuals[i].IsElite = true;
            }
            // Remaining slots are filled with the current top individuals in order: 50 individuals
            // and 38 children carry over the best 12, elites included.
            newIndividuals.AddRange(Individuals.GetRange(0, NumIndividuals - newIndividuals.Count));

            return newIndividuals;
        }
        #endregion

        private void Mutate()
        {
            for (int i = 0; i < this.NumIndividuals; i++)
            {
                if (Individuals[i].IsElite)
                    continue;
                Individuals[i].Mutate();
            }
        }

        private void CalcWeightedFitness()
        {
            // Each individual's weight is its share of the total fitness, for example fitness 2
            // and 6 give 0.25 and 0.75.
            double totalFitness = Individuals.Select(i => i.Fitness).Sum();
            foreach (var i in Individuals)
                i.WeightedFitness = i.Fitness / totalFitness;
        }

        internal void CalcFitness()
        {
            // The problem scores the whole population at once; if a stop was requested meanwhile,
            // weights and sorting are skipped.
            HostGA.ProblemDefinition.CalcGroupFitness(this);
            if (HostGA.StopImmediately)
                return;
            CalcWeightedFitness();
            // Sorting best first is what elitism, local optimization of index 0 and rank selection
            // depend on.
            Individuals = Individuals.OrderByDescending(i => i.Fitness).ToList();
        }

        public void OnDeserialization(object sender)
        {
            // Restores the comparer and each individual's back-reference to this population,
            // neither of which is kept by serialization.
            individualComparer = new IndividualGenesEqualityComparer();
            Individuals.ForEach(i => i.HostPopulation = this);
            BestIndividuals.ForEach(i => i.HostPopulation = this);
        }
    }

    /// <summary>
    /// A per-generation snapshot of fitness maximum, mean, range and standard deviation.
    /// </summary>
    [Serializable]
    public class PopulationStatistics
    {
        public double MaxFitness { get; set; }
        public double MeanFitness { get; set; }
        public double FitnessRange { get; set; }
        public double FitnessStandardDeviation { get; set; }
        public int Generation { get; set; }

        internal PopulationStatistics()
        {
        }

        internal PopulationStatistics(List<Individual> individuals, int generation)
        {
            GenerateStats(individuals);
            Generation = generation;
        }

        internal void GenerateStats(List<Individual> individuals)
        {

            // Max, Average and Min throw on an empty list, so at least one individual is required.
            List<double> fitness = individuals.Select(i => i.Fitness).ToList();
            MaxFitness = fitness.Max();
            MeanFitness = fitness.Average();
            FitnessRange = MaxFitness - fitness.Min();
            FitnessStandardDeviation = Utilities.StdDev(fitness);
        }
    }
}

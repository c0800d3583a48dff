using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Insight.Optimization
{
    /// <summary>
    /// This algorithm contains several methods of local optimization, which is useful in increasing the fitness of avoiding local optima. In local optimization, an individual's local
    /// environment (one gene different) is checked for optimality. Local optimality may lead to local optimality. Various methods exist which check the local environment in a variety of ways.
    /// </summary>
    class LocalOptimizer
    {
        #region Class members and properties

        internal GlobalSettings Settings { get; set; }
        internal GeneticAlgorithm HostGA { get; set; }
        #endregion

        #region Class constructors
        internal LocalOptimizer(GeneticAlgorithm host, GlobalSettings settings)
        {
            this.Settings = settings;
            HostGA = host;
        }
        #endregion

        #region Class methods

        /// <summary>
        /// Performs a local optimization operation using the local optimization method defined by $SETTINGS
        /// </summary>
        /// <param name="individual">The individual to be optimized</param>
        /// <returns>A new individual that is the locally optimized result of argument $INDIVIDUAL</returns>
        internal Individual Optimize(Individual individual)
        {
            // Without an enabled gene, SteepestAscent and NextAscent would never count an
            // evaluation and would loop forever, so the input is returned as is.
            if (!individual.Genes.Any(g => g.IsEnabled)) { return individual; }
            // Every method mutates clones only and returns either the input or a fitter clone. The
            // input's Fitness must already be current, since candidates are compared against it.
            switch (Settings.LocalOptimizationMethod)
            {
                case LocalOptimizerType.SteepestAscent:
                    return SteepestAscent(individual);
                case LocalOptimizerType.NextAscent:
                    return NextAscent(individual);
                case LocalOptimizerType.RandomMutation:
                    return RandomMutation(individual);
                case LocalOptimizerType.Adaptive:
                    return Adaptive(individual);
                default:
                    // An unrecognized method leaves the individual unchanged.
                    return individual;
            }
        }

        /// <summary>
        /// A local optimization method in which the changed individual with the most fitness is considered, within $SETTINGS.localOptimizerEvaluations switches
        /// </summary>
        /// <param name="individual">The individual to be searched locally for optimality</param>
        /// <returns>A new individual that is the locally optimized result of argument $INDIVIDUAL</returns>
        private Individual SteepestAscent(Individual individual)
        {
            HostGA.FireTaskUpdate("Calculating steepest ascent...", 0.0);
            Individual best = Individual.DeepClone(individual);
            Individual curr = new Individual(individual.HostPopulation);

            bool complete = false;
            int iterations = 0;
            while (!complete)
            {
                for (int i = 0; i < individual.Genes.Count; i++)
                {
                    if (individual.Genes[i].IsEnabled)
                    {
                        // Each candidate differs from the current individual in one gene.
                        curr = Individual.DeepClone(individual);
                        MutateGene(curr, i);
                        curr.CalcFitness();
                        if (curr.Fitness > best.Fitness)
                        {
                            best = curr;
                        }
                        iterations++;
                        // The test is "greater than", so a setting of 30 gives 31 evaluations, and
                        // the last progress value is 100 * 31 / 30 = 103 in integer arithmetic.
                        complete = (iterations > Settings.NumLocalOptimizationEvaluations);
                        HostGA.FireTaskUpdate("Calculating steepest ascent...", 100 * iterations / Settings.NumLocalOptimizationEvaluations);
                        if (complete) { break; }
                    }
                    // After each gene the current individual moves to the best seen so far, so
                    // later genes are mutated from it.
                    if (best.Fitness > individual.Fitness)
                    {
                        individual = best;
                    }
                    if (HostGA.StopImmediately)
                    {
                        break;
                    }
                }
                if (HostGA.StopImmediately)
                {
                    break;
                }
            }
            HostGA.FireTaskUpdate("Local optimization complete", 0.0);
            return individual;
        }

        /// <summary>
        /// A local optimization method in which the first changed individual with superior fitness is considered, within $SETTINGS.localOptimizerEvaluations switches
        /// </summary>
        /// <param name="individual">The individual to be searched locally for optimality</param>
        /// <returns>A new individual that is the locally optimized result of argument $INDIVIDUAL</returns>
        private Individual NextAscent(Individual individual)
        {
            HostGA.FireTaskUpdate("Calculating next ascent optimization...", 0.0);
            Individual curr = new Individual(individual.HostPopulation);

            bool complete = false;
            int iterations = 0;
            while (!complete)
            {
                for (int k = 0; k < individual.Genes.Count; k++)
                {
                    if (individual.Genes[k].IsEnabled)
                    {
                        curr = Individual.DeepClone(individual);
                        MutateGene(curr, k);
                        curr.CalcFitness();

                        // The first improvement is taken at once; later genes in the same pass
                        // mutate from it.
                        if (curr.Fitness > individual.Fitness)
                        {
                            individual = curr;
                        }

                        iterations++;
                        complete = iterations > Settings.NumLocalOptimizationEvaluations;
                        HostGA.FireTaskUpdate("Calculating next ascent optimization...", 100 * iterations / Settings.NumLocalOptimizationEvaluations);

                        if (complete) { break; }
                    }
                    if (HostGA.StopImmediately)
                    {
                        break;
                    }
                }
                if (HostGA.StopImmediately)
                {
                    break;
                }
            }
            HostGA.FireTaskUpdate("Local optimization complete", 0.0);
            return individual;
        }

        /// <summary>
        /// A local optimization method in which randomized gene mutations (according to standard gene mutation logic) are considered
        /// </summary>
        /// <param name="individual">The individual to be searched locally for optimality</param>
        /// <returns>A new individual that is the locally optimized result of argument $INDIVIDUAL</returns>
        private Individual RandomMutation(Individual individual)
        {
            HostGA.FireTaskUpdate("Calculating random mutation optimization...", 0.0);
            object lockObj = new object();
            int count = 0;
            
            Parallel.For(0, Settings.NumLocalOptimizationEvaluations, new ParallelOptions() { MaxDegreeOfParallelism = 6 },
                (i, loopState) =>
                {
                    Individual curr;
                    lock (lockObj)
                    {
                        // DeepClone reads individual, which another thread may replace, so cloning
                        // happens under the lock.
                        curr = Individual.DeepClone(individual);
                    }
                    MutateRandomGene(curr);
                    // Runs on up to 6 threads at once, so the problem's CalcFitness must tolerate
                    // parallel calls.
                    curr.CalcFitness(); // costly call - kept outside the lock

                    lock (lockObj)
                    {
                        // The check and the replacement happen as one step, so a fitter result is
                        // never overwritten by a less fit one.
                        if (curr.Fitness > individual.Fitness)
                        {
                            individual = curr;
                        }
                    }

                    lock (lockObj)
                    {
                        count += 1;
                        // TaskUpdated handlers run on pool threads here, one at a time because of
                        // the lock.
                        HostGA.FireTaskUpdate("Calculating random mutation optimization...", 100 * count / Settings.NumLocalOptimizationEvaluations);
                    }

                    if (HostGA.StopImmediately)
                    {
                        // Break still lets lower-numbered iterations run, so some evaluations can
                        // follow the stop request. Without a stop, exactly
                        // NumLocalOptimizationEvaluations evaluations are made here.
                        loopState.Break();
                    }
                }
            );
            HostGA.FireTaskUpdate("Local optimization complete", 0.0);
            return individual;
        }

        /// <summary>
        /// A local optimization method which probabilistically mutates each gene
        /// </summary>
        /// <param name="individual">The individual to be searched locally for optimality</param>
        /// <returns>A new individual that is the locally optimized result of argument $INDIVIDUAL</returns>
        private Individual Adaptive(Individual individual)
        {
            HostGA.FireTaskUpdate("Calculating adaptive optimization...", 0.0);
            Individual curr = new Individual(individual.HostPopulation);

            // Each enabled gene is mutated with probability 0.1. With 5 enabled genes, an
            // iteration changes nothing about 59% of the time (0.9^5).
            double mutateChance = 0.1;

            for (int i = 0; i < Settings.NumLocalOptimizationEvaluations; i++)
            {
                curr = Individual.DeepClone(individual);
                bool mutated = false;
                foreach (Gene gene in curr.Genes.Where(g => g.IsEnabled).ToList())
                {
                    if (GeneticAlgorithm.RandomGenerator.NextDouble() < mutateChance)
                    {
                        // IndexOf finds the same gene object, because the list holds curr's own
                        // genes.
                        MutateGene(curr, curr.Genes.IndexOf(gene));
                        mutated = true;
                    }
                }
                // Iterations without a mutation skip the fitness call but still count toward the
                // total.
                if (mutated)
                {
                    curr.CalcFitness();
                    if (curr.Fitness > individual.Fitness)
                    {
                        individual = curr;
                    }
                }
                
                HostGA.FireTaskUpdate("Calculating adaptive optimization...", 100 * (i + 1) / Settings.NumLocalOptimizationEvaluations);
                if (HostGA.StopImmediately)
                {
                    break;
                }
            }
            HostGA.FireTaskUpdate("Local optimization complete", 0.0);
            return individual;
        }

        /// <summary>
        /// Mutates a random gene in an individual
        /// </summary>
        /// <param name="individual">The individual to be mutated</param>
        private void MutateRandomGene(Individual individual)
        {
            // Unlike Individual.MutateRandomGene, only enabled genes are candidates here.
            List<Gene> validGenes = individual.Genes.Where(g => g.IsEnabled).ToList();
            if (validGenes.Count > 0)
            {
                int index = GeneticAlgorithm.RandomGenerator.Next(validGenes.Count);
                MutateGene(individual, individual.Genes.IndexOf(validGenes[index]));
            }
        }

        /// <summary>
        /// Forces mutations in any gene given its index in the individual provided
        /// </summary>
        /// <param name="individual">The individual to be mutated</param>
        /// <param name="index">The ordinal index of the gene in the individual</param>
        private void MutateGene(Individual individual, int index)
        {
            // Uses the normal-distribution step. After 20 rejected tries the gene stays unchanged,
            // and the caller still evaluates the unchanged clone.
            individual.Genes[index].ForceMutation(true);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Insight.Common;
using System.Data;
using System.Runtime.Serialization;

namespace Insight.Optimization
{
    /// <summary>
    /// This class describes an "individual," that is, an algorithm "item" or encoded solution. It contains collection of "genes," or values that describe the individual.
    /// Therefore, the creation of the Individual class instance here is highly dependent on the OptimizationProblem and rely on that class to correctly set up all its values
    /// and relationships.
    /// </summary>
    [Serializable()]
    public class Individual : IDeserializationCallback
    {
        #region Class members and properties

        /// <summary>
        /// The population that this individual is a member of
        /// </summary>
        [NonSerialized()]
        private Population hostPopulation;
        /// <summary>
        /// Not serialized. DeepClone sets it again on every clone.
        /// </summary>
        internal Population HostPopulation
        {
            get { return hostPopulation; }
            set { hostPopulation = value; }
        }

        /// <summary>
        /// The list of genes unique to the individual, collectively describe a unique layout
        /// </summary>
        internal List<Gene> Genes { get; set; }

        /// <summary>
        /// The "distance" of the individual from the parent population (sum of exponentiated difference between population statistical Means and individual gene values)
        /// </summary>
        internal double Distance { get; set; }

        /// <summary>
        /// The sorted "lowness" of the individual within the population, based on its fitness values. 1 is the highest fitness, 10 is the tenth-highest fitness, etc.
        /// </summary>
        public int Ranking { get; set; }
        
        /// <summary>
        /// The generation of the individual (used in export of individual histories)
        /// </summary>
        internal int Generation { get; set; }

        /// <summary>
        /// The "fitness" of the individual, which describes how well it fits the model and can be considered inversely related to cost
        /// </summary>
        internal double Fitness { get; set; }

        /// <summary>
        /// The locally-adjusted fitness of the individual; that is, its global fitness plus its corresponding capped-and-scaled value of local fitness
        /// </summary>
        internal double WeightedFitness { get; set; }

        /// <summary>
        /// Whether the individual is an "elite" individual or not. Elite individuals are carried forward (unmutated) into the next generation with certainty.
        /// </summary>
        internal bool IsElite { get; set; }

        /// <summary>
        /// DeepClone copies this reference onto the clone, so a clone and its source share one Tag
        /// object.
        /// </summary>
        private object tag;
        /// <summary>
        /// The tag stored in the individual, which can theoretically be any type of value. In the context of an AFLP, it maintains the solution to the facility layout
        /// </summary>
        internal object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        #endregion

        #region Class constructors

        /// <summary>
        /// Class constructor variant
        /// </summary>
        internal Individual() : this(null, 1) { }

        /// <summary>
        /// Class constructor variant
        /// </summary>
        /// <param name="host">The parent population of the individual</param>
        internal Individual(Population host) : this(host, 1) { }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="host">The parent population of the individual</param>
        /// <param name="numGenes">The number of genes that constitute the individual</param>
        internal Individual(Population host, int numGenes)
        {
            HostPopulation = host;
            // Only reserves capacity; the individual starts with no genes.
            Genes = new List<Gene>(numGenes);
        }
        #endregion

        #region Class methods

        /// <summary>
        /// Mates the current individual with a partner, producing two new offspring that may now be considered valid members of their own populations. This represents the primary
        /// process in the evolution of the GA - currently-valid individuals create new, higher-fitness individuals that may eventually become the "fittest" in the population
        /// </summary>
        /// <param name="partner">The partner of the two individuals that mate</param>
        /// <param name="firstOffspring">The first offspring produced</param>
        /// <param name="secondOffspring">The second offspring produced</param>
        internal void MateWith(Individual partner, out Individual firstOffspring, out Individual secondOffspring)
        {
            // Create a list of indices of all enabled genes (mutable)
            List<int> indices = new List<int>();
            // Only enabled genes can become crossover points. Disabled genes still follow
            // whichever parent the surrounding segment comes from. The partner must have at least
            // as many genes as this individual.
            for (int i = 0; i < Genes.Count; i++)
            {
                if (Genes[i].IsEnabled)
                {
                    indices.Add(i);
                }
            }

            // Pick the indices of crossover points - each crossover point in 0 - range refers to an individual index in the gene array
            int range = Math.Min(indices.Count, HostPopulation.Settings.NumCrossoverPoints);

            // Create result first offspring and second offspting individuals
            firstOffspring = new Individual(HostPopulation, Genes.Count);
            secondOffspring = new Individual(HostPopulation, Genes.Count);

            // Up to 10 different shuffles are tried before giving up.
            int numRepeats = 10;

            bool fixedIndividuals = false;
            for (int rpt = 0; rpt < numRepeats; rpt++)
            {
                Utilities.Shuffle(indices);
                // The first range shuffled indices, sorted, are this attempt's crossover points.
                // If no gene is enabled, range is 0 and both offspring are plain copies of the
                // parents.
                List<int> errorChecker = indices.GetRange(0, range).OrderBy(v => v).ToList();

                for (int i = 0; i < Genes.Count; i++)
                {                    
                    // The parity of the points at or before i picks the source. Take points {2, 5}
                    // and 7 genes: genes 0-1 come from this individual, 2-4 from the partner, and
                    // 5-6 from this individual again. The second offspring gets the opposite.
                    if (!Utilities.IsOdd(errorChecker.FindAll(p => p <= i).Count)) // Even
                    {
                        firstOffspring.Genes.Add(new Gene(this.Genes[i]));
                        secondOffspring.Genes.Add(new Gene(partner.Genes[i]));
                    }
                    else
                    {
                        firstOffspring.Genes.Add(new Gene(partner.Genes[i]));
                        secondOffspring.Genes.Add(new Gene(this.Genes[i]));
                    }
                }
                

                // Check that the genes do not violate a rule of the problem (e.g. facility overlap, two stations in one location in an AFLP problem)
                if (ValidateCrossover(firstOffspring) && ValidateCrossover(secondOffspring))
                {
                    fixedIndividuals = true;
                    break;
                }
                // New offspring, so genes from the rejected attempt are not appended to.
                firstOffspring = new Individual(HostPopulation, Genes.Count);
                secondOffspring = new Individual(this.HostPopulation, Genes.Count);
            }
            // If it still will not work, do nothing at all
            if (!fixedIndividuals)
            {
                // Fallback after 10 rejected attempts: unchanged copies of both parents.
                for (int i = 0; i < Genes.Count; i++)
                {
                    firstOffspring.Genes.Add(new Gene(this.Genes[i]));
                    secondOffspring.Genes.Add(new Gene(partner.Genes[i]));
                }
            }
        }

        /// <summary>
        /// Call all genes in the individual to mutate. This may or may not result in an actual change in the gene's binary string (it is more likely for small bit lengths)
        /// </summary>
        internal void Mutate()
        {
            // Each gene mutates on its own at the settings' rate. Whether any gene changed is not
            // reported.
            Genes.ForEach(g => g.Mutate());
        }

        /// <summary>
        /// Forces a random gene to change its value
        /// </summary>
        internal void MutateRandomGene()
        {
            // Chosen from all genes; if a disabled gene is picked, ForceMutation leaves it
            // unchanged.
            Utilities.GetRandomElement(Genes).ForceMutation();
        }

        /// <summary>
        /// Determine the fitness of the individual using the Fitness methods given by the problem definition
        /// </summary>         
        internal void CalcFitness()
        {
            // Requires HostPopulation and its HostGA to be set.
            Fitness = HostPopulation.HostGA.ProblemDefinition.CalcFitness(this);
        }

        /// <summary>
        /// Produce a new, "cloned" memory space version of the argument individual
        /// </summary>
        /// <param name="individual">The individual to be cloned</param>
        /// <returns>A new object in memory that is a "clone" of the individual (not a reference to the single argument). This means that a change in the member variables of the clone do not cause
        /// those variables to change in the original argument.</returns>
        internal static Individual DeepClone(Individual individual)
        {
            Individual clone = new Individual(individual.HostPopulation);
            clone = Utilities.DeepClone<Individual>(individual);
            // Back-references are reassigned after copying: HostPopulation from the source and
            // each gene's HostIndividual to the clone. This makes fitness and validation calls on
            // the clone reach the right objects. The problem's hook runs before the gene
            // references and Tag are set.
            clone.HostPopulation = individual.HostPopulation;
            individual.HostPopulation.HostGA.ProblemDefinition.OnDeepCloneIndividual(individual, clone);
            foreach(Gene gene in clone.Genes)
            {
                gene.HostIndividual = clone;
            }
            clone.Tag = individual.Tag;
            return clone;
        }        

        /// <summary>
        /// Provides a validation measure of the change in a gene's value; used to prevent overlapping facilities and other invalid states in an AFLP
        /// </summary>
        /// <param name="gene">The gene being considered for value change</param>
        /// <param name="newValue">The potential new value of the gene (this valuing must be encoded into the binary string as well)</param>
        /// <returns>True if the new value will result in a valid gene state and false otherwise</returns>
        internal bool ValidateMutation(Gene gene, int newValue)
        {
            // Gene.Mutate and Gene.ForceMutation commit a new value only when this returns true.
            return HostPopulation.HostGA.ProblemDefinition.ValidateMutation(this, gene, newValue);
        }

        /// <summary>
        /// Validates that an individual that results from a GA genetic crossover operation is valid in that state (i.e. not resulting in an overlapping facility problem)
        /// </summary>
        /// <param name="individual">The individual in question</param>
        /// <returns>True if the individual is valid, and false otherwise</returns>
        internal static bool ValidateCrossover(Individual individual)
        {
            return individual.HostPopulation.HostGA.ProblemDefinition.ValidateCrossover(individual);
        }
        #endregion

        #region Deserialization members

        public void OnDeserialization(object sender)
        {
            // Restores the gene back-references, which are not serialized.
            Genes.ForEach(g => g.HostIndividual = this);
        }
        #endregion
    }

    /// <summary>
    /// This class is used in the hashtable collections in the GA (used to prevent duplication of member individuals) - it elaborates how two individuals can be contrasted in a binary way, i.e.
    /// this is how the GA knows whether two individuals are equivalent, regardless of their object reference memory values
    /// </summary>
    internal class IndividualGenesEqualityComparer : IEqualityComparer<Individual>
    {
        /// <summary>
        /// Two individuals are equal when they have the same gene count and each plain gene matches
        /// in both Value and MaxValue. Neither argument may be null.
        /// </summary>
        public bool Equals(Individual x, Individual y)
        {
            if (x.Genes.Count != y.Genes.Count)
            {
                return false;
            }

            bool result = true;
            for (int i = 0; i < x.Genes.Count; i++)
            {
                if (x.Genes[i].HasCustomValue)
                {
                    // For a custom-value gene only the flag is compared, not CustomValue itself.
                    result = (x.Genes[i].HasCustomValue == y.Genes[i].HasCustomValue);
                }
                else
                {
                    result = (x.Genes[i].Value == y.Genes[i].Value) && (x.Genes[i].MaxValue == y.Genes[i].MaxValue);
                }

                if (!result)
                {
                    break;
                }
            }
            return result;
        }

        public int GetHashCode(Individual obj)
        {
            // Equals may compare a gene by its custom flag alone, so only the gene count is hashed.
            return obj.Genes.Count;
        }
    }
}

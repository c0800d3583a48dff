using System;
using System.Linq;
using System.Text;
using Insight.Common;

namespace Insight.Optimization
{
    /// <summary>
    /// This class describes a "gene," that is, a parameter value which is used in the evolution operators of the algorithm
    /// </summary>
    [Serializable()]
    class Gene
    {
        #region Class members and properties

        /// <summary>
        /// The length of the binary string. Because of how binary strings are valued, this also sets the maximum possible value of the gene.
        /// </summary>
        internal int Length { get; set; }

        /// <summary>
        /// The binary string. This is the encoded value of the gene, used for evolution operators such as mutation and crossover
        /// </summary>
        internal string BinaryString { get; set; }
        
        /// <summary>
        /// The numeric value of the gene, and the primary member of the gene. The binary string is an encoded string representation of the value.
        /// </summary>
        internal int Value { get; set; }

        /// <summary>
        /// Back-reference that is not serialized. Individual.OnDeserialization and
        /// Individual.DeepClone set it again, so it is only valid after one of those has run.
        /// </summary>
        [NonSerialized()]
        private Individual hostIndividual;
        /// <summary>
        /// The individual (i.e. layout) that this gene resides within
        /// </summary>
        internal Individual HostIndividual
        {
            get { return hostIndividual; }
            set { hostIndividual = value; }
        }

        /// <summary>
        /// The maximum possible value allowed for the gene. This is not equal to the binary string length but is closely related; i.e. max value 4 requires binary string length of 3, etc.
        /// </summary>
        internal int MaxValue { get; set; }

        /// <summary>
        /// Whether the gene can be utilized or actively changed
        /// </summary>
        internal bool IsEnabled { get; set; }

        /// <summary>
        /// Whether the gene represents a custom value (not in the typical binary string or numerical range format)
        /// </summary>
        internal bool HasCustomValue { get; set; }

        /// <summary>
        /// The custom value of the gene, if the gene contains one
        /// </summary>
        internal object CustomValue { get; set; }

        /// <summary>
        /// A description of the gene that is shown to the user
        /// </summary>
        internal string Description { get; set; }
        #endregion

        #region Class constructors

        /// <summary>
        /// Class constructor. The gene is built with a random value below the maximum value.
        /// </summary>
        /// <param name="host">The parent individual of the gene</param>
        /// <param name="maxValue">The maximum possible value of the gene. This is not equal to the binary string length but is closely related; i.e. max value 4 requires binary string length of 3, etc.</param>
        /// <param name="isEnabled">Enables/disables the gene from meaningful use in the algorithm. Typically this parameter should always be true</param>
        internal Gene(Individual host, int maxValue, string description, bool isEnabled = true) : this(host, GeneticAlgorithm.RandomGenerator.Next(maxValue), maxValue, description, isEnabled) { }

        /// <summary>
        /// Class constructor variant
        /// </summary>
        /// <param name="host">The parent individual of the gene</param>
        /// <param name="value">The initial value of the gene. This is required to be less than the maximum value (maxValue)</param>
        /// <param name="maxValue">The maximum possible value of the gene. This is not equal to the binary string length but is closely related; i.e. max value 4 requires binary string length of 3, etc.</param>
        /// <param name="isEnabled">Enables/disables the gene from meaningful use in the algorithm. Typically this parameter should always be true</param>
        internal Gene(Individual host, int value, int maxValue, string description, bool isEnabled = true)
        {
            HostIndividual = host;
            Value = value; MaxValue = maxValue;
            // MaxValue must be set before SetLength, and Length before SetBinaryStringFromValue,
            // because the string is padded to Length.
            SetLength();
            IsEnabled = isEnabled;
            SetBinaryStringFromValue();
            Description = description;
        }

        /// <summary>
        /// Class constructor variant that uses a custom value
        /// </summary>
        /// <param name="host">The individual that this gene resides within</param>
        /// <param name="customValue">The custom value of the gene</param>
        /// <param name="description">A describing the nature of the gene (e.g. param is used to control a specific aspect of a special-case problem)</param>
        internal Gene(Individual host, object customValue, string description)
        {
            HostIndividual = host;
            CustomValue = customValue;
            HasCustomValue = true;
            // Disabled so that Mutate and ForceMutation leave it alone and MateWith never picks it
            // as a crossover point. BinaryString stays null and Value stays 0.
            IsEnabled = false;
            Length = 1;
            MaxValue = 1;
            Description = description;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        internal Gene(Gene another)
        {
            // HostIndividual and CustomValue are copied as references. A caller that moves the
            // copy into another individual has to reassign HostIndividual.
            HostIndividual = another.HostIndividual;
            Value = another.Value;
            MaxValue = another.MaxValue;
            Length = another.Length;
            IsEnabled = another.IsEnabled;
            BinaryString = another.BinaryString;
            HasCustomValue = another.HasCustomValue;
            CustomValue = another.CustomValue;
            Description = another.Description;
        }
        #endregion

        #region Class methods

        /// <summary>
        /// Used to set the length (number of bits) of the gene based on its maximum possible value
        /// </summary>
        internal void SetLength()
        {
            // For example, MaxValue 4 gives Ceiling(log2 4) + 1 = 3 bits, and MaxValue 5 gives
            // Ceiling(2.32) + 1 = 4 bits. Math.Max keeps the log argument at least 1, so MaxValue
            // 0 or 1 gives 1 bit instead of taking the log of zero.
            Length = (int)Math.Ceiling(Math.Log(Math.Max(MaxValue, 1), 2)) + 1;
        }

        /// <summary>
        /// Sets the binary string representation of the value using its length. Numerical values are generally the most useful and are mutated and crossed over via string alterations.
        /// </summary>
        internal void SetBinaryStringFromValue()
        {
            BinaryString = GetBinaryStringFromValue(Value, Length);
        }

        /// <summary>
        /// Perform a mutation on the binary string (switching bits if random number falls under the mutation rate)
        /// </summary>
        internal bool Mutate()
        {
            // If mutation is not enabled, don't do anything
            if (IsEnabled)
            {
                // The rate applies to each bit, not to the whole gene.
                double mutationRate = HostIndividual.HostPopulation.Settings.MutationRate;
                bool mutated = false;
                StringBuilder newBinaryString = new StringBuilder(BinaryString);
                
                bool hasMutated = false;
                // Each bit flips independently. With 4 bits at rate 0.01 the expected number of
                // flips is 0.04, so most calls change nothing.
                for (int i = 0; i < Length; i++)
                {
                    // Generate a random number for each slot in the binary string - if it is smaller than the mutation rate, switch the bit in the new string
                    if (GeneticAlgorithm.RandomGenerator.NextDouble() < mutationRate)
                    {
                        mutated = true;
                        newBinaryString[i] = (newBinaryString[i] == '0') ? '1' : '0';
                    }
                }
                if (mutated)
                {
                    int newValue = GetValueFromBinaryString(newBinaryString.ToString());
                    // Nothing here limits the decoded value to MaxValue; with 3 bits it can reach
                    // 7. The only check is HostIndividual.ValidateMutation, and a rejected value
                    // leaves Value and BinaryString untouched.
                    if (HostIndividual.ValidateMutation(this, newValue))
                    {
                        hasMutated = true;
                        this.Value = newValue;
                        BinaryString = GetBinaryStringFromValue(Value, Length);
                    }
                }
                return hasMutated;
            }
            return false;
        }

        /// <summary>
        /// Changes the value if any of up to 20 attempts passes ValidateMutation. After 20
        /// rejections the gene is left as it was and no error is raised. The default mode flips one
        /// random bit; the normal-distribution mode steps the value directly.
        /// </summary>
        internal void ForceMutation(bool useNormalDistribution = false)
        {
            if (IsEnabled)
            {
                bool mutationIsValid = false;
                StringBuilder newBinaryString = new StringBuilder();
                int index, newValue;

                int numTries = 0;
                while (!mutationIsValid && numTries < 20)
                {
                    numTries += 1;
                    if (!useNormalDistribution)
                    {
                        newBinaryString = new StringBuilder(BinaryString);
                        // Next(Length) gives a bit index from 0 to Length - 1.
                        index = GeneticAlgorithm.RandomGenerator.Next(Length);
                        newBinaryString[index] = (newBinaryString[index] == '0') ? '1' : '0';
                        newValue = GetValueFromBinaryString(newBinaryString.ToString());
                    }
                    else
                    {
                        double normRnd = Common.Utilities.RandomNormalDistribution();
                        // The step is rounded away from zero: normRnd 0.3 gives +1 and -1.7 gives
                        // -2. The result is not limited to 0..MaxValue here; the range is left to
                        // ValidateMutation.
                        newValue = this.Value + (int)(Math.Ceiling(Math.Abs(normRnd)) * Math.Sign(normRnd));
                    }
                    
                    if (HostIndividual.ValidateMutation(this, newValue))
                    {
                        mutationIsValid = true;
                        this.Value = newValue;
                        BinaryString = GetBinaryStringFromValue(Value, Length);
                    }
                }
            }
        }

        /// <summary>
        /// Converts an integer numerical value into a binary string representation by using a padded left string
        /// </summary>
        /// <param name="value">The integer value that is converted</param>
        /// <param name="length">The length of the binary string that represents the integer value. If the integer value has a binary value of 2 and the length parameter is 3, then the binary string is "010"</param>
        /// <returns></returns>
        internal static string GetBinaryStringFromValue(int value, int length)
        {
            // PadLeft only pads. Value 2 with length 3 gives "010", but a value needing more than
            // length bits comes back longer than length.
            return Convert.ToString(value, 2).PadLeft(length, '0');
        }

        /// <summary>
        /// Given a binary string representation of an integer numerical value, retrieve the numerical value from the string
        /// </summary>
        /// <param name="binaryString">The binary string that represents a numerical value</param>
        /// <returns></returns>
        internal static int GetValueFromBinaryString(string binaryString)
        {
            // Inverse of GetBinaryStringFromValue. Leading zeros are ignored, so "010" gives 2.
            return System.Convert.ToInt32(binaryString, 2);
        }

        #endregion
    }
}

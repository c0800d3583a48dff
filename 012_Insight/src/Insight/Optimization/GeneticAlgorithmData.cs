/*
 * Holds a list of (generation, value) points.
 */
using System.Collections.Generic;

namespace Insight.Optimization
{
    public class GeneticAlgorithmData : List<GeneticAlgorithmDataBit>
    {
        #region Constructors
        /// <summary>
        /// numData only reserves capacity, so a new list starts with zero items.
        /// </summary>
        internal GeneticAlgorithmData(int numData)
            : base(numData)
        { }

        #endregion
    }

    public class GeneticAlgorithmDataBit
    {
        internal int Generation { get; set; }

        internal double Value { get; set; }

        internal GeneticAlgorithmDataBit(int generation, double value)
        {
            this.Generation = generation;
            this.Value = value;
        }
    }
}

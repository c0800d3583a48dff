/*
 * Holds coverage percentages for an analysis, and a list of such results tied to a risk analysis.
 * CoverageResults stores the share at the one-or-more, two-or-more and three-or-more levels. Each
 * is limited to 0 to 100 on assignment and raises PropertyChanged, and the zero level is derived
 * from the one-or-more value. An integer indexer maps levels 0 to 3 onto these properties, so
 * Reset and Copy can loop over them. CoverageSet is a plain list of these results that also
 * carries the analysis they belong to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Insight.Common;

namespace Insight.Risk.Optimization
{
    public class CoverageResults : INotifyPropertyChanged
    {
        /// <summary>
        /// Number of coverage levels, 0 through 3; it sizes Counter and bounds the loops in Reset
        /// and Copy, so raising it also needs matching indexer cases.
        /// </summary>
        internal const int Levels = 4;
        internal const int MaxLevel = Levels - 1;

        public string Name => (Analysis as RiskAnalysis).Name;
        Common.Interfaces.IUpToDate analysis;
        public Common.Interfaces.IUpToDate Analysis
        {
            get => analysis;
            set { analysis = value; }
        }
        /// <summary>
        /// Derived rather than stored: OneOrMore 37.4 gives 62.6, rounded to one decimal place. It
        /// has no setter, so the OneOrMore setter raises its change notification.
        /// </summary>
        public double Zero => Math.Round(100.0 - OneOrMore, 1);
        double oneOrMore = 0;
        public double OneOrMore
        {
            get => oneOrMore;
            set
            {
                // Passed through Utilities.Limit with bounds 0 and 100 before storing.
                oneOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(OneOrMore));
                // Zero depends on OneOrMore, so bindings to it are refreshed here too.
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(Zero));
            }
        }
        double twoOrMore = 0;
        public double TwoOrMore
        {
            get => twoOrMore;
            set
            {
                twoOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(TwoOrMore));
            }
        }
        double threeOrMore = 0;
        public double ThreeOrMore
        {
            get => threeOrMore;
            set
            {
                threeOrMore = Utilities.Limit(value, 0, 100);
                NotifyPropertyChanged.Raise(PropertyChanged, this, nameof(ThreeOrMore));
            }
        }

        /// <summary>
        /// Reading level 0 returns the derived Zero; any index outside 0 to 3 reads as 0.
        /// </summary>
        public double this[int n]
        {
            get
            {
                switch (n)
                {
                    case 0: return Zero;
                    case 1: return OneOrMore;
                    case 2: return TwoOrMore;
                    case 3: return ThreeOrMore;
                    default: return 0;
                }
            }
            // Writes only levels 1 to 3; level 0 and other indices are ignored because Zero is
            // computed from OneOrMore.
            set
            {
                switch (n)
                {
                    case 1:
                        OneOrMore = value;
                        break;
                    case 2:
                        TwoOrMore = value;
                        break;
                    case 3:
                        ThreeOrMore = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Per-level integer tallies sized by Levels; Reset replaces the array with a fresh zeroed
        /// one, while Copy leaves it untouched.
        /// </summary>
        internal int[] Counter = new int[Levels];

        internal CoverageResults() { }
        internal CoverageResults(double oneOrMore, double twoOrMore)
        {
            OneOrMore = oneOrMore;
            TwoOrMore = twoOrMore;
        }
        internal CoverageResults(Common.Interfaces.IUpToDate analysis)
        {
            Analysis = analysis;
        }

        internal void Reset()
        {
            // Starts at 1 because level 0 cannot be set; setting OneOrMore to 0 makes Zero read
            // 100.
            for (int n = 1; n < Levels; n++) this[n] = 0;
            Counter = new int[Levels];
        }

        internal void Copy(CoverageResults another)
        {
            // Copies only the three stored levels and the analysis reference, not Counter.
            for (int n = 1; n < Levels; n++) this[n] = another[n];
            Analysis = another.Analysis;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class CoverageSet : List<CoverageResults>
    {
        RiskAnalysis analysis;
        public RiskAnalysis Analysis
        {
            get => analysis;
            set { analysis = value; }
        }

        internal CoverageSet() { }
        internal CoverageSet(CoverageSet another)
        {
            Analysis = another.Analysis;
            // Adds the same CoverageResults references, so both sets share their items and a
            // change to one item shows in both.
            foreach (var res in another) Add(res);
        }
    }
}

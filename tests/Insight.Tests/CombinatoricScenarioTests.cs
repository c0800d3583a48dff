using System.Collections.Generic;
using System.Runtime.Serialization;
using Detect3D;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The combinatoric analysis of a zone (Detect3D): the scenarios of detectors taken out of
    /// service, up to the chosen number at a time, each recalculated against the baseline.
    /// </summary>
    public class CombinatoricScenarioTests
    {
        [Fact]
        public void CombinationList_StartsWithTheBaselineThenEveryChoiceOfOneAndTwo()
        {
            // The generator is built by the analysis window from a zone; the list needs only the
            // detectors and the number of levels.
            var generator = (CombinatoricDataGenerator)FormatterServices.GetUninitializedObject(typeof(CombinatoricDataGenerator));
            generator.Detectors = new List<Detector> { null, null, null, null };
            generator.NumLevels = 2;

            var scenarios = generator.GenerateCombinationList();

            Assert.Equal(new[] { "", "0", "1", "2", "3", "0,1", "0,2", "0,3", "1,2", "1,3", "2,3" }, scenarios);
            // The window announces the same count before the run.
            Assert.Equal(scenarios.Count, Insight.Common.Utilities.SumOfBinomialCoefficients(4, 2));
        }
    }
}

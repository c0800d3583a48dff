using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Detect3D;
using Insight.CFD;
using Insight.Risk;
using Insight.Risk.Optimization;
using Xunit;

namespace Insight.Tests
{
    /// <summary>
    /// The detector ranking of a zone (Detect3D, Trials.cs): each detector's 1ooN and 2ooN coverage
    /// deficit when it is removed, ranked and weighted into one order.
    /// </summary>
    public class DetectorRankingTests
    {
        [Fact]
        public void RankDetectors_PutsTheCostliestRemovalFirstAndMarksBestWorstAndNoEffect()
        {
            // The ranking is built by the window from a zone's combinatoric run; only the weighting
            // matters to RankDetectors.
            var ranking = (DetectorRanking)FormatterServices.GetUninitializedObject(typeof(DetectorRanking));
            ranking.Weighting = 0.5;
            var a = new IndividualDetectorRanking(null, null, 2.0, 1.0);
            var b = new IndividualDetectorRanking(null, null, 5.0, 0.0);
            var c = new IndividualDetectorRanking(null, null, 0.0, 0.0);
            var d = new IndividualDetectorRanking(null, null, 2.04, 3.0);
            var rankings = new List<IndividualDetectorRanking> { a, b, c, d };

            ranking.RankDetectors(rankings);

            // Larger deficits rank higher; equal deficits (2.0 and 2.04 rounded) share a rank.
            Assert.Equal(new[] { 2, 1, 3, 2 }, new[] { a, b, c, d }.Select(r => r.Rank1));
            Assert.Equal(new[] { 2, 3, 3, 1 }, new[] { a, b, c, d }.Select(r => r.Rank2));
            // Half of each rank: d 1.5, a and b 2, c 3; the list is left in final order.
            Assert.Equal(new[] { 1, 2, 2, 3 }, rankings.Select(r => r.FinalRank));
            Assert.Same(d, rankings[0]);
            Assert.Same(c, rankings[3]);
            Assert.Equal("Best", d.Notes);
            Assert.Equal("No effect", c.Notes);
            Assert.Equal("Worst", rankings[2].Notes);
        }
    }

    /// <summary>
    /// The control coverage of a gas detector layout (Insight.Risk.DetectorSet) under Hi-Lo voting:
    /// one detector at Hi and a different one at Lo.
    /// </summary>
    public class GasDetectorLayoutTests
    {
        [Fact]
        public void HiLoControl_CountsTwoDetectorsAtHiButNotOneDetectorAlone()
        {
            using (new CurrentCFDProject())
            {
                // One simulation in the project and in the analysis; the detectors' results are
                // given as their detection arrays.
                var wind = (WindSimulation)FormatterServices.GetUninitializedObject(typeof(WindSimulation));
                CFDProject.CurrentCFDProject.VentilationSimulations.Add(wind);
                var analysis = (RiskAnalysis)FormatterServices.GetUninitializedObject(typeof(RiskAnalysis));
                analysis.AllSimulationIDs = new List<System.Guid> { wind.ID };
                analysis.IncludedSimulationIDs = new List<System.Guid> { wind.ID };
                analysis.GetSimulationsFromIDs();
                var layout = new DetectorSet(analysis) { ControlVoting = ControlVoting.HiLo };

                // A detector at Hi is also at Lo, but it is one detector.
                layout.Add(new PointDetectorWrapper { DetectionArrayLo = new[] { true }, DetectionArrayHi = new[] { true } });
                Assert.Empty(layout.DetectedControl);

                layout.Add(new PointDetectorWrapper { DetectionArrayLo = new[] { true }, DetectionArrayHi = new[] { true } });
                Assert.Equal(new CFDSimulationWrapper[] { wind }, layout.DetectedControl);
            }
        }
    }
}

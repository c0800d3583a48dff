/*
 * Holds a list of coverage results and their zone, reports whether any entry is tagged Overall or
 * Subzone, and decides whether a ranked detector can be removed by comparing a revised set's
 * coverage with this one's.
 */
using Detect3D.FireMapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Detect3D.Optimization
{
    /// <summary>
    /// Defines the overall set of coverage data represented by a set of detectors
    /// </summary>
    [Serializable()]
    public class CoverageSet : List<CoverageResults>
    {

        /// <summary>
        /// Marked NonSerialized, so after binary deserialization AssociatedZone is null until it is
        /// assigned again.
        /// </summary>
        [NonSerialized()]
        CommonZone associatedZone;
        /// <summary>
        /// The overall zone
        /// </summary>
        internal CommonZone AssociatedZone { get { return associatedZone; } set { associatedZone = value; } }

        internal bool HasZoneStats { get { return this.Any(r => r.Type == CoverageResultsType.Overall); } }
        internal bool HasSubZoneStats { get { return this.Any(r => r.Type == CoverageResultsType.Subzone); } }


        internal CoverageSet()
            : base()
        {
        }

        /// <summary>
        /// The copy shares the same CoverageResults objects with the source rather than cloning
        /// them.
        /// </summary>
        internal CoverageSet(CoverageSet another)
        {
            this.AssociatedZone = another.AssociatedZone;
            foreach (CoverageResults res in another)
            {
                this.Add(res);
            }
        }

        /// <summary>
        /// Returns false unless both sets hold an entry for the ranking's zone. For measures 1 and
        /// 2 separately, a measure passes when this set's value is at most 0, or when the revised
        /// value minus the matching deficit is still above it. Example: existing 0.8, revised 0.9,
        /// Deficit1 0.05 gives 0.85 &gt; 0.8, so measure 1 passes.
        /// </summary>
        internal bool? CanDetectorBeRemoved(IndividualDetectorRanking ranking, CoverageSet currentSet)
        {

            bool? result = false;
            CoverageResults existingZone = this.FirstOrDefault(c => c.AssociatedZone == ranking.AssociatedZone);
            CoverageResults revisedZone = currentSet.FirstOrDefault(c => c.AssociatedZone == ranking.AssociatedZone);
            if (existingZone != null && revisedZone != null)
            {
                result = (existingZone[1] <= 0.0 || (existingZone[1] > 0.0 && (revisedZone[1] - ranking.Deficit1 > existingZone[1]))) && (existingZone[2] <= 0.0 || (existingZone[2] > 0.0 && (revisedZone[2] - ranking.Deficit2 > existingZone[2])));

            }
            return result;
        }


  

    }
}

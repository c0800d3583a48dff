/*
 * Zone type built from an existing Zone that does no visibility work. It has an empty full name,
 * counts no coverage for any point, raises no property notifications and is marked up to date when
 * constructed.
 */
using Insight.Common.Units;
using Detect3D.FireMapping;

namespace Detect3D
{
    public class GhostZone : CommonZone
    {
        public override string FullName
        {
            get { return ""; }
        }

        public GhostZone(Zone zone, bool isFireZone = false) : base(zone, isFireZone) {
            isUpToDate = true;
        }

        internal override void CalcVisibilityToAll()
        {

        }

        internal override int CalcVisibilityOfPointToAll(ref double X, ref double Y, ref double Z, ref CoverageReference reference)
        {
            return 0;
        }

        internal override void NotifyPropertyChanged(string propertyName)
        {

        }
    }
}

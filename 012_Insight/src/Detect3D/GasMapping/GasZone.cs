/*
 * Computes gas-detector coverage for a single base zone and regenerates every gas zone of the
 * current project. Visibility for the whole zone or a single point is gathered from all gas
 * detectors of the current project. The static update runs the regeneration in parallel, then asks
 * every project zone to check whether it is up to date. The event handler field is excluded from
 * serialization.
 */
using Insight;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Linq;
using Insight.Common;

namespace Detect3D.GasMapping
{
    [Serializable]
    public class GasZone : CommonZone, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        ///  Zone name without com details
        /// </summary>
        internal string Name => BaseZone.Name;

        public override string FullName => "Gas Zone: " + Name;
        #endregion

        #region Contructor / Desconstructor
        // Existing constructor for creating a new GasZone
        internal GasZone(Zone zone) : base(zone, false)
        {
            
        }

        // Constructor used for deserialization
        internal GasZone(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Instance Methods
        internal override void CalcVisibilityToAll()
        {
            PointVisibility = CalcVisibiltyTo(Detect3D.Project.Current.GasProject.AllGasDetectors);
        }

        internal override int CalcVisibilityOfPointToAll(ref double x, ref double y, ref double z, ref CoverageReference reference)
        {
            int num = 0;
            // Totals the counts that each detector returns for the point. The same reference is
            // passed by ref to every call, so any detector may change it for the detectors after
            // it.
            for (int index = 0; index < Detect3D.Project.Current.GasProject.AllGasDetectors.Count; ++index)
                num += Detect3D.Project.Current.GasProject.AllGasDetectors[index].CalcVisibilityOfPoint(ref x, ref y, ref z, ref reference);
            return num;
        }
        #endregion

        #region Static Methods
        internal static void UpdateAllAction()
        {
            // A null or empty list returns before the progress display is set, so nothing is left
            // to reset.
            if (Detect3D.Project.Current.GasProject.GasZones == null)
                return;
            if (Detect3D.Project.Current.GasProject.GasZones.Count == 0)
                return;
            InsightApp.Current.MakeProgressIndeterminate("Updating Gas Zones");
            Parallel.ForEach(Insight.Common.Utilities.CreatePartitioner(Detect3D.Project.Current.GasProject.GasZones.Count, -1, 1), (partRange =>
            {
                // Each partition covers the indices from Item1 up to, but not including, Item2.
                for (int index = partRange.Item1; index < partRange.Item2; ++index)
                    Detect3D.Project.Current.GasProject.GasZones[index].RegenWithoutProjectNotify(null);
            }));
            InsightApp.Current.ResetProgress();
            // Parallel.ForEach blocks until every partition has finished, so this check sees the
            // regenerated gas zones. It covers all project zones, not only gas zones.
            foreach (var zone in Detect3D.Project.Current.Zones)
                zone.CheckUpToDate();
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// The field target puts NonSerialized on the event's backing field, so subscribers are not
        /// serialized with the zone.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        internal override void NotifyPropertyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        #endregion

    }
}

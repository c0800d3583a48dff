/*
 * Holds the gas-mapping part of a project: point, open-path and acoustic detectors, gas zones,
 * contours and isovolumes, each in an observable collection that bindings watch. A detector change
 * marks every gas zone stale. When the project's AutoUpdate setting is on, it also queues work
 * units that rebuild the zones and then all contours and isovolumes. A zone change does the same
 * for the contours and isovolumes tied to that zone. UpdateAll queues a full rebuild in a fixed
 * order and sets a static flag while it does so, so notify calls made in that span queue no work
 * of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.PerformanceData;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Input;
using Insight;
using Insight.Common;
using Insight.Common.Units;

namespace Detect3D.GasMapping
{
    [Serializable]
    public class Project : System.ComponentModel.INotifyPropertyChanged, IDeserializationCallback
    {
        #region fields
        /// <summary>
        /// The field target puts the attribute on the event's backing field, which keeps the
        /// handler list, and so its subscribers, out of the serialized project.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        ObservableCollection<PointGasDetector> pointGasDetectors = new ObservableCollection<PointGasDetector>();
        ObservableCollection<LineGasDetector> lineGasDetectors = new ObservableCollection<LineGasDetector>();
        ObservableCollection<AcousticLeakDetector> acousticDetectors = new ObservableCollection<AcousticLeakDetector>();
        ObservableCollection<GasZone> gasZones = new ObservableCollection<GasZone>();
        /// <summary>
        /// Kept apart from GasZones: Clear resets both, but IsUpToDate, the notify methods and
        /// IsBlank only look at GasZones.
        /// </summary>
        ObservableCollection<GasZone> allGasZones = new ObservableCollection<GasZone>();
        ObservableCollection<Isovolume> isovolumes = new ObservableCollection<Isovolume>();
        ObservableCollection<Contour> contours = new ObservableCollection<Contour>();
        /// <summary>
        /// Starts true, so a newly created project counts as current until something marks it
        /// stale.
        /// </summary>
        bool isUpToDate = true;
        AnalysisType analysisType = AnalysisType.Scenario;

        /// <summary>
        /// Static, so it is shared by every Project instance; it is true only while UpdateAll is
        /// adding its work units.
        /// </summary>
        static bool breakChain = false;
        #endregion

        #region properties
        public ObservableCollection<PointGasDetector> PointGasDetectors { get { return pointGasDetectors; } set { pointGasDetectors = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "PointGasDetectors"); } }
        public ObservableCollection<LineGasDetector> LineGasDetectors { get { return lineGasDetectors; } set { lineGasDetectors = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "LineGasDetectors"); } }
        public ObservableCollection<AcousticLeakDetector> AcousticDetectors { get { return acousticDetectors; } set { acousticDetectors = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AcousticDetectors"); } }
        internal List<Detector> PointAndOpenPathDetectors
        {
            get
            {
                // Builds a new list on each read, point detectors first and then open-path ones,
                // so changing the returned list leaves the project's collections unchanged.
                // ToList<Detector>() upcasts the point detectors so Concat can join the two
                // element types.
                return PointGasDetectors.ToList<Detector>().Concat(LineGasDetectors).ToList();
            }
        }
        internal List<Detector> CombustiblePointAndOpenPathDetectors
        {
            get
            {
                // Same order as PointAndOpenPathDetectors but keeps only detectors whose
                // GasDetectorType is Combustible; the toxic variant below filters on Toxic the
                // same way, so a detector of any other gas type is in neither list.
                return PointGasDetectors.Where(d => d.GasDetectorType == GasType.Combustible).ToList<Detector>().
                    Concat(LineGasDetectors.Where(d => d.GasDetectorType == GasType.Combustible)).ToList();
            }
        }
        internal List<Detector> ToxicPointAndOpenPathDetectors
        {
            get
            {
                return PointGasDetectors.Where(d => d.GasDetectorType == GasType.Toxic).ToList<Detector>().
                    Concat(LineGasDetectors.Where(d => d.GasDetectorType == GasType.Toxic)).ToList();
            }
        }
        public List<Detector> AllGasDetectors
        {
            get
            {
                // Result order is point, then open-path, then acoustic detectors, in a new list on
                // each read.
                return PointAndOpenPathDetectors.Concat(AcousticDetectors).ToList();
            }
        }

        /// <summary>
        /// Unlike the detector collections, these four setters raise no PropertyChanged, so a
        /// replaced collection (as in Clear) reaches bindings only after
        /// NotifyDisplayObjectsChanged.
        /// </summary>
        public ObservableCollection<GasZone> GasZones { get { return gasZones; } set { gasZones = value; } }
        public ObservableCollection<GasZone> AllGasZones { get { return allGasZones; } set { allGasZones = value; } }
        public ObservableCollection<Isovolume> Isovolumes { get { return isovolumes; } set { isovolumes = value; } }
        public ObservableCollection<Contour> Contours { get { return contours; } set { contours = value; } }

        /// <summary>
        /// True only when all six counted collections are empty; AllGasZones is not part of the
        /// sum.
        /// </summary>
        internal bool IsBlank { get { return PointGasDetectors.Count + LineGasDetectors.Count + AcousticDetectors.Count + GasZones.Count + Contours.Count + Isovolumes.Count == 0; } }

        public bool IsUpToDate
        {
            get
            {
                return isUpToDate;
            }
            set
            {
                isUpToDate = value;
                // Only a false value cascades: marking the project stale marks every detector and
                // gas zone stale, while setting true leaves each child's own flag as it is.
                if (!isUpToDate)
                {
                    if (AllGasDetectors != null)
                    {
                        foreach (Detector d in AllGasDetectors)
                        {
                            d.IsUpToDate = value;
                        }
                    }
                    if (GasZones != null)
                    {
                        foreach (GasZone z in GasZones)
                        {
                            z.IsUpToDate = value;
                        }
                    }
                }
            }
        }

        public ICommand UpdateAllCommand
        {
            get
            {
                // A new DelegateCommand is created on each read of the property.
                return new DelegateCommand(UpdateAll);
            }
        }

        internal AnalysisType AnalysisType
        {
            get { return analysisType; }
            set { analysisType = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "AnalysisType"); }
        }
        #endregion

        #region methods
        internal void UpdateAll(object param = null)
        {
            // While the flag is true, the notify methods still mark zones, contours and isovolumes
            // stale but queue no work units.
            breakChain = true;
            // Queued in order: point, open-path and acoustic detectors, then gas zones, then
            // visuals, matching how a detector change makes zones stale and a zone change makes
            // its visuals stale.
            InsightApp.Current.AddWorkUnit(PointGasDetector.UpdateAllAction, null, "Updating Point Gas Detectors");
            InsightApp.Current.AddWorkUnit(LineGasDetector.UpdateAllAction, null, "Updating Line Gas Detectors");
            InsightApp.Current.AddWorkUnit(AcousticLeakDetector.UpdateAllAction, null, "Updating Acoustic Leak Detectors");
            InsightApp.Current.AddWorkUnit(GasZone.UpdateAllAction, null, "Updating Gas Zones");
            InsightApp.Current.AddWorkUnit(UpdateAllVisuals, null, "Updating Visuals");
            breakChain = false;
        }

        /// <summary>
        /// Regenerates every contour and isovolume, passing false to RegenInBackground; it is the
        /// last work unit queued by both UpdateAll and NotifyGasDetectorsChanged.
        /// </summary>
        void UpdateAllVisuals()
        {
            foreach (Contour c in Contours)
            {
                c.RegenInBackground(false);
            }

            foreach (Isovolume i in Isovolumes)
            {
                i.RegenInBackground(false);
            }
        }

        internal void NotifyGasDetectorsChanged(object param = null)
        {
            // Any detector change marks every gas zone stale, not only zones near that detector.
            foreach (GasZone z in GasZones)
            {
                z.IsUpToDate = false;
            }

            // With AutoUpdate on and no UpdateAll in progress, a zone rebuild is queued ahead of a
            // full visuals rebuild; otherwise the zones simply stay stale.
            if (Detect3D.Project.Current.ProjectSettings.AutoUpdate && !breakChain)
            {
                InsightApp.Current.AddWorkUnit(GasZone.UpdateAllAction, null, "Updating Gas Zones");
                InsightApp.Current.AddWorkUnit(UpdateAllVisuals, null, "Updating Visuals");
            }
        }

        internal void NotifyGasZoneChanged(GasZone zone, object param)
        {
            // Computed once, so every contour and isovolume of the zone takes the same branch:
            // regenerated with null as the argument when auto-updating, otherwise only flagged
            // stale.
            bool updateVisuals = Detect3D.Project.Current.ProjectSettings.AutoUpdate && !breakChain;

            foreach (Contour c in Contours.Where(obj => obj.CommonZone.Equals(zone)))
            {
                if (updateVisuals)
                {
                    c.RegenInBackground(null);
                }
                else
                {
                    c.IsUpToDate = false;
                }
            }
            foreach (Isovolume iso in Isovolumes.Where(obj => obj.CommonZone.Equals(zone)))
            {
                if (updateVisuals)
                {
                    iso.RegenInBackground(null);
                }
                else
                {
                    iso.IsUpToDate = false;
                }
            }
        }

        /// <summary>
        /// Internal, so only this assembly creates instances; the field initializers already supply
        /// empty collections.
        /// </summary>
        internal Project()
        {

        }

        /// <summary>
        /// Replaces each collection with a new empty instance rather than emptying it, so code
        /// still holding an old collection keeps its items. Only the three detector setters raise
        /// PropertyChanged here.
        /// </summary>
        internal void Clear()
        {
            PointGasDetectors = new ObservableCollection<PointGasDetector>();
            LineGasDetectors = new ObservableCollection<LineGasDetector>();
            AcousticDetectors = new ObservableCollection<AcousticLeakDetector>();

            AllGasZones = new ObservableCollection<GasZone>();
            GasZones = new ObservableCollection<GasZone>();
            Contours = new ObservableCollection<Contour>();
            Isovolumes = new ObservableCollection<Isovolume>();
        }

        /// <summary>
        /// Field initializers do not run when the object is deserialized, so data stored without an
        /// acoustic detector collection leaves the field null. This puts an empty one in place so
        /// reads such as AllGasDetectors can enumerate it.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (AcousticDetectors == null)
            {
                AcousticDetectors = new ObservableCollection<AcousticLeakDetector>();
            }
        }
        #endregion

        /// <summary>
        /// Announces each collection property by name so bindings re-read collections that were
        /// replaced through setters that do not notify.
        /// </summary>
        internal void NotifyDisplayObjectsChanged()
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, "PointGasDetectors");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "LineGasDetectors");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "AcousticDetectors");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "GasZones");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "AllGasZones");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Isovolumes");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Contours");
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Releases");
        }
    }
}

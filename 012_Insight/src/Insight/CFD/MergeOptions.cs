/*
 * Extends the common merge options with one flag per CFD item category, all off by default.
 * IsEmpty is true only when the base reports empty and none of these flags is set. The class
 * declares its own PropertyChanged event, hiding the base one, and NotifyChanged raises that
 * event; the flag setters do not call it themselves.
 */
using Insight.Common;
using System.ComponentModel;

namespace Insight.CFD
{
    public class MergeOptions : Common.MergeOptions, INotifyPropertyChanged
    {
        #region Properties

        public bool MergePointGasDetectors { get; set; } = false;
        public bool MergeOpenPathGasDetectors { get; set; } = false;
        public bool MergeInflows { get; set; } = false;
        public bool MergeMonitorPoints { get; set; } = false;
        public bool MergeMonitorSurfaces { get; set; } = false;
        public bool MergeMonitorLines { get; set; } = false;
        public bool MergeMonitorRegions { get; set; } = false;
        public bool MergePorousRegions { get; set; } = false;
        public bool MergeFluids { get; set; } = false;

        public override bool IsEmpty => base.IsEmpty && !(MergePointGasDetectors || MergeOpenPathGasDetectors || MergeInflows || MergeMonitorPoints || MergeMonitorLines || MergeMonitorRegions || MergeMonitorSurfaces || MergePorousRegions || MergeFluids);
        #endregion

        public new event PropertyChangedEventHandler PropertyChanged;
        internal override void NotifyChanged(string propertyName)
        {
            NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
    }
}

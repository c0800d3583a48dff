/*
 * MergeOptions extends the common merge options with one flag per Detect3D object kind: zones,
 * targets, flame detectors and three kinds of gas detector. IsEmpty reports whether nothing at all
 * is selected for merging. The flags are plain auto-properties and raise no change notifications
 * themselves. Notifications go out only through NotifyChanged.
 */
using System.ComponentModel;
using Insight.Common;
using Insight.CFD;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Runtime.CompilerServices;

namespace Detect3D
{
    public class MergeOptions : Insight.Common.MergeOptions, System.ComponentModel.INotifyPropertyChanged
    {
        public bool MergeZones { get; set; }
        public bool MergeTargets { get; set; }
        public bool MergeFlameDetectors { get; set; }
        public bool MergePointGasDetectors { get; set; }
        public bool MergeOpenPathGasDetectors { get; set; }
        public bool MergeAcousticLeakGasDetectors { get; set; }

        public override bool IsEmpty
        {
            get
            {
                // The result is true only when the base options are empty and every local flag is
                // false. Setting MergeTargets alone makes it false.
                return base.IsEmpty
                    && !MergeZones
                    && !MergeTargets
                    && !MergeFlameDetectors
                    && !MergePointGasDetectors
                    && !MergeOpenPathGasDetectors
                    && !MergeAcousticLeakGasDetectors;
            }
        }

        internal override void NotifyChanged(string propertyName)
        {
            Insight.NotifyPropertyChanged.Raise(PropertyChanged, this, propertyName);
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

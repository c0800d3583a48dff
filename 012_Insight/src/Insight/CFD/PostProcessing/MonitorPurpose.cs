/*
 * Serializable monitor purpose; property-grid options come from MonitorPurposeItemsSource.
 */
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Insight.CFD.PostProcessing
{
    [ItemsSource(typeof(MonitorPurposeItemsSource))]
    [Serializable]
    public enum MonitorPurpose { DataCollection, DetectorOptimization}
}
